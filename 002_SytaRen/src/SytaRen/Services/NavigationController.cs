using System;
using System.Collections.Generic;
using System.Globalization;
using SmartLocalization;
using SytaRen.Loading;
using SytaRen.Screen;
using SytaRen.Screen.Transition;
using SytaRen.Screen.Wizard;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Report;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using SytaRen.Web;
using UnityEngine;
using Zenject;

namespace SytaRen.Services
{
    /// <summary>
    /// Moves between the screens on the events that leave it open where to go: a logged in
    /// teacher goes to the teacher's main screen, a logged in student to book selection with the
    /// next planned reading, a logout back to the login screen, a wizard's configuration to the
    /// wizard screen, and a saved reading session to the survey when the book was completed, or
    /// back from the book to book selection when the reading was ended early. It also runs the
    /// teacher's edits that the screens raise (planned readings, new students, the teacher's own
    /// settings, new reports), sends the user back to login when the session expires, and tells
    /// the user when the eye tracker is missing or refused.
    /// </summary>
    public class NavigationController : MonoBehaviour
    {
        [Inject]
        public EventManager EventManager { private get; set; }

        [Inject]
        public ILoginManager Login { private get; set; }

        [Inject]
        public IServerAPI Server { private get; set; }

        [Inject]
        public LoadingTask.Factory TaskFactory { private get; set; }

        [Inject]
        public IToast Toast { private get; set; }

        [Inject]
        public CultureInfo Culture { private get; set; }

        private void Awake()
        {
            EventManager.SubscribeTo<User>(EventManager.Event.OnTeacherLoggedIn, OnTeacherLoggedIn);
            EventManager.SubscribeTo(EventManager.Event.OnStudentLoggedIn, OnStudentLoggedIn);
            EventManager.SubscribeTo(EventManager.Event.OnLogout, OnLogout);
            EventManager.SubscribeTo<SessionData>(EventManager.Event.OnSessionSaved, OnSessionSaved);
            EventManager.SubscribeTo<GuiWizard.Config>(EventManager.Event.OnShowWizard, OnShowWizard);
            EventManager.SubscribeTo<PlannedReading>(EventManager.Event.OnEditReading, OnEditReading);
            EventManager.SubscribeTo<Tuple<PlannedReading, Action>>(EventManager.Event.OnPromptDeleteReading, OnPromptDeleteReading);
            EventManager.SubscribeTo(EventManager.Event.OnCreateUser, OnCreateUser);
            EventManager.SubscribeTo<User>(EventManager.Event.OnEditTeacher, OnEditTeacher);
            EventManager.SubscribeTo<Report>(EventManager.Event.OnCreateReport, OnCreateReport);
            EventManager.SubscribeTo(EventManager.Event.OnLoginSessionExpired, OnLoginSessionExpired);
            EventManager.SubscribeTo(EventManager.Event.OnTrackerNotFound, () => Toast.Show(LanguageManager.Instance.GetTextValue("error.notracker"), true));
            EventManager.SubscribeTo(EventManager.Event.OnTrackerInvalid, () => Toast.Show(LanguageManager.Instance.GetTextValue("error.invalidtracker"), true));
        }

        private void OnTeacherLoggedIn(MonoBehaviour sender, User teacher)
        {
            Transit(ScreenTransition.CreatePushTransition<GuiTeacherMain>());
        }

        /// <summary>
        /// Book selection is shown once the student's next planned reading has been loaded for the
        /// selected school; a failed load leaves the current screen.
        /// </summary>
        private void OnStudentLoggedIn()
        {
            var user = Login.CurrentUser;
            var institution = Login.SelectedInstitution;
            if (user == null)
            {
                return;
            }
            var task = TaskFactory.Create("NextPlannedReading")
                .AddJob("NextPlannedReading",
                    t => Server.GetNextPlannedReading(user.Id, institution?.Id ?? 0,
                        (bundle, s) => t.MarkJobSuccess("bundle", bundle),
                        (e, s) => t.MarkJobFailed()))
                .SetOnComplete((carry, success) =>
                {
                    if (success)
                    {
                        // Pushed before it is given the books, which it lays out with lookups
                        // that pass over an inactive screen.
                        var bundle = carry.GetValue<NextReadingBundle>("bundle");
                        Transit(ScreenTransition.CreateCustomTransition<GuiBookSelection>(c => c.PushScreen<GuiBookSelection>()?.Initialize(bundle)));
                    }
                });
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }

        private void OnLogout()
        {
            Login.Logout();
            Transit(ScreenTransition.CreateCustomTransition<GuiLogin>(c => c.ResetScreenStackTo<GuiLogin>()));
        }

        private void OnSessionSaved(MonoBehaviour sender, SessionData data)
        {
            if (data?.Info == null)
            {
                return;
            }
            if (data.Info.IsCompleted)
            {
                Transit(ScreenTransition.CreatePushTransition<GuiBookSurvey, SessionData>(data));
            }
            else
            {
                Transit(ScreenTransition.CreateCustomTransition<GuiBookSelection>(c =>
                {
                    // A logout has already removed the book; only a book still on top is left.
                    if (c.GetCurrentScreen() is GuiBook)
                    {
                        c.ResetScreenStackTo<GuiBookSelection>(true, false);
                    }
                }));
            }
        }

        private void OnShowWizard(MonoBehaviour sender, GuiWizard.Config config)
        {
            Transit(ScreenTransition.CreatePushTransition<GuiWizard.GuiWizard, GuiWizard.Config>(config));
        }

        /// <summary>
        /// The reading is edited in the reading settings wizard over the books of the selected
        /// school; completing the wizard saves the reading with its new settings.
        /// </summary>
        private void OnEditReading(MonoBehaviour sender, PlannedReading reading)
        {
            var institution = Login.SelectedInstitution;
            var task = TaskFactory.Create("EditReading")
                .AddJob("GetBookInfosForInstitutions", t => Server.GetBookInfosForInstitutions(new[] { institution.Id },
                    (books, s) => t.MarkJobSuccess("books", books),
                    (e, s) => t.MarkJobFailed()))
                .SetOnComplete((carry, success) =>
                {
                    if (success)
                    {
                        var wizard = new ReadingSettingsWizardController(institution.Plan, reading.Settings, carry.GetValue<List<BookInfo>>("books"),
                            settings => SaveReading(reading, settings),
                            () => Toast.Show(LanguageManager.Instance.GetTextValue("error.reading.nobooks")),
                            institution.AllowAccessToWebGlClient);
                        OnShowWizard(this, wizard.GetWizardConfig());
                    }
                });
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }

        private void SaveReading(PlannedReading reading, ReadingSettings settings)
        {
            reading.Settings = settings;
            var task = TaskFactory.Create("SavePlannedReading")
                .AddJob("SavePlannedReading", t => Server.SavePlannedReading(reading, (r, s) => t.MarkJobComplete(s)))
                .SetOnComplete((carry, success) => GoBackIf(success));
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }

        /// <summary>
        /// Asks first. Yes excludes the reading's users from it, which takes it off their planned
        /// readings; then the given action runs and the screen below loads again.
        /// </summary>
        private void OnPromptDeleteReading(MonoBehaviour sender, Tuple<PlannedReading, Action> prompt)
        {
            var args = new GuiDialog.Args
            {
                Header = LanguageManager.Instance.GetTextValue("student.reading.dialog.header"),
                Subtitle = LanguageManager.Instance.GetTextValue("student.reading.dialog.question"),
            };
            args.AddOption(LanguageManager.Instance.GetTextValue("main.no"), null);
            args.AddOption(LanguageManager.Instance.GetTextValue("main.yes"), d => DeleteReading(prompt.Item1, prompt.Item2));
            Transit(ScreenTransition.CreatePushTransition<GuiDialog, GuiDialog.Args>(args));
        }

        private void DeleteReading(PlannedReading reading, Action onDeleted)
        {
            var task = TaskFactory.Create("DeletePlannedReading");
            foreach (long userId in reading.Users)
            {
                task.AddJob("ExcludeUserFromPlannedReading", t => Server.ExcludeUserFromPlannedReading(reading.Id, userId, true,
                    (r, s) => t.MarkJobSuccess(),
                    (e, s) => t.MarkJobFailed()));
            }
            task.SetOnComplete((carry, success) =>
            {
                if (success)
                {
                    onDeleted?.Invoke();
                    RefreshScreen();
                }
            });
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }

        /// <summary>
        /// A new student of the selected school is filled in with the user settings wizard and
        /// registered; the server's refusal is shown.
        /// </summary>
        private void OnCreateUser()
        {
            var student = new User();
            var wizard = new UserSettingsWizardController(student, Login.SelectedInstitution, new UserSettings { User = student }, Culture,
                RegisterUser, Toast.ShowError);
            OnShowWizard(this, wizard.GetWizardConfig());
        }

        /// <summary>
        /// The new student's settings are saved under the id that the server gave them, at the
        /// school they were registered at.
        /// </summary>
        private void RegisterUser(UserSettings settings, RegisterModel account)
        {
            var task = TaskFactory.Create("RegisterUser")
                .AddJob("Register", t => Server.Register(account,
                    (id, s) => { settings.Id = id; settings.InstitutionId = account.InstitutionId; t.MarkJobSuccess(); },
                    (e, s) => { Toast.ShowError(e.Code); t.MarkJobFailed(); }))
                .AddJob("SaveUserSettings", t => Server.SaveUserSettings(settings, (r, s) => t.MarkJobSuccess(), (e, s) => t.MarkJobFailed()))
                .SetOnComplete((carry, success) => GoBackIf(success));
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }

        /// <summary>
        /// The teacher's own account and settings at the selected school, in the user settings
        /// wizard; completing it saves both.
        /// </summary>
        private void OnEditTeacher(MonoBehaviour sender, User teacher)
        {
            var institution = Login.SelectedInstitution;
            var task = TaskFactory.Create("EditTeacher")
                .AddJob("GetUserSettings", t => Server.GetUserSettings(teacher.Id, institution.Id,
                    (settings, s) => t.MarkJobSuccess("settings", settings),
                    (e, s) => t.MarkJobFailed()))
                .SetOnComplete((carry, success) =>
                {
                    if (success)
                    {
                        var wizard = new UserSettingsWizardController(teacher, institution, carry.GetValue<UserSettings>("settings"), Culture,
                            SaveTeacher, Toast.ShowError);
                        OnShowWizard(this, wizard.GetWizardConfig());
                    }
                });
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }

        private void SaveTeacher(UserSettings settings, RegisterModel account)
        {
            var task = TaskFactory.Create("SaveTeacher")
                .AddJob("UpdateUser", t => Server.UpdateUser(account, (r, s) => t.MarkJobSuccess(), (e, s) => t.MarkJobFailed()))
                .AddJob("SaveUserSettings", t => Server.SaveUserSettings(settings, (r, s) => t.MarkJobSuccess(), (e, s) => t.MarkJobFailed()))
                .SetOnComplete((carry, success) => GoBackIf(success));
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }

        /// <summary>
        /// The report is created on the server, and the screen holding the report list loads it
        /// again.
        /// </summary>
        private void OnCreateReport(MonoBehaviour sender, Report report)
        {
            var task = TaskFactory.Create("CreateReport")
                .AddJob("CreateReport", t => Server.CreateReport(report, (r, s) => t.MarkJobSuccess(), (e, s) => t.MarkJobFailed()))
                .SetOnComplete((carry, success) =>
                {
                    if (success)
                    {
                        RefreshScreen();
                    }
                });
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }

        /// <summary>
        /// The request that found the login expired was dropped, so the job waiting for it fails
        /// now instead of at its timeout; then the user goes back to the login screen.
        /// </summary>
        private void OnLoginSessionExpired()
        {
            EventManager.TriggerEvent(EventManager.Event.OnUnhandledServerError);
            EventManager.TriggerEvent(EventManager.Event.OnLogout);
        }

        /// <summary>
        /// Closes the wizard once its work is saved, and shows the screen below loaded again.
        /// </summary>
        private void GoBackIf(bool success)
        {
            if (success)
            {
                EventManager.TriggerEvent(EventManager.Event.OnBack);
            }
        }

        /// <summary>
        /// Shows the top screen again with its data loaded anew.
        /// </summary>
        private void RefreshScreen()
        {
            Transit(ScreenTransition.CreateCustomTransition<IGuiScreen>(c => c.SecureScreen<IGuiScreen>(false, true)));
        }

        private void Transit(ScreenTransition transition)
        {
            EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, transition);
        }
    }
}

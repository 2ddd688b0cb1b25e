using SytaRen.Loading;
using SytaRen.Screen;
using SytaRen.Screen.Transition;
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
    /// back from the book to book selection when the reading was ended early.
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

        private void Awake()
        {
            EventManager.SubscribeTo<User>(EventManager.Event.OnTeacherLoggedIn, OnTeacherLoggedIn);
            EventManager.SubscribeTo(EventManager.Event.OnStudentLoggedIn, OnStudentLoggedIn);
            EventManager.SubscribeTo(EventManager.Event.OnLogout, OnLogout);
            EventManager.SubscribeTo<SessionData>(EventManager.Event.OnSessionSaved, OnSessionSaved);
            EventManager.SubscribeTo<GuiWizard.Config>(EventManager.Event.OnShowWizard, OnShowWizard);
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

        private void Transit(ScreenTransition transition)
        {
            EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, transition);
        }
    }
}

/*
 * Runs the program's event handlers end to end. Each test builds a ProgramScene with a teacher
 * logged in at one school and registers answers on its LocalServer by request path. It then raises
 * an EventManager event or clicks a button, and steps frames with StepUntil until the server calls
 * and screen changes have arrived. Wizard waits for the wizard screen plus one frame, while
 * Complete, Type and Raise act for the user's click, the user's typing and the program's event.
 * Bodies sent to the server are checked either as JSON read back into transfer types or as form
 * text with Contains. ShownScreen counts the shows that reload data, so a test can tell that the
 * screen below was reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SytaRen.Extensions;
using SytaRen.Loading;
using SytaRen.Screen;
using SytaRen.Screen.Wizard;
using SytaRen.Services;
using SytaRen.Table;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Report;
using SytaRen.TransferModel.User;
using SytaRen.Web;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// The events that the teacher's buttons, the server connection and the eye tracker raise,
    /// handled in the program's container: each reaches its wizard, dialog, toast and server call.
    /// </summary>
    [Collection("EngineLoop")]
    public class EventHandlerTests
    {
        /// <summary>
        /// School id 7 and teacher id 3 reappear in the asserted request bodies as
        /// "InstitutionId=7" and "UserId=3".
        /// </summary>
        private static readonly Institution School = new Institution { Id = 7, Name = "Nord" };
        /// <summary>
        /// The teacher's only institution is School, so LoggedIn, which takes Institutions[0],
        /// selects it.
        /// </summary>
        private static readonly User Teacher = new User { Id = 3, Username = "lene", FullName = "Lene", IsTeacher = true, Institutions = { School } };

        /// <summary>
        /// The program with the teacher logged in at the school.
        /// </summary>
        private static ProgramScene Scene()
        {
            var scene = new ProgramScene();
            // ShownScreen is held as a prefab so tests can push it as the screen that stands
            // below.
            scene.Prefab<ShownScreen>("Screen/ShownScreen");
            // Sets the user directly, so no login request is made.
            scene.LoggedIn(Teacher);
            return scene;
        }

        private static GuiWizard.GuiWizard Wizard(ProgramScene scene)
        {
            // StepUntil gives up after its frame cap, and the message names what failed to appear.
            Assert.True(scene.StepUntil(() => scene.Top<GuiWizard.GuiWizard>() != null), "the wizard is shown");
            // The wizard sets up its buttons when it starts, on the next frame.
            EngineLoop.Step();
            return scene.Top<GuiWizard.GuiWizard>();
        }

        private static void Complete(GuiWizard.GuiWizard wizard)
        {
            // Passing true includes inactive children. First throws if there is no button named
            // buttonComplete.
            wizard.GetComponentsInChildren<Button>(true).First(b => b.name == "buttonComplete").onClick.Invoke();
        }

        private static void Type(GuiWizard.GuiWizard wizard, string tag, string text)
        {
            // Sets the field's text directly, as typing would leave it.
            wizard.GetWizardComponent<TMP_InputField>(tag).text = text;
        }

        private static void Raise(ProgramScene scene, EventManager.Event e, object payload = null)
        {
            // The sender is null, and the payload is what the handler receives, such as a
            // PlannedReading or a Tuple.
            scene.Events.TriggerEvent(e, null, payload);
        }

        [Fact]
        public void EditReading_OpensTheSettingsWizardOverTheSchoolsBooks_AndCompletingSavesTheReading()
        {
            using (var scene = Scene())
            {
                string saved = null;
                // One accessible book with id 1, the id named in the reading's BookOptions, so the
                // selector has a book to toggle.
                scene.Server.On("api/v1/book", body => new[] { new BookInfo { Id = 1, IsAccessible = true, Metadata = new ZipBookMeta { Title = "Ræven" } } });
                // Records the posted body and answers the new id as bare text. The later check
                // that reading.Id is 9 shows that the handler writes the id into the same object
                // that was raised.
                scene.Server.On("api/v1/plannedreading", body => { saved = body; return "9"; });
                var reading = new PlannedReading { InstitutionId = School.Id, Users = { 5 } };
                reading.Settings.BookOptions = new List<long> { 1 };

                Raise(scene, EventManager.Event.OnEditReading, reading);
                var wizard = Wizard(scene);
                // Completing waits until the selector has toggled a book id, which happens only
                // after the book list answer has arrived.
                Assert.True(scene.StepUntil(() => wizard.GetWizardComponent<GuiWizBookSelector>("books").GetToggledBookIds()?.Any() == true));
                Complete(wizard);

                // Both conditions must hold: the body was posted and the wizard is no longer on
                // top.
                Assert.True(scene.StepUntil(() => saved != null && scene.Top<GuiWizard.GuiWizard>() == null), "saved and closed");
                var sent = JsonConvert.DeserializeObject<PlannedReading>(saved);
                // The book options and users reach the server unchanged from the raised reading.
                Assert.Equal(new long[] { 1 }, sent.Settings.BookOptions);
                Assert.Equal(new long[] { 5 }, sent.Users);
                Assert.Equal(9, reading.Id);
            }
        }

        [Fact]
        public void PromptDeleteReading_AsksFirst_AndYesExcludesTheReadingsUserAndLoadsTheScreenAgain()
        {
            using (var scene = Scene())
            {
                string excluded = null;
                bool done = false;
                // The exclude path answers "true". The test later reads that same text back as the
                // recorded body, because the handler stores the body and not its own reply.
                scene.Server.On("api/v1/plannedreading/exclude", body => { excluded = body; return "true"; });
                scene.Transit(Screen.Transition.ScreenTransition.CreatePushTransition<ShownScreen>());
                // The screen that should be shown again after the deletion.
                var below = scene.Top<ShownScreen>();
                var reading = new PlannedReading { Id = 9, Users = { 5 } };

                // The payload pairs the reading with a callback, and the test checks that the
                // callback ran after the exclusion.
                Raise(scene, EventManager.Event.OnPromptDeleteReading, new Tuple<PlannedReading, Action>(reading, () => done = true));
                var options = scene.Top<GuiDialog>().GetComponentsInChildren<GuiDialogItem>();
                // The dialog offers two options, and nothing is sent before one is chosen. The
                // second option is the one that confirms.
                Assert.Equal(2, options.Length);
                Assert.Null(excluded);
                options[1].GetButton().onClick.Invoke();

                // Waits for Refreshes to reach 2, taken as the sign that the screen below was
                // shown again with fresh data.
                Assert.True(scene.StepUntil(() => below.Refreshes == 2), "the screen below loads again");
                Assert.Equal("true", excluded);
                Assert.True(done);
                // The same instance stays on top, so the screen is reloaded in place and not
                // pushed anew.
                Assert.Same(below, scene.Top<ShownScreen>());
            }
        }

        [Fact]
        public void CreateUser_OpensTheUserWizardForANewStudent_AndCompletingRegistersThemAndSavesTheirSettings()
        {
            using (var scene = Scene())
            {
                string registered = null, settings = null;
                // Declared as object so the refused case can swap in a Status. The handler reads
                // answer when each request arrives, so the change before the second Fill takes
                // effect.
                object answer = "42";
                scene.Server.On("api/v1/account/register", body => { registered = body; return answer; });
                scene.Server.On("api/v1/user/settings", body => { settings = body; return "true"; });
                // Raises the create event, waits for the wizard, fills the four inputs and the
                // sharing dropdown, and completes. It returns the wizard so the refused case can
                // check that it stays on top.
                GuiWizard.GuiWizard Fill()
                {
                    Raise(scene, EventManager.Event.OnCreateUser);
                    var wizard = Wizard(scene);
                    Type(wizard, "inputUsername", "anna");
                    Type(wizard, "inputFullName", "Anna Berg");
                    Type(wizard, "inputPassword", "hemmelig");
                    Type(wizard, "inputPasswordRepeat", "hemmelig");
                    wizard.GetWizardComponent<TMP_Dropdown>("ddSharing").SetValueByTag(SharingLevel.All);
                    Complete(wizard);
                    return wizard;
                }

                Fill();
                // Waits for the settings body, which is sent only after registration has answered.
                Assert.True(scene.StepUntil(() => settings != null && scene.Top<GuiWizard.GuiWizard>() == null), "registered, saved and closed");
                Assert.Contains("Username=anna", registered);
                Assert.Contains("Password=hemmelig", registered);
                // Form fields: the institution comes from the selected School, and the new user is
                // not a teacher.
                Assert.Contains("InstitutionId=7", registered);
                Assert.Contains("IsTeacher=False", registered);
                var saved = JsonConvert.DeserializeObject<UserSettings>(settings);
                // The settings carry id 42, the register answer, so the settings are saved for the
                // newly created user.
                Assert.Equal(42, saved.Id);
                Assert.Equal(School.Id, saved.InstitutionId);
                Assert.Equal(SharingLevel.All, saved.SharingNotes);

                // A refused register sends no settings, and the wizard stays open.
                registered = settings = null;
                // The register path now answers 400 with an error body, through LocalServer's
                // Status.
                answer = new ProgramScene.LocalServer.Status { Code = 400, Body = new { error = "taken" } };
                var refused = Fill();
                // Cast to the concrete Toast to reach its gameObject.
                var toast = (Toast)scene.Container.Resolve<IToast>();
                // Waits until the register request was made and the toast is showing.
                Assert.True(scene.StepUntil(() => registered != null && toast.gameObject.activeSelf), "refused and told");
                Assert.Null(settings);
                Assert.Same(refused, scene.Top<GuiWizard.GuiWizard>());
            }
        }

        [Fact]
        public void EditTeacher_OpensTheTeachersOwnSettings_AndCompletingSavesAccountAndSettings()
        {
            using (var scene = Scene())
            {
                // The same object that LoggedIn set on the login manager.
                var teacher = scene.Container.Resolve<ILoginManager>().CurrentUser;
                string updated = null, settings = null;
                scene.Server.On("api/v1/user/settings", body =>
                {
                    // An empty body marks the request that loads the settings; a non-empty one is
                    // the save. Both use the same path.
                    if (body.Length == 0)
                    {
                        return new UserSettings { User = teacher, InstitutionId = School.Id, SharingNotes = SharingLevel.Institution };
                    }
                    settings = body;
                    return "true";
                });
                // The account update answers with the teacher object itself.
                scene.Server.On("api/v1/account/update", body => { updated = body; return teacher; });

                Raise(scene, EventManager.Event.OnEditTeacher, teacher);
                var wizard = Wizard(scene);
                // The wizard is filled from the user being edited.
                Assert.Equal("Lene", wizard.GetWizardComponent<TMP_InputField>("inputFullName").text);
                Type(wizard, "inputFullName", "Lene Holm");
                Complete(wizard);

                Assert.True(scene.StepUntil(() => settings != null && scene.Top<GuiWizard.GuiWizard>() == null), "saved and closed");
                Assert.Contains("UserId=3", updated);
                // The space in the new name is sent form-encoded as "+".
                Assert.Contains("FullName=Lene+Holm", updated);
                // The sharing level loaded from the server is sent back unchanged.
                Assert.Equal(SharingLevel.Institution, JsonConvert.DeserializeObject<UserSettings>(settings).SharingNotes);
            }
        }

        [Fact]
        public void StudentProfile_TellsWhenTheBooksFailToLoad_AndKeepsTheWizardOpenWhenSavingFails()
        {
            using (var scene = Scene())
            {
                var student = new User { Id = 5, FullName = "Ida", Institutions = { School } };
                // Passing true finds the label while the toast is still inactive, as HoldCanvas
                // leaves it.
                var told = ((Toast)scene.Container.Resolve<IToast>()).GetComponentsInChildren<TMP_Text>(true).First(t => t.name == "Label");
                int saves = 0;
                // Loads answer the student's settings; each save is counted and answered with
                // status 500.
                scene.Server.On("api/v1/user/settings", body =>
                {
                    if (body.Length == 0)
                    {
                        return new UserSettings { User = student };
                    }
                    saves++;
                    return new ProgramScene.LocalServer.Status { Code = 500 };
                });
                // The panel as the student screen holds it; the school's books are not answered.
                scene.Prefab<Image>("Instantiate/General/ImageShadow");
                // Created through the container so its injected services are filled. The
                // serialized fields are then set by hand below.
                var panel = scene.Container.InstantiateComponentOnNewGameObject<StudentProfilePanel>();
                foreach (var label in new[] { "labelHeader", "labelDetails", "labelEdit" })
                {
                    Fields.Set(panel, label, ProgramScene.Part<TextMeshProUGUI>(panel, label));
                }
                // labelExtra sits under a "Covers" child rather than directly under the panel.
                Fields.Set(panel, "labelExtra", ProgramScene.Part<TextMeshProUGUI>(ProgramScene.Part<RectTransform>(panel, "Covers"), "labelExtra"));
                var edit = ProgramScene.Part<Button>(panel, "Edit");
                Fields.Set(panel, "btnEdit", edit);
                panel.SetUser(student);
                // The book path has no handler yet, so LocalServer answers 404, and the toast
                // label shows the key error.reading.nobooks.
                Assert.True(scene.StepUntil(() => told.text == "error.reading.nobooks"), "told");

                scene.Server.On("api/v1/book", body => new[] { new BookInfo { Id = 1, IsAccessible = true, Metadata = new ZipBookMeta { Title = "Ræven" } } });
                // With the book path now answered, SetDirty makes the panel load again, which
                // fills labelDetails.
                panel.SetDirty();
                Assert.True(scene.StepUntil(() => panel.GetComponentsInChildren<TMP_Text>().Any(t => t.name == "labelDetails" && t.text != "")), "loaded");
                edit.onClick.Invoke();
                var wizard = Wizard(scene);
                Assert.True(scene.StepUntil(() => wizard.GetWizardComponent<GuiWizBookSelector>("books").GetToggledBookIds()?.Any() == true));
                Complete(wizard);

                var loading = scene.Container.Resolve<GuiLoading>();
                // Waits until exactly one save was made and the loading overlay has finished.
                Assert.True(scene.StepUntil(() => saves == 1 && !loading.IsLoading()), "the save is refused");
                // The refused save leaves the same wizard on top.
                Assert.Same(wizard, scene.Top<GuiWizard.GuiWizard>());
            }
        }

        /// <summary>
        /// The group's screen with its planned readings and its reports list.
        /// </summary>
        private static void HoldGroupScreen(ProgramScene scene)
        {
            // One text prefab serves as both header and cell text for the two tables.
            var text = scene.Prefab<TextMeshProUGUI>("Test/TableText");
            var screen = scene.Prefab<GuiPlannedReadings>("Screen/GuiPlannedReadings");
            var reports = ProgramScene.Part<GuiGroupReportsList>(screen, "Reports");
            // Each owner gets a TableView child wired with that prefab and then set into the
            // owner's field of the same name.
            foreach (var (owner, field) in new (Component, string)[] { (screen, "tableReadings"), (reports, "tableReports") })
            {
                var table = ProgramScene.Part<TableView>(owner, field);
                Fields.Set(table, "headerPrefab", text);
                Fields.Set(table, "textPrefab", text);
                Fields.Set(owner, field, table);
            }
            // The same pattern applies to the two create buttons: each gets its label, an icon
            // under IconHolder, and a right label.
            foreach (var (owner, field) in new (Component, string)[] { (screen, "btnCreateReading"), (reports, "btnCreateReport") })
            {
                var button = ProgramScene.Part<DRASATORComboButton>(owner, field);
                Fields.Set(button, "label", ProgramScene.Part<TextMeshProUGUI>(button, "Label"));
                Fields.Set(button, "icon", ProgramScene.Part<Image>(ProgramScene.Part<RectTransform>(button, "IconHolder"), "Icon"));
                Fields.Set(button, "labelRight", ProgramScene.Part<TextMeshProUGUI>(button, "LabelRight"));
                Fields.Set(owner, field, button);
            }
            Fields.Set(screen, "header", ProgramScene.Header(screen));
            Fields.Set(screen, "reports", reports);
        }

        [Fact]
        public void GroupScreenListsTheGroupsReports_AndANewReportIsCreatedAndListedAgain()
        {
            using (var scene = Scene())
            {
                HoldGroupScreen(scene);
                // Loads one text key, report.columns, for the reports table's column headers.
                scene.Texts("report.columns=Titel|Grundlag|Periode|Slet");
                var reports = new List<ReportInfo> { new ReportInfo(11, 4) { Title = "Marts" } };
                string created = null;
                // The group with id 4 at School. Readings and templates answer empty arrays, so
                // only reports fill a table.
                scene.Server.On("api/v1/readinggroup", body => new[] { new ReadingGroup { Id = 4, Name = "3.A", InstitutionId = School.Id } });
                scene.Server.On("api/v1/plannedreading", body => new PlannedReading[0]);
                scene.Server.On("api/v1/report/template", body => new ReportTemplate[0]);
                // Serves the shared reports list on every request, so a report added to it appears
                // on the next fetch.
                scene.Server.On("api/v1/report/info", body => reports);
                // Creating a report records the body, adds report 12 to the list and answers its
                // id.
                scene.Server.On("api/v1/report", body => { created = body; reports.Add(new ReportInfo(12, 4) { Title = "Ny" }); return "12"; });

                // The teacher's main screen stands below, as the group is opened from it.
                scene.Transit(Screen.Transition.ScreenTransition.CreatePushTransition<ShownScreen>());
                // Opens group 4's screen over the screen below.
                scene.Transit(GuiStudent.TransitionGroupOfPlannedReading(4));
                Assert.True(scene.StepUntil(() => scene.Top<GuiPlannedReadings>() != null), "the group's screen is shown");
                var list = scene.Top<GuiPlannedReadings>().GetComponentInChildren<GuiGroupReportsList>();
                // Reads the texts again on each call, so it sees rows added after the new fetch.
                Func<IEnumerable<string>> titles = () => list.GetComponentsInChildren<TMP_Text>().Select(t => t.text);
                Assert.Contains("Marts", titles());

                list.GetComponentsInChildren<Button>().First(b => b.name == "btnCreateReport").onClick.Invoke();

                Assert.True(scene.StepUntil(() => titles().Contains("Ny")), "the new report is listed");
                // The created report carries group id 4.
                Assert.Equal(4, JsonConvert.DeserializeObject<Report>(created).Info.GroupId);
            }
        }

        [Fact]
        public void ExpiredLogin_FailsTheWaitingJobAtOnce_AndGoesBackToTheLoginScreen()
        {
            using (var scene = Scene())
            {
                // The expiry lies one minute in the past. The token is signed with
                // LocalServer.Secret, as Token signs its tokens.
                var claims = new Dictionary<string, object> { { "id", Teacher.Id }, { "exp", DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds() } };
                var jwt = new JWT.JwtEncoder(new JWT.Algorithms.HMACSHA256Algorithm(), new JWT.Serializers.JsonNetSerializer(), new JWT.JwtBase64UrlEncoder()).Encode(claims, ProgramScene.LocalServer.Secret);
                // A token response shaped like the auth server's answer; expires_in says 3600
                // while the token's own expiry has already passed.
                scene.Container.Resolve<IHttpConnection>().Authenticate($"{{\"access_token\":\"{jwt}\",\"expires_in\":3600,\"token_type\":\"Bearer\"}}");
                scene.Transit(Screen.Transition.ScreenTransition.CreatePushTransition<ShownScreen>());
                bool? loaded = null;
                // One job whose callbacks mark it complete or failed. OnComplete records the
                // success flag, which stays null until the task ends.
                var task = scene.Container.Resolve<LoadingTask.Factory>().Create("Students")
                    .AddJob("GetUserStatsForInstitution", t => t.Server.GetUserStatsForInstitution(School.Id, null, (r, s) => t.MarkJobComplete(s), (e, s) => t.MarkJobFailed()))
                    .SetOnComplete((carry, success) => loaded = success);

                // Hands the task to the program's loading through the StartLoading event.
                scene.Events.TriggerEvent(EventManager.Event.StartLoading, null, task);

                // Waits only for the task to end, with no timeout of its own.
                Assert.True(scene.StepUntil(() => loaded != null), "the job ends before its timeout");
                Assert.False(loaded);
                Assert.NotNull(scene.Top<GuiLogin>());
                // GuiLogin is the only screen left, so the ShownScreen pushed before is gone.
                Assert.Equal(1, scene.Screens.Count);
                Assert.Null(scene.Container.Resolve<ILoginManager>().CurrentUser);
            }
        }

        [Fact]
        public void TrackerNotFoundOrRefused_IsToldInAStickyToast()
        {
            using (var scene = Scene())
            {
                var toast = (Toast)scene.Container.Resolve<IToast>();
                var label = toast.GetComponentsInChildren<TMP_Text>(true).First(t => t.name == "Label");

                Raise(scene, EventManager.Event.OnTrackerNotFound);
                // The toast starts inactive, so activeSelf shows it was opened by the event.
                Assert.True(toast.gameObject.activeSelf);
                Assert.Equal("error.notracker", label.text);
                Raise(scene, EventManager.Event.OnTrackerInvalid);
                // The second event replaces the text in the same toast.
                Assert.Equal("error.invalidtracker", label.text);
                // Passing true finds the Warning icon even when it is hidden; the test requires it
                // to be active.
                Assert.True(toast.GetComponentsInChildren<Image>(true).First(i => i.name == "Warning").gameObject.activeSelf);
            }
        }

        [Fact]
        public void NewToastWhileTheLastFadesOut_StaysShown_AndAStickyOneOutlastsAnEarlierAutoHide()
        {
            using (var scene = Scene())
            {
                var toast = (Toast)scene.Container.Resolve<IToast>();

                // "a" hides itself after three seconds; "b" comes while it fades out.
                toast.Show("a");
                // Steps 3.1 seconds, 0.1 past the auto-hide, so "a" is fading when "b" is shown.
                EngineLoop.Step(3.1f);
                toast.Show("b");
                EngineLoop.Step(1f);
                Assert.True(toast.gameObject.activeSelf, "the new toast stays");

                // A sticky toast one second after "c" stays past the time "c" would have hidden.
                toast.Show("c");
                // The sticky toast comes one second after "c"; the five frames then take the clock
                // to six seconds after "c", past its three-second hide.
                EngineLoop.Step(1f);
                Raise(scene, EventManager.Event.OnTrackerNotFound);
                for (int i = 0; i < 5; i++)
                {
                    EngineLoop.Step(1f);
                }
                Assert.True(toast.gameObject.activeSelf, "the sticky toast stays");
            }
        }
    }

    /// <summary>
    /// A screen that counts how often it is shown with its data loaded anew.
    /// </summary>
    public class ShownScreen : TestScreen
    {
        /// <summary>
        /// Counts only the shows with refresh set; shows without it leave the count unchanged.
        /// </summary>
        public int Refreshes { get; private set; }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            Refreshes += refresh ? 1 : 0;
            return base.Show(reset, refresh, subscreens);
        }
    }
}

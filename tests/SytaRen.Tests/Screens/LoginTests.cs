/*
 * Drives the login screen in a ProgramScene whose server gives a set answer per request path. Each
 * test starts at the login screen or builds a screen prefab by hand, fills fields or presses
 * buttons, then steps the engine loop until the expected screen or state shows up. The first test
 * needs a refused login to give the button back and empty the password before the right one
 * reaches book selection. The second needs a refused password change to end the loading. The third
 * shows the teacher screen with its parts wired in.
 */
using System.Collections.Generic;
using System.Linq;
using SytaRen.Loading;
using SytaRen.Screen;
using SytaRen.Services;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.User;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// The login screen as the program starts with it, in the default login method: the local form.
    /// </summary>
    [Collection("EngineLoop")]
    public class LoginTests
    {
        /// <summary>
        /// A wrong password must make the button usable again and empty the password field. Only
        /// then does the right password log in, open book selection and make user 7 the current
        /// user.
        /// </summary>
        [Fact]
        public void LocalForm_LogsInThroughTheLoginManager_AfterAFailedTryFreesIt()
        {
            using (var scene = new ProgramScene())
            {
                // Id 7 is the value the last assertion expects from ILoginManager.CurrentUser.
                var student = new User { Id = 7, FullName = "Ida", Institutions = { new Institution { Id = 2, Name = "Nord", District = new District { Id = 1 } } } };
                student.ConsentOptionKeys.Add(ConsentOptionKey.StudentDataAllowedToBeStored.ToString());
                // The whole form body is tested as one substring, so only user ida with password
                // hemmelig gets a token. The first try, with forkert, falls to the 400
                // invalid_grant branch.
                scene.Server.On("connect/token", form => form.Contains("username=ida&password=hemmelig")
                    ? ProgramScene.LocalServer.Token(7)
                    : new ProgramScene.LocalServer.Status { Code = 400, Body = new { error = "invalid_grant" } });
                // The user request answers with an array holding only the student, and the
                // next-reading bundle carries an empty BookProgress map rather than null.
                scene.Server.On("api/v1/user", _ => new[] { student });
                scene.Server.On("api/v1/plannedreading/next", _ => new NextReadingBundle { BookProgress = new Dictionary<long, int>() });
                // The fields are taken in child order, so index 0 is the username and index 1 is
                // the password.
                var form = scene.StartAtLogin().GetComponentInChildren<LocalLogin>();
                var fields = form.GetComponentsInChildren<TMP_InputField>();
                var button = form.GetComponentInChildren<Button>();

                fields[0].text = "ida";
                fields[1].text = "forkert";
                // The click runs at once, so the button is already disabled before any frame is
                // stepped.
                button.onClick.Invoke();
                Assert.False(button.interactable);
                // Assert.True requires StepUntil to reach the re-enabled button, which happens
                // once the refusal has been handled.
                Assert.True(scene.StepUntil(() => button.interactable));
                // The failed try leaves the password field empty.
                Assert.Equal("", fields[1].text);

                fields[1].text = "hemmelig";
                button.onClick.Invoke();
                // The second try must end with book selection as the top screen.
                Assert.True(scene.StepUntil(() => scene.Top<GuiBookSelection>() != null));
                Assert.Equal(7, scene.Container.Resolve<ILoginManager>().CurrentUser.Id);
            }
        }

        /// <summary>
        /// A user with the PasswordResetRequired notice is asked for a new password after login.
        /// Every account update is answered with 400 and counted, so the test can wait for exactly
        /// one refused update.
        /// </summary>
        [Fact]
        public void NewPasswordThatTheServerRefuses_EndsTheLoading_AndIsNotToldAsChanged()
        {
            using (var scene = new ProgramScene())
            {
                var user = new User { Id = 7, Username = "ida", Institutions = { new Institution { Id = 2, Name = "Nord", District = new District { Id = 1 } } } };
                user.Notices.Add(new JsonTuple<UserNotice, string>(UserNotice.PasswordResetRequired, null));
                int updates = 0;
                scene.Server.On("connect/token", _ => ProgramScene.LocalServer.Token(7));
                scene.Server.On("api/v1/user", _ => new[] { user });
                // The counter lets the wait below tell "not sent yet" apart from "sent and
                // handled".
                scene.Server.On("api/v1/account/update", _ => { updates++; return new ProgramScene.LocalServer.Status { Code = 400 }; });
                var form = scene.StartAtLogin().GetComponentInChildren<LocalLogin>();
                var fields = form.GetComponentsInChildren<TMP_InputField>();
                fields[0].text = "ida";
                fields[1].text = "gammel";
                form.GetComponentInChildren<Button>().onClick.Invoke();
                Assert.True(scene.StepUntil(() => scene.Top<GuiWizard.GuiWizard>() != null), "the new password is asked for");
                // One more frame runs after the wizard appears and before its components are
                // looked up.
                EngineLoop.Step();
                var wizard = scene.Top<GuiWizard.GuiWizard>();
                wizard.GetWizardComponent<TMP_InputField>("inputPassword").text = "abcdef";
                wizard.GetWizardComponent<TMP_InputField>("inputPasswordRepeat").text = "abcdef";
                // Both fields hold the same six-character password. The complete button is
                // searched among inactive children too.
                wizard.GetComponentsInChildren<Button>(true).First(b => b.name == "buttonComplete").onClick.Invoke();

                var loading = scene.Container.Resolve<GuiLoading>();
                // The condition needs the single update to be sent and the loading overlay to be
                // done. The loading check on its own could already hold before the request goes
                // out.
                Assert.True(scene.StepUntil(() => updates == 1 && !loading.IsLoading()), "the refused change ends the loading");
                // The toast's Label is found including inactive objects, and its text must not be
                // the password-changed key.
                var told = ((Toast)scene.Container.Resolve<IToast>()).GetComponentsInChildren<TMP_Text>(true).First(t => t.name == "Label");
                Assert.NotEqual("toast.passwordchanged", told.text);
            }
        }

        /// <summary>
        /// The teacher screen is shown with reset and no subscreens, and the first of its four tabs
        /// must come out highlighted.
        /// </summary>
        [Fact]
        public void TeachersScreen_ShowsWithItsTabsReset_WhenNoSchoolIsSelected()
        {
            using (var scene = new ProgramScene())
            {
                // The teacher's screen as far as showing it reaches: its search field and four tabs.
                var prefab = scene.Prefab<GuiTeacherMain>("Screen/GuiTeacherMain");
                // Fields.Set writes the prefab's fields by name, so each name must match the field
                // in the screen class.
                var search = ProgramScene.Part<SearchField>(prefab, "Search");
                Fields.Set(search, "input", ProgramScene.Part<TMP_InputField>(search, "Input"));
                Fields.Set(search, "deleteButton", ProgramScene.Part<Button>(search, "Delete"));
                Fields.Set(prefab, "searchField", search);
                var tabs = ProgramScene.Part<TabController>(prefab, "Tabs");
                // The four tab buttons are named Tab0 to Tab3.
                Fields.Set(tabs, "tabButtons", Enumerable.Range(0, 4).Select(i => ProgramScene.TextButton(tabs, "Tab" + i)).ToArray());
                Fields.Set(prefab, "tabs", tabs);
                // As for a teacher whose list of schools is empty, no school is selected.
                var main = scene.Container.InstantiatePrefabResourceForComponent<GuiTeacherMain>("Screen/GuiTeacherMain");

                main.Show(reset: true, refresh: true, new IGuiScreen[0]);

                // The first tab is selected; the tab labels are all the screen's texts.
                Assert.Equal(new[] { Color.white, Color.gray, Color.gray, Color.gray }, main.GetComponentsInChildren<TMP_Text>().Select(t => t.color));
            }
        }
    }
}

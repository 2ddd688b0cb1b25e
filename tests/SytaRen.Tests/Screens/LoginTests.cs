using System.Collections.Generic;
using SytaRen.Screen;
using SytaRen.Services;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.User;
using TMPro;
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
        [Fact]
        public void LocalForm_LogsInThroughTheLoginManager_AfterAFailedTryFreesIt()
        {
            using (var scene = new ProgramScene())
            {
                var student = new User { Id = 7, FullName = "Ida", Institutions = { new Institution { Id = 2, Name = "Nord", District = new District { Id = 1 } } } };
                student.ConsentOptionKeys.Add(ConsentOptionKey.StudentDataAllowedToBeStored.ToString());
                scene.Server.On("connect/token", form => form.Contains("username=ida&password=hemmelig")
                    ? ProgramScene.LocalServer.Token(7)
                    : new ProgramScene.LocalServer.Status { Code = 400, Body = new { error = "invalid_grant" } });
                scene.Server.On("api/v1/user", _ => new[] { student });
                scene.Server.On("api/v1/plannedreading/next", _ => new NextReadingBundle { BookProgress = new Dictionary<long, int>() });
                // As ApplicationSetup starts the program.
                scene.Screens.PushScreen<GuiLogin>(bypassTransition: false, invokeEndEvent: true);
                var form = scene.Top<GuiLogin>().GetComponentInChildren<LocalLogin>();
                var fields = form.GetComponentsInChildren<TMP_InputField>();
                var button = form.GetComponentInChildren<Button>();

                fields[0].text = "ida";
                fields[1].text = "forkert";
                button.onClick.Invoke();
                Assert.False(button.interactable);
                Assert.True(scene.StepUntil(() => button.interactable));
                Assert.Equal("", fields[1].text);

                fields[1].text = "hemmelig";
                button.onClick.Invoke();
                Assert.True(scene.StepUntil(() => scene.Top<GuiBookSelection>() != null));
                Assert.Equal(7, scene.Container.Resolve<ILoginManager>().CurrentUser.Id);
            }
        }
    }
}

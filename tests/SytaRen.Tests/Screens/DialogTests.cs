/*
 * Pushes a two-option GuiDialog through the InvokeTransition event in a fresh ProgramScene. The
 * test then checks that the dialog is active, that its GuiDialogItems show the labels in the order
 * the options were added, and that clicking the second item runs only that option's callback. The
 * using block disposes the scene, which closes its server and resets the engine loop.
 */
using System.Collections.Generic;
using System.Linq;
using SytaRen.Screen;
using SytaRen.Screen.Transition;
using TMPro;
using Xunit;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// A question pushed as the login manager, the quit warning and the delete prompts push it.
    /// </summary>
    [Collection("EngineLoop")]
    public class DialogTests
    {
        [Fact]
        public void PushedDialogShowsItsOptions_AndAClickCallsItsCallback()
        {
            using (var scene = new ProgramScene())
            {
                var chosen = new List<string>();
                var args = new GuiDialog.Args { Header = "Skole?", Orientation = GuiDialog.Orientation.Vertical };
                args.AddOption("Nord", d => chosen.Add("Nord"));
                args.AddOption("Syd", d => chosen.Add("Syd"));

                // The push goes through the transition event, as program code raises it, not
                // through the screen controller directly.
                scene.Transit(ScreenTransition.CreatePushTransition<GuiDialog, GuiDialog.Args>(args));

                var dialog = scene.Top<GuiDialog>();
                Assert.True(dialog.gameObject.activeInHierarchy);
                var items = dialog.GetComponentsInChildren<GuiDialogItem>();
                Assert.Equal(new[] { "Nord", "Syd" }, items.Select(i => i.GetComponentInChildren<TMP_Text>().text));
                // Invoking onClick directly runs the listener without any pointer input.
                items[1].GetButton().onClick.Invoke();
                Assert.Equal(new[] { "Syd" }, chosen);
            }
        }
    }
}

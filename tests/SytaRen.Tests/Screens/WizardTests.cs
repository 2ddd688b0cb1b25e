using System.Collections.Generic;
using System.Linq;
using GuiWizard;
using SytaRen.Screen.Wizard;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.User;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// The reading-settings wizard shown as its callers show it, through OnShowWizard.
    /// </summary>
    [Collection("EngineLoop")]
    public class WizardTests
    {
        [Fact]
        public void ReadingSettingsWizard_SwitchOptionsAndClearButtonCarryTheirTexts()
        {
            using (var scene = new ProgramScene())
            {
                scene.LoggedIn(new User { Id = 3, IsTeacher = true, Institutions = { new Institution { Id = 7, Name = "Nord" } } });
                scene.Texts("wizard.reading.termination.switch=Tid|Ord|Valg\nmain.clear=Ryd");
                var plan = new CustomerPlan { Features = new Dictionary<PlanFeature, int> { { PlanFeature.AllowHelpModes, 1 } } };
                var books = new List<BookInfo> { new BookInfo { Id = 1, IsAccessible = true, Metadata = new ZipBookMeta { Title = "Ræven" } } };
                var controller = new ReadingSettingsWizardController(plan, new ReadingSettings { AllowedHelp = new List<ReadingHelpType>() }, books, s => { }, () => { }, false);

                scene.Events.TriggerEvent(EventManager.Event.OnShowWizard, null, controller.GetWizardConfig());

                var wizard = scene.Top<GuiWizard.GuiWizard>();
                Assert.Equal(new[] { "Tid", "Ord", "Valg" }, wizard.GetWizardComponent<Switch>("switchTerm").GetComponentsInChildren<Toggle>().Select(t => t.GetComponentInChildren<TMP_Text>().text));
                Assert.Equal("Ryd", wizard.GetWizardComponent<Button>("btnFilterClear").GetComponentInChildren<TMP_Text>().text);
                Assert.False(wizard.IsOverlay());
            }
        }
    }
}

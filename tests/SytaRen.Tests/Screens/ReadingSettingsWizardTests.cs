/*
 * Tests the reading settings wizard through its controller. Each test builds a
 * ReadingSettingsWizardController from stored settings and three books, and raises OnShowWizard
 * with the controller's config. It then steps until the wizard is on top with its book tabs
 * filled, changes controls as a user would, and calls OnWizardCompleted. The controller hands its
 * result to the completion callback, which sets completed, and reports failures to the error
 * callback, which counts them in errors. The scene, logged in as teacher 3 of institution 7, is
 * built per test and disposed after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GuiWizard;
using SytaRen.DI.Factories;
using SytaRen.Help;
using SytaRen.Screen.Wizard;
using SytaRen.Services;
using SytaRen.Table;
using SytaRen.TransferModel.Book;
using SytaRen.Extensions;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.User;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// The reading settings wizard turning the chosen options into ReadingSettings: the
    /// controller's config shown as its callers show it (OnShowWizard) for a logged-in teacher,
    /// filled from stored settings, changed as the user changes the controls, and completed.
    /// </summary>
    [Collection("EngineLoop")]
    public class ReadingSettingsWizardTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets a fresh scene, which
        /// Dispose ends.
        /// </summary>
        private readonly ProgramScene scene = new ProgramScene();
        /// <summary>
        /// Books 1 and 2 are accessible. Book 3 is accessible but deleted. The publishers Alfa and
        /// Beta give the publisher filters their choices.
        /// </summary>
        private readonly List<BookInfo> books;
        /// <summary>
        /// Set by the completion callback. It stays null when completion is refused.
        /// </summary>
        private ReadingSettings completed = null;
        /// <summary>
        /// Counted by the error callback, once per report.
        /// </summary>
        private int errors = 0;
        /// <summary>
        /// Kept so that Complete calls OnWizardCompleted on the same controller whose config built
        /// the shown wizard.
        /// </summary>
        private ReadingSettingsWizardController controller;

        public ReadingSettingsWizardTests()
        {
            // The wizard is shown for a logged-in teacher, as in the program.
            scene.LoggedIn(new User { Id = 3, IsTeacher = true, Institutions = { new Institution { Id = 7, Name = "Nord" } } });
            books = new List<BookInfo>
            {
                new BookInfo { Id = 1, IsAccessible = true, Metadata = new ZipBookMeta { Title = "Ræven", Publisher = "Alfa" } },
                new BookInfo { Id = 2, IsAccessible = true, Metadata = new ZipBookMeta { Title = "Bamsen", Publisher = "Beta" } },
                new BookInfo { Id = 3, IsAccessible = true, IsDeleted = true, Metadata = new ZipBookMeta { Title = "Cirkus", Publisher = "Beta" } },
            };
        }

        public void Dispose()
        {
            scene.Dispose();
        }

        /// <summary>
        /// Shows the wizard of the controller and runs it up to the point where the user can
        /// choose.
        /// </summary>
        private GuiWizard.GuiWizard Open(ReadingSettings stored, bool allowWeb = false)
        {
            // The plan turns on the AllowHelpModes feature with value 1, which the sign-language
            // test relies on.
            var plan = new CustomerPlan { Features = new Dictionary<PlanFeature, int> { { PlanFeature.AllowHelpModes, 1 } } };
            // allowWeb is passed straight to the controller. The web tab test sets it to true.
            controller = new ReadingSettingsWizardController(plan, stored, books, s => completed = s, () => errors++, allowWeb);
            // The wizard is shown the way its callers show it: through the event, with a null
            // sender and the controller's config as the argument.
            scene.Events.TriggerEvent(EventManager.Event.OnShowWizard, null, controller.GetWizardConfig());
            scene.StepUntil(() => scene.Top<GuiWizard.GuiWizard>() != null);
            // The wizard starts its controller on its first frame; the controller waits a frame
            // before and after filling each book tab.
            for (int i = 0; i < 5; i++)
            {
                EngineLoop.Step();
            }
            return scene.Top<GuiWizard.GuiWizard>();
        }

        /// <summary>
        /// Books 1 and 2, start from progress, end by time after 15, the OpenDyslexic font and an
        /// empty list of allowed help.
        /// </summary>
        private static ReadingSettings Stored()
        {
            return new ReadingSettings
            {
                BookOptions = new List<long> { 1, 2 },
                StartRule = ReadingSettings.FromRule.Progress,
                EndRule = ReadingSettings.TerminationRule.ByTime,
                EndValue = 15,
                Font = "OpenDyslexic",
                AllowedHelp = new List<ReadingHelpType>()
            };
        }

        /// <summary>
        /// Returns the controller's answer: true when the settings were accepted and handed to the
        /// completion callback.
        /// </summary>
        private bool Complete(GuiWizard.GuiWizard wizard)
        {
            return controller.OnWizardCompleted(wizard);
        }

        /// <summary>
        /// Completing at once gives back each stored value. The ByTime rule shows the time spinner
        /// and hides the word field.
        /// </summary>
        [Fact]
        public void StoredSettings_ComeBackUnchanged_WhenNothingIsChosen()
        {
            var wizard = Open(Stored());

            Assert.True(Complete(wizard));
            // BookOptions is sorted first, so only the set of ids is compared.
            Assert.Equal(new long[] { 1, 2 }, completed.BookOptions.OrderBy(i => i));
            Assert.Equal(ReadingSettings.FromRule.Progress, completed.StartRule);
            Assert.Equal(ReadingSettings.TerminationRule.ByTime, completed.EndRule);
            Assert.Equal(15, completed.EndValue);
            Assert.Equal("OpenDyslexic", completed.Font);
            Assert.Empty(completed.AllowedHelp);
            Assert.True(wizard.GetWizardComponent("spinnerTime").activeSelf);
            Assert.False(wizard.GetWizardComponent("inputWords").activeSelf);
        }

        /// <summary>
        /// Without stored settings, picking book 1 must give exactly [1], so nothing else starts
        /// out selected.
        /// </summary>
        [Fact]
        public void WithoutStoredSettings_TheBooksAreListed_AndAChosenOneIsSaved()
        {
            var wizard = Open(null);

            wizard.GetWizardComponent<GuiWizBookSelector>(ReadingSettingsWizardController.COMP_BOOK_SELECTOR).ChangeBookSelection(books[0], true);
            Assert.True(Complete(wizard));
            Assert.Equal(new long[] { 1 }, completed.BookOptions);
        }

        /// <summary>
        /// Deselecting book 2 leaves [1]. The start becomes Book, switch index 1 becomes ByWords
        /// with the typed 120 as EndValue, and the font becomes Quicksand.
        /// </summary>
        [Fact]
        public void ChosenOptions_BecomeTheSettings()
        {
            var wizard = Open(Stored());

            wizard.GetWizardComponent<GuiWizBookSelector>(ReadingSettingsWizardController.COMP_BOOK_SELECTOR).ChangeBookSelection(books[1], false);
            wizard.GetWizardComponent<TMP_Dropdown>("ddStart").SetValueByTag(ReadingSettings.FromRule.Book);
            // Switch index 1 is the words option: the asserts below see the word field shown and
            // the time spinner hidden.
            wizard.GetWizardComponent<Switch>("switchTerm").Value = 1;
            wizard.GetWizardComponent<TMP_InputField>("inputWords").text = "120";
            wizard.GetWizardComponent<TMP_Dropdown>("ddFont").SetValueByTag("Quicksand");

            Assert.True(wizard.GetWizardComponent("inputWords").activeSelf);
            Assert.False(wizard.GetWizardComponent("spinnerTime").activeSelf);
            Assert.True(Complete(wizard));
            Assert.Equal(new long[] { 1 }, completed.BookOptions);
            Assert.Equal(ReadingSettings.FromRule.Book, completed.StartRule);
            Assert.Equal(ReadingSettings.TerminationRule.ByWords, completed.EndRule);
            Assert.Equal(120, completed.EndValue);
            Assert.Equal("Quicksand", completed.Font);
        }

        /// <summary>
        /// Localized texts are set before opening. The switch key's text is split on '|' into one
        /// label per option, in order, and the clear button gets its own key.
        /// </summary>
        [Fact]
        public void SwitchOptionsAndClearButton_CarryTheirTexts()
        {
            scene.Texts("wizard.reading.termination.switch=Tid|Ord|Valg\nmain.clear=Ryd");
            var wizard = Open(Stored());

            // The toggles are read including inactive ones, so all three option labels are
            // compared.
            Assert.Equal(new[] { "Tid", "Ord", "Valg" }, wizard.GetWizardComponent<Switch>("switchTerm").GetComponentsInChildren<Toggle>(true).Select(t => t.GetComponentInChildren<TMP_Text>(true).text));
            Assert.Equal("Ryd", wizard.GetWizardComponent<Button>("btnFilterClear").GetComponentInChildren<TMP_Text>(true).text);
            Assert.False(wizard.IsOverlay());
        }

        /// <summary>
        /// Clicking sign language also ticks Word. The selection event reports both types, and
        /// completion stores both.
        /// </summary>
        [Fact]
        public void TickingSignLanguage_TicksTheWordItNeeds_AndBothAreSaved()
        {
            var wizard = Open(Stored());
            var help = wizard.GetWizardComponent<GuiWizHelpModes>("help");
            IEnumerable<ReadingHelp> selection = null;
            help.OnSelectionChanged.AddListener(h => selection = h);

            // The button is matched by its label text, which here is the key
            // readinghelp.signlanguage. Single fails if none or more than one button matches.
            help.GetComponentsInChildren<Button>(true).Single(b => b.GetComponent<TMP_Text>()?.text == "readinghelp.signlanguage").onClick.Invoke();

            // Both sides are sorted by enum value, so Word comes before SignLanguage whatever
            // order the event used.
            Assert.Equal(new[] { ReadingHelpType.Word, ReadingHelpType.SignLanguage }, selection.Select(h => h.GetHelpType()).OrderBy(h => h));
            Assert.True(Complete(wizard));
            Assert.Equal(new[] { ReadingHelpType.Word, ReadingHelpType.SignLanguage }, completed.AllowedHelp.OrderBy(h => h));
        }

        /// <summary>
        /// In words mode, neither "0" nor "many" gives an end value, so only a positive number
        /// counts. Switch index 2 is BySelection, which also leaves EndValue null.
        /// </summary>
        [Fact]
        public void WordCountThatIsNoPositiveNumber_AndSelection_GiveNoEndValue()
        {
            var wizard = Open(Stored());
            wizard.GetWizardComponent<Switch>("switchTerm").Value = 1;

            wizard.GetWizardComponent<TMP_InputField>("inputWords").text = "0";
            // The same controller completes three times, and each call overwrites completed.
            Complete(wizard);
            Assert.Null(completed.EndValue);
            wizard.GetWizardComponent<TMP_InputField>("inputWords").text = "many";
            Complete(wizard);
            Assert.Null(completed.EndValue);

            wizard.GetWizardComponent<Switch>("switchTerm").Value = 2;
            Complete(wizard);
            Assert.Equal(ReadingSettings.TerminationRule.BySelection, completed.EndRule);
            Assert.Null(completed.EndValue);
        }

        /// <summary>
        /// With both stored books deselected, completion is refused, the error callback runs once
        /// and the completion callback never runs.
        /// </summary>
        [Fact]
        public void WithoutBooks_TheWizardReportsAnErrorAndStaysOpen()
        {
            var wizard = Open(Stored());
            var selector = wizard.GetWizardComponent<GuiWizBookSelector>(ReadingSettingsWizardController.COMP_BOOK_SELECTOR);
            selector.ChangeBookSelection(books[0], false);
            selector.ChangeBookSelection(books[1], false);

            Assert.False(Complete(wizard));
            Assert.Equal(1, errors);
            Assert.Null(completed);
        }

        /// <summary>
        /// The selector's list is replaced with one book that is not accessible and has an empty
        /// bundle list. Clicking its row must make the preview ask for the book's content.
        /// </summary>
        [Fact]
        public void ClickingALockedBookWithoutBundles_OpensItsPreview()
        {
            var wizard = Open(Stored());
            var selector = wizard.GetWizardComponent<GuiWizBookSelector>(ReadingSettingsWizardController.COMP_BOOK_SELECTOR);
            // The empty array means no book is selected.
            selector.SetBooks(new[] { new BookInfo { Id = 4, BookBundles = new List<BookBundle>(), Metadata = new ZipBookMeta { Title = "Dragen" } } }, new long[0]);

            // The row click is raised on the table's event for row 0, as a tap on the first row
            // would be.
            selector.GetComponent<TableViewV2>().OnRowClicked.Invoke(0);

            Assert.True(scene.StepUntil(() => scene.Server.Asked.Contains("api/v1/file/book/content")), "the preview loads the book");
        }

        /// <summary>
        /// The publisher filter is the dropdown in row 0, column 1 of that tab's selector layout,
        /// searched including inactive cells.
        /// </summary>
        private static TMP_Dropdown PublisherFilter(GuiWizard.GuiWizard wizard, string tag)
        {
            return wizard.GetWizardComponent<GuiWizSimpleSelector>(tag).GetComponentsInChildren<TableLayoutElement>(true)
                .Single(c => c.row == 0 && c.column == 1).GetComponent<TMP_Dropdown>();
        }

        [Fact]
        public void EachTabsClearButton_ClearsTheFiltersOfItsOwnTab()
        {
            // All books are web-accessible and allowWeb is true, so a second tab exists with its
            // own filter and clear button, tagged with the _web suffix.
            books.ForEach(b => b.IsWebAccessible = true);
            var wizard = Open(Stored(), allowWeb: true);
            var publisher = PublisherFilter(wizard, "bookFilter");
            var webPublisher = PublisherFilter(wizard, "bookFilter_web");
            var clear = wizard.GetWizardComponent<Button>("btnFilterClear");
            var webClear = wizard.GetWizardComponent<Button>("btnFilterClear_web");
            // The clear button is hidden while no filter is set.
            Assert.False(clear.gameObject.activeSelf);

            // Index 0 is the value that clear returns to. Indexes 1 and 2 set a filter on each
            // tab.
            publisher.value = 1;
            webPublisher.value = 2;
            Assert.True(clear.gameObject.activeSelf);
            // Clearing the first tab resets only its own dropdown and hides only its own button.
            // The web tab keeps index 2 and its button stays shown.
            clear.onClick.Invoke();

            Assert.Equal(0, publisher.value);
            Assert.False(clear.gameObject.activeSelf);
            Assert.Equal(2, webPublisher.value);
            Assert.True(webClear.gameObject.activeSelf);
        }
    }
}

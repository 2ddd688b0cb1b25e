/*
 * Runs a multi-tab settings wizard for choosing books and reading rules, and hands the result to a
 * callback. GetWizardConfig declares every tab and component under a string tag.
 * OnWizardConfigured localizes labels, fills the dropdowns and copies the given settings into the
 * widgets. OnWizardReadyCoroutine wires book selectors, filters and change listeners in stages
 * across frames, and OnWizardCompleted reads the widgets back and calls onError or onComplete.
 * GetCurrentReadingSettings is the one place that turns widget state into a ReadingSettings, and
 * completion, summaries and the book selectors all go through it. The web tab exists only when
 * allowWebGL is set and some book is web accessible, and several methods repeat that test, so the
 * copies must stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Planning;
using SytaRen.Utilities.Extensions;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SytaRen.TransferModel.Enum;
using GuiWizard;

namespace SytaRen.Screen.Wizard
{
    /// <summary>
    /// Every later method finds its widgets by the tags that GetWizardConfig declares, so a tag
    /// renamed there must be renamed in each lookup below.
    /// </summary>
    public class ReadingSettingsWizardController : IWizardController
    {
        /// <summary>
        /// Tags of the two book selectors, also used by GetCurrentReadingSettings to tell whether
        /// each book tab was built.
        /// </summary>
        public const string COMP_BOOK_SELECTOR = "books";
        public const string COMP_WEB_BOOK_SELECTOR = "web-books";
        private readonly CustomerPlan customerPlan;
        /// <summary>
        /// Initial values to show; may be null, which UpdateToSettings and the settings?. reads
        /// below treat as "nothing saved".
        /// </summary>
        private readonly TransferModel.Planning.ReadingSettings settings;
        /// <summary>
        /// The full book list; each tab filters it further by deletion and access flags.
        /// </summary>
        private readonly IEnumerable<BookInfo> books;
        private readonly Action<TransferModel.Planning.ReadingSettings> onComplete;
        private readonly Action onError;
        private readonly bool allowWebGL;
        /// <summary>
        /// Filters and clear button of the main book tab only, assigned in OnWizardReadyCoroutine;
        /// ClearBookFilters and UpdateBookFilterButtonVisible need them set first.
        /// </summary>
        private BookFilterComposite bookFilters;
        private Button btnFilterClear;

        /// <summary>
        /// Only stores its arguments; no widgets exist until the wizard is configured.
        /// </summary>
        public ReadingSettingsWizardController(CustomerPlan customerPlan, TransferModel.Planning.ReadingSettings settings, IEnumerable<BookInfo> books, Action<TransferModel.Planning.ReadingSettings> onComplete,
            Action onError, bool allowWebGL)
        {
            this.customerPlan = customerPlan;
            this.settings = settings;
            this.books = books;
            this.onComplete = onComplete;
            this.onError = onError;
            this.allowWebGL = allowWebGL;
        }

        /// <summary>
        /// The first tab holds books and filters, the second holds start, help and termination
        /// rules, the third holds the font, and an optional fourth tab holds web books. Side
        /// components go to left or right panels, and AddComponentNextTo puts a button beside its
        /// header.
        /// </summary>
        public Config GetWizardConfig()
        {
            var config = new Config(this);
            config.CompleteButtonTextKey = "main.save";
            config.HeaderTextKey = "student.settings.readingsettings";

            var tab = config.AddTab(LanguageManager.Instance.GetTextValue("wizard.reading.steps1"));
            tab.AddComponent("labelContent", WizComponentType.Header);
            tab.AddComponentNextTo("labelContent", "btnBookClear", WizComponentType.Button);
            tab.AddComponent(COMP_BOOK_SELECTOR, WizComponentType.BookSelector);
            tab.AddSideComponent(WizardTab.Position.Left, "labelFilter", WizComponentType.Header);
            tab.AddComponentNextTo("labelFilter", "btnFilterClear", WizComponentType.Button);
            tab.AddSideComponent(WizardTab.Position.Left, "bookSearch", WizComponentType.Search);
            tab.AddSideComponent(WizardTab.Position.Left, "bookFilter", WizComponentType.SimpleSelector);
            tab.AddSideComponent(WizardTab.Position.Right, "labelSummary0", WizComponentType.Header);
            tab.AddSideComponent(WizardTab.Position.Right, "labelStats0", WizComponentType.Hint);
            tab.AddSideComponent(WizardTab.Position.Right, "bookInfo", WizComponentType.BookInfo);

            tab = config.AddTab(LanguageManager.Instance.GetTextValue("wizard.reading.steps2"));
            tab.AddComponent("labelStart", WizComponentType.Header);
            tab.AddComponent("ddStart", WizComponentType.Dropdown);
            tab.AddComponent("labelHelp", WizComponentType.Header);
            tab.AddComponent("help", WizComponentType.HelpModesSelector);
            tab.AddComponent("labelTerm", WizComponentType.Header);
            // Switch positions must agree with GetEndRuleIndex and EndRuleIndexToEnum: 0 shows the
            // time spinner, 1 shows the word input, 2 (by selection) shows no extra input.
            var sw = tab.AddSwitch("switchTerm", 3);
            sw.AddComponentRef(0, "spinnerTime");
            sw.AddComponentRef(1, "inputWords");
            sw.AddComponentRef(2, null);
            tab.AddComponent("spinnerTime", WizComponentType.Spinner);
            tab.AddComponent("inputWords", WizComponentType.Input);
            tab.AddSideComponent(WizardTab.Position.Right, "labelSummary1", WizComponentType.Header);
            tab.AddSideComponent(WizardTab.Position.Right, "labelStats1", WizComponentType.Hint);

            tab = config.AddTab(LanguageManager.Instance.GetTextValue("wizard.reading.steps3"));
            tab.AddComponent("labelFont", WizComponentType.Header);
            tab.AddComponent("ddFont", WizComponentType.Dropdown);
            tab.AddSideComponent(WizardTab.Position.Right, "labelSummary2", WizComponentType.Header);
            tab.AddSideComponent(WizardTab.Position.Right, "labelStats2", WizComponentType.Hint);

            // The web tab's hint is labelStats3, which the 0–3 loop in UpdateSummaryLabels
            // reaches.
            if (allowWebGL && books?.Any(b => b.IsWebAccessible) == true)
            {
                tab = config.AddTab(LanguageManager.Instance.GetTextValue("wizard.reading.steps4"));
                tab.AddComponent("labelContent_web", WizComponentType.Header);
                tab.AddComponentNextTo("labelContent_web", "btnBookClear_web", WizComponentType.Button);
                tab.AddComponent(COMP_WEB_BOOK_SELECTOR, WizComponentType.BookSelector);
                tab.AddSideComponent(WizardTab.Position.Left, "labelFilter_web", WizComponentType.Header);
                tab.AddComponentNextTo("labelFilter_web", "btnFilterClear_web", WizComponentType.Button);
                tab.AddSideComponent(WizardTab.Position.Left, "bookSearch_web", WizComponentType.Search);
                tab.AddSideComponent(WizardTab.Position.Left, "bookFilter_web", WizComponentType.SimpleSelector);
                tab.AddSideComponent(WizardTab.Position.Right, "labelSummary_web0", WizComponentType.Header);
                tab.AddSideComponent(WizardTab.Position.Right, "labelStats3", WizComponentType.Hint);
                tab.AddSideComponent(WizardTab.Position.Right, "bookInfo_web", WizComponentType.BookInfo);
            }

            return config;
        }

        /// <summary>
        /// Labels and options are set before UpdateToSettings so SetValueByTag can find matching
        /// dropdown entries. ReflectCustomerPlan runs last so a plan without help modes overrides
        /// any saved help selection.
        /// </summary>
        public void OnWizardConfigured(GuiWizard.GuiWizard wizard)
        {
            wizard.IsWizardOverlay = false;

            // Stops when the content header is absent, meaning the wizard was not built from this
            // controller's config.
            if (!wizard.HasWizardComponent("labelContent"))
                return;

            // The details panel stays hidden until a hover passes a book to SetBook (wired in
            // OnWizardReadyCoroutine).
            wizard.GetWizardComponent<BookInfoPanel>("bookInfo").gameObject.SetActive(false);

            if (allowWebGL && books.Any(b => b.IsWebAccessible))
            {
                wizard.GetWizardComponent<BookInfoPanel>("bookInfo_web").gameObject.SetActive(false);
                wizard.SetComponentText("labelContent_web", "wizard.reading.content");
                wizard.SetComponentText("labelFilter_web", "wizard.reading.filter");
                wizard.GetWizardComponent("btnFilterClear_web").GetComponentInChildren<TMP_Text>().SetTextSafe(LanguageManager.Instance.GetTextValue("main.clear"));
                // Only labelSummary_web0 is declared, and the HasWizardComponent check skips the
                // tags that were not created.
                for (int i = 0; i < 3; i++)
                {
                    string tag = "labelSummary_web" + i;
                    if (wizard.HasWizardComponent(tag))
                    {
                        wizard.SetComponentText(tag, "wizard.reading.summary");
                        wizard.GetWizardComponent<TMP_Text>(tag).alignment = TextAlignmentOptions.Center;
                    }
                }
                wizard.GetWizardComponent<TMP_Text>("labelStats3").margin = new Vector4(0, 0, 0, 15);
            }

            wizard.SetComponentText("labelContent", "wizard.reading.content");
            wizard.SetComponentText("labelFilter", "wizard.reading.filter");
            // Covers labelSummary0–2 and their stats hints, which read "loading" until the
            // coroutine's first UpdateSummaryLabels call. labelSummary3 is never declared, so
            // labelStats3 first gets text from UpdateSummaryLabels.
            for (int i=0; i<4; i++)
            {
                string tag = "labelSummary" + i;
                if (wizard.HasWizardComponent(tag))
                {
                    wizard.SetComponentText(tag, "wizard.reading.summary");
                    wizard.GetWizardComponent<TMP_Text>(tag).alignment = TextAlignmentOptions.Center;
                    wizard.SetComponentText("labelStats" + i, "main.loading");
                }
			}
            wizard.SetComponentText("labelStart", "wizard.reading.fromrule");
            wizard.SetComponentText("labelHelp", "wizard.reading.help");
            wizard.SetComponentText("labelTerm", "wizard.reading.termination");
            wizard.SetSwitchTextArray("switchTerm", "wizard.reading.termination.switch");
            wizard.GetWizardComponent<TMP_InputField>("inputWords").SetPlaceholder(LanguageManager.Instance.GetTextValue("wizard.reading.termination.placeholderwords"));
            if (wizard.HasWizardComponent("labelFont"))
            {
                wizard.SetComponentText("labelFont", "wizard.reading.font");
            }

            wizard.GetWizardComponent("btnFilterClear").GetComponentInChildren<TMP_Text>().SetTextSafe(LanguageManager.Instance.GetTextValue("main.clear"));
            wizard.GetWizardComponent<TMP_Text>("labelStats0").margin = new Vector4(0, 0, 0, 15);

            // Offers the FromRule values from FromBegining to FromResult;
            // GetCurrentReadingSettings reads the selected tag back and casts it to FromRule.
            wizard.GetWizardComponent<TMP_Dropdown>("ddStart").SetEnumOptionsLocalized<ReadingSettings.FromRule>((int)ReadingSettings.FromRule.FromBegining, (int)ReadingSettings.FromRule.FromResult);
            wizard.GetWizardComponent<TMP_InputField>("inputWords").SetNumberInputType(1);
            // Sets the spinner's lower bound at 1.
            wizard.GetWizardComponent<Spinner>("spinnerTime").SetMinValue(1);

            if (wizard.HasWizardComponent("ddFont"))
            {
                SetFontOptions(wizard.GetWizardComponent<TMP_Dropdown>("ddFont"));
            }
            UpdateToSettings(wizard, settings);

            ReflectCustomerPlan(wizard, customerPlan);
        }

        /// <summary>
        /// A null settings object leaves the widget defaults as they are. EndValue goes only into
        /// the widget that matches the rule, and a missing value shows as 0. The font dropdown
        /// changes only when a font is saved.
        /// </summary>
        public void UpdateToSettings(GuiWizard.GuiWizard wizard, TransferModel.Planning.ReadingSettings curSettings)
        {
            if (curSettings == null) return;

            var help = wizard.GetWizardComponent<GuiWizHelpModes>("help");
            help.ToggleHelp(curSettings.AllowedHelp, true);
            wizard.GetWizardComponent<TMP_Dropdown>("ddStart").SetValueByTag(curSettings.StartRule);
            wizard.GetWizardComponent<Switch>("switchTerm").Value = GetEndRuleIndex(curSettings.EndRule);
            if (curSettings.EndRule == ReadingSettings.TerminationRule.ByTime)
            {
                wizard.GetWizardComponent<Spinner>("spinnerTime").Value = curSettings.EndValue.GetValueOrDefault();
            }
            if (curSettings.EndRule == ReadingSettings.TerminationRule.ByWords)
            {
                wizard.GetWizardComponent<TMP_InputField>("inputWords").text = curSettings.EndValue.GetValueOrDefault().ToString();
            }
            if (curSettings.Font != null)
            {
                wizard.GetWizardComponent<TMP_Dropdown>("ddFont").SetValueByTag(curSettings.Font);
            }
        }

        /// <summary>
        /// Unknown rules fall back to position 0 (by time). EndRuleIndexToEnum is the inverse, and
        /// an out-of-range index maps to ByTime, so each of the three rules survives a round trip.
        /// </summary>
        private int GetEndRuleIndex(TransferModel.Planning.ReadingSettings.TerminationRule endRule)
        {
            switch (endRule)
            {
                case TransferModel.Planning.ReadingSettings.TerminationRule.ByTime: return 0;
                case TransferModel.Planning.ReadingSettings.TerminationRule.ByWords: return 1;
                case TransferModel.Planning.ReadingSettings.TerminationRule.BySelection: return 2;
            }
            return 0;
        }

        private TransferModel.Planning.ReadingSettings.TerminationRule EndRuleIndexToEnum(int index)
        {
            switch (index)
            {
                case 0: return TransferModel.Planning.ReadingSettings.TerminationRule.ByTime;
                case 1: return TransferModel.Planning.ReadingSettings.TerminationRule.ByWords;
                case 2: return TransferModel.Planning.ReadingSettings.TerminationRule.BySelection;
            }
            return TransferModel.Planning.ReadingSettings.TerminationRule.ByTime;
        }

        /// <summary>
        /// Each yield return 0 lets a frame pass between setup stages. The main tab uses books that
        /// are not deleted and are accessible; the web tab uses books that are not deleted and are
        /// web accessible, and also restricts its selector with BookAccessFilter.
        /// </summary>
        public IEnumerator OnWizardReadyCoroutine(GuiWizard.GuiWizard wizard)
        {
            if (wizard.HasWizardComponent(COMP_BOOK_SELECTOR))
            {
                yield return 0;
                var bookSelector = wizard.GetWizardComponent<GuiWizBookSelector>(COMP_BOOK_SELECTOR);
                // Materialized once so the filter composite, each filter's options and the
                // selector all work on the same book set.
                var visibleBooks = books.Where(b => !b.IsDeleted && b.IsAccessible).ToList();
                var bookClearButton = wizard.GetWizardComponent<Button>("btnBookClear");
                // The button toggles the selection, and its label and visibility follow the
                // selected count reported by OnSelectionChanged.
                bookClearButton.onClick.AddListener(bookSelector.ToggleSelection);
                bookSelector.OnSelectionChanged.AddListener(l => UpdateBooksClearButtonLabel(bookClearButton, l));

                var bfSelector = wizard.GetWizardComponent<GuiWizSimpleSelector>("bookFilter");
                bfSelector.table.SetColumnWeak(0);
                // The fields hold this tab's filters and clear button; the web tab keeps its own
                // in locals.
                bookFilters = new BookFilterComposite(visibleBooks);
                bookSelector.SetFilter(bookFilters);

                var filterPublishers = new BookFilterString("book.publisher", b => b.Metadata.Publisher);
                // The PlaceIn index sets the row in the filter selector: publisher 0, lix 1, let
                // 2, default sound 3, bundle 4. Rows are placed by index, not by the order the
                // filters are added. The search filter gets no row and reads the search field.
                filterPublishers.PlaceIn(bfSelector, 0, visibleBooks);
                bookFilters.AddBookFilter(filterPublishers);

                var filterBundle = new BookFilterBookBundle("book.bundle");
                filterBundle.PlaceIn(bfSelector, 4, visibleBooks);
                bookFilters.AddBookFilter(filterBundle);

                var filterSearch = new BookFilterSearch(wizard.GetWizardComponent<SearchField>("bookSearch"));
                bookFilters.AddBookFilter(filterSearch);
				
                var filterLix = new BookFilterFloat("book.lix", b => b.Metadata.Lix, "", true);
                filterLix.PlaceIn(bfSelector, 1, visibleBooks);
                bookFilters.AddBookFilter(filterLix);
				
                // Passes useZero and a localized "unknown" string for zero values.
                var filterLet = new BookFilterFloat("book.let", b => b.Metadata.Lettal, "", useZero: true, zeroString: LanguageManager.Instance.GetTextValue("main.unknown"));
                filterLet.PlaceIn(bfSelector, 2, visibleBooks);
                bookFilters.AddBookFilter(filterLet);

                // Filters on each book's percentage of that word type, shown with a "%" suffix.
                var filterDefaultSound = new BookFilterFloat("wordtype.defaultsound", b => b.GetWordTypePercent("wordtype.defaultsound"), "%");
                filterDefaultSound.PlaceIn(bfSelector, 3, visibleBooks);
                bookFilters.AddBookFilter(filterDefaultSound);

                btnFilterClear = wizard.GetWizardComponent<Button>("btnFilterClear");
                btnFilterClear.onClick.AddListener(ClearBookFilters);
                bookFilters.OnFilterChanged.AddListener(UpdateBookFilterButtonVisible);
                // Sets the initial state: the clear button stays hidden while no filter is active.
                UpdateBookFilterButtonVisible();

				yield return 0;
                // Preselects the saved book ids. With no saved settings the selector gets null
                // options.
                bookSelector.SetBooks(visibleBooks, settings?.BookOptions);
                // Lets the selector ask for the current settings at any time, built fresh from the
                // widgets.
                bookSelector.SetReadingSettingsController(() => GetCurrentReadingSettings(wizard));
                // Starts the clear button from the saved count: 3 saved books shows "main.clear",
                // while 0 (or no settings) hides the button.
                UpdateBooksClearButtonLabel(bookClearButton, settings?.BookOptions?.Count ?? 0);
                // Every control that affects the settings refreshes the summaries. The word input
                // does so on each edit, so partial text such as "" is parsed as no value.
                bookSelector.OnSelectionChanged.AddListener(i => UpdateSummaryLabels(wizard));
                wizard.GetWizardComponent<TMP_Dropdown>("ddStart").onValueChanged.AddListener(i => UpdateSummaryLabels(wizard));
                var help = wizard.GetWizardComponent<GuiWizHelpModes>("help");
                help.OnSelectionChanged.AddListener(h => UpdateSummaryLabels(wizard));
                wizard.GetWizardComponent<Switch>("switchTerm").onSwitchChanged.AddListener(i => UpdateSummaryLabels(wizard));
                wizard.GetWizardComponent<Spinner>("spinnerTime").OnValueChanged.AddListener(i => UpdateSummaryLabels(wizard));
                wizard.GetWizardComponent<TMP_InputField>("inputWords").onValueChanged.AddListener(s => UpdateSummaryLabels(wizard));
                UpdateSummaryLabels(wizard);

                var bookDetails = wizard.GetWizardComponent<BookInfoPanel>("bookInfo");
                // Hovering a book shows it in the right-hand details panel.
                bookSelector.OnBookHover.AddListener(bookDetails.SetBook);
            }

            // Mirrors the main tab with locals instead of fields. The clear handlers are lambdas
            // over these locals, so the main tab's bookFilters and btnFilterClear are not
            // replaced.
            if (wizard.HasWizardComponent(COMP_WEB_BOOK_SELECTOR))
            {
                var bookSelector = wizard.GetWizardComponent<GuiWizBookSelector>(COMP_WEB_BOOK_SELECTOR);
                bookSelector.BookAccessFilter = b => b.IsWebAccessible;
                var visibleBooks = books.Where(b => !b.IsDeleted && b.IsWebAccessible).ToList();
                var bookClearButton = wizard.GetWizardComponent<Button>("btnBookClear_web");
                bookClearButton.onClick.AddListener(bookSelector.ToggleSelection);
                bookSelector.OnSelectionChanged.AddListener(l => UpdateBooksClearButtonLabel(bookClearButton, l));

                var bfSelector = wizard.GetWizardComponent<GuiWizSimpleSelector>("bookFilter_web");
                bfSelector.table.SetColumnWeak(0);
                var bookFilters = new BookFilterComposite(visibleBooks);
                bookSelector.SetFilter(bookFilters);

                var filterPublishers = new BookFilterString("book.publisher", b => b.Metadata.Publisher);
                filterPublishers.PlaceIn(bfSelector, 0, visibleBooks);
                bookFilters.AddBookFilter(filterPublishers);

                var filterBundle = new BookFilterBookBundle("book.bundle");
                filterBundle.PlaceIn(bfSelector, 4, visibleBooks);
                bookFilters.AddBookFilter(filterBundle);

                var filterSearch = new BookFilterSearch(wizard.GetWizardComponent<SearchField>("bookSearch_web"));
                bookFilters.AddBookFilter(filterSearch);

                var filterLix = new BookFilterFloat("book.lix", b => b.Metadata.Lix, "", true);
                filterLix.PlaceIn(bfSelector, 1, visibleBooks);
                bookFilters.AddBookFilter(filterLix);

                var filterLet = new BookFilterFloat("book.let", b => b.Metadata.Lettal, "", useZero: true, zeroString: LanguageManager.Instance.GetTextValue("main.unknown"));
                filterLet.PlaceIn(bfSelector, 2, visibleBooks);
                bookFilters.AddBookFilter(filterLet);

                var filterDefaultSound = new BookFilterFloat("wordtype.defaultsound", b => b.GetWordTypePercent("wordtype.defaultsound"), "%");
                filterDefaultSound.PlaceIn(bfSelector, 3, visibleBooks);
                bookFilters.AddBookFilter(filterDefaultSound);

                var btnFilterClear = wizard.GetWizardComponent<Button>("btnFilterClear_web");
                // Clears every web filter and then hides the button, because IsClear is now true.
                btnFilterClear.onClick.AddListener(() => { bookFilters.Clear(); btnFilterClear.gameObject.SetActive(!bookFilters.IsClear); });
                bookFilters.OnFilterChanged.AddListener(() => btnFilterClear.gameObject.SetActive(!bookFilters.IsClear));
                btnFilterClear.gameObject.SetActive(!bookFilters.IsClear);

                yield return 0;
                // Preselects from WebBookOptions, kept apart from the main BookOptions.
                bookSelector.SetBooks(visibleBooks, settings?.WebBookOptions);
                bookSelector.SetReadingSettingsController(() => GetCurrentReadingSettings(wizard));
                UpdateBooksClearButtonLabel(bookClearButton, settings?.WebBookOptions?.Count ?? 0);
                // Only the selection listener is added here; the shared rule controls were wired
                // in the main block.
                bookSelector.OnSelectionChanged.AddListener(i => UpdateSummaryLabels(wizard));
                UpdateSummaryLabels(wizard);

                var bookDetails = wizard.GetWizardComponent<BookInfoPanel>("bookInfo_web");
                bookSelector.OnBookHover.AddListener(bookDetails.SetBook);
            }

            yield return 0;
        }

        /// <summary>
        /// Zero selected hides the button (its "main.all" text is set but not seen). Two selected
        /// shows it as "main.clear".
        /// </summary>
        private void UpdateBooksClearButtonLabel(Button btn, int selected)
        {
            string key = selected > 0 ? "main.clear" : "main.all";
            btn.GetComponentInChildren<TMP_Text>().SetTextSafe(LanguageManager.Instance.GetTextValue(key));
            btn.gameObject.SetActive(selected > 0);
        }

        /// <summary>
        /// A null plan, null Features or a missing AllowHelpModes key disables help. The label is
        /// greyed at half alpha, the selector is made non-interactive and its toggles are set from
        /// an empty list. Only the key's presence is checked, not its value.
        /// </summary>
        private void ReflectCustomerPlan(GuiWizard.GuiWizard wizard, CustomerPlan plan)
        {
            if (plan==null || !(plan.Features?.ContainsKey(PlanFeature.AllowHelpModes) ?? false))
            {
                wizard.GetWizardComponent<TMP_Text>("labelHelp").color = DRASATORConstants.COLOR_GRAY_BOOK_WORD.WithAlpha(0.5f);
                var help = wizard.GetWizardComponent<GuiWizHelpModes>("help");
                help.Interactable = false;
                help.ToggleHelp(new ReadingHelpType[0], true);
            }
        }

        /// <summary>
        /// Acts on the main tab's filters only; the web tab has its own lambda.
        /// </summary>
        private void ClearBookFilters()
        {
            bookFilters.Clear();
            UpdateBookFilterButtonVisible();
        }

        private void UpdateBookFilterButtonVisible()
        {
            btnFilterClear.gameObject.SetActive(!bookFilters.IsClear);
        }

        /// <summary>
        /// The stored tag is the raw font name, which GetCurrentReadingSettings reads as Font. Each
        /// option's text is drawn with its own font via SetFontResource. The display label runs the
        /// name's characters through SpaceBeforeCapital and trims the leading space that the first
        /// capital adds.
        /// </summary>
        private void SetFontOptions(TMP_Dropdown dropdown)
        {
            if (dropdown == null)
                return;

            var fonts = new[] { "Quicksand", "OpenDyslexic" };
            dropdown.SetOptions(fonts,
                s => s.Replace(SpaceBeforeCapital).Trim(),
                (s, t) => t.SetFontResource(s), true);
        }

        /// <summary>
        /// Puts a space before each uppercase character: 'D' becomes " D" and 'p' stays "p".
        /// </summary>
        private IEnumerable<char> SpaceBeforeCapital(char c) => char.IsUpper(c) ? new char[] { ' ', c } : new char[] { c };

        /// <summary>
        /// Builds a new object on every call. Rule, help, font and main book fields are filled only
        /// when the main book tab exists, and WebBookOptions only when the web tab exists;
        /// otherwise they keep their defaults.
        /// </summary>
        private TransferModel.Planning.ReadingSettings GetCurrentReadingSettings(GuiWizard.GuiWizard wizard)
        {
            var curSettings = new TransferModel.Planning.ReadingSettings();
            if (wizard.HasWizardComponent(COMP_BOOK_SELECTOR))
            {
                curSettings.BookOptions = wizard.GetWizardComponent<GuiWizBookSelector>(COMP_BOOK_SELECTOR).GetToggledBookIds().ToList();
                curSettings.StartRule = (ReadingSettings.FromRule)wizard.GetWizardComponent<TMP_Dropdown>("ddStart").GetTag();
                curSettings.AllowedHelp = wizard.GetWizardComponent<GuiWizHelpModes>("help").GetToggledHelp().Select(h => h.GetHelpType()).ToList();
                curSettings.EndRule = EndRuleIndexToEnum(wizard.GetWizardComponent<Switch>("switchTerm").Value);
                switch (curSettings.EndRule)
                {
                    case TransferModel.Planning.ReadingSettings.TerminationRule.BySelection:
                        // Selection-based termination carries no value.
                        curSettings.EndValue = null;
                        break;
                    case TransferModel.Planning.ReadingSettings.TerminationRule.ByWords:
                        int i = 0;
                        // Text that is not a number, or is zero or negative, gives a null
                        // EndValue: "" or "0" gives null, while "120" gives 120.
                        int.TryParse(wizard.GetWizardComponent<TMP_InputField>("inputWords").text, out i);
                        curSettings.EndValue = i <= 0 ? (int?)null : i;
                        break;
                    case TransferModel.Planning.ReadingSettings.TerminationRule.ByTime:
                        curSettings.EndValue = wizard.GetWizardComponent<Spinner>("spinnerTime").Value;
                        break;
                }
                if (wizard.HasWizardComponent("ddFont"))
                {
                    curSettings.Font = wizard.GetWizardComponent<TMP_Dropdown>("ddFont").GetTag<string>();
                }
            }

            if (wizard.HasWizardComponent(COMP_WEB_BOOK_SELECTOR))
            {
                curSettings.WebBookOptions = wizard.GetWizardComponent<GuiWizBookSelector>(COMP_WEB_BOOK_SELECTOR).GetToggledBookIds()?.ToList();
            }

            return curSettings;
        }

        /// <summary>
        /// Completion is refused when no main-tab book is selected: onError runs and false is
        /// returned. Web selections do not count toward this check. Otherwise the settings go to
        /// onComplete.
        /// </summary>
        public bool OnWizardCompleted(GuiWizard.GuiWizard wizard)
        {
            TransferModel.Planning.ReadingSettings curSettings = GetCurrentReadingSettings(wizard);

            if (!curSettings.BookOptions.Any())
            {
                onError();
                return false;
            }

            onComplete?.Invoke(curSettings);
            return true;
        }

        /// <summary>
        /// Rebuilds the settings and the summary text from scratch on each change, and appends the
        /// web summary on a new line when the web tab is present. The same text is written into
        /// each of labelStats0–3 that exists, so every tab shows an identical summary.
        /// </summary>
        private void UpdateSummaryLabels(GuiWizard.GuiWizard wizard)
        {
            var help = wizard.GetWizardComponent<GuiWizHelpModes>("help");
            var curSettings = GetCurrentReadingSettings(wizard);
            var text = DRASATORUtils.GetReadingSettingsText(curSettings, books, help.GetAvailableHelp());

            if (allowWebGL && books.Any(b => b.IsWebAccessible))
            {
                text += "\n" + DRASATORUtils.GetWebReadingSettingsText(curSettings, books, help.GetAvailableHelp());
            }

            for (int i = 0; i < 4; i++)
            {
                var tag = "labelStats" + i;
                if (wizard.HasWizardComponent(tag))
                {
                    wizard.GetWizardComponent<TMP_Text>(tag).SetText(text);
                }
            }
        }
    }
}

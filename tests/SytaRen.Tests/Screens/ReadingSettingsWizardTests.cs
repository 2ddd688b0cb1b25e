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
    /// controller's config built into a GuiWizard, filled from stored settings, changed as the
    /// user changes the controls, and completed. The components are made as their prefabs hold
    /// them; no reading help is offered, as the help prefabs are engine assets.
    /// </summary>
    [Collection("EngineLoop")]
    public class ReadingSettingsWizardTests : IDisposable
    {
        private readonly DiContainer container = new DiContainer();
        private readonly List<BookInfo> books;
        private ReadingSettings completed = null;
        private int errors = 0;
        private ReadingSettingsWizardController controller;

        public ReadingSettingsWizardTests()
        {
            EngineLoop.Reset();
            container.Bind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
            container.Bind<ILoginManager>().FromFactory<Refusing<ILoginManager>>().AsSingle();
            container.BindFactory<ReadingHelpType, ReadingHelp, ReadingHelpFactory>().FromFactory<NoHelpFactory>();
            container.BindFactory<WizComponentType, GameObject, WizardComponentFactory>().FromFactory<ComponentFactory>();
            container.BindFactory<GameObject, MarkdownTrigger, MarkdownTrigger.Factory>().FromFactory<MarkdownTrigger.Factory.Custom>();
            books = new List<BookInfo>
            {
                new BookInfo { Id = 1, IsAccessible = true, Metadata = new ZipBookMeta { Title = "Ræven", Publisher = "Alfa" } },
                new BookInfo { Id = 2, IsAccessible = true, Metadata = new ZipBookMeta { Title = "Bamsen", Publisher = "Beta" } },
                new BookInfo { Id = 3, IsAccessible = true, IsDeleted = true, Metadata = new ZipBookMeta { Title = "Cirkus", Publisher = "Beta" } },
            };
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        private static T Part<T>(string name, Transform parent) where T : Component
        {
            var part = new GameObject(name).AddComponent<T>();
            part.transform.SetParent(parent, false);
            return part;
        }

        /// <summary>
        /// Builds the wizard of the controller and runs it up to the point where the user can
        /// choose, as showing the wizard does.
        /// </summary>
        private GuiWizard.GuiWizard Open(ReadingSettings stored, bool allowWeb = false)
        {
            var root = new GameObject("GuiWizard");
            root.SetActive(false);
            var wizard = root.AddComponent<GuiWizard.GuiWizard>();
            Fields.Set(wizard, "centerArea", Part<RectTransform>("Center", root.transform));
            Fields.Set(wizard, "leftArea", Part<RectTransform>("Left", root.transform));
            Fields.Set(wizard, "rightArea", Part<RectTransform>("Right", root.transform));
            Fields.Set(wizard, "switchPrefab", Part<Switch>("SwitchPrefab", root.transform));
            container.Inject(wizard);

            var plan = new CustomerPlan { Features = new Dictionary<PlanFeature, int> { { PlanFeature.AllowHelpModes, 1 } } };
            controller = new ReadingSettingsWizardController(plan, stored, books, s => completed = s, () => errors++, allowWeb);
            wizard.Initialize(controller.GetWizardConfig());
            IEnumerator ready = controller.OnWizardReadyCoroutine(wizard);
            while (ready.MoveNext())
            {
            }
            return wizard;
        }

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

        private bool Complete(GuiWizard.GuiWizard wizard)
        {
            return controller.OnWizardCompleted(wizard);
        }

        [Fact]
        public void StoredSettings_ComeBackUnchanged_WhenNothingIsChosen()
        {
            var wizard = Open(Stored());

            Assert.True(Complete(wizard));
            Assert.Equal(new long[] { 1, 2 }, completed.BookOptions.OrderBy(i => i));
            Assert.Equal(ReadingSettings.FromRule.Progress, completed.StartRule);
            Assert.Equal(ReadingSettings.TerminationRule.ByTime, completed.EndRule);
            Assert.Equal(15, completed.EndValue);
            Assert.Equal("OpenDyslexic", completed.Font);
            Assert.Empty(completed.AllowedHelp);
            Assert.True(wizard.GetWizardComponent("spinnerTime").activeSelf);
            Assert.False(wizard.GetWizardComponent("inputWords").activeSelf);
        }

        [Fact]
        public void ChosenOptions_BecomeTheSettings()
        {
            var wizard = Open(Stored());

            wizard.GetWizardComponent<GuiWizBookSelector>(ReadingSettingsWizardController.COMP_BOOK_SELECTOR).ChangeBookSelection(books[1], false);
            wizard.GetWizardComponent<TMP_Dropdown>("ddStart").SetValueByTag(ReadingSettings.FromRule.Book);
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

        [Fact]
        public void WordCountThatIsNoPositiveNumber_AndSelection_GiveNoEndValue()
        {
            var wizard = Open(Stored());
            wizard.GetWizardComponent<Switch>("switchTerm").Value = 1;

            wizard.GetWizardComponent<TMP_InputField>("inputWords").text = "0";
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

        private static TMP_Dropdown PublisherFilter(GuiWizard.GuiWizard wizard, string tag)
        {
            return wizard.GetWizardComponent<GuiWizSimpleSelector>(tag).GetComponentsInChildren<TableLayoutElement>(true)
                .Single(c => c.row == 0 && c.column == 1).GetComponent<TMP_Dropdown>();
        }

        [Fact]
        public void EachTabsClearButton_ClearsTheFiltersOfItsOwnTab()
        {
            books.ForEach(b => b.IsWebAccessible = true);
            var wizard = Open(Stored(), allowWeb: true);
            var publisher = PublisherFilter(wizard, "bookFilter");
            var webPublisher = PublisherFilter(wizard, "bookFilter_web");
            var clear = wizard.GetWizardComponent<Button>("btnFilterClear");
            var webClear = wizard.GetWizardComponent<Button>("btnFilterClear_web");
            Assert.False(clear.gameObject.activeSelf);

            publisher.value = 1;
            webPublisher.value = 2;
            Assert.True(clear.gameObject.activeSelf);
            clear.onClick.Invoke();

            Assert.Equal(0, publisher.value);
            Assert.False(clear.gameObject.activeSelf);
            Assert.Equal(2, webPublisher.value);
            Assert.True(webClear.gameObject.activeSelf);
        }

        /// <summary>
        /// Makes each kind of wizard component as its prefab holds it, inactive until placed.
        /// </summary>
        internal class ComponentFactory : IFactory<WizComponentType, GameObject>
        {
            [Inject]
            public DiContainer Container { private get; set; }

            public GameObject Create(WizComponentType type)
            {
                var holder = new GameObject(type.ToString());
                holder.SetActive(false);
                holder.AddComponent<RectTransform>();
                switch (type)
                {
                    case WizComponentType.Header:
                    case WizComponentType.Hint:
                        holder.AddComponent<TextMeshProUGUI>();
                        break;
                    case WizComponentType.Button:
                        holder.AddComponent<Button>();
                        Part<TextMeshProUGUI>("Label", holder.transform);
                        break;
                    case WizComponentType.Input:
                        holder.AddComponent<TMP_InputField>();
                        break;
                    case WizComponentType.Dropdown:
                        holder.AddComponent<TMP_Dropdown>();
                        break;
                    case WizComponentType.Spinner:
                        holder.AddComponent<Spinner>();
                        break;
                    case WizComponentType.Search:
                        var search = holder.AddComponent<SearchField>();
                        Fields.Set(search, "input", Part<TMP_InputField>("Input", holder.transform));
                        break;
                    case WizComponentType.SimpleSelector:
                        holder.AddComponent<TableLayoutGroup>();
                        var selector = holder.AddComponent<GuiWizSimpleSelector>();
                        Fields.Set(selector, "labelPrefab", Part<TextMeshProUGUI>("LabelPrefab", null));
                        Fields.Set(selector, "dropdownPrefab", Part<TMP_Dropdown>("DropdownPrefab", null));
                        break;
                    case WizComponentType.BookSelector:
                        var table = holder.AddComponent<TableViewV2>();
                        Fields.Set(table, "columns", Enumerable.Range(0, 5).Select(i => new TableViewColumn { Id = i == 4 ? "valg" : "c" + i }).ToArray());
                        table.OnHeaderToggleClicked = new UnityEvent<int>();
                        table.OnPointerEnterRow = new UnityEvent<int>();
                        table.OnPointerExitRow = new UnityEvent<int>();
                        table.OnCellClicked = new UnityEvent<int, TableViewColumn>();
                        table.OnRowClicked = new UnityEvent<int>();
                        table.OnUpdateRows = new UnityEvent();
                        Fields.Set(holder.AddComponent<GuiWizBookSelector>(), "table", table);
                        break;
                    case WizComponentType.BookInfo:
                        holder.AddComponent<BookInfoPanel>();
                        break;
                    case WizComponentType.HelpModesSelector:
                        holder.AddComponent<TableLayoutGroup>();
                        holder.AddComponent<GuiWizHelpModes>();
                        break;
                }
                Container.InjectGameObject(holder);
                return holder;
            }
        }

        /// <summary>
        /// Offers no help: the help selector makes a toggle from an engine prefab for each help
        /// the program's factory offers, and no test can load one.
        /// </summary>
        internal class NoHelpFactory : IFactory<ReadingHelpType, ReadingHelp>
        {
            public ReadingHelp Create(ReadingHelpType type) => null;
        }

        /// <summary>
        /// A service the wizard is handed but does not ask anything here.
        /// </summary>
        internal class Refusing<T> : DispatchProxy, IFactory<T> where T : class
        {
            public T Create()
            {
                return DispatchProxy.Create<T, Refusing<T>>();
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                throw new NotSupportedException(targetMethod.Name);
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using SytaRen;
using SytaRen.DI.Factories;
using SytaRen.Extensions;
using SytaRen.Screen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace GuiWizard
{
    /// <summary>
    /// A screen of tabs built from a Config: the components of every tab are made when the
    /// wizard is initialized, so the controller can fill them at once; the tab headers and
    /// buttons are set up when it is first shown, and the controller's ready coroutine starts
    /// then. The cancel button goes back; the complete button asks the controller, which leaves
    /// the wizard itself when it is done.
    /// </summary>
    public class GuiWizard : GuiScreen, IInitializable<Config>
    {
        [SerializeField]
        private TMP_Text header = null;
        [SerializeField]
        private RectTransform tabHeaderContainer = null;
        [SerializeField]
        private TabHeader tabHeaderPrefab = null;
        [SerializeField]
        private RectTransform centerArea = null;
        [SerializeField]
        private RectTransform leftArea = null;
        [SerializeField]
        private RectTransform rightArea = null;
        [SerializeField]
        private Switch switchPrefab = null;
        [SerializeField]
        private Button buttonPrevious = null;
        [SerializeField]
        private Button buttonNext = null;
        [SerializeField]
        private Button buttonComplete = null;
        [SerializeField]
        private Button buttonCancel = null;
        [SerializeField]
        private Color colorSelectedTab = Color.white;
        [SerializeField]
        private Color colorOtherTab = Color.gray;

        [Inject]
        public WizardComponentFactory ComponentFactory { private get; set; }

        private Config config = null;
        private readonly Dictionary<string, GameObject> components = new Dictionary<string, GameObject>();
        private readonly List<RectTransform[]> tabAreas = new List<RectTransform[]>();
        private readonly List<TabHeader> tabHeaders = new List<TabHeader>();
        private readonly HashSet<Transform> rows = new HashSet<Transform>();
        private int selectedTab = 0;

        /// <summary>
        /// Whether the screens below stay visible; true unless the controller says otherwise.
        /// </summary>
        public bool IsWizardOverlay { get; set; } = true;

        private void Start()
        {
            header.SetTextSafe(LanguageManager.Instance.GetTextValue(config.HeaderTextKey));
            buttonComplete.GetComponentInChildren<TMP_Text>().SetTextSafe(LanguageManager.Instance.GetTextValue(config.CompleteButtonTextKey));
            buttonPrevious.onClick.AddListener(() => SelectTab(selectedTab - 1));
            buttonNext.onClick.AddListener(() => SelectTab(selectedTab + 1));
            buttonComplete.onClick.AddListener(() => config.Controller.OnWizardCompleted(this));
            buttonCancel.onClick.AddListener(() => EventManager.TriggerEvent(global::EventManager.Event.OnBack));

            for (int i = 0; i < config.Tabs.Count; i++)
            {
                int index = i;
                TabHeader tabHeader = Instantiate(tabHeaderPrefab, tabHeaderContainer, false);
                tabHeader.SetText(config.Tabs[i].Title);
                tabHeader.OnClick.AddListener(() => SelectTab(index));
                tabHeaders.Add(tabHeader);
            }
            SelectTab(0);

            StartCoroutine(config.Controller.OnWizardReadyCoroutine(this));
        }

        /// <summary>
        /// Makes the components of every tab and hands the wizard to the controller.
        /// </summary>
        public void Initialize(Config config)
        {
            this.config = config;
            // Built active, as the controller and the switches find their texts with lookups
            // that pass over inactive objects; the screen is left as it was after.
            bool active = gameObject.activeSelf;
            gameObject.SetActive(true);
            foreach (WizardTab tab in config.Tabs)
            {
                var areas = new[] { NewArea(centerArea, tab.Title), NewArea(leftArea, tab.Title), NewArea(rightArea, tab.Title) };
                tabAreas.Add(areas);
                foreach (WizardTab.Entry entry in tab.Entries)
                {
                    GameObject component = entry is WizardTab.SwitchEntry switchEntry ? NewSwitch(switchEntry) : ComponentFactory.Create(entry.Type);
                    component.name = entry.Tag;
                    components.Add(entry.Tag, component);
                    if (entry.NextTo != null)
                    {
                        PlaceNextTo(components[entry.NextTo], component);
                    }
                    else
                    {
                        RectTransform area = entry.Side == WizardTab.Position.Left ? areas[1] : entry.Side == WizardTab.Position.Right ? areas[2] : areas[0];
                        component.transform.SetParent(area, false);
                    }
                }
            }

            // Switches are joined last, as an option may show a component added after the switch.
            foreach (WizardTab.SwitchEntry switchEntry in config.Tabs.SelectMany(t => t.Entries).OfType<WizardTab.SwitchEntry>())
            {
                Switch control = GetWizardComponent<Switch>(switchEntry.Tag);
                control.onSwitchChanged.AddListener(i => ShowSwitchOption(switchEntry, i));
                ShowSwitchOption(switchEntry, control.Value);
            }

            config.Controller.OnWizardConfigured(this);
            gameObject.SetActive(active);
        }

        public bool HasWizardComponent(string tag)
        {
            return components.ContainsKey(tag);
        }

        public GameObject GetWizardComponent(string tag)
        {
            return components[tag];
        }

        /// <summary>
        /// The T on the tagged component or below it.
        /// </summary>
        public T GetWizardComponent<T>(string tag) where T : Component
        {
            return components[tag].GetComponentInChildren<T>(true);
        }

        /// <summary>
        /// Shows the text of the language key in the tagged component.
        /// </summary>
        public void SetComponentText(string tag, string key)
        {
            GetWizardComponent<TMP_Text>(tag).SetTextSafe(LanguageManager.Instance.GetTextValue(key));
        }

        /// <summary>
        /// Labels the options of the tagged switch with the language key's text array.
        /// </summary>
        public void SetSwitchTextArray(string tag, string key)
        {
            GetWizardComponent<Switch>(tag).SetTexts(LanguageManager.Instance.GetTextArray(key));
        }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            base.Show(reset, refresh, subscreens);
            gameObject.SetActive(true);
            return 0f;
        }

        public override float Hide(bool immediately)
        {
            base.Hide(immediately);
            gameObject.SetActive(false);
            return 0f;
        }

        public override bool IsOverlay()
        {
            return IsWizardOverlay;
        }

        public override string GetScreenNameKey()
        {
            return "screen.wizard";
        }

        /// <summary>
        /// Shows the tab's components and the buttons that lead on from it.
        /// </summary>
        private void SelectTab(int index)
        {
            selectedTab = Mathf.Clamp(index, 0, config.Tabs.Count - 1);
            for (int i = 0; i < tabAreas.Count; i++)
            {
                foreach (RectTransform area in tabAreas[i])
                {
                    area.gameObject.SetActive(i == selectedTab);
                }
            }
            for (int i = 0; i < tabHeaders.Count; i++)
            {
                Color color = i == selectedTab ? colorSelectedTab : colorOtherTab;
                tabHeaders[i].SetIndex(i, tabHeaders.Count, color);
                tabHeaders[i].SetTextColor(color);
                tabHeaders[i].SetCircleColor(color);
            }
            buttonPrevious.gameObject.SetActive(selectedTab > 0);
            buttonNext.gameObject.SetActive(selectedTab < config.Tabs.Count - 1);
        }

        private void ShowSwitchOption(WizardTab.SwitchEntry switchEntry, int index)
        {
            for (int i = 0; i < switchEntry.ComponentRefs.Length; i++)
            {
                string tag = switchEntry.ComponentRefs[i];
                if (tag != null)
                {
                    components[tag].SetActive(i == index);
                }
            }
        }

        private GameObject NewSwitch(WizardTab.SwitchEntry switchEntry)
        {
            Switch control = Instantiate(switchPrefab);
            control.SetOptionCount(switchEntry.ComponentRefs.Length);
            return control.gameObject;
        }

        /// <summary>
        /// A column of one tab inside one of the wizard's areas.
        /// </summary>
        private static RectTransform NewArea(RectTransform parent, string title)
        {
            var area = new GameObject(title).AddComponent<RectTransform>();
            area.gameObject.AddComponent<VerticalLayoutGroup>();
            area.SetParent(parent, false);
            return area;
        }

        /// <summary>
        /// Puts the component in a row with the other one, right of it.
        /// </summary>
        private void PlaceNextTo(GameObject other, GameObject component)
        {
            Transform row = other.transform.parent;
            if (!rows.Contains(row))
            {
                var newRow = new GameObject("Row").AddComponent<RectTransform>();
                newRow.gameObject.AddComponent<HorizontalLayoutGroup>();
                newRow.SetParent(row, false);
                newRow.transform.SetSiblingIndex(other.transform.GetSiblingIndex());
                other.transform.SetParent(newRow.transform, false);
                row = newRow.transform;
                rows.Add(row);
            }
            component.transform.SetParent(row, false);
        }
    }
}

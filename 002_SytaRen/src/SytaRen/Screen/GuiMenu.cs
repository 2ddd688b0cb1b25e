/*
 * Runs the menu that opens from a logo button. Show localizes the header, starts with the item
 * list closed and can cover the logo with a separate cover button. SetOptions rebuilds the list
 * from MenuOption values, and each option becomes a localized item whose click raises an event,
 * pushes a screen transition, quits or starts a book validator. The logo toggles the list, Escape
 * closes an open list, and the covered flag decides whether the cover returns whenever the list
 * closes.
 */
using UnityEngine;
using SytaRen.DI.Factories;
using SytaRen.Screen.Controller;
using Zenject;
using UnityEngine.UI;
using SytaRen.Services;
using TMPro;
using SytaRen.Extensions;
using SytaRen.TransferModel.User;
using SytaRen.Screen.Transition;
using SytaRen.Utilities.Extensions;

namespace SytaRen.Screen
{
    public class GuiMenu : MonoBehaviour
    {
        /// <summary>
        /// Actions a screen can request; each value has a matching case in AddOption.
        /// </summary>
        public enum MenuOption
        {
            Logout,
            Calibrate,
            Exit,
            EndReading,
            Read,
            ViewOwnStudent,
            DisplayArea, 
            ValidateBooks
        };

        [SerializeField]
        private GuiMenuItem itemPrefab = null;
        [SerializeField]
        private TMP_Text header = null;
        [SerializeField]
        private Button logo = null;
        [SerializeField]
        private Button logoCover = null;
        [SerializeField]
        private Image logoCoverBg = null;
        [SerializeField]
        private RectTransform container = null;
        [SerializeField]
        private LayoutGroup options = null;

        [Inject]
        public EventManager EventManager { private get; set; }

        [Inject]
        public ILoginManager Login { private get; set; }

        [Inject]
        public IScreenController ScreenController { private get; set; }

        /// <summary>
        /// Whether the last Show asked for a covered logo. It is kept while the list is open so
        /// ToggleContent can restore the cover on close.
        /// </summary>
        private bool covered = false;

        public void Awake()
        {

        }

        private void Start() {
            logo.onClick.AddListener(OnLogoClicked);
            logoCover.onClick.AddListener(OnLogoCoveredClicked);
        }

        private void Update() {
            // Acts only on an open menu, because OnLogoClicked toggles.
            if (Input.GetKeyUp(KeyCode.Escape) && IsShowingMenu()) {
                OnLogoClicked();
            }
        }

        /// <summary>
        /// Disables the canvas as well as the object and closes the list, so the next Show starts
        /// closed.
        /// </summary>
        public void Hide() {
            gameObject.SetActive(false);
            GetComponent<Canvas>().enabled = false;
            ToggleContent(false);
        }

        public void Show(bool logoCovered) {
            header.text = SmartLocalization.LanguageManager.Instance.GetTextValue("menu.header");;
            // ToggleContent still sees the previous covered value here; the two SetActive calls
            // below then set the cover to match logoCovered.
            ToggleContent(false);
            covered = logoCovered;
            logoCover.gameObject.SetActive(logoCovered);
            logoCoverBg.gameObject.SetActive(logoCovered);
            gameObject.SetActive(true);
            GetComponent<Canvas>().enabled = true;
        }

        /// <summary>
        /// The menu has no show animation, so animated changes nothing.
        /// </summary>
        public void Show(bool animated, bool logoCovered = false) {
            Show(logoCovered);
        }

        public void SetOptions(MenuOption[] menuOptions) {
            // Removes existing items and adds one per option in array order; a value without a
            // case only logs a warning.
            options.transform.Clear(false);
            menuOptions.ForEach(AddOption);
        }

        public bool IsShowingMenu() {
            return container.gameObject.activeInHierarchy;
        }

        public void Dismiss() {
            ToggleContent(false);
        }

        public Image GetLogo() {
            return logo.GetComponent<Image>(); 
        }

        private void AddOption(MenuOption option) {
            switch (option) {
                case MenuOption.Calibrate:
                    AddOption("menu.calibrate", () => EventManager.TriggerEvent(global::EventManager.Event.InvokeTransition, this, TransitionCalibrate()));
                    break;
                case MenuOption.EndReading:
                    AddOption("menu.endreading", () => EventManager.TriggerEvent(global::EventManager.Event.TerminateBook));
                    break;
                case MenuOption.Logout:
                    AddOption("menu.logout", () => EventManager.TriggerEvent(global::EventManager.Event.OnLogout));
                    break;
                case MenuOption.Exit:
                    AddOption("menu.quit", QuitApplication);
                    break;
                case MenuOption.Read:
                    AddOption("menu.read", () => EventManager.TriggerEvent(global::EventManager.Event.OnStudentLoggedIn));
                    break;
                case MenuOption.ViewOwnStudent:
                    // CurrentUser is read at click time, not when the menu is built.
                    AddOption("menu.ownstudent", () => EventManager.TriggerEvent(global::EventManager.Event.InvokeTransition, this, TransitionStudent(Login.CurrentUser)));
                    break;
                case MenuOption.DisplayArea:
                    // This transition is raised without a caller.
                    AddOption("menu.displayarea", () => EventManager.TriggerEvent(global::EventManager.Event.InvokeTransition, null, TransitionTrackerPosition()));
                    break;
                case MenuOption.ValidateBooks:
                    AddOption("menu.validate", StartValidateBook);
                    break;
                default:
                    Debug.LogWarningFormat("No action ready for MenuOption.{0}", option);
                    break;
            }
        }
        
        private void QuitApplication() {
            EventManager.TriggerEvent(global::EventManager.Event.OnApplicationQuit);
            // Closes the list after raising the quit event.
            Dismiss();
        }

        private void StartValidateBook() {
            // The validator lives on its own object kept across scene loads and receives the
            // menu's EventManager and ScreenController by hand before it starts.
            GameObject gameObject = new GameObject();
            DontDestroyOnLoad(gameObject);
            BookValidator validator = gameObject.AddComponent<BookValidator>();
            validator.EventManager = EventManager;
            validator.ScreenController = ScreenController;
            validator.StartValidating();
        }

        private void AddOption(string text, UnityEngine.Events.UnityAction onClick) {
            GuiMenuItem item = Instantiate(itemPrefab);
            // worldPositionStays false keeps the item's prefab layout; the text argument is a
            // localization key.
            item.transform.SetParent(options.transform, false);
            item.SetText(SmartLocalization.LanguageManager.Instance.GetTextValue(text));
            item.SetClick(onClick);
        }

        private void OnLogoCoveredClicked() {
            // Opens the list and removes the cover; covered stays true, so closing the list brings
            // the cover back.
            container.gameObject.SetActive(true);
            logoCover.gameObject.SetActive(false);
            logoCoverBg.gameObject.SetActive(false);
        }

        private void OnLogoClicked() {
            bool isShowingMenu = container.gameObject.activeInHierarchy;
            ToggleContent(!isShowingMenu);
        }

        private void ToggleContent(bool toShow) {
            // The cover shows only when covered and the list is hidden: with covered true, toShow
            // false shows it and toShow true hides it.
            container.gameObject.SetActive(toShow);
            logoCover.gameObject.SetActive(covered && !toShow);
            logoCoverBg.gameObject.SetActive(covered && !toShow);
        }

        [ScreenTransition]
        public static ScreenTransition TransitionCalibrate() {
            return ScreenTransition.CreatePushTransition<GuiCalibration>();
        }

        [ScreenTransition]
        public static ScreenTransition TransitionStudent(User user) {
            return ScreenTransition.CreatePushTransition<GuiStudent, User>(user);
        }

        [ScreenTransition]
        public static ScreenTransition TransitionTrackerPosition() {
            return ScreenTransition.CreatePushTransition<GuiTrackerPosition>();
        }
    }
}

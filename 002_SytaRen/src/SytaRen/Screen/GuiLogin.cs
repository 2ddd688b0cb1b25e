/*
 * Drives the login screen. It localizes its labels, wires the exit hint, the version label and the
 * login-method button, and builds one login-mode view under the login area for the selected
 * DataSource. The button's state string holds the name of the method that follows the current one
 * in dataSources. A click therefore switches to that method, and the current method is found by
 * stepping one back. Screen-change events create the mode view when this screen becomes current
 * and destroy it otherwise, and Show rebuilds it from Configuration.LOGIN_METHOD on reset or
 * refresh.
 */
using SytaRen.DI.Factories;
using SytaRen.Extensions;
using SytaRen.Screen.Transition;
using SytaRen.Services;
using SytaRen.TransferModel.Customer;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen
{
    public class GuiLogin : GuiScreen, IInitializable
    {
        [SerializeField]
        private Image logo = null;

        [SerializeField]
        private RectTransform loginArea = null;

        [SerializeField]
        private TMP_Text versionNumber = null;

        [SerializeField]
        private TMP_Text labelExitHint = null;

        [SerializeField]
        private TMP_Text LoginGreeting;

        [SerializeField]
        private RectTransform exitHint = null;

        [SerializeField]
        private ImageButton buttonLoginMethod = null;

        /// <summary>
        /// Ordered cycle of login methods that the button steps through; GetMethodOffset wraps
        /// around it with a modulo by its length, so it must not be empty.
        /// </summary>
        [SerializeField]
        private DataSource[] dataSources = null;

        [Inject]
        public Configuration Configuration { private get; set; }

        [Inject]
        public LoginModeFactory LoginModeFactory { private get; set; }

        [Inject]
        public ILoginManager LoginManager { private get; set; }

        /// <summary>
        /// Set once Start has wired the listeners, so that body runs at most once.
        /// </summary>
        private bool isStarted = false;

        /// <summary>
        /// The login-mode view currently parented under loginArea, or null when none exists;
        /// OnScreenChanged uses null to decide whether to build one.
        /// </summary>
        private ILoginMode loginMode = null;

        private void Awake()
        {
            Debug.Log("GuiLogin Awake.");
            Console.WriteLine($"GuiLogin Awake: {isActiveAndEnabled}");
            EventManager.SubscribeTo<GuiScreen>(global::EventManager.Event.OnScreenChanged, OnScreenChanged);
            // A greeting written as a bracketed key of at least three characters is replaced by
            // its localized value, e.g. "[abc]" looks up "abc"; any other text stays as written.
            string welcomeText = LoginGreeting.text;
            if (welcomeText != null
                && welcomeText.Length > 2
                && welcomeText.StartsWith('[') && welcomeText.EndsWith("]"))
            {
                LoginGreeting.text = (SmartLocalization.LanguageManager.Instance.GetTextValue(welcomeText.Substring(1, welcomeText.Length - 2)));
                Debug.Log(LoginGreeting.text);
            }
        }

        private void OnEnable()
        {
            Console.WriteLine("GuiLogin OnEnable....");
            Debug.Log("GuiLogin OnEnable.");
        }

        

        private void Start() {
            Console.WriteLine($"GuiLogin Starting: {isStarted}");
            Debug.Log($"GuiLogin Starting: {isStarted}");
            if (!isStarted) {
                EventManager.SubscribeTo<GuiScreen>(global::EventManager.Event.OnScreenChanged, OnScreenChanged);
                // Each click switches to the method named in the button state, and
                // OnLoginMethodChanged then moves that state one further along.
                buttonLoginMethod.onClick.AddListener(() => SetLoginMethod(GetNextLoginMethod()));
                exitHint.gameObject.SetActive(true);
                loginArea.gameObject.SetActive(true);
                versionNumber.gameObject.SetActive(true);
                buttonLoginMethod.gameObject.SetActive(true);
                LoginGreeting.gameObject.SetActive(false);
                this.labelExitHint.SetTextSafe(SmartLocalization.LanguageManager.Instance.GetTextValue("login.hint.exit"));
                labelExitHint.SecureComponent<Button>().onClick.AddListener(TriggerApplicationQuit);
                // The version label shows the configured version through the "login.version"
                // format and opens the patch notes when clicked.
                this.versionNumber.text = SmartLocalization.LanguageManager.Instance.GetTextValueFormatted("login.version", Configuration.VERSION.ToString(false));
                versionNumber.GetComponent<Button>().onClick.AddListener(ShowPatchNotes);
                isStarted = true;
            }

            Debug.Log("GuiLogin Started");
        }

        private void Update()
        {
            // Escape raises the same quit event as the exit hint.
            if (Input.GetKeyUp(KeyCode.Escape)) {
                TriggerApplicationQuit();
            }
        }

        private void TriggerApplicationQuit() {
            EventManager.TriggerEvent(global::EventManager.Event.OnApplicationQuit); 
        }

        public void ShowPatchNotes()
        {
            // The centre of the version label becomes the overlay's hide point, so the patch notes
            // grow out of the label and shrink back into it.
            var position = versionNumber
                .GetGUIPosition()
                .center;
            EventManager.TriggerEvent(global::EventManager.Event.InvokeTransition, this, TransitionShowPatchNotes(position));
        }

        [ScreenTransition]
        public static ScreenTransition TransitionShowPatchNotes(Vector2 hidePoint)
        {
            var settings = new GuiMarkdownTextOverlay.Settings
            {
                MarkdownTextKey = "patch_current",
                BackgroundColor = Color.gray.WithAlpha(.5f),
                IsDynamic = true,
                HidePoint = hidePoint
            };

            Debug.Log("ScreenTransition.CreatePushTransition");
            return ScreenTransition.CreatePushTransition<GuiMarkdownTextOverlay, GuiMarkdownTextOverlay.Settings>(settings);
        }

        public override float Hide(bool immediately = false)
        {
            // Unity's overloaded equality reports a destroyed component as null, so Hide on a
            // destroyed screen returns without touching its game object.
            if (this == null) {
                return 0f;
            } else {
                this.gameObject.SetActive(false);
                return 0f;
            }

        }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            gameObject.SetActive(true);
            // A reset or refresh rebuilds the login mode from the stored method, replacing any
            // mode view already present.
            if (reset || refresh) {
               OnLoginMethodChanged(Configuration.LOGIN_METHOD);
            }

            return 0f;
        }

        public override string GetScreenNameKey()
        {
            return "screen.login";
        }

        public override GuiMenu.MenuOption[] GetMenuOptions()
        {
            return null;
        }

        public override Selectable GetFirstSelectable()
        {
            return loginMode?.GetFirstSelectable();
        }

        public override Image GetLoadingImage()
        {
            return logo;
        }

        public override void CollectCustomData(DataCollector data)
        {
            // Records "Unknown" when no login mode exists. A missing district skips only the
            // district entries and still records the institution.
            data["LoginMode"] = loginMode?.GetType()?.Name ?? "Unknown";

            var user = LoginManager.CurrentUser;
            if (user != null)
            {
                data["UserId"] = user.Id;
                data.AddTag("UserId", user.Id);
            }

            var insti = LoginManager.SelectedInstitution;
            if (insti != null) {
                var district = insti.District;
                if (district != null)
                {
                    data["DistrictId"] = district.Id;
                    data["DistrictName"] = district.Name;
                    data.AddTag("DistrictId", district.Id);
                }

                data["InstitutionId"] = insti.Id;
                data["InstitutionName"] = insti.Name;
                data.AddTag("InstitutionId", insti.Id);
            }
        }

        private void OnScreenChanged(MonoBehaviour caller, GuiScreen newScreen) {
            Console.WriteLine($"GuiLogin OnScreenChanged: {isActiveAndEnabled}");
            Debug.Log($"GuiLogin OnScreenChanged: {isActiveAndEnabled}");
            // Events that arrive while the screen is inactive or disabled are ignored.
            if (isActiveAndEnabled) {
                if (newScreen == this)
                {
                    // Prevent repeated setting of LoginMode due to repeated 
                    // OnScreenChange events.
                    if (loginMode == null)
                    {
                        SetLoginMethod(GetCurrentLoginMethod());
                    }
                }
                else {
                    // Any other screen becoming current destroys the mode view, so it is rebuilt
                    // from the button state on return.
                    ClearLoginMode();
                }

            }
        }
        
        /// <summary>
        /// Applies the method, then focuses the new mode's first selectable control if it offers
        /// one.
        /// </summary>
        private void SetLoginMethod(DataSource source) {
            Debug.Log(string.Format("SetLoginMethod: {0}", source));
            OnLoginMethodChanged(source);
            var select = GetFirstSelectable();
            if (select != null) {
                select.Select();
            }
        }

        private void OnLoginMethodChanged(DataSource newState) {
            // Stores the method after newState: with dataSources [A, B, C], newState B stores "C",
            // and newState C wraps around to "A".
            buttonLoginMethod.SetState(GetMethodOffset(newState, 1).ToString());
            Configuration.LOGIN_METHOD = newState;
            ClearLoginMode();
            loginMode = LoginModeFactory.Create(newState);
            // Reparenting with worldPositionStays false keeps the view's local layout inside the
            // login area.
            if (loginMode.gameObject.transform.parent != loginArea.transform)
            {
                loginMode.gameObject.transform.SetParent(loginArea.transform, false);     
            }
            // PWS gets a login area 700 units tall at the origin; every other method gets 500
            // units, shifted down by 100.
            if (newState == DataSource.PWS) {
                loginArea.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 700);
                loginArea.localPosition = new Vector3(0, 0, 0);
            } else {
                loginArea.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 500);
                loginArea.localPosition = new Vector3(0, -100, 0);
            }
        }

        private void ClearLoginMode()
        {
            // Unity defers Destroy to the end of the frame, but the field is cleared at once so
            // callers see no mode immediately.
            if (loginMode != null) {
                GameObject.Destroy(loginMode.gameObject);
                loginMode = null;
            }
        }

        public Image GetLogo() {
            return logo;
        }

        /// <summary>
        /// Steps one back from the button state: with state "C" in [A, B, C] this returns B.
        /// </summary>
        private DataSource GetCurrentLoginMethod() {
            return GetMethodOffset(0);
        }

        private DataSource GetMethodOffset(int offset) {
            return GetMethodOffset(GetNextLoginMethod(), offset - 1);
        }

        /// <summary>
        /// Reads the method stored in the button state, parsing it case-insensitively; Enum.Parse
        /// throws if the string names no DataSource member.
        /// </summary>
        private DataSource GetNextLoginMethod() {
            return (DataSource)Enum.Parse(typeof(DataSource), buttonLoginMethod.GetState(), true);
        }

        private DataSource GetMethodOffset(DataSource curMethod, int offset) {
            // IndexOf gives -1 for a method absent from dataSources, so an offset of 1 then picks
            // the first entry. Adding Length keeps backward steps in range: index 0 with offset -1
            // in three entries gives (3 + 0 - 1) % 3 = 2.
            int curIdx = Array.IndexOf(dataSources, curMethod);
            int newIdx = (dataSources.Length + curIdx + offset) % dataSources.Length;
            return dataSources[newIdx];
        }

        /// <summary>
        /// Repeats Awake's bracketed-key localization of the greeting when Zenject initializes the
        /// component.
        /// </summary>
        public void Initialize()
        {
            Debug.Log("Initialize");
            string welcomeText = LoginGreeting.text;
            if (welcomeText != null
                && welcomeText.Length > 2
                && welcomeText.StartsWith('[') && welcomeText.EndsWith("]"))
            {
                LoginGreeting.text = (SmartLocalization.LanguageManager.Instance.GetTextValue(welcomeText.Substring(1, welcomeText.Length - 2)));
                Debug.Log(LoginGreeting.text);
            }
        }
    }
}

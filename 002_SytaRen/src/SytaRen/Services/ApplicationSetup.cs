/*
 * Bootstraps the desktop app and holds its settings. ApplicationSetup is a Unity component that
 * gets its services through Zenject injection. On Start it applies display, frame-rate, language
 * and tween settings, subscribes to quit, login, logout and session events, shows the login
 * screen, and then queues launcher-lock removal, an update check and a microphone request.
 * Configuration reads two lazily loaded sources: a key/value text resource bundled with the build,
 * and an editable config.cfg in the root folder that is created from built-in defaults when
 * missing. The update check can hand control to an external patcher, and quitting may first ask
 * the user to confirm through a dialog.
 */
using Sentry;
using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using SytaRen.Web;
using UnityEngine.Assertions;
using Zenject;
using SytaRen.Loading;
using SytaRen.TransferModel;
using DG.Tweening;
using System.Diagnostics;
using SytaRen.Extensions;
using SytaRen.Screen;
using SytaRen.Screen.Controller;
using SytaRen.Screen.Transition;
using SmartLocalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Debug = UnityEngine.Debug;

namespace SytaRen.Services {
    public class ApplicationSetup : MonoBehaviour {
        [Inject]
        public EventManager EventManager { private get; set; }

        [Inject]
        public IServerAPI Server { private get; set; }

        [Inject]
        public LanguageManager Language { private get; set; }

        [Inject]
        public Configuration Configuration { private get; set; }

        [Inject]
        public IScreenController ScreenController { private get; set; }

        /// <summary>
        /// Unlike the other injections this one is a public field. It is only used by
        /// QuitApplication to tell whether cached files are still present. The similarly named
        /// FileCache property is the one that sends the cache after login.
        /// </summary>
        [Inject]
        public RequestFileCacheManager fileCache;

        [Inject]
        public FileCacheSender FileCache { private get; set; }

        [Inject]
        public global::SytaRen.Loading.LoadingTask.Factory TaskFactory { private get; set; }

        private void Start()
        {
            // Skip(1) drops the first element, the executable path, so only the actual arguments
            // are logged.
            Debug.LogFormat("Launch Arguments: {0}", Environment.GetCommandLineArgs().Skip(1).BuildString(" "));
            // Display setup runs before anything else is initialised, and OnUserLoggedIn runs it
            // again.
            CheckResolution();
            Debug.Log($"Start.CheckResolution: Done");

            // Force 60 fps
            Application.targetFrameRate = Configuration.TARGET_FPS;
            // Restores normal time flow in case a previous scene left the time scale changed.
            Time.timeScale = 1f;
            DRASATORExtensions.SetLanguage(Language, Configuration.LANGUAGE);
            // Arguments are recycleAllByDefault = false and useSafeMode = true, with verbose
            // logging.
            DOTween.Init(false, true, LogBehaviour.Verbose);
            Debug.Log("Start.DOTween.Init: Done");

            EventManager.SubscribeTo(EventManager.Event.OnApplicationQuit, QuitApplication);
            // After a logout the update check is queued again, so a newer server version found
            // between sessions still triggers the patcher.
            EventManager.SubscribeTo(EventManager.Event.OnLogout, () => UnityExtensions.StartNextFrame(this, CheckForUpdates));
            EventManager.SubscribeTo(EventManager.Event.OnUserLoggedIn, OnUserLoggedIn);

            Debug.Log($"Start.EventManager: Done");
            // These two handlers only toggle SessionEnding, which QuitApplication reads to decide
            // how strongly to warn.
            EventManager.SubscribeTo(EventManager.Event.OnSessionSaved, OnSessionSaved);
            EventManager.SubscribeTo(EventManager.Event.OnSessionEnding, OnSessionEnding);

            ScreenController.PushScreen<GuiLogin>(bypassTransition: false, invokeEndEvent: true);

            Console.WriteLine("Started");

            // These three steps are queued separately through StartNextFrame rather than run
            // inline in Start.
            UnityExtensions.StartNextFrame(this, () => RemoveLauncherLock());
            UnityExtensions.StartNextFrame(this, () => CheckForUpdates());
            UnityExtensions.StartNextFrame(this, () => Application.RequestUserAuthorization(UserAuthorization.Microphone));

        }

        /// <summary>
        /// True from OnSessionEnding until OnSessionSaved. While it is set, quitting shows the
        /// strong exit warning instead of quitting at once.
        /// </summary>
        private bool SessionEnding = false;
        public void OnSessionEnding() {
            Debug.Log($"SessionEnding = true;");
            SessionEnding = true;
        }
        public void OnSessionSaved() {
            Debug.Log($"SessionEnding = false;");
            SessionEnding = false;
        }

        /// <summary>
        /// Logs the current display state. Unless the app was launched with -runTests, it then
        /// moves the screen to the configured fullscreen mode and resolution.
        /// </summary>
        private void CheckResolution() {
            Debug.LogFormat("DRASATOR Started with resolution={1} x {2}, actual={0}", UnityEngine.Screen.currentResolution.ToString(), UnityEngine.Screen.width, UnityEngine.Screen.height);
            if (!Environment.GetCommandLineArgs().Contains("-runTests"))
            {
                // Forces fullscreen on next resolution change
                var targetFullscreen = Configuration.FULLSCREEN;
                if (UnityEngine.Screen.fullScreen != targetFullscreen) {
                    UnityEngine.Screen.fullScreen = targetFullscreen;
                }

                // RESOLUTION elements 0 and 1 are read as width and height. A resolution change is
                // attempted only when either one differs from the current screen size.
                if (UnityEngine.Screen.width != Configuration.RESOLUTION[0] || UnityEngine.Screen.height != Configuration.RESOLUTION[1]) {
                    Debug.Log($"UnityEngine.Screen.resolutions: Length: {UnityEngine.Screen.resolutions.Length}, Values: {string.Join(", ", UnityEngine.Screen.resolutions.Select(i => $"{i.width}x{i.height}"))}");
                    if (!UnityEngine.Screen.resolutions.Any()) {
                        Debug.LogWarning("No resolutions available. Changed to target: " + Configuration.RESOLUTION.BuildString(" x "));
                        // With an empty resolution list the target is applied unchecked, and
                        // fullscreen is passed as a literal true rather than targetFullscreen.
                        UnityEngine.Screen.SetResolution((int)Configuration.RESOLUTION[0], (int)Configuration.RESOLUTION[1], true);
                    } else if (UnityEngine.Screen.resolutions.Any(r => r.width == Configuration.RESOLUTION[0] && r.height == Configuration.RESOLUTION[1])) {
                        UnityEngine.Screen.SetResolution((int) Configuration.RESOLUTION[0], (int) Configuration.RESOLUTION[1], targetFullscreen);
                        Debug.LogFormat("Changed resolution to target {0}", Configuration.RESOLUTION.BuildString(" x "));
                    } else {
                        Debug.LogWarningFormat("Target resolution is unavailable on system");
                        // Picks the entry with the smallest summed width and height difference.
                        // Example: for a 1920x1080 target, 1920x1200 scores 0+120=120 and
                        // 1680x1050 scores 240+30=270, so 1920x1200 is chosen.
                        var closestRes = UnityEngine.Screen.resolutions.MinBy(r => Math.Abs(r.width - Configuration.RESOLUTION[0]) + Math.Abs(r.height - Configuration.RESOLUTION[1]));
                        UnityEngine.Screen.SetResolution(closestRes.width, closestRes.height, targetFullscreen);
                        Debug.LogFormat("Using closest match: {0} x {1}", closestRes.width, closestRes.height);
                        foreach (var res in UnityEngine.Screen.resolutions) {
                            Debug.LogFormat("{0} x {1}", res.width, res.height);
                        }
                    }
                }

                // Only diagnostic logging: an unfocused window gets the available resolutions
                // written to the log, and nothing is changed.
                if (!Application.isFocused)
                {
                    Debug.LogWarningFormat("DRASATOR wasn't focused!");
                    Debug.LogFormat("Available resolutions");
                    foreach (var res in UnityEngine.Screen.resolutions)
                    {
                        Debug.LogFormat("{0} x {1}", res.width, res.height);
                    }
                }
            }

        }

        private void RemoveLauncherLock() {
            // This is a relative path, so it resolves against the process working directory, not
            // FileUtils.GetRootFolder() as the patcher paths do.
            if (File.Exists("LauncherWaitingForDRASATOR.lock")) {
                File.Delete("LauncherWaitingForDRASATOR.lock");
            }
        }

        private void CheckForUpdates() {
            // The result arrives asynchronously in MaybeShowUpdatePrompt together with the HTTP
            // status.
            Server.GetVersion(Configuration.SERVER_AUTH_CLIENT_ID, MaybeShowUpdatePrompt);
        }

        /// <summary>
        /// Any status other than OK is ignored, so a failed request neither patches nor shows patch
        /// notes.
        /// </summary>
        private void MaybeShowUpdatePrompt(string newestVersion, System.Net.HttpStatusCode status) {
            if (status == System.Net.HttpStatusCode.OK) {
                var latest = new VersionNumber(newestVersion);
                var current = new VersionNumber((string)Configuration.VERSION);
                // A newer server version always wins: the patcher is started and no patch notes
                // are shown.
                if (latest > current) {
                    StartPatcherAndExit();
                }
                else if (!hasShownPatch && Environment.GetCommandLineArgs().Any(a => a == "-LaunchArg=default")) {
                    var loginScreen = ScreenController.GetTopScreen<GuiLogin>();
                    if (loginScreen != null) {
                        loginScreen.ShowPatchNotes();
                        hasShownPatch = true;
                    }
                }
            }
        }

        /// <summary>
        /// Launches the patcher from the Patcher folder under the root folder, then quits. It
        /// writes a wait file first and only quits once that file no longer exists.
        /// </summary>
        private void StartPatcherAndExit() {
            var rootFolder = FileUtils.GetRootFolder();
            var patcherExe = "Patcher\\DRASATORPatcher.exe";
            var patcherExePath = FileUtils.CombinePaths(rootFolder, patcherExe);
            var patcherWaitFile = "Patcher\\DRASATORPatcher.wait";
            var patcherWaitFilePath = FileUtils.CombinePaths(rootFolder, patcherWaitFile);
            if (File.Exists(patcherExePath)) {
                // The wait file must exist before the process starts, otherwise the loop below
                // could see no file and quit at once.
                File.WriteAllText(patcherWaitFilePath, "please wait");
                var startInfo = new ProcessStartInfo(patcherExePath);
                startInfo.WorkingDirectory = rootFolder;
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                Process.Start(startInfo);
                Debug.Log("Patcher launched, waiting before closing.");
                // This loop runs on the calling thread and sleeps 1 ms per check. Start and the
                // event handlers, including Application.Quit, wait until the file is gone.
                while (File.Exists(patcherWaitFilePath)) {
                    System.Threading.Thread.Sleep(1);
                }
                Debug.Log("Patcher running, closing down.");
                Application.Quit();
            } else {
                // If the patcher executable is missing the app keeps running on the current
                // version, and only a warning is logged.
                Debug.LogWarningFormat("Attempting to launch patcher but file ('{0}') does not exist.", patcherExePath);
            }
        }


        /// <summary>
        /// Quits immediately when nothing is pending. Otherwise it pushes a confirmation dialog
        /// with No (dismiss) and Yes (quit).
        /// </summary>
        public void QuitApplication()
        {
            Debug.LogFormat($"Quit(SessionEnding = {SessionEnding}; AudioIsBeingCached = {Server.AudioIsBeingCached}; Has cached files = {fileCache.GetPresentFiles().Count() > 0}");
            
  
            // GetPresentFiles is evaluated twice, once for the log and once here.
            if (SessionEnding || Server.AudioIsBeingCached || fileCache.GetPresentFiles().Count() > 0) {
                var args = new GuiDialog.Args();
                args.Header = Language.GetTextValue("dialog.exitwarning.header");
                // An ending session or audio caching gets the strong warning. Leftover cached
                // files alone get the softer subtitle.
                if (SessionEnding || Server.AudioIsBeingCached) {
                    args.Subtitle = Language.GetTextValue("dialog.exitwarning.subtitle");
                } else {
                    args.Subtitle = Language.GetTextValue("dialog.exitwarning_soft.subtitle");
                }
                args.AddOption(Language.GetTextValue("main.no"), d => d.Dismiss());
                args.AddOption(Language.GetTextValue("main.yes"), _ => Application.Quit());
                // AutoHide is false, so the dialog stays open until an option is chosen.
                args.AutoHide = false;
                var transition = ScreenTransition.CreatePushTransition<GuiDialog, GuiDialog.Args>(args);
                // The dialog is shown through an InvokeTransition event rather than by calling
                // ScreenController directly.
                EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, transition);
            }
            else
            {
                Application.Quit();
            }
        }

        void OnUserLoggedIn() {
            CheckResolution();
            // Resolution is checked again after login, and any files left in the cache are offered
            // for sending.
            FileCache.TrySendFileCache();
        }

        bool hasShownPatch = false;

    }

    /// <summary>
    /// Settings come from two sources. Internal values are read from the "InternalSafeConfig"
    /// resource into a string dictionary. External values come from config.cfg through SharpConfig.
    /// Both are loaded on first access and then cached.
    /// </summary>
    public class Configuration
    {
        #region Tables of configurations
        /// <summary>
        /// Loads config.cfg on first use. GetConfiguration may instead return defaultCon itself, in
        /// which case both fields refer to the same object.
        /// </summary>
        private SharpConfig.Configuration LazyCon {
            get {
                if (con == null)
                {
                    con = GetConfiguration();
                }
                return con;
            }
        }
        /// <summary>
        /// The resource name is also passed as the key argument to ToConfigDict. If the resource is
        /// missing, GetInternalConfiguration returns null, so the field stays null and the load is
        /// attempted again on the next access.
        /// </summary>
        private Dictionary<string, string> LazyInternalSafe {
            get {
                if (internalSafe == null)
                {
                    const string keys = "InternalSafeConfig";
                    internalSafe = GetInternalConfiguration(keys, keys);
                    Debug.LogFormat("Configurations initialized. Keys present = [{0}]", internalSafe.Keys.BuildString(","));
                }
                return internalSafe;

            }
        }
        #endregion
        #region InternalSafeConfiguration
        public JsonSerializerSettings JSON_SETTINGS { get; } = new JsonSerializerSettings {
            TypeNameHandling = TypeNameHandling.Auto
        };

        public short LAYOUT_VERSION => 11;


        public int TARGET_FPS => 60;

        public int CALIBRATION_POINTS => 9;


        /// <summary>
        /// Normalised rectangles inset equally from each edge. 15% gives (0.15, 0.15, 0.7, 0.7) and
        /// 25% gives (0.25, 0.25, 0.5, 0.5), so the acceptable box is the smaller, central one.
        /// </summary>
        public Rect HEADBOX_WARNING => MakeRect(15);
        public Rect HEADBOX_ACCEPTABLE => MakeRect(25);
        private Rect MakeRect(int percent) {
            float f = percent / 100f;

            return new Rect(f, f, 1 - 2 * f, 1 - 2 * f);
        }

        public float HEADBOX_WARNING_DISTANCE => 0.15f;
        public float HEADBOX_WARNING_TIME => 1f;
        public float HEADBOX_RESTORE_TIME => 0.5f;
        public float HEADBOX_COOLDOWN_TIME => 10f;


        public float REPLAY_TAIL => 2f;

        public float SCANPATH_CLUSTER_SIZE => 2f;

        public float TEACHER_ATTENTION_DURATION => 1f;

        /// <summary>
        /// A new VersionNumber is parsed from the resource on every access. MaybeShowUpdatePrompt
        /// compares it with the server's version.
        /// </summary>
        public VersionNumber VERSION => new VersionNumber(LazyInternalSafe["version"]);

        /// <summary>
        /// Parsed again on every read; CheckResolution uses elements 0 and 1.
        /// </summary>
        public long[] RESOLUTION => PrimitiveUtils.StringToLongArray(LazyInternalSafe["resolution"], ',');


        /// <summary>
        /// These properties index the dictionary directly, so a missing key throws
        /// KeyNotFoundException. DEV_LOGIN and DEV_PASS use TryGetWithDefault instead.
        /// </summary>
        public string SERVER_ADDRESS_API => LazyInternalSafe["server.address"];
        public string SERVER_ADDRESS_WORDS => LazyInternalSafe["server.address.words"];
        public string SERVER_AUTH_ADDRESS => LazyInternalSafe["server.auth.address"];
        public string SERVER_AUTH_CLIENT_ID => LazyInternalSafe["server.auth.client_id"];
        public string SERVER_AUTH_CLIENT_SECRET => LazyInternalSafe["server.auth.client_secret"];
        public string SERVER_AUTH_SCOPE => LazyInternalSafe["server.auth.scope"];

        public bool DEBUG => bool.Parse(LazyInternalSafe["console.debug"]);
        /// <summary>
        /// Fixed to true rather than read from either source.
        /// </summary>
        public bool FULLSCREEN => true;

        public string CACHE_KEY => LazyInternalSafe["cache.key"];

        /// <summary>
        /// The stored value is a format string, and Challenge is inserted at its {0} placeholder.
        /// </summary>
        public string UNILOGIN_URL => string.Format(LazyInternalSafe["unilogin.url"], Challenge);
        public string UNILOGIN_ID => LazyInternalSafe["unilogin.id"];
        public string UNILOGIN_RETURN_URL => LazyInternalSafe["unilogin.returnurl"];
        public string UNILOGIN_LOGOUT_URL => LazyInternalSafe["unilogin.logouturl"];

        public string LAUNCHER_VERSIONS_URL => LazyInternalSafe["launcher.versions"];
        public string LAUNCHER_PATCHES_URL => LazyInternalSafe["launcher.patches"];
        public string LAUNCHER_BUILDS_URL => LazyInternalSafe["launcher.builds"];
        public string SENTRY_DSN => LazyInternalSafe["Sentry.Dsn"];
        #endregion

        #region External configuration
        /// <summary>
        /// External values are read from config.cfg on every access. Missing or unconvertible
        /// entries fall back to defaultCon.
        /// </summary>
        public virtual bool FOCUSWORDS => TryGetSetting<bool>("General", "FocusWords");
        public virtual string LANGUAGE => TryGetSetting<string>("General", "Language");

        public virtual global::SytaRen.TransferModel.Customer.DataSource LOGIN_METHOD {
            get => ParseEnumConfig<global::SytaRen.TransferModel.Customer.DataSource>("General", "Login");
            // Assigning writes the value and saves config.cfg immediately.
            set {
                SetSetting("General", "Login", value);
            }
        }

        public enum CloseTETRule { Always, Started, Never }

        public SytaRen.EyeTracking.EyeTrackerType TRACKER => ParseEnumConfig<EyeTracking.EyeTrackerType>("General", "Tracker");
        #endregion

        public virtual CultureInfo LANGUAGE_CULTURE {
            get {
                return GetCultureInfo();
            }
        }

        public string DEV_LOGIN => LazyInternalSafe.TryGetWithDefault("dev.login", "");
        public string DEV_PASS => LazyInternalSafe.TryGetWithDefault("dev.pass", "");


        /// <summary>
        /// If the array reads as exactly four floats, it is read again as strings and rejoined in
        /// pairs as decimals. Example: stored parts "0","33","0","67" become 0.33 and 0.67. Any
        /// other successful read is returned unchanged.
        /// </summary>
        public float[] TRACKER_POSITION {
            get {
                var pos =  TryGetSettingArray<float>("Calibration", "TrackerPosition");
                if (pos != null && pos.Length == 4) {
                    var asString = TryGetSettingArray<string>("Calibration", "TrackerPosition");
                    float[] asFloat = new float[] {
                        ParseFloatDefault(asString[0] + "." + asString[1], 0.33f),
                        ParseFloatDefault(asString[2] + "." + asString[3], 0.67f),
                    };
                    return asFloat;
                }
                return pos;
            }
            set {
                Debug.Log("Set Tracker: " + value?.ToString() ?? "NULL!");
                SetSettingArray("Calibration", "TrackerPosition", value);
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so "." is always the decimal separator whatever the
        /// system locale. Unparseable text yields the caller's default.
        /// </summary>
        private static float ParseFloatDefault(string floatString, float defaultValue) {

            if (float.TryParse(floatString, NumberStyles.Float, CultureInfo.InvariantCulture, out float val)) {
                return val;
            }

            return defaultValue;
        }

        /// <summary>
        /// Each access reloads the resource and decrypts it, with the resource name also passed as
        /// the second argument to DecryptBytes.
        /// </summary>
        public byte[] TOBII_APPLICATION_KEY {
            get {
                const string tobiiApplicationKeyKey = "TobiiApplicationKey";
                return DRASATORExtensions.DecryptBytes(Resources.Load<TextAsset>(tobiiApplicationKeyKey), tobiiApplicationKeyKey);
            }
        }

        public string Challenge => "3";

        /// <summary>
        /// Computed once and cached, so later changes to LANGUAGE are not seen. A neutral culture
        /// such as "en" is turned into a specific one such as "en-US". An unknown name makes the
        /// CultureInfo constructor throw.
        /// </summary>
        private CultureInfo GetCultureInfo() {
            if (cultureInfo == null) {
                var ci = new CultureInfo(LANGUAGE);
                if (ci.IsNeutralCulture) {
                    ci = CultureInfo.CreateSpecificCulture(ci.TwoLetterISOLanguageName);
                    Debug.LogWarningFormat("Automatically guessed culture of language => {0}", ci.Name);
                }
                cultureInfo = ci;
            }

            return cultureInfo;
        }

        /// <summary>
        /// Only a missing file is handled: defaults are written to disk and the default object
        /// itself is returned. Other load errors propagate to the caller.
        /// </summary>
        private SharpConfig.Configuration GetConfiguration() {
            try {
                return SharpConfig.Configuration.LoadFromFile(GetPath());
            }
            catch (FileNotFoundException) {
                Debug.LogWarningFormat("No configuration file found. Creating it by default config.");
                defaultCon.SaveToFile(GetPath());
                return defaultCon;
            }

        }

        /// <summary>
        /// Defaults exist only for General/Language, Login and Tracker. They are written out when
        /// no config.cfg exists.
        /// </summary>
        private static SharpConfig.Configuration CreateDefaultConfigurations()
        {
            var config = new SharpConfig.Configuration();
            config["General"]["Language"].StringValue = "da-DK";
            config["General"]["Language"].Comment = new SharpConfig.Comment("Only \"da-DK\" and \"en-GB\" is valid at the moment");
            config["General"]["Login"].StringValue = global::SytaRen.TransferModel.Customer.DataSource.Local.ToString();
            config["General"]["Login"].Comment = new SharpConfig.Comment("Only \"local\" and \"unilogin\" is valid at the moment");
            config["General"]["Tracker"].StringValue = EyeTracking.EyeTrackerType.Tobii.ToString();
            config["General"]["Tracker"].Comment = new SharpConfig.Comment($"Can currently only be \"{EyeTracking.EyeTrackerType.Tobii}\"");
            return config;

        }

        /// <summary>
        /// Every set writes the whole configuration back to config.cfg at once. There is no
        /// batching.
        /// </summary>
        private void SetSetting<T>(string section, string setting, T value)
        {
            LazyCon[section][setting].SetValue(value);
            LazyCon.SaveToFile(GetPath());
        }
        private void SetSettingArray<T>(string section, string setting, T[] value) {
            LazyCon[section][setting].SetValue(value);
            LazyCon.SaveToFile(GetPath());
        }
        /// <summary>
        /// Falls back to defaultCon when the section or setting is absent, or when the value cannot
        /// be cast to T. Only the cast case is logged.
        /// </summary>
        private T TryGetSetting<T>(string section, string setting) {
            if (LazyCon.Contains(section)) {
                if (LazyCon[section].Contains(setting)) {
                    try {
                        return LazyCon[section][setting].GetValue<T>();
                    }
                    catch (SharpConfig.SettingValueCastException) {
                        Debug.LogWarningFormat("Configuration requested but not found: {0} -> {1}", section, setting);
                    }
                }
            }
            return defaultCon[section][setting].GetValue<T>();
        }
        private T[] TryGetSettingArray<T>(string section, string setting)
        {
            if (LazyCon.Contains(section)) {
                if (LazyCon[section].Contains(setting)) {
                    try {
                        return LazyCon[section][setting].GetValueArray<T>();
                    }
                    catch (SharpConfig.SettingValueCastException) {
                        Debug.LogWarningFormat("Configuration requested but not found: {0} -> {1}", section, setting);
                    }
                }
            }
            return defaultCon[section][setting].GetValueArray<T>();
        }
        /// <summary>
        /// Returns null, after a warning, when the text resource is missing. Otherwise it parses
        /// the resource into a dictionary, passing key on to ToConfigDict when given.
        /// </summary>
        private Dictionary<string, string> GetInternalConfiguration(string resource, string key = null)
        {
            var resourceFile = Resources.Load<TextAsset>(resource);
            if (resourceFile == null) {
                Debug.LogWarning($"\"{resource}.txt\" not found in Resources. Required for connecting to the DRASATOR Server.");
                return null;
            }
            if (key != null) {
                return resourceFile.ToConfigDict(key);
            }
            return resourceFile.ToConfigDict();

        }
        /// <summary>
        /// A value that does not parse falls back to the enum's first declared member. Example:
        /// Tracker = "Foo" yields the first EyeTrackerType value, with a warning that names both.
        /// </summary>
        private T ParseEnumConfig<T>(string section, string setting)
            where T : struct, IConvertible {
            var s = TryGetSetting<string>(section, setting);
            var parsed = BasicUtils.ParseEnum<T>(s);
            if (parsed != null) {
                return (T) parsed;
            } else {
                var d = (T) Enum.GetValues(typeof (T)).GetValue(0);
                Debug.LogWarningFormat("Configuration for {0} not parsed from value \"{1}\" using default {2}", setting, s, d);
                return d;
            }
        }
        /// <summary>
        /// The file name is appended directly to the root folder string, with no separator added.
        /// </summary>
        public string GetPath() {
            return FileUtils.GetRootFolder() + "config.cfg";
        }

        #region Caches
        // Holds all values for the default local game settings in case something goes wrong.
        private SharpConfig.Configuration defaultCon = CreateDefaultConfigurations();
        // The actual SharpConfig configuration object
        private SharpConfig.Configuration con = null;
        // Cache for values read quickly
        private Dictionary<string, string> internalSafe = null;
        // Cache for the CultureInfo
        private CultureInfo cultureInfo = null; 
        #endregion
    }
}

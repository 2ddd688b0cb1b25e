/*
 * Runs a login page in an embedded browser. When started with a parent, or re-enabled after Clear,
 * it waits for the web view, deletes cookies, hooks load progress once, clears the access token
 * and loads the login or logout URL. When a fully loaded page's URL starts with the configured
 * return URL, it starts a loading task and reads the page HTML through JavaScript. It cuts the
 * JSON from that HTML and, on the main thread, stops its coroutines, completes the task and hands
 * the JSON to the login manager. isLoading ties the task's wait to the end of that step.
 */
using System.Collections;
using System.Collections.Generic;
using SytaRen;
using SytaRen.Loading;
using SytaRen.Screen.Controller;
using SytaRen.Services;
using SytaRen.TransferModel.Customer;
using SytaRen.Unity;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using Zenject;
using Debug = UnityEngine.Debug;

namespace SytaRen.WebView
{
    public class UniLoginWebView : MonoBehaviour, ILoginMode
    {
        private const float TIMEOUT_LOAD_URL = 15.0f;

        private static readonly string DEFAULT_URL = "about:blank";
        private static readonly string UNILOGIN_URL_FORMAT = "{0}?id={1}";

        /// <summary>
        /// Created for each return-URL load; ProcessLogin assumes it exists when it completes the
        /// job.
        /// </summary>
        private LoadingTask loadingTask;
        [SerializeField]
        private CanvasWebViewPrefab vuplex;
        private bool ShouldClear = false;
        private bool isStarted = false;
        private Vector2 oldPosition;
        private Vector2 oldSize;
        private bool initialized = false;
        private volatile bool isLoading = false;

        GameObject ILoginMode.gameObject => gameObject;

        public GameObject GameObject
        {
            get { return gameObject; }
        }

        [Inject]
        public EventManager EventManager { private get; set; }
        
        [Inject]
        public IUnityRunner Runner { private get; set; }

        [Inject]
        public LoadingTask.Factory TaskFactory { private get; set; }

        [Inject]
        public Configuration Configuration { private get; set; }
        
        [Inject]
        public ILoginManager Login { private get; set; }
        
        [Inject]
        public IScreenController Screen { private get; set; }

        private void Awake()
        {
        }

        private void Start()
        {
            // Unity calls OnEnable, which calls this, before it calls Start itself. So the first
            // run happens from OnEnable, and Unity's own Start call falls through to the
            // ShouldClear branch.
            if (!isStarted) 
            {
                // isStarted stays false here, so a later enable with a parent still runs the
                // setup.
                if (transform.parent == null)
                {
                    Debug.Log("Dodging bullets");
                    // nothing really exists yet and I'm here making bullets for nothing!
                    return;
                }

                vuplex.LogConsoleMessages = true;

                Debug.Log("Starting");
                
                StartCoroutine(WaitForBrowserReady());

                isStarted = true; 
            }
            else if (ShouldClear)
            {
                ShouldClear = false;
                StartCoroutine(WaitForBrowserReady());
            }
        }

        private IEnumerator WaitForBrowserReady()
        {
            // The prefab creates its web view asynchronously, so this polls once per frame.
            while (vuplex.WebView == null)
            {
                Debug.Log("waiting for webview");
                yield return null;
            }
            
            // The next page load waits until cookie deletion has finished.
            var deletingCookies = StandaloneCookieManager.Instance.DeleteCookies("", null);
            while (!deletingCookies.IsCompleted)
            {
                Debug.Log("waiting for cookies to be deleted");
                yield return null;
            }

            vuplex.WebView.SetDefaultBackgroundEnabled(true);
            
            // Subscribes only once, so reloads triggered by Clear do not add duplicate handlers.
            if (!initialized)
            {
                initialized = true;
                vuplex.WebView.LoadProgressChanged += OnLoadProgressChanged;
            }

            // Read before the token is cleared, so an existing token selects the logout URL.
            string url = GetUrl();
            Login.AccessToken = null;
            
            vuplex.WebView.LoadUrl(url);
        }

        private void OnLoadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var p = e.Progress;
            // Partial-progress events are ignored; only events at full progress reach the switch.
            if (p < 1.0f)
            {
                return;
            }

            switch (e.Type)
            {
                case ProgressChangeType.Started:
                    break;
                case ProgressChangeType.Finished:
                    // Reaching the return URL means the login flow has finished and the page body
                    // holds the token response.
                    if (vuplex.WebView.Url.StartsWith(Configuration.UNILOGIN_RETURN_URL))
                    {
                        StartLoadingAnimation("UniLoginAuthenticate");
                        StartLoadingSource();
                    }
                    Debug.Log(vuplex.WebView.Url);
                    break;
                case ProgressChangeType.Failed:
                    break;
            }
        }

        private void OnEnable()
        {
            UnityDebug.LogMethod();
            // Re-enabling runs Start again, which reloads the page if Clear was called.
            Start();
        }

        private void OnDisable()
        {
            UnityDebug.LogMethod();
            // Restores the default cursor in case the browser changed it.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        public Selectable GetFirstSelectable()
        {
            return null;
        }

        public void Clear()
        {
            Debug.Log("Setting Should Clear");
            // Only sets a flag; the reload happens on the next enable.
            ShouldClear = true;
        }

        private void StartLoadingAnimation(string name)
        {
            Debug.Log("StartLoading");
            isLoading = true;
            loadingTask = TaskFactory.Create(name);
            // The job's callback runs StartLoadingComplete, which waits for ProcessLogin to clear
            // isLoading; the job has a 15-second timeout.
            loadingTask.AddJob("WaitForLoadingUniLogin", StartLoadingComplete, TIMEOUT_LOAD_URL);
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, loadingTask);
        }

        private void StartLoadingComplete(LoadingTask task)
        {
            // Unity's destroyed-object check: if this component is gone, no coroutine can be
            // started.
            if (this == null)
            {
                return;
            }

            Debug.Log("StartWaitForLoadingComplete");
            StartCoroutine(WaitForLoadingComplete(task));
        }

        private System.Collections.IEnumerator WaitForLoadingComplete(LoadingTask task)
        {
            var nextLog = Time.time;
            // Logs at most once a second while waiting; the main-thread block in ProcessLogin sets
            // the flag to false.
            while (isLoading)
            {
                if (nextLog <= Time.time)
                {
                    Debug.Log("WaitForLoadingComplete: " + isLoading);
                    nextLog = Time.time + 1;
                }
                yield return 0;
            }

            task.MarkJobSuccess();
            yield return 0;
        }

        
        private IEnumerator ProcessLogin()
        {
            vuplex.CursorIconsEnabled = false;
            // Returns the full outer HTML of the loaded page.
            var source = vuplex.WebView.ExecuteJavaScript("function GetSource() { return document.documentElement.outerHTML; } GetSource();");
            while (!source.IsCompleted)
            {
                yield return null;
            }
            
            string html = source.Result;
            // The token JSON runs from the first '{' to the last '}': "<pre>{"a":1}</pre>" yields
            // {"a":1}.
            int start = html.IndexOf('{');
            int end = html.LastIndexOf('}');
            // A page without a token is handed on whole, so the login reports it as an invalid grant.
            string json = start < 0 || end < start ? html : html.Substring(start, end - start + 1);
 
            UnityDebug.LogMethod(json);
            // Login and coroutine control run on Unity's main thread.
            Runner.RunOnMain(()=>
                {
                    Debug.Log("Stopping Coroutines");
                    
                    // This also stops WaitForLoadingComplete, which is why the job is marked
                    // successful directly below.
                    StopAllCoroutines();

                    if (!loadingTask.IsTaskComplete())
                    {
                        loadingTask.MarkJobSuccess();
                    }
                    isLoading = false;

                    Login.Login(json, DataSource.UniLogin);
                }
            );
        }

        private void StartLoadingSource()
        {
            StartCoroutine(ProcessLogin());
        }
        
        private string GetUrl()
        {
            if (Login.AccessToken != null)
            {
                // The challenge fills {0} and the current access token fills {1} of the logout URL
                // format.
                return string.Format(Configuration.UNILOGIN_LOGOUT_URL, Configuration.Challenge, Login.AccessToken);
            }
            else
            {
                return Configuration.UNILOGIN_URL;
            }
        }
    }
}

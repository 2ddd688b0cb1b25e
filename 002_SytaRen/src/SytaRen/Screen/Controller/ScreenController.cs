using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

using Zenject;

using SytaRen.DI.Factories;
using SytaRen.Screen;
using SytaRen.Loading;
using SytaRen.Extensions;
using SytaRen.Utilities.Extensions;


namespace SytaRen.Screen.Controller
{
    /// <summary>
    /// Owns the screen stack, with index 0 as the top. Screens in a block sit with the top screen
    /// first and its required subscreens directly below it, in declared order.
    /// </summary>
    public class ScreenController : MonoBehaviour, IScreenController, IScreenInfo
    {
        /// <summary>
        /// Optional injected headbox
        /// </summary>
        [InjectOptional]
        public GuiHeadbox headbox { private get; set; }

        /// <summary>
        /// Optional injected menu 
        /// </summary>
        [InjectOptional]
        public GuiMenu menu = null;

        /// <summary>
        /// List containing all the screens.
        /// The first screen in the list is the screen on top.
        /// </summary>
        [System.NonSerialized] public List<IGuiScreen> screens = new List<IGuiScreen>();

        /// <summary>
        /// The screens which are currently initialized, but not shown
        /// </summary>
        private List<IGuiScreen> pushingScreens = null;

        /// <summary>
        /// Injected Event manager.
        /// </summary>
        [Inject]
        public EventManager EventManager { private get; set; }

        /// <summary>
        /// Injected Screen Factory
        /// </summary>
        [Inject]
        public GuiScreenFactory ScreenFactory { private get; set; }

        /// <summary>
        /// Injected Loading task Factory
        /// </summary>
        [Inject]
        public LoadingTask.Factory LoadingFactory { private get; set; }

        /// <summary>
        /// The component, representing the selectable gameobject, which should be chosen next frame.
        /// I know, this is very hacky, but it is due to an event queue problem in the event system.
        /// Selecting selectables directly can lead to errors, hence the next frame idea.
        /// </summary>
        private Selectable selectMe = null;





        /// <summary>
        /// Initialize.
        /// </summary>
        private void Awake()
        {
            // Subscribing in Awake needs the injected EventManager to be set before Awake runs;
            // otherwise this throws.
            EventManager.SubscribeTo(EventManager.Event.OnBack, OnBack);
            EventManager.SubscribeTo<Transition.ScreenTransition>(EventManager.Event.InvokeTransition, OnScreenTransition);
            EventManager.SubscribeTo<DataCollector>(EventManager.Event.OnDataCollect, CollectCustomData);
        }

        private void Start()
        {
        }

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        private void Update()
        {
        }




        /// <summary>
        /// The amount of screens that are currently prompted
        /// </summary>
        public int Count
        {
            // Counts pushed screens only; screens still loading in pushingScreens are not
            // included.
            get { return screens.Count; }
        }

        /// <summary>
        /// The width and height of the GUI in pixles (1366x768).
        /// </summary>
        public Vector2 GuiSize => new Vector2(1366, 768);


        /// <summary>
        /// Gets the previous screen or null if no previous screen exists
        /// </summary>
        /// <returns>The previous screen or null</returns>
        public IGuiScreen GetPreviousScreen()
        {
            // Skips the whole top block, so with a block of 3 screens in a stack of 5, this
            // returns the fourth entry, and null when the block is the whole stack.
            if (screens.Count < 2) { return null; }
            return screens.Skip(GetTopBlock().Count()).FirstOrDefault();
        }

        /// <summary>
        /// Gets the current screen.
        /// Warning: The top screen in the stack can be both overlay and current screen.
        /// Returns null, if no screens exist
        /// </summary>
        /// <returns>The current screen</returns>
        public IGuiScreen GetCurrentScreen()
        {
            // The top entry may be an overlay, not the screen underneath it.
            if (screens.Count == 0) { return null; }
            return screens[0];
        }

        /// <summary>
        /// Gets all currently showing screens
        /// </summary>
        /// <returns>An array of the current screens</returns>
        public IEnumerable<IGuiScreen> GetShowingScreens()
        {
            // Uses activeSelf, so a screen whose parent is inactive still counts as showing.
            return screens.Where(s => s.gameObject.activeSelf).ToArray();
        }


        /// <summary>
        /// Collects the Screen Stack and its innner screen content as key-value-pairs
        /// </summary>
        /// <param name="caller">The calling method</param>
        /// <param name="data">The dataCollector to use</param>
        public void CollectCustomData(MonoBehaviour caller, DataCollector data)
        {
            // Every key written below is grouped under this prefix.
            using (data.Prefix("ScreenController"))
            {
                // Add the active screen's name
                data["ActiveScreen"] = GetCurrentScreen()?.name ?? "None"; // "None" for missing names

                // Insert the name of each screen
                int index = 0;
                // The pending screens are written again on every pass, once per stacked screen,
                // under the same keys; an empty stack writes none of them.
                foreach (var screen in screens)
                {
                    // Add pushing screens
                    if (pushingScreens != null)
                    {
                        using (data.Prefix("Pushing"))
                        {
                            int i = 0;
                            foreach (var ps in pushingScreens)
                            {
                                using (data.Prefix(i++))
                                {
                                    ps.CollectCustomData(data);
                                }
                            }
                        }
                    }

                    
                    // Push screen onto the stack
                    using (data.Prefix("ScreenStack"))
                    {
                        // Index 0 is the top of the stack.
                        data[index++] = screen.name;
                    }

                    // Get too customized data from the screen
                    using (data.Prefix(screen.name.Replace("Gui", "")))
                    {
                        // One screen failing to report must not stop the rest of the stack being
                        // collected.
                        try
                        {
                            screen.CollectCustomData(data);
                        }
                        catch (Exception ex)
                        {
                            // Add exception to the session data
                            try
                            {
                                data.AddException(ex);
                            }
                            catch (Exception)
                            {
                                // Last fallback when even recording the exception fails; any error
                                // past this point is swallowed.
                                try
                                {
                                    data["InternalFailure"] = "THIS IS REALLY BAD!!!";
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks, wether a gui screen of type 'T' is the current screen or not
        /// </summary>
        /// <typeparam name="T">The type of screen to look for</typeparam>
        /// <returns>True, if the screen exists in the list of screens, false otherwise</returns>
        public bool IsCurrentScreen<T>() where T : class, IGuiScreen
        {
            // Also true for a subclass of T.
            return GetCurrentScreen() is T;
        }

        /// <summary>
        /// Gets the top screen of the specified type from the stack
        /// </summary>
        /// <typeparam name="T">The type of screen to look for</typeparam>
        /// <returns>The screen or null, if it doesn't exist</returns>
        public T GetTopScreen<T>() where T : class, IGuiScreen
        {
            // Searches from the top down, so the newest screen matching T wins.
            var screen = screens.FirstOrDefault(s => s is T);
            return screen != null ? screen as T : null;
        }

        /// <summary>
        /// Pops the current screen and shows the screen below.
        /// If it is the only screen, it stays shown.
        /// </summary>
        /// <param name="refreshPrevious">Wether to refresh the previous screen or not</param>
        /// <returns>The current screen after popping the current screen or the same screen, if it is the first</returns>
        public IGuiScreen PopScreen(bool refreshPrevious = true)
        {
            // An empty stack pops nothing and gives null.
            Debug.LogFormat("Popped Screen ({0}): Size: {1} -> {2}\n{3}", screens.FirstOrDefault()?.GetType().ToString(), screens.Count, screens.Count - 1, ScreensToString());
            // The whole block comes off together, so a screen is never left behind without its
            // required subscreens.
            var block = GetTopBlock();
            float oldHideDelay = 0f;
            for (int i = 0; i < block.Count; i++)
            {
                var screen = screens[0]; // First screen is the top screen
                screens.RemoveAt(0);
                // Waits for the slowest hide animation before destroying or showing anything.
                oldHideDelay = Math.Max(oldHideDelay, screen.Hide());
            }
            // Destroying is delayed until the hide animations finish so they can play out.
            StartCoroutine(DestroyScreensCoroutine(oldHideDelay, block.ToArray()));

            // When the last block has been popped, nothing is shown. GetCurrentScreen then returns
            // null, even though the summary says the screen stays.
            if (Count > 0)
            {

                // With no hide delay, the screen below is shown at once; otherwise it appears when
                // the old screens are gone, so the two never overlap.
                if (Mathf.Approximately(0f, oldHideDelay))
                    PushScreen(GetTopToShow(), false, refreshPrevious);
                else
                    StartCoroutine(PushTopScreenCoroutine(oldHideDelay, refreshPrevious));
            }
            return GetCurrentScreen();
        }

        /// <summary>
        /// Secures the current screen into the screen stack by pushing it.
        /// If the currect screen is of type T, pops top screens until there
        /// aren't any more, same as PushScreen(Async)
        /// </summary>
        /// <typeparam name="T">The type T of screen to push</typeparam>
        /// <param name="refresh">Wether to refresh the screens or not</param>
        /// <returns>The screen instantiated and shown</returns>
        public T SecureScreen<T>(bool reset = true, bool refresh = true, Action<T> beforeShow = null) where T : class, IGuiScreen
        {
            // When the top screen is already T, it is refreshed in place rather than stacked
            // again, so repeated secures cannot pile up duplicates.
            IGuiScreen current = GetCurrentScreen();
            if (current is T screen)
            {
                if (beforeShow == null)
                {
                }
                else
                {
                    beforeShow.Invoke(screen);
                }

                // Re-showing the existing block adds nothing, because PushScreen inserts only
                // screens not already in the stack.
                Action onInit = () => PushScreen(GetTopBlock(), reset, refresh);
                HandleAsyncInitialization(screen, onInit);
                return screen;
            }
            else return PushScreen<T>(reset, refresh, beforeShow);
        }

        /// <summary>
        /// Instantiates an UI Screen of specified type, 'T'.
        /// This will implicitly hide the previous screen.
        /// The current screen becomes the screen instantiated and shown.
        /// </summary>
        /// <typeparam name="T">The type T of screen to push</typeparam>
        /// <param name="reset">Wether to reset the screens or not</param>
        /// <param name="refresh">Wether to refresh the screens or not</param>
        /// <returns>The screen instantiated and shown</returns>
        public T PushScreen<T>(bool reset = true, bool refresh = true, Action<T> beforeShow = null) where T : class, IGuiScreen
        {
            // Screens are created inactive. They enter the stack only once onInit runs, which may
            // happen after asynchronous loading.
            UnityDebug.LogMethod();
            // Starting a second push before the first finishes overwrites this list, and the
            // earlier batch is then missing from diagnostics.
            pushingScreens = InstantiateScreens<T>();
            // InstantiateScreens places the requested screen last, after its subscreens.
            T screen = pushingScreens.Last() as T;
            if (beforeShow == null)
            {
            }
            else
            {
                beforeShow.Invoke(screen);
            }

            // The block is captured now, so a push started in the meantime cannot change which
            // block gets shown.
            var block = pushingScreens;
            Action onInit = () => PushScreen(block, reset, refresh);
            HandleAsyncInitialization(screen, onInit);
            return screen;
        }

        /// <summary>
        /// Pushes a new screen of type 'T', reset and refreshed. Unless bypassTransition is set,
        /// the push runs as a transition through the event manager, so every InvokeTransition
        /// listener sees it start; invokeEndEvent raises EndTransition once it is pushed.
        /// </summary>
        /// <returns>The screen, or null while it is still loading</returns>
        public T PushScreen<T>(bool bypassTransition, bool invokeEndEvent) where T : class, IGuiScreen
        {
            T screen;
            if (bypassTransition)
            {
                screen = PushScreen<T>();
            }
            else
            {
                EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, Transition.ScreenTransition.CreatePushTransition<T>());
                screen = GetTopScreen<T>();
            }
            if (invokeEndEvent)
                EventManager.TriggerEvent(EventManager.Event.EndTransition);
            return screen;
        }

        /// <summary>
        /// Resets the screen stack, by popping them without showing the previous one.
        /// Stops at the first screen. A reference to it is returned
        /// </summary>
        /// <returns>A reference to last IGuiScreen/the first screen</returns>
        public IGuiScreen ResetScreenStack()
        {
            // Fired before any screen is removed, so listeners still see the full stack.
            this.EventManager.TriggerEvent(EventManager.Event.OnSessionTerminated);
            if (this.headbox != null)
            {
                // Applied before any screen is shown again, so the headbox cannot reappear during
                // the reset.
                this.headbox.CanAppear = false;
            }

            bool shownFirst = false;
            // Leaves two screens. Only the first one removed is hidden, and the rest are hidden
            // without animation, since the topmost one covers them while they are destroyed.
            while (screens.Count > 2)
            {
                var screen = screens[0];
                screens.RemoveAt(0);
                // Only the first removal gets hide true; later removals pass false.
                float delay = screen.Hide(hide: !shownFirst); // If we are at the second last screen, we want it to be hidden
                StartCoroutine(DestroyScreensCoroutine(delay, screen));
                shownFirst = true;
            }

            // Pops the top screen only when it is not in one block with the last one.
            if (screens.Count > GetTopBlock().Count)
            {
                // Here we know the length is 2
                // Don't pop the last screen, but make it visible
                OnBack(null, true);
            }
            else
            {
                // 0, 1 or one block, no pop, but make the last one visible
                screens.LastOrDefault()?.Show();
            }

            // Null when the stack is empty.
            var lastScreen = screens.LastOrDefault();
            return lastScreen;
        }

        /// <summary>
        /// Resets the screen stack, by popping them without showing the previous one.
        /// Stops at the first screen of the specified type. A reference to it is returned
        /// </summary>
        /// <param name="refresh">Wether to refresh the new top screen or not</param>
        /// <returns>A reference to IGuiScreen of the specified type or null, if the type doesn't exist</returns>
        public T ResetScreenStackTo<T>(bool popLast = true, bool pushIfNotFound = true, bool refresh = true) where T : class, IGuiScreen
        {
            // With popLast false, the last screen is never popped even if it is not T.
            int level = popLast ? 0 : 1;
            // Each OnBack pops a whole block, so this may stop early only at a block's top screen.
            while (screens.Count > level && !(GetCurrentScreen() is T))
            {
                OnBack(this, refresh);
            }

            if (!(GetCurrentScreen() is T) && pushIfNotFound)
            {
                // reset false keeps the state of a screen that is being reused.
                return PushScreen<T>(reset: false, refresh: refresh);
            }
            else return GetCurrentScreen() is T instance ? instance : null;
        }

        /// <summary>
        /// Dismisses the screen of specific type from the stack.
        /// Has no effect if screen of type isn't in the stack.
        /// Won't reset, if screen is currently visible.
        /// </summary>
        /// <typeparam name="T">The type of screen</typeparam>
        public void DismissScreen<T>() where T : class, IGuiScreen
        {
            // IsEmpty and IndexOf with a predicate are project extensions, not List members.
            if (screens.IsEmpty()) return;
            // A visible top screen is closed with a normal pop, so the screen below is shown
            // again.
            if (screens[0] is T)
            {
                OnBack(this, true);
                return;
            }

            int index = screens.IndexOf(s => s is T);
            if (index >= 0)
            {
                var screenRef = screens[index];
                // Buried screens are destroyed at once with no hide animation. Only the matched
                // screen goes; its subscreens stay on the stack.
                StartCoroutine(DestroyScreensCoroutine(0f, screenRef));
                screens.RemoveAt(index);
            }
        }



        /// <summary>
        /// Handle a ScreenTransition's callback
        /// By performing the appropriate action on this controller
        /// </summary>
        /// <param name="caller">The calling behaviour</param>
        /// <param name="transition">The transition instance</param>
        private void OnScreenTransition(MonoBehaviour caller, Transition.ScreenTransition transition)
        {
            // A null transition is ignored.
            transition?.Invoke(this);
        }

        /// <summary>
        /// If the screen has any asynchronous tasks to complete before
        /// being shown, run them after scheduling the callback once complete
        /// </summary>
        /// <param name="screen">The screen, possibly being async</param>
        /// <param name="afterLoad">Scheduled callback to run once complete</param>
        private void HandleAsyncInitialization(IGuiScreen screen, Action afterLoad)
        {
            // Screens without async work are shown on the spot.
            if (screen is IAsyncInitialization asyncinit)
            {
                bool beforeShow;
                var task = LoadingFactory.Create($"AsyncInit.{screen.GetScreenNameKey()}");
                // beforeShow is decided by the screen: true holds the screen back until the jobs
                // finish, false shows it at once while loading continues.
                asyncinit.AddAsyncJobs(task, out beforeShow);
                // Zero jobs is treated as synchronous even when the screen implements the
                // interface.
                if (task.Count > 0)
                {
                    UnityEngine.Debug.Log($"HandleAsyncInitialization task.Count: {task.Count}, beforeShow: {beforeShow}");
                    task.SetOnComplete((c, _) =>
                    {
                        UnityEngine.Debug.Log($"SetOnComplete beforeShow: {beforeShow}");
                        asyncinit.ProcessResult(c);
                        // In the false case, afterLoad already ran below, so results are processed
                        // after the screen is visible.
                        if (beforeShow)
                        {
                            EventManager.TriggerEvent(EventManager.Event.EndTransition);
                            afterLoad();
                        }
                    });

                    EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
                    // Skipping here stops EndTransition and afterLoad from also running now; the
                    // completion callback runs them instead.
                    if (beforeShow) return;
                }
            }
            EventManager.TriggerEvent(EventManager.Event.EndTransition);
            afterLoad?.Invoke();
        }

        /// <summary>
        /// Shows the screen at the top of the stack.
        /// </summary>
        /// <param name="newBlock"></param>
        /// <param name="refresh">Wether to refresh the screen or not</param>
        /// <returns>The top screen in the stack.</returns>
        private IGuiScreen PushScreen(List<IGuiScreen> newBlock, bool reset = true, bool refresh = true)
        {
            // The block is ordered subscreens first, top screen last.
            var topScreen = newBlock.Last();

            // Save which screens are currently shown so we can hide them
            // if the new screen isn't an overlay.
            List<IGuiScreen> toHide = null;
            // An overlay keeps the screens below it visible. Re-showing the current top block
            // hides nothing.
            if (screens.Count > 0 && newBlock.Last().IsOverlay() == false && screens[0] != topScreen)
                toHide = screens.Where(s => s.gameObject.activeInHierarchy).ToList();

            // Update the screens list with the new block
            newBlock.Where(s=>!screens.Contains(s)).ForEach(s => screens.Insert(0, s));

            // Show all the screens of the new block and hide all the screens which
            // were shown already
            float delay = 0f;
            // Shown bottom-up so each MoveToTop places the top screen last in draw order.
            for (int i = 0; i < newBlock.Count(); i++)
            {
                var screen = newBlock[i];
                screen.MoveToTop();
                // Only the top screen receives its subscreens. Take is lazy and reads newBlock
                // when Show enumerates it.
                var subscreens = i != newBlock.Count - 1 ? new IGuiScreen[0] : newBlock.Take(newBlock.Count - 1);
                float newDelay = screen.Show(reset, refresh, subscreens); // Also sets current screen
                delay = Math.Max(delay, newDelay);
            }

            if (toHide != null)
            {
                // Old screens stay visible until the new ones have finished animating in, so no
                // blank frame shows.
                if (delay > 0)
                    StartCoroutine(HideScreensInSeconds(toHide, delay));
                else
                    HideScreens(toHide);
            }

            // Runs after Show, so the selectable comes from the screen as now shown.
            HandleInitialSelection(topScreen);

            // New screen shown, update the menu with the menu of the top screen (skipping overlays)
            if (menu != null)
            {
                IGuiScreen menuScreen = null;
                // The menu follows the topmost non-overlay screen; a block made only of overlays
                // leaves it unchanged.
                if ((menuScreen = newBlock.LastOrDefault(s => !s.IsOverlay())) != null)
                {
                    var options = menuScreen.GetMenuOptions();
                    // null hides the menu, while an empty array shows it with its previous
                    // options.
                    if (options == null)
                    {
                        menu.Hide();
                    }
                    else
                    {
                        if (options.Length > 0)
                        {
                            menu.SetOptions(options);
                        }

                        menu.Show(animated: false);
                    }
                }
            }

            EventManager.TriggerEvent(EventManager.Event.OnScreenChanged, this, topScreen);
            Debug.LogFormat("Pushed Screen ({0}): Size = {1}\n{2}", topScreen.GetType().ToString(), screens.Count, ScreensToString());
            // Reference check: only the pending batch is cleared, not a re-shown block.
            if (newBlock == pushingScreens)
                pushingScreens = null;

            return topScreen;
        }

        private IEnumerator HideScreensInSeconds(IEnumerable<IGuiScreen> screens, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            HideScreens(screens);
            yield return 0;
        }

        private void HideScreens(IEnumerable<IGuiScreen> screens)
        {
            foreach (var screen in screens)
            {
                screen.Hide();
            }
        }

        /// <summary>
        /// Handles the initial selection of the screen
        /// </summary>
        /// <param name="topScreen">The newly created top screen</param>
        private void HandleInitialSelection(IGuiScreen topScreen)
        {
            // Clears the old selection at once so input cannot reach a control on a hidden screen.
            EventSystem.current?.SetSelectedGameObject(null);

            var firstSelectable = topScreen.GetFirstSelectable();
            selectMe = firstSelectable;
            if (firstSelectable != null)
            {
                // Selection is delayed one frame, as the field note says, to avoid event system
                // ordering errors.
                this.StartNextFrame(SelectNewestCandidate);
            }
        }

        private object ScreensToString()
        {
            // Reversed so the log reads from bottom to top.
            return Enumerable.Reverse(screens).BuildString(s=>s.GetType().Name, " -> ");
        }

        /// <summary>
        /// Shows the specified screen at the top of the stack.
        /// </summary>
        /// <param name="screen"></param>
        /// <param name="refresh"></param>
        /// <returns></returns>
        private IGuiScreen PushScreen(IGuiScreen screen, bool reset = true, bool refresh = true)
        {
            return PushScreen(new List<IGuiScreen>() { screen }, reset, refresh);
        }

        /// <summary>
        /// Instantiates the 'IGuiScreen' of type 'T', along with all of its sub-screens
        /// according to the 'RequiredSubscreens' order.
        /// </summary>
        /// <returns>A list with the screens to instantiate. Insert in order.</returns>
        private List<IGuiScreen> InstantiateScreens<T>() where T : class, IGuiScreen
        {
            // Order matters: subscreens in RequiredSubscreens order, then the top screen, matching
            // what GetSubscreens expects.
            var result = new List<IGuiScreen>();

            // Top screen
            IGuiScreen screen = InstantiateScreen<T>();

            // First instantiate required IGuiScreen(s)
            var required = screen.RequiredSubscreens();
            if (required != null)
            {
                // A type that has its own required subscreens gets none of them here; nesting is
                // only one level deep.
                var subscreens = required.Select(type => InstantiateScreen(type));
                result.AddRange(subscreens);
            }
            result.Add(screen);

            return result;
        }

        private T InstantiateScreen<T>() where T : class, IGuiScreen
        {
            return InstantiateScreen(typeof(T)) as T;
        }

        private IGuiScreen InstantiateScreen(Type type)
        {
            var screen = ScreenFactory.Create(type);
            // Deactivated before Construct and parenting so nothing shows or runs its enable logic
            // before it is placed.
            screen.gameObject.SetActive(false);
            screen.Construct(this);
            // worldPositionStays false keeps the prefab's local layout under this controller.
            screen.transform.SetParent(transform, false);
            return screen;
        }

        /// <summary>
        /// Gets all screens in the stack connected to the top screen.
        /// Guaranteed to be all the screens currently visible and in the proper order
        /// for closing.
        /// </summary>
        /// <returns></returns>
        private List<IGuiScreen> GetTopBlock()
        {
            // An empty stack gives an empty block, so callers loop zero times.
            if (screens.IsEmpty()) return new List<IGuiScreen>();

            var topScreens = new List<IGuiScreen>() { screens[0] };
            topScreens.AddRange(GetSubscreens(topScreens.Last()));
            
            // Reversed into show order, with subscreens first and the top screen last.
            topScreens.Reverse();
            return topScreens;
        }

        /// <summary>
        /// Gets all the screes connected to the top screen
        /// </summary>
        /// <returns>The screens connected to the top sceen in the correct order</returns>
        private List<IGuiScreen> GetTopToShow()
        {
            if (screens.IsEmpty()) return new List<IGuiScreen>();

            var topScreens = new List<IGuiScreen>() { screens[0] };

            // Passes through overlays down to the first non-overlay screen so everything under
            // them is shown again. If only overlays remain, the index runs past the end and
            // throws.
            while (topScreens.Last().IsOverlay()) 
            {
                topScreens.Add(screens[topScreens.Count]);
            }

            topScreens.AddRange(GetSubscreens(topScreens.Last()));
            
            topScreens.Reverse();
            return topScreens;
        }

        private IEnumerable<IGuiScreen> GetSubscreens(IGuiScreen ofScreen)
        {
            List<IGuiScreen> screens = new List<IGuiScreen>();

            // Should be right below the last screen in stack, as above
            if (ofScreen.RequiredSubscreens() is IEnumerable<Type> subtypes && subtypes.Count() > 0)
            {
                // Subscreens must sit directly below their owner; ElementAt throws if the stack
                // holds fewer than expected.
                int index = this.screens.IndexOf(s => s == ofScreen) + 1;
                for (int i = 0; i < subtypes.Count(); i++)
                {
                    var s = this.screens.ElementAt(index); // Assumes correct order of subtypes
                    screens.Add(s);
                    index++;
                }
            }
            return screens;
        }

        private void SelectNewestCandidate()
        {
            if (selectMe != null && EventSystem.current != null)
            {
                // Runs a frame later; if another push set selectMe in between, the newer choice is
                // the one selected.
                EventSystem.current.SetSelectedGameObject(selectMe.gameObject);
                selectMe = null;
            }
        }

        private IEnumerator DestroyScreensCoroutine(float delay, params IGuiScreen[] toDestroy)
        {
            // A delay of 0 still waits until the next frame.
            yield return new WaitForSeconds(delay);
            foreach (var screen in toDestroy)
            {
                // Destroying a screen that was already destroyed on another path is not checked
                // here.
                Destroy(screen.gameObject);
            }
            yield return 0;
        }

        private IEnumerator PushTopScreenCoroutine(float delay, bool refresh)
        {
            yield return new WaitForSeconds(delay);
            // reset false keeps the state of the screen that is shown again.
            PushScreen(GetTopToShow(), reset: false, refresh: refresh);
            yield return 0;
        }

        private void OnBack(MonoBehaviour source, object payload)
        {
            bool refresh = true;
            // Only a bool payload changes refresh; any other payload pops with refresh on.
            if (payload != null && payload is bool)
            {
                refresh = (bool)payload;
            }
            PopScreen(refresh);
        }

        #region Screen Positioning
        public Rect GetGUIPosition(MonoBehaviour behaviour)
        {
            return GetGUIPosition(behaviour.GetComponent<RectTransform>(), true);
        }

        public Rect GetGUIPosition(RectTransform rect, bool withLossyScale = true)
        {
            Vector2 size = withLossyScale ? rect.Size() : rect.rect.size;

            // Scales pixels to the fixed 1366x768 GUI. On a 2732x1536 screen, the ratio is 0.5 on
            // both axes.
            Vector2 ratio = new Vector2(this.GuiSize.x / UnityEngine.Screen.width, this.GuiSize.y / UnityEngine.Screen.height);
            // Converts the pivot position to the bottom-left corner. With pivot 0.5 and width 200
            // at x 500, the corner x is 400 before scaling.
            Vector2 corner = new Vector2(rect.position.x - rect.pivot.x * size.x, rect.position.y - rect.pivot.y * size.y) * ratio;

            Rect scaledRectangle = new Rect(corner, size * ratio);
            return scaledRectangle;
        }

        public Rect GetGUIPosition(Image image)
        {
            var rect = this.GetGUIPosition(image.GetComponent<RectTransform>());
            // Without preserveAspect or a sprite, the image fills its whole rect.
            if (!image.preserveAspect || image.sprite == null)
                return rect;

            var imgRect = image.sprite.textureRect;
            // The result is fitted inside the rect using the sprite's aspect ratio.
            return rect.GetInnerBox(imgRect.size);
        }
        #endregion
    }
}

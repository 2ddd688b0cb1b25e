/*
 * Checks the ScreenController's screen stack by raising InvokeTransition and OnBack on an
 * EventManager and reading the stack back. A fresh Zenject container binds the event manager, a
 * Raygun on a new object, and a screen factory that builds test screens as components on new
 * objects. It also binds a loading-task factory, and answers StartLoading by running the task's
 * next job, so a screen's load starts at once. TestScreen shows by activating its object and
 * records its subscreens. Each subclass adds one trait: being an overlay, a required subscreen, an
 * init argument, or a load the test finishes by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.DI.Factories;
using SytaRen.Loading;
using SytaRen.Screen;
using SytaRen.Screen.Controller;
using SytaRen.Screen.Transition;
using UnityEngine;
using Xunit;
using Zenject;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// The screen stack as the program drives it: transitions raised through the event manager
    /// and handled by the ScreenController, whose factory makes the screens. The screens are
    /// screen types of the test, since the screen prefabs are engine assets.
    /// </summary>
    [Collection("EngineLoop")]
    public class ScreenNavigationTests : IDisposable
    {
        /// <summary>
        /// A new container per test instance, so bindings and singletons do not carry over between
        /// tests.
        /// </summary>
        private readonly DiContainer container = new DiContainer();
        private readonly EventManager events;
        private readonly ScreenController controller;
        private readonly List<IGuiScreen> changes = new List<IGuiScreen>();

        public ScreenNavigationTests()
        {
            // The loop is reset here and in Dispose, so each test begins and ends with a fresh
            // loop.
            EngineLoop.Reset();
            container.Bind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
            container.Bind<DRASATORRaygun>().FromFactory<RaygunFactory>().AsSingle();
            // Screens are asked for by type through GuiScreenFactory, which TestScreenFactory
            // serves.
            container.BindFactory<Type, IGuiScreen, GuiScreenFactory>().FromFactory<TestScreenFactory>();
            container.BindFactory<string, LoadingTask, LoadingTask.Factory>().FromFactory<TestTaskFactory>();
            events = container.Resolve<EventManager>();
            // The controller is built as a component on a new object and injected by the
            // container.
            controller = container.InstantiateComponentOnNewGameObject<ScreenController>();
            // Every screen reported by OnScreenChanged is kept in order, so the asserts can check
            // the sequence.
            events.SubscribeTo<IGuiScreen>(EventManager.Event.OnScreenChanged, (s, screen) => changes.Add(screen));
            // As the loading overlay does, a task is started when it is handed over.
            events.SubscribeTo<LoadingTask>(EventManager.Event.StartLoading, (s, task) => task.StartNextJob());
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        private void Transit(ScreenTransition transition)
        {
            events.TriggerEvent(EventManager.Event.InvokeTransition, null, transition);
        }

        /// <summary>
        /// Returns null when the current screen is not of type T.
        /// </summary>
        private T Top<T>() where T : class, IGuiScreen
        {
            return controller.GetCurrentScreen() as T;
        }

        /// <summary>
        /// Push hides the first screen and shows the second as a child of the controller. Back
        /// shows the first again and leaves one screen. The popped screen is gone only after a
        /// step, and the changes read first, second, first.
        /// </summary>
        [Fact]
        public void PushHidesTheScreenBelow_AndBackShowsItAgainAndDestroysThePopped()
        {
            Transit(ScreenTransition.CreatePushTransition<PlainScreen>());
            var first = Top<PlainScreen>();
            Transit(ScreenTransition.CreatePushTransition<SecondScreen>());
            var second = Top<SecondScreen>();

            Assert.NotNull(second);
            Assert.True(second.gameObject.activeSelf);
            Assert.False(first.gameObject.activeSelf);
            Assert.Same(first, controller.GetPreviousScreen());
            Assert.Same(controller.transform, second.transform.parent);

            events.TriggerEvent(EventManager.Event.OnBack);
            Assert.Same(first, controller.GetCurrentScreen());
            Assert.True(first.gameObject.activeSelf);
            Assert.Equal(1, controller.Count);
            EngineLoop.Step();
            // Unity's overloaded == treats a destroyed object as null. Destroy takes effect only
            // after the frame, which is why the step comes first.
            Assert.True(second == null, "the popped screen is destroyed");
            Assert.Equal(new IGuiScreen[] { first, second, first }, changes);
        }

        /// <summary>
        /// An overlay pushed on top leaves the screen below active.
        /// </summary>
        [Fact]
        public void OverlayKeepsTheScreenBelowShown()
        {
            Transit(ScreenTransition.CreatePushTransition<PlainScreen>());
            var below = Top<PlainScreen>();
            Transit(ScreenTransition.CreatePushTransition<OverlayScreen>());

            Assert.True(below.gameObject.activeSelf);
            Assert.True(Top<OverlayScreen>().gameObject.activeSelf);
        }

        /// <summary>
        /// BookScreen requires a PartScreen, so one push adds both as a block. The screen before
        /// the block is the one below the part, and one back removes the whole block.
        /// </summary>
        [Fact]
        public void RequiredSubscreenComesAndGoesWithItsScreen()
        {
            Transit(ScreenTransition.CreatePushTransition<PlainScreen>());
            var below = Top<PlainScreen>();
            Transit(ScreenTransition.CreatePushTransition<BookScreen>());
            var book = Top<BookScreen>();
            // screens[0] is the top, so the part sits just under the book.
            var part = controller.screens[1] as PartScreen;

            Assert.NotNull(part);
            Assert.Equal(new IGuiScreen[] { part }, book.Subscreens);
            Assert.True(part.gameObject.activeSelf);
            Assert.False(below.gameObject.activeSelf);
            Assert.Same(below, controller.GetPreviousScreen());

            events.TriggerEvent(EventManager.Event.OnBack);
            Assert.Same(below, controller.GetCurrentScreen());
            Assert.Equal(1, controller.Count);
            EngineLoop.Step();
            Assert.True(book == null && part == null, "the whole block is destroyed");
        }

        /// <summary>
        /// With only the book block on the stack there is no previous screen. Reset returns the
        /// bottom screen, the part, and keeps both screens. One back empties the stack. A second
        /// back on the empty stack is accepted, and reset then returns null.
        /// </summary>
        [Fact]
        public void BlockThatIsTheWholeStack_HasNoPreviousScreen_AndStaysOnReset_AndAnEmptyStackTakesBackAndReset()
        {
            Transit(ScreenTransition.CreatePushTransition<BookScreen>());
            var part = controller.screens[1];

            Assert.Null(controller.GetPreviousScreen());
            Assert.Same(part, controller.ResetScreenStack());
            Assert.Equal(2, controller.Count);

            events.TriggerEvent(EventManager.Event.OnBack);
            Assert.Equal(0, controller.Count);
            events.TriggerEvent(EventManager.Event.OnBack);
            Assert.Null(controller.ResetScreenStack());
        }

        /// <summary>
        /// Initialize must run with the pushed argument before Show reads it.
        /// </summary>
        [Fact]
        public void PushWithArgument_InitializesTheScreenBeforeItShows()
        {
            Transit(ScreenTransition.CreatePushTransition<ArgScreen, string>("Anna"));

            Assert.Equal("Anna", Top<ArgScreen>().ArgumentWhenShown);
        }

        /// <summary>
        /// A secure push of the type already on top reuses that screen. The custom transition's
        /// ResetScreenStackTo then drops the overlay and the second screen above it.
        /// </summary>
        [Fact]
        public void SecureReusesTheTopScreen_AndResetToGoesBackToIt()
        {
            Transit(ScreenTransition.CreateSecureTransition<PlainScreen>());
            var plain = Top<PlainScreen>();
            Transit(ScreenTransition.CreateSecureTransition<PlainScreen>());
            Assert.Same(plain, Top<PlainScreen>());
            Assert.Equal(1, controller.Count);

            Transit(ScreenTransition.CreatePushTransition<SecondScreen>());
            Transit(ScreenTransition.CreatePushTransition<OverlayScreen>());
            Transit(ScreenTransition.CreateCustomTransition<PlainScreen>(c => c.ResetScreenStackTo<PlainScreen>()));
            Assert.Same(plain, controller.GetCurrentScreen());
            Assert.Equal(1, controller.Count);
            Assert.True(plain.gameObject.activeSelf);
        }

        /// <summary>
        /// A screen that loads before showing stays out of the stack until its job ends. Once
        /// loaded, it goes on top, above a screen pushed in the meantime: slow, second, plain.
        /// </summary>
        [Fact]
        public void ScreenThatLoadsFirst_IsShownOnceLoaded_EvenWhenAnotherWasPushedMeanwhile()
        {
            Transit(ScreenTransition.CreatePushTransition<PlainScreen>());
            Transit(ScreenTransition.CreatePushTransition<SlowScreen>());
            Assert.IsType<PlainScreen>(controller.GetCurrentScreen());
            // The slow screen's object already exists under the controller, so it is searched
            // including inactive objects.
            var slow = controller.GetComponentsInChildren<SlowScreen>(true).Single();
            Assert.NotNull(slow.Pending);

            Transit(ScreenTransition.CreatePushTransition<SecondScreen>());
            var second = Top<SecondScreen>();
            // Ends the only job and runs the task's completion, as a finished load would.
            slow.Pending.MarkJobSuccess();
            slow.Pending.InvokeOnComplete();

            Assert.Same(slow, controller.GetCurrentScreen());
            Assert.True(slow.Loaded);
            Assert.Equal(new IGuiScreen[] { slow, second }, controller.screens.Take(2));
            Assert.Equal(3, controller.Count);
        }
    }

    /// <summary>
    /// Makes the screen of the type on a new GameObject, injected, as the screen prefab would be.
    /// </summary>
    internal class TestScreenFactory : IFactory<Type, IGuiScreen>
    {
        /// <summary>
        /// Set by injection when the factory is made.
        /// </summary>
        [Inject]
        public DiContainer Container { private get; set; }

        /// <summary>
        /// The object is inactive while the component is added and injected. Unity defers Awake and
        /// OnEnable until activation, so they run with the dependencies in place.
        /// </summary>
        public IGuiScreen Create(Type type)
        {
            var gameObject = new GameObject(type.Name);
            gameObject.SetActive(false);
            var screen = (IGuiScreen)gameObject.AddComponent(type);
            Container.Inject(screen);
            gameObject.SetActive(true);
            return screen;
        }
    }

    internal class RaygunFactory : IFactory<DRASATORRaygun>
    {
        public DRASATORRaygun Create()
        {
            return new GameObject("Raygun").AddComponent<DRASATORRaygun>();
        }
    }

    /// <summary>
    /// Each task is given the container's single Raygun.
    /// </summary>
    internal class TestTaskFactory : IFactory<string, LoadingTask>
    {
        [Inject]
        public DRASATORRaygun Raygun { private get; set; }

        public LoadingTask Create(string id)
        {
            return new LoadingTask(id) { DRASATORRaygun = Raygun };
        }
    }

    /// <summary>
    /// A screen that shows by being active and keeps the subscreens it is shown with.
    /// </summary>
    public abstract class TestScreen : GuiScreen
    {
        /// <summary>
        /// Null when shown with null subscreens, because of the ?. call.
        /// </summary>
        public List<IGuiScreen> Subscreens { get; private set; }

        public override string GetScreenNameKey()
        {
            return "screen.test";
        }

        /// <summary>
        /// Base Show runs first, then the subscreens are copied and the object is activated. The
        /// method returns 0f.
        /// </summary>
        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            base.Show(reset, refresh, subscreens);
            Subscreens = subscreens?.ToList();
            gameObject.SetActive(true);
            return 0f;
        }

        public override float Hide(bool immediately)
        {
            base.Hide(immediately);
            gameObject.SetActive(false);
            return 0f;
        }
    }

    public class PlainScreen : TestScreen
    {
    }

    public class SecondScreen : TestScreen
    {
    }

    public class PartScreen : TestScreen
    {
    }

    public class OverlayScreen : TestScreen
    {
        public override bool IsOverlay()
        {
            return true;
        }
    }

    public class BookScreen : TestScreen
    {
        public override IEnumerable<Type> RequiredSubscreens()
        {
            return new[] { typeof(PartScreen) };
        }
    }

    public class ArgScreen : TestScreen, IInitializable<string>
    {
        /// <summary>
        /// Stored by Initialize and read only when the screen is shown.
        /// </summary>
        private string argument;

        public string ArgumentWhenShown { get; private set; }

        public void Initialize(string argument)
        {
            this.argument = argument;
        }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            ArgumentWhenShown = argument;
            return base.Show(reset, refresh, subscreens);
        }
    }

    /// <summary>
    /// A screen with one loading job, which the test ends.
    /// </summary>
    public class SlowScreen : TestScreen, IAsyncInitialization
    {
        /// <summary>
        /// The task passed to the job, set when the job starts. Finishing it is left to the test.
        /// </summary>
        public LoadingTask Pending { get; private set; }

        public bool Loaded { get; private set; }

        /// <summary>
        /// loadBeforeShow is true, so the controller waits for the job before the screen shows.
        /// </summary>
        public void AddAsyncJobs(LoadingTask loadAsync, out bool loadBeforeShow)
        {
            loadAsync.AddJob("Wait", t => { Pending = t; });
            loadBeforeShow = true;
        }

        public void ProcessResult(LoadingCarry carry)
        {
            Loaded = true;
        }
    }
}

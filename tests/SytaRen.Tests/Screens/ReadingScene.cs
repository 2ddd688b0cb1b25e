/*
 * Builds a small reading program for tests: a Zenject container holds the real help factory,
 * highlight engine and session recorder beside StandIn-based server, microphone, error logger,
 * login and letter-sound library objects. The constructor wires these once, and Read then puts a
 * GuiBook together on a fresh object, gives it the container's services, registers it with the
 * screen controller and starts it. The server object answers letter sounds from a dictionary the
 * test fills and collects saved sessions into a list. The scene exposes both, so a test sets
 * inputs and reads outputs through its fields. Pages come from LabelledPage, which builds plain
 * words and runs the highlighters on them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using PridaVia.Enum;
using SytaRen.Audio;
using SytaRen.Books;
using SytaRen.Components.Page;
using SytaRen.EyeTracking;
using SytaRen.Help;
using SytaRen.Loading;
using SytaRen.Screen;
using SytaRen.Screen.Controller;
using SytaRen.Services;
using SytaRen.Tests.Books;
using SytaRen.Tests.EyeTrackingAudio;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Session;
using SytaRen.Utilities.Text;
using SytaRen.Web;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// Reading as the program joins it: the reading screen with its help overlay, under a screen
    /// controller, with the real help factory, highlight engine and session recorder. The server
    /// answers letter sounds from LetterSounds and keeps the sessions it is
    /// given; the microphone hands back a clip. Pages are LabelledPage, since the page prefabs are
    /// engine assets.
    /// </summary>
    internal class ReadingScene
    {
        public readonly DiContainer Container = new DiContainer();
        public readonly EventManager Events;
        public readonly GazeHandler GazeHandler;
        public readonly ScreenController Screens;
        /// <summary>
        /// These are the very collections held by the server proxy, so changes made through either
        /// side show on the other.
        /// </summary>
        public readonly Dictionary<string, string> LetterSounds;
        public readonly List<SessionData> Saved;
        /// <summary>A letter-sound library that has no clips; it records what it is asked.</summary>
        public readonly IAudioClipLibrary Library = StandIn.Of<IAudioClipLibrary>();

        public ReadingScene()
        {
            // Resets the shared engine loop before any component of this scene is created.
            EngineLoop.Reset();
            var controllerObject = new GameObject("Canvas");
            // Unity defers Awake and OnEnable of components added to an inactive object; this
            // object is not activated here.
            controllerObject.SetActive(false);
            Screens = controllerObject.AddComponent<ScreenController>();
            GazeHandler = new GameObject("Gaze").AddComponent<GazeHandler>();
            // Fields.Set puts a NoEyeTracker into the handler's eyeTracker field.
            Fields.Set(GazeHandler, "eyeTracker", new NoEyeTracker());
            // DispatchProxy.Create returns an instance of Server that implements IServerAPI; the
            // double cast through object reaches its fields.
            var server = DispatchProxy.Create<IServerAPI, Server>();
            LetterSounds = ((Server)(object)server).LetterSounds;
            Saved = ((Server)(object)server).Saved;

            // One EventManager, created on its own new GameObject the first time it is resolved.
            Container.Bind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
            Container.Bind<Configuration>().FromNew().AsSingle();
            // Both interfaces resolve to the same controller instance.
            Instance<IScreenController>(Screens);
            Instance<IScreenInfo>(Screens);
            Container.Bind<IMeasurer>().FromFactory<MeasurerFactory>().AsSingle();
            Container.BindFactory<BookReadingFormat, WordLayoutGroupBase, WordLayoutGroupBaseFactory>().FromFactory<WordLayoutGroupBaseFactory.Custom>();
            // Pages come from LabelledPage's factory rather than from a prefab.
            Container.BindFactory<IPage, IPage.Factory>().FromFactory<LabelledPage.Custom>();
            Container.BindFactory<RectTransform, BookReadingFormat, PageLoaderBase, PageLoaderBase.Factory>().FromFactory<Loaders>();
            Container.BindFactory<ReadingHelpType, ReadingHelp, ReadingHelpFactory>().FromFactory<ReadingHelpFactory.Custom>();
            Container.Bind<IWordHighlightEngine>().To<WordHighlightEngine>().AsSingle();
            Instance<IBookWordHighlighter>(ScriptableObject.CreateInstance<BookWordHighlighter>());
            Instance<IServerAPI>(server);
            Instance<IErrorLogger>(StandIn.Of<IErrorLogger>());
            Instance<IAudioClipLibrary>(Library);
            Instance<GazeHandler>(GazeHandler);
            Instance<IAudioCapture>(DispatchProxy.Create<IAudioCapture, Microphone>());
            Instance<ILoginManager>(StandIn.Of<ILoginManager>());
            Container.Bind<SessionRecorder>().AsSingle();
            // EventManager is resolved before the recorder is initialized, and this same single
            // instance is exposed to the tests.
            Events = Container.Resolve<EventManager>();
            Container.Resolve<SessionRecorder>().Initialize();
        }

        /// <summary>
        /// Every resolve of T returns the given object through the getter, so the container never
        /// builds its own.
        /// </summary>
        private void Instance<T>(T value)
        {
            Container.Bind<T>().FromResolveGetter<DiContainer>(_ => value).AsSingle();
        }

        /// <summary>
        /// The reading screen as its prefab holds it, on top of the screen controller, started
        /// with the given arguments.
        /// </summary>
        public GuiBook Read(GuiBook.BookStartArgs args)
        {
            var root = new GameObject("GuiBook");
            // Kept inactive while parts and dependencies are assigned, so Unity runs the book's
            // Awake and OnEnable only at activation below, with everything set.
            root.SetActive(false);
            var book = root.AddComponent<GuiBook>();
            ProgramScene.BookParts(book, book);
            var help = book.GetHelpOverlay();
            // The help overlay's centerWord field receives a labelled word made under the overlay,
            // then the container fills the overlay's injected members.
            Fields.Set(help, "centerWord", LabelledPage.NewWord("CenterWord", help.transform));
            Container.Inject(help);

            book.EventManager = Events;
            book.Configuration = Container.Resolve<Configuration>();
            book.ReadingHelpFactory = Container.Resolve<ReadingHelpFactory>();
            book.PageLoaderFactory = Container.Resolve<PageLoaderBase.Factory>();
            book.Loading = StandIn.Of<ILoading>();
            book.Construct(Screens);
            // Registered with the screen controller before activation and before Initialize.
            Screens.screens.Add(book);
            root.SetActive(true);
            // Starts the book with the test's arguments once it is active.
            book.Initialize(args);
            return book;
        }

        /// <summary>
        /// Answers the letter sounds of a word and keeps the sessions saved; anything else it is
        /// asked answers nothing.
        /// </summary>
        public class Server : StandIn
        {
            public readonly Dictionary<string, string> LetterSounds = new Dictionary<string, string>();
            public readonly List<SessionData> Saved = new List<SessionData>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // args[0] is the word and args[2] the callback, which is called at once with OK. A
                // word missing from LetterSounds makes the dictionary throw KeyNotFoundException.
                if (targetMethod.Name == nameof(IServerAPI.GetWordLetterSounds))
                    ((ResponseDelegate<WordLetterSounds>)args[2])(new WordLetterSounds(LetterSounds[(string)args[0]]), HttpStatusCode.OK);
                if (targetMethod.Name == nameof(IServerAPI.SaveSessionData))
                    Saved.Add((SessionData)args[0]);
                // Matched calls still go on to the base, which supplies the return value for every
                // method.
                return base.Invoke(targetMethod, args);
            }
        }

        /// <summary>
        /// A microphone whose every recording is a short clip.
        /// </summary>
        public class Microphone : StandIn
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // 1600 samples at 16000 Hz on one channel make a clip of 0.1 seconds.
                return targetMethod.Name == nameof(IAudioCapture.TryGetAudioClip) ? AudioClip.Create("recording", 1600, 1, 16000, false) : base.Invoke(targetMethod, args);
            }
        }

        /// <summary>
        /// Makes the page loader of the reading format as the installer's factory does, without
        /// its prefab.
        /// </summary>
        internal class Loaders : IFactory<RectTransform, BookReadingFormat, PageLoaderBase>
        {
            [Inject]
            public DiContainer Container { private get; set; }

            public PageLoaderBase Create(RectTransform target, BookReadingFormat format)
            {
                var holder = new GameObject("PageLoader");
                // Branching books get the branching loader; every other format gets the plain
                // PageLoader.
                PageLoaderBase loader = format == BookReadingFormat.Branching ? holder.AddComponent<PageLoaderBranching>() : holder.AddComponent<PageLoader>();
                // Injected before Init so that Init can use its injected members.
                Container.Inject(loader);
                loader.Init(target, format);
                return loader;
            }
        }
    }

    /// <summary>
    /// Stands in for the page prefab: it shows the words of its layout, with their indices and
    /// labels, and has the word highlighters mark them as the page's layout group does.
    /// </summary>
    internal class LabelledPage : MonoBehaviour, IPage
    {
        /// <summary>
        /// Words in the order LoadPageData created them.
        /// </summary>
        private readonly List<Word> words = new List<Word>();

        public string Font { get; set; }
        public int FontSize { get; set; }
        public int pageIndex { get; set; }
        public IChoiceResolver ChoiceResolver { get; set; }
        /// <summary>
        /// -1 when the page has no words; otherwise the least or greatest index, whatever the order
        /// of creation.
        /// </summary>
        public int FirstIndex => words.Count == 0 ? -1 : words.Min(w => w.GetIndex());
        public int LastIndex => words.Count == 0 ? -1 : words.Max(w => w.GetIndex());
        public int FirstTokenIndex => words.Count == 0 ? -1 : words.Min(w => w.GetTokenIndex());
        public int LastTokenIndex => words.Count == 0 ? -1 : words.Max(w => w.GetTokenIndex());

        public static Word NewWord(string name, Transform parent)
        {
            var holder = new GameObject(name);
            holder.transform.SetParent(parent, false);
            holder.AddComponent<TMP_TextMeasured>();
            var word = holder.AddComponent<Word>();
            word.wordButton = holder.AddComponent<Button>();
            Fields.Set(word, "addButton", ProgramScene.Part<Button>(word, "Add"));
            return word;
        }

        public int LoadPageData(PageLayout layout, IImageResolver imageResolver, string language, PageLayout previousPage, PageLayout nextPage, List<IWordHighlighter> wordHighlighters)
        {
            // Words with a non-negative index from the previous, current and next pages, in that
            // order, so highlighters also see the neighbouring pages' words.
            var known = new[] { previousPage, layout, nextPage }.Where(p => p != null).SelectMany(p => p.Words.Where(w => w.WordIndex >= 0)).ToList();
            // Position in known of this page's first word. For example, with 3 indexed words on
            // the previous page, the first word here is known[3]; with no previous page it starts
            // at 0.
            int current = previousPage?.Words.Count(w => w.WordIndex >= 0) ?? 0;
            foreach (WordMeasure measure in layout.Words.Where(w => w.WordIndex >= 0))
            {
                var word = NewWord(measure.WordRaw, transform);
                word.Initialize(measure.WordRaw, language, measure.TokenIndex, measure.WordIndex);
                // Each highlighter gets the word, its rectangle and its position in known.
                wordHighlighters.ForEach(h => h.HighLightWord(known, current, word, measure.Rect));
                current++;
                words.Add(word);
            }
            // The token right after this page's last one.
            return layout.TokenBounds.Second + 1;
        }

        public void Show() => gameObject.SetActive(true);
        public void Hide() => gameObject.SetActive(false);
        /// <summary>
        /// All words are made at once in LoadPageData, so the page counts as loaded.
        /// </summary>
        public bool IsFullyLoaded() => true;
        public IEnumerable<Word> GetWords() => words;
        /// <summary>
        /// Null when no word has that index.
        /// </summary>
        public Word GetWord(int index) => words.FirstOrDefault(w => w.GetIndex() == index);
        public void UpdateDynamicElements() { }
        public MonoBehaviour GetMonoBehaviour() => this;

        public class Custom : IPage.Factory.Custom
        {
            public override IPage Create()
            {
                // A new GameObject holding a fresh LabelledPage for each page made.
                return Container.InstantiateComponentOnNewGameObject<LabelledPage>();
            }
        }
    }
}

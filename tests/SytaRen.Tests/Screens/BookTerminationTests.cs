using System;
using System.Collections.Generic;
using System.Linq;
using PridaVia.Enum;
using SytaRen.Audio;
using SytaRen.Books;
using SytaRen.Components.Page;
using SytaRen.Help;
using SytaRen.Screen;
using SytaRen.Screen.Controller;
using SytaRen.Services;
using SytaRen.Tests.Books;
using SytaRen.Tests.EyeTrackingAudio;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.Planning;
using SytaRen.Web;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// When the reading screen ends a reading, and why: GuiBook with a linear book laid out as
    /// the program lays it out, turned page by page as the next-page button does. The screen's
    /// prefab parts are made here; pages keep their laid-out words instead of drawing them.
    /// </summary>
    [Collection("EngineLoop")]
    public class BookTerminationTests : IDisposable
    {
        private const string Content = "[h1]Foxes[/h1] One two three. [page] Four five six. [page] Seven eight nine. [page] Ten eleven twelve.";

        private readonly DiContainer container = new DiContainer();
        private readonly EventManager events;
        private readonly List<SessionTermination> ends = new List<SessionTermination>();

        public BookTerminationTests()
        {
            EngineLoop.Reset();
            container.Bind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
            container.Bind<Configuration>().FromNew().AsSingle();
            container.Bind<IScreenController>().FromFactory<FixedScreen.Factory>().AsSingle();
            container.Bind<IMeasurer>().FromFactory<MeasurerFactory>().AsSingle();
            container.BindFactory<BookReadingFormat, WordLayoutGroupBase, WordLayoutGroupBaseFactory>().FromFactory<WordLayoutGroupBaseFactory.Custom>();
            container.BindFactory<IPage, IPage.Factory>().FromFactory<WordsPage.Custom>();
            container.BindFactory<RectTransform, BookReadingFormat, PageLoaderBase, PageLoaderBase.Factory>().FromFactory<LoaderFactory>();
            container.BindFactory<ReadingHelpType, ReadingHelp, ReadingHelpFactory>().FromFactory<ReadingHelpFactory.Custom>();
            // The services of the helps it makes, which these tests do not use.
            container.Bind<IServerAPI>().FromResolveGetter<DiContainer>(_ => StandIn.Of<IServerAPI>()).AsSingle();
            container.Bind<IErrorLogger>().FromResolveGetter<DiContainer>(_ => StandIn.Of<IErrorLogger>()).AsSingle();
            container.Bind<IWordHighlightEngine>().FromResolveGetter<DiContainer>(_ => StandIn.Of<IWordHighlightEngine>()).AsSingle();
            container.Bind<IBookWordHighlighter>().FromResolveGetter<DiContainer>(_ => StandIn.Of<IBookWordHighlighter>()).AsSingle();
            events = container.Resolve<EventManager>();
            events.SubscribeTo<SessionTermination>(EventManager.Event.OnSessionEndOfBook, (s, why) => ends.Add(why));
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

        private static PageNavigationButtonBase PageButton(string name, Transform parent)
        {
            var holder = new GameObject(name);
            holder.transform.SetParent(parent, false);
            holder.SetActive(false);
            holder.AddComponent<Button>();
            var button = holder.AddComponent<GuiPageButtonSimple>();
            Fields.Set(button, "icon", Part<Image>("Icon", holder.transform));
            holder.SetActive(true);
            return button;
        }

        /// <summary>
        /// The reading screen as its prefab holds it, injected and under a screen controller.
        /// </summary>
        private GuiBook NewBookScreen()
        {
            var root = new GameObject("GuiBook");
            root.SetActive(false);
            var book = root.AddComponent<GuiBook>();
            Fields.Set(book, "pageContainer", Part<RectTransform>("Pages", root.transform));
            Fields.Set(book, "scaleContainer", Part<RectTransform>("Scale", root.transform));
            Fields.Set(book, "pageNumber", Part<TextMeshProUGUI>("PageNumber", root.transform));
            Fields.Set(book, "watermark", Part<TextMeshProUGUI>("Watermark", root.transform));
            Fields.Set(book, "ownBackground", Part<Image>("Background", root.transform));
            Fields.Set(book, "dismissButton", Part<Button>("Dismiss", root.transform));
            Fields.Set(book, "buttonPrevPage", PageButton("Previous", root.transform));
            Fields.Set(book, "buttonNextPage", PageButton("Next", root.transform));
            Fields.Set(book, "alarm", Part<GuiBookAlarm>("Alarm", root.transform));
            var help = Part<GuiBookHelp>("Help", root.transform);
            Fields.Set(help, "helpButtonContainer", Part<RectTransform>("HelpButtons", help.transform));
            Fields.Set(help, "dismissButton", Part<Button>("HelpDismiss", help.transform));
            var audio = Part<AudioClipController>("Audio", help.transform);
            Fields.Set(audio, "player", audio.gameObject.AddComponent<AudioSource>());
            Fields.Set(help, "audioSource", audio);
            Fields.Set(book, "helpOverlay", help);
            container.Inject(help);

            book.EventManager = events;
            book.Configuration = container.Resolve<Configuration>();
            book.ReadingHelpFactory = container.Resolve<ReadingHelpFactory>();
            book.PageLoaderFactory = container.Resolve<PageLoaderBase.Factory>();
            var controllerObject = new GameObject("Canvas");
            controllerObject.SetActive(false);
            book.Construct(controllerObject.AddComponent<ScreenController>());
            root.SetActive(true);
            return book;
        }

        private GuiBook Read(ReadingSettings.TerminationRule rule, int? value, int startPage = 0)
        {
            var info = BookFiles.Info(BookReadingFormat.Drasator);
            var content = new DrasatorThinBook(Content, info, null);
            var book = NewBookScreen();
            book.Initialize(new GuiBook.BookStartArgs
            {
                BookInfo = info,
                Book = content,
                ImageResolver = content,
                DisplayMode = GuiBook.DisplayMode.Read,
                ReadingSettings = new ReadingSettings { EndRule = rule, EndValue = value, AllowedHelp = new List<ReadingHelpType>() },
                StartPage = startPage
            });
            return book;
        }

        /// <summary>
        /// Presses next page until the reading ends; the pages shown before it ended.
        /// </summary>
        private List<int> TurnToEnd(GuiBook book)
        {
            var shown = new List<int> { book.GetPage() };
            for (int i = 0; i < 10 && ends.Count == 0; i++)
            {
                book.NextPage();
                if (ends.Count == 0)
                {
                    shown.Add(book.GetPage());
                }
            }
            return shown;
        }

        [Fact]
        public void ReadingToTheLastPage_EndsAsEndOfBook()
        {
            var book = Read(ReadingSettings.TerminationRule.BySelection, null);

            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, TurnToEnd(book));
            Assert.Equal(new[] { SessionTermination.EndOfBook }, ends);
        }

        [Fact]
        public void PageLimit_EndsAtThatPage_AsMaximumNumberOfPages()
        {
            var book = Read(ReadingSettings.TerminationRule.PageReached, 2);

            Assert.Equal(new[] { 0, 1, 2 }, TurnToEnd(book));
            Assert.Equal(new[] { SessionTermination.ReadMaximumNumberOfPages }, ends);
        }

        [Fact]
        public void WordLimit_CountsFromTheStartPage_AndEndsOnThePageWithTheLastWord()
        {
            // Page 2 starts with word 4 ("Four"); five words from there end with "eight" on page 3.
            var book = Read(ReadingSettings.TerminationRule.WordIndexReached, 5, startPage: 2);

            Assert.Equal(new[] { 2, 3 }, TurnToEnd(book));
            Assert.Equal(new[] { SessionTermination.ReadMaximumNumberOfWords }, ends);
        }

        [Fact]
        public void TimeLimit_EndsAtTheNextTurnOnceTheAlarmHasRunOut()
        {
            var book = Read(ReadingSettings.TerminationRule.TimeReached, 1);
            book.NextPage();
            Assert.Empty(ends);

            for (int i = 0; i < 61; i++)
            {
                EngineLoop.Step(1f);
            }
            book.NextPage();

            Assert.Equal(1, book.GetPage());
            Assert.Equal(new[] { SessionTermination.RunOutOfTime }, ends);
        }

        /// <summary>
        /// Makes the page loader as the installer's factory does, without its prefab.
        /// </summary>
        internal class LoaderFactory : IFactory<RectTransform, BookReadingFormat, PageLoaderBase>
        {
            [Inject]
            public DiContainer Container { private get; set; }

            public PageLoaderBase Create(RectTransform target, BookReadingFormat format)
            {
                var loader = new GameObject("PageLoader").AddComponent<PageLoader>();
                loader.EventManager = Container.Resolve<EventManager>();
                loader.ScreenController = Container.Resolve<IScreenController>();
                loader.Configuration = Container.Resolve<Configuration>();
                loader.PageFactory = Container.Resolve<IPage.Factory>();
                loader.WordLayoutGroupBaseFactory = Container.Resolve<WordLayoutGroupBaseFactory>();
                loader.Init(target, format);
                return loader;
            }
        }

        /// <summary>
        /// Stands in for the page prefab: it keeps the words of its layout, with their indices,
        /// and draws nothing.
        /// </summary>
        internal class WordsPage : MonoBehaviour, IPage
        {
            private readonly List<Word> words = new List<Word>();

            public string Font { get; set; }
            public int FontSize { get; set; }
            public int pageIndex { get; set; }
            public IChoiceResolver ChoiceResolver { get; set; }
            public int FirstIndex => words.Count == 0 ? -1 : words.Min(w => w.GetIndex());
            public int LastIndex => words.Count == 0 ? -1 : words.Max(w => w.GetIndex());
            public int FirstTokenIndex => words.Count == 0 ? -1 : words.Min(w => w.GetTokenIndex());
            public int LastTokenIndex => words.Count == 0 ? -1 : words.Max(w => w.GetTokenIndex());

            public int LoadPageData(PageLayout layout, IImageResolver imageResolver, string language, PageLayout previousPage, PageLayout nextPage, List<IWordHighlighter> wordHighlighters)
            {
                foreach (WordMeasure measure in layout.Words)
                {
                    var holder = new GameObject(measure.WordRaw);
                    holder.SetActive(false);
                    holder.transform.SetParent(transform, false);
                    var word = holder.AddComponent<Word>();
                    word.wordButton = holder.AddComponent<Button>();
                    word.SetIndex(measure.TokenIndex, measure.WordIndex);
                    words.Add(word);
                }
                return layout.TokenBounds.Second + 1;
            }

            public void Show() => gameObject.SetActive(true);
            public void Hide() => gameObject.SetActive(false);
            public bool IsFullyLoaded() => true;
            public IEnumerable<Word> GetWords() => words;
            public Word GetWord(int index) => words.FirstOrDefault(w => w.GetIndex() == index);
            public void UpdateDynamicElements() { }
            public MonoBehaviour GetMonoBehaviour() => this;

            public class Custom : IPage.Factory.Custom
            {
                public override IPage Create()
                {
                    return Container.InstantiateComponentOnNewGameObject<WordsPage>();
                }
            }
        }
    }
}

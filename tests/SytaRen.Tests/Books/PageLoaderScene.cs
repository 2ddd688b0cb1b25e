using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PridaVia.Enum;
using SytaRen.Books;
using SytaRen.Components.Page;
using SytaRen.Help;
using SytaRen.Screen.Controller;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.EventValues;
using TMPro;
using UnityEngine;
using Zenject;

namespace SytaRen.Tests.Books
{
    /// <summary>
    /// The part of the scene a page loader needs, joined as the installer joins it: the layout
    /// group factory, a hidden Word as measurer, the event manager and a screen of the fixed GUI
    /// size. Pages are stood in for by LayoutOnlyPage, since the page prefabs are engine assets.
    /// </summary>
    internal class PageLoaderScene
    {
        public static readonly Rect PageArea = new Rect(136.6f, 76.8f, 1366 - 273f, 768 - 207f);

        public readonly DiContainer Container = new DiContainer();
        public readonly Word Measurer;
        private readonly EventManager eventManager;
        private readonly IScreenController screen;

        public PageLoaderScene()
        {
            Container.Bind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
            Container.Bind<IScreenController>().FromFactory<FixedScreen.Factory>().AsSingle();
            Container.Bind<IMeasurer>().FromFactory<MeasurerFactory>().AsSingle();
            Container.BindFactory<BookReadingFormat, WordLayoutGroupBase, WordLayoutGroupBaseFactory>().FromFactory<WordLayoutGroupBaseFactory.Custom>();
            Container.BindFactory<IPage, IPage.Factory>().FromFactory<LayoutOnlyPage.Custom>();
            eventManager = Container.Resolve<EventManager>();
            screen = Container.Resolve<IScreenController>();
            Measurer = (Word)Container.Resolve<IMeasurer>();
        }

        /// <summary>
        /// A loader of type T set up as GuiBook sets one up for a book read from the start. The
        /// layout follows the book's reading format unless another is given.
        /// </summary>
        public T Loader<T>(Book book, IChoiceResolver choiceResolver, BookReadingFormat? format = null) where T : PageLoaderBase
        {
            var loader = new GameObject("PageLoader").AddComponent<T>();
            loader.EventManager = eventManager;
            loader.ScreenController = screen;
            loader.PageFactory = Container.Resolve<IPage.Factory>();
            loader.WordLayoutGroupBaseFactory = Container.Resolve<WordLayoutGroupBaseFactory>();
            loader.Init(new GameObject("PageContainer").AddComponent<RectTransform>(), format ?? book.Info.Metadata.ReadingFormat);
            typeof(PageLoaderBase).GetProperty(nameof(PageLoaderBase.PagePosition)).SetValue(loader, PageArea);
            loader.SetLayoutMeasures(new BookLayout { Resoultion = new short[] { 1366, 768 } });
            loader.BookLoadOptions = book.LoadOptions;
            loader.SetTokens(new LazyTokenLoader(book), book, choiceResolver, "da");
            return loader;
        }

        /// <summary>
        /// Asks the loader for page after page until its end page, and returns all page layouts.
        /// </summary>
        public static List<PageLayout> ReadAllPages(PageLoaderBase loader)
        {
            int index = 0;
            do
            {
                Assert(loader.GetPage(index) != null, "page " + index);
            }
            while (!loader.IsEndPage(index++));
            return loader.GetLayoutMeasures().data.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToList();
        }

        private static void Assert(bool condition, string what)
        {
            if (!condition) throw new InvalidOperationException("Missing " + what);
        }
    }

    /// <summary>
    /// Builds the measuring Word as the BookWord prefab holds it: a Word with its measured label,
    /// in the reading font.
    /// </summary>
    internal class MeasurerFactory : IFactory<IMeasurer>
    {
        public IMeasurer Create()
        {
            // Parked under the canvas already, where the layout group would otherwise move it.
            var measurerObject = new GameObject("Measurer");
            measurerObject.transform.SetParent(new GameObject("Canvas").transform, false);
            measurerObject.AddComponent<TMP_TextMeasured>();
            var word = measurerObject.AddComponent<Word>();
            var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            font.name = "Quicksand";
            word.Label.font = font;
            return word;
        }
    }

    /// <summary>
    /// A screen controller of the fixed GUI size. Layout only reads GuiSize; anything else it is
    /// asked is refused.
    /// </summary>
    internal class FixedScreen : DispatchProxy
    {
        public static IScreenController Create()
        {
            return DispatchProxy.Create<IScreenController, FixedScreen>();
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.Name == "get_GuiSize")
            {
                return new Vector2(1366, 768);
            }
            throw new NotSupportedException(targetMethod.Name);
        }

        public class Factory : IFactory<IScreenController>
        {
            public IScreenController Create()
            {
                return FixedScreen.Create();
            }
        }
    }

    /// <summary>
    /// Stands in for the page prefab: it keeps the layout it is given and shows nothing.
    /// </summary>
    internal class LayoutOnlyPage : MonoBehaviour, IPage
    {
        public PageLayout Layout { get; private set; }
        public string Font { get; set; }
        public int FontSize { get; set; }
        public int pageIndex { get; set; }
        public IChoiceResolver ChoiceResolver { get; set; }
        public int FirstIndex => -1;
        public int LastIndex => -1;
        public int FirstTokenIndex => -1;
        public int LastTokenIndex => -1;

        public int LoadPageData(PageLayout layout, IImageResolver imageResolver, string language, PageLayout previousPage, PageLayout nextPage, List<IWordHighlighter> wordHighlighters)
        {
            Layout = layout;
            return layout.TokenBounds.Second + 1;
        }

        public void Show() => gameObject.SetActive(true);
        public void Hide() => gameObject.SetActive(false);
        public bool IsFullyLoaded() => true;
        public IEnumerable<Word> GetWords() => new Word[0];
        public Word GetWord(int index) => null;
        public void UpdateDynamicElements() { }
        public MonoBehaviour GetMonoBehaviour() => this;

        public class Custom : IPage.Factory.Custom
        {
            public override IPage Create()
            {
                return Container.InstantiateComponentOnNewGameObject<LayoutOnlyPage>();
            }
        }
    }

    /// <summary>
    /// Choice points with fixed options, as an Ink story would give them.
    /// </summary>
    internal class FixedChoices : IChoiceResolver
    {
        private readonly Dictionary<string, string[]> options;

        public FixedChoices(Dictionary<string, string[]> options)
        {
            this.options = options;
        }

        public bool IsInteractable => true;

        public void SetInitialChoices(MakeChoiceEventValue[] initialChoices) { }

        public InkBookChoiceSelect GetChoices(string id)
        {
            var choices = options[id].Select((text, i) => new InkBookChoice(i.ToString(), text, text.Split(' ').ToList())).ToList();
            return new InkBookChoiceSelect(id, choices, null);
        }

        public void MakeChoice(string id, string index) { }
    }
}

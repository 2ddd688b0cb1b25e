using System.Collections.Generic;
using SytaRen.Books;
using SytaRen.Help;
using SytaRen.TransferModel.Book;
using UnityEngine;
using Zenject;

namespace SytaRen.Components.Page
{
    /// <summary>
    /// One shown page of a book, built from its PageLayout by a page prefab.
    /// </summary>
    public interface IPage
    {
        GameObject gameObject { get; }
        Transform transform { get; }

        string Font { get; set; }
        int FontSize { get; set; }
        int pageIndex { get; set; }
        IChoiceResolver ChoiceResolver { get; set; }

        /// <summary>
        /// Word indexes are -1 when the page has no words.
        /// </summary>
        int FirstIndex { get; }
        int LastIndex { get; }
        int FirstTokenIndex { get; }
        int LastTokenIndex { get; }

        /// <summary>
        /// Builds the page from its layout and returns the first token index of the next page.
        /// </summary>
        int LoadPageData(PageLayout layout, IImageResolver imageResolver, string language, PageLayout previousPage, PageLayout nextPage, List<IWordHighlighter> wordHighlighters);

        void Show();
        void Hide();

        /// <summary>
        /// True once the page image, if it has one, has its sprite.
        /// </summary>
        bool IsFullyLoaded();

        IEnumerable<Word> GetWords();
        Word GetWord(int index);

        void UpdateDynamicElements();
        MonoBehaviour GetMonoBehaviour();

        public class Factory : PlaceholderFactory<IPage>
        {
            public abstract class Custom : IFactory<IPage>
            {
                [Inject]
                public DiContainer Container { protected get; set; }

                public abstract IPage Create();
            }
        }
    }
}

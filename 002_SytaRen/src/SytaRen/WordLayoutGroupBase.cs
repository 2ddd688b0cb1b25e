using System.Collections.Generic;
using SytaRen.Books;
using SytaRen.TransferModel.Book;
using UnityEngine;
using Zenject;

namespace SytaRen
{
    /// <summary>
    /// This class is the base class that helps to calculate all the positions of the words of the pages of a book.
    /// It uses the book and the window size to calculate the positions i.e. layouting them.
    /// </summary>
    public abstract class WordLayoutGroupBase : ITextSettings, IInitializable, ILayoutGroup
    {
        /// <summary>
        /// Shared text marker that subclasses can use when laying out list items.
        /// </summary>
        protected static readonly string BULLET_POINT = "•";

        /// <summary>
        /// Fraction of the screen width, as with the padding below; at 1440 pixels this is about
        /// 774 pixels.
        /// </summary>
        public static readonly float LEFT_FROM_CONTENT_FRACTION = 0.5375f;
        /// <summary>
        /// Value of how much free space is between full page book text and the screen border.
        /// The value is expressed as a fraction of the width of the screen. Example: 1440pixel *
        /// 0.01101 = ~15.8pixel. This value is assuming an almost 16:20 aspect ratio.
        /// </summary>
        public static readonly float CONTENT_COLUMN_PADDING_FRACTION = 0.01101f;

        /// <summary>
        /// Property injection, so these stay unset until the container fills them; subclasses
        /// should read them in Initialize or later.
        /// </summary>
        [Inject]
        public IMeasurer Measurer { protected get; set; }
        [Inject]
        public Screen.Controller.IScreenController ScreenController { protected get; set; }

        private WordMeasurerWrapper _wordMeasurer;
        /// <summary>
        /// Built on first use rather than in a constructor, because Measurer and ScreenController
        /// are set by property injection after construction; reading this earlier would wrap null
        /// values.
        /// </summary>
        protected WordMeasurerWrapper WordMeasurer => _wordMeasurer ??
                                                     (_wordMeasurer = new WordMeasurerWrapper(Measurer, ScreenController));
        public virtual string Font { get; set; }
        public int FontSize { get; set; }

        public abstract void Initialize();
        public abstract float GetWidth();
        public abstract float GetHeight();
        public abstract bool HasContent();
        public abstract bool HasLeftContent();
        public abstract bool IsHalfPage();
        public abstract float GetLayoutingLineHeight();
        public abstract List<WordMeasure> GetWords();
        public abstract PageLayout GetPageLayout();
        /// <summary>
        /// Lays out one page starting at the given token and word index and returns its layout;
        /// pageIndex and startTokens carry state over from the previous page.
        /// </summary>
        public abstract PageLayout LoadPageData(ITokenLoader loader,IImageResolver imageResolver, 
            IChoiceResolver choiceResolver, int startIndex, int wordIndex, string language, BookLayout bookLayout, 
            Rect guiPosition, Utilities.BBCode.BBToken.Tokens startTokens, int pageIndex);
    }
}

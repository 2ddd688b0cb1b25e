/*
 * Builds one book page's UI from a PageLayout. SetPageLayout creates a Word per WordMeasure,
 * places it from its measured rect, and lets each word highlighter see a window of indexed words
 * spanning the previous, current and next page. It then adds a content image or choice buttons,
 * plus an optional left image. Every child is anchored at this RectTransform's bottom-left corner
 * and shifted left by 137 from layout coordinates. Choice buttons are kept so
 * UpdateChoiceButtonsState can refresh their selection later. Start converts the parent's anchors
 * to page units only if a layout was already set.
 */
using SytaRen.Books;
using SytaRen.Extensions;
using SytaRen.Help;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using PridaVia.Enum;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen
{
    public class WordReLayoutGroup : MonoBehaviour, ITextSettings
    {
        /// <summary>
        /// Its parent's RectTransform anchors are what GetPositionInParentIfFull converts into page
        /// units.
        /// </summary>
        [SerializeField] private RectTransform pageRoot = null;

        private Rect posInParent;
        private PageLayout layout = null;
        private int lastChildCount = -1;
        private Image img = null;
        private Image leftImg = null;

        private const float WORD_PADDING_HORIZONTAL = 0.24f;
        private const float WORD_PADDING_VERTICAL = 0.2f;

        /// <summary>
        /// Indexed words from the neighbouring pages and this one, in page order, so highlighters
        /// can look past the page edges.
        /// </summary>
        private List<WordMeasure> knownWords = new List<WordMeasure>();
        /// <summary>
        /// Position in knownWords of the word currently being created; it advances only for words
        /// with a non-negative WordIndex.
        /// </summary>
        private int currentWordIndex;

        /// <summary>
        /// Stays null unless the layout's content is choice buttons, which lets
        /// UpdateChoiceButtonsState return early.
        /// </summary>
        private List<ChoiceButton> choiceButtons = null;

        [Inject]
        public Word.Factory WordFactory { private get; set; }

        [Inject]
        public ChoiceButton.Factory ChoiceButtonFactory { private get; set; }

        [Inject]
        public EventManager EventManager { private get; set; }

        /// <summary>
        /// Runs only if SetPageLayout was called before the first frame; otherwise posInParent
        /// stays at its default.
        /// </summary>
        void Start()
        {
            if (layout != null)
            {
                posInParent = GetPositionInParentIfFull();
            }
        }

        void Update()
        {
        }

        public string Font { get; set; }
        public int FontSize { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }


        public void SetPageLayout(PageLayout layout, IChoiceResolver choiceResolver, string language, PageLayout previousPage, PageLayout nextPage, List<IWordHighlighter> wordHighlighters)
        {
            this.layout = layout;

            short[] resolution = this.layout.Parent.Resoultion;
            RectTransform content = GetComponent<RectTransform>();

            // A top-left pivot keeps the content growing downward from its top edge.
            content.pivot = new Vector2(0f, 1f);

            knownWords.Clear();
            // The neighbour window is built only when highlighters exist, since nothing else reads
            // it.
            if (wordHighlighters.Count > 0)
            {
                if (previousPage != null)
                {
                    knownWords.AddRange(previousPage.Words.Where(w => w.WordIndex >= 0));
                }
                // This is where the current page's first indexed word will sit. For example, 12
                // indexed words on the previous page put it at 12.
                currentWordIndex = knownWords.Count;

                knownWords.AddRange(layout.Words.Where(w => w.WordIndex >= 0));

                if (nextPage != null)
                {
                    knownWords.AddRange(nextPage.Words.Where(w => w.WordIndex >= 0));
                }
            }

            // Words go through the same WordIndex >= 0 filter in the same order as the knownWords
            // range above, so currentWordIndex stays in step with it.
            foreach (WordMeasure wm in layout.Words)
            {
                Word word = WordFactory.Create();
                word.transform.SetParent(transform, false);
                word.gameObject.SetActive(true);
                word.Initialize(wm.WordRaw, language, wm.TokenIndex, wm.WordIndex);
                word.SetFont(Font);
                word.IsBold = wm.IsBold;
                word.IsItalic = wm.IsItalic;
                word.WordMeasure = wm;
                // A size of zero or less keeps the Word's default size and margins. Unlike the
                // measurer, this does not scale by GUI height: size 32 gives margins of 7.68 and
                // 6.4.
                if (wm.FontSize > 0)
                {
                    word.FontSize = wm.FontSize;
                    word.Label.margin = new Vector4(WORD_PADDING_HORIZONTAL * wm.FontSize, WORD_PADDING_VERTICAL * wm.FontSize, WORD_PADDING_HORIZONTAL * wm.FontSize, WORD_PADDING_VERTICAL * wm.FontSize);
                }
                if (wm.WordIndex >= 0)
                {
                    foreach (IWordHighlighter wordHighlighter in wordHighlighters)
                    {
                        wordHighlighter.HighLightWord(knownWords, currentWordIndex, word, wm.Rect);
                    }
                    currentWordIndex++;
                }
                ApplyWordPosition(word, wm, word.GetComponent<RectTransform>());
            }

            // Any other content type adds nothing beyond the words.
            switch (layout.ContentType)
            {
                case SlotContentType.Image:
                    DrawContentImage();
                    break;
                case SlotContentType.ChoiceButtons:
                    DrawContentChoiceButtons(language, choiceResolver);
                    break;
            }

            // left image
            if (layout.LeftContentType == SlotContentType.Image && !string.IsNullOrEmpty(layout.LeftContentKey))
            {
                leftImg = new GameObject("ReplayImage").SecureComponent<Image>();
                leftImg.transform.SetParent(transform, false);
                // Being the first sibling makes it draw behind the words.
                leftImg.transform.SetAsFirstSibling();
                leftImg.gameObject.SetActive(true);
                leftImg.preserveAspect = true;
                // The image starts fully transparent.
                leftImg.color = new Color(1, 1, 1, 0);
                // A missing or zero-sized ImageRect falls back to a fixed anchor layout that
                // stretches with this RectTransform.
                if (layout.ImageRect == null || layout.ImageRect.Width == 0 || layout.ImageRect.Height == 0)
                {
                    leftImg.rectTransform.anchorMin = Vector2.zero;
                    leftImg.rectTransform.anchorMax = new Vector2(.4625f, 1f);
                    leftImg.rectTransform.pivot = new Vector2(0.5f, 0f);
                    leftImg.rectTransform.offsetMin = Vector2.zero;
                    leftImg.rectTransform.offsetMax = Vector2.zero;
                }
                else
                {
                    SetImagePos(leftImg);
                }
            }
        }

        private void DrawContentImage()
        {
            if (!string.IsNullOrEmpty(layout.ImageKey))
            {
                img = new GameObject("ReplayImage").SecureComponent<Image>();
                img.transform.SetParent(transform, false);
                img.transform.SetAsFirstSibling();
                img.gameObject.SetActive(true);
                img.preserveAspect = true;
                img.color = new Color(1, 1, 1, 0);
                // Without a usable ImageRect, the image takes the right part of the page from
                // 53.75% of the width when there are words, or the whole page when there are none.
                if (layout.ImageRect == null || layout.ImageRect.Width == 0 || layout.ImageRect.Height == 0)
                {
                    if (layout.Words.Any())
                    {
                        img.rectTransform.anchorMin = new Vector2(.5375f, 0f);
                        img.rectTransform.anchorMax = Vector2.one;
                        img.rectTransform.pivot = new Vector2(0.5f, 0f);
                    }
                    else
                    {
                        img.rectTransform.anchorMin = Vector2.zero;
                        img.rectTransform.anchorMax = Vector2.one;
                    }
                    img.rectTransform.offsetMin = Vector2.zero;
                    img.rectTransform.offsetMax = Vector2.zero;
                }
                else
                {
                    SetImagePos(img);
                }
            }
        }

        private void DrawContentChoiceButtons(string language, IChoiceResolver choiceResolver)
        {
            choiceButtons = new List<ChoiceButton>();

            // Null when there is no resolver or no choices for the content key, which is treated
            // the same as nothing selected.
            string selectedIndex = choiceResolver?.GetChoices(layout.ContentKey)?.SelectedIndex;
            // Without a resolver the buttons stay interactable.
            bool isChoiceInteractable = choiceResolver?.IsInteractable ?? true;

            foreach (ButtonMeasure buttonMeasure in layout.Buttons)
            {
                ChoiceButton button = ChoiceButtonFactory.Create(buttonMeasure.Style);
                button.transform.SetParent(transform, false);
                button.gameObject.SetActive(true);
                ApplyChoiceButtonPosition(buttonMeasure, button.GetComponent<RectTransform>());

                foreach (WordMeasure wm in buttonMeasure.Words)
                {
                    Word word = WordFactory.Create();
                    word.transform.SetParent(button.transform, false);
                    word.gameObject.SetActive(true);
                    // Button words are tinted with the light reading color rather than the
                    // default.
                    word.Initialize(wm.WordRaw, language, wm.TokenIndex, wm.WordIndex, DRASATORConstants.COLOR_GRAY_READING_FUTURE);
                    word.SetFont(Font);
                    word.IsBold = wm.IsBold;
                    word.IsItalic = wm.IsItalic;
                    word.WordMeasure = wm;
                    if (wm.FontSize > 0)
                    {
                        word.FontSize = wm.FontSize;
                        word.Label.margin = new Vector4(WORD_PADDING_HORIZONTAL * wm.FontSize, WORD_PADDING_VERTICAL * wm.FontSize, WORD_PADDING_HORIZONTAL * wm.FontSize, WORD_PADDING_VERTICAL * wm.FontSize);
                    }
                    // Placed relative to its button, not the page, because the word is parented to
                    // the button.
                    ApplyChoiceButtonWordPosition(buttonMeasure, wm, word.GetComponent<RectTransform>());
                    button.AddWord(word);
                }

                // With no selection every button starts in its plain state. Otherwise each button
                // is told whether its ContentValue equals the selected value as a string.
                if (string.IsNullOrEmpty(selectedIndex))
                {
                    button.InitializeChoiceButton(buttonMeasure.ContentId, buttonMeasure.ContentValue, isChoiceInteractable);
                }
                else
                {
                    button.InitializeChoiceButtonSelected(buttonMeasure.ContentId, buttonMeasure.ContentValue, isChoiceInteractable, buttonMeasure.ContentValue == selectedIndex);
                }

                choiceButtons.Add(button);
            }
        }

        public Image GetImage()
        {
            return img;
        }

        public Image GetLeftImage()
        {
            return leftImg;
        }

        /// <summary>
        /// Includes words inside choice buttons, since they are nested children. Only active
        /// components are returned, ordered by GetIndex.
        /// </summary>
        public IEnumerable<Word> GetWords()
        {
            return GetComponentsInChildren<Word>().OrderBy(w => w.GetIndex());
        }

        public void UpdateChoiceButtonsState(IChoiceResolver choiceResolver)
        {
            if (choiceButtons == null) return;

            string selectedIndex = choiceResolver?.GetChoices(layout.ContentKey)?.SelectedIndex;

            foreach (ChoiceButton choiceButton in choiceButtons)
            {
                choiceButton.UpdateState(selectedIndex);
            }
        }

        private void SetImagePos(Image img)
        {
            if (img != null)
            {
                if (layout.ImageRect != null)
                {
                    SetChildImagePos(img.rectTransform, layout.ImageRect);
                }
            }
        }

        private void ApplyWordPosition(Word word, WordMeasure wm, RectTransform rt)
        {
            // For size 32 the stored top edge is lowered by (76.799995 - Height), so the box's
            // bottom lands at Y - 76.799995 whatever its height. For example, Y 500 and Height 60
            // give Y 483.2 and a bottom of 423.2.
            if (wm.FontSize == 32)
            {
                wm.Rect.Y -= 76.799995f - wm.Rect.Height;
            }
            SetChildPos(rt, wm.Rect);
            // The highlight covers the word without its label margins. It starts at the cleaned
            // offset, drops the top edge by the top margin, and loses the top and bottom margins
            // from its height.
            if (word.HighLight != null)
            {
                var margin = word.GetComponent<TMP_TextMeasured>().margin;

                JsonRect rect = new JsonRect();
                word.UpdateCharacterWidths();
                rect.X = wm.Rect.X + wm.GetCleanOffset(margin.x);
                rect.Y = wm.Rect.Y - margin.y;
                rect.Width = wm.GetCleanWidth(margin.x, margin.z);
                rect.Height = wm.Rect.Height - (margin.y + margin.w);
                SetChildPos(word.HighLight, rect);
            }
            // Restores the shared WordMeasure's Y, since the same object sits in knownWords and
            // may be read again.
            if (wm.FontSize == 32)
            {
                wm.Rect.Y += 76.799995f - wm.Rect.Height;
            }
        }

        private void ApplyChoiceButtonPosition(ButtonMeasure buttonMeasure, RectTransform rt)
        {
            SetChildPos(rt, buttonMeasure.Rect);
        }

        private void ApplyChoiceButtonWordPosition(ButtonMeasure bm, WordMeasure wm, RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = Vector2.zero;

            rect.sizeDelta = new Vector2(wm.Rect.Width, wm.Rect.Height);
            // Offsets are taken between the bottom edges (Y - Height) of word and button. For
            // example, button Y 300 H 50 and word Y 290 H 30 give bottoms 250 and 260, so y = 10.
            rect.anchoredPosition = new Vector2(wm.Rect.X - bm.Rect.X, wm.Rect.Y - bm.Rect.Y - (wm.Rect.Height - bm.Rect.Height));
        }

        private void SetChildPos(RectTransform rect, JsonRect globalRect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = Vector2.zero;

            rect.sizeDelta = new Vector2(globalRect.Width, globalRect.Height);
            // Y in layout rects is the top edge in a bottom-up space, so subtracting Height gives
            // the bottom edge that the zero pivot needs.
            rect.anchoredPosition = new Vector2(globalRect.X - 137, globalRect.Y - globalRect.Height);
        }

        private void SetChildImagePos(RectTransform rect, JsonRect globalRect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = Vector2.zero;

            rect.sizeDelta = new Vector2(globalRect.Width, globalRect.Height);
            // Unlike SetChildPos, the height is ignored here: the image's bottom sits 77 below Y
            // and it extends upward by Height.
            rect.anchoredPosition = new Vector2(globalRect.X - 137, globalRect.Y - 77);
        }

        private Rect GetPositionInParentIfFull()
        {
            RectTransform parent = pageRoot.transform.parent.GetComponent<RectTransform>();
            float pageWidth = layout.Parent.Resoultion[0];
            float pageHeight = layout.Parent.Resoultion[1];

            // The parent's anchor fractions are turned into page resolution units. For example,
            // 1024x768 with anchors (0.5, 0) to (1, 1) gives x from 512 to 1024 and y from 0 to
            // 768.
            var rect = Rect.MinMaxRect(parent.anchorMin.x * pageWidth,
                                       parent.anchorMin.y * pageHeight,
                                       pageWidth * parent.anchorMax.x,
                                       pageHeight * parent.anchorMax.y);

            return rect;
        }
    }
}

/*
 * Displays one page of a book: a PageLayout of measured words and an optional image is handed to a
 * relayout area, the image is fetched asynchronously, and the rendered result is checked against
 * the layout rules. LoadPageData must run first, because it stores the PageLayout that every later
 * step reads, collects the rendered words and picks the image container anchors. Show and the
 * image callback both place the image, write its screen rect back into the shared PageLayout the
 * first time a usable rect is measured, and then validate the page. Each flaw found is packed into
 * a DataCollector holding a dump of the page, sent one frame later, and announced through
 * EventManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sentry;
using Sentry.Unity;
using SytaRen.Components.Page;
using SytaRen.Books;
using SytaRen.Extensions;
using SytaRen.Help;
using SytaRen.Screen.Controller;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.Unity;
using SytaRen.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;

namespace SytaRen
{
    /// <summary>
    /// Throughout the class, words with font size 50 count as main text and words with font size 32
    /// as text belonging to the image, both when choosing anchors and when validating.
    /// </summary>
    public class Page : MonoBehaviour, IPage, ITextSettings
    {
        /// <summary>
        /// Loaded when the layout has no image key, or when the image has received its sprite.
        /// </summary>
        public bool IsFullyLoaded()
        {
            return this.layoutMeasures.ImageKey == null || GetSprite() != null;
        }
        public int pageIndex { get; set; }

        [SerializeField]
        private RectTransform imageContainer = null;

        public UnityEngine.UI.Image Image => image;
        public RectTransform ImageContainer => imageContainer;
        
        [SerializeField]
        private UnityEngine.UI.Image image = null;

        [SerializeField]
        private WordReLayoutGroup relayoutArea = null;
        /// <summary>
        /// Anchor pair for the image container when the page has main text; LoadPageData picks
        /// either this pair or the full pair below.
        /// </summary>
        [Header("Image anchor half")]
        [SerializeField]
        private Vector2 halfMin = Vector2.zero;
        [SerializeField]
        private Vector2 halfMax = Vector2.one;
        /// <summary>
        /// Anchor pair used when no word on the page has font size 50.
        /// </summary>
        [Header("Image anchor full")]
        [SerializeField]
        private Vector2 fullMin = Vector2.zero;
        [SerializeField]
        private Vector2 fullMax = Vector2.one;
        
        /// <summary>
        /// Reads from relayoutArea but writes through GetAllTextAreas, so the setter reaches every
        /// area listed there while the getter reports relayoutArea alone.
        /// </summary>
        public string Font
        {
            get { return relayoutArea.Font; }
            set { GetAllTextAreas().ForEach(a => a.Font = value); }
        }

        public int FontSize
        {
            get { return relayoutArea.FontSize; }
            set { GetAllTextAreas().ForEach(a => a.FontSize = value); }
        }
        public IChoiceResolver ChoiceResolver { get; set; }
        /// <summary>
        /// Only words that carry an index take part; the result is -1 when the word list is empty.
        /// </summary>
        public int FirstIndex => words.Count == 0 ? -1 : words.Where(w => w.HasIndex()).Min(w => w.GetIndex());
        public int LastIndex => words.Count == 0 ? -1 : words.Where(w => w.HasIndex()).Max(w => w.GetIndex());
        /// <summary>
        /// Token indices are taken from every word, indexed or not; -1 for an empty list.
        /// </summary>
        public int FirstTokenIndex => words.Count == 0 ? -1 : words.Min(w => w.GetTokenIndex());
        public int LastTokenIndex => words.Count == 0 ? -1 : words.Max(w => w.GetTokenIndex());
        /// <summary>
        /// Serialized copies of the layout's token bounds, written by LoadPageData.
        /// </summary>
        [SerializeField]
        private int firstToken = -1;
        [SerializeField]
        private int lastToken = -1;
        
        /// <summary>
        /// Lets LoadPageData run Start early; the later call from Unity then does nothing.
        /// </summary>
        private bool isStarted = false;

        /// <summary>
        /// Filled by Zenject when the page comes from the factory's container; the private getters
        /// keep the services readable only inside the page.
        /// </summary>
        [Inject]
        public IScreenController ScreenController { private get; set; }
        
        [Inject]
        public IUnityRunner Runner { private get; set; }
        
        [Inject]
        public DRASATORRaygun DRASATORRaygun { private get; set; }
        
        [Inject]
        public EventManager EventManager { private get; set; }

        private void Awake()
        {
        }

        private void Start()
        {
            // Hides the image until SetImage activates one with a sprite, and does so once,
            // whether LoadPageData or Unity calls Start first.
            if (!this.isStarted)
            {
                this.Awake();
                this.image.gameObject.SetActive(false);
                this.isStarted = true;
            }
        }

        public MonoBehaviour GetMonoBehaviour()
        {
            return this;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            // Activation comes first because the validation reports run through StartCoroutine,
            // which needs an active GameObject.
            gameObject.SetActive(true);
            
            // Placing the image before validating means the checks below see the image at its
            // final position.
            this.TryStorePageImage();
            this.ValidatePage();
        }

        /// <summary>
        /// Runs the overlap check, whose early return does not stop this method, then one set of
        /// bounds rules chosen by whether the layout has an image key and main text. The first word
        /// out of bounds produces one report and ends the method; only the size-32 check on a page
        /// without image keeps looping. The screen check at the end runs only when no earlier
        /// branch returned.
        /// </summary>
        private void ValidatePage()
        {
            CheckOverlappingWords();
            JsonRect content = this.GetGUIPosition(true).ToJsonRect();
            // The image column is the right 46.25% of the page and the text column the left
            // 53.75%, each widened by 4 on every side. For a page at X 0 and width 1000 the image
            // area spans 533.5 to 1004 and the text area -4 to 541.5, so the two overlap by 8
            // around the split.
            JsonRect imageArea = new JsonRect(
                    content.X + content.Width * 0.5375f - 4 /*Reasonable margin*/, 
                    content.Y - 4 /*Reasonable margin*/, 
                    content.Width * 0.4625f + 8,
                    content.Height + 8);
            JsonRect allowedTextArea = new JsonRect(
                content.X - 4 /*Reasonable margin*/, 
                content.Y - 4, 
                content.Width * 0.5375f + 8, 
                content.Height + 8);
            
            // Content is widened only after both column rects were built from the unwidened
            // values; moving this block up would change both columns.
            content.X = content.X - 4 /*Reasonable margin*/;
            content.Y = content.Y - 4 /*Reasonable margin*/;
            content.Width = content.Width + 8 /*Reasonable margin*/;
            content.Height = content.Height + 8 /*Reasonable margin*/;

            if (this.layoutMeasures.ImageKey != null)
            {
                // With main text present, the image and the size-32 words must sit in the image
                // column and every other word in the text column.
                if (this.layoutMeasures.Words
                        .Any(w => w.FontSize == 50))
                {
                    // The image rect is checked only once its sprite has arrived.
                    if (GetSprite() != null && 
                        !imageArea.Contains(relayoutArea.GetImage().GetGUIPosition(true).ToJsonRect()))
                    {
                        DataCollector dc = PopulateDataCollector();
                        dc.Message = "ValidateLayoutFailed: Image Positioned out of bounds! Book: "+this.layoutMeasures.Parent.BookId +" Page: "+pageIndex;
                        dc.AddTag("BookId", this.layoutMeasures.Parent.BookId);
                        dc.AddTag("Page", pageIndex);
                        dc["ImageArea"] = imageArea;
                        dc["ImageRect"] = relayoutArea.GetImage().GetGUIPosition(true).ToJsonRect();
                        dc.Level = SentryLevel.Error;
                        StartCoroutine(DelayedSend(dc));
                        this.EventManager.TriggerEvent(EventManager.Event.OnLayoutFlawDetected);
                        return;
                    }
                    
                    foreach (Word word in this.words)
                    {
                        JsonRect wordRect = word.GetGUIPosition(true).ToJsonRect();
                        if(word.FontSize == 32)
                        {
                            if (!imageArea.Contains(wordRect))
                            {
                                DataCollector dc = PopulateDataCollector();
                                using (dc.Prefix("OffendingWord"))
                                {
                                    AddWord(dc, word);
                                }
                                dc.Message = "ValidateLayoutFailed: Image Text Positioned out of bounds! Book: "+this.layoutMeasures.Parent.BookId +" Page: "+pageIndex;
                                dc.AddTag("BookId", this.layoutMeasures.Parent.BookId);
                                dc.AddTag("Page", pageIndex);
                                dc.AddTag("Word", word.WordMeasure.WordRaw);
                                // Words of 15 or more raw characters are reported at Info level,
                                // shorter ones at Error; the other word reports use the same rule.
                                dc.Level = word.WordMeasure.WordRaw.Length >= 15 ? SentryLevel.Info : SentryLevel.Error;
                                StartCoroutine(DelayedSend(dc));
                                this.EventManager.TriggerEvent(EventManager.Event.OnLayoutFlawDetected);
                                return;
                            }
                        }
                        else
                        {
                            if (!allowedTextArea.Contains(wordRect))
                            {
                                DataCollector dc = PopulateDataCollector();
                                using (dc.Prefix("OffendingWord"))
                                {
                                    AddWord(dc, word);
                                }
                                dc.Message = "ValidateLayoutFailed: Word Text Positioned out of bounds! Book: "+this.layoutMeasures.Parent.BookId +" Page: "+pageIndex;
                                dc.AddTag("BookId", this.layoutMeasures.Parent.BookId);
                                dc.AddTag("Page", pageIndex);
                                dc.AddTag("Word", word.WordMeasure.WordRaw);
                                dc.Level = word.WordMeasure.WordRaw.Length >= 15 ? SentryLevel.Info : SentryLevel.Error;
                                StartCoroutine(DelayedSend(dc));
                                this.EventManager.TriggerEvent(EventManager.Event.OnLayoutFlawDetected);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // Image key but no main text: each word only has to stay inside the widened
                    // page.
                    foreach (Word word in this.words)
                    {
                        JsonRect wordRect = word.GetGUIPosition(true).ToJsonRect();
                        if (!content.Contains(wordRect))
                        {
                            DataCollector dc = PopulateDataCollector();
                            using (dc.Prefix("OffendingWord"))
                            {
                                AddWord(dc, word);
                            }
                            dc.Message = "ValidateLayoutFailed: Image Text Positioned out of bounds! Book: "+this.layoutMeasures.Parent.BookId +" Page: "+pageIndex;
                            dc.AddTag("BookId", this.layoutMeasures.Parent.BookId);
                            dc.AddTag("Page", pageIndex);
                            dc.AddTag("Word", word.WordMeasure.WordRaw);
                            dc.Level = word.WordMeasure.WordRaw.Length >= 15 ? SentryLevel.Info : SentryLevel.Error;
                            StartCoroutine(DelayedSend(dc));
                            this.EventManager.TriggerEvent(EventManager.Event.OnLayoutFlawDetected);
                            return;
                        }
                    }
                }
            }
            else
            {
                // No image key: a size-32 word is reported without leaving the loop, so every such
                // word sends its own report and may be reported again by the bounds check below.
                foreach (Word word in this.words)
                {
                    JsonRect wordRect = word.GetGUIPosition(true).ToJsonRect();
                    if(word.FontSize == 32)
                    {
                        DataCollector dc = PopulateDataCollector();
                        using (dc.Prefix("OffendingWord"))
                        {
                            AddWord(dc, word);
                        }
                        dc.Message = "ValidateLayoutFailed: Words layouted as Image Text, but there is no image! Book: "+this.layoutMeasures.Parent.BookId +" Page: "+pageIndex;
                        dc.AddTag("BookId", this.layoutMeasures.Parent.BookId);
                        dc.AddTag("Page", pageIndex);
                        dc.AddTag("Word", word.WordMeasure.WordRaw);
                        dc.Level = SentryLevel.Error;
                        StartCoroutine(DelayedSend(dc));
                        this.EventManager.TriggerEvent(EventManager.Event.OnLayoutFlawDetected);            
                    }

                    if (!content.Contains(wordRect))
                    {
                        DataCollector dc = PopulateDataCollector();
                        using (dc.Prefix("OffendingWord"))
                        {
                            AddWord(dc, word);
                        }
                        dc.Level = word.WordMeasure.WordRaw.Length >= 15 ? SentryLevel.Info : SentryLevel.Error;
                        dc.Message = "ValidateLayoutFailed: Image Text Positioned out of bounds! Book: "+this.layoutMeasures.Parent.BookId +" Page: "+pageIndex;
                        dc.AddTag("BookId", this.layoutMeasures.Parent.BookId);
                        dc.AddTag("Page", pageIndex);
                        dc.AddTag("Word", word.WordMeasure.WordRaw);
                        StartCoroutine(DelayedSend(dc));
                        this.EventManager.TriggerEvent(EventManager.Event.OnLayoutFlawDetected);
                        return;
                    }
                }
            }

            // Compares the widened page with Screen.currentResolution, so the 4-unit margin alone
            // fails a page touching the screen edge: a page at X 0 gives content.X -4.
            if (content.X < 0 || content.Y < 0 || content.XMax > UnityEngine.Screen.currentResolution.width || content.YMax > UnityEngine.Screen.currentResolution.height)
            {
                DataCollector dc = PopulateDataCollector();
                dc["PageRect"] = content;
                dc.Level = SentryLevel.Error;
                dc.Message = "ValidateLayoutFailed: Image Positioned out of bounds! Book: "+this.layoutMeasures.Parent.BookId +" Page: "+pageIndex;
                dc["ImageResolution"] = new JsonRect(0, 0, UnityEngine.Screen.currentResolution.width, UnityEngine.Screen.currentResolution.height);
                dc["ImageRect"] = relayoutArea.GetImage().GetGUIPosition(true).ToJsonRect();
                dc.AddTag("BookId", this.layoutMeasures.Parent.BookId);
                dc.AddTag("Page", pageIndex);
                StartCoroutine(DelayedSend(dc));
                this.EventManager.TriggerEvent(EventManager.Event.OnLayoutFlawDetected);
            }
        }

        /// <summary>
        /// The send resumes on the next frame instead of running inside the validation call.
        /// </summary>
        private IEnumerator DelayedSend(DataCollector dc)
        {
            yield return null;
            
            DRASATORRaygun.Send(dc);
        }

        /// <summary>
        /// Each word is compared with the image rect and every word before it, using an overlap
        /// threshold of 0.5. The dictionary is keyed by rect, so a later word with an identical
        /// rect replaces the earlier entry instead of adding a second one.
        /// </summary>
        private void CheckOverlappingWords()
        {
            // The capacity holds one extra slot for the image rect added below.
            Dictionary<JsonRect, MonoBehaviour> dict = new Dictionary<JsonRect, MonoBehaviour>(this.words.Count + 1);

            if (GetSprite() != null)
            {
                dict.Add(this.relayoutArea.GetImage().GetGUIPosition(true).ToJsonRect(), this.image);
            }

            foreach (var word in this.words)
            {
                JsonRect wordRect = word.GetGUIPosition(true).ToJsonRect();

                foreach(var pair in dict)
                {
                    // A word object already stored in the dictionary is logged and skipped instead
                    // of being compared with itself.
                    if (pair.Value == word)
                    {
                        Debug.LogWarning("Duplicate: " + word.WordMeasure.WordRaw, word);
                        continue;
                    }
                    // Only the first collision found is reported; the method returns right after
                    // it.
                    if (wordRect.Overlaps(pair.Key, 0.5f))
                    {
                        DataCollector dc = PopulateDataCollector();
                        using (dc.Prefix("Collision"))
                        {
                            using (dc.Prefix("CollidingWord"))
                            {
                                AddWord(dc, word);
                            }
                            using (dc.Prefix("CollidesWith"))
                            {
                                if (pair.Value is Word)
                                {
                                    AddWord(dc, pair.Value as Word);
                                }
                                else
                                {
                                    // For the image entry the whole key-value pair, rect and
                                    // image, is recorded.
                                    dc["ImageRect"] = pair;
                                }
                            }
                        }

                        dc.AddTag("BookId", this.layoutMeasures.Parent.BookId);
                        dc.AddTag("Page", pageIndex);
                        dc.AddTag("Word", word.WordMeasure.WordRaw);
                        dc.Message = "ValidateLayoutFailed: Words overlapping in layout! Book: "+this.layoutMeasures.Parent.BookId +" Page: "+pageIndex;
                        dc.Level = SentryLevel.Error;
                        StartCoroutine(DelayedSend(dc));
                        this.EventManager.TriggerEvent(EventManager.Event.OnLayoutFlawDetected);
                        return;
                    }
                }

                // Indexer assignment instead of Add, so a second word with an identical rect does
                // not throw.
                dict[wordRect] = word;
            }
        }

        /// <summary>
        /// Builds the common report body, requesting a screenshot: page rect and screen sizes, then
        /// under the Layout prefix the planned word measures from the PageLayout and under the
        /// Unity prefix the live rects of the rendered words, so planned and actual positions sit
        /// side by side.
        /// </summary>
        private DataCollector PopulateDataCollector()
        {
            DataCollector dc = new DataCollector();
            dc["AddScreenshot"] = true;

            using (dc.Prefix("Page"))
            {
                bool hasImage = GetSprite() != null;
                dc["HasImage"] = hasImage;
                dc["PageIndex"] = this.pageIndex;
                dc["PageRect"] = this.GetGUIPosition(true).ToJsonRect();
                dc["CurrentResolution"] = UnityEngine.Screen.currentResolution.ToString();
                dc["ScreenWidth"] = UnityEngine.Screen.width;
                dc["ScreenHeight"] = UnityEngine.Screen.height;

                using (dc.Prefix("Layout"))
                {
                    dc["ImageKey"] = this.layoutMeasures.ImageKey;
                    dc["ImageRect"] = this.layoutMeasures.ImageRect;
                    
                    using (dc.Prefix("Words"))
                    {
                        for (int i = 0; i < this.layoutMeasures.Words.Count; i++)
                        {
                            WordMeasure wordMeasure = this.layoutMeasures.Words[i];
                            using (dc.Prefix(i))
                            {
                                AddWord(dc, wordMeasure);
                            }
                        }
                    }
                }

                using (dc.Prefix("Unity"))
                {
                    if (hasImage)
                    {
                        dc["ImageRect"] = this.image.GetGUIPosition(true).ToJsonRect();
                    }
                    
                    using (dc.Prefix("Words"))
                    {
                        for (int i = 0; i < this.words.Count; i++)
                        {
                            Word word = this.words[i];
                            using (dc.Prefix(i))
                            {
                                AddWord(dc, word);
                            }
                        }
                    }
                }
            }
            
            return dc;
        }

        /// <summary>
        /// Records the layout's planned values for a word; the overload below records where the
        /// rendered word actually is.
        /// </summary>
        private void AddWord(DataCollector dc, WordMeasure word)
        {
            dc["Word"] = word.WordRaw;
            dc["FontSize"] = word.FontSize;
            dc["Rect"] = word.Rect;
        }

        private void AddWord(DataCollector dc, Word word)
        {
            dc["UnityRect"] = word.GetGUIPosition(true).ToJsonRect();
            dc["Word"] = word.WordMeasure.WordRaw;
            dc["FontSize"] = word.FontSize;
        }

        /// <summary>
        /// Null when relayoutArea has no image or the image has no sprite yet; the checks treat a
        /// non-null result as a loaded image.
        /// </summary>
        private Sprite GetSprite()
        {
            Image img = this.relayoutArea.GetImage();
            return img != null ? img.sprite : null;
        }

        public IEnumerable<Word> GetWords()
        {
            return words;
        }

        /// <summary>
        /// Checks both the collected words and relayoutArea's current words for font size 50.
        /// </summary>
        public bool HasMainText()
        {
           return words.Any(w => w.FontSize == 50) || this.relayoutArea.GetWords().Any(w => w.FontSize == 50);
        }

        /// <summary>
        /// Set by LoadPageData; nearly every other method reads it, so they can only run after a
        /// load.
        /// </summary>
        private PageLayout layoutMeasures;

        /// <summary>
        /// Callback for the asynchronous image fetch. A null sprite is swapped for the placeholder
        /// from DRASATORUtils.GetMissingSprite and sent through this same path. The image starts
        /// opaque only when the layout already has an ImageRect; otherwise it is transparent, and
        /// TryStorePageImage, called right after, sets relayoutArea's image to white once it has a
        /// sprite.
        /// </summary>
        private void SetImage(string name, PageLayout page, Image img, Sprite sprite)
        {
            if (sprite != null)
            {
                if (!img.IsDestroyed())
                {
                    img.gameObject.SetActive(true);
                    img.SetSprite(sprite);
                    img.color = new Color(1f, 1f, 1f, page.ImageRect != null ? 1 : 0);

                    // Unity's overloaded comparison makes this false after the page is destroyed,
                    // so a late callback skips placing and validating.
                    if (this != null)
                    {
                        this.TryStorePageImage();
                        this.ValidatePage();
                    }
                }
            }
            else
            {
                this.SetImage("ASSET:Sprites/missing", page, img, DRASATORUtils.GetMissingSprite());
            }
        }
        
        
        public PageLayout GetLayoutMeasures()
        {
            return this.layoutMeasures;
        }
        
        /// <summary>
        /// Filled from relayoutArea in LoadPageData; AddRange appends to whatever the list already
        /// holds.
        /// </summary>
        private List<Word> words = new List<Word>();

        /// <summary>
        /// Start is called directly so the image is hidden before the layout is applied, even if
        /// Unity has not started the component yet. Returns the token index right after this page:
        /// bounds (10, 24) give 25.
        /// </summary>
        public int LoadPageData(PageLayout layout, IImageResolver imageResolver, string language, PageLayout previousPage, PageLayout nextPage, List<IWordHighlighter> wordHighlighters)
        {
            Start();
            
            // Transparent until a sprite arrives and TryStorePageImage sets it white.
            this.image.color = new Color(1, 1, 1, 0);

            this.layoutMeasures = layout;

            this.LoadTokens(layout, imageResolver, ChoiceResolver, language, previousPage, nextPage, wordHighlighters); 
                
            this.words.AddRange(this.relayoutArea.GetWords());
            
            // HasMainText runs after the words were collected, so the half or full anchors follow
            // the rendered words as well as the layout.
            if (HasMainText())
            {
                ImageContainer.anchorMin = halfMin;
                ImageContainer.anchorMax = halfMax;
            }
            else
            {
                ImageContainer.anchorMin = fullMin;
                ImageContainer.anchorMax = fullMax;
            }
            
            firstToken = layout.TokenBounds.First;
            lastToken = layout.TokenBounds.Second;
            return layout.TokenBounds.Second + 1;
        }

        public void UpdateDynamicElements()
        {
        }

        /// <summary>
        /// relayoutArea receives the layout first, so its words exist when LoadPageData collects
        /// them. Only Default content with an image key requests an image; Choice loads none, and
        /// any other type only logs a warning.
        /// </summary>
        private void LoadTokens(PageLayout layout, IImageResolver imageResolver, IChoiceResolver choiceResolver, string language, PageLayout previousPage, PageLayout nextPage, List<IWordHighlighter> wordHighlighters)
        {
            this.relayoutArea.SetPageLayout(layout, choiceResolver, language, previousPage, nextPage, wordHighlighters);

            switch (layout.ContentType)
            {
                case PridaVia.Enum.SlotContentType.Default: // default
                    if (layout.ImageKey != null)
                    {
                        // The callback targets the image relayoutArea holds when it fires, not the
                        // image field.
                        imageResolver.GetImageAsync(layout.ImageKey, (n, s) => SetImage(n, layout, this.relayoutArea.GetImage(), s));
                    }
                    break;

                case PridaVia.Enum.SlotContentType.Choice: // Choice
                    break;
                
                default:
                    Debug.LogWarning($"PageBranching layout.ContentType: {layout.ContentType}");
                    break;
            }
        }
        
        /// <summary>
        /// Fits the loaded image into the container and writes its screen rect into
        /// layout.ImageRect. The fitting runs only while the layout has an image key and no
        /// ImageRect, so the first usable measurement sticks and later calls only set the color.
        /// </summary>
        private void TryStorePageImage()
        {
            Image image = relayoutArea.GetImage();
            if (image == null || image.sprite == null)
            {
                return;
            }
            
            image.color = Color.white;
            PageLayout layout = this.GetLayoutMeasures();
            if (!(layout != null && !string.IsNullOrEmpty(layout.ImageKey)) || layout.ImageRect != null)
            {
                return;
            }
            
            Rect containerGUIPos = this.ScreenController.GetGUIPosition(imageContainer, true);
            // Size-32 words are laid out with the image; their joined rect t is the height the
            // image must leave free inside the container.
            List<WordMeasure> words = layout.Words.Where(w => w.FontSize == 32).ToList();
            if (words.Count > 0)
            {
                RectTransform rt = image.GetComponent<RectTransform>();

                // When every word is image text, the lower anchor is pinned to the parent's
                // corner.
                if (words.Count == layout.Words.Count)
                {
                    rt.anchorMin = Vector2.zero;
                }

                JsonRect t = new JsonRect(words.First().Rect);
                foreach (WordMeasure each in words)
                {
                    t.Join(each.Rect);
                }

                Rect rect = this.ScreenController.GetGUIPosition(image);
                // Worked case: container 1000 high, image 600x800, words 300 high. 1000-800 = 200
                // is less than 300, so scale = (1000-300)/800 = 0.875, the size becomes 525x700, x
                // moves right by (600-525)/2 = 37.5 to stay centred, and y = 1000-700 = 300.
                float newHeight = containerGUIPos.height - rect.height;
                if (newHeight < t.Height)
                {
                    Rect rel = this.ScreenController.GetGUIPosition(relayoutArea);
                    
                    float scale = (containerGUIPos.height - t.Height) / rect.height;
                    
                    Vector2 vector2 = rect.size;
                    Vector2 scaleVector = vector2 * scale;
                    Debug.Log(scaleVector);
                    
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.zero;
                    rt.pivot = new Vector2(0, 0);
                    
                    rt.sizeDelta = scaleVector;
                    // x keeps the image's former left edge, measured from relayoutArea's left,
                    // plus half the lost width; with pivot and anchors at zero, y puts the image's
                    // top at the container height.
                    rt.anchoredPosition = new Vector2(rect.xMin - rel.xMin + (vector2.x - scaleVector.x) * 0.5f , containerGUIPos.height - scaleVector.y);
                }
                else
                {
                    // The image already leaves enough room: its lower edge is raised by half the
                    // text height instead of rescaling.
                    rt.offsetMin += new Vector2(0, t.Height * 0.5f);
                    rt.pivot = new Vector2(0.5f, 0.5f);
                }

                Rect imageGUIPos = this.ScreenController.GetGUIPosition(image);
                // A near-zero rect means the image has not been laid out yet; ImageRect stays null
                // so a later call can measure again.
                if (imageGUIPos.width > 0.1f && imageGUIPos.height > 0.1f)
                {
                    layout.ImageRect = imageGUIPos.ToJsonRect();
                }
            }
            else
            {
                RectTransform rt = image.GetComponent<RectTransform>();
                rt.pivot = new Vector2(0.5f, 0.5f);

                Rect imageGUIPos = this.ScreenController.GetGUIPosition(image);
                if (imageGUIPos.width > 0.1f && imageGUIPos.height > 0.1f)
                {
                    layout.ImageRect = imageGUIPos.ToJsonRect();
                }
            }
        }

        /// <summary>
        /// Looks up a word by its index. An index outside FirstIndex to LastIndex, or with no
        /// matching word, sends a report listing every word's token index, index and texts right
        /// away, logs the error, and still returns the lookup result, which is null when no word
        /// matched.
        /// </summary>
        public Word GetWord(int index)
        {
            Word word = this.words.FirstOrDefault(w => w.GetIndex() == index);
            if (index < this.FirstIndex || index > this.LastIndex || word == null)
            {
                string error = $"GetWord with index {index} is not within {this.FirstIndex} to {this.LastIndex}";
                DataCollector dc = new();
                using(dc.Prefix("Words"))
                {
                    for (int i = 0; i < this.words.Count; i++)
                    {
                        Word w = this.words[i];
                        using (dc.Prefix(i))
                        {
                            dc["TokenIndex"] = w.GetTokenIndex();
                            dc["WordIndex"] = w.GetIndex();
                            dc["Word"] = w.GetText();
                            dc["Raw"] = w.GetRawText();
                        }
                    }
                }
                dc.Message = error;
                DRASATORRaygun.Send(dc);
                DRASATORRaygun.HideLogError = 1;
                
                Debug.LogError(error);
                Debug.Log(words.BuildString("\n"));
            }
            return word;
        }

        public class Factory : IPage.Factory
        {
            public class Custom : IPage.Factory.Custom
            {
                public override IPage Create()
                {
                    // Built through the Zenject container, so the [Inject] properties of the new
                    // page are filled.
                    return this.Container.InstantiatePrefabResourceForComponent<Page>(
                        "Instantiate/General/Page");
                }
            }
        }

        /// <summary>
        /// relayoutArea is the only text area listed; the Font and FontSize setters reach whatever
        /// this returns.
        /// </summary>
        private IEnumerable<ITextSettings> GetAllTextAreas()
        {
            return new ITextSettings[]
            {
                this.relayoutArea
            };
        }
    }
}

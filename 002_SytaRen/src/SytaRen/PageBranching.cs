/*
 * Lays out one branching page of a book and checks the result on screen. LoadPageData hands the
 * page's measured layout to a WordReLayoutGroup, starts async loads for the main and left images,
 * and sizes the image container. It then collects the laid-out words that the index and token
 * lookups use. Show and each image callback measure and cache the image rectangle into the layout,
 * then call ValidatePage. ValidatePage compares live GUI rectangles against page bands; on the
 * first flaw it queues a DataCollector report one frame later and raises OnLayoutFlawDetected.
 * LoadPageData must run before Show, because both read layoutMeasures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Components.Page;
using SytaRen.TransferModel.Book;
using SytaRen.Books;
using PridaVia.Enum;
using SytaRen.Extensions;
using SytaRen.Help;
using SytaRen.Screen.Controller;
using SytaRen.TransferModel.Basic;
using SytaRen.Unity;
using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;

namespace SytaRen
{
    /// <summary>
    /// A MonoBehaviour page that Zenject builds through the nested Factory. It exposes the laid-out
    /// words to callers and forwards text settings to its relayout area.
    /// </summary>
    public class PageBranching : MonoBehaviour, IPage, ITextSettings
    {
        /// <summary>
        /// Lays out the page's words and owns the main and left Image components; every GetImage,
        /// GetLeftImage and GetWords call goes through it.
        /// </summary>
        [SerializeField] private WordReLayoutGroup relayoutArea = null;

        /// <summary>
        /// LoadPageData gives this container the half anchors when the page has main text or left
        /// content, and the full anchors otherwise.
        /// </summary>
        [Header("Main Image")]
        [SerializeField] private RectTransform imageContainer = null;
        [SerializeField] private Image image = null;

        /// <summary>
        /// Anchors used when the image shares the page with main text or left content.
        /// </summary>
        [Header("Main Image anchor half")]
        [SerializeField] private Vector2 halfMin = Vector2.zero;
        [SerializeField] private Vector2 halfMax = Vector2.one;

        /// <summary>
        /// Anchors used when the image has the page to itself.
        /// </summary>
        [Header("Main Image anchor full")]
        [SerializeField] private Vector2 fullMin = Vector2.zero;
        [SerializeField] private Vector2 fullMax = Vector2.one;

        /// <summary>
        /// StorePageImage measures this container's GUI rect when it places the left image.
        /// </summary>
        [Header("Left Image")]
        [SerializeField]
        private RectTransform leftImageContainer = null;
        [SerializeField] private Image leftImage = null;

        [Header("Left Image anchor half")]
        [SerializeField] private Vector2 leftHalfMin = Vector2.zero;
        [SerializeField] private Vector2 leftHalfMax = Vector2.one;

        [Header("Only for visualization in Unity")]
        [SerializeField] private int firstToken = -1;
        [SerializeField] private int lastToken = -1;

        /// <summary>
        /// Page number set by the caller; it appears in every report and tag this class sends.
        /// </summary>
        public int pageIndex { get; set; }

        /// <summary>
        /// Injected by Zenject; the getters are private, so only injection can set these from
        /// outside.
        /// </summary>
        [Inject] public IScreenController ScreenController { private get; set;}
        [Inject] public IUnityRunner Runner { private get; set; }
        [Inject] public DRASATORRaygun DRASATORRaygun { private get; set; }
        [Inject] public EventManager EventManager { private get; set; }

        /// <summary>
        /// Returns the component itself, so callers holding the IPage can reach the GameObject.
        /// </summary>
        public MonoBehaviour GetMonoBehaviour()
        {
            return this;
        }
    
        /// <summary>
        /// Measured layout for this page, assigned in LoadPageData; validation and image storing
        /// read and write it, including its cached ImageRect.
        /// </summary>
        private SytaRen.TransferModel.Book.PageLayout layoutMeasures;

        /// <summary>
        /// Only deactivates the GameObject; the loaded words and layout stay in place for the next
        /// Show.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// A failure here is written both to the Unity log and to the console, then rethrown
        /// unchanged so the caller still sees it.
        /// </summary>
        public void Show()
        {
            try
            {
                // The object is activated first so the GUI positions measured below are live.
                gameObject.SetActive(true);
                // Images whose sprites arrived before the page was shown are measured and cached
                // here, because their callbacks may have run while the page was hidden.
                TryStorePageMainImage(relayoutArea);
                TryStorePageLeftImage(relayoutArea);
                ValidatePage();
            }
            catch (Exception e)
            {
                // Debug.LogError covers the Unity log and Console.WriteLine covers standard
                // output.
                Debug.LogError(e);
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Checks the live layout against page bands and reports at most one out-of-bounds flaw per
        /// branch, returning at the first one. The overlap check runs first and reports on its own,
        /// without stopping this method. When the page has an image and main text, the page splits
        /// into a left band for ordinary words and a right band for the image and the font-size-32
        /// words. Otherwise every word must lie inside the page widened by 4 on each side. When no
        /// return is taken, the final check compares the widened page with the screen resolution.
        /// </summary>
        private void ValidatePage()
        {
            // Reports the first overlapping pair, if any, and does not affect the checks that
            // follow.
            CheckOverlappingWords();
            // Passing true returns the page rect in GUI coordinates, the same space used for every
            // word and image rect compared below.
            var pageArea = this.GetGUIPosition(true).ToJsonRect();
            // Fraction of the page width given to the right band. Example: a page at X 0 and width
            // 1000 gives middleWidth 462.5.
            float cutPercentage = 0.46250f;
            var middleWidth = pageArea.Width * cutPercentage;
            // The right band starts at X + Width × (1 − 0.4625) and is padded by 4 on each side.
            // For the 1000-wide page at X 0 this gives X 533.5, width 470.5 and height Height + 8.
            var middleRect =  new JsonRect(pageArea.X + pageArea.Width * (1-cutPercentage) - 4, pageArea.Y-4, middleWidth + 8, pageArea.Height + 8);
            // The left band covers the first 53.75% of the width, padded by 4. For the 1000-wide
            // page this gives X −4 and width 545.5, so it overlaps the right band by 12 units
            // around the cut.
            var pageRectExp = new JsonRect(pageArea.X-4, pageArea.Y-4, pageArea.Width * (1-cutPercentage) + 8, pageArea.Height+8);
            
            // The whole-page rect is widened by the same 4-unit margin only after both bands are
            // built from the unwidened values.
            pageArea.X -= 4;
            pageArea.Y -= 4;
            pageArea.Width += 8;
            pageArea.Height += 8;

            // A page with an image key is checked either against split bands or against the whole
            // page, depending on whether it has main text.
            if (layoutMeasures.ImageKey != null)
            {
                // Font size 50 is the same test HasMainText uses. Here it is applied to the
                // measured words rather than to the live ones.
                if (layoutMeasures.Words.Any(w => w.FontSize == 50))
                {
                    // The image bounds are checked only once a sprite has loaded; before that,
                    // only the words are checked.
                    if (GetSprite() != null)
                    {
                        var imageRect = relayoutArea.GetImage().GetGUIPosition(true).ToJsonRect();
                        // An image outside the right band ends validation at once, with the band
                        // and the image rect attached to the report.
                        if (!middleRect.Contains(imageRect))
                        {
                            var dataCollector = PopulateDataCollector();
                            dataCollector.Message = $"ValidateLayoutFailed: Image Positioned out of bounds! Book: {layoutMeasures.Parent.BookId} Page: {pageIndex}";
                            dataCollector.AddTag("BookId", layoutMeasures.Parent.BookId);
                            dataCollector.AddTag("Page", pageIndex);
                            dataCollector["ImageArea"] = middleRect;
                            dataCollector["ImageRect"] = relayoutArea.GetImage().GetGUIPosition(true).ToJsonRect();
                            dataCollector.Level = Sentry.SentryLevel.Error;
                            StartCoroutine(DelayedSend(dataCollector));
                            EventManager.TriggerEvent(global::EventManager.Event.OnLayoutFlawDetected);
                            return;
                        }
                    }

                    // Words are tested in the order they were collected from the relayout area,
                    // and only the first word outside its band is reported.
                    foreach (var word in words)
                    {
                        var wordRect = word.GetGUIPosition(true).ToJsonRect();
                        // Font-size-32 words, which the messages call image text, must fall inside
                        // the right band. Every other word must fall inside the left band.
                        if (word.FontSize == 32)
                        {
                            if (!middleRect.Contains(wordRect))
                            {
                                var dataCollector = PopulateDataCollector();
                                using ( dataCollector.Prefix("OffendingWord")) 
                                    AddWord(dataCollector, word);
                                dataCollector.Message = $"ValidateLayoutFailed: Image Text Positioned out of bounds! Book: {layoutMeasures.Parent.BookId} Page: {pageIndex}";
                                dataCollector.AddTag("BookId", layoutMeasures.Parent.BookId);
                                dataCollector.AddTag("Page", pageIndex);
                                dataCollector.AddTag("Word", word.WordMeasure.WordRaw);
                                // Words of 15 or more characters are reported at Info level and
                                // shorter ones at Error. For example, a 16-letter word outside its
                                // band is sent as Info.
                                dataCollector.Level = word.WordMeasure.WordRaw.Length >= 15 ? Sentry.SentryLevel.Info : Sentry.SentryLevel.Error;
                                StartCoroutine(DelayedSend(dataCollector));
                                EventManager.TriggerEvent(global::EventManager.Event.OnLayoutFlawDetected);
                                return;
                            }
                        }
                        else if (!pageRectExp.Contains(wordRect))
                        {
                            var dataCollector = PopulateDataCollector();
                            using ( dataCollector.Prefix("OffendingWord")) 
                                AddWord(dataCollector, word);
                            dataCollector.Message = $"ValidateLayoutFailed: Word Text Positioned out of bounds! Book: {layoutMeasures.Parent.BookId} Page: {pageIndex}";
                            dataCollector.AddTag("BookId", layoutMeasures.Parent.BookId);
                            dataCollector.AddTag("Page", pageIndex);
                            dataCollector.AddTag("Word", word.WordMeasure.WordRaw);
                            dataCollector.Level = word.WordMeasure.WordRaw.Length >= 15 ? Sentry.SentryLevel.Info : Sentry.SentryLevel.Error;
                            StartCoroutine(DelayedSend(dataCollector));
                            EventManager.TriggerEvent(global::EventManager.Event.OnLayoutFlawDetected);
                            return;
                        }
                    }
                }
                else
                {
                    // With an image but no main text, there is no split, and every word only needs
                    // to sit inside the widened page.
                    foreach (var word in words)
                    {
                        var wordRect = word.GetGUIPosition(true).ToJsonRect();
                        if (!pageArea.Contains(wordRect))
                        {
                            var dataCollector = PopulateDataCollector();
                            using ( dataCollector.Prefix("OffendingWord")) 
                                AddWord(dataCollector, word);
                            dataCollector.Message = $"ValidateLayoutFailed: Image Text Positioned out of bounds! Book: {layoutMeasures.Parent.BookId} Page: {pageIndex}";
                            dataCollector.AddTag("BookId", layoutMeasures.Parent.BookId);
                            dataCollector.AddTag("Page", pageIndex);
                            dataCollector.AddTag("Word", word.WordMeasure.WordRaw);
                            dataCollector.Level = word.WordMeasure.WordRaw.Length >= 15 ? Sentry.SentryLevel.Info : Sentry.SentryLevel.Error;
                            StartCoroutine(DelayedSend(dataCollector));
                            EventManager.TriggerEvent(global::EventManager.Event.OnLayoutFlawDetected);
                            return;
                        }
                    }
                }
            }
            else
            {
                // Without an image key, every font-size-32 word gets its own report and the loop
                // continues. A word outside the widened page ends validation after one report.
                foreach (var word in words)
                {
                    var wordRect = word.GetGUIPosition(true).ToJsonRect();
                    
                    // This check does not return, so a page with several such words queues one
                    // report per word.
                    if (word.FontSize == 32)
                    {
                        var dataCollector = PopulateDataCollector();
                        using ( dataCollector.Prefix("OffendingWord")) 
                            AddWord(dataCollector, word);
                        dataCollector.Message = $"ValidateLayoutFailed: Words layouted as Image Text, but there is no image! Book: {layoutMeasures.Parent.BookId} Page: {pageIndex}";
                        dataCollector.AddTag("BookId", layoutMeasures.Parent.BookId);
                        dataCollector.AddTag("Page", pageIndex);
                        dataCollector.AddTag("Word", word.WordMeasure.WordRaw);
                        dataCollector.Level = Sentry.SentryLevel.Error;
                        StartCoroutine(DelayedSend(dataCollector));
                        EventManager.TriggerEvent(global::EventManager.Event.OnLayoutFlawDetected);
                    }

                    // This containment test runs for every word, including the size-32 ones
                    // already reported above.
                    if (!pageArea.Contains(wordRect))
                    {
                        var dataCollector = PopulateDataCollector();
                        using ( dataCollector.Prefix("OffendingWord")) 
                            AddWord(dataCollector, word);
                        dataCollector.Level = word.WordMeasure.WordRaw.Length >= 15 ? Sentry.SentryLevel.Info : Sentry.SentryLevel.Error;
                        dataCollector.Message = $"ValidateLayoutFailed: Image Text Positioned out of bounds! Book: {layoutMeasures.Parent.BookId} Page: {pageIndex}";
                        dataCollector.AddTag("BookId", layoutMeasures.Parent.BookId);
                        dataCollector.AddTag("Page", pageIndex);
                        dataCollector.AddTag("Word", word.WordMeasure.WordRaw);
                        StartCoroutine(DelayedSend(dataCollector));
                        EventManager.TriggerEvent(global::EventManager.Event.OnLayoutFlawDetected);
                        return; 
                    }
                }
            }

            // This check allows for the page area already being widened by 4 on every side, so a
            // page may spill up to 4 units past the screen edges without being reported.
            if (pageArea.X + 8 < 0 || pageArea.Y + 8 < 0 || pageArea.XMax - 8 > UnityEngine.Screen.currentResolution.width || pageArea.YMax - 8 > UnityEngine.Screen.currentResolution.height)
            {
                // The report carries the widened page rect and a rect built from the current
                // screen resolution. The live image rects are added only for keys the layout
                // actually has.
                var dataCollector = PopulateDataCollector();
                dataCollector["PageRect"] = pageArea;
                dataCollector.Level = Sentry.SentryLevel.Error;
                dataCollector.Message = $"ValidateLayoutFailed: Image Positioned out of bounds! Book: {layoutMeasures.Parent.BookId} Page: {pageIndex}";
                dataCollector["ImageResolution"] = new JsonRect(0,0, UnityEngine.Screen.currentResolution.width, UnityEngine.Screen.currentResolution.height);
                // GetImage and GetLeftImage are dereferenced only when the matching key exists.
                if (layoutMeasures.ImageKey != null)
                {
                    dataCollector["ImageRect"] = relayoutArea.GetImage().GetGUIPosition(true).ToJsonRect();
                }

                if (layoutMeasures.LeftContentKey != null)
                {
                    dataCollector["LeftImageRect"] = relayoutArea.GetLeftImage().GetGUIPosition(true).ToJsonRect();
                }
                dataCollector.AddTag("BookId", layoutMeasures.Parent.BookId);
                dataCollector.AddTag("Page", pageIndex);
                StartCoroutine(DelayedSend(dataCollector));
                EventManager.TriggerEvent(global::EventManager.Event.OnLayoutFlawDetected);
            }
        }

        /// <summary>
        /// Delays a DC send by one frame, outside of layouting, to avoid excessive debug output while layouting.
        /// </summary>
        private IEnumerator DelayedSend(DataCollector dc)
        {
            yield return null;
            DRASATORRaygun.Send(dc);
        }

        /// <summary>
        /// Finds the first pair of overlapping rects among the image and the laid-out words,
        /// comparing each word with the image and with the words before it. It sends one report and
        /// stops at that pair.
        /// </summary>
        private void CheckOverlappingWords()
        {
            // The capacity allows for every word plus the image entry.
            var wordAreas = new Dictionary<JsonRect, MonoBehaviour>(words.Count + 1);
            // The image rect is seeded first, so any word that overlaps it is reported as
            // colliding with the image.
            if (GetSprite() != null)
            {
                wordAreas.Add(relayoutArea.GetImage().GetGUIPosition(true).ToJsonRect(), image);
            }
            foreach (var word in words)
            {
                var wordRect = word.GetGUIPosition(true).ToJsonRect();
                // Each word is compared only with entries added before it, so every pair is tested
                // once.
                foreach (var other in wordAreas)
                {
                    // Finding the same Word instance already in the map means it appears twice in
                    // the words list. That case is logged as a warning, not reported.
                    if (other.Value == word)
                    {
                        Debug.LogWarning("Duplicate: " + word.WordMeasure.WordRaw, word);
                    }
                    else if (wordRect.Overlaps(other.Key, 0.5f))
                    {
                        var dataCollector = PopulateDataCollector();
                        using (dataCollector.Prefix("Collision"))
                        {
                            using (dataCollector.Prefix("CollidingWord"))
                            {
                                AddWord(dataCollector, word);
                            }

                            using (dataCollector.Prefix("CollidesWith"))
                            {
                                if (other.Value is Word)
                                {
                                    AddWord(dataCollector, other.Value as Word);
                                }
                                else
                                {
                                    dataCollector["ImageRect"] = other;
                                }
                            }
                        }
                        dataCollector.AddTag("BookId", layoutMeasures.Parent.BookId);
                        dataCollector.AddTag("Page", pageIndex);
                        dataCollector.AddTag("Word", word.WordMeasure.WordRaw);
                        dataCollector.Message = $"ValidateLayoutFailed: Words overlapping in layout! Book: {layoutMeasures.Parent.BookId} Page: {pageIndex}";
                        dataCollector.Level = Sentry.SentryLevel.Error;
                        StartCoroutine(DelayedSend(dataCollector));
                        EventManager.TriggerEvent(global::EventManager.Event.OnLayoutFlawDetected);
                        return; //Only report the first overlap
                    }
                }
                // The indexer is used rather than Add, so a word whose rect equals an earlier key
                // replaces that entry instead of throwing.
                wordAreas[wordRect] = word;
            }
        }

        /// <summary>
        /// Builds the shared base report for every flaw. Nested Prefix scopes group the data under
        /// Page, with a Layout part taken from the measured layout and a Unity part taken from the
        /// live components. This lets measured and on-screen positions be compared side by side.
        /// </summary>
        private DataCollector PopulateDataCollector()
        {
            var dataCollector = new DataCollector();
            // Requests a screenshot with the report.
            dataCollector["AddScreenshot"] = true;
            using (dataCollector.Prefix("Page"))
            {
                var hasImage = GetSprite() != null;
                dataCollector["HasImage"] = hasImage;
                dataCollector["PageIndex"] = pageIndex;
                dataCollector["PageRect"] = this.GetGUIPosition(true).ToJsonRect();
                dataCollector["CurrentResolution"] = UnityEngine.Screen.currentResolution.ToString();
                dataCollector["ScreenWidth"] = UnityEngine.Screen.width;
                dataCollector["ScreenHeight"] = UnityEngine.Screen.height;
                // Measured values: the image key, the cached ImageRect (null until StorePageImage
                // fills it) and each WordMeasure under its list position.
                using (dataCollector.Prefix("Layout"))
                {
                    dataCollector["ImageKey"] = layoutMeasures.ImageKey;
                    dataCollector["ImageRect"] = layoutMeasures.ImageRect;
                    using (dataCollector.Prefix("Words"))
                    {
                        for (var i = 0; i < layoutMeasures.Words.Count; i++)
                        {
                            var word = layoutMeasures.Words[i];
                            using (dataCollector.Prefix(i))
                            {
                                AddWord(dataCollector, word);
                            }
                        }
                    }
                }
                // Live values: the image's current GUI rect, recorded only when a sprite is
                // loaded, and each collected Word under its position.
                using (dataCollector.Prefix("Unity"))
                {
                    if (hasImage)
                    {
                        dataCollector["ImageRect"] = image.GetGUIPosition(true).ToJsonRect();
                    }
                    using (dataCollector.Prefix("Words"))
                    {
                        for (var i = 0; i < words.Count; i++)
                        {
                            var word = words[i];
                            using (dataCollector.Prefix(i))
                            {
                                AddWord(dataCollector, word);
                            }
                        }
                    }
                }
            }
            return dataCollector;
        }

        /// <summary>
        /// Records a measured word with the rect the layout planned for it.
        /// </summary>
        private void AddWord(DataCollector dc, WordMeasure word)
        {
            dc["Word"] = word.WordRaw;
            dc["FontSize"] = word.FontSize;
            dc["Rect"] = word.Rect;
        }
        
        /// <summary>
        /// Records a live word with the GUI rect it actually occupies on screen.
        /// </summary>
        private void AddWord(DataCollector dc, Word word)
        {
            dc["UnityRect"] = word.GetGUIPosition(true).ToJsonRect();
            dc["Word"] = word.WordMeasure.WordRaw;
            dc["FontSize"] = word.FontSize;
        }

        /// <summary>
        /// Returns null both when the relayout area has no image and when its image has no sprite
        /// yet, so callers can treat either as "no image loaded".
        /// </summary>
        private Sprite GetSprite()
        {
            var area = relayoutArea.GetImage();
            return area != null ? area.sprite : null;
        }

        /// <summary>
        /// Prepares the page for display and returns the index of the token after the page's last
        /// token. For example, TokenBounds (10, 24) returns 25. ChoiceResolver must be set before
        /// this call, because it is passed to the relayout area here.
        /// </summary>
        public int LoadPageData(
            SytaRen.TransferModel.Book.PageLayout layout,
            IImageResolver imageResolver,
            string language,
            SytaRen.TransferModel.Book.PageLayout previousPage,
            SytaRen.TransferModel.Book.PageLayout nextPage,
            List<IWordHighlighter> wordHighlighters)
        {
            // Called directly so both images are hidden before loading starts, even if Unity has
            // not run Start yet. The isStarted flag keeps a second call from doing anything.
            Start();
            // Both images start fully transparent; SetImage and the TryStore methods change the
            // color once a sprite arrives.
            image.color = new Color(1,1,1,0);
            leftImage.color = new Color(1, 1, 1, 0);
            layoutMeasures = layout;
            // Image callbacks may fire from here on. They read layoutMeasures, which is why it is
            // assigned on the line above.
            LoadTokens(layout, imageResolver, ChoiceResolver, language, previousPage, nextPage, wordHighlighters);
            // Words are appended, not replaced, so the list only holds this page's words if
            // LoadPageData runs once per instance.
            words.AddRange(relayoutArea.GetWords());
            // The half anchors leave room for text or left content; a page with only an image uses
            // the full anchors.
            if (HasMainText() || HasLeftContent())
            {
                ImageContainer.anchorMin = halfMin;
                ImageContainer.anchorMax = halfMax;
            }
            else
            {
                ImageContainer.anchorMin = fullMin;
                ImageContainer.anchorMax = fullMax;
            }
            firstToken = layoutMeasures.TokenBounds.First;
            lastToken = layoutMeasures.TokenBounds.Second;
            // This reads the layout argument, which is the same object as layoutMeasures.
            return layout.TokenBounds.Second + 1;
        }

        /// <summary>
        /// A page without an image key counts as loaded at once; otherwise it waits until the main
        /// sprite has arrived.
        /// </summary>
        public bool IsFullyLoaded()
        {
            return layoutMeasures.ImageKey == null || GetSprite() != null;
        }

        /// <summary>
        /// Re-applies the choice resolver's current state to the choice buttons in the relayout
        /// area.
        /// </summary>
        public void UpdateDynamicElements()
        {
            relayoutArea.UpdateChoiceButtonsState(ChoiceResolver);
        }

        /// <summary>
        /// Looks up a word by its word index, not by its token index. When the index is outside
        /// FirstIndex..LastIndex or no word matches, it sends a report listing every word's token
        /// index, word index, text and raw text. It also logs the message, and then returns the
        /// result anyway, which is null when nothing matched.
        /// </summary>
        public Word GetWord(int index)
        {
            Word word = words.FirstOrDefault(w => w.GetIndex() == index);
            // FirstIndex and LastIndex are computed over indexed words only, so an index can fall
            // inside the range and still match no word.
            if (index < FirstIndex || index > LastIndex || word == null)
            {
                var message = $"GetWord with index {index} is not within {FirstIndex} to {LastIndex}";
                var dc = new DataCollector();
                using (dc.Prefix("Words"))
                {
                    for (int i = 0; i < words.Count; i++)
                    {
                        var wordA = words[i];
                        using (dc.Prefix(i))
                        {
                            dc["TokenIndex"] = wordA.GetTokenIndex();
                            dc["WordIndex"] = wordA.GetIndex();
                            dc["Word"] = wordA.GetText();
                            dc["Raw"] = wordA.GetRawText();
                        }
                    }
                }
                dc.Message = message;
                DRASATORRaygun.Send(dc);
                DRASATORRaygun.HideLogError = 1;
                Debug.LogError(message);
                Debug.Log(words.BuildString("\n"));
            }
            // Callers get null back whenever no word carried the requested index.
            return word;
        }

        public IEnumerable<Word> GetWords()
        {
            return words;
        }

        /// <summary>
        /// The relayout area's words are also checked, so this works before the words list is
        /// filled in LoadPageData.
        /// </summary>
        public bool HasMainText()
        {
            return words.Any(w => w.FontSize == 50) || relayoutArea.GetWords().Any(w => w.FontSize == 50);
        }

        /// <summary>
        /// Reads layoutMeasures, so it is only valid after LoadPageData.
        /// </summary>
        public bool HasLeftContent()
        {
            return layoutMeasures.LeftContentKey != null;
        }

        /// <summary>
        /// Image-load callback for the main image. A null sprite is replaced by the missing-sprite
        /// asset and the method is entered again with that sprite. A destroyed Image component ends
        /// the callback without changes.
        /// </summary>
        private void SetImage(string name, SytaRen.TransferModel.Book.PageLayout page, Image img, Sprite sprite)
        {
            if (sprite != null)
            {
                if (img.IsDestroyed())
                {
                    return;
                }
                img.gameObject.SetActive(true);
                img.SetSprite(sprite, true);
                // Alpha is 1 when the layout already has a cached ImageRect and 0 otherwise.
                img.color = new Color(1, 1, 1, page.ImageRect == null ? 0 : 1);
                // Unity's overloaded equality makes a destroyed component compare equal to null,
                // so a callback that arrives after the page is destroyed skips measuring and
                // validation.
                if (this != null)
                {
                    TryStorePageMainImage(relayoutArea);
                    ValidatePage();
                }
            }
            else
            {
                // The name argument is not read in this method; only the sprite matters.
                SetImage("ASSET:Sprites/missing", page, img, DRASATORUtils.GetMissingSprite());
            }
        }
        
        /// <summary>
        /// Image-load callback for the left image. It follows SetImage, except the image always
        /// starts transparent and the left rect is stored instead of the main one.
        /// </summary>
        private void SetLeftImage(string name, Image img, Sprite sprite)
        {
            if (sprite != null)
            {
                if (img.IsDestroyed())
                {
                    return;
                }
                img.gameObject.SetActive(true);
                img.SetSprite(sprite, true);
                // TryStorePageLeftImage, called just below, turns the image white once its sprite
                // is present.
                img.color = new Color(1, 1, 1, 0);
                if (this != null)
                {
                    TryStorePageLeftImage(relayoutArea);
                    ValidatePage();
                }
            }
            else
            {
                SetLeftImage("ASSET:Sprites/missing", img, DRASATORUtils.GetMissingSprite());
            }
        }

        public SytaRen.TransferModel.Book.PageLayout GetLayoutMeasures()
        {
            return layoutMeasures;
        }

        /// <summary>
        /// Gives the layout to the relayout area, then starts the async image loads that the
        /// content types call for. The resolver callbacks land in SetImage or SetLeftImage, which
        /// measure and validate the page again.
        /// </summary>
        private void LoadTokens(SytaRen.TransferModel.Book.PageLayout layout, IImageResolver imageResolver, IChoiceResolver choiceResolver, string language,
            SytaRen.TransferModel.Book.PageLayout previousPage,
            SytaRen.TransferModel.Book.PageLayout nextPage,
            List<IWordHighlighter> wordHighlighters)
        {
            // The layout must reach the relayout area before any image callback, because those
            // callbacks read its images and words.
            relayoutArea.SetPageLayout(layout, choiceResolver, language, previousPage, nextPage, wordHighlighters);
            switch (layout.ContentType)
            {
                case SlotContentType.Image:
                    // An Image page with a null ImageKey loads nothing, and IsFullyLoaded then
                    // returns true.
                    if (layout.ImageKey != null)
                    {
                        imageResolver.GetImageAsync(layout.ImageKey, (n, s) => SetImage(n, layout,relayoutArea.GetImage(), s));    
                    }
                    break;
                case SlotContentType.TextAndImage:
                    // Left content is loaded only when both ContentKey and LeftContentKey are set;
                    // a TextAndImage left side needs no load here.
                    if (layout.ContentKey != null && layout.LeftContentKey != null)
                    {
                        switch (layout.LeftContentType)
                        {
                            case SlotContentType.Image:
                                if (layout.LeftContentKey != null)
                                {
                                    imageResolver.GetImageAsync(layout.LeftContentKey, (n, s) => SetLeftImage(n, relayoutArea.GetLeftImage(), s));    
                                }
                                break;
                            case SlotContentType.TextAndImage:
                                break;
                            default:
                                // Any left content type other than Image or TextAndImage throws
                                // out of LoadPageData.
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    break;
                // Other content types are logged as a warning and load no image.
                default:
                    Debug.LogWarning($"PageBranching layout.ContentType: {layout.ContentType}");
                    break;
            }
        }

        /// <summary>
        /// Makes the loaded main image visible and caches its rect into the layout. It does nothing
        /// when the image or its sprite is missing, when the layout has no ImageKey, or when
        /// ImageRect is already cached.
        /// </summary>
        private void TryStorePageMainImage(WordReLayoutGroup area)
        {
            var areaImage = area.GetImage();
            if (areaImage == null || areaImage.sprite == null)
            {
                return;
            }
            areaImage.color = Color.white;
            var layout = GetLayoutMeasures();
            // Once ImageRect is set, later Show calls and image callbacks keep the cached value
            // instead of measuring again.
            if (layout != null && !string.IsNullOrEmpty(layout.ImageKey) && layout.ImageRect == null)
            {
                StorePageImage(areaImage, layout, imageContainer, true);
            }
        }

        /// <summary>
        /// The same steps as TryStorePageMainImage, but for the left image, keyed on LeftContentKey
        /// and placed in leftImageContainer.
        /// </summary>
        private void TryStorePageLeftImage(WordReLayoutGroup area)
        {
            var areaImage = area.GetLeftImage();
            if (areaImage == null || areaImage.sprite == null)
            {
                return;
            }

            areaImage.color = Color.white;
            var layout = GetLayoutMeasures();
            // This gate checks the shared layout.ImageRect, the same field the main image fills.
            if (layout != null && !string.IsNullOrEmpty(layout.LeftContentKey) && layout.ImageRect == null)
            {
                // centerPivot is false, so when no size-32 words exist, the left image keeps its
                // pivot.
                StorePageImage(areaImage, layout, leftImageContainer, false);
            }
        }

        /// <summary>
        /// Fits the image into its container around the font-size-32 words, then caches the
        /// resulting GUI rect into layout.ImageRect. The words' joined measured rect forms a band,
        /// and the image either shrinks to leave room for it or has its lower edge raised by half
        /// its height.
        /// </summary>
        private void StorePageImage(Image areaImage, SytaRen.TransferModel.Book.PageLayout layout, RectTransform currentImageContainer, bool centerPivot = true)
        {
            var pageRect = ScreenController.GetGUIPosition(currentImageContainer, true);
            // Only the measured font-size-32 words shape the image. This local list hides the
            // class's words field.
            var words = layout.Words.Where(w => w.FontSize == 32).ToList();
            if (words.Count > 0)
            {
                var rectTransform = areaImage.GetComponent<RectTransform>();
                // When every measured word is size 32, the image's lower anchor drops to the
                // parent's bottom-left corner.
                if (words.Count == layout.Words.Count)
                {
                    rectTransform.anchorMin = Vector2.zero;
                }
                // Starts from the first word's rect and grows it to the union of all size-32 word
                // rects.
                var imageRect = new JsonRect(words.First().Rect);
                foreach (var word in words)
                {
                    imageRect.Join(word.Rect);
                }

                var originalJsonRect = ScreenController.GetGUIPosition(areaImage);
                // Vertical room left in the container beside the image at its current size. For
                // example, container height 800 and image height 600 leave 200.
                var cropSpace = pageRect.height - originalJsonRect.height;
                // When the word band needs more room than is left, the image is scaled down;
                // otherwise only its lower edge moves up.
                if (cropSpace < imageRect.Height)
                {
                    var areaRect = ScreenController.GetGUIPosition(relayoutArea);
                    // The scale is chosen so the image plus the band fill the container height.
                    // For example, with band height 300: (800 − 300) / 600 ≈ 0.833, so a 600×600
                    // image becomes 500×500.
                    var scaleBy = (pageRect.height - imageRect.Height)/ originalJsonRect.height;
                    Vector2 originalSize = originalJsonRect.size;
                    var size = originalSize * scaleBy;
                    Debug.Log(size);
                    rectTransform.anchorMin = Vector2.zero;
                    rectTransform.anchorMax = Vector2.zero;
                    rectTransform.pivot = new Vector2(0,0);
                    rectTransform.sizeDelta = size;
                    // With anchors and pivot at bottom-left, x keeps the old left offset from the
                    // relayout area plus half the lost width, keeping the image centred where it
                    // was (50 in the example). y = 800 − 500 = 300 places its top at the container
                    // height.
                    rectTransform.anchoredPosition = new Vector2(originalJsonRect.xMin - areaRect.xMin + (originalSize.x - size.x) * 0.5f, pageRect.height - size.y);
                }
                else
                {
                    // Raises the lower edge by half the band height, so the image gives up that
                    // much space at its bottom.
                    rectTransform.offsetMin += new Vector2(0,imageRect.Height * 0.5f);
                    rectTransform.pivot = new Vector2(0.5f, 0.5f);
                }

                var guiImageRect = ScreenController.GetGUIPosition(areaImage);
                // The rect is cached only when both sides exceed 0.1, so an image measured before
                // it has a size leaves ImageRect null and is measured again later.
                if (guiImageRect.width > 0.1f && guiImageRect.height > 0.1f)
                {
                    layout.ImageRect = guiImageRect.ToJsonRect(); 
                }
            }
            else
            {
                // The main image gets a centred pivot; the left image, called with false, keeps
                // its own.
                if (centerPivot)
                {
                    var rectTransform = areaImage.GetComponent<RectTransform>();
                    rectTransform.pivot = new Vector2(0.5f, 0.5f);
                }

                var guiImageRect = ScreenController.GetGUIPosition(areaImage);
                if (guiImageRect.width > 0.1f && guiImageRect.height > 0.1f)
                {
                    layout.ImageRect = guiImageRect.ToJsonRect();    
                }
            }
        }

        /// <summary>
        /// Live words collected from the relayout area in LoadPageData; validation, index lookups
        /// and reports all read this list.
        /// </summary>
        private List<Word> words = new List<Word>();

        /// <summary>
        /// Lists every text area the font setters forward to; at present this is only the relayout
        /// area.
        /// </summary>
        private IEnumerable<ITextSettings> GetAllTextAreas()
        {
            return new ITextSettings[]{relayoutArea};
        }

        /// <summary>
        /// The getter reads the relayout area, while the setter writes to every area
        /// GetAllTextAreas returns.
        /// </summary>
        public string Font
        {
            get { return relayoutArea.Font; }
            set { GetAllTextAreas().ForEach(a => a.Font = value);}
        }

        public int FontSize
        {
            get { return relayoutArea.FontSize; }
            set { GetAllTextAreas().ForEach(a => a.FontSize = value); }
        }
        
        public Image Image
        {
            get { return image; }
        }

        public RectTransform ImageContainer
        {
            get { return imageContainer; }
        }

        public IChoiceResolver ChoiceResolver { get; set; }

        /// <summary>
        /// Both FirstIndex and LastIndex return −1 for an empty list and otherwise consider only
        /// words that report HasIndex.
        /// </summary>
        public int FirstIndex
        {
            get { return words.Count == 0 ? -1 : words.Where(w => w.HasIndex()).Min(w => w.GetIndex()); }
        }

        public int LastIndex
        {
            get { return words.Count == 0 ? -1 : words.Where(w => w.HasIndex()).Max(w => w.GetIndex()); }
        }

        /// <summary>
        /// Token bounds cover every collected word, including those without a word index.
        /// </summary>
        public int FirstTokenIndex
        {
            get { return words.Count == 0 ? -1 : words.Min(w => w.GetTokenIndex()); }
        }

        public int LastTokenIndex
        {
            get { return words.Count == 0 ? -1 : words.Max(w => w.GetTokenIndex()); }
        }

        /// <summary>
        /// Makes Start idempotent, because LoadPageData calls it directly and Unity may call it
        /// again.
        /// </summary>
        private bool isStarted = false;
        
        private void Awake()
        {
        }

        /// <summary>
        /// Hides both images once, whichever runs first: the direct call from LoadPageData or
        /// Unity's own call.
        /// </summary>
        private void Start()
        {
            if (!isStarted)
            {
                Awake();
                image.gameObject.SetActive(false);
                leftImage.gameObject.SetActive(false);
                isStarted = true;
            }
        }
        
        /// <summary>
        /// Zenject factory that produces pages from the prefab rather than from a bare component.
        /// </summary>
        public class Factory : IPage.Factory
        {
            public class Custom : IPage.Factory.Custom
            {
                public override IPage Create()
                {
                    // Instantiates the prefab from the Resources path and returns its
                    // PageBranching component, with the Inject-marked properties filled by the
                    // container.
                    return Container.InstantiatePrefabResourceForComponent<PageBranching>(
                        "Instantiate/General/PageBranching");
                }
            }
        }
    }
}

/*
 * Lays out one page of book tokens as measured word rectangles, splitting the text between a main
 * column and a second WordLayoutGroup for the area beside an image. LoadPageData resets both
 * groups. ParseTokens then walks the loader from a start index, sends each word to one area,
 * measures it with WordMeasurer and places it through GotSpaceForWord, GetSpaceForWord and
 * CreateWord. It stops at a page token, at the end of the tokens or on overflow. The main column
 * starts at half width and may widen, re-wrapping its words. FinalizeLayout maps the coordinates
 * into the page rectangle by alignment, and the flags open at each token are kept so the next page
 * can resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using SytaRen.Extensions;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Basic;
using SytaRen.Utilities;
using SytaRen.Utilities.BBCode;
using SytaRen.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using SytaRen.Books;
using SytaRen.Utilities.Ejrbook;

namespace SytaRen
{
    public class WordLayoutGroup : WordLayoutGroupBase
    {
        /// <summary>
        /// Read by FinalizeLayout and CalculateLayout through GetAlignmentOnAxis. LoadPageData sets
        /// upper left for the main column and lower center for the side area.
        /// </summary>
        private TextAnchor TextAlignment;
        
        /// <summary>
        /// Point size passed to every measurement and stored on each word. LoadPageData overwrites
        /// it with 50 for the main group and 32 for the side area, so the serialized value only
        /// holds until a page is loaded.
        /// </summary>
        [SerializeField]
        private int fontSize = 50;

        /// <summary>
        /// Running cursor: layouting_yPos is the top of the current line and layouting_xPos the
        /// right edge of the last placed word, measured from the top left of this group's area with
        /// y growing downwards.
        /// </summary>
        private float layouting_yPos;
        /// <summary>
        /// Line breaks taken since the last reset or re-wrap; GotSpaceForWord compares it with the
        /// number of forced breaks.
        /// </summary>
        private int lineCount;
        private float layouting_xPos;
        
        /// <summary>
        /// Height of the tallest word on the current line; the next line starts this far below
        /// layouting_yPos.
        /// </summary>
        private float layouting_lineHeight;

        private PageLayout layout = null;
        /// <summary>
        /// Fraction of the parent layout width this group may use; GetWidth multiplies by it and
        /// IsHalfPage tests it against 0.5.
        /// </summary>
        private float relativeWidth = 1f;
        /// <summary>
        /// Token indices of words created while a newline was pending; RecalculateLayout and
        /// CalculateLayout break before them even when they would fit on the line.
        /// </summary>
        private HashSet<int> forcesNewline = new HashSet<int>();
        /// <summary>
        /// Pending break set by InsertNewline and consumed by the next CreateWord.
        /// </summary>
        private bool nextOnNewline = false;
        
        /// <summary>
        /// Token index of the page image, or -1 when there is none. The side area gets int.MaxValue
        /// so HasImage is true for it, which makes its overflow checks fail instead of widening.
        /// </summary>
        private int imageTokenIndex = -1;
        /// <summary>
        /// Group for text beside an image; it shares this group's PageLayout and Measurer and is
        /// reused from page to page.
        /// </summary>
        private WordLayoutGroup imageTextArea = null;

        /// <summary>
        /// Words placed in this group, re-sorted by token index after each insert.
        /// </summary>
        private List<WordMeasure> _words = new List<WordMeasure>();
        
        /// <summary>
        /// Position computed by GetSpaceForWord and read by CreateWord for the word just measured.
        /// </summary>
        private JsonVector2 layouting_position = new JsonVector2();

        /// <summary>
        /// Formatting flags, stored as long, that were open before the token at each index.
        /// ParseTokens writes one entry per visited index so LoadPageData can read the flags at the
        /// returned end index.
        /// </summary>
        private Dictionary<int, long> tokenOpenTokens = new Dictionary<int, long>(1024);

        public override List<WordMeasure> GetWords()
        {
            return _words;
        }
        
        /// <summary>
        /// Hides the shared measuring object and parents it under the screen controller, with
        /// ignoreLayout set so Unity layout groups do not position it. It is only moved when it has
        /// no parent, so later calls change nothing.
        /// </summary>
        public override void Initialize()
        {
            if (Measurer.gameObject.transform.parent == null)
            {
                Measurer.gameObject.SetActive(false);
                Measurer.gameObject.transform.parent = ((MonoBehaviour) ScreenController).transform;
                Measurer.SecureComponent<LayoutElement>().ignoreLayout = true;
            }
        }
        
        public override string Font
        {
            get { return (Measurer.Font.name); }
            // Forwards the font to the side area as well, so both groups measure words with the
            // same font.
            set 
            { 
                Measurer?.SetFont(value);

                if (imageTextArea != null)
                {
                    imageTextArea.Font = value;
                }
            }
        }

        public int FontSize
        {
            get => fontSize;
            set => fontSize = value;
        }
        
        /// <summary>
        /// Lays out one page from token startIndex and returns its PageLayout with token bounds,
        /// the flags open at its end, any image key and the finalized words of the area or areas
        /// used. wordIndex is the running word number the page starts at, and startTokens are the
        /// flags already open at startIndex.
        /// </summary>
        public override PageLayout LoadPageData(ITokenLoader loader, IImageResolver imageResolver, IChoiceResolver choiceResolver, int startIndex, int wordIndex, string language, BookLayout bookLayout, Rect guiPosition, BBToken.Tokens startTokens, int pageIndex)
        {
            Debug.Log("WordLayoutGroup LoadPageData1");
            layout = new PageLayout();
            layout.Parent = bookLayout;
            TextAlignment = TextAnchor.UpperLeft;
            FontSize = 50;
            // The side area is set up the same way whether it is new or reused, so a previous
            // page's layout or alignment does not carry over.
            if (imageTextArea == null)
            {
                imageTextArea = new WordLayoutGroup();
                imageTextArea.layout = layout;
                imageTextArea.TextAlignment = TextAnchor.LowerCenter;
                imageTextArea.Font = Font;
                imageTextArea.FontSize = 32;
                imageTextArea.imageTokenIndex = int.MaxValue;
                imageTextArea.Measurer = Measurer;
                imageTextArea.ScreenController = ScreenController;
            }
            else
            {
                imageTextArea.layout = layout;
                imageTextArea.TextAlignment = TextAnchor.LowerCenter;
                imageTextArea.Font = Font;
                imageTextArea.FontSize = 32;
                imageTextArea.imageTokenIndex = int.MaxValue;
                imageTextArea.Measurer = Measurer;
                imageTextArea.ScreenController = ScreenController;
            }
            // Reset sets imageTokenIndex to -1, so the side area's int.MaxValue marker is restored
            // right after it.
            imageTextArea.Reset();
            imageTextArea.imageTokenIndex = int.MaxValue;
            Reset();
            
            // Entries from the previous page are dropped before parsing refills the map.
            tokenOpenTokens.Clear();
            
            // ParseTokens returns the index of the first token not on this page. Every index from
            // startIndex up to the last visited one has an entry, so the lookup below finds the
            // flags the following page starts with.
            int tokenCount = ParseTokens(loader, startIndex, wordIndex, language, startTokens);
            layout.EndTokens = tokenOpenTokens[tokenCount];
            // The page covers tokens startIndex through tokenCount - 1; for example, start 40 and
            // a return of 95 give bounds 40 to 94.
            layout.TokenBounds.Second = tokenCount - 1;
            
            // Parsing ended with the main column still at half width. With an image but no
            // main-column words, the side area takes the whole width; with no image, the main
            // column widens and its words are re-wrapped.
            if (IsHalfPage())
            {
                if (HasImage())
                {
                    if (GetWords().Count == 0)
                    {
                        SetRelativeWidth(1);
                        imageTextArea.SetRelativeWidth(1);
                        imageTextArea.RecalculateLayout();
                    }
                }
                else
                {
                    SetRelativeWidth(1);
                    RecalculateLayout();
                    RecalculateLayout();
                }
            }
            
            // At full width only one of the two areas is finalized, across the whole page
            // rectangle: the side area when there is an image, else the main column. Otherwise the
            // main column gets the left half and the side area starts at
            // LEFT_FROM_CONTENT_FRACTION of the width.
            if (GetRelativeWidth() == 1)
            {
                if (HasImage())
                {
                    imageTextArea.FinalizeLayout(guiPosition);
                    layout.Words.AddRange(imageTextArea.GetWords());
                }
                else
                {
                    FinalizeLayout(guiPosition);
                    layout.Words.AddRange(GetWords());
                }
            }
            else
            {
                Rect wordsRect = guiPosition;
                wordsRect.width *= 0.5f;
                FinalizeLayout(wordsRect);
                layout.Words.AddRange(GetWords());
                
                Rect imageRect = guiPosition;
                // Only xMin moves, so the side area keeps the right edge of guiPosition. With a
                // fraction of 0.6, a width of 1000 and x 0, it spans 600 to 1000.
                imageRect.xMin = guiPosition.xMin + guiPosition.width * LEFT_FROM_CONTENT_FRACTION;
                imageTextArea.FinalizeLayout(imageRect);
                layout.Words.AddRange(imageTextArea.GetWords());
            }

            return layout;
        }

        /// <summary>
        /// Clears words and cursor state and drops any image marker; relativeWidth and
        /// nextOnNewline are left as they are, and ParseTokens sets both widths itself.
        /// </summary>
        private void Reset()
        {
            _words.Clear();
            forcesNewline.Clear();
            layouting_lineHeight = 0;
            layouting_xPos = 0f;
            layouting_yPos = 0f;
            lineCount = 0;
            imageTokenIndex = -1;
        }

        /// <summary>
        /// Walks tokens from startIndex until the loader yields null and returns the index where
        /// the next page should start. Words are placed as they are read, and overflow either cuts
        /// the page after the last word or rolls it back to a sentence boundary.
        /// </summary>
        private int ParseTokens(ITokenLoader loader, int startIndex, int wordIndex, string language, BBToken.Tokens tokens)
        {
            layout.TokenBounds.First = startIndex;
            // The flags open before the first token are the ones passed in.
            tokenOpenTokens[startIndex] = (long)tokens;
            // Each page starts with the main column at half width, leaving room for an image, and
            // the side area at the remaining fraction.
            SetRelativeWidth(0.5f);
            imageTextArea.SetRelativeWidth(1f - LEFT_FROM_CONTENT_FRACTION);
            int nextWordIndex = wordIndex;
            int currentTokenIndex = startIndex;
            WordMeasure lastWord = null;
            // A null from the loader marks the end of the token stream.
            while (loader[currentTokenIndex] is { } token)
            {
                BBToken bbToken = BBToken.Parse(token);
                switch (bbToken?.Name)
                {
                    // Choice images are skipped and take no space.
                    case "choice-img":
                        break;
                    case "page":
                        // A page tag ends this page; the next page begins after it, with the flags
                        // open here.
                        tokenOpenTokens[currentTokenIndex+1] = (long) tokens;
                        return currentTokenIndex+1;
                    case "list":
                    case "h1":
                    case "br":
                        // Newline tags go to whichever area currently receives text, which the
                        // richTextRight flag selects.
                        if ((tokens & BBToken.Tokens.richTextRight) == BBToken.Tokens.richTextRight)
                        {
                            imageTextArea.InsertNewline();
                        }
                        else
                        {
                            InsertNewline();
                        }
                        break;
                    case "img":
                        // Only an opening img tag with a value is used. A second image, or an
                        // image after the main column has widened, cannot share this page, so the
                        // page is cut at the last sentence boundary and the image is read again by
                        // a later page.
                        if (!bbToken.IsClosed)
                        {
                            if (!string.IsNullOrEmpty(bbToken.Value))
                            {
                                try
                                {
                                    if (HasImage() || !IsHalfPage())
                                    {
                                        return TryRollbackToSentence(loader, currentTokenIndex);
  
                                    }
                                    layout.ImageKey = bbToken.Value;
                                    // Recording the index makes HasImage true, which keeps the
                                    // main column at half width and stops overflow from widening
                                    // it.
                                    imageTokenIndex = currentTokenIndex;
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                }
                            }
                            else
                            {
                                Debug.LogWarningFormat("DRASATORBook img token (index={0}) with no value.", currentTokenIndex);
                            }
                        }
                        break;
                    case "*":
                        // A bullet starts on a new line and gets word index -1, so
                        // RemoveLastSentence leaves it out when it counts sentence words.
                        InsertNewline();
                        if (GotSpaceForWord(BULLET_POINT, false, false, currentTokenIndex))
                        {
                            CreateWord(BULLET_POINT, null, currentTokenIndex, -1);
                        }
                        else
                        {
                            // When the bullet does not fit, the page ends right after the last
                            // word placed.
                            return lastWord.TokenIndex+1;
                        }
                        break;
                    
                    default:
                        // Plain text, which has no tag name, and the listed color and approximate
                        // tags are measured and placed as words; other tags only change the flags
                        // below.
                        if (bbToken?.Name == null || bbToken?.Name == "color:#FF0000" || bbToken?.Name == "color:#FF0000" || bbToken?.Name == "color" || bbToken?.Name == "color:#00AA00" || bbToken?.Name == "/color" || bbToken?.Name == "approximate" || bbToken?.Name == "/approximate")
                        {
                            // Bold and strong are both measured as bold.
                            bool isBold = (((tokens & BBToken.Tokens.bold) == BBToken.Tokens.bold) || ((tokens & BBToken.Tokens.strong) == BBToken.Tokens.strong));
                            bool isItalic = ((tokens & BBToken.Tokens.italic) == BBToken.Tokens.italic);

                            // Words flagged richTextRight go to the image side area. When one no
                            // longer fits there, the page ends before it.
                            if ((tokens & BBToken.Tokens.richTextRight) == BBToken.Tokens.richTextRight)
                            {
                                if (!imageTextArea.GotSpaceForWord(token, isBold, isItalic, currentTokenIndex))
                                {
                                    return currentTokenIndex;
                                }
                                lastWord = imageTextArea.CreateWord(token, language, currentTokenIndex, nextWordIndex++, isBold, isItalic);
                            }
                            else
                            {
                                if (GotSpaceForWord(token, isBold, isItalic, currentTokenIndex))
                                {
                                    lastWord = CreateWord(token, language, currentTokenIndex, nextWordIndex++, isBold, isItalic);
                                }
                                else
                                {
                                    // If the word that did not fit continues a sentence already
                                    // begun on this page, the page is cut back to the end of the
                                    // previous sentence. If it starts a new sentence, the page
                                    // ends after the last word placed.
                                    if (SameSentence(loader, startIndex, currentTokenIndex))    
                                    {
                                        return TryRollbackToSentence(loader, currentTokenIndex);
                                    }
                                    else
                                    {
                                        // Only main-column words are trimmed here.
                                        RemoveWordsAboveTokenIndex(lastWord.TokenIndex);
                                        return lastWord.TokenIndex+1;
                                    }
                                }
                            }
                        }
                        break;
                }

                // Flags change after the token is handled, so a tag affects tokens from the next
                // one on, and the entry stored for the next index holds the flags open before it.
                if (bbToken != null)
                {
                    tokens = BBToken.ApplyToken(tokens, bbToken.Name, bbToken.IsClosed);
                }

                currentTokenIndex++;
                tokenOpenTokens[currentTokenIndex] = (long) tokens;
            }

            // End of stream: every token up to here is on this page.
            return currentTokenIndex;
        }
        /// <summary>
        /// Uses the boundary from RemoveLastSentence when it is positive. A result of -1 (no words,
        /// or a single sentence) or of 0 falls back to cutting at the current token, which keeps
        /// every word placed so far.
        /// </summary>
        private int TryRollbackToSentence(ITokenLoader loader, int curTokenIndex)
        {
            int lastTokenIndex = RemoveLastSentence(loader);
            if (lastTokenIndex > 0)
            {
                return lastTokenIndex;
            }
            return curTokenIndex;
        }
        /// <summary>
        /// True when adding the token at endIndex does not change the number of sentences
        /// DrasatorBookUtils.SeparateSentencesBBCode finds in the range from startIndex, meaning
        /// the token continues the last sentence instead of opening a new one.
        /// </summary>
        private bool SameSentence(ITokenLoader loader, int startIndex, int endIndex)
        {
            IEnumerable<IEnumerable<string>> before = DrasatorBookUtils.SeparateSentencesBBCode(loader.GetRange(startIndex, endIndex - 1));
            IEnumerable<IEnumerable<string>> after = DrasatorBookUtils.SeparateSentencesBBCode(loader.GetRange(startIndex, endIndex));
            return before.Count() == after.Count();
        }
        /// <summary>
        /// Removes the trailing sentence from the main column and returns the token index where the
        /// next page should start, or -1 when nothing can be removed.
        /// </summary>
        private int RemoveLastSentence(ITokenLoader loader)
        {
            List<WordMeasure> words = GetWords().ToList();
            // Only words with positive word indices count; bullets carry -1.
            IEnumerable<WordMeasure> wordMeasures = words.Where(w => w.WordIndex > 0);
            if (wordMeasures.Count() == 0)
            {
                return -1;
            }

            IEnumerable<string> sentenceTokens =
                loader.GetRange(wordMeasures.Min(w => w.TokenIndex), wordMeasures.Max(w => w.TokenIndex));
            List<IEnumerable<string>> tokenSentences = DrasatorBookUtils.SeparateSentencesBBCode(sentenceTokens).ToList();

            // With a single sentence there is no earlier boundary to cut at, so nothing is
            // removed.
            if (tokenSentences.Count <= 1)
            {
                return -1;
            }

            // Example: the lowest word index is 10 and the sentences have 4, 3 and 2 entries.
            // Dropping the last sentence leaves 4 + 3 = 7, so the boundary is 10 + 7 - 1 = 16, the
            // word index of the last kept word. Each sentence entry counts as one word index.
            int wordIndexRemovalBoundary =
                wordMeasures.Min(w => w.WordIndex) + tokenSentences.AsEnumerable().Reverse().Skip(1).Sum(l => l.Count()) - 1;

            // Because _words is sorted by token index, this finds the token of the last word at or
            // below the boundary; bullets, which have -1, are excluded.
            int tokenRemovalBoundary = (words.LastOrDefault(w => w.WordIndex > -1 && w.WordIndex <= wordIndexRemovalBoundary))
                .TokenIndex;
            int nextTokenIndex = tokenRemovalBoundary + 1;

            int? minTokenIndex = RemoveWordsAboveTokenIndex(tokenRemovalBoundary);
            // The next page starts at the first removed word's token, or just after the boundary
            // token when no word lay past it.
            return minTokenIndex ?? nextTokenIndex;
        }
        /// <summary>
        /// Drops every word in this group whose token index is greater than the given one and
        /// returns the smallest removed token index, or null if none was removed.
        /// </summary>
        private int? RemoveWordsAboveTokenIndex(int toBeLastTokenIndex)
        {
            List<WordMeasure> allWords = GetWords();
            List<WordMeasure> wordsToRemove = new List<WordMeasure>();
            wordsToRemove.AddRange(allWords.Where(w => w.TokenIndex > toBeLastTokenIndex));
            foreach (var wordMeasure in wordsToRemove)
            {
                _words.Remove(wordMeasure);
            }

            return wordsToRemove.Count > 0?(int?)wordsToRemove.Min(w => w.TokenIndex):null;
        }
        /// <summary>
        /// A newline before the first word of an area is ignored, so an area never starts with an
        /// empty line.
        /// </summary>
        public void InsertNewline()
        {
            if (_words.Count > 0)
            {
                nextOnNewline = true;
            }
        }

        /// <summary>
        /// Measures the word and decides, without changing layout state, whether it can be placed.
        /// It fails only when the word needs a new line that would pass the bottom and the area
        /// cannot widen. That is the case when the area has an image, when it is wider than half,
        /// or when every line break so far was forced, so widening would not save a line.
        /// </summary>
        public bool GotSpaceForWord(string rawWord, bool isBold, bool isItalic, int tokenIndex)
        {
            WordMeasurer.PerformMeasuring(isBold, isItalic, FontSize, rawWord, tokenIndex);
            Vector2 wordSize = WordMeasurer.GetMeasuredPrefSize();

            if (nextOnNewline || layouting_xPos + wordSize.x > GetWidth())
            {
                if (layouting_yPos + layouting_lineHeight + wordSize.y > GetHeight())
                {
                    if (HasImage() || !IsHalfPage())
                    {
                        return false;
                    }
                    if (lineCount == forcesNewline.Count)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Computes layouting_position for the word measured last, so PerformMeasuring must run
        /// first; it may widen the column and re-wrap. CreateWord does not use its result, so
        /// GotSpaceForWord has to be checked beforehand.
        /// </summary>
        public bool GetSpaceForWord()
        {
            Vector2 wordSize = WordMeasurer.GetMeasuredPrefSize();
            if (nextOnNewline || layouting_xPos + wordSize.x > GetWidth())
            {
                layouting_position.Y = layouting_yPos + layouting_lineHeight;
                // lineCount goes up before the overflow test; if the column widens,
                // RecalculateLayout resets and recounts it.
                ++lineCount;
                if (layouting_position.Y + wordSize.y > GetHeight())
                {
                    if (HasImage() || !IsHalfPage())
                    {
                        return false;
                    }

                    // A half-width column without an image widens to full width, and its placed
                    // words are re-wrapped; the word is then tested again against the new cursor.
                    SetRelativeWidth(1);
                    RecalculateLayout();
                    if (nextOnNewline || layouting_xPos + wordSize.x > GetWidth())
                    {
                        // Even after widening, the word starts a new line below the re-wrapped
                        // text, and that line's height begins at this word's height.
                        layouting_position.Y = layouting_yPos + layouting_lineHeight;
                        ++lineCount;
                        layouting_position.X = 0;
                        layouting_lineHeight = wordSize.y;
                        return true;
                    }
                }
                else
                {
                    layouting_position.X = 0;
                    return true;
                }
            }
            // The word continues the current line after the previous word. This is also reached
            // when the word fits on the last line after widening.
            layouting_position.X = layouting_xPos;
            layouting_position.Y = layouting_yPos;
            return true;
        }

        /// <summary>
        /// Places a word at the position GetSpaceForWord computes, records it and advances the
        /// cursor. If the page layout already holds a word for this token index, that word is
        /// returned and nothing is added.
        /// </summary>
        public WordMeasure CreateWord(string rawWord, string language, int tokenIndex, int wordIndex, bool isBold = false, bool isItalic = false)
        {
            WordMeasurer.PerformMeasuring(isBold, isItalic, FontSize, rawWord, tokenIndex);
            GetSpaceForWord();
            var word = layout.Words.FirstOrDefault(w => w.TokenIndex == tokenIndex);
            
            if (word == null)
            {
                if (nextOnNewline)
                {
                    // The token index is kept so later re-wraps also break before this word.
                    forcesNewline.Add(tokenIndex);
                    nextOnNewline = false;
                }

                word = new WordMeasure();
                word.Word = Word.CleanWord(rawWord);
                word.WordRaw = rawWord;
                word.WordIndex = wordIndex;
                word.TokenIndex = tokenIndex;
                word.FontSize = FontSize;
                word.IsBold = isBold;
                word.IsItalic = isItalic;
      
                Vector2 wordSize = WordMeasurer.GetMeasuredPrefSize();
                word.CharacterWidths = WordMeasurer.GetMeasuredWidths();
                word.Rect = new JsonRect(layouting_position.X, layouting_position.Y, wordSize.x, wordSize.y);
                
                layouting_xPos = layouting_position.X + wordSize.x;
                if (layouting_yPos != layouting_position.Y)
                {
                    layouting_yPos = layouting_position.Y;
                    layouting_lineHeight = wordSize.y;
                }
                else
                {
                    if (layouting_lineHeight < wordSize.y)
                    {
                        layouting_lineHeight = wordSize.y;
                    }
                }
                
                _words.Add(word);
                // Keeps _words in token order, which RecalculateLayout, FinalizeLayout and the
                // rollback helpers rely on.
                _words.Sort((w1, w2) => w1.TokenIndex - w2.TokenIndex);
            }
            
            return word;
        }

        public void SetRelativeWidth(float fraction)
        {
            relativeWidth = fraction;
        }

        public float GetRelativeWidth()
        {
            return relativeWidth;
        }
        
        /// <summary>
        /// Re-wraps every placed word from the top at the current width, breaking on overflow or a
        /// forced newline, and leaves the cursor at the end so new words continue after the last
        /// one. Example: with width 500 and words 200, 200 and 150 wide, the third would end at
        /// 550, so it moves to x 0 one line height lower.
        /// </summary>
        private void RecalculateLayout()
        {
            float width = GetWidth();
            float height = GetHeight();
            layouting_yPos = 0f;
            layouting_xPos = 0f;
            lineCount = 0;
            layouting_lineHeight = 0;
            foreach (WordMeasure word in GetWords())
            {
                if (layouting_xPos + word.Rect.Width > width || forcesNewline.Contains(word.TokenIndex))
                {
                    layouting_xPos = 0f;
                    layouting_yPos += layouting_lineHeight;
                    lineCount++;
                    layouting_lineHeight = word.Rect.Height;
                }

                if (layouting_lineHeight < word.Rect.Height)
                {
                    layouting_lineHeight = word.Rect.Height;
                }
                word.Rect.X = layouting_xPos;
                word.Rect.Y = layouting_yPos;
                layouting_xPos = word.Rect.XMax;
            }
        }

        /// <summary>
        /// Converts top-down layout coordinates into contentRect coordinates. x is shifted by
        /// contentRect.xMin, and y is flipped as contentRect.height minus the layout y minus
        /// textHeight. An empty word list leaves nothing to place.
        /// </summary>
        private void FinalizeLayout(Rect contentRect)
        {
            if (_words.Count == 0)
            {
                return;
            }
            
            float ax = GetAlignmentOnAxis(0);
            float ay = GetAlignmentOnAxis(1);

            float alphaY = _words.Max(w => (w.Rect.YMax));
            
            float height = GetHeight();

            // textHeight is zero for top alignment, where ay is 0. For bottom alignment it shifts
            // the block so that its lowest line lands a fixed distance above the bottom of
            // contentRect, however many lines there are.
            float textHeight = ay * (contentRect.height - alphaY + _words.First().Rect.Height - 76.799995f);

            // Left-aligned text needs no per-line offset.
            if (ax == 0)
            {
                foreach (WordMeasure word in _words)
                {
                    word.Rect.Y = contentRect.height - word.Rect.Y - textHeight;
                    word.Rect.X = contentRect.xMin + word.Rect.X;
                }

                return;
            }

            float totalWidth = contentRect.width;
            int lastStart = 0;
            // For centered or right alignment, lines are found by changes in Y, and each finished
            // line is shifted by ax times the space left on its right. For example, width 400, a
            // line ending at 300 and ax 0.5 give an offset of 50.
            float previousLineY = _words[0].Rect.Y;
            float previousLineWidth = _words[0].Rect.X;
            for (int i = 0; i < _words.Count; i++)
            {
                WordMeasure word = _words[i];
                if (word.Rect.Y != previousLineY)
                {
                    // previousLineWidth is the XMax of the line's last word, because words are in
                    // token order.
                    float continuousOffset = ax * (totalWidth - previousLineWidth);

                    for (int j = lastStart; j < i; ++j)
                    {
                        JsonRect rect = _words[j].Rect;
                        rect.X = contentRect.xMin + rect.X + continuousOffset;
                        rect.Y = contentRect.height - rect.Y - textHeight;
                    }
                    lastStart = i;
                }
                previousLineWidth = word.Rect.XMax;
                previousLineY = word.Rect.Y;
            }
            // The last line is never closed inside the loop, so it is shifted here.
            if (previousLineWidth > 0)
            {
                float continuousOffset = ax * (totalWidth - previousLineWidth);

                for (int j = lastStart; j < _words.Count; ++j)
                {
                    JsonRect rect = _words[j].Rect;
                    rect.X = contentRect.xMin + rect.X + continuousOffset;
                    rect.Y = contentRect.height - rect.Y - textHeight;
                }
            }
        }

        /// <summary>
        /// Computes rectangles for the given words, plus an optional extra size, without changing
        /// the words. They are ordered by token index, split into lines on width overflow or forced
        /// newlines, and offset by the alignment fractions; the vertical offset applies only when
        /// the height is positive. The extra element gets a null word in the result.
        /// </summary>
        private List<Tuple<WordMeasure, JsonRect>> CalculateLayout(IEnumerable<WordMeasure> elements, JsonVector2 extraElement = null)
        {
            var rects = new List<Tuple<WordMeasure, JsonRect>>();

            float width = GetWidth();
            float height = GetHeight();

            var wordSizes = elements.OrderBy(w => w.TokenIndex)
                .Select(w => new Tuple<WordMeasure, JsonVector2>(w, w.Rect.Size)).ToList();
            if (extraElement != null)
            {
                wordSizes = wordSizes.Union(new Tuple<WordMeasure, JsonVector2>(null, extraElement)).ToList();
            }

            var lines = new List<List<Tuple<WordMeasure, JsonVector2>>> {new List<Tuple<WordMeasure, JsonVector2>>()};
            foreach (var size in wordSizes.ToList())
            {
                var lastLine = lines.Last();
                if (lastLine.Sum(t => t.Item2.X) + size.Item2.X > width
                    || (size.Item1 != null && forcesNewline.Contains(size.Item1.TokenIndex)))
                {
                    lines.Add(new List<Tuple<WordMeasure, JsonVector2>> {size});
                }
                else
                {
                    lastLine.Add(size);
                }
            }

            float yOffset = 0f;
            if (height > 0)
            {
                // Alignment 0, 0.5 and 1 become cases 0, 1 and 2: the top, centered in the
                // leftover height, or pushed to the bottom.
                switch (Mathf.RoundToInt(GetAlignmentOnAxis(1) * 2))
                {
                    case 0:
                        yOffset = 0f;
                        break;
                    case 1:
                        yOffset = (height - lines.Sum(l => GetLineHeight(l))) / 2;
                        break;
                    case 2:
                        yOffset = height - lines.Sum(l => GetLineHeight(l));
                        break;
                }
            }

            foreach (List<Tuple<WordMeasure, JsonVector2>> line in lines)
            {
                var xOffset = 0f;
                // The same mapping is applied horizontally to each line; for example, a 400-wide
                // line centered in width 600 starts at 100.
                switch (Mathf.RoundToInt(GetAlignmentOnAxis(0) * 2))
                {
                    case 0:
                        xOffset = 0f;
                        break;
                    case 1:
                        xOffset = (width - line.Sum(t => t.Item2.X)) / 2;
                        break;
                    case 2:
                        xOffset = width - line.Sum(t => t.Item2.X);
                        break;
                }

                foreach (var wordSize in line)
                {
                    var size = wordSize.Item2;
                    rects.Add(new Tuple<WordMeasure, JsonRect>(wordSize.Item1,
                        new JsonRect(
                            xOffset,
                            yOffset,
                            size.X,
                            size.Y)));
                    xOffset += size.X;
                }

                yOffset += GetLineHeight(line);
            }

            return rects;
        }

        /// <summary>
        /// Maps the alignment to a fraction along an axis. Axis 0 is horizontal, with left 0,
        /// center 0.5 and right 1; any other axis is vertical, with upper 0, middle 0.5 and lower
        /// 1.
        /// </summary>
        private float GetAlignmentOnAxis(int axis)
        {
            if (axis == 0)
            {
                switch (TextAlignment)
                {
                    case TextAnchor.LowerLeft:
                    case TextAnchor.MiddleLeft:
                    case TextAnchor.UpperLeft:
                        return 0f;
                    case TextAnchor.LowerCenter:
                    case TextAnchor.MiddleCenter:
                    case TextAnchor.UpperCenter:
                        return 0.5f;
                    case TextAnchor.LowerRight:
                    case TextAnchor.MiddleRight:
                    case TextAnchor.UpperRight:
                        return 1f;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(TextAlignment));
                }
            }
            
            switch (TextAlignment)
            {
                case TextAnchor.UpperLeft:
                case TextAnchor.UpperCenter:
                case TextAnchor.UpperRight:
                    return 0f;
                case TextAnchor.MiddleLeft:
                case TextAnchor.MiddleCenter:
                case TextAnchor.MiddleRight:
                    return 0.5f;
                case TextAnchor.LowerLeft:
                case TextAnchor.LowerCenter:
                case TextAnchor.LowerRight:
                    return 1f;
                default:
                    throw new ArgumentOutOfRangeException(nameof(TextAlignment));
            }
        }

        /// <summary>
        /// Height of the tallest element in the line.
        /// </summary>
        private float GetLineHeight(List<Tuple<WordMeasure, JsonVector2>> line)
        {
            return line.Max(t => t.Item2.Y, 0f);
        }
        
        /// <summary>
        /// True once an img token is accepted, and always true for the side area, which carries
        /// int.MaxValue.
        /// </summary>
        private bool HasImage()
        {
            return imageTokenIndex >= 0;
        }

        /// <summary>
        /// A relative width at or below 0.5 counts as half page, which is how the main column
        /// starts in ParseTokens.
        /// </summary>
        public override bool IsHalfPage()
        {
            return GetRelativeWidth() <= 0.5f;
        }
        
        public override bool HasContent() => HasImage();

        /// <summary>
        /// Needs layout to be set by LoadPageData. For example, a parent width of 1200 at 0.5 gives
        /// 600.
        /// </summary>
        public override float GetWidth()
        {
            float textAreaWidth = layout.Parent.GetLayoutWidth();
            float wordGroupWidth = textAreaWidth * GetRelativeWidth(); // np. 50%
            return wordGroupWidth;
        }

        /// <summary>
        /// Height is not scaled, so both areas use the full parent layout height.
        /// </summary>
        public override float GetHeight()
        {
            return layout.Parent.GetLayoutHeight();
        }

        public override float GetLayoutingLineHeight()
        {
            return layouting_lineHeight;
        }

        public override bool HasLeftContent() => false;
        
        public override PageLayout GetPageLayout()
        {
            return layout;
        }
    }
}

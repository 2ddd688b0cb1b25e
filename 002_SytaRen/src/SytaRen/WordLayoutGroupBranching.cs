/*
 * Lays out one book page from a stream of BBCode-style tokens, deciding both where the page ends
 * and where each word sits. LoadPageData resets this group and a second instance of the same class
 * (contentSlotTextArea), which serves as the right-hand content column. ParseTokens then walks the
 * tokens from the start index. It places plain words in one of the two columns, turns an img or
 * choice token into the page's single content slot, and returns the index where the next page must
 * begin. While parsing, tokenOpenTokens records the formatting flags open at each token index so
 * the next page can resume with them, and a word that does not fit makes the page roll back to the
 * last complete sentence where it can. Afterwards the column widths are settled and the measured
 * words and buttons are positioned inside the GUI rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PridaVia.Enum;
using SytaRen.Utilities;
using TMPro;
using SytaRen.Utilities.BBCode;
using SytaRen.Utilities.Extensions;
using SytaRen.Extensions;
using SytaRen.Books;
using UnityEngine.UI;
using Zenject;
using UnityEngine;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Basic;
using SytaRen.Utilities.Ejrbook;
using UnityEngine.Assertions;

namespace SytaRen
{
    public class WordLayoutGroupBranching : WordLayoutGroupBase
    {
        /// <summary>
        /// Vertical gap in layout units between stacked choice buttons, added below each button's
        /// bottom edge when computing the next button's y.
        /// </summary>
        public const int ButtonYSpace = 55;

        [SerializeField]
        int fontSize = 50;
        PageLayout layout = null;
        /// <summary>
        /// Fraction of the parent layout width this column may use. ParseTokens starts the main
        /// column at 0.5, and GetSpaceForWord or LoadPageData can widen it to 1.
        /// </summary>
        float relativeWidth = 1f;
        /// <summary>
        /// Pairs of (token index, number of newlines) recorded by CreateWord for words that follow
        /// explicit line breaks, so re-flowing reproduces those breaks instead of wrapping only by
        /// width.
        /// </summary>
        HashSet<Tuple<int, int>> forcesNewline = new HashSet<Tuple<int, int>>();
        /// <summary>
        /// Line breaks requested by InsertNewline but not yet applied; CreateWord consumes and
        /// clears them.
        /// </summary>
        int newlineCount = 0;
        /// <summary>
        /// Token index of the page's image or choice content, or -1 when there is none. The content
        /// column instance sets it to Int32.MaxValue, so HasContent is true there.
        /// </summary>
        int contentTokenIndex = -1;
        /// <summary>
        /// Token index of a choice whose image is shown on the left side, or -1.
        /// </summary>
        int leftContentTokenIndex = -1;
        /// <summary>
        /// Second instance of this class that lays out RightContent words in the content column; it
        /// is created once and reused across pages.
        /// </summary>
        WordLayoutGroupBranching contentSlotTextArea = null;
        List<WordMeasure> _words = new List<WordMeasure>();

        /// <summary>
        /// Position computed by GetSpaceForWord for the word about to be created; CreateWord reads
        /// it.
        /// </summary>
        JsonVector2 layouting_position = new JsonVector2();
        /// <summary>
        /// Formatting flags in effect at each token index, written as the parser advances and at
        /// every page break, so a page's end flags can be looked up by its end index.
        /// </summary>
        Dictionary<int, long> tokenOpenTokens = new Dictionary<int, long>(1024);
        private ChoiceButtonLayoutGroup _choiceButtonLayoutGroup;
        private TextAnchor TextAlignment;
        /// <summary>
        /// Layout cursor: the top of the current line, the x where the next word would start, and
        /// the tallest word on the line. Together with lineCount these are rebuilt by
        /// RecalculateLayout.
        /// </summary>
        private float layouting_yPos;
        private int lineCount;
        private float layouting_xPos;
        private float layouting_lineHeight;

        /// <summary>
        /// Created on first use and reused for every button; InitButtonMeasure resets it for each
        /// button.
        /// </summary>
        private ChoiceButtonLayoutGroup ChoiceButtonLayoutGroup => _choiceButtonLayoutGroup ??= 
            new ChoiceButtonLayoutGroup(WordMeasurer, this);

        public override List<WordMeasure> GetWords() {
            return _words;
        }

        /// <summary>
        /// The measurer is set up only when it has no parent yet: it is hidden, parented under the
        /// screen controller's transform and excluded from UI layout, so measuring words does not
        /// disturb visible layout. Later calls leave it as it is.
        /// </summary>
        public override void Initialize() {
            if (Measurer.gameObject.transform.parent == null) {
                Measurer.gameObject.SetActive(false);
                Measurer.gameObject.transform.parent = (ScreenController as MonoBehaviour).transform;
                Measurer.SecureComponent<LayoutElement>().ignoreLayout = true;
            }
        }

        public override string Font {
            get => Measurer.Font.name;

            // Setting the font also sets it on the content column, so both columns measure text
            // with the same font.
            set {
                Measurer?.SetFont(value);
                if (contentSlotTextArea != null) {
                    contentSlotTextArea.Font = value;
                }
            }
        }

        public int FontSize {
            get => fontSize;
            set { fontSize = value; }
        }

        /// <summary>
        /// Builds a fresh PageLayout for the page that starts at startIndex and returns it with
        /// token bounds, end formatting flags, content data and positioned words. wordIndex seeds
        /// the running word counter, and startTokens are the flags open at startIndex.
        /// </summary>
        public override PageLayout LoadPageData(
            ITokenLoader loader, 
            IImageResolver imageResolver,
            IChoiceResolver choiceResolver,
            int startIndex, 
            int wordIndex, 
            string language, 
            BookLayout bookLayout, 
            Rect guiPosition, 
            BBToken.Tokens startTokens,
            int pageIndex
        ) {
            layout = new PageLayout();
            layout.Parent = bookLayout;

            // Each page starts with the main column left-aligned, vertically centered and at font
            // size 50.
            TextAlignment = TextAnchor.MiddleLeft;
            FontSize = 50;

            // The content column shares this page layout, measurer and screen controller and is
            // reset before parsing. Its MaxValue content index makes it report content, so it
            // never widens itself when full.
            if (contentSlotTextArea == null) contentSlotTextArea = new WordLayoutGroupBranching();
            contentSlotTextArea.layout = layout;
            contentSlotTextArea.TextAlignment = TextAnchor.LowerCenter;
            contentSlotTextArea.Font = Font;
            contentSlotTextArea.FontSize = 32; // Hard-coded bodyfont size.
            contentSlotTextArea.Reset();
            contentSlotTextArea.contentTokenIndex = Int32.MaxValue;
            contentSlotTextArea.Measurer = Measurer;
            contentSlotTextArea.ScreenController = ScreenController;

            // Both this column and tokenOpenTokens are cleared before ParseTokens, so the
            // EndTokens lookup below only sees this page's indices.
            Reset();
            tokenOpenTokens.Clear();
            int tokenCount = ParseTokens(loader, choiceResolver, startIndex, wordIndex, language, startTokens);
            // When nothing was consumed, the returned index equals startIndex, whose flags were
            // stored first, so the EndTokens lookup still finds an entry.
            if (startIndex == tokenCount) {
                Debug.Log("Empty layout");
            }
            layout.EndTokens = tokenOpenTokens[tokenCount];
            // ParseTokens returns the index where the next page starts, so the last token here is
            // one less. For example, a page starting at 40 that returns 73 covers tokens 40 to 72.
            layout.TokenBounds.Second = tokenCount - 1; // We will go 1 too far.

            // Set-up the relative width depending on if there are contents
            // and if we are using 1 column.
            if (IsHalfPage()) {
                // Parsing leaves the main column at half width unless GetSpaceForWord widened it.
                // With content but no main-column words and no left image, the content column
                // takes the full width. With no content at all, the main column's words are
                // re-flowed at full width.
                if (HasContent()) {
                    if (GetWords().Count == 0 && !HasLeftContent()) {
                        SetRelativeWidth(1f);
                        contentSlotTextArea.SetRelativeWidth(1f);
                        contentSlotTextArea.RecalculateLayout();
                    }
                }
                else {
                    SetRelativeWidth(1f);
                    RecalculateLayout();
                    RecalculateLayout(); // Duplicate.
                }
            }

            // Full width here means only one column was filled: content when HasContent is true,
            // otherwise main-column words.
            if (GetRelativeWidth() == 1f) {
                // Only content.
                if (HasContent()) {
                    contentSlotTextArea.FinalizeLayout(guiPosition);
                    FinalizeButtonsLayout(guiPosition);
                    layout.Words.AddRange(contentSlotTextArea.GetWords());
                }
                // Only words.
                else {
                    FinalizeLayout(guiPosition);
                    layout.Words.AddRange(GetWords());
                }
            }
            // Both.
            else {
                // The main column gets the left half of the rectangle. The content column starts
                // LEFT_FROM_CONTENT_FRACTION of the width from the left edge and keeps the same
                // right edge, and the buttons are positioned in that same area.
                var else_guiPosition = guiPosition;
                else_guiPosition.width = else_guiPosition.width * 0.5f;
                FinalizeLayout(else_guiPosition);
                layout.Words.AddRange(GetWords());

                var contentRect = guiPosition;
                contentRect.xMin = guiPosition.xMin + (guiPosition.width * LEFT_FROM_CONTENT_FRACTION);
                contentSlotTextArea.FinalizeLayout(contentRect);
                FinalizeButtonsLayout(contentRect);
                layout.Words.AddRange(contentSlotTextArea.GetWords());
            }
            return layout;
        }

        /// <summary>
        /// Positions the measured buttons inside the given rectangle, centered, and does nothing
        /// unless the page's content is a non-empty set of buttons.
        /// </summary>
        void FinalizeButtonsLayout(Rect guiPosition) {
            if (layout.ContentType != SlotContentType.Buttons || 
                (layout.Buttons?.Count ?? 0) == 0) return;

            UtilsWordLayout.FinalizeWordsLayout(
                guiPosition, 
                layout.Buttons, 
                TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// Clears the words, recorded forced newlines, cursor and content markers before a new page
        /// is parsed. newlineCount, the relative width and the font size are not touched here.
        /// </summary>
        void Reset() {
            _words.Clear();
            forcesNewline.Clear();
            layouting_lineHeight = 0; 
            layouting_xPos = 0; 
            layouting_yPos = 0;
            lineCount = 0;
            contentTokenIndex = -1;
            leftContentTokenIndex = -1;
        }

        /// <summary>
        /// Returns end token index.
        /// </summary>
        int ParseTokens(
            ITokenLoader loader, 
            IChoiceResolver choiceResolver,
            int startIndex, 
            int wordIndex, 
            string language, 
            BBToken.Tokens tokens
        ) {
            // Reads tokens from startIndex until the loader yields null or a rule ends the page,
            // and returns the index where the next page begins. Both column widths are reset
            // first: the main column to half width, and the content column to the space right of
            // its offset.
            layout.TokenBounds.First = startIndex;
            tokenOpenTokens[startIndex] = (int)tokens;
            SetRelativeWidth(0.5f);
            contentSlotTextArea.SetRelativeWidth(1f - LEFT_FROM_CONTENT_FRACTION);

            WordMeasure _previousWord = null;
            
            // Running word counter seeded from wordIndex. Each plain word and button word takes
            // the next value, while bullets take -1.
            int ignoredWordIndex = wordIndex;
            int tokenIndex = startIndex;
            // Each pass handles one token, then applies it to the formatting flags and stores them
            // for the next index, so every index the loop reaches has an entry in tokenOpenTokens.
            for (var token = loader[tokenIndex]; token != null; token = loader[tokenIndex]) {
                BBToken bbtoken = BBToken.Parse(token);
                // A null parse result or a null name means a plain word, which falls through to
                // the default case.
                switch (bbtoken?.Name) {
                    // choice-img tokens produce no layout; only the flag update after the switch
                    // applies to them.
                    case "choice-img": {
                        break;
                    }
                    // An explicit page break ends this page after the break token. The flags are
                    // stored at that next index here because the return skips the loop's own
                    // bookkeeping.
                    case "page": { 
                        // Will parse tokenIndex on next call.
                        return ForceNewPage(tokenIndex + 1, (int)tokens);
                    }
                    case "list":
                    case "h1":
                    // Line-breaking tags add a pending newline to whichever column the
                    // RightContent flag selects; the break takes effect on the next word placed
                    // there.
                    case "br": {
                        if ((tokens & BBToken.Tokens.RightContent) != 0) {
                            contentSlotTextArea.InsertNewline();
                        }
                        else {
                            InsertNewline();
                        }
                        break;
                    }
                    // An opening img with a value becomes the page's image content only while the
                    // main column is still half width and no content is set. Otherwise the page is
                    // cut at the last sentence boundary so the image starts the next page. Closing
                    // tags, empty values and caught exceptions fall through to the flag update.
                    case "img": {
                        if (bbtoken.IsClosed == false) {
                            if (!string.IsNullOrEmpty(bbtoken.Value)) {
                                try {
                                    if (HasContent() || !IsHalfPage()) {
                                        #region Below are the rules for Buttons xor Image
                                        return TryRollbackToSentence(loader, tokenIndex);
                                        #endregion
                                    }

                                    layout.ContentType = SlotContentType.Image;
                                    layout.ImageKey = bbtoken.Value;
                                    contentTokenIndex = tokenIndex;
                                }
                                catch(Exception e) {
                                    // We have to encapsulate this in try-catch.
                                    Debug.LogException(e);
                                }
                            }
                            #region <img value missing
                            else {
                                Debug.LogWarningFormat("DRASATORBook img token (index={0}) with no value.", tokenIndex);
                            }
                            #endregion
                        }
                        break;
                    }
                    // A bullet requests a new line in the main column and is stored with word
                    // index -1, which keeps it out of sentence rollback. If it does not fit, the
                    // page ends right after the previous word.
                    case "*": {
                        InsertNewline();
                        if (!GotSpaceForWord(BULLET_POINT, false, false, tokenIndex)) {
                            // Returns the next layout starts from bullet-point...
                            return _previousWord.TokenIndex + 1;
                        }
                        CreateWord(BULLET_POINT, null, tokenIndex, -1);

                        break;
                    }
                    #region This is having content.
                    // An opening choice becomes button content. If its selection also has an image
                    // and text or content is already on this page, the page ends before the choice
                    // so it starts the next page. If content already exists or the main column is
                    // no longer half width, the page rolls back to a sentence boundary instead.
                    case "choice": {
                        if (bbtoken.IsClosed == false) {
                            try {
                                var choiceSelect = choiceResolver.GetChoices(bbtoken.Value);
                                string imageKey = choiceSelect?.ImageKey;

                                if (imageKey != null && (_previousWord != null || HasContent())) {
                                    // There's an image too and is is right in the middle of a page.
                                    return ForceNewPage(tokenIndex, (int)tokens);
                                }
                                #region New page with no ImageKey's. Rollback if there was content to be added.
                                else {
                                    #region Below are the rules for Buttons xor Image
                                    if (HasContent() || !IsHalfPage()) {
                                        return TryRollbackToSentence(loader, tokenIndex);
                                    }
                                    #endregion
                                    // Buttons are measured now, and a choice image is recorded as
                                    // left-side content. In this branch the page ends right after
                                    // the choice token.
                                    layout.ContentType = SlotContentType.Buttons;
                                    layout.ContentKey = bbtoken.Value;
                                    MeasureButtonsLayout(choiceSelect, language, ref ignoredWordIndex);
                                    if (imageKey != null) {
                                        layout.LeftContentType = SlotContentType.Image;
                                        layout.LeftContentKey = imageKey;
                                        leftContentTokenIndex = tokenIndex;
                                    }

                                    contentTokenIndex = tokenIndex;
                                    return ForceNewPage(tokenIndex + 1, (int)tokens);
                                }
                                #endregion
                            }
                            catch (Exception e) {
                                // We have to encapsulate this in try-catch.
                                #region Invalid value.
                                Debug.LogException(e);
                                #endregion
                            }
                        }
                        break;
                    }
                    #endregion
                    #region Normal text.
                    default: {
                        // Bold covers both the Bold and the Strong flags.
                        if (bbtoken?.Name == null) {
                            bool isBold = (tokens & BBToken.Tokens.Bold) == BBToken.Tokens.Bold || 
                                          (tokens & BBToken.Tokens.Strong) == BBToken.Tokens.Strong;
                            bool isItalic = (tokens & BBToken.Tokens.Italic) == BBToken.Tokens.Italic;
                            // Words inside RightContent go to the content column. When it is full,
                            // the page ends before this word without any rollback.
                            if ((tokens & BBToken.Tokens.RightContent) != 0) {
                                if (!contentSlotTextArea.GotSpaceForWord(token, isBold, isItalic, tokenIndex)) {
                                    return tokenIndex;
                                }
                                _previousWord = contentSlotTextArea.CreateWord(token, language, tokenIndex, ignoredWordIndex++, isBold, isItalic);
                            }
                            //is there space for word? if not and we're not in content 2nd+ column...
                            else if(GotSpaceForWord(token, isBold, isItalic, tokenIndex)) {
                                _previousWord = CreateWord(token, language, tokenIndex, ignoredWordIndex++, isBold, isItalic);
                            }
                            #region There are no more space on this page and we have only (?) words (and not content).
                            else {
                                #region Below are the rules for one column each side.
                                // Here we decide if we do rollback or do not.
                                if (SameSentence(loader, startIndex, tokenIndex)) {
                                    // If adding this token did not change the number of sentences,
                                    // the word continues an unfinished sentence, so the page is
                                    // cut at the previous sentence end where possible. Otherwise
                                    // the word begins a new sentence, and the page ends cleanly
                                    // after the previous word.
                                    return TryRollbackToSentence(loader, tokenIndex);
                                }
                                // Any words after the previous word are dropped before the page
                                // ends right after it.
                                RemoveWordsAboveTokenIndex(_previousWord.TokenIndex);
                                return _previousWord.TokenIndex + 1; // We have the sentence.
                                #endregion
                            }
                            #endregion
                        }
                        break;
                    }
                    #endregion
                }

                // Tag tokens open or close formatting flags, and the result is stored for the next
                // index before that index is read.
                if (bbtoken != null) {
                    tokens = BBToken.ApplyToken(tokens, bbtoken.Name, bbtoken.IsClosed);
                }
                tokenOpenTokens[++tokenIndex] = (int)tokens;
            }

            return tokenIndex;
        }

        /// <summary>
        /// Measures button rectangles for a choice selection and stores them on the page layout. Up
        /// to four choices stack in one column; more are split into two columns.
        /// </summary>
        void MeasureButtonsLayout(InkBookChoiceSelect choiceSelect, string language, ref int wordIndex) {
            if (choiceSelect == null) return;

            var buttons = new List<ButtonMeasure>();
            ChoiceButtonLayoutGroup.TextAlignment = TextAnchor.MiddleCenter;
            
            var choices = choiceSelect.Choices;
            // Single column: each button starts 55 units below the previous button's bottom edge.
            // For example, a button at y 0 with height 80 puts the next one at y 135.
            if (choices.Count <= 4) {
                // One column.
                ChoiceButtonLayoutGroup.SetRelativeWidth(1f - LEFT_FROM_CONTENT_FRACTION);
                float y = 0;
                for (int i = 0; i < choices.Count; i++) {
                    var choice = choices[i];
                    var choiceMeasure = InitButtonMeasure(choice, ref wordIndex, choiceSelect.Id, "Default", language, isBold: true);
                    UpdateButtonRectByWords(choiceMeasure, y);
                    y = choiceMeasure.Rect.Y + choiceMeasure.Rect.Height + ButtonYSpace;
                    buttons.Add(choiceMeasure);
                }
            }
            else {
                // Two columns.
                ChoiceButtonLayoutGroup.SetRelativeWidth(((1f - LEFT_FROM_CONTENT_FRACTION) / 2) - CONTENT_COLUMN_PADDING_FRACTION);
                // Two columns: even-indexed choices go left and odd-indexed ones go right, each
                // with its own y cursor. After each right-hand button, both cursors are set to the
                // smaller of the two values.
                float y1 = 0, y2 = 0;
                for (int i = 0; i < choices.Count; i++) {
                    var choice = choices[i];
                    var choiceMeasure = InitButtonMeasure(choice, ref wordIndex, choiceSelect.Id, "Default", language, isBold: true);
                    if (i % 2 == 0) {
                        UpdateButtonRectByWords(choiceMeasure, y1);
                        y1 = choiceMeasure.Rect.Y + choiceMeasure.Rect.Height + ButtonYSpace;
                    }
                    else {
                        UpdateButtonRectByWords(choiceMeasure, y2);
                        y2 = choiceMeasure.Rect.Y + choiceMeasure.Rect.Height + ButtonYSpace;
                        if (y1 > y2) y1 = y2;
                        else y2 = y1;
                    }
                    buttons.Add(choiceMeasure);
                }
            }

            layout.Buttons = buttons;
        }

        /// <summary>
        /// Builds a button for one choice. The shared button layout group is reset so the choice
        /// text wraps from its own origin, and each text token that fits is measured as a word.
        /// Token indexes here are positions within the choice text, while wordIndex continues the
        /// page's running counter; tokens that do not fit are left out.
        /// </summary>
        ButtonMeasure InitButtonMeasure(InkBookChoice choice, ref int wordIndex, string choiceId, string styleKey, string language, bool isBold = false, bool isItalic = false) {
            ButtonMeasure buttonMeasure = new ButtonMeasure {
                ContentId = choiceId,
                ContentValue = choice.Index,
                Style = styleKey
            };

            ChoiceButtonLayoutGroup.Reset();
            for (int i = 0; i < choice.TextTokens.Count; i++) {
                string textToken = choice.TextTokens[i];
                if (ChoiceButtonLayoutGroup.GotSpaceForWord(textToken, FontSize, isBold, isItalic, i)) {
                    var word = ChoiceButtonLayoutGroup.CreateWord(textToken, language, i, wordIndex++, FontSize, isBold,
                        isItalic);
                    buttonMeasure.Words.Add(word);
                }
            }

            return buttonMeasure;
        }

        /// <summary>
        /// Gives the button the full width of the button layout group, starting at its leftmost
        /// word, with the given y and a height equal to the lowest word bottom.
        /// </summary>
        private void UpdateButtonRectByWords(ButtonMeasure buttonMeasure, float y) {
            List<JsonRect> rects = buttonMeasure.Words
                .Select(i => i.Rect)
                .ToList();
            float minX = rects.Min(i => i.X);
            float width = ChoiceButtonLayoutGroup.GetWidth();
            float height = rects.Max(i => (i.Y + i.Height));
            buttonMeasure.Rect = new JsonRect(minX, y, width, height);
        }

        /// <summary>
        /// Stores the current flags at the index the next page starts from, where LoadPageData's
        /// EndTokens lookup reads them.
        /// </summary>
        int ForceNewPage(int tokenIndex, long tokens) {
            tokenOpenTokens[tokenIndex] = tokens;
            return tokenIndex;
        }

        /// <summary>
        /// Falls back to breaking at the current token when no earlier sentence end can be found.
        /// </summary>
        int TryRollbackToSentence(ITokenLoader loader, int curTokenIndex) {
            int newTokenIndex = RemoveLastSentence(loader);
            if (newTokenIndex > 0) {
                // Success, word not popped. Continue with a new sentence.
                return newTokenIndex;
            }

            return curTokenIndex;
        }

        /// <summary>
        /// Compares the sentence count of the range ending just before endIndex with that of the
        /// range including it. Equal counts mean the token at endIndex belongs to the sentence
        /// already in progress.
        /// </summary>
        bool SameSentence(ITokenLoader loader, int startIndex, int endIndex) {
            var oldRange = loader.GetRange(startIndex, endIndex - 1);
            var currentRange = loader.GetRange(startIndex, endIndex);
            var oldSentences = oldRange.SeparateSentencesBBCode();
            var currentSentences = currentRange.SeparateSentencesBBCode();
            return oldSentences.Count() == currentSentences.Count();
        }

        /// <summary>
        /// Removes the final, unfinished sentence from the main column and returns the token index
        /// the next page should start at, or -1 when that is not possible. Only words with a word
        /// index above 0 take part, which leaves out bullets.
        /// </summary>
        int RemoveLastSentence(ITokenLoader loader) {
            var currentWords = GetWords().ToList();
            var words = currentWords.Where(w => w.WordIndex > 0);

            if (words.Count() == 0) {
                // Cannot create a split.
                return -1;
            }

            IEnumerable<string> allTokens = loader.GetRange(
                words.Min(w => w.TokenIndex),
                words.Max(w => w.TokenIndex));
            var parsedSentences = allTokens.SeparateSentencesBBCode().ToList();
            // With one sentence or fewer there is no earlier boundary to fall back to.
            if (parsedSentences.Count <= 1) {
                // Too little space for the a current sentence.
                return -1;
            }
            // Word index of the last word of the next-to-last sentence: the first word index plus
            // the lengths of every sentence except the last, minus one. For example, a first index
            // of 10 and sentences of 4, 3 and 5 give 10 + 7 - 1 = 16.
            int wordIndex = words.Min(w => w.WordIndex)
                          + parsedSentences.AsEnumerable().Reverse().Skip(1).Sum(l => l.Count())
                          - 1; // We have added a word (either bullet or last sentence) that was not matching.

            // The last main-column word at or below that index marks the new page end. Words are
            // kept sorted by token index, so LastOrDefault finds the latest such word.
            WordMeasure newWord = currentWords.LastOrDefault(w => w.WordIndex > -1 && w.WordIndex <= wordIndex);
            int tokenIndex = newWord.TokenIndex;
            int newTokenIndex = tokenIndex + 1; // One after end.

            // Returns the lowest removed token index, or one past the kept word when nothing was
            // removed.
            return RemoveWordsAboveTokenIndex(tokenIndex) ?? newTokenIndex;
        }

        /// <summary>
        /// Removes every word whose token index is above the given one. The words are collected
        /// first so the list is not changed while it is enumerated, and the method returns the
        /// lowest removed index, or null if none were removed.
        /// </summary>
        int? RemoveWordsAboveTokenIndex(int toBeLastTokenIndex) {
            var words = GetWords();
            List<WordMeasure> removedWords = new List<WordMeasure>();
            removedWords.AddRange(words.Where(w => w.TokenIndex > toBeLastTokenIndex));
            foreach (var removedWord in removedWords) {
                _words.Remove(removedWord);
            }
            return removedWords.Count > 0 ? 
                (int?) removedWords.Min(w => w.TokenIndex)
                : null;
        }

        /// <summary>
        /// A pending line break is counted only once this column holds a word, so breaks at the top
        /// of a column are dropped.
        /// </summary>
        public void InsertNewline() {
            // Skip if something is wrong.
            if (_words.Count > 0) {
                newlineCount++;
            }
        }

        /// <summary>
        /// Checks whether a word fits without moving the cursor. A word needing a new line fits if
        /// that line, including any pending blank lines, stays within the height. When it does not,
        /// a column with content or at full width reports no space. A half-width column reports no
        /// space only when lineCount equals the number of recorded forced newlines; otherwise it
        /// answers true and GetSpaceForWord widens the column.
        /// </summary>
        public bool GotSpaceForWord(string rawWord, bool isBold, bool isItalic, int tokenIndex) {
            WordMeasurer.PerformMeasuring(isBold, isItalic, FontSize, rawWord, tokenIndex);
            Vector2 prefSize = WordMeasurer.GetMeasuredPrefSize();
            if (newlineCount > 0 || layouting_xPos + prefSize.x > GetWidth()) {
                // NewLine.
                if (layouting_yPos + GetLayoutingLineHeight() + prefSize.y > GetHeight()) {
                    // Force new page.
                    if(HasContent() || !IsHalfPage()) {
                        // Not enough space!
                        return false;
                    }
                    if (lineCount == forcesNewline.Count) {
                        // We'll deal with that when we come to it.
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Computes layouting_position for the next word and advances lineCount by any pending
        /// newlines. On vertical overflow in a half-width column without content, the column is
        /// widened to full width and the existing words are re-flowed before the position is worked
        /// out again.
        /// </summary>
        bool GetSpaceForWord(Vector2 prefSize) {
            if (newlineCount > 0 || layouting_xPos + prefSize.x > GetWidth()) {
                // NewLine.
                layouting_position.Y = layouting_yPos + GetLayoutingLineHeight();
                lineCount += newlineCount;
                if (layouting_position.Y + prefSize.y > GetHeight()) {
                    // Force new page.
                    if(HasContent() || !IsHalfPage()) {
                        // Not enough space!
                        return false;
                    }

                    // Needs two columns on dynamic half-page, even though there are no contents.
                    SetRelativeWidth(1f);
                    // Re-flowing at the new width moves the cursor, so the new-line test below is
                    // repeated against it. If no break is needed, the word continues on the
                    // current line.
                    RecalculateLayout();
                    // Rebiuld this part again.
                    if (newlineCount > 0 || layouting_xPos + prefSize.x > GetWidth()) {
                        layouting_position.Y = layouting_yPos + GetLayoutingLineHeight();
                        lineCount += newlineCount;
                        layouting_position.X = 0;
                        layouting_lineHeight = prefSize.y;
                        return true;
                    }
                }
                else {
                    layouting_position.X = 0;
                    return true;
                }
            }

            // Good to go with this.
            layouting_position.X = layouting_xPos;
            layouting_position.Y = layouting_yPos;

            return true;
        }

        /// <summary>
        /// Measures a word, places it at the position from GetSpaceForWord, advances the cursor and
        /// adds the word to the list, keeping the list sorted by token index.
        /// </summary>
        public WordMeasure CreateWord(string rawWord, string language, int tokenIndex, int wordIndex, bool isBold = false, bool isItalic = false) {
            WordMeasurer.PerformMeasuring(isBold, isItalic, FontSize, rawWord, tokenIndex);

            GetSpaceForWord(WordMeasurer.GetMeasuredPrefSize());
            // A word with the same token index already in the page layout's word list is returned
            // instead of a duplicate being added.
            var r = layout.Words.FirstOrDefault(w => w.TokenIndex == tokenIndex);
            if (r != null) {
                // Happens when the same word is checked again, does not need to recreate it again.
                return r;
            }
            // Pending newlines are recorded against this word's token index so later re-flows
            // start a new line here, and then they are cleared.
            if (newlineCount > 0) {
                forcesNewline.Add(new Tuple<int, int>(tokenIndex, newlineCount));
                newlineCount = 0;
            }

            var newWordMeasure = new WordMeasure();
            newWordMeasure.Word = Word.CleanWord(rawWord);
            newWordMeasure.WordRaw = rawWord;
            newWordMeasure.WordIndex = wordIndex;
            newWordMeasure.TokenIndex = tokenIndex;
            newWordMeasure.FontSize = FontSize;
            newWordMeasure.IsBold = isBold;
            newWordMeasure.IsItalic = isItalic;

            Vector2 prefSize = WordMeasurer.GetMeasuredPrefSize();
            newWordMeasure.CharacterWidths = WordMeasurer.GetMeasuredWidths();

            // Inititally set next layouting position.
            newWordMeasure.Rect = new JsonRect(
                layouting_position.X, layouting_position.Y, prefSize.x, prefSize.y);
            layouting_xPos = layouting_position.X + prefSize.x;
            // Occupation is either extended vertically...
            if (layouting_yPos != layouting_position.Y) {
                // A changed y means the word began a new line, so the line height restarts at this
                // word's height; otherwise the tallest word on the line sets it.
                layouting_yPos = layouting_position.Y;
                layouting_lineHeight = prefSize.y;
            }
            // ...or horizontally.
            else if (layouting_lineHeight < prefSize.y) {
                layouting_lineHeight = prefSize.y;
            }

            _words.Add(newWordMeasure);
            // Sorting keeps the words in token order, which RecalculateLayout and the sentence
            // rollback rely on.
            _words.Sort((w1, w2) => w1.TokenIndex - w2.TokenIndex);

            return newWordMeasure;
        }

        public void SetRelativeWidth(float fraction) {
            this.relativeWidth = fraction;
        }

        public float GetRelativeWidth() {
            return relativeWidth;
        }

        /// <summary>
        /// Re-flows the existing words from the top-left at the current width and rebuilds the
        /// cursor, so words created afterwards continue from the re-flowed end. A forced newline
        /// advances y by the previous line height times its count; for example, a height of 60 and
        /// a count of 2 move down 120.
        /// </summary>
        void RecalculateLayout() {
            float width = GetWidth();
            float height = GetHeight();
            layouting_yPos = 0;
            layouting_xPos = 0;
            lineCount = 0;
            layouting_lineHeight = 0;

            foreach (var w in GetWords()) {
                var forcedNewline = forcesNewline.FirstOrDefault(i => i.Item1 == w.TokenIndex);
                if (layouting_xPos + w.Rect.Width > width || forcedNewline != null) {
                    layouting_xPos = 0;
                    int newLines = forcedNewline?.Item2 ?? 1;
                    layouting_yPos += layouting_lineHeight * newLines;
                    lineCount += newLines;
                    layouting_lineHeight = w.Rect.Height;
                }

                if (layouting_lineHeight < w.Rect.Height) {
                    layouting_lineHeight = w.Rect.Height;
                }

                w.Rect.X = layouting_xPos;
                w.Rect.Y = layouting_yPos;

                layouting_xPos = w.Rect.XMax;
            }
        }

        /// <summary>
        /// Positions the words inside the rectangle using this column's alignment.
        /// </summary>
        void FinalizeLayout(Rect contentRect) {
            UtilsWordLayout.FinalizeWordsLayout(contentRect, _words, TextAlignment);
        }

        /// <summary>
        /// Concatenates the previous page with the next whill making sure the shifting is correct 
        /// and that the next page is placed below the previous.
        /// </summary>
        /// <param name="elements">ALL the elements currently shown on the page.</param>
        /// <param name="extraElement">An extra element NOT in the list of elements that should be placed at the bottom of the page if there is room.</param>
        /// <returns>A combined list with all elemenets and the newly positioned extraElement if possible</returns>
        List<Tuple<WordMeasure, JsonRect>> CalculateLayout(IEnumerable<WordMeasure> elements, JsonVector2 extraElement = null) {
            // Calculate the accuall layout based on the settings. 
            List<Tuple<WordMeasure, JsonRect>> finalLayout = new List<Tuple<WordMeasure, JsonRect>>();
            // Lines are filled greedily in token order. A new line starts when the summed widths
            // would exceed the column width or when a forced newline is recorded for the word; the
            // optional extra element has no word, so it breaks only by width.
            float maxContentWidth = GetWidth();
            float maxContentHeight = GetHeight();
            // This should be faster since linq won't cache the input (which are stored in words, height and width anyway).
            var lineElems = elements
                .OrderBy(w => w.TokenIndex) // Just to make sure...
                .Select(w => new Tuple<WordMeasure, JsonVector2>(w, w.Rect.Size))
                .ToList();

            if (extraElement != null) lineElems = lineElems.Union(new Tuple<WordMeasure, JsonVector2>(null, extraElement)).ToList(); 

            List<List<Tuple<WordMeasure, JsonVector2>>> lines = new List<List<Tuple<WordMeasure, JsonVector2>>>();
            lines.Add(new List<Tuple<WordMeasure, JsonVector2>>());
            // Split the lines based on the width.
            foreach (var lineElem in lineElems.ToList()) {
                
                var line = lines.Last();
                var lineSize = lineElem.Item2;
                // skip the check with a forcedNewline
                if (line.Sum((t) => t.Item2.X) + lineElem.Item2.X > maxContentWidth || lineElem.Item1 != null && (forcesNewline.FirstOrDefault(i => i.Item1 == lineElem.Item1.TokenIndex)) != null) {
                    lines.Add(new List<Tuple<WordMeasure, JsonVector2>>() {lineElem});
                }
                else {
                    line.Add(lineElem);
                }
            }

            float yOffset = 0f;
            // Align the lines on the y axis.
            if (maxContentHeight > 0) {
                // The alignment on an axis is scaled by two and rounded: 0 keeps the start, 1
                // centers the leftover space and 2 pushes everything to the end. For example, a
                // height of 900 with lines totalling 600 gives a y offset of 150 when centered and
                // 300 at the end.
                switch (Mathf.RoundToInt(GetAlignmentOnAxis(1) * 2)) {
                    default:
                    case 0: break;
                    case 1: yOffset = (maxContentHeight - lines.Sum(l => GetLineHeight(l))) / 2f; break;
                    case 2: yOffset = (maxContentHeight - lines.Sum(l => GetLineHeight(l))); break;
                }
            }

            // Align the words in each line and add them to the final layout the the global position tho.
            foreach (var line in lines) {
                // The same rule aligns each line horizontally against its own total width.
                float xOffset = 0f;
                // Align the line on the x axis.
                switch (Mathf.RoundToInt(GetAlignmentOnAxis(0) * 2)) {
                    default:
                    case 0: xOffset = 0; break;
                    case 1: xOffset = (maxContentWidth - line.Sum(t => t.Item2.X)) / 2f; break;
                    case 2: xOffset = (maxContentWidth - line.Sum(t => t.Item2.X)); break;
                }

                // Add the words to the final layout with a correct x and y token.
                foreach (var lineElem in line) {
                    var lineSize = lineElem.Item2;
                    finalLayout.Add(new Tuple<WordMeasure, JsonRect>(lineElem.Item1, new JsonRect(xOffset, yOffset, lineSize.X, lineSize.Y)));
                    xOffset += lineSize.X;
                }

                // Each line moves y down by the height of its tallest element.
                yOffset += GetLineHeight(line);
            }

            return finalLayout;
        }

        float GetAlignmentOnAxis(int axis)
            => UtilsWordLayout.GetAlignmentOnAxis(axis, TextAlignment);

        /// <summary>
        /// A line's height is the height of its tallest element.
        /// </summary>
        float GetLineHeight(List<Tuple<WordMeasure, JsonVector2>> line) {
            return line.Max((t) => t.Item2.Y, 0f);
        }

        /// <summary>
        /// With pending breaks, the current line height is multiplied by their count. For example,
        /// a line height of 60 and two pending breaks reserve 120 before the next word.
        /// </summary>
        public override float GetLayoutingLineHeight() {
            return newlineCount > 0 ? layouting_lineHeight * newlineCount : layouting_lineHeight;
        }

        /// <summary>
        /// Any fraction up to 0.5 counts as a half page; ParseTokens starts the main column at
        /// exactly 0.5.
        /// </summary>
        public override bool IsHalfPage() {
            return GetRelativeWidth() <= 0.5f;
        }

        public override bool HasContent() {
            return contentTokenIndex >= 0;
        }

        public override bool HasLeftContent() {
            return leftContentTokenIndex >= 0;
        }

        /// <summary>
        /// Column width is the parent layout width scaled by the relative fraction, so 1200 at 0.5
        /// gives 600. GetHeight below is not scaled.
        /// </summary>
        public override float GetWidth() {
            float dynamic = layout.Parent.GetLayoutWidth();
            var dynamicWidth = dynamic * GetRelativeWidth();
            return dynamicWidth;
        }

        public override float GetHeight() {
            return layout.Parent.GetLayoutHeight();
        }

        public override PageLayout GetPageLayout() {
            return layout;
        }
    }
}

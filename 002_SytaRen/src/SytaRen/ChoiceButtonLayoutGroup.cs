/*
 * Measures words one at a time and places them in rows, within a width that is a fraction of the
 * parent layout's width and within the parent layout's height. The result is WordMeasure records
 * whose rectangles use a coordinate space where y grows with each new row. Reset starts a pass.
 * GotSpaceForWord asks whether a word would still fit without moving the cursor, and CreateWord
 * measures, places and records the word. The cursor fields carry the current row from one call to
 * the next, and layouting_position holds the spot chosen by GetSpaceForWord until CreateWord reads
 * it.
 */
using SytaRen.Extensions;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Utilities;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace SytaRen
{
    /// <summary>
    /// A layout group that forces a line-split if the width is too small for all words to fit.
    /// </summary>
    public class ChoiceButtonLayoutGroup {

        /// <summary>
        /// The text-alignment / justification, that is set crate words.
        /// </summary>
        public TextAnchor TextAlignment;

        private float layouting_yPos;
        private int lineCount;
        private float relativeWidth = 1f;
        private float layouting_xPos;
        private float layouting_lineHeight;
        /// <summary>
        /// Pairs of (token index, pending newline count), recorded for the word that was placed
        /// right after forced line breaks; cleared on Reset.
        /// </summary>
        private HashSet<System.Tuple<int, int>> forcesNewline = new HashSet<System.Tuple<int, int>>();
        /// <summary>
        /// Pending forced line breaks: when positive, the next word starts a new row and the row
        /// advance is multiplied by this count; CreateWord sets it back to zero once recorded.
        /// </summary>
        private int newlineCount = 0;
        private List<WordMeasure> _words = new List<WordMeasure>();
        /// <summary>
        /// Scratch output of GetSpaceForWord, read by CreateWord straight after the call.
        /// </summary>
        private JsonVector2 layouting_position = new JsonVector2();

        private ILayoutGroup LayoutGroup { get; }
        private WordMeasurerWrapper WordMeasurer { get; }
        private PageLayout Layout => LayoutGroup.GetPageLayout();

        public ChoiceButtonLayoutGroup(WordMeasurerWrapper wordMeasurer, ILayoutGroup layoutGroup) {
            WordMeasurer = wordMeasurer;
            LayoutGroup = layoutGroup;
        }

        private float GetAlignmentOnAxis(int axis) => UtilsWordLayout.GetAlignmentOnAxis(axis, TextAlignment);

        /// <summary>
        /// Resets this layout. Has to be called before starting the layout measuring.
        /// </summary>
        public void Reset() {
            _words.Clear();
            forcesNewline.Clear();
            layouting_lineHeight = 0;
            layouting_xPos = 0;
            layouting_yPos = 0;
            lineCount = 0;
            WordMeasurer.Reset();
        }

        /// <summary>
        /// Measures the word, which overwrites the measurer's state, and returns false only when
        /// the word needs a new row and that row's bottom would pass the height. Example: width
        /// 100, xPos 80 and word width 30 wrap; then yPos 0, line height 20, word height 20 and
        /// height 35 give 40 &gt; 35, so the result is false. No cursor field changes.
        /// </summary>
        public bool GotSpaceForWord(string rawWord, int fontSize, bool isBold, bool isItalic, int tokenIndex) {
            WordMeasurer.PerformMeasuring(isBold, isItalic, fontSize, rawWord, tokenIndex);
            var prefSize = WordMeasurer.GetMeasuredPrefSize();

            if (newlineCount > 0 || layouting_xPos + prefSize.x > GetWidth()) {
                if (layouting_yPos + GetLayoutingLineHeight() + prefSize.y > GetHeight()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Picks the word's top-left into layouting_position: the current cursor if the word fits
        /// on the row, otherwise x 0 on the next row. Returns true on every path, and CreateWord
        /// ignores the value.
        /// </summary>
        private bool GetSpaceForWord(Vector2 prefSize) {
            if (newlineCount > 0 || layouting_xPos + prefSize.x > GetWidth()) {
                layouting_position.Y = layouting_yPos + GetLayoutingLineHeight();
                lineCount += newlineCount;

                // Passing the height does not reject the word: it is still placed at the start of
                // the new row, and the row height restarts from this word's height.
                if (layouting_position.Y + prefSize.y > GetHeight()) {
                    if (newlineCount > 0 || layouting_xPos + prefSize.x > GetWidth()) {
                        layouting_position.Y = layouting_yPos + GetLayoutingLineHeight();
                        lineCount += newlineCount;
                        layouting_position.X = 0;
                        layouting_lineHeight = prefSize.y;
                        return true;
                    }
                } else {
                    layouting_position.X = 0;
                    return true;
                }
            }

            layouting_position.X = layouting_xPos;
            layouting_position.Y = layouting_yPos;

            return true;
        }

        /// <summary>
        /// Positions are computed before the duplicate check, so a repeated token index still
        /// rewrites layouting_position but leaves the cursor and the word list unchanged and
        /// returns the earlier record.
        /// </summary>
        public WordMeasure CreateWord(
            string rawWord, string language, int tokenIndex, int wordIndex,
            int fontSize, bool isBold = false, bool isItalic = false) {
            
            WordMeasurer.PerformMeasuring(isBold, isItalic, fontSize, rawWord, tokenIndex);
            var prefSize = WordMeasurer.GetMeasuredPrefSize();

            GetSpaceForWord(prefSize);

            var existingWord = _words.FirstOrDefault(w => w.TokenIndex == tokenIndex);
            if (existingWord == null) {

                // Pending newlines are tied to the token that follows them, so a later pass can
                // see where forced breaks fell.
                if (newlineCount > 0) {
                    forcesNewline.Add(new System.Tuple<int, int>(tokenIndex, newlineCount));
                    newlineCount = 0;
                }

                var wordMeasured = new WordMeasure();
                wordMeasured.Word = Word.CleanWord(rawWord);
                wordMeasured.WordRaw = rawWord;
                wordMeasured.WordIndex = wordIndex;
                wordMeasured.TokenIndex = tokenIndex;
                wordMeasured.FontSize = fontSize;
                wordMeasured.IsBold = isBold;
                wordMeasured.IsItalic = isItalic;
                // Widths come from the same PerformMeasuring call as prefSize, so both describe
                // the same word and style.
                wordMeasured.CharacterWidths = WordMeasurer.GetMeasuredWidths();
                wordMeasured.Rect = new JsonRect(
                    layouting_position.X,
                    layouting_position.Y,
                    prefSize.x,
                    prefSize.y
                    );

                // The cursor moves to the word's right edge; no gap is added between words here.
                layouting_xPos = layouting_position.X + prefSize.x;

                // A word that opened a new row moves yPos there and sets the row height; otherwise
                // the row grows to its tallest word, e.g. heights 20 then 24 give 24.
                if (layouting_yPos != layouting_position.Y) {
                    layouting_yPos = layouting_position.Y;
                    layouting_lineHeight = prefSize.y;
                } else {
                    if (layouting_lineHeight < prefSize.y)
                        layouting_lineHeight = prefSize.y;
                }

                _words.Add(wordMeasured);
                // Keeps the list in token order even when words are created out of order.
                _words.Sort((w1, w2) => w1.TokenIndex - w2.TokenIndex);
                existingWord = wordMeasured;
            }

            return existingWord;
        }

        /// <summary>
        /// Example: parent width 800 with relative width 0.5 gives 400.
        /// </summary>
        public float GetWidth() {
            float layoutWidth = Layout.Parent.GetLayoutWidth();
            float maxWidth = layoutWidth * GetRelativeWidth();
            return maxWidth;
        }

        private float GetHeight() {
            return Layout.Parent.GetLayoutHeight();
        }

        /// <summary>
        /// Set free width to be used by the layout group. Must be between 0 and 1.
        /// </summary>
        public void SetRelativeWidth(float fraction) {
            // Stored with no range check; GetWidth reads it on each call, so a change affects only
            // words placed afterwards.
            relativeWidth = fraction;
        }

        private float GetRelativeWidth() {
            return relativeWidth;
        }

        private float GetLayoutingLineHeight() {
            // Two pending newlines with a 20-unit row give a 40-unit advance; with none, the plain
            // row height is used.
            return newlineCount > 0 ? layouting_lineHeight * newlineCount : layouting_lineHeight;
        }
    }
}

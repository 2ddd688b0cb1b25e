/*
 * Checks how a book layout numbers words, lines and pages across the whole book, and how it maps
 * points and segments onto word boxes. MakeLayout builds a small two-page layout that the
 * fixation, JSON and session tests also reuse. Changing its words or boxes changes what those
 * tests expect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Extensions;
using Xunit;

namespace SytaRen.Tests.TransferModel
{
    public class BookLayoutTests
    {
        /// <summary>
        /// Page 0: words 0 and 1 on a line at y 100, word 2 on a line at y 80; page 1: word 3.
        /// </summary>
        internal static BookLayout MakeLayout()
        {
            var layout = new BookLayout();
            var page0 = new PageLayout();
            // Each box is x, y, width, height, and the character widths add up to the box width,
            // for example 5 + 5 + 10 = 20 for "Der". Word 3 on page 1 has token 4.
            page0.Words.Add(new WordMeasure("Der", "Der", 0, 0, 20, false, false, new JsonRect(10, 100, 20, 10), new List<float> { 5, 5, 10 }));
            page0.Words.Add(new WordMeasure("var", "var", 1, 1, 20, false, false, new JsonRect(40, 100, 20, 10), new List<float> { 6, 7, 7 }));
            page0.Words.Add(new WordMeasure("engang", "engang,", 2, 2, 20, false, false, new JsonRect(10, 80, 30, 10), new List<float> { 4, 4, 4, 4, 4, 4, 6 }));
            var page1 = new PageLayout();
            page1.Words.Add(new WordMeasure("en", "en", 3, 4, 20, false, false, new JsonRect(10, 100, 20, 10), new List<float> { 10, 10 }));
            layout.AddPageMeasures(0, page0);
            layout.AddPageMeasures(1, page1);
            return layout;
        }

        [Fact]
        public void LookupNumbersWordsLinesAndPagesBookWide()
        {
            var lookup = MakeLayout().Lookup;

            Assert.Equal(new[] { 0, 0, 1, 2 }, lookup.Words.Values.Select(w => w.line));
            Assert.Equal(new[] { 0, 1, 0, 0 }, lookup.Words.Values.Select(w => w.lineIndex));
            Assert.Equal((0, 1, 105f), (lookup.Lines[0].firstWord, lookup.Lines[0].lastWord, lookup.Lines[0].centerY));
            Assert.Equal((2, 2), (lookup.Pages[1].firstLine, lookup.Pages[1].lastLine));
            Assert.Equal(3, lookup.WordTranslation[3]);
        }

        [Fact]
        public void WordPageAndLineAreFoundByWordIndex()
        {
            var layout = MakeLayout();

            Assert.Equal("engang", layout.GetWord(2).Word);
            Assert.Equal(1, layout.GetPage(3));
            Assert.Equal(new[] { 0, 1 }, layout.GetLine(1));
            Assert.Equal(new[] { 1, 0 }, layout.GetLine(2));
            Assert.Equal(new[] { 105f, 85f }, layout.GetLineCenters(0));
            Assert.Equal(1, layout.GetLastPage());
            var wordLayout = layout.GetWordLayout(2);
            Assert.Equal((0, 1, 0), (wordLayout.PageIndex, wordLayout.LineIndex, wordLayout.LinePos));
        }

        [Fact]
        public void UnknownWordAndLineGiveSentinelsOrThrow()
        {
            var layout = MakeLayout();

            Assert.Null(layout.GetWord(99));
            Assert.Equal(-1, layout.GetPage(99));
            Assert.Equal(-1, new BookLayout().GetLastPage());
            Assert.Throws<IndexOutOfRangeException>(() => layout.GetLineCenter(0, 2));
            Assert.Throws<IndexOutOfRangeException>(() => layout.GetLineCenter(0, -1));
        }

        [Fact]
        public void CoordinatesAndCharactersInsideWords()
        {
            var layout = MakeLayout();
            var word = layout.GetWord(0);

            // The vector is a fraction of the word's box. For word 2 at (10, 80, 30, 10), x = 10 +
            // 0.5·30 = 25 and y = 80 + 0.5·10 = 85.
            Assert.Equal(new JsonVector2(25, 85), layout.GetCoordinate(2, new JsonVector2(0.5f, 0.5f)));
            Assert.Equal(new JsonVector2(20, 100), layout.GetCoordinate(0, new JsonVector2(0.5f, 0), 0));
            // "Der" starts at x 10 with widths 5, 5, 10, so character 0 covers 10 to 15 and
            // character 1 covers 15 to 20. x 15 still counts as character 0, and points left of 10
            // or right of 30 give -1.
            Assert.Equal(1, word.GetCharacterIndex(16));
            Assert.Equal(0, word.GetCharacterIndex(15));
            Assert.Equal(-1, word.GetCharacterIndex(9));
            Assert.Equal(-1, word.GetCharacterIndex(31));
            // The point lies 2 units right of the box for "var", which ends at 40 + 20 = 60, yet
            // it still resolves to that word.
            Assert.Equal("var", layout.GetWord(new JsonVector2(62, 104), 0).Word);
        }

        [Fact]
        public void SegmentCrossesOnlyWordsItEntersAndLeaves()
        {
            var layout = MakeLayout();

            var crossed = layout.GetIndicesCrossed(0, new JsonVector2(0, 105), new JsonVector2(70, 105));
            var startsInside = layout.GetIndicesCrossed(0, new JsonVector2(15, 105), new JsonVector2(35, 105));

            Assert.Equal(new[] { 0, 1 }, crossed.Select(c => c.First));
            // Word 0's crossing points are its left and right edges, x 10 and 30, at the segment's
            // height.
            Assert.Equal(new[] { new JsonVector2(10, 105), new JsonVector2(30, 105) }, crossed[0].Second.OrderBy(v => v.X));
            // This segment starts at 15, inside word 0, and ends at 35, short of word 1 at 40, so
            // it both enters and leaves no word.
            Assert.Empty(startsInside);
        }
    }
}

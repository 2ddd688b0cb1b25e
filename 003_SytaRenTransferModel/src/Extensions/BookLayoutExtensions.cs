using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Extensions;
using SytaRen.TransferModel.Utilities;
using SytaRen.Utilities.Extensions;

namespace SytaRen.TransferModel.Extensions
{
    /// <summary>
    /// A set of extensions for manipulating BookLayout object types.
    /// </summary>
    public static class BookLayoutExtensions
    {
        /// <summary>
        /// Retrieves the WordMeasure corresponding to the provided Word Index.
        /// </summary>
        /// <param name="layout">The book layout object used to retrieve the word index from.</param>
        /// <param name="index">The Word index used for lookup.</param>
        /// <returns>The WordMeasure object that has the provided word index as a property.</returns>
        public static WordMeasure GetWord(this BookLayout layout, int index)
        {
            // Searches every page for the word, so each call scans the whole book.
            int page = layout.GetPage(index);
            // Returns null when the word is on no page, since GetPage then gives -1.
            if (layout.data.ContainsKey(page)) return layout.data[page][index];

            return null;
        }

        /// <summary>
        /// Each page has a mapping of word indices to their corresponding {x, y, w, h} rect coordinates.
        /// This allows us to check what page a given word index is on.
        /// </summary>
        /// <param name="layout">The book layout object used to retrieve the word index from.</param>
        /// <param name="wordIndex">The index of the word to find the page for.</param>
        /// <returns>The page containing the word which matches the provided index.</returns>
        public static int GetPage(this BookLayout layout, int wordIndex)
        {
            // FirstOrDefault on a dictionary yields a default pair with a null Value when nothing
            // matches; that null marks a word that was not found.
            KeyValuePair<int, PageLayout> kv = layout.data.FirstOrDefault(kv1 => kv1.Value.AllWords.Any(w => w.WordIndex == wordIndex));
            if (kv.Value != null) return kv.Key;

            return -1;
        }

        /// <summary>
        /// Conveniently retrieves the pagelayout that we want.
        /// </summary>
        /// <param name="layout">The book layout containing the page data.</param>
        /// <param name="page">The value of the page we want to retrieve.</param>
        /// <returns>The page layout corresponding to the page.</returns>
        public static PageLayout GetPageLayout(this BookLayout layout, int page)
        {
            if (layout != null && layout.data.ContainsKey(page))
            {
                return layout.data[page];
            }

            return null;
        }

        /// <summary>
        /// Retrieves the highest page index in this BookLayout object.
        /// </summary>
        /// <param name="layout">The book layout object used to retrieve the page index from.</param>
        /// <returns>The highest page index in this BookLayout object.</returns>
        public static int GetLastPage(this BookLayout layout)
        {
            // Returns -1 for a missing or empty layout, the same sentinel GetPage uses.
            if (layout == null || layout.data == null || layout.data.IsEmpty()) return -1;

            return layout.data.Keys.Max();
        }

        /// <summary>
        /// Retrieves the absolute Y value of the center of a given line on a given page.
        /// </summary>
        /// <param name="layout">The book layout to retrieve the line center from.</param>
        /// <param name="page">The number of the page considered for this line.</param>
        /// <param name="lineNumber">The line on the requested page which we want to find the center of.</param>
        /// <returns>The absolute Y value of the center of a given line on a given page.</returns>
        public static float GetLineCenter(this BookLayout layout, int page, int lineNumber)
        {
            // Out-of-range line numbers throw instead of returning a sentinel.
            if (lineNumber < 0)
                throw new IndexOutOfRangeException($"Index was outside the bounds of the array. Index {lineNumber}");

            float[] lineCenters = layout.GetLineCenters(page);

            if (lineNumber >= lineCenters.Length)
                throw new IndexOutOfRangeException($"Index was outside the bounds of the array. Index {lineNumber} Length {lineCenters.Length}");

            return lineCenters[lineNumber];
        }

        /// <summary>
        /// Retrieves all line centers on the requested page number.
        /// </summary>
        /// <param name="layout">The book layout object defining all pages and words for a given book.</param>
        /// <param name="page">The page number we want to retrieve the line centers for.</param>
        /// <returns>All line centers on the requested page number.</returns>
        public static float[] GetLineCenters(this BookLayout layout, int page)
        {
            // A line's center is the average vertical center of the words clustered into it.
            return layout.ClusterWordsByLine(page).Select(t => t.First).ToArray();
        }

        /// <summary>
        /// Retrieves a list of tuples where each float value corresponds to the average vertical center and each list of word measures corresponds to the words on that line.
        /// </summary>
        /// <param name="layout">The book layout object defining all pages and words for a given book.</param>
        ///<param name="page">The page that we want to cluster words by line for.</param>
        /// <returns>A List of Jsontuples where each float represents the average vertical center of all the words on that line, and each list of word measures is the list of word measures on that line.</returns>
        private static List<JsonTuple<float, List<WordMeasure>>> ClusterWordsByLine(this BookLayout layout, int page)
        {
            // Words are ordered by token index before grouping, so line order and word order on a
            // line follow reading order. Lines are grouped on the top Y cut to an integer, so
            // words whose tops differ by a fraction land on the same line only if they share the
            // same integer part. An unknown page gives a null layout and throws here.
            return layout.GetPageLayout(page).Words
                .OrderBy(w => w.TokenIndex)
                .ClusterBy(w => (int)w.Rect.Y)
                .Select(g => new JsonTuple<float, List<WordMeasure>>(g.Average(w => w.Rect.Center.Y), g.ToList()))
                .ToList();
        }

        /// <summary>
        /// Provides the line and the position on that line of the word with the provided word index.
        /// </summary>
        /// <param name="layout">The book object to retrieve the line from.</param>
        /// <param name="index">The unique index of the word for which we want to find the line for.</param>
        /// <returns>An array containing {lineIndex, indexOnLine}, or null if the word is not found.</returns>
        public static int[] GetLine(this BookLayout layout, int index)
        {
            // An unknown word gives page -1, and null is returned before clustering.
            int page = layout.GetPage(index);
            if (page < 0) return null;

            List<JsonTuple<float, List<WordMeasure>>> clusteredLines = layout.ClusterWordsByLine(page);
            int lineIndex = clusteredLines.IndexOf(l => l.Second.Any(w => w.WordIndex == index));

            if (lineIndex < 0) return null;

            // The returned position counts from the start of the line, not the start of the page.
            int indexOnPage = clusteredLines.Skip(lineIndex).First().Second.IndexOf(w => w.WordIndex == index);
            return new[] { lineIndex, indexOnPage };
        }

        /// <summary>
        /// Retrieves the absolute coordinate of the relative point provided with the defined word index.
        /// </summary>
        /// <param name="layout">The book layout object used to retrieve the word index from.</param>
        /// <param name="index">The Word index used for lookup.</param>
        /// <param name="relative">The relative point on the rectangle we desire the coordinates from. E.g., relative = [0.5, 0.5] = the relative center of any rectangle.</param>
        /// <param name="page">The page number we want to retrieve the coordinates from. Optional.</param>
        /// <returns>The absolute coordinates of the relative point of the rectangle corresponding to the word index.</returns>
        public static JsonVector2 GetCoordinate(this BookLayout layout, int index, JsonVector2 relative, int page = -1)
        {
            // Any negative page means the page is looked up from the word index, which scans every
            // page.
            if (page < 0)
            {
                page = layout.GetPage(index);
            }

            // Throws if the page or the word index is not found.
            JsonRect currWordRect = layout.data[page][index].Rect;
            return currWordRect.RelativeInside(relative.X, relative.Y);
        }

        /// <summary>
        /// Retrieves the word, that is on the provided page, that is nearest to the provided absolute coordinates (globalPoint).
        /// </summary>
        /// <param name="layout">The book layout object used to retrieve the word index from.</param>
        /// <param name="globalPoint">The global point to check the proximity with.</param>
        /// <param name="pageNumber">The number of the page that we want to retrieve the word from. This optimizes the search by minimizing catalogs that we need to search in.</param>
        /// <returns>The nearest word on the page, or null if the page has no words.</returns>
        public static WordMeasure GetWord(this BookLayout layout, JsonVector2 globalPoint, int pageNumber)
        {
            var allWords = layout.data[pageNumber].AllWords;

            if (allWords == null || allWords.IsEmpty()) return null;

            // A point inside several word boxes gives zero distance for each, and the first such
            // word is returned.
            return allWords.MinBy(w => w.Rect.Distance(globalPoint));
        }

        /// <summary>
        /// Retrieves a list of all WordMeasures crossed by the provided line segment and those intersections.
        /// </summary>
        /// <param name="layout">The book layout object from which we want to calculate the intersections.</param>
        /// <param name="page">The page number that we want to retrieve the word from.</param>
        /// <param name="firstGlobal">The first global endpoint of the line segment.</param>
        /// <param name="secondGlobal">The second global endpoint of the line segment.</param>
        /// <returns>A list of the crossed word measures, and a list of both coordinates required to intersect the word.</returns>
        public static List<JsonTuple<int, JsonVector2[]>> GetIndicesCrossed(this BookLayout layout, int page, JsonVector2 firstGlobal, JsonVector2 secondGlobal)
        {
            List<JsonTuple<int, JsonVector2[]>> indicesCrossedWithLerps = new List<JsonTuple<int, JsonVector2[]>>();

            foreach (WordMeasure word in layout.data[page].Words)
            {
                JsonVector2[] intersections = word.Rect.Intersections(firstGlobal, secondGlobal).ToArray();
                // Only segments that enter and leave a word box count; a segment that starts or
                // ends inside the box gives one point and is skipped.
                if (intersections.Length == 2)
                {
                    indicesCrossedWithLerps.Add(new JsonTuple<int, JsonVector2[]>(word.WordIndex, intersections));
                }
            }

            return indicesCrossedWithLerps;
        }

        /// <summary>
        /// Retrieves a WordLayout wrapper object around the provided word index.
        /// </summary>
        /// <param name="layout">The book layout object from which we want to calculate the word layout wrapper.</param>
        /// <param name="index">The index we want to wrap with a WordLayout object.</param>
        /// <returns>A WordLayout object that wraps around the provided index.</returns>
        public static WordLayout GetWordLayout(this BookLayout layout, int index)
        {
            return new WordLayout(layout, index);
        }

        /// <summary>
        /// Retrieves the index of the character corresponding to the provided global point X coordinate, if provided index is the word we are analyzing.
        /// </summary>
        /// <param name="word">The word to check for the character with the X coordinate.</param>
        /// <param name="globalX">The global X coordinate of a point to find the corresponding character index from.</param>
        /// <returns>If this is the word corresponding to the X coordinate of the global point this function will provide the character index this point corresponds to. Otherwise, the function will return -1.</returns>
        public static int GetCharacterIndex(this WordMeasure word, float globalX)
        {
            if (word == null || word.Rect == null || word.CharacterWidths == null) return -1;

            // Character boundaries are built by adding widths from the left edge of the word.
            // Example: Rect.X 100 with widths {5,7} puts the boundaries at 105 and 112, so X 106
            // maps to index 1.
            float totalWidthSoFar = word.Rect.X;
            int charIndex = 0;

            if (globalX < totalWidthSoFar)
                return -1;

            foreach (float charWidth in word.CharacterWidths)
            {
                totalWidthSoFar += charWidth;
                // A point exactly on a boundary belongs to the character on its left.
                if (globalX <= totalWidthSoFar)
                    return charIndex;
                charIndex++;
            }

            // Points past the last character give -1, as do points before the word.
            return -1;
        }
    }
}

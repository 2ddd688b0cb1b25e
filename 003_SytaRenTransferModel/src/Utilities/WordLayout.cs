/*
 * Looks up where one word sits in a book layout: its measure, its page, its line and its place in
 * that line.
 */
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Extensions;

namespace SytaRen.TransferModel.Utilities
{
    public class WordLayout
    {
        public WordMeasure Measure { get; }
        public int PageIndex { get; }
        public int LineIndex { get; }
        public int LinePos { get; }

        public WordLayout(BookLayout layout, int wordIndex)
        {
            Measure = layout.GetWord(wordIndex);
            PageIndex = layout.GetPage(wordIndex);
            // With a negative page the line lookup is skipped, so LineIndex and LinePos stay 0.
            if (PageIndex < 0)
                return;
            // Else:
            int[] lineInfo = layout.GetLine(wordIndex);
            LineIndex = lineInfo[0];
            LinePos = lineInfo[1];
        }
    }
}

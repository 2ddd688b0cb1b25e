using SytaRen.TransferModel.Extensions;
using SytaRen.Utilities.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SytaRen.TransferModel.Book
{
	/// <summary>
	/// Measured word positions for each page of one book version, keyed by page number in data.
	/// </summary>
	public class BookLayout
	{
        /// <summary>
        /// The resolution used when displaying the layout.
        /// </summary>
        [JsonProperty(PropertyName="screen_res")]
        public short[] Resoultion { get; set; }

        /// <summary>
        /// Current layout version.
        /// </summary>
        [JsonProperty(PropertyName = "layout_version")]
        public short LayoutVersion { get; set; }

        [JsonProperty(PropertyName = "book_id")]
        public long BookId { get; set; }

        /// <summary>
        /// The version of the book from which this layout was generated.
        /// </summary>
        [JsonProperty(PropertyName = "book_version")]
        public int BookVersion { get; set; }

        /// <summary>
        /// The name of the font used to generate the layout.
        /// </summary>
        [JsonProperty(PropertyName="font")]
        public string Font { get; set; }

        /// <summary>
        /// Page layout data
        /// </summary>
        [JsonProperty(PropertyName = "pages")]
        public Dictionary<int, PageLayout> data;

        /// <summary>
        /// Built on first use and never rebuilt. A page added through AddPageMeasures after Lookup
        /// was read does not show in the cached table.
        /// </summary>
        [JsonIgnore]
        private BookLayoutLookup _lookup;

        [JsonIgnore]
        public BookLayoutLookup Lookup
        {
            get
            {
                if(_lookup == null)
                {
                    _lookup = new BookLayoutLookup(this);
                }

                return _lookup;
            }
        }

		public BookLayout()
		{
            this.data = new Dictionary<int, PageLayout>();
        }

        /// <summary>
        /// Json.NET honours OnDeserialized. Pages read from JSON get their Parent here, since only
        /// AddPageMeasures sets it otherwise.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            data.Values.ForEach((p) =>
            {
                p.Parent = this;
            });
        }

        public void AddPageMeasures(int page, PageLayout layout)
        {
            // Replaces any existing page with the same number.
            data[page] = layout;
            layout.Parent = this;
        }

        /// <summary>
        /// Size of the page area words are laid out in: the screen resolution less the page margins
        /// the book screen leaves (136.6 left and right, 76.8 above and 130.2 below).
        /// </summary>
        public float GetLayoutWidth()
        {
            return Resoultion[0] - 273f;
        }

        public float GetLayoutHeight()
        {
            return Resoultion[1] - 207f;
        }
	}

    /// <summary>
    /// Used to reference words by their index on the page
    /// </summary>
    public class BookLayoutWordEntry
    {
        /// <summary>
        /// Index in the book-wide word sequence; lineIndex is the position within its line.
        /// </summary>
        public int index = 0;

        public int page;
        public int line;

        public int lineIndex;
        public int layoutIndex;
    }

    public class BookLayoutLineEntry
    {
        public int firstWord;
        public int lastWord;

        public int page;

        public int index;
        /// <summary>
        /// Mean of the word centre Y values on the line.
        /// </summary>
        public float centerY = 0.0f;
    }

    public class BookLayoutPageEntry
    {
        public int firstLine;
        public int lastLine;

        public int index;
    }
    
    /// <summary>
    /// Precalculates a lookup table for layouts to allow for fast lookups.
    /// </summary>
    public class BookLayoutLookup
    {
        BookLayout bookLayout;

        /// <summary>
        /// Maps a layout index to word entries.
        /// </summary>
        public Dictionary<int, BookLayoutWordEntry> Words { get; private set; }

        /// <summary>
        /// Maps a page index to page entries.
        /// </summary>
        public Dictionary<int, BookLayoutPageEntry> Pages { get; private set; }

        /// <summary>
        /// Maps a line index to line entries.
        /// </summary>
        public Dictionary<int, BookLayoutLineEntry> Lines { get; private set; }

        public Dictionary<int, int> WordTranslation { get; private set; }

        /// <summary>
        /// Numbers lines and words across the whole book in the enumeration order of data. It
        /// assumes pages come out in page order.
        /// </summary>
        public BookLayoutLookup(BookLayout bookLayout)
        {
            this.bookLayout = bookLayout;
            Words = new Dictionary<int, BookLayoutWordEntry>();
            Pages = new Dictionary<int, BookLayoutPageEntry>();
            Lines = new Dictionary<int, BookLayoutLineEntry>();
            WordTranslation = new Dictionary<int, int>();

            int lineIndex = 0;
            int wordIndex = 0;

            foreach(var kv in bookLayout.data)
            {
                // Empty pages get no page entry, so Pages may skip page numbers.
                if(kv.Value.Words.Count == 0)
                {
                    continue;
                }

                var pageEntry = new BookLayoutPageEntry() { index = kv.Key, firstLine = lineIndex };

                Pages.Add(pageEntry.index, pageEntry);

                // Reset per page, so the first word of every page starts a new line.
                int lastY = int.MaxValue;
                BookLayoutLineEntry currentLine = null;

                foreach(WordMeasure measure in kv.Value.Words)
                {
                    var y = (int)measure.Rect.Y;

                    // A new line starts only when Y decreases. Words are assumed to come last line
                    // first, with Y falling per line, as in a bottom-up coordinate system. Equal
                    // or larger Y stays on the current line.
                    if (y < lastY)
                    {
                        lastY = y;

                        if (currentLine != null)
                        {
                            // Turns the running sum into a mean. For example, centres 10, 12 and
                            // 14 give 36 / 3 = 12.
                            currentLine.centerY /= (currentLine.lastWord - currentLine.firstWord + 1);
                        }

                        currentLine = new BookLayoutLineEntry() { page = pageEntry.index, index = lineIndex++, firstWord = wordIndex, centerY = 0.0f };

                        Lines.Add(currentLine.index, currentLine);

                        pageEntry.lastLine = currentLine.index;
                    }

                    var wordEntry = new BookLayoutWordEntry() { page = pageEntry.index, line = currentLine.index, index = wordIndex, lineIndex = wordIndex - currentLine.firstWord };

                    wordIndex += 1;

                    // Maps the page's WordIndex to the book-wide index. A repeated WordIndex keeps
                    // the last one.
                    WordTranslation[measure.WordIndex] = wordEntry.index;

                    currentLine.centerY += measure.Rect.Center.Y;

                    this.Words.Add(wordEntry.index, wordEntry);

                    currentLine.lastWord = wordEntry.index;
                }

                // Closes the final line of the page, which the loop itself never averages.
                if (currentLine != null)
                {
                    currentLine.centerY /= (currentLine.lastWord - currentLine.firstWord + 1);
                }
            }
        }
    }
}

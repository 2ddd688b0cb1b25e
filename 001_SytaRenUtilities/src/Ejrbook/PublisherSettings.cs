/*
 * Holds per-publisher rules for reading a book's files: which chapter files count, and which node
 * class names mark text, headers, bold and italic. GetSettings lower-cases the publisher name,
 * returns a cached instance if one exists, and otherwise builds one from a fixed switch of known
 * names. Unknown publishers get null and are not cached. When a predicate is unset, every chapter
 * is real and every class is text, while header, bold and italic checks return false.
 */
using System;
using System.IO;
using System.Linq;

namespace SytaRen.Utilities.Ejrbook
{
    public class PublisherSettings
    {
        public string Publisher { get; private set; }

        private Predicate<string> PredIsRealChapter { get; set; }
        private Predicate<string> PredIsTextClass { get; set; }
        private Predicate<string> PredIsHeaderClass { get; set; }
        private Predicate<string> PredIsBoldClass { get; set; }
        private Predicate<string> PredIsItalicClass { get; set; }

        public bool IsRealChapter(string chapterFilename)
        {
            return PredIsRealChapter == null || PredIsRealChapter(chapterFilename);
        }

        public bool IsTextClass(string nodeClass)
        {
            if (PredIsTextClass == null) return true;
            // The class attribute is split on single spaces, and one matching class is enough.
            // Example: "p body-text" counts as text for gyldendal because "body-text" starts with
            // "body". Once a predicate is set, nodeClass must not be null, since Split is called
            // on it.
            return SplitClass(nodeClass).Any(c => PredIsTextClass(c));
        }

        public bool IsHeaderClass(string nodeClass)
        {
            if (PredIsHeaderClass == null) return false;
            return SplitClass(nodeClass).Any(c => PredIsHeaderClass(c));
        }

        public bool IsBoldClass(string nodeClass)
        {
            if (PredIsBoldClass == null) return false;
            return SplitClass(nodeClass).Any(c => PredIsBoldClass(c));
        }

        public bool IsItalicClass(string nodeClass)
        {
            if (PredIsItalicClass == null) return false;
            return SplitClass(nodeClass).Any(c => PredIsItalicClass(c));
        }

        private string[] SplitClass(string nodeClass)
        {
            return nodeClass.Split(' ');
        }

        /// <summary>
        /// Shared by all callers and keyed by the lower-cased publisher name.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, PublisherSettings> cache
            = new System.Collections.Generic.Dictionary<string, PublisherSettings>();

        public static PublisherSettings GetSettings(string publisher)
        {
            // Lower-casing makes lookup ignore case; the case labels below are all lower case to
            // match.
            publisher = publisher.ToLower();
            if (cache.ContainsKey(publisher))
            {
                return cache[publisher];
            }

            PublisherSettings settings = new PublisherSettings();

            switch (publisher)
            {
                case "lindhardt og ringhof":
                case "forlaget så til hest":
                case "buster nordic a/s":
                case "buster nordic":
                case "simonsen + steen":
                case "forlaget sofort":
                case "tellerup":
                case "tellerup.dk":
                    //Only genererate content from chapters ending in a digit
                    settings.PredIsRealChapter = NumberedChapter;
                    settings.PredIsHeaderClass = s => StartsWithAny(s, "overskrift");
                    break;
                case "gyldendal":
                    // StartsWith here compares case-sensitively, which is why "Brød_" and "brød_"
                    // are both listed.
                    settings.PredIsHeaderClass = s => StartsWithAny(s, "chapter", "h1", "Rubrik-");
                    settings.PredIsTextClass = s => StartsWithAny(s, "body", "Brød_", "brød_", "enstjerne");
                    settings.PredIsBoldClass = s => StartsWithAny(s, "bold");
                    settings.PredIsItalicClass = s => StartsWithAny(s, "italic");
                    break;
                default:
                    // Returns before caching, so each call with an unknown name runs the switch
                    // again.
                    return null;
            }

            // Stores the lower-cased form, not the caller's original spelling.
            settings.Publisher = publisher;
            cache.Add(publisher, settings);
            return settings;
        }

        private static bool StartsWithAny(string target, params string[] toMatch)
        {
            if (target == null) return false;
            return toMatch.Any(t => target.StartsWith(t));
        }

        private static bool NumberedChapter(string filename)
        {
            string onlyName = Path.GetFileNameWithoutExtension(filename);

            // Example: "chapter12.xhtml" has the stem "chapter12", ending in '2', so it is true.
            // "cover.xhtml" gives false.
            return Char.IsDigit(onlyName[onlyName.Length - 1]);
        }
    }
}

/*
 * Reads a linear book from the bytes of a zip archive. Load runs once, guarded by isLoaded. It
 * parses meta.json into ZipBookMeta, then reads the entry named by ContentRef and splits it into
 * tokens. The metadata properties read meta directly, so they need Load to have run first, while
 * chapter and image access call Load themselves. Images are decoded from archive entries into
 * sprites and cached by entry name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Book;
using SytaRen.Utilities.Ejrbook;
using SytaRen.Utilities.Extensions;
using UnityEngine;
using Ionic.Zip;
using Newtonsoft.Json;

namespace SytaRen.Books
{
    public class DrasatorBook : DrasatorBookBase
    {
        public const string FILE_EXTENSION = ".ejrbook";

        private IEnumerable<string> tokens = null;
        private Dictionary<string, Sprite> imageCache = null;
        private byte[] source;
        private ZipFile zip;
        private bool isLoaded = false;

        private ZipBookMeta meta;
        public override string CoverId => meta.CoverRef;
        public override string Creator => meta.Creator;
        public override string Description => meta.Description;
        public override string Publisher => meta.Publisher;
        public override string Subject => "Unknown";
        public override string Title => meta.Title;
        public override string Year => "Unknown";
        public override float Lix => meta.Lix;
        public override int WordCount => meta.WordCount;

        public override PridaVia.Enum.BookReadingFormat ReadingFormat =>
            meta.ReadingFormat;

        /// <summary>
        /// ZipFile.Read runs before the chained constructor. The source field is assigned only
        /// after that constructor finishes, including any Load that loadNow triggers.
        /// </summary>
        public DrasatorBook(byte[] bytes, BookInfo bookInfo,
            bool loadNow = false) : this(ZipFile.Read(new MemoryStream(bytes)), bookInfo, loadNow)
        {
            source = bytes;
        }

        private DrasatorBook(ZipFile zip, BookInfo bookInfo,
            bool loadNow = false) : base(bookInfo)
        {
            this.zip = zip;
            imageCache = new Dictionary<string, Sprite>();

            if (loadNow)
            {
                Load();
            }
        }

        public override void Load()
        {
            // Repeated calls return at once, so callers can invoke Load before every access.
            if (isLoaded) return;

            var metaEntry = zip["meta.json"];
            meta = JsonConvert.DeserializeObject<ZipBookMeta>(global::Books.BookUtils.EntryToString(metaEntry));

            // ContentRef in meta.json names the archive entry that holds the token text.
            var contentEntry = zip[meta.ContentRef];
            var content = global::Books.BookUtils.EntryToString(contentEntry);
            tokens = DrasatorBookUtils.StringToTokens(content);
            isLoaded = true;
        }

        public override int GetChapterCount()
        {
            return 1;
        }

        public override IEnumerable<string> GetChapterTokens(Int32 fromIndex, Int32 toIndex)
        {
            Load();
            // Only chapter 0 exists here. Any other fromIndex returns null, and toIndex is
            // ignored.
            if (fromIndex == 0) return tokens;
            return null;
        }

        public override Int32 GetFirstRealChapter()
        {
            return 0;
        }

        public override Int32 GetLastRealChapter()
        {
            return 0;
        }

        public override Sprite GetImage(string id)
        {
            Load();

            // A null or empty id returns null without touching the archive. A missing entry also
            // returns null and is not cached, so it is looked up again next time.
            if (id == null || id.Length == 0) return null;
            if (!imageCache.ContainsKey(id))
            {
                var imageEntry = zip[id];
                if (imageEntry == null)
                {
                    return default;
                }

                // The 0×0 texture is resized by LoadImage to the decoded image's size. Clamp stops
                // edge pixels from wrapping.
                var texture = new Texture2D(0, 0);

                texture.wrapMode = TextureWrapMode.Clamp;

                texture.LoadImage(global::Books.BookUtils.EntryToBytes(imageEntry));

                // The sprite covers the whole texture, and Vector2.zero places its pivot at the
                // bottom-left corner.
                imageCache.Add(id, Sprite.Create(texture,
                    new Rect(0, 0, texture.width, texture.height), Vector2.zero));
            }

            return imageCache[id];
        }

        public override IEnumerable<string> GetImageIds()
        {
            // Extensions are matched after lowercasing, so ".PNG" counts. The results are entry
            // names, usable as ids for GetImage.
            return zip.Entries.Select(e => e.FileName)
                .Where(f => f.ToLower().EndsWithAny(".png", ".jpg", ".jpeg"));
        }

        public override byte[] GetBytes()
        {
            // Returns the archive bytes given to the public constructor.
            return source;
        }
    }
}

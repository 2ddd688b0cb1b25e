/*
 * Reads an interactive Ink story from the bytes of a zip archive. Load runs once: it parses
 * meta.json into ZipBookMeta, then hands the entry named by ContentRef to SetStory, which builds
 * the Ink Story. GetChapterTokens loads first and then lets InkBookBase advance the story. Members
 * of the base class that use Story without loading, such as IsEnd and MakeChoice, need Load to
 * have run. Images are decoded from archive entries into sprites and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SytaRen.TransferModel.Book;
using SytaRen.Utilities.Ejrbook;
using SytaRen.Utilities.Extensions;
using Ionic.Zip;
using Newtonsoft.Json;
using UnityEngine;

namespace SytaRen.Books
{
    public class InkBook : InkBookBase
    {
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

        public InkBook(byte[] bytes, BookInfo bookInfo,
            bool loadNow = false) : this(ZipFile.Read(new MemoryStream(bytes)), bookInfo, loadNow)
        {
            source = bytes;
        }

        private InkBook(ZipFile zip, BookInfo bookInfo,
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
            // The isLoaded guard makes repeated calls return at once.
            if (isLoaded) return;

            var metaEntry = zip["meta.json"];
            meta = JsonConvert.DeserializeObject<ZipBookMeta>(global::Books.BookUtils.EntryToString(metaEntry));
            // The Ink runtime's Story constructor takes this entry's text as the story content.
            SetStory(global::Books.BookUtils.EntryToString(zip[meta.ContentRef]));
            isLoaded = true;
        }

        public override IEnumerable<string> GetChapterTokens(Int32 fromIndex, Int32 toIndex)
        {
            Load();
            // Load must come first, because the base method reads Story at once.
            return base.GetChapterTokens(fromIndex, toIndex);
        }

        public override Sprite GetImage(string id)
        {
            Load();

            // A null or empty id returns null. A missing entry returns null and is not cached, so
            // it is retried next time.
            if (id == null || id.Length == 0) return null;
            if (!imageCache.ContainsKey(id))
            {
                var imageEntry = zip[id];
                if (imageEntry == null)
                {
                    return default;
                }

                // LoadImage resizes the 0×0 texture to the image's size. Clamp prevents edge
                // wrapping, and the sprite's pivot is its bottom-left corner.
                var texture = new Texture2D(0, 0);

                texture.wrapMode = TextureWrapMode.Clamp;

                texture.LoadImage(global::Books.BookUtils.EntryToBytes(imageEntry));

                imageCache.Add(id, Sprite.Create(texture,
                    new Rect(0, 0, texture.width, texture.height), Vector2.zero));
            }

            return imageCache[id];
        }

        public override IEnumerable<string> GetImageIds()
        {
            // Returns entry names with png, jpg or jpeg extensions, matched after lowercasing, so
            // they can be passed straight back to GetImage.
            return zip.Entries.Select(e => e.FileName)
                .Where(f => f.ToLower().EndsWithAny(".png", ".jpg", ".jpeg"));
        }

        public override byte[] GetBytes()
        {
            return source;
        }
    }
}

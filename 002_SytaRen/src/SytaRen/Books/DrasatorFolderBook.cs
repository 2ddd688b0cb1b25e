/*
 * Reads a linear book from an unpacked folder. The constructor reads meta.json and the content
 * file named by ContentRef, then tokenizes that content, so Load has nothing to do and the
 * metadata properties are usable at once. Images are read from files in the folder, decoded into
 * sprites and cached by id. There is no archive, so GetBytes returns null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Book;
using SytaRen.Utilities.Ejrbook;
using SytaRen.Utilities.Extensions;
using PridaVia.Enum;
using UnityEngine;
using Object = System.Object;
using Newtonsoft.Json;

namespace SytaRen.Books
{
    public class DrasatorFolderBook : DrasatorBookBase
    {
        private IEnumerable<string> tokens = null;
        private Dictionary<string, Sprite> imageCache = null;
        private string folder;
        private ZipBookMeta meta;

        public DrasatorFolderBook(string folderPath, BookInfo bookInfo) : base(bookInfo)
        {
            folder = folderPath;
            imageCache = new Dictionary<string, Sprite>();
            string metaPath = Path.Combine(folderPath, "meta.json");
            // File or JSON errors are thrown from the constructor itself.
            meta = JsonConvert.DeserializeObject<ZipBookMeta>(File.ReadAllText(metaPath));
            string contentPath = Path.Combine(folderPath, meta.ContentRef);
            tokens = DrasatorBookUtils.StringToTokens(File.ReadAllText(contentPath));
        }

        public override string CoverId => meta.CoverRef;
        public override string Creator => meta.Creator;
        public override string Description => meta.Description;
        public override string Publisher => meta.Publisher;
        public override string Subject => "Unknown";
        public override string Title => meta.Title;
        public override string Year => "Unknown";
        public override Single Lix => meta.Lix;
        public override Int32 WordCount => meta.WordCount;
        public override BookReadingFormat ReadingFormat => meta.ReadingFormat;

        public override byte[] GetBytes()
        {
            return null;
        }

        public override int GetChapterCount()
        {
            return 1;
        }

        public override IEnumerable<string> GetChapterTokens(Int32 fromIndex, Int32 toIndex)
        {
            // Only chapter 0 exists. Any other fromIndex gives null, and toIndex is ignored.
            if (fromIndex == 0) return tokens;
            return null;
        }

        public override Int32 GetFirstRealChapter()
        {
            return 0;
        }

        public override Sprite GetImage(string id)
        {
            // No null or empty check is made here. A null id makes ContainsKey throw
            // ArgumentNullException, and an id with no matching file throws from
            // File.ReadAllBytes.
            if (!imageCache.ContainsKey(id))
            {
                var image = File.ReadAllBytes(Path.Combine(folder, id));

                // The 0×0 texture is resized by LoadImage to the image's size. The sprite's pivot
                // is its bottom-left corner.
                var texture = new Texture2D(0, 0);

                texture.wrapMode = TextureWrapMode.Clamp;

                texture.LoadImage(image);

                imageCache.Add(id, Sprite.Create(texture,
                    new Rect(0, 0, texture.width, texture.height), Vector2.zero));
            }

            return imageCache[id];
        }

        public override IEnumerable<string> GetImageIds()
        {
            // Directory.GetFiles returns paths prefixed with the folder, not bare file names. Only
            // top-level files with a png, jpg or jpeg extension are kept, matched
            // case-insensitively.
            return Directory.GetFiles(folder).Where(f => f.ToLower().EndsWithAny(".png", ".jpg", ".jpeg"));
        }

        public override Int32 GetLastRealChapter()
        {
            return 0;
        }

        /// <summary>
        /// The constructor has already loaded everything.
        /// </summary>
        public override void Load()
        {
        }
    }
}

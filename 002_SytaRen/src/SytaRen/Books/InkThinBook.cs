/*
 * Builds an Ink book from story content already in memory. All metadata comes from the BookInfo,
 * and images are resolved remotely through a ServerImageResolver made by the given factory. It
 * reports a single chapter, and the synchronous image and byte accessors throw
 * NotSupportedException, so callers must use GetImageAsync.
 */
using System.Collections.Generic;
using SytaRen.TransferModel.Book;
using PridaVia.Enum;
using UnityEngine;

namespace SytaRen.Books
{
    public class InkThinBook : InkBookBase
    {
        IImageResolver imageResolver;

        public InkThinBook(string content, BookInfo info, ServerImageResolver.Factory imageFactory) : base(info)
        {
            SetStory(content);
            // No layout is passed, so the resolver fetches images by id alone. A null factory
            // leaves imageResolver null, and GetImageAsync then never calls back.
            imageResolver = imageFactory?.Create(info, null);
        }

        public override string Title { get { return Info.Metadata.Title; } }
        public override string Creator { get { return Info.Metadata.Creator; } }
        public override string Year { get { return "Unknown"; } }
        public override string Publisher { get { return Info.Metadata.Publisher; } }
        public override string Description { get { return Info.Metadata.Description; } }
        public override string Subject { get { return "Unknown"; } }
        public override float Lix { get { return Info.Metadata.Lix; } }
        public override int WordCount { get { return Info.Metadata.WordCount; } }
        public override BookReadingFormat ReadingFormat { get { return Info.Metadata.ReadingFormat; } }
        /// <summary>
        /// The cover id is the resolver's cover tag, which GetImageAsync sends to the server's
        /// cover endpoint.
        /// </summary>
        public override string CoverId { get { return ServerImageResolver.COVER_TAG; } }

        List<string> tokens = new List<string>();

        public override int GetChapterCount()
        {
            return 1;
        }
        public override void Load()
        {
        }

        public override byte[] GetBytes()
        {
            throw new System.NotSupportedException();
        }

        public override Sprite GetImage(string id)
        {
            throw new System.NotSupportedException();
        }

        public override IEnumerable<string> GetImageIds()
        {
            throw new System.NotSupportedException();
        }

        public override void GetImageAsync(string key, SpriteDelegate onResponse)
        {
            imageResolver?.GetImageAsync(key, onResponse);
        }
    }
}

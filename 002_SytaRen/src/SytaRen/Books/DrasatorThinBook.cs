/*
 * Builds a linear book from text content that is already fetched, plus its BookInfo. The metadata
 * comes from Info.Metadata, and the cover id is the resolver's fixed cover tag. Images are
 * available only through GetImageAsync, which forwards to a resolver made by the optional factory.
 * GetImage, GetImageIds and GetBytes throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using SytaRen.TransferModel.Book;
using SytaRen.Utilities.Ejrbook;
using PridaVia.Enum;

namespace SytaRen.Books
{
    public class DrasatorThinBook : DrasatorBookBase
    {
        private IEnumerable<string> tokens;
        private IImageResolver imageResolver;

        public DrasatorThinBook(string content, BookInfo info, ServerImageResolver.Factory ImageFactory) : base(info)
        {
            tokens = DrasatorBookUtils.StringToTokens(content);
            // A null factory leaves imageResolver null, and GetImageAsync then does nothing.
            imageResolver = ImageFactory?.Create(info, default(BookLayout));
        }

        public override string Title => Info.Metadata.Title;
        public override string Creator => Info.Metadata.Creator;
        public override string Year => "Unknown";
        public override string Publisher => Info.Metadata.Publisher;
        public override string Description => Info.Metadata.Description;
        public override string Subject => "Unknown";
        public override float Lix => Info.Metadata.Lix;
        public override int WordCount => Info.Metadata.WordCount;
        public override BookReadingFormat ReadingFormat => Info.Metadata.ReadingFormat;
        /// <summary>
        /// GetTitleTokens builds the cover image token from this tag, and the server resolver is
        /// then asked to resolve it.
        /// </summary>
        public override string CoverId => ServerImageResolver.COVER_TAG;

        public override byte[] GetBytes()
        {
            throw new NotSupportedException();
        }

        public override int GetChapterCount()
        {
            return 1;
        }

        public override IEnumerable<string> GetChapterTokens(int fromIndex, int toIndex)
        {
            // Both indices are ignored. Every range returns all tokens, unlike the other Drasator
            // books, which return null for a nonzero start.
            return tokens;
        }

        public override int GetFirstRealChapter()
        {
            return 0;
        }

        public override UnityEngine.Sprite GetImage(string id)
        {
            throw new NotSupportedException();
        }

        public override IEnumerable<string> GetImageIds()
        {
            throw new NotSupportedException();
        }

        public override int GetLastRealChapter()
        {
            return 0;
        }

        public override void Load()
        {
            
        }

        /// <summary>
        /// With no resolver the callback is never invoked, so callers must not wait on it.
        /// </summary>
        public override void GetImageAsync(string key, SpriteDelegate onResponse)
        {
            imageResolver?.GetImageAsync(key, onResponse);
        }
    }
}

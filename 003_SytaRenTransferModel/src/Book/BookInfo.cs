using SytaRen.TransferModel.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SytaRen.TransferModel.Book
{
    /// <summary>
    /// Server record of a book and the user's access to it.
    /// </summary>
    public class BookInfo : IIdentity
    {
        /// <summary>
        /// Unique book ID.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        /// <summary>
        /// Meta data for this book.
        /// </summary>
        [JsonProperty(PropertyName = "meta")]
        public ZipBookMeta Metadata { get; set; }

        /// <summary>
        /// Bundles that this book belongs to. (Book can belong to multiple bundles.)
        /// If null, this means that the book is accessible for all and is not in any
        /// group.
        /// </summary>
        [JsonProperty(PropertyName = "bundles")]
        public List<BookBundle> BookBundles { get; set; }

        /// <summary>
        /// True if the book is available to user right away, false if no access.
        /// </summary>
        [JsonProperty(PropertyName = "access")]
        public bool IsAccessible { get; set; }

        /// <summary>
        /// True if the book is available to user right away, false if no access.
        /// </summary>
        [JsonProperty(PropertyName = "web_access")]
        public bool IsWebAccessible { get; set; }

        /// <summary>
        /// Book file information, used to determine if file version on disk
        /// is out-of-date.
        /// </summary>
        [JsonProperty(PropertyName = "file_version")]
        public int FileVersion { get; set; }

        /// <summary>
        /// Has this book been marked deleted.
        /// </summary>
        [JsonProperty(PropertyName = "deleted")]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// The readability score rounded to a whole number; 0 for a book without metadata.
        /// </summary>
        public int GetLixInt()
        {
            return (int)Math.Round(Metadata?.Lix ?? 0);
        }

        /// <summary>
        /// Share of the book's words of the given word type, in percent; 0 when unknown.
        /// </summary>
        public float GetWordTypePercent(string wordType)
        {
            int count;
            if (Metadata.WordCount <= 0 || Metadata.WordTypeCounts == null || !Metadata.WordTypeCounts.TryGetValue(wordType, out count))
            {
                return 0;
            }
            return 100f * count / Metadata.WordCount;
        }

        /// <summary>
        /// Equality and hashing use only Id, so two copies with different metadata are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.IdentityEquals(obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}

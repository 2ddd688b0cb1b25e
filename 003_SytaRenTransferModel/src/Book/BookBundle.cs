using Newtonsoft.Json;

namespace SytaRen.TransferModel.Book
{
    /// <summary>
    /// A named group of books; SortOrder gives its place in a returned list.
    /// </summary>
    public class BookBundle : IIdentity
    {
        /// <summary>
        /// Unique ID for this bundle.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }

        /// <summary>
        /// Used to identify this bundle; if list is returned, usually
        /// descriptive of all within this returned list.
        /// 
        /// The name is a string label for group of books, use for example "Class A", "Free books" "Etc".
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// If a list is returned, then this describes the order.
        /// </summary>
        [JsonProperty(PropertyName = "order")]
        public long SortOrder { get; set; }
    }
}

using Newtonsoft.Json;

namespace SytaRen.TransferModel.Meta
{
    /// <summary>
    /// An error answer from the server: an OAuth style "error" text with its description, and
    /// the server's own code where it sends one.
    /// </summary>
    public class RequestError
    {
        public enum ErrorType
        {
            None = 0,
            Unknown = 1,
            InvalidGrant = 2,
            ResultProcessing = 3,
            InvalidUserName = 4,
            InvalidEmail = 5,
            InvalidDisplayName = 6,
            InvalidPassword = 7,
            DuplicateEmail = 8
        }

        [JsonProperty(PropertyName = "code")]
        public ErrorType Code { get; set; }

        [JsonProperty(PropertyName = "error")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "error_description")]
        public string Description { get; set; }
    }
}

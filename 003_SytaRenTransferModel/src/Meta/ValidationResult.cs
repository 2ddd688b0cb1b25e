using Newtonsoft.Json;

namespace SytaRen.TransferModel.Meta
{
    /// <summary>
    /// The server's answer to a validation question, e.g. whether a user name is free.
    /// </summary>
    public class ValidationResult
    {
        [JsonProperty(PropertyName = "result")]
        public bool Result { get; set; }
    }
}

using System.Collections.Generic;

namespace SytaRen.TransferModel.User
{
    /// <summary>
    /// With no JsonProperty names here, JSON uses the property names as written.
    /// </summary>
    public class UserDuplication
    {
        public long OriginalUserId { get; set; }
        public long DuplicatedUserId { get; set; }

        /// <summary>
        /// Key: [Original Id] | Value: [Copy Id]
        /// </summary>
        public Dictionary<long, long> DuplicatedSessions { get; set; }
    }
}

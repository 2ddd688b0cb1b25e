using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SytaRen.TransferModel.Extensions;

namespace SytaRen.TransferModel.Session
{
    /// <summary>
    /// Beschreibt die verschiedenen Arten von Attentions.
    /// </summary>
    public class AttentionType : IIdentity
    {
        /// <summary>
        /// These Ids are the keys used in SessionData.Attentions and in Attention.TypeId.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public long Id { get; set; }
        
        [JsonProperty(PropertyName = "active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the key of the name in the human-readable representation this attention type.
        /// </summary>
        [JsonProperty(PropertyName = "key")]
        public string NameKey { get; set; }

        /// <summary>
        /// Equality goes by Id, matching the hash code below.
        /// </summary>
        public override bool Equals (object obj)
        {
            return this.IdentityEquals(obj);
        }

        public override int GetHashCode ()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Filled on first use and then shared; it is not guarded against two threads filling it at
        /// once.
        /// </summary>
        private static IEnumerable<AttentionType> attTypes;
        /// <summary>
        /// Gets an <see cref="System.Collections.Generic.IEnumerable{T}"/> with all available attention types.
        /// </summary>
        /// <returns>All attention types available in the system.</returns>
        public static IEnumerable<AttentionType> AttentionTypesFactory()
        {
            // The list is built once, so every caller gets the same instances and changing one
            // changes it for all.
            if (attTypes == null)
            {
                // Id 5 is listed but inactive, so callers that offer only active types have to
                // filter on IsActive themselves.
                attTypes = new List<AttentionType>
                {
                    new AttentionType { Id = 1, NameKey = "attention.image", IsActive = true },
                    new AttentionType { Id = 2, NameKey = "attention.jumpback", IsActive = true },
                    new AttentionType { Id = 3, NameKey = "attention.longgaze", IsActive = true },
                    new AttentionType { Id = 4, NameKey = "attention.peripheral", IsActive = true },
                    new AttentionType { Id = 5, NameKey = "attention.search", IsActive = false },
                    new AttentionType { Id = 6, NameKey = "attention.shortgaze", IsActive = true },
                    new AttentionType { Id = 7, NameKey = "attention.teacher", IsActive = true },
                };
            }
            return attTypes;
        }
    }
}

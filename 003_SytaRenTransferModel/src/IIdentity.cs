/*
 * Contract for objects identified by a 64-bit Id.
 */
using System;
using Newtonsoft.Json;

namespace SytaRen.TransferModel
{
    public interface IIdentity
    {
        [JsonProperty("id")]
        Int64 Id { get; set; }
    }
}

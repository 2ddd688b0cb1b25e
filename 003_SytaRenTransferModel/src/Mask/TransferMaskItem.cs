/*
 * Pairs a key with its mask rule, serialized as "key" and "mask".
 */
using Newtonsoft.Json;

namespace SytaRen.TransferModel.Mask
{
	public class TransferMaskItem
	{
		[JsonProperty(PropertyName="key")]
		public string Key { get; set; }

		[JsonProperty(PropertyName="mask")]
		public TransferMaskRule mask { get; set; }
	}
}

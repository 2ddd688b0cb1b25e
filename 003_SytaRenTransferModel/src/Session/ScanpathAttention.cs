/*
 * Attention carrying integer links, serialized as "links" and starting as an empty list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SytaRen.TransferModel.Session
{
	public class ScanpathAttention : Attention
	{
		[JsonProperty(PropertyName="links")]
		public List<int> Links { get; set; }

		public ScanpathAttention()
		{
			Links = new List<int>();
		}
	}
}

/*
 * Attention linked to fixations by index. The list is serialized as "links" and starts empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SytaRen.TransferModel.Session
{
	public class FixationAttention : Attention
	{
		[JsonProperty(PropertyName="links")]
		public List<int> FixationIndices { get; set; }

		public FixationAttention()
		{
			FixationIndices = new List<int>();
		}
	}
}

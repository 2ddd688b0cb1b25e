/*
 * Holds a JSON-serialized mask: a default rule and a list of per-key rule entries. The list starts
 * empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SytaRen.TransferModel.Mask
{
	public class TransferMask
	{

		[JsonProperty(PropertyName="default")]
		public TransferMaskRule defaultRule { get; set; }
		[JsonProperty(PropertyName="mask")]
		public List<TransferMaskItem> items { get; set; }

		/// <summary>
		/// Without an argument, the default rule is IncludeRecursive.
		/// </summary>
		public TransferMask(TransferMaskRule defaultRule = TransferMaskRule.IncludeRecursive)
		{
			items = new List<TransferMaskItem>();
			this.defaultRule = defaultRule;
		}
	}
}

/*
 * Holds one analytics record: a measurement name plus string tag and field maps.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SytaRen.TransferModel.Analytics
{
	public class AnalyticsEvent
	{
		public string measurement { get; set; }
		public Dictionary<string,string> tags { get; set; }
		public Dictionary<string,string> fields { get; set; } 
	}
}

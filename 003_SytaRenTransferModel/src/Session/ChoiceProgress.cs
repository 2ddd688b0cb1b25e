/*
 * Stores a book's choice events as JSON strings for transfer. On the first read of Choices, it
 * deserializes them into MakeChoiceEventValue objects and caches the array.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using SytaRen.TransferModel.EventValues;

namespace SytaRen.TransferModel.Session
{
	public class ChoiceProgress
	{
		[JsonProperty("bookId")]
		public long BookId { get; set; }
		[JsonProperty("choiceEventJsonStrings")]
		public List<string> ChoiceEventJsonStrings { get; set; }
		[JsonIgnore]
		MakeChoiceEventValue[] _choices { get; set; }
		[JsonIgnore]
		public MakeChoiceEventValue[] Choices {
			// The first get parses every string once, so ChoiceEventJsonStrings must be set by
			// then. Later edits to that list no longer show here.
			get => _choices??(
				_choices = (from jsonString in ChoiceEventJsonStrings
							  select JsonConvert.DeserializeObject<MakeChoiceEventValue>(jsonString)
		                      ).ToArray()
			);
			private set =>_choices = value;
		}

		public ChoiceProgress()
		{
		}

		/// <summary>
		/// The strings stay unparsed until Choices is first read.
		/// </summary>
		public ChoiceProgress(long bookId, List<string> choiceEventJsonStrings)
		{
			this.BookId = bookId;
			ChoiceEventJsonStrings = choiceEventJsonStrings;
		}

		/// <summary>
		/// This constructor also fills ChoiceEventJsonStrings, so this object serializes with
		/// its choices.
		/// </summary>
		public ChoiceProgress(long bookId, MakeChoiceEventValue[] makeChoiceEventValues)
		{
			this.BookId = bookId;
			_choices = makeChoiceEventValues;
			// A null array leaves both the cache and the string list null.
			ChoiceEventJsonStrings = makeChoiceEventValues?.Select(value => JsonConvert.SerializeObject(value)).ToList();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SytaRen.TransferModel.Book;

namespace SytaRen
{
	/// <summary>
	/// Filters books by a number of theirs, in whole units (e.g. "12%"): rounded with round,
	/// else cut down. Zero stands for an unknown value: it is offered as its own option, shown
	/// as zeroString, only with useZero; otherwise books with zero pass only while the filter is
	/// clear.
	/// </summary>
	public class BookFilterFloat : BookFilterDropdown
	{
		private readonly Func<BookInfo, float> selector;
		private readonly string unit;
		private readonly bool round;
		private readonly bool useZero;
		private readonly string zeroString;

		public BookFilterFloat(string key, Func<BookInfo, float> selector, string unit, bool round = false, bool useZero = false, string zeroString = null) : base(key)
		{
			this.selector = selector;
			this.unit = unit;
			this.round = round;
			this.useZero = useZero;
			this.zeroString = zeroString;
		}

		protected override IEnumerable<string> GetValues(BookInfo book)
		{
			int value = ToWhole(selector(book));
			if (value == 0 && !useZero)
			{
				return new string[0];
			}
			return new[] { ToText(value) };
		}

		/// <summary>
		/// Smallest number first, the unknown value last.
		/// </summary>
		protected override IEnumerable<string> Order(IEnumerable<string> values)
		{
			return values.OrderBy(v => v == zeroString && useZero ? int.MaxValue : int.Parse(v.Substring(0, v.Length - unit.Length), CultureInfo.InvariantCulture));
		}

		private int ToWhole(float value)
		{
			return round ? (int)Math.Round(value) : (int)Math.Floor(value);
		}

		private string ToText(int value)
		{
			return value == 0 && useZero ? zeroString : value.ToString(CultureInfo.InvariantCulture) + unit;
		}
	}
}

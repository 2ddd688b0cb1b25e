using System;
using System.Collections.Generic;
using SytaRen.TransferModel.Book;

namespace SytaRen
{
	/// <summary>
	/// Filters books by a text of theirs, e.g. the publisher.
	/// </summary>
	public class BookFilterString : BookFilterDropdown
	{
		private readonly Func<BookInfo, string> selector;

		public BookFilterString(string key, Func<BookInfo, string> selector) : base(key)
		{
			this.selector = selector;
		}

		protected override IEnumerable<string> GetValues(BookInfo book)
		{
			string value = selector(book);
			return string.IsNullOrEmpty(value) ? new string[0] : new[] { value };
		}
	}
}

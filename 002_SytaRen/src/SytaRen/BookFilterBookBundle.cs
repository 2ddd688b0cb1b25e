using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Book;

namespace SytaRen
{
	/// <summary>
	/// Filters books by the bundles they belong to; a book passes when one of its bundles is
	/// the chosen one.
	/// </summary>
	public class BookFilterBookBundle : BookFilterDropdown
	{
		public BookFilterBookBundle(string key) : base(key)
		{
		}

		protected override IEnumerable<string> GetValues(BookInfo book)
		{
			return book.BookBundles?.Select(b => b.Name) ?? Enumerable.Empty<string>();
		}
	}
}

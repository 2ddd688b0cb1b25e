using System;
using System.Collections.Generic;
using SytaRen.TransferModel.Book;

namespace SytaRen
{
	/// <summary>
	/// Orders books by title, alphabetically in the current culture and regardless of case.
	/// </summary>
	public class BookInfoTitleComparer : IComparer<BookInfo>
	{
		public int Compare(BookInfo x, BookInfo y)
		{
			return StringComparer.CurrentCultureIgnoreCase.Compare(x.Metadata.Title, y.Metadata.Title);
		}
	}
}

using System.Collections.Generic;
using SytaRen.TransferModel.Book;

namespace SytaRen
{
	/// <summary>
	/// Orders books from the easiest to read, by readability score (Lix), and books of the same
	/// score by title.
	/// </summary>
	public class BookInfoLixComparer : IComparer<BookInfo>
	{
		private readonly BookInfoTitleComparer titleComparer = new BookInfoTitleComparer();

		public int Compare(BookInfo x, BookInfo y)
		{
			int byLix = x.Metadata.Lix.CompareTo(y.Metadata.Lix);
			return byLix != 0 ? byLix : titleComparer.Compare(x, y);
		}
	}
}

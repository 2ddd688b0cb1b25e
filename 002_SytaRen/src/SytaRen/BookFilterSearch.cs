using System;
using System.Linq;
using SytaRen.TransferModel.Book;
using UnityEngine.Events;

namespace SytaRen
{
	/// <summary>
	/// Filters books by the text of a search field: a book passes when every word of the search
	/// is found, in any case, in its title, creator or publisher.
	/// </summary>
	public class BookFilterSearch : IBookFilter
	{
		private readonly SearchField field;

		public BookFilterSearch(SearchField field)
		{
			this.field = field;
			field.onValueChanged.AddListener(text => OnFilterChanged.Invoke());
		}

		public UnityEvent OnFilterChanged { get; } = new UnityEvent();

		public bool IsClear
		{
			get { return string.IsNullOrEmpty(field.Text); }
		}

		public bool Evaluate(BookInfo book)
		{
			string searched = string.Join(" ", book.Metadata.Title, book.Metadata.Creator, book.Metadata.Publisher);
			return field.Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
				.All(word => searched.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0);
		}

		public void Clear()
		{
			field.ClearSearch();
		}
	}
}

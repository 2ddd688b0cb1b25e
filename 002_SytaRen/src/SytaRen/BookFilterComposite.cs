using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Book;
using UnityEngine.Events;

namespace SytaRen
{
	/// <summary>
	/// The filters of a book list together: a book passes when it passes every filter, and a
	/// change of any filter is a change of this one.
	/// </summary>
	public class BookFilterComposite : IBookFilter
	{
		private readonly List<IBookFilter> filters = new List<IBookFilter>();

		/// <summary>
		/// The books of the list, which the filters of the list are made from.
		/// </summary>
		public BookFilterComposite(IEnumerable<BookInfo> books)
		{
			Books = books;
		}

		public IEnumerable<BookInfo> Books { get; private set; }

		public UnityEvent OnFilterChanged { get; } = new UnityEvent();

		public bool IsClear
		{
			get { return filters.All(f => f.IsClear); }
		}

		public void AddBookFilter(IBookFilter filter)
		{
			filters.Add(filter);
			filter.OnFilterChanged.AddListener(OnFilterChanged.Invoke);
		}

		public bool Evaluate(BookInfo book)
		{
			return filters.All(f => f.Evaluate(book));
		}

		public void Clear()
		{
			filters.ForEach(f => f.Clear());
		}
	}
}

using SytaRen.TransferModel.Book;
using UnityEngine.Events;

namespace SytaRen
{
	/// <summary>
	/// Decides whether a book passes a filter of the book lists. IsClear says the filter lets
	/// every book pass; OnFilterChanged fires when its settings change.
	/// </summary>
	public interface IBookFilter
	{
		UnityEvent OnFilterChanged { get; }

		bool IsClear { get; }

		bool Evaluate(BookInfo book);

		/// <summary>
		/// Lets every book pass again.
		/// </summary>
		void Clear();
	}
}

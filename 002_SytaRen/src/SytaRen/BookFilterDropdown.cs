using System.Collections.Generic;
using System.Linq;
using GuiWizard;
using SmartLocalization;
using SytaRen.Extensions;
using SytaRen.TransferModel.Book;
using TMPro;
using UnityEngine.Events;

namespace SytaRen
{
	/// <summary>
	/// A book filter chosen in a dropdown: the options are the values the books have, after an
	/// option for all books. A book passes when one of its values is the chosen one.
	/// </summary>
	public abstract class BookFilterDropdown : IBookFilter
	{
		private string selected = null;
		private TMP_Dropdown dropdown = null;

		protected BookFilterDropdown(string key)
		{
			Key = key;
		}

		/// <summary>
		/// The language key of the filter's label.
		/// </summary>
		public string Key { get; private set; }

		public UnityEvent OnFilterChanged { get; } = new UnityEvent();

		public bool IsClear
		{
			get { return selected == null; }
		}

		/// <summary>
		/// The values of the book an option can choose; none for a book without one.
		/// </summary>
		protected abstract IEnumerable<string> GetValues(BookInfo book);

		/// <summary>
		/// The order of the options; by text unless a filter sorts otherwise.
		/// </summary>
		protected virtual IEnumerable<string> Order(IEnumerable<string> values)
		{
			return values.OrderBy(v => v);
		}

		/// <summary>
		/// Puts the filter's label and dropdown in the row of the selector, with an option for
		/// every value the books have.
		/// </summary>
		public void PlaceIn(GuiWizSimpleSelector selector, int row, IEnumerable<BookInfo> books)
		{
			var values = Order(books.SelectMany(GetValues).Where(v => v != null).Distinct()).ToList();
			dropdown = selector.AddDropdown(row, LanguageManager.Instance.GetTextValue(Key));
			dropdown.SetOptions(new string[] { null }.Concat(values), v => v ?? LanguageManager.Instance.GetTextValue("main.all"), false);
			dropdown.onValueChanged.AddListener(i => Select(dropdown.GetTag<string>()));
		}

		public bool Evaluate(BookInfo book)
		{
			return selected == null || GetValues(book).Contains(selected);
		}

		public void Clear()
		{
			if (dropdown != null)
			{
				dropdown.value = 0;
			}
			Select(null);
		}

		private void Select(string value)
		{
			if (value == selected)
			{
				return;
			}
			selected = value;
			OnFilterChanged.Invoke();
		}
	}
}

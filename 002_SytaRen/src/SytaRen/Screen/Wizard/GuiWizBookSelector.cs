using SytaRen.TransferModel.Book;
using SmartLocalization;
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Screen.Transition;
using UnityEngine;
using UnityEngine.Events;
using Zenject;
using SytaRen.Table;
using SytaRen.TransferModel.Planning;
using SytaRen.Screen.Wizard;
using SytaRen.Utilities.Extensions;
using SytaRen.Extensions;

namespace SytaRen.Screen.Wizard
{

	public class GuiWizBookSelector : MonoBehaviour
	{
		/// <summary>A valgt/tilvalgt kolonne.</summary>
		private TableViewColumn selectionColumn;

		public OnSelectionChangedEvent OnSelectionChanged { get; set; } = new OnSelectionChangedEvent();
		public OnBookHoverEvent OnBookHover { get; set; } = new OnBookHoverEvent();

		/// <summary>Tabellen med data.</summary>
		[SerializeField]
		private TableViewV2 table = null;
		private TableViewData<BookInfo> bookData = null;

		private BookTableDataMapper bookMapper = null;

		/// <summary>OnBookSelected.</summary>
		private Action<BookInfo> onBookSelected = null;
		/// <summary>bookSelected.</summary>
		private HashSet<long> bookSelected = null;
		/// <summary>multi select toggle.</summary>
		private bool multiSelect = true;

		/// <summary>True hvis denne komponent er blevet startet.</summary>
		private bool started = false;


		[Inject]
		public EventManager EventManager { private get; set; }

		ReadingSettingsController controller = null;

		private IBookFilter filter = null;


		public Func<BookInfo, bool> BookAccessFilter
		{ get { return bookAccessFilter; } set { bookAccessFilter = value; if (bookMapper != null) { bookMapper.BookAccessFilter = value; } } }
		private Func<BookInfo, bool> bookAccessFilter = book => book.IsAccessible;


		private void Start()
		{
			// Start is also called from SetBooks and SetFilter, which can run before Unity calls
			// Start; the flag keeps setup and listener registration to a single run.
			if (!started)
			{
				// Assosiér hver container med input...
				bookSelected = new HashSet<long>();

				// Sæt kolonne header.
				int i = 0;
				foreach (string s in LanguageManager.Instance.GetTextArray("wizard.reading.books.columns"))
				{
					// Header texts are assigned by position, so the localized array must list the
					// columns in table order; extra entries would ask for columns past the end.
					this.table.GetColumn(i++).HeaderContents.Text = s;
				}
				// Konfigurér valgt kolonne.
				selectionColumn = this.table.GetColumn(4);
				selectionColumn.HeaderToggle = true;
				this.table.OnHeaderToggleClicked.AddListener(OnHeaderToggle);

				table.Sort(4, Sorting.Descending);

				table.OnPointerEnterRow.AddListener(rowIndex => OnBookHover.Invoke(bookData[rowIndex]));
				table.OnPointerExitRow.AddListener(_ => OnBookHover.Invoke(null));

				table.OnCellClicked.AddListener(Table_OnCellClicked);
				table.OnRowClicked.AddListener(Table_OnRowClicked);
				table.OnUpdateRows.AddListener(Table_OnUpdateRows);

				// The mapper shares the same HashSet instance, so changes to bookSelected show up
				// in the rows without being copied.
				bookMapper = new BookTableDataMapper { SelectedBooks = bookSelected };
                // The mapper may be created after BookAccessFilter was set, so the current filter
                // is passed in here; the property setter covers later changes.
                bookMapper.BookAccessFilter = BookAccessFilter;

                started = true;
			}
		}

		/// <summary>Håndtér når data bliver opdateret og sørg for valgt/tilvalgt-kolonnen bliver opdateret.</summary>
		private void Table_OnUpdateRows()
		{
			// Assume every row is ticked, then clear the header toggle at the first accessible row
			// that is not selected; locked books never hold the header toggle off.
			selectionColumn.ToggleValue = true; // Optimistisk!!!
			for (int i = 0; i < bookData.Count; i++)
			{
				BookInfo book = bookData[i];
				// Only accessible books count, so a table whose accessible books are all selected
				// shows the header ticked even with locked books unselected.
				if (!bookSelected.Contains(book.Id) && BookAccessFilter(book))
				{
					selectionColumn.ToggleValue = false;
					break;
				}
			}
			// Passing -1 asks the table to refresh every header, not only the selection column.
			table.HeaderContentsChanged(-1);
		}

		/// <summary>
		/// Toggle val for alle bøger.
		/// </summary>
		/// <param name="column">Kolonnen for toggling.</param>
		private void OnHeaderToggle(int column)
		{
			for (int i = 0; i < bookData.Count; i++)
			{
				BookInfo book = bookData[i];
				// ToggleValue still holds the state from before the click: true means everything
				// was ticked, so the click clears the selection; otherwise only accessible books
				// are added.
				if (selectionColumn.ToggleValue)
				{
					// Nu er valgt!
					bookSelected.Remove(book.Id);
				}
				else if (BookAccessFilter(book))
				{
					// Nu er fravalgt!
					bookSelected.Add(book.Id);
				}
			}

			table.RefreshView();
			FireSelectionChanged();
		}

		private void OnDisable()
		{
			// Mouseover udløber når GuiWizBookElector disables, dette skal også fyres til at fjerne mouseover kriterie på evt. forælder.
			OnBookHover.Invoke(null);
		}

		/// <summary>
		/// Sætter mulighedne for multi select af bøger.
		/// </summary>
		/// <param name="multiSelect">True hvis brugern kan multi select.</param>
		public void SetToggleLimit(bool multiSelect)
		{
			this.multiSelect = multiSelect;
		}

		/// <summary>
		/// Funktion til at ændre tilvalg/fravalg af en bog.
		/// </summary>
		/// <param name="book">Bogen der skal tilvælges/fravælges.</param>
		/// <param name="isOn">Tilvalg?</param>
		public void ChangeBookSelection(BookInfo book, bool isOn = true)
		{
			// Only toggles when the requested state differs from the current one, so a repeated
			// call with the same value does nothing.
			if (isOn != bookSelected.Contains(book.Id))
			{
				// Matching is by reference, so the BookInfo must be the same instance that was
				// passed to SetBooks.
				int index = bookData.GetRowIndex(b => b == book);
				ToggleBookSelected(index);
			}
		}

		/// <summary>
		/// Sætter bøger ind i tabelvisningen.
		/// </summary>
		/// <param name="books">Bøger.</param>
		/// <param name="selectedBooks">Valgte bøger.</param>
		/// <param name="onBookSelected">Action som bliver kaldt ved hvert bogvalg (gør kun noget når valg sker i hvad, der helt præcist splittes som et bogvalg).</param>
		public void SetBooks(IEnumerable<BookInfo> books, IEnumerable<long> selectedBooks = null, Action<BookInfo> onBookSelected = null)
		{
			Start();
			this.onBookSelected = onBookSelected;
			// bookSelected is cleared and refilled rather than replaced, because the mapper holds
			// a reference to this set.
			bookSelected.Clear();
			bookSelected.AddRange(selectedBooks);

			if (bookData == null)
			{
				bookData = new TableViewData<BookInfo>(books, bookMapper);
			}
			else
			{
				bookData.ReplaceData(books);
			}
			// Ændrer valg/fravalg.
			table.GetColumn(4).ToggleValue = bookSelected.Count == bookData.Count;
			// Viser tabellen.
			table.ShowData(bookData);
		}

		public void SetReadingSettingsController(ReadingSettingsController controller) {
			this.controller = controller;
		}

		/// <summary>
		/// Returnere de valgte bøger som der bliver toggled i GUIëen.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<long> GetToggledBookIds()
		{
			return bookSelected;
		}

		/// <summary>
		/// Returnere de valgte bøger som der bliver toggled i GUIëen.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<BookInfo> GetToggledBooks()
		{
			// Ids with no matching book in the current data are dropped instead of returned as
			// null.
			return GetToggledBookIds().Select(i => bookData.Data.FirstOrDefault(b => b.Id == i)).Where(b => b != null);
		}

		/// <summary>Sætter filter på let using for book selector.</summary>
		/// <param name="filter">Filteret som bliver lagt på</param>
		public void SetFilter(IBookFilter filter)
		{
			Start();
			this.filter = filter;
			// Each call adds another listener, so setting the same filter twice makes it evaluate
			// twice per change.
			filter.OnFilterChanged.AddListener(OnFilterChanged);
		}

		/// <summary>
		/// Toggle valget af en bog/ alle bøger.
		/// </summary>
		public void ToggleSelection()
		{
			// Any existing selection clears everything; only an empty selection with multi select
			// on selects all rows, including locked books.
			if (bookSelected.Any())
			{
				bookSelected.Clear();
			}
			else if (multiSelect)
			{
				bookSelected.AddRange(bookData.Data.Select(b => b.Id));
			}

			table.RefreshView();
			FireSelectionChanged();
		}


		/// <summary>
		/// Kaldet fra tabellen når kolonne er clicked.
		/// </summary>
		/// <param name="rowIndex"></param>
		private void Table_OnRowClicked(int rowIndex)
		{
			BookClicked(bookData[rowIndex]);
		}

		/// <summary>Håndtér et klik i tabellen.</summary>
		/// <param name="rowIndex">Rækken som klikket registreres på.</param>
		/// <param name="column">Kolonnen som klikket registreres på.</param>
		private void Table_OnCellClicked(int rowIndex, TableViewColumn column)
		{
			// The selection column is recognised by its id "valg"; clicks in any other column are
			// handled by the row click instead.
			if (column.Id == "valg")
			{
				ToggleBookSelected(rowIndex);
			}
		}

		/// <summary>
		/// Udløses når usability filteret ændres.
		/// </summary>
		private void OnFilterChanged()
		{
			if (filter.IsClear)
			{
				bookMapper.RemoveFilter("Filter", false);
			}
			else
			{
				bookMapper.ApplyFilter("Filter", (b, m) => filter.Evaluate(b), false);
			}
		}

		/// <summary>Toggle den valgte bog.</summary>
		/// <param name="rowIndex">Rækken som skal toggles.</param>
		private void ToggleBookSelected(int rowIndex)
		{
			bookData.ChangeRow(rowIndex, book =>
			{
				// Clicks on locked books do nothing to the selection, but the change event still
				// fires.
				if (BookAccessFilter(book))
				{
					if (bookSelected.Contains(book.Id))
					{
						bookSelected.Remove(book.Id);
					}
					else
					{
						// In single select mode the new book replaces the previous selection.
						if (!multiSelect)
						{
							// Deaktiver andre bøger først...
							bookSelected.Clear();
						}
						bookSelected.Add(book.Id);
					}
				}
			});
			FireSelectionChanged();
		}

		private void FireSelectionChanged()
		{
			OnSelectionChanged.Invoke(bookSelected.Count);
		}

		/// <summary>
		/// Fyrer et nyt push transition.
		/// </summary>
		/// <param name="book">Bogen som der skal skiftes til.</param>
		private void BookClicked(BookInfo book)
		{
			GuiBook.BookStartArgs args = new GuiBook.BookStartArgs
			{
				BookInfo = book,
				DisplayMode = GuiBook.DisplayMode.Browse,
				ReadingSettings = new ReadingSettings(),
				StartPage = 0,
				PlannedReadingId = null
			};
			if (controller != null) {
				args.ReadingSettings = controller();
			}

			// Locked books open as a limited preview: reading ends at page 9 and the first bundle
			// name is shown as a watermark.
			if (!BookAccessFilter(book)) {
				args.StartPage = 0;
				args.ReadingSettings.EndRule = ReadingSettings.TerminationRule.ReachPageEnd;
				args.ReadingSettings.EndValue = 9;
				args.Watermark = book.BookBundles.FirstOrDefault()?.Name;
			}
			// A supplied callback replaces the default push transition to the book screen.
			if (onBookSelected != null) {
				onBookSelected(book);
			} else {
				ScreenTransition transition = ScreenTransition.CreatePushTransition<GuiBook, GuiBook.BookStartArgs>(args);
				this.EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, transition);
			}
		}

		public delegate ReadingSettings ReadingSettingsController();

		public struct ColumnSelector<T>
		{
			public Func<T, string> Text { get; set; }
			public Func<T, IComparable> Comparrison { get; set; }
			public IComparer<IComparable> Comparer { get; set; }

			public ColumnSelector(Func<T, string> text) : this(text, text, null)
			{
			}

			/// <summary>
			/// Without separate text, the display text is the comparison value's ToString().
			/// </summary>
			public ColumnSelector(Func<T, IComparable> comparible) : this(b => comparible(b).ToString(), comparible, null)
			{
			}

			public ColumnSelector(Func<T, string> text, Func<T, IComparable> comparrison, IComparer<IComparable> comparer)
			{
				Text = text;
				Comparrison = comparrison;
				Comparer = comparer;
			}
		}

		public class OnSelectionChangedEvent : UnityEvent<int>
		{
		}

		public class OnBookHoverEvent : UnityEvent<BookInfo>
		{
		}
	}
}

/*
 * Lists the books in a NextReadingBundle as BookItem cards and starts reading the one the user
 * picks. Initialize hands the bundle to AddBooksAvailable, which drops deleted books, chooses the
 * start rule, builds one card per book in storyItems and sorts the cards; the sort dropdown
 * re-sorts them later. Play, Continue and SelectBook each work out a start page and raise an
 * InvokeTransition event that pushes GuiBook. The books list, storyItems and bundle are shared
 * state, so books and the start rule must be set before any cards are built.
 */
using System;
using DG.Tweening;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using DRASATORUtils;
using SytaRen.DI.Factories;
using SytaRen.Extensions;
using SytaRen.Screen.Transition;
using SytaRen.Services;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using SytaRen.Unity;
using SytaRen.Utilities.Extensions;
using PridaVia.Enum;
using SmartLocalization;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using SytaRen.Web;
using Random = UnityEngine.Random;
using SytaRen.Utilities;
using System.Linq;

namespace SytaRen.Screen {

	public class GuiBookSelection : GuiScreen, IInitializable<NextReadingBundle>
	{
		#region Unity Inspector Exposed Variables

		[SerializeField] private GuiTeacherHeader header = null;
		[SerializeField] private TMP_Dropdown ddSortBy = null;
		[SerializeField] private LayoutGroup tableStories = null;
		/// <summary>
		/// Holds the bundle's books minus deleted ones; its order follows the last sort, while
		/// storyItems keeps the order the cards were built in.
		/// </summary>
		private List<BookInfo> books;
		private Paginator paginator = null;

		#endregion // Unity Inspector Exposed Variables

		#region Private Fields

		/// <summary>
		/// One card per book, indexed by the book's position in books when the cards were built;
		/// SelectBook and CoverClicked use these indices.
		/// </summary>
		private BookItem[] storyItems = new BookItem[0];
		private NextReadingBundle bundle = null;
		private ReadingSettings.FromRule readFromRule;
		/// <summary>
		/// Indexed by the dropdown value, so its order must match the localized sort-by options: 0
		/// is title, 1 is lix.
		/// </summary>
		private IComparer<BookInfo>[] bookSorters;

		#endregion //Private Fields

		#region Screen Transition

		[ScreenTransition]
		public static ScreenTransition TransitionSelectBook(NextReadingBundle readingBundle, BookInfo book, int page) {
			GuiBook.BookStartArgs args = new GuiBook.BookStartArgs {
				BookInfo = book,
				ReadingSettings = readingBundle?.GetReadingSettings(),
				DisplayMode = GuiBook.DisplayMode.Read,
				StartPage = page,
				PlannedReadingId = readingBundle?.PlannedReading?.Id
			};
			// Choice progress is passed on only for Adventure books started past page 0 that have
			// saved choices for this book; a null bundle leaves settings, planned reading id and
			// choices unset.
			ChoiceProgress choiceProgress = readingBundle?.BookChoiceProgress?.FirstOrDefault(i => i.BookId == book.Id);
			if (book.Metadata.ReadingFormat == BookReadingFormat.Adventure && args.StartPage != 0 && choiceProgress != null) {
				args.ChoiceProgress = choiceProgress.Choices;
			}
			return ScreenTransition.CreatePushTransition<GuiBook, GuiBook.BookStartArgs>(args);
		}

		[ScreenTransition]
		public static ScreenTransition TransitionValidateBook(NextReadingBundle readingBundle, BookInfo book, int page) {
			GuiBook.BookStartArgs args = new GuiBook.BookStartArgs {
				BookInfo = book,
				ReadingSettings = readingBundle?.GetReadingSettings(),
				DisplayMode = GuiBook.DisplayMode.Validate,
				StartPage = page,
				PlannedReadingId = readingBundle?.PlannedReading?.Id
			};
			return ScreenTransition.CreatePushTransition<GuiBook, GuiBook.BookStartArgs>(args);
		}

		[ScreenTransition]
		public static ScreenTransition TransitionCalibrate() {
			return ScreenTransition.CreatePushTransition<GuiCalibration>();
		}

		#endregion // Screen Transition

		#region Injected Dependencies

		[Inject] public ILoginManager Login { private get; set; }
		[Inject] public BookItemFactory BookItemFactory { private get; set; }
		[Inject] public IUnityRunner Runner { private get; set; }

		#endregion // Injected Dependencies

		#region Properties
		public List<BookInfo> Books {
			get => this.books;
		}

		#endregion  // Properties

		#region Unity Events

		private void Awake() {
			// Guarded because ResetBooks calls Awake again; existing sorters are kept and the
			// Paginator is fetched again.
			if(this.bookSorters == null) {
				this.bookSorters = new IComparer<BookInfo>[] {
					new BookInfoTitleComparer(),
					new BookInfoLixComparer()
				};// opt order for TMP_Dropdown.options
			}
			paginator = tableStories.GetComponent<Paginator>();
		}

		private void Start()
		{
			// The options come from one localized text array, and their order selects the sorter
			// used in SortBooks.
			ddSortBy.SetOptions(SmartLocalization.LanguageManager.Instance.GetTextArray("bookselect.sortby"));
			ddSortBy.onValueChanged.AddListener(SortBooks);
		}

		#endregion  // Unity Events

		public override float Hide(bool immediately) {
			gameObject.SetActive(false);
			return 0;
        }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens) {
			gameObject.SetActive(true);
			User user = Login.CurrentUser;
			header.SetTitle(SmartLocalization.LanguageManager.Instance.GetTextValueFormatted("bookselect.header", user.GetNamePossessive()));
			header.ToggleBack( Controller, user.IsTeacher);

			// On reset the dropdown returns to option 0, which raises onValueChanged and re-sorts
			// by title when the value differs; the paginator goes back to page 0 and every built
			// card is reset.
			if (reset) {
                ddSortBy.value = 0;
                tableStories.GetComponent<Paginator>().SetPage(0);

				storyItems.Where(i => i != null).ForEach(i => i.Reset());
            }
			// No animation is played, so the screen reports zero delay.
			return 0f;
		}

		public override string GetScreenNameKey() {
			return "screen.bookselect";
		}

		public override GuiMenu.MenuOption[] GetMenuOptions() {
			// Two institutions named here also get the ValidateBooks menu option.
			if(Login.SelectedInstitution.Name == "Ny DRASATOR"
			|| Login.SelectedInstitution.Name == "-Andebyskolen-") {
				return new[] {
					GuiMenu.MenuOption.Calibrate,
					GuiMenu.MenuOption.DisplayArea,
					GuiMenu.MenuOption.Logout,
					GuiMenu.MenuOption.ValidateBooks,
					GuiMenu.MenuOption.Exit
				};
			}
			return new[] {
				GuiMenu.MenuOption.Calibrate,
				GuiMenu.MenuOption.DisplayArea,
				GuiMenu.MenuOption.Logout,
				GuiMenu.MenuOption.Exit
			};
		}

		public void Initialize(NextReadingBundle bundle)
		{
			Debug.Log("GuiBookSelection Initialize1");
			// The this == null check catches a destroyed Unity object, because Unity overloads
			// equality; in either case the screen is left untouched.
			if (bundle == null || this == null) {
                return;
            }
			this.bundle = bundle;
			Debug.Log("GuiBookSelection Initialize2");
			AddBooksAvailable(bundle.BookOptions);
			Debug.Log("GuiBookSelection Initialize3");
		}

		public NextReadingBundle GetReadingBundle() {
			return bundle;
		}

		public void ResetBooks() {
			Awake();
			tableStories.transform.Clear(false);
			paginator.Clear();
			// Sized to books.Count, so books must already hold the filtered list; InstantiateBooks
			// then fills every slot.
			storyItems = new BookItem[books?.Count ?? 0] ;
		}

		public IEnumerable<BookInfo> GetBookOptions() {
			return books.ToList();
		}

		public void SelectBook(int index, ReadingSettings.FromRule playMode) {
			// The index points into storyItems, which is build order and not the sorted display
			// order; out-of-range indices are ignored, and start rules other than Book or Progress
			// are only logged.
			if (index >= storyItems.Length || index < 0) {
				return;
			}
			BookInfo book = storyItems[index].GetBookInfo();
			switch (playMode) {
				case ReadingSettings.FromRule.Book:
					OnPlayClicked(book);
					break;
				case ReadingSettings.FromRule.Progress:
					OnContinueClicked(book);
					break;
				default:
					Debug.LogError($"Unable to select book with start rule {playMode}");
					break;
			}
		}

		private void AddBooksAvailable(List<BookInfo> books) {

			Debug.Log("GuiBookSelection AddBooksAvailable1");
			// Order matters here: InstantiateBooks needs both the filtered books and readFromRule,
			// and SortBooks needs the built cards.
			this.books = books.Where(b => !b.IsDeleted).ToList();
			Debug.Log("GuiBookSelection AddBooksAvailable2");
			readFromRule = GetReadFromRule();
			Debug.Log("GuiBookSelection AddBooksAvailable3");
			InstantiateBooks();
			Debug.Log("GuiBookSelection AddBooksAvailable4");
			SortBooks(0);
			Debug.Log("GuiBookSelection AddBooksAvailable5");
			// The paginator reset is queued onto the main thread through Runner.
			Runner.RunOnMain(paginator.Clear);
			Debug.Log("GuiBookSelection AddBooksAvailable6");
		}

		private ReadingSettings.FromRule GetReadFromRule() {
			long currentUserId = this.Login.CurrentUser.Id;
			if(GetReadingBundle().PlannedReading != null) {
				return GetReadingBundle().PlannedReading.Settings.StartRule;
			} else if (GetReadingBundle().UserSettings != null && GetReadingBundle().UserSettings.DefaultReading != null) {
				return GetReadingBundle().UserSettings.DefaultReading.StartRule;
			} else {
				// With neither a plan nor default user reading settings, Parent is used, which shows Play for
				// every book and Continue only where progress exists.
				return ReadingSettings.FromRule.Parent;
			}
		}

		private int GetStartPage(BookInfo book) {
			long currentUserId = this.Login.CurrentUser.Id;
			if(GetReadingBundle().PlannedReading != null) {
				return GetReadingBundle().PlannedReading.GetStartPage(currentUserId);
			} else if (GetReadingBundle().UserSettings != null && bundle.UserSettings.DefaultReading != null) {
				ReadingSettings settings = GetReadingBundle().UserSettings.DefaultReading;
				// Default settings give a fixed page only with the Page rule and a value: Page
				// with 12 starts at 12, while Page with no value, or any other rule, starts at 0.
				if (settings.StartRule == ReadingSettings.FromRule.Page && settings.StartValue.HasValue) {
					return settings.StartValue.Value;
				}
				return 0;
			} else {
				return 0;
			}
		}

		private void InstantiateBooks() {

			ResetBooks();

			for (int i = 0; i < books.Count; i++) {

				BookInfo book = books[i];
				var isReading = bundle.IsReading(book.Id);

				// For example, Book or Page shows Play only, Progress shows Continue only, and
				// Parent shows Play, plus Continue when the bundle has progress for this book.
				bool showPlay = readFromRule == ReadingSettings.FromRule.Book || readFromRule == ReadingSettings.FromRule.Parent || readFromRule == ReadingSettings.FromRule.Page;
				bool showContinue = readFromRule == ReadingSettings.FromRule.Progress || (readFromRule == ReadingSettings.FromRule.Parent && HasProgressInBook(book.Id));

                var item = BookItemFactory.Create(book, showPlay, showContinue);
				item.gameObject.name = $"GuiStoryItem ({book.Metadata.Title.Truncate(15)})";
				item.gameObject.SetActive(false);
				item.transform.SetParent(tableStories.transform, false);
				storyItems[i] = item;

				PlannedReading pr = GetReadingBundle().PlannedReading;
				// In a chained planned reading, every card's button text shows the chain position
				// counted from one, so chain index 1 of length 3 renders as 2 and 3.
				if(pr != null && pr.Chain != null) {

					int chainIndex = pr.Chain.ChainIndex;
					int chainLength = pr.Chain.ChainLength;
					item.SetButtonText(true, SmartLocalization.LanguageManager.Instance.GetTextValueFormatted("bookselect.button.chain", chainIndex + 1, chainLength));
				}

                // Copy of i so that each listener keeps this card's index; a captured i would read
                // books.Count for every card.
                int storyIndex = i;

				item.onPlayClicked.AddListener(() => OnPlayClicked(book));
				item.onContinueClicked.AddListener(() => OnContinueClicked(book));
                item.onItemClicked.AddListener(() => CoverClicked(item, storyIndex));
            }

        }

		private bool HasProgressInBook(long bookId) {
			var bundle = GetReadingBundle();
			return bundle.BookProgress.ContainsKey(bookId);
		}

		private void SortBooks(int sortByIndex) {

			// With fewer than two cards there is nothing to reorder.
			if(storyItems == null || books == null || storyItems.Length < 2) {
				return;
			}

			books.Sort(bookSorters[sortByIndex]);
			// The layout is disabled while sibling indices change and re-enabled afterwards, so it
			// lays out only the final order; cards are matched to books by Id and placed in sorted
			// order.
			tableStories.enabled = false;

			var bookIndex = 0;
			foreach(var info in books) {
				var found = storyItems.SingleOrDefault(si => si != null && si.GetBookInfo() != null && si.GetBookInfo().Id == info.Id);
				if(found != null) {
					found.transform.SetSiblingIndex(bookIndex);
					bookIndex++;
				}
			}
			tableStories.enabled = true;
			GetComponentInChildren<Paginator>().Clear();
        }

		private void OnPlayClicked(BookInfo book) {
			int startPage = GetStartPage(book);
			EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, TransitionSelectBook(GetReadingBundle(), book, startPage));
		}

		private void OnContinueClicked(BookInfo book) {
			// Resumes at the page saved in BookProgress, or at page 0 when the book has none.
			int startPage = bundle.BookProgress.TryGetWithDefault(book.Id, 0);
			EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, TransitionSelectBook(GetReadingBundle(), book, startPage));
		}

        private void CoverClicked(BookItem item, int index) {
			// Clicking a card whose buttons are showing hides them; otherwise only the clicked
			// card shows its buttons and all the others hide theirs.
			if(index >= 0 && item.IsButtonShowing()) {
				item.ShowButtons(false);
			} else {
				for(int i = 0; i < storyItems.Length; i++) {
					storyItems[i].ShowButtons(i == index);
				}
			}
        }

		public GuiBookSelection()
		{
		}

	}

}

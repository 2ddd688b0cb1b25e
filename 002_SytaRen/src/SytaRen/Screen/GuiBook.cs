/*
 * Shows a book page by page and runs one reading session over it. Book start arguments arrive
 * through Initialize, either directly or after the loading jobs from AddAsyncJobs fetch and load
 * the book and ProcessResult puts it into the stored arguments. A page loader is built or reused
 * per layout version, book, book version and font, and every page move goes through SetPage. Arrow
 * keys, buttons and events drive navigation, word clicks and the help overlay. Before moving
 * forward the screen checks the session's end rule (time, word count, page count or end of book)
 * and raises an end-of-session event with the cause. The stored start arguments, the current page
 * index and the display mode are read by almost every method, so Initialize must run before any
 * navigation, because GetPageLoader returns null without start arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Books;
using SytaRen.Components;
using SytaRen.Components.Page;
using SytaRen.DI.Factories;
using SytaRen.Extensions;
using SytaRen.Help;
using SytaRen.Loading;
using SytaRen.Services;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Extensions;
using SytaRen.TransferModel.Planning;
using SytaRen.Utilities.Extensions;
using SytaRen.Web;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Sentry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Extensions.Threading;
using PridaVia.Enum;
using SytaRen.TransferModel.Enum;
using SytaRen.Unity;

namespace SytaRen.Screen
{
	/// <summary>
	/// The loading pipeline calls AddAsyncJobs and then ProcessResult, and ProcessResult ends in
	/// Initialize, so these interfaces together form the two entry points that fill the screen.
	/// </summary>
	public class GuiBook : GuiScreen, IInitializable<GuiBook.BookStartArgs>, IAsyncInitialization
	{
		/// <summary>
		/// Read runs a limited session and raises the begin and end events. Replay hides navigation
		/// and ignores keys and word clicks. Browse shows the dismiss button and the screen's own
		/// background. Validate has no case in SetDisplayMode, so switching to it leaves the
		/// controls as they were.
		/// </summary>
		public enum DisplayMode
		{
			Read,
			Replay,
			Browse,
			Validate,
		}
		#region Serialized Fields
		[SerializeField] private RectTransform pageContainer = null;
		[SerializeField] private TMP_Text pageNumber = null;
		/// <summary>
		/// Countdown that is started only in Read mode with a TimeReached end rule; when it
		/// finishes, both navigation buttons are marked as last.
		/// </summary>
		[SerializeField] private GuiBookAlarm alarm = null;
		[SerializeField] private GuiBookHelp helpOverlay = null;
		/// <summary>
		/// LoadBook sizes this to Controller.GuiSize, Scale and Position move it for transitions,
		/// and GetResolution reports its sizeDelta.
		/// </summary>
		[SerializeField] private RectTransform scaleContainer = null;
		[SerializeField] private Image ownBackground = null;
		/// <summary>
		/// Hidden in Awake and shown by Initialize only when the arguments carry a non-empty
		/// watermark.
		/// </summary>
		[SerializeField] private TMP_Text watermark = null;

		[Header("Controls Default")]
		[SerializeField] private PageNavigationButtonBase buttonPrevPage = null;
		[SerializeField] private PageNavigationButtonBase buttonNextPage = null;
		[SerializeField] private Button dismissButton = null;

		[Header("Controls WebGl")]
		[SerializeField] private PageNavigationButtonBase buttonPrevPageWebGl = null;
		[SerializeField] private PageNavigationButtonBase buttonNextPageWebGl = null;
		[SerializeField] private Button dismissButtonWebGl = null;

		[Header("Image anchor half")]
		[SerializeField] private Vector2 halfMin = Vector2.zero;
		[SerializeField] private Vector2 halfMax = Vector2.one;

		[Header("Image anchor full")]
		[SerializeField] private Vector2 fullMin = Vector2.zero;
		[SerializeField] private Vector2 fullMax = Vector2.one;
		#endregion
		[Zenject.Inject] public Configuration Configuration { private get; set; }
		/// <summary>
		/// Optional; when it is absent navigation is never blocked, and while it is showing,
		/// PreviousPage and NextPage do nothing.
		/// </summary>
		[Inject(Optional = true)] public GuiHeadbox Headbox { private get; set; }
		[Inject] public ReadingHelpFactory ReadingHelpFactory { private get; set; }
		[Inject] public global::SytaRen.Loading.ILoading Loading { private get; set; }
		[Inject] public PageLoaderBase.Factory PageLoaderFactory { private get; set; }
		[Inject] public IErrorLogger ExceptionLogger { private get; set; }
		[Inject] public IUnityRunner Runner { private get; set; }
		[Inject] public DRASATORRaygun DRASATORRaygun { private get; set; }
		[Inject] public IAsyncRunner AsyncRunner { private get; set; }

		/// <summary>
		/// Arrays compare by reference by default, so without the element-wise comparer a freshly
		/// built key array would never find an existing loader and a new one would be created on
		/// every lookup.
		/// </summary>
		private Dictionary<long[], PageLoaderBase> pageLoaders { get; } = new Dictionary<long[], PageLoaderBase>(new LongArrayEqualityComparer());

		private BookInfo bookInfo = null;

		private BookStartArgs startArgs;
		/// <summary>
		/// Starts as Read until SetDisplayMode runs; the key handling, menu options and end checks
		/// all read it.
		/// </summary>
		private DisplayMode displayMode = DisplayMode.Read;

		private Components.Page.IPage currentPage;
		/// <summary>
		/// Zero-based; Hide resets it to 0 and the on-screen number adds one.
		/// </summary>
		private int currentPageIndex;

		/// <summary>
		/// Vector3.zero means no position is saved, so an original position exactly at the origin
		/// cannot be told apart from none.
		/// </summary>
		private Vector3 prevPosition = Vector3.zero;

		public BookLayout ActiveBookLayout { get; private set; }
		/// <summary>
		/// Cause of the last session end; Initialize clears it and CollectCustomData reports it.
		/// </summary>
		SessionTermination? EndBookSource = null;

		#region Abstract region implementation

		/// <summary>
		/// The handlers are subscribed in Awake rather than Start, so events raised before the
		/// first frame already reach this screen.
		/// </summary>
		private void Awake()
		{
			EventManager.SubscribeTo<HelpSelectedEventValue>(global::EventManager.Event.OnSelectHelp, OnSelectHelp);
			EventManager.SubscribeTo(global::EventManager.Event.TerminateBook, EndBookManually);
			EventManager.SubscribeTo(global::EventManager.Event.OnWordClicked, OnWordClicked);
			EventManager.SubscribeTo(global::EventManager.Event.OnHelpSelected, OnHelpSelected);
			EventManager.SubscribeTo<MakeChoiceEventValue>(global::EventManager.Event.OnChoiceMade, MakeChoice);

			watermark.gameObject.SetActive(false);
			pageNumber.SetTextSafe(null);
		}

		/// <summary>
		/// The payload is cast to an int word index. Clicks are ignored in Replay and while the
		/// overlay is open, so a second click cannot replace the help that is showing.
		/// </summary>
		private void OnWordClicked( MonoBehaviour source, object payload)
		{
			if(GetDisplayMode() != DisplayMode.Replay && !IsHelpSelectorShowing())
			{
				ShowHelpSelector((int)payload);
			}
		}

		private void OnSelectHelp(MonoBehaviour source, HelpSelectedEventValue value)
		{
			ShowHelpSelector(value);
		}

		/// <summary>
		/// Only the default buttons are wired here; the dismiss button raises OnBack for the screen
		/// stack to handle.
		/// </summary>
		private void Start()
		{
			// Setup page navigation buttons
			buttonPrevPage.onClick.AddListener(PreviousPage);
			buttonNextPage.onClick.AddListener(NextPage);
			dismissButton.onClick.AddListener(()=> EventManager.TriggerEvent(global::EventManager.Event.OnBack));
			
			alarm.OnComplete.AddListener(OnAlarmEnded);
		}
		
		private void Update()
		{
			// Keyboard navigation works only when not replaying, nothing is loading and the help
			// overlay is closed; the left arrow is also ignored on page 0.
			if (GetDisplayMode() != DisplayMode.Replay && !Loading.IsLoading())
			{
				if (!IsHelpSelectorShowing())
				{
					if (Input.GetKeyUp(KeyCode.LeftArrow) && GetPage() > 0)
					{
						PreviousPage();
						buttonNextPage.OnHoverExit(); //HACK: fix bug with hover image stuck on buttons
						buttonPrevPage.OnHoverExit();
					}
					else if (Input.GetKeyUp(KeyCode.RightArrow))
					{
						var pageIndex = GetPage();
						var pl = GetPageLoader();
						var isLastPageToShow = IsLastPageToShow(pageIndex); //If the view is in manual mode, and we are at the last page to show

						//When loading new books - previousLoader.IsNextPageAvailable(i) can be false due to _nextPages being empty, while page.First() is not.
						//This check will skip the calls to IsNextPageAvailable when going "forwards" while the page loader is still loading.
						if (startArgs.Book.ReadingFormat == BookReadingFormat.EPUB_BASED)
						{
							// For EPUB books the right arrow does nothing while the next page is
							// not ready, unless this is already the last page, in which case the
							// checks below or SetPage end the session.
							if (!isLastPageToShow && !GetPageLoader().IsNextPageAvailable(pageIndex))
								return;
						}

						// Each of the three checks requires a different EndRule, so at most one
						// can be true; the order only decides which early return runs.
						if (IsTimedAndRunOut())
						{
							EndBook(SessionTermination.RunOutOfTime);
							return;
						}

						if (IsPastWordLimit(pl, pageIndex))
						{
							EndBook(SessionTermination.ReadMaximumNumberOfWords);
							return;
						}

						if (IsPastPageLimit(pageIndex))
						{
							EndBook(SessionTermination.ReadMaximumNumberOfPages);
							return;
						}

						// If none of the limits apply, NextPage still goes through SetPage, which
						// ends the book when the current page is the real end page.
						NextPage();
						buttonNextPage.OnHoverExit(); //HACK: fix bug with hover image stuck on buttons
						buttonPrevPage.OnHoverExit();
					}
				}
			}
		}

		/// <summary>
		/// Hiding resets the session position and clears the pages of every cached loader, but the
		/// loaders stay in the dictionary for reuse; the method returns 0 whatever the base call
		/// returned.
		/// </summary>
		public override float Hide(bool immediately)
		{
			base.Hide(immediately);
			Debug.Log("When are we hiding GuiBook exactly?");
			helpOverlay.Hide(immediately);
			gameObject.SetActive(false);
			currentPageIndex = 0;
			ClearPages();

			return 0f;
		}

		/// <summary>
		/// The help overlay is closed only on a reset show, so a plain refresh keeps any open help.
		/// </summary>
		public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
		{
			base.Show(reset, refresh, subscreens);
			gameObject.SetActive(true);

			if (reset)
				helpOverlay.Hide(false);

			return 0f;
		}

		public override bool IsOverlay()
		{
			return false;
		}

		public override string GetScreenNameKey()
		{
			return "screen.book";
		}

		/// <summary>
		/// While reading, only EndReading is offered; every other mode gets Logout and Exit.
		/// </summary>
		public override GuiMenu.MenuOption[] GetMenuOptions()
		{
			if (GetDisplayMode() == DisplayMode.Read)
				return new []{ GuiMenu.MenuOption.EndReading };

			return new [] { GuiMenu.MenuOption.Logout, GuiMenu.MenuOption.Exit };
		}

		public override Selectable GetFirstSelectable()
		{
			return null;
		}

		public override void SetNextNavigation(Selectable sel)
		{

		}

		/// <summary>
		/// Writes diagnostic values. The argument book fields go under the Args prefix only when
		/// the arguments' BookInfo is a different object from the loaded bookInfo; the loaded
		/// book's fields are then written without a prefix.
		/// </summary>
		public override void CollectCustomData(DataCollector data)
		{
			base.CollectCustomData(data);
			var bookStartArgs = GetStartArgs();
			if (bookStartArgs != null)
			{
				var loader = GetPageLoader();
				if (loader != null)
				{
					using (data.Prefix($"PageLoader"))
					{
						loader.CollectCustomData(data);
					}
				}
			}

			// Evaluates to null when no layout measures were created in LoadBook.
			data["ActiveBookLayout"] = ActiveBookLayout?.data?.Count;
			if (bookStartArgs != null && !bookStartArgs.Equals(null))
			{
				data["PlannedReadingId"] = bookStartArgs.PlannedReadingId;
				if (bookStartArgs.BookInfo != null &&
				    bookStartArgs.BookInfo != bookInfo)
				{
					using (data.Prefix($"Args"))
					{
						data["BookId"] = bookStartArgs.BookInfo.Id;
						data["BookTitle"] = bookStartArgs.BookInfo.Metadata.Title;
						data["Language"] = bookStartArgs.BookInfo.Metadata.Language;
						if (bookStartArgs.BookInfo.BookBundles != null)
						{
							data["BookBundles"] =
								string.Join(",",
									bookStartArgs.BookInfo.BookBundles.Select(bb => bb.Name));
						}
					}
				}

				data["DisplayMode"] = bookStartArgs.DisplayMode.ToString();

				if (bookStartArgs.BookLayout != null)
				{
					data["BookFont"] = bookStartArgs.BookLayout.Font;
					data["BookVersion"] = bookStartArgs.BookLayout.BookVersion;
					data["Resolution"] =
						string.Join(",", bookStartArgs.BookLayout.Resoultion.Select(value => value.ToString()));
					data["LayoutVersion"] = bookStartArgs.BookLayout.LayoutVersion;
				}

				if (bookStartArgs.ReadingSettings != null)
				{
					data["AllowedHelp"] =
						string.Join(",", bookStartArgs.ReadingSettings.AllowedHelp.Select(rht => rht.ToString()));
					data["StartRule"] = bookStartArgs.ReadingSettings.StartRule;
					data["StartValue"] = bookStartArgs.ReadingSettings.StartValue;
					data["EndRule"] = bookStartArgs.ReadingSettings.EndRule;
					data["EndValue"] = bookStartArgs.ReadingSettings.EndValue;
				}

				data["StartPage"] = bookStartArgs.StartPage;

				data["Watermark"] = bookStartArgs.Watermark;
			}

			if (bookInfo != null)
			{
				data["BookId"] = bookInfo.Id;
				data["BookTitle"] = bookInfo.Metadata.Title;
				data["Language"] = bookInfo.Metadata.Language;
				if (bookInfo.BookBundles != null)
				{
					data["BookBundles"] =
						string.Join(",",
							bookInfo.BookBundles.Select(bb => bb.Name));
				}

				data["PageIndex"] = currentPageIndex;
				if (currentPage != null)
				{
					data["FirstIndex"] = currentPage.FirstIndex;
					data["FirstTokenIndex"] = currentPage.FirstTokenIndex;
					data["LastIndex"] = currentPage.LastIndex;
					data["LastTokenIndex"] = currentPage.LastTokenIndex;
				}
			}

			data["EndBookSource"] = EndBookSource;
		}

		/// <summary>
		/// Jobs are added only when the arguments have neither a layout nor a book. They share the
		/// carry key "book": content first, then metadata that is attached to that book, then
		/// Book.Load on the async runner. loadBeforeShow is set to true in every case.
		/// </summary>
		public void AddAsyncJobs(LoadingTask loadAsync, out bool loadBeforeShow)
		{
			var args = GetStartArgs();
			if (args.BookLayout == null && args.Book == null)
			{
				// The fake book is built from a local ink folder instead of being fetched from the
				// server.
				if (args.BookInfo.Id == global::Books.Fakes.FakeBook.Id)
				{
					Debug.Log("OUR FAKE BOOK!!!!!!!!!!!!!!");
					loadAsync.AddJob("GetBookContent", t =>
					{
						var d = global::Books.Fakes.GetFolderData();
						Books.Book book = new InkFolderBook(d.FolderPath, args.BookInfo, d.RecompileInk);
						t.MarkJobSuccess("book", book);
					});
				}
				else
				{
					Debug.Log(JsonConvert.SerializeObject(args.BookInfo));
					loadAsync.AddJob("GetBookContent", t => t.Server.GetBook(
						args.BookInfo,
						(r, s) => t.MarkJobSuccess("book", r),
						(e, s) => t.MarkJobFailed()));
				}

				// Reads the book that GetBookContent put in the carry under "book", so this job
				// must run after that one.
				loadAsync.AddJob("GetBookInfo", lt => lt.Server.GetBookMeta(
					args.BookInfo,
					(r, s) =>
					{
						lt.GetCarry().GetValue<Books.Book>("book").Info.Metadata = r;
						lt.MarkJobComplete();
					},
					(e, s) => lt.MarkJobFailed()
				));

				// LoadBookData runs through AsyncRunner on the Runner's MonoBehaviour, and
				// exceptions are passed to ExceptionLogger.LogException.
				loadAsync.AddJob("LoadBookDataAsync",
					(t) => AsyncRunner.RunAsync(Runner.GetMono(), () => LoadBookData(t), ExceptionLogger.LogException));
			}

			loadBeforeShow = true;
		}

		/// <summary>
		/// Fails the job when the carry holds no book, and marks success only after Book.Load
		/// returns.
		/// </summary>
		void LoadBookData(LoadingTask task)
		{
			UnityDebug.LogMethod(task);
			var book = task.GetCarry().GetValue<Books.Book>("book");
			if (book != null)
			{
				book.Load();
				task.MarkJobSuccess();
			}
			else
			{
				task.MarkJobFailed();
			}
		}

		/// <summary>
		/// GetStartArgs returns the stored object, so this fills it in place. The book also acts as
		/// the image resolver. Saved choices are replayed only when the book yields a resolver and
		/// ChoiceProgress is non-empty.
		/// </summary>
		public void ProcessResult(LoadingCarry carry)
		{
			var book = carry.GetValue<Books.Book>("book");
			var args = GetStartArgs();
			args.Book = book;
			args.ImageResolver = book;
			args.ChoiceResolver = book.GetChoiceResolver();
			if (args.ChoiceResolver != null && args.ChoiceProgress?.Length > 0)
			{
				args.ChoiceResolver.SetInitialChoices(args.ChoiceProgress);
			}

			Initialize(args);
		}

		#endregion

		/// <summary>
		/// When the arguments carry neither Book nor BookLayout, this only stores them and returns.
		/// Loading is then left to AddAsyncJobs and ProcessResult, and ProcessResult calls back
		/// here with Book set.
		/// </summary>
		public void Initialize(BookStartArgs args)
		{
			EndBookSource = null;
			startArgs = args;

			if (args.Book == null && args.BookLayout == null) return;

			//HACK: some plannings have null font, which will break book loading if user has sets none in settings.
			if (startArgs.ReadingSettings.Font == null)
			{
				Debug.Log($"Ensuring Font");
				startArgs.ReadingSettings.Font = "Quicksand";
			}
			//END HACK

			LoadBook(args.BookInfo, args.BookLayout, args.Book, args.ImageResolver, args.ChoiceResolver);
			// The reading format is passed so that EPUB books hide the page number and keep their
			// navigation buttons as they are.
			SetDisplayMode(args.DisplayMode, args.Book?.ReadingFormat);
			watermark.SetTextSafe(args.Watermark);
			watermark.gameObject.SetActive(!string.IsNullOrEmpty(args.Watermark));

			// A null AllowedHelp makes rhs null, and SetAllowedReadingHelp then allows every help
			// type. Help is interactive in every mode except Replay.
			var rhs = args.ReadingSettings.AllowedHelp?.Select(ReadingHelpFactory.Create).Where(h => h != null);
			SetAllowedReadingHelp(rhs, args.DisplayMode != DisplayMode.Replay);

			DismissHelpSelector();

			// Help options that highlight words are handed to the loader so pages can mark words
			// when they are built.
			var highlighters = helpOverlay.allHelpOptions.Where(rh => rh is IWordHighlighter).Select(rh => rh as IWordHighlighter).ToList();
			
			Debug.Log($"Initialize 1");
			var loader = GetPageLoader();
			Debug.Log($"Initialize 2");
			loader.wordHighlighters = highlighters;
			Debug.Log($"Initialize 3");
			// Probes the requested start page. If it cannot be built, the start page is moved to
			// the loader's last page index and the miss is reported.
			var actualPage = loader.GetPage(args.StartPage);
			Debug.Log($"Initialize 4");
			if (actualPage == null)
			{
				var lastPageIndex = loader.GetLastPageIndex();
				DRASATORRaygun.SendRaygun($"Unable to load the wanted page {args.StartPage}, last page {lastPageIndex}");
				args.StartPage = lastPageIndex;
			}
				
			Debug.Log($"Initialize 5");

			if (args.DisplayMode == DisplayMode.Read)
			{
				if (args.ReadingSettings.EndRule == ReadingSettings.TerminationRule.TimeReached)
				{
					// EndValue is multiplied by 60 before SetTime, so an EndValue of 5 becomes
					// 300.
					alarm.SetTime((int)args.ReadingSettings.EndValue * 60);
					alarm.StartTimer();
					alarm.gameObject.SetActive(true);
				}
				else
				{
					alarm.gameObject.SetActive(false);
				}
			}
			else
			{
				alarm.gameObject.SetActive(false);
			}
			Debug.Log($"Initialize 6");
			// The first page goes through the same SetPage path as normal navigation, including
			// the time check.
			SetPage(args.StartPage);
			Debug.Log($"Initialize 7");
			// OnBeginBook is raised only for Read sessions; other modes open the book silently.
			if (args.DisplayMode == DisplayMode.Read)
			{
				gameObject.SetActive(true);
				EventManager.TriggerEvent(global::EventManager.Event.OnBeginBook, this, this);
			}
			Debug.Log($"Initialize 8");
		}

		/// <summary>
		/// The page number is hidden for EPUB books. Validate, and any mode without a case, changes
		/// only the stored mode and the page number.
		/// </summary>
		public void SetDisplayMode(DisplayMode newMode, BookReadingFormat? bookReadingFormat)
		{
			displayMode = newMode;

			pageNumber.gameObject.SetActive(bookReadingFormat != BookReadingFormat.EPUB_BASED);
			
			switch (newMode)
			{
				case DisplayMode.Read:
					if (bookReadingFormat != BookReadingFormat.EPUB_BASED)
					{
						buttonNextPage.gameObject.SetActive(true);
						buttonPrevPage.gameObject.SetActive(true);
					}
					// Read mode resets the help audio volume to full.
					helpOverlay.AudioSource.Volume = 1f;
					dismissButton.gameObject.SetActive(false);
					ownBackground.gameObject.SetActive(false);
					break;

				case DisplayMode.Replay:
					buttonNextPage.gameObject.SetActive(false);
					buttonPrevPage.gameObject.SetActive(false);
					dismissButton.gameObject.SetActive(false);
					ownBackground.gameObject.SetActive(false);
					break;

				case DisplayMode.Browse:
					buttonNextPage.gameObject.SetActive(true);
					buttonPrevPage.gameObject.SetActive(true);
					dismissButton.gameObject.SetActive(true);
					ownBackground.gameObject.SetActive(true);
					break;
			}
		}



		/// <summary>
		/// Given a page index, we detect which wordIndex represents the smallest visible index on them.
		/// This method might skip empty pages.
		/// </summary>
		/// <param name="pageIndex">The page to search</param>
		/// <returns></returns>
		int GetFirstWordIndexFromPage(int pageIndex)
		{
			// Walks forward past empty pages and returns the smallest non-negative word index on
			// the first page that has words. For example, if pages 3 and 4 are empty and page 5
			// holds words 120–180, it returns 120. It returns -1 when the loader runs out of
			// pages.
			int curIndex = pageIndex;
			var pageLoader = GetPageLoader();
			IPage page;
			do
			{
				//Move one page forward until a non-empty page is reached
				page = pageLoader.GetPage(curIndex++);
			} while (page != null && page.GetWords().IsEmpty());


			if (page != null)
			{
				return page.GetWords().Where(w => w.GetIndex() >= 0).Min(w => w.GetIndex());
			}

			Debug.LogWarningFormat($"Unable to find a word index after page {pageIndex}");

			//N/A
			return -1;
		}

		/// <summary>
		/// Clears pages in every cached loader, not just the active one.
		/// </summary>
		public void ClearPages()
		{
			foreach (var loader in pageLoaders.Values)
				loader.ClearPages();
		}

		/// <summary>
		/// Steps back one page; bounds and end checks are left to SetPage.
		/// </summary>
		public void PreviousPage()
		{
			if (Headbox == null || !Headbox.IsShowing())
				SetPage(GetPage() - 1);
		}

		public void NextPage()
		{
			if (Headbox == null || !Headbox.IsShowing())
				SetPage(GetPage() + 1);
		}

		/// <summary>
		/// Records the choice in the active loader's resolver and then moves one page forward. It
		/// throws when the loader has no resolver.
		/// </summary>
		private void MakeChoice(MonoBehaviour obj, MakeChoiceEventValue data)
		{
			//We don't need to check if client_only is true, since the button is non-interactive, only to be used for display.
			var choiceResolver = GetPageLoader()?.GetChoiceResolver();
			if (choiceResolver != null)
			{
				choiceResolver.MakeChoice(data.ChoiceId, data.SelectedIndex);
				NextPage();
			}
			else
			{
				throw new Exception("ChoiceResolver not found");
			}
		}

		/// <summary>
		/// Does nothing, not even OnPrePageChange, when there is no loader or it has no layout
		/// measures. OnPrePageChange is raised before the end checks, so listeners see it even when
		/// the page does not change.
		/// </summary>
		public void SetPage(int i)
		{
			var loader = GetPageLoader();

			// This breaks our cheeky system that we use to lock in movement animations, so we only do this early return below
			if (loader?.GetLayoutMeasures() == null)
				return;

			EventManager.TriggerEvent(global::EventManager.Event.OnPrePageChange, this, i);
			if (IsTimedAndRunOut())
			{
				EndBook(SessionTermination.RunOutOfTime);
				return;
			}

			// Only forward moves from the last page end the session, and only in Read mode; in
			// other modes such a move is ignored. For example, if the last page is 10, SetPage(11)
			// ends the book and SetPage(9) goes back normally.
			if (IsLastPageToShow(currentPageIndex) && i > currentPageIndex)
			{
				if (GetDisplayMode() == DisplayMode.Read)
				{
					var reason = GetTerminationCause(currentPageIndex);
					EndBook(reason);
				}
			}
			else
			{
				// The old index is kept so it can be restored if the new page cannot be built.
				int previousPageIndex = currentPageIndex;
				currentPageIndex = i;

				//New epub_format book -> make sure the next hydrated partition exists
				if (startArgs.Book is { ReadingFormat: BookReadingFormat.EPUB_BASED }) 
				{
					// EPUB books get a fresh token loader on every page change.
					ReLoadBook(startArgs.BookLayout, startArgs.Book);
				}

				//Loading page
				if (GetPageLoader().GetPage(currentPageIndex) != null)
				{
					if (currentPage != null)
						currentPage.Hide();

					currentPage = GetPageLoader().GetPage(currentPageIndex);

					currentPage.Show();

					if (GetDisplayMode() == DisplayMode.Replay)
						currentPage.UpdateDynamicElements();
				}
				else	//Something went wrong and the page couldn't be loaded. Likely page index out of bounds
				{
					Debug.LogError($"Can't load page {i} restoring old page {previousPageIndex}");
					// The visible page and index are left unchanged, so an out-of-range request is
					// a no-op apart from the events already raised.
					currentPageIndex = previousPageIndex;
					return;
				}

				UpdatePageChangers(currentPageIndex);
				// Shown one-based, so index 0 displays "1".
				pageNumber.text = (currentPageIndex + 1) + "";

				EventManager.TriggerEvent(global::EventManager.Event.OnPageChanged, currentPage.GetMonoBehaviour());
			}
		}



		/// <summary>
		/// Only Read and Browse show page buttons; the second Show argument is true only in Read.
		/// The previous button is hidden on page 0. The next button is marked last when an end
		/// condition holds, and for EPUB books it is shown only if this is the last page or the
		/// next page is already available.
		/// </summary>
		private void UpdatePageChangers(int pageIndex)
		{
			if (displayMode == DisplayMode.Read || displayMode == DisplayMode.Browse)
			{
				var editerEnalbe = displayMode == DisplayMode.Read;
				buttonPrevPage.SetLast(false);
				buttonPrevPage.Show(pageIndex > 0, editerEnalbe);

				bool isLast = IsLastPageToShow(pageIndex);
				buttonNextPage.SetLast(isLast);

				//When loading new books - previousLoader.IsNextPageAvailable(i) can be false due to _nextPages being empty, while page.First() is not.
				//This check will skip the calls to IsNextPageAvailable when going "forwards" while the page loader is still loading.
				if (startArgs.Book.ReadingFormat == BookReadingFormat.EPUB_BASED)
					buttonNextPage.Show(isLast || GetPageLoader().IsNextPageAvailable(pageIndex), editerEnalbe);
				else
					buttonNextPage.Show(true, editerEnalbe);
			}
		}

		/// <summary>
		/// Lock animation for next screen
		/// </summary>
		/// <param name="relativeAmount"></param>
		public void Scale(float relativeAmount)
		{
			// Uniform scale of the page container; UndoScale sets it back to 1.
			scaleContainer.transform.localScale = Vector3.one * relativeAmount;
		}

		public void UndoScale()
		{
			scaleContainer.transform.localScale = Vector3.one;
		}


		/// <summary>
		/// Lock animation for next screen
		/// </summary>
		public void Position(Vector2 screen)
		{
			// Only the first call saves the original position, so repeated calls during one
			// animation still restore to where it started.
			if (prevPosition == Vector3.zero)
				prevPosition = scaleContainer.transform.position;
			scaleContainer.position = screen;
		}

		public void UndoPosition()
		{
			// Restores the saved position once and then clears it, so a second undo does nothing.
			if (prevPosition != Vector3.zero)
			{
				scaleContainer.transform.position = prevPosition;
				prevPosition = Vector3.zero;
			}
		}

		/// <summary>
		/// Records the cause, stops the alarm and raises OnSessionEndOfBook with the cause; hiding
		/// the screen is left to the listeners.
		/// </summary>
		private void EndBook(SessionTermination source)
		{
			EndBookSource = source;
			UnityDebug.LogMethod(source);
			alarm.StopTimer();
			EventManager.TriggerEvent(global::EventManager.Event.OnSessionEndOfBook, this, source);
		}
		
		/// <summary>
		/// Ignored outside Read mode. Since &amp;&amp; binds tighter than ||, timed sessions, and
		/// word-limit sessions not yet on their last page, raise OnSessionTerminated without a
		/// cause. Every other case ends the book with PressedTerminateButton.
		/// </summary>
		private void EndBookManually()
		{
			if(GetDisplayMode() != DisplayMode.Read)
			{
				return;
			}
			alarm.StopTimer();
			if(GetStartArgs().ReadingSettings.EndRule == ReadingSettings.TerminationRule.TimeReached ||
				GetStartArgs().ReadingSettings.EndRule == ReadingSettings.TerminationRule.WordIndexReached && !IsLastPageToShow(GetPage()))
			{
				EventManager.TriggerEvent(global::EventManager.Event.OnSessionTerminated);
			}
			else
				EndBook(SessionTermination.PressedTerminateButton);
		}

		public Vector2 GetResolution()
		{
			return scaleContainer.sizeDelta;
		}

		private DisplayMode GetDisplayMode()
		{
			return displayMode;
		}

		public bool IsEndPage(int pageIndex)
		{
			return GetPageLoader().IsEndPage(pageIndex);
		}

		public BookInfo GetCurrentBookInfo()
		{
			return bookInfo;
		}

		/// <summary>
		/// A layout passed in the arguments takes precedence over the loader's own measures.
		/// </summary>
		public BookLayout GetLayoutMeasures()
		{
			if (!GetStartArgs().Equals(null))
			{
				//This is a clientside-made book, use its layout instead.
				if (GetStartArgs().BookLayout != null)
				{
					return GetStartArgs().BookLayout;
				}
			}

			return GetPageLoader().GetLayoutMeasures();
		}

		public int GetPage()
		{
			return currentPageIndex;
		}

		/// <summary>
		/// While help is showing, the overlay's centre word is the only candidate. An animating
		/// overlay or an empty page returns null with distance float.MaxValue.
		/// </summary>
		public Word GetClosestWord(Vector2 screenPos, out float distance)
		{
			if (IsHelpSelectorShowing())
			{
				if (helpOverlay.IsAnimating())
				{
					distance = float.MaxValue;
					return null;
				}
				Word helpWord = helpOverlay.GetCenterWord();
				distance = helpWord.GetGUIPosition().Distance(screenPos);
				return helpWord;
			}
			//Compute the word with the closest GUI position to the pos given
			if (currentPage.GetWords().Count() == 0)
			{
				distance = float.MaxValue;
				return null;
			}

			// Picks the word whose GUI position is nearest to the given point and reports that
			// same distance.
			Word word = currentPage.GetWords().MinBy(w => w.GetGUIPosition().Distance(screenPos));
			distance = word.GetGUIPosition().Distance(screenPos);

			return word;
		}

		public Rect GetScaledPos()
		{
			return scaleContainer.GetGUIPosition();
		}

		public Word GetWord(int index)
		{
			return GetPageLoader().GetWord(index);
		}

		/// <summary>
		/// Returns null when no page has been shown yet.
		/// </summary>
		public Tuple<int, int> GetVisibleWordIndices()
		{
			if (currentPage != null)
				return new Tuple<int, int>(currentPage.FirstIndex, currentPage.LastIndex);
			return null;
		}

		public BookStartArgs GetStartArgs()
		{
			return startArgs;
		}

		/// <summary>
		/// None is ignored. If the requested type is not allowed, every help type is enabled rather
		/// than just the requested one.
		/// </summary>
		public void SecureHelpMode(ReadingHelpType helpType)
		{
			if (helpType == ReadingHelpType.None) return;
			if (helpOverlay.GetAllowedReadingHelp().Any(h => h.GetHelpType() == helpType))
				return;
			SetAllowedReadingHelp(null, displayMode != DisplayMode.Replay);
		}

		/// <summary>
		/// Rejects a null request, a missing or negative word index, or None. A help type that is
		/// not allowed is logged and nothing is shown. Words without a letter are also skipped.
		/// </summary>
		public void ShowHelpSelector(HelpSelectedEventValue selectedHelp)
		{
			if(selectedHelp == null || selectedHelp.WordIndex == null || selectedHelp.WordIndex.Value < 0 ||
				selectedHelp.HelpMode == ReadingHelpType.None)
			{
				return;
			}
			var validHelpRequest = true;
			var allowed = helpOverlay.GetAllowedReadingHelp();
			if (allowed == null || allowed.Count() == 0 || !allowed.Any(h => h.GetHelpType() == selectedHelp.HelpMode))
			{
				validHelpRequest = false;
				Debug.LogWarningFormat("Help denied in reading.");
			}
			var word = GetWord(selectedHelp.WordIndex.Value);
			if (validHelpRequest && word != null && word.GetText().Any(char.IsLetter))
			{
				// Lookup the actual word measure in the cache
				var bookMeasure = GetLayoutMeasures();
				// Looks up the page layout that holds this word, not the current page, so a
				// measure cached by OnHelpSelected is found for the word's own page.
				var page = bookMeasure.GetPageLayout(bookMeasure.GetPage(selectedHelp.WordIndex.Value));
				var pair = new PageLayout.WordHelpPair(selectedHelp.WordIndex.Value, selectedHelp.HelpMode);
				var wm = page.CenterWords.TryGetWithDefault(pair);

				// Outside Replay the overlay is told to stop on the word.
				var stopOnWord = GetDisplayMode() != DisplayMode.Replay;
				if (wm != null)
					helpOverlay.Show(word, selectedHelp.HelpMode, wm.WordRaw, stopOnWord);
				else
					helpOverlay.Show(word, selectedHelp.HelpMode, stopOnWord);
			}
		}
		
		/// <summary>
		/// Picks the allowed help type with the lowest enum value. If the word is highlighted,
		/// Definitions is used instead, and the event handler above then checks that it is allowed.
		/// </summary>
		void ShowHelpSelector(int wordIndex)
		{
			if(wordIndex < 0)
				return;
			
			var allowed = helpOverlay.GetAllowedReadingHelp();
			if(allowed.Count() == 0)
			{
				return;
			}
			
			// select the lowest value ReadingHelp
			var hType = allowed.Min(rh => rh.GetHelpType());
			
			var word = GetWord(wordIndex);
			if(word.GetText().Length == 0)
				return;
			
			//Check to see if this word is highlighted, in which case we should automatically show definitions.
			if (word.HighLight != null)
			{
				hType = ReadingHelpType.Definitions;
			}
			
			// Goes through OnSelectHelp, whose subscriber in Awake calls the event overload of
			// ShowHelpSelector, so other listeners see the request too.
			EventManager.TriggerEvent(global::EventManager.Event.OnSelectHelp, this,
				new HelpSelectedEventValue(wordIndex, hType));
		}

		public void DismissHelpSelector()
		{
			helpOverlay.Hide(false);
		}

		public bool IsHelpSelectorShowing()
		{
			return helpOverlay.IsShowing();
		}

		public GuiBookHelp GetHelpOverlay()
		{
			return helpOverlay;
		}

		[CanBeNull]
		public Word GetHelpWord()
		{
			if (IsHelpSelectorShowing())
			{
				return helpOverlay.GetCenterWord();
			}
			return null;
		}

		/// <summary>
		/// A null list means every help type the factory can create.
		/// </summary>
		void SetAllowedReadingHelp(IEnumerable<ReadingHelp> helpIds, bool isInteractive)
		{
			if (helpIds == null)
				helpOverlay.SetAllowedReadingHelp(ReadingHelpFactory.CreateAll(), isInteractive);
			else
			{
				helpOverlay.SetAllowedReadingHelp(helpIds, isInteractive);
			}
		}

		/// <summary>
		/// Acts only while the overlay is open; a null array clears all colouring.
		/// </summary>
		public void ColorHelpCharacters(int[] characterIndices)
		{
			if (helpOverlay.IsShowing())
			{
				if (characterIndices == null)
					helpOverlay.ClearColoring();
				else
				{
					helpOverlay.ColorOnlyCharacters(characterIndices);
				}
			}
		}
		
		/// <summary>
		/// Caches the overlay's measure of the word per word and help type in the current page's
		/// layout, only the first time. Later ShowHelpSelector calls can then pass the raw word
		/// from the cache to the overlay.
		/// </summary>
		private void OnHelpSelected(MonoBehaviour source, object payload)
		{
			var eventValue = payload as HelpSelectedEventValue;
			int wordIndex = eventValue.WordIndex.Value;
			ReadingHelpType hType = eventValue.HelpMode;

			// Upsert the word measurements to the page cache, only if not already created in ShowHelpSelector, or similar method
			var page = GetLayoutMeasures().GetPageLayout(currentPageIndex);
			var pair = new PageLayout.WordHelpPair(wordIndex, hType);
			if (!page.CenterWords.ContainsKey(pair))
			{
				var word = GetWord(wordIndex);
				var center = helpOverlay.GetCenterWord().Label;
				var measure = new WordMeasure(word.GetText(), center.GetVisibleText(), wordIndex, word.GetTokenIndex(), word.FontSize, word.IsBold, word.IsItalic, helpOverlay.GetFinalWordPosition().ToJsonRect(), center.GetCharacterWidths(center.GetVisibleText()));
				page.CenterWords.Add(pair, measure);
			}
		}

		/// <summary>
		/// A layout's font overrides the settings font, which matches the font that GetPageLoader
		/// without arguments later uses, so both find the same loader. Book-based loads use lazy
		/// tokens and create layout measures if the loader has none. Layout-only loads add the
		/// stored page layouts and default load options.
		/// </summary>
		private void LoadBook(BookInfo info, BookLayout layout, Books.Book book, IImageResolver imageResolver, [CanBeNull] IChoiceResolver choiceResolver)
		{
			// Must be set before GetPageLoader, because a new loader reads bookInfo's reading
			// format.
			bookInfo = info;
			var settingsFont = GetStartArgs().ReadingSettings.Font;
			var settingsFontSize = GetStartArgs().ReadingSettings.FontSize;
			if (layout != null)
			{
				settingsFont = layout.Font;
			}

			var pageLoader = GetPageLoader(info, layout, settingsFont);
			helpOverlay.Hide(true);
			ITokenLoader tokenLoader;
			if (book != null)
			{
				tokenLoader = new LazyTokenLoader(book);
				pageLoader.BookLoadOptions = book.LoadOptions;
				if (pageLoader.GetLayoutMeasures() == null)
				{
					var measure = pageLoader.CreateLayoutMeasures();
					measure.BookId = book.BookId;
					measure.BookVersion = book.Info.FileVersion;
					ActiveBookLayout = measure; //Almost got the same values as above setting.
				}
			}
			else
			{
				tokenLoader = new LayoutTokenLoader(layout);
				pageLoader.AddPageLayouts(layout);
				pageLoader.BookLoadOptions = BookLoadOptions.GetDefault();
			}

			pageLoader.SetTokens(tokenLoader, imageResolver, choiceResolver, info.Metadata.Language);
			pageLoader.Font = settingsFont;
			pageLoader.FontSize = settingsFontSize;

			// Both branches set the same size; the else branch also logs the screen size.
			if(layout != null)
			{
				//HACK: When the layout measures of a calibration book is found, it likely is from a different resolution.
				//      In such cases, update the resolution.
				scaleContainer.sizeDelta = Controller.GuiSize;
			}
			else
			{
				Debug.LogFormat("Setting Size Delta {0}, {1}", UnityEngine.Screen.width, UnityEngine.Screen.height);
				scaleContainer.sizeDelta = Controller.GuiSize;
			}
		}

		/// <summary>
		/// Only the token loader is replaced; pages, fonts and layout measures stay as they are.
		/// </summary>
		private void ReLoadBook(BookLayout layout, Books.Book book)
		{
			var pageLoader = GetPageLoader();
			ITokenLoader tokenLoader = book != null ? new LazyTokenLoader(book) : new LayoutTokenLoader(layout);
			pageLoader.SetTokenLoader(tokenLoader);
		}

		/// <summary>
		/// Returns null when no start arguments are stored, and callers such as Update and
		/// Initialize then dereference the result.
		/// </summary>
		private PageLoaderBase GetPageLoader()
		{
			var bsa = GetStartArgs();
			if (bsa != null)
			{
				return GetPageLoader(bsa.BookInfo, bsa.BookLayout, bsa.ReadingSettings.Font);
			}
			Debug.Log("No start args = no page loader!");
			return null;
		}

		/// <summary>
		/// Creates or returns existing page loader for different screen resolutions.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="layout"></param>
		/// <param name="font"></param>
		/// <returns></returns>
		private PageLoaderBase GetPageLoader(BookInfo info, BookLayout layout, string font)
		{
			// With a layout, its own versions, resolution and font are used. Otherwise the current
			// screen size and the configured layout version are used.
			if(layout != null)
			{
				return GetPageLoader(
					layout.LayoutVersion, layout.BookId, layout.BookVersion, layout.Resoultion, layout.Font);
			}
			else
			{
				var resolution = new short[] { (short)UnityEngine.Screen.width, (short)UnityEngine.Screen.height };
				return GetPageLoader(Configuration.LAYOUT_VERSION, info.Id, info.FileVersion, 
									 resolution, font);
			}
		}

		private PageLoaderBase GetPageLoader(long layoutVersion, long bookId, long bookVersion, short[] resolution, string font)
		{
			//Page loaders are indexed by layout version, book id, book version and font
			var key = new[] { layoutVersion, bookId, bookVersion, font.GetHashCode() };
			if (!pageLoaders.ContainsKey(key))
			{
				var pageLoader = PageLoaderFactory.Create(pageContainer, bookInfo.Metadata.ReadingFormat);
				pageLoader.gameObject.name = $"PageLoader{key.BuildString("-")}";
				pageLoader.transform.SetParent(transform, false);
				// The page rectangle is inset by fixed margins; for a GuiSize of 1000×800 it
				// starts at (136.6, 76.8) with a width of 727 and a height of 593.
				pageLoader.PagePosition = new Rect(136.6f, 76.8f, Controller.GuiSize.x - 273f, Controller.GuiSize.y - 207f);
				pageLoaders.Add(key, pageLoader);
			}

			var loaderRet = pageLoaders[key];
			// Unity's overloaded equality also treats a destroyed loader as null; such a loader is
			// only logged and still returned.
			if (loaderRet == null)
			{
				Debug.LogFormat("Couldn't find page loader! GuiBook[{5}].GetPageLoader({0}, {1}, {2}, {3}({4})",
								layoutVersion, bookId, bookVersion, font.GetHashCode(), font, GetInstanceID());
			}
			return loaderRet;
		}

		private void OnAlarmEnded()
		{
			buttonPrevPage.SetLast(true);
			buttonNextPage.SetLast(true);
		}

		/// <summary>
		/// Inclusive range check; with FirstIndex 10 and LastIndex 20, index 20 is on the page and
		/// 21 is not. Empty pages never match.
		/// </summary>
		private bool WordIndexOnPage(Page page, int index)
		{
			return page.GetWords().Count() > 0 && !(page.FirstIndex > index || page.LastIndex < index);
		}

		/// <summary>
		/// Order decides the reported cause: a word limit before time, time before a page limit,
		/// and the end of the book last.
		/// </summary>
		private SessionTermination GetTerminationCause(int page)
		{
			// Each limit check requires its own EndRule, so apart from EndOfBook only the cause
			// for the rule in force can be returned.
			var pl = GetPageLoader();
			if (IsPastWordLimit(pl, page))
				return SessionTermination.ReadMaximumNumberOfWords;

			if (IsTimedAndRunOut())
				return SessionTermination.RunOutOfTime;

			if (IsPastPageLimit(page))
				return SessionTermination.ReadMaximumNumberOfPages;

			return SessionTermination.EndOfBook;
		}

		private bool IsLastPageToShow(int pageIndex)
		{
			var pl = GetPageLoader();
			// True on the loader's end page, or when the active limit is reached on this page. The
			// time check does not depend on the page, so once the alarm ends, every page counts as
			// last.
			return pl.IsEndPage(pageIndex) || IsPastWordLimit(pl, pageIndex) || IsTimedAndRunOut() ||
			       IsPastPageLimit(pageIndex);
		}

		private bool IsTimedAndRunOut()
		{
			return GetStartArgs().ReadingSettings.EndRule == ReadingSettings.TerminationRule.TimeReached &&
			       alarm.HasEnded();
		}

		private bool IsPastPageLimit(int pageIndex)
		{
			// The index is zero-based, so with an EndValue of 5, page index 5 is the last one
			// shown and pages 0 to 5 can be read.
			return GetStartArgs().ReadingSettings.EndRule == ReadingSettings.TerminationRule.PageReached &&
			       pageIndex >= (int)GetStartArgs().ReadingSettings.EndValue;
		}

		private bool IsPastWordLimit(PageLoaderBase pl, int pageIndex)
		{
			// An empty page gives -1 as its maximum, so it never reaches the target.
			return GetStartArgs().ReadingSettings.EndRule == ReadingSettings.TerminationRule.WordIndexReached &&
			       pl.HasPage(pageIndex) &&
			       pl.GetPage(pageIndex).GetWords().Max(w => w.GetIndex(), -1) >= GetTargetWordIndex(pl);
		}

		/// <summary>
		/// The target is recomputed on every call. For example, if the start page's first word is
		/// 200 and EndValue is 50, the target is 249, and the first page whose largest word index
		/// is at least 249 is the last one.
		/// </summary>
		private int GetTargetWordIndex(PageLoaderBase loader)
		{
			var firstWordIndex = GetWordIndexThroughPage(loader, GetStartArgs().StartPage);
			var settings = GetStartArgs().ReadingSettings;
			var wordIndex = (int)settings.EndValue;
			return firstWordIndex + wordIndex - 1;
		}

		/// <summary>
		/// Walks back over empty pages. A non-empty start page gives its smallest index. Otherwise
		/// it gives one past the largest index of the nearest earlier non-empty page, and 0 if none
		/// is found. For example, if page 4 is empty and page 3 holds 100–149, it returns 150.
		/// </summary>
		private int GetWordIndexThroughPage(PageLoaderBase loader, int pageIndex)
		{
			var index = pageIndex;
			IPage page = null;
			while (index >= 0 && (page = loader.GetPage(index)).GetWords().IsEmpty())
			{
				index--;
			}

			if (index < 0)
			{
				return 0;
			}
			else if (index == pageIndex)
			{
				return page.GetWords().Min(w => w.GetIndex());
			}
			else
			{
				return page.GetWords().Max(w => w.GetIndex() + 1);
			}
		}

		/// <summary>
		/// Tests the book object itself for the interface, whereas ProcessResult asks the book for
		/// its resolver.
		/// </summary>
		private bool TryGetIChoiceResolver(out IChoiceResolver result)
		{
			var cr = startArgs.Book as IChoiceResolver;
			if (cr != null)
				result = cr;
			else
				result = null;
			return cr != null;
		}


		private class LongArrayEqualityComparer : IEqualityComparer<long[]>
		{
			/// <summary>
			/// Arrays match only when they have the same length and equal elements in the same
			/// order.
			/// </summary>
			public bool Equals(long[] x, long[] y)
			{
				if (x.Length != y.Length)
					return false;
				for (long i = 0; i < x.Length; i++)
				{
					if (x[i] != y[i])
						return false;
				}

				return true;
			}

			public int GetHashCode(long[] obj)
			{
				// Folds the elements with multiplier 23; for [1, 2] it gives 17·23+1 = 392, then
				// 392·23+2 = 9018. Long overflow wraps in the default unchecked context before the
				// value is reduced to an int.
				long hash = 17;
				for (long i = 0; i < obj.Length; i++)
				{
					hash = hash * 23 + obj[i];
				}

				return hash.GetHashCode();
			}
		}


		/// <summary>
		/// Mutable and shared with the screen. ProcessResult fills Book, ImageResolver and
		/// ChoiceResolver, and Initialize may rewrite StartPage and ReadingSettings.Font.
		/// </summary>
		public class BookStartArgs
		{
			public BookInfo BookInfo { get; set; }
			public BookLayout BookLayout { get; set; }
			public Books.Book Book { get; set; }
			public IImageResolver ImageResolver { get; set; }
			[CanBeNull] public IChoiceResolver ChoiceResolver { get; set; }
			public DisplayMode DisplayMode { get; set; }
			public ReadingSettings ReadingSettings { get; set; }
			/// <summary>
			/// Zero-based page to open; it is also the base from which the word limit is counted.
			/// </summary>
			public int StartPage { get; set; }
			public long? PlannedReadingId { get; set; }
			public string Watermark { get; set; }
			/// <summary>
			/// Choices made earlier, replayed into the choice resolver before the book is shown.
			/// </summary>
			public MakeChoiceEventValue[] ChoiceProgress { get; set; }
		}
	}
}

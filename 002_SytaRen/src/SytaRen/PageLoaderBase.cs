/*
 * Turns a book's token stream into page layouts and then into displayed page objects, on demand. A
 * page first gets a layout, measured by the word layout group and stored in the shared BookLayout,
 * and then a page object built from that layout under the page area. Layouts are built in order,
 * because each one starts at the token and word after the previous page. GetPage, GetWord and the
 * pre-page-change event all lead to LoadPageLayout and LoadPage. The endFound flag, set according
 * to the book's end condition, stops further loading. Init, SetTokens and a layout set through
 * CreateLayoutMeasures, SetLayoutMeasures or AddPageLayouts must all be in place before pages are
 * requested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SytaRen.Books;
using SytaRen.Components.Page;
using SytaRen.Help;
using SytaRen.Screen;
using SytaRen.Screen.Controller;
using SytaRen.Services;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Extensions;
using PridaVia.Enum;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Debug = UnityEngine.Debug;
using Toggle = UnityEngine.UI.Toggle;
using static System.Math;
using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;
using SytaRen.Utilities.BBCode;

#pragma warning disable 0618

namespace SytaRen
{
	/// <summary>
	/// The subclasses shown here either change the end-page test or cap how many page objects stay
	/// alive.
	/// </summary>
	public abstract class PageLoaderBase
			: MonoBehaviour
			, ITextSettings
	{
		/// <summary>
		/// Used only in Start, to subscribe CheckForLoad.
		/// </summary>
		[Inject]
		public EventManager EventManager { private get; set; }

		[Inject]
		public Services.Configuration Configuration { protected get; set; }

		[Inject]
		public IErrorLogger ExceptionLogger { protected get; set; }

		[Inject]
		public IPage.Factory PageFactory { protected get; set; }

		[Inject]
		public WordLayoutGroupBaseFactory WordLayoutGroupBaseFactory { protected get; set; }

		[SerializeField]
		protected RectTransform uiPageArea = null;

		/// <summary>How many pages around of the currently displayed one should be ready for display.</summary>
		public static readonly int STAY_AHEAD;

		/// <summary>
		/// Raised with the page index after each page object is created and hidden.
		/// </summary>
		public OnPageLoadedEvent OnPageLoaded { get; } = new OnPageLoadedEvent();

		/// <summary>
		/// Holds the indices of pages whose layout was measured by this loader, not those merged in
		/// from an existing BookLayout. It is read by IsLayoutedNow and CollectCustomData.
		/// </summary>
		protected HashSet<int> layoutedNow;
		/// <summary>
		/// Holds the page objects currently alive, keyed by page index. There can be gaps after
		/// DestroyPage.
		/// </summary>
		protected Dictionary<int, IPage> pages;
		/// <summary>
		/// The layout record. Its keys are page indices. It can be created here, replaced, or
		/// merged into through AddPageLayouts.
		/// </summary>
		protected BookLayout layoutMeasures;

		protected WordLayoutGroupBase _wordLayoutGroup;
		protected ITokenLoader tokenLoader;
		protected IImageResolver imageResolver;
		/// <summary>
		/// The setter pushes the font to the word layout group, creating the group if needed, and
		/// to layoutMeasures. For that reason layoutMeasures must already exist when Font is set.
		/// New pages copy the value in LoadPage.
		/// </summary>
		public string Font
		{
			get { return _font; }
			set
			{
				_font = value;
				GetWordLayoutGroup().Font = value;
				GetLayoutMeasures().Font = value;
			}
		}
		/// <summary>
		/// Only copied to new pages. It is not passed to the layout group.
		/// </summary>
		public int FontSize { get; set; }

		[CanBeNull] protected IChoiceResolver choiceResolver;
		protected string language;
		public BookLoadOptions BookLoadOptions { get; set; }
		protected BookReadingFormat bookReadingFormat;
		private string _font;
		public Rect PagePosition { get; internal set; }
		/// <summary>
		/// Set after each measured layout. Once it is true, LoadPages and the extension loop in
		/// GetPage stop. LoadPage also refuses indices past the last layout while any page exists.
		/// </summary>
		protected bool endFound = false;

		/// <summary>
		/// Handed to every page through LoadPageData.
		/// </summary>
		internal List<IWordHighlighter> wordHighlighters = new List<IWordHighlighter>();
		protected bool isStarted = false;

		/// <summary>
		/// Creates empty collections. Start calls this again on its first run, so anything added
		/// before then is discarded.
		/// </summary>
		protected virtual void Awake()
		{
			layoutedNow = new HashSet<int>();
			pages = new Dictionary<int, IPage>();
		}

		/// <summary>
		/// Guarded by isStarted, so the call from Init and Unity's own Start call run the body only
		/// once.
		/// </summary>
		protected virtual void Start()
		{
			if (!isStarted)
			{
				Awake();
				isStarted = true;

				EventManager.SubscribeTo<int>(EventManager.Event.OnPrePageChange, CheckForLoad);
			}
		}

		[Zenject.Inject]
		public SytaRen.Screen.Controller.IScreenController ScreenController { protected get; set; }

		/// <summary>
		/// Factories call this right after instantiation. Start runs first so the collections
		/// exist. The format is stored before the word layout group is created, because the group
		/// factory reads bookReadingFormat.
		/// </summary>
		public void Init(RectTransform pageContainer, BookReadingFormat readingFormat)
		{
			Start();

			this.uiPageArea = pageContainer;
			this.bookReadingFormat = readingFormat;
			GetWordLayoutGroup().Initialize();
		}
		public virtual void ClearPages()
		{
			// The keys are copied to an array because DestroyPage removes entries from the
			// dictionary during the loop.
			foreach (var p in pages.Keys.ToArray())
			{
				DestroyPage(p);
			}
		}

		public void SetTokens(
				ITokenLoader tokenLoader,
				IImageResolver imageResolver,
				[CanBeNull] IChoiceResolver choiceResolver,
				string language)
		{
			// Clearing endFound lets a new token source be laid out past an earlier end.
			endFound = false;
			SetTokenLoader(tokenLoader);
			this.imageResolver = imageResolver;
			this.choiceResolver = choiceResolver;
			this.language = language;
		}

		public void SetTokenLoader(ITokenLoader tokenLoader)
		{
			this.tokenLoader = tokenLoader;
		}

		public bool HasTokens()
		{
			return tokenLoader != null;
		}

		/// <summary>
		/// Checks for a page object only, not for a layout.
		/// </summary>
		public bool HasPage(int index)
		{
			return pages.ContainsKey(index);
		}

		public int GetLastPageIndex()
		{
			return layoutMeasures.GetLastPage();
		}

		/// <summary>
		/// When there is no page object, one of three paths runs. If the layout exists, the page is
		/// built from it. If the index is past the last layout, layouts are measured one at a time
		/// until the index is reached or the end is found. Otherwise, when token 0 exists, layouts
		/// 0 through the index are measured, skipping existing ones. Example: layouts 0–3 exist and
		/// page 6 is requested, so layouts 4, 5 and 6 are measured before LoadPage(6).
		/// </summary>
		public virtual IPage GetPage(int index)
		{
			if (!HasPage(index))
			{
				if (layoutMeasures.GetPageLayout(index) != null)
				{
					LoadPage(index);
				}
				else if (index > layoutMeasures.GetLastPage())
				{
					while (layoutMeasures.GetLastPage() < index && !endFound)
					{
						LoadPageLayout(layoutMeasures.GetLastPage() + 1);
					}
				}
				else if (tokenLoader[0] != null)
				{
					for (var i = 0; i <= index; i++)
					{
						LoadPageLayout(i);
					}
				}

				LoadPage(index);
			}

			// If the page is still missing, the page and layout keys are logged and reported, and
			// null is returned.
			if (!HasPage(index))
			{
				var msg = $"GetPage({index}), pages=[{pages.Keys.BuildString(",")}] layoutedPages=[{layoutMeasures.data.Keys.BuildString(",")}], targetExists={HasPage(index)}, tokenLoader={tokenLoader.GetType().Name}";
				UnityEngine.Debug.LogWarningFormat(msg);
				ExceptionLogger.LogError("PageLoaderPageMiss", msg);
			}

			return pages.TryGetWithDefault(index, null);
		}

		/// <summary>
		/// Existing layouts are skipped. Open BBCode styles carry over from the previous page. They
		/// come from its recorded EndTokens or, when those are absent, from the scopes open at its
		/// first token. Page 0 starts with none.
		/// </summary>
		protected virtual void LoadPageLayout(int pageIndex)
		{
			if(layoutMeasures.data.ContainsKey(pageIndex))
			{
				return;
			}
			// This is -1 when the previous page has no layout.
			int categoryIndex = GetNextToken(pageIndex);
			var lastTokens = BBToken.Tokens.None;
			if (layoutMeasures.data.TryGetValue(pageIndex - 1, out var prev))
			{
				if (!prev.EndTokens.HasValue)
				{
					foreach (string openScope in tokenLoader.GetOpenScopes(prev.TokenBounds.First))
					{
						lastTokens = BBToken.ApplyToken(lastTokens, openScope, false);
					}
				}
				else
				{
					lastTokens = (BBToken.Tokens)prev.EndTokens.Value;
				}
			}

			int wordIndex = GetNextWordIndex(pageIndex);
			var pageMeasures = GetWordLayoutGroup().LoadPageData(tokenLoader, imageResolver, choiceResolver, categoryIndex, wordIndex, language, layoutMeasures, PagePosition, lastTokens, pageIndex);
			layoutMeasures.AddPageMeasures(pageIndex, pageMeasures);
			layoutedNow.Add(pageIndex);

			// The end is checked after each layout, and the final page is flagged IsLastPage.
			endFound = GetEndFound(pageIndex);
			if(endFound)
			{
				pageMeasures.IsLastPage = true;
				Debug.Log($"All Pages Loaded");
			}
		}

		/// <summary>
		/// With NextPagePresent, the end is reached when no token follows this page's last token.
		/// CustomCondition also requires BookLoadOptions.IsEnd(). Any other value throws.
		/// </summary>
		public bool GetEndFound(int pageIndex)
		{
			switch (BookLoadOptions.EndCondition)
			{
				case BookEndCondition.NextPagePresent:
					return !IsNextPageAvailable(pageIndex);
				case BookEndCondition.CustomCondition:
					return BookLoadOptions.IsEnd() && !IsNextPageAvailable(pageIndex);
				default:
					throw new ArgumentOutOfRangeException($"BookEndCondition: {BookLoadOptions.EndCondition}");
			}
		}

		/// <summary>
		/// Each read is null-guarded, so the snapshot also works before Awake or SetTokens.
		/// </summary>
		public virtual void CollectCustomData(DataCollector data)
		{
			data["Started"] = isStarted;
			data["EndFound"] = endFound;
			data["Language"] = language;
			data["ImageResolver"] = imageResolver?.GetType()?.Name;
			data["LayoutedPages"] = layoutedNow != null ? string.Join(", ", layoutedNow.ToArray()) : null;
			data["LayoutMeasures"] = layoutMeasures?.data?.Count;
			data["TokenLoader"] = tokenLoader?.GetType()?.Name;
		}

		/// <summary>
		/// Get loaded word with given index. Don't load new words. Only look for loaded ones.
		/// </summary>
		/// <param name="wordIndex">Index of word to fetch</param>
		/// <returns>Word instance, when wordIndex is indeed loaded, otherwise returns null.</returns>
		public Word GetWord(int wordIndex)
		{
			int firstLoadedWordIndex = GetLoadedPages().Min(p => p.Value.FirstIndex, -1);
			int loadedWordIndex = GetLoadedPages().Max(p => p.Value.LastIndex, -1);

			if (firstLoadedWordIndex > wordIndex)
			{
				Debug.LogWarningFormat("Trying to get loaded Word (index={0}) which is before the first loaded page.",
				                       wordIndex);
				return null;
			}

			// If given word index is loaded, but not displayed.
			// Need to load all words until end before given word index.
			while (loadedWordIndex < wordIndex && (GetLoadedPages().IsEmpty() || !IsEndPage(GetLoadedPages().Max(p => p.Key))))
			{
				LoadPages(1);
				loadedWordIndex = GetLoadedPages().MaxBy(kv => kv.Key).Value.LastIndex;
			}

			if (loadedWordIndex < wordIndex)
			{
				Debug.LogWarningFormat("Trying to get loaded Word (index={0}) which is after book end.", wordIndex);
				return null;
			}

			// Finds the page whose word range contains the index.
			var thatPage = GetLoadedPages().FirstOrDefault(kv => kv.Value.FirstIndex <= wordIndex && kv.Value.LastIndex >= wordIndex);

			if (thatPage.Value != null)
			{
				return thatPage.Value.GetWord(wordIndex);
			}

			Debug.LogWarningFormat("Unable to find WordIndex {0} even after loading.", wordIndex);
			return null;
		}

		/// <summary>
		/// Returns the live dictionary. Loading or destroying pages while enumerating it makes the
		/// enumeration throw.
		/// </summary>
		public IEnumerable<KeyValuePair<int, IPage>> GetLoadedPages()
		{
			return pages;
		}

		public BookLayout GetLayoutMeasures()
		{
			return layoutMeasures;
		}

		/// <summary>
		/// Replaces the layout with an empty one, stamped with the current GUI size rounded to
		/// shorts and the configured layout version.
		/// </summary>
		public BookLayout CreateLayoutMeasures()
		{
			layoutMeasures = CreateNewBookLayout();

			return GetLayoutMeasures();
		}

		public void SetLayoutMeasures(BookLayout layout)
		{
			layoutMeasures = layout;
		}

		/// <summary>
		/// Merges only page indices that are not already present, so existing layouts win. If there
		/// is no layout yet, the given object itself is adopted.
		/// </summary>
		public void AddPageLayouts(BookLayout layout)
		{
			if (layoutMeasures != null)
			{
				var addedKVs = layout.data.Where(kv => !layoutMeasures.data.ContainsKey(kv.Key));
				layoutMeasures.data.AddRange(addedKVs);
			}
			else
			{
				SetLayoutMeasures(layout);
			}
		}

		/// <summary>
		/// Returns false when the page has no layout. Otherwise it checks that the token after the
		/// page's last token exists. Example: bounds (120, 245) lead to a check of
		/// tokenLoader[246].
		/// </summary>
		public bool IsNextPageAvailable(int pageIndex)
		{
			var currPageLayout = layoutMeasures.GetPageLayout(pageIndex);
			if (currPageLayout == null)
				return false;
			var nextTokenIndex = currPageLayout.TokenBounds.Second + 1;
			return tokenLoader[nextTokenIndex] != null;
		}

		/// <summary>
		/// Requires that the end has been found and that the index is at or past the last laid-out
		/// page.
		/// </summary>
		public virtual bool IsEndPage(int pageIndex)
		{
			return endFound && layoutMeasures.GetLastPage() <= pageIndex;
		}

		/// <summary>
		/// Created lazily on first use, with the current bookReadingFormat.
		/// </summary>
		private WordLayoutGroupBase GetWordLayoutGroup()
		{
			return _wordLayoutGroup ?? (_wordLayoutGroup = WordLayoutGroupBaseFactory.Create(bookReadingFormat));
		}

		[CanBeNull]
		public IChoiceResolver GetChoiceResolver()
		{
			return choiceResolver;
		}

		/// <summary>
		/// The index must have a page object. Its layout stays, so the page can be rebuilt later.
		/// </summary>
		protected void DestroyPage(int pageIndex)
		{
			Destroy(pages[pageIndex].gameObject);
			pages.Remove(pageIndex);
		}

		private bool IsLayoutedNow(int pageIndex)
		{
			return layoutedNow.Contains(pageIndex);
		}

		private BookLayout CreateNewBookLayout()
		{
			return new BookLayout
			{
				Resoultion = new[]
				             {
						             (short) Mathf.RoundToInt(ScreenController.GuiSize.x),
						             (short) Mathf.RoundToInt(ScreenController.GuiSize.y)
				             },
                LayoutVersion = Configuration.LAYOUT_VERSION
            };
		}

		private int GetMaxPage()
		{
			if (pages.Count == 0)
			{
				return -1;
			}

			return pages.Keys.Max();
		}

		/// <summary>
		/// StartCoroutine runs the body up to the first yield at once, so the pages load during
		/// that call.
		/// </summary>
		private IEnumerator AsyncLoadPages(int amount)
		{
			LoadPages(amount);
			yield return null;
		}

		private void LoadPages(int amount)
		{
			for (int i = 0; i < amount; i++)
			{
				LoadNextPage();
				// Stops early once the end is found.
				if (endFound) return;
			}
		}

		private void LoadNextPage()
		{
			// Continues after the highest existing page object, not after the highest layout. Gaps
			// below it are not filled.
			int nextPageIndex = pages.Count == 0 ? 0 : (pages.Keys.Max() + 1);
			LoadPage(nextPageIndex);
		}

		/// <summary>
		/// The method returns early in three cases: the page object already exists, the index is
		/// past the last layout after the end with pages present, or neither this page nor the
		/// previous one has a layout. The next layout is measured ahead of time so that the page
		/// receives both its neighbours.
		/// </summary>
		protected virtual void LoadPage(int pageIndex)
		{
			if (HasPage(pageIndex))
			{
				return;
			}
			if (pageIndex > GetLastPageIndex() && pages.Count > 0 && endFound)
			{
				return;
			}
			if (layoutMeasures.GetPageLayout(pageIndex) == null && pageIndex > 0 && layoutMeasures.GetPageLayout(pageIndex - 1) == null)
			{
				Debug.LogWarningFormat("Unable to load page which is not immediately next. Last page = {0}. Requested page = {1}", layoutMeasures.data.Keys.Max(p => p, -1), pageIndex);
				return;
			}

			if (CanPreloadNextPage(pageIndex))
			{
				if (layoutMeasures.GetPageLayout(pageIndex + 1) == null)
				{
					LoadPageLayout(pageIndex + 1);
				}
			}

			IPage newPage = PageFactory.Create();
			newPage.Font = Font;
			newPage.FontSize = FontSize;
			newPage.gameObject.name = string.Format("Page{0}", pageIndex);
			// Passing false keeps the prefab's local layout values under the page area.
			newPage.transform.SetParent(this.uiPageArea.transform, false);
			newPage.pageIndex = pageIndex;
			newPage.ChoiceResolver = choiceResolver;

			pages.Add(pageIndex, newPage);

			PageLayout pageLayout = layoutMeasures.GetPageLayout(pageIndex);

			if (pageLayout != null)
			{
				PageLayout prevLayout = layoutMeasures.GetPageLayout(pageIndex - 1);
				PageLayout nextLayout = layoutMeasures.GetPageLayout(pageIndex + 1);
				newPage.LoadPageData(pageLayout, imageResolver, language, prevLayout, nextLayout, wordHighlighters);

				// If there is next layout, try to load some of it's images into cache.
				if (nextLayout != null)
				{
					// Right contant (image that fills entire page)
					if (nextLayout.ContentType == SlotContentType.Image && !string.IsNullOrWhiteSpace(nextLayout.ImageKey))
					{
						imageResolver.GetImageAsync(nextLayout.ImageKey, (_, __) => { });
					}

					// Left content (static image)
					if (nextLayout.LeftContentType == SlotContentType.Image && !string.IsNullOrWhiteSpace(nextLayout.LeftContentKey))
					{
						imageResolver.GetImageAsync(nextLayout.LeftContentKey, (_, __) => { });
					}
				}
			}
			else
			{
				throw new Exception("Angry");
			}

			// The page is left hidden before OnPageLoaded fires. The limited loaders' listeners
			// then call GetPage on it.
			newPage.Hide();

			OnPageLoaded.Invoke(pageIndex);
		}

		/// <summary>
		/// Preloading needs a token after this page; with NextPagePresent the end must not be found
		/// yet either, so a replayed layout, whose end is never found, stops at its last page.
		/// </summary>
		private bool CanPreloadNextPage(int pageIndex)
		{
			switch (BookLoadOptions.EndCondition)
			{
				case BookEndCondition.NextPagePresent:
					return !endFound && IsNextPageAvailable(pageIndex);
				case BookEndCondition.CustomCondition:
					return IsNextPageAvailable(pageIndex);
				default:
					throw new ArgumentOutOfRangeException($"BookEndCondition: {BookLoadOptions.EndCondition}");
			}
		}

		private void LoadPages(int amount, bool immediately)
		{
			// Does nothing once the end is found. Otherwise the pages load either synchronously or
			// through the coroutine.
			if (endFound) return;

			if (immediately)
			{
				LoadPages(amount);
			}
			else
			{
				StartCoroutine(AsyncLoadPages(amount));
			}
		}

		/// <summary>
		/// Page 0 starts at token 0. Any other page starts after the previous page's last token, so
		/// a previous end of 245 gives 246.
		/// </summary>
		private int GetNextToken(int pageIndex)
		{
			if (pageIndex == 0)
			{
				return 0;
			}

			PageLayout prevPage = layoutMeasures.GetPageLayout(pageIndex - 1);

			if (prevPage != null)
			{
				return prevPage.TokenBounds.Second + 1;
			}
			else
			{
				UnityEngine.Debug.LogWarningFormat("Previous page before {0} not found, so unable to get next token index. Pages available: [{1}]", pageIndex, layoutMeasures.data.Keys.BuildString(","));

				return -1;
			}
		}

		private bool CanLayoutFromData(PageLayout pageLayout)
		{
			// Requires a non-negative first token, a positive last token, and every value of every
			// word rect to be positive.
			return pageLayout.TokenBounds.First >= 0 && pageLayout.TokenBounds.Second > 0
					&& pageLayout.Words.All(w => w.Rect.All(f => f > 0));
		}

		/// <summary>
		/// Walks back to the nearest earlier page that has words and continues after its highest
		/// index. Example: page 3 has no words and page 2's maximum is 310, so page 4 starts at
		/// 311. Every earlier layout must exist.
		/// </summary>
		protected int GetNextWordIndex(int pageIndex)
		{
			while (pageIndex > 0)
			{
				pageIndex--;
				int notFoundMarker = -1;
				int maxIndex = layoutMeasures.GetPageLayout(pageIndex).GetMaxWordIndex(notFoundMarker);

				if (maxIndex != notFoundMarker)
				{
					return maxIndex + 1;
				}
			}

			return 0;
		}

		/// <summary>
		/// The source must carry a GuiBook component. Events from a book with a different layout
		/// object are ignored. Only layouts, not page objects, are measured, for pages curPage+1 to
		/// curPage+STAY_AHEAD-1.
		/// </summary>
		private void CheckForLoad(MonoBehaviour source, int curPage)
		{
			if (source.GetComponent<GuiBook>().GetLayoutMeasures() != GetLayoutMeasures())
			{
				return;
			}
			for (int i = 1; i < STAY_AHEAD; i++)
			{
				if (!layoutMeasures.data.ContainsKey(curPage + i))
				{
					LoadPageLayout(curPage + i);
				}
			}
		}

		#region embedded types

		/// <summary>
		/// A Zenject factory taking the target rect and the reading format.
		/// </summary>
		public class Factory
				: PlaceholderFactory<RectTransform, BookReadingFormat, PageLoaderBase>
		{
			public abstract class Custom
					: IFactory<RectTransform, BookReadingFormat, PageLoaderBase>
			{
				/// <summary>
				/// Injected so that subclasses can instantiate prefabs.
				/// </summary>
				[Inject]
				public DiContainer Container { protected get; set; }

				public abstract PageLoaderBase Create(RectTransform target, BookReadingFormat bookReadingFormat);
			}
		}

		public class OnPageLoadedEvent
				: UnityEvent<int>
		{
		}

		#endregion


	}
}

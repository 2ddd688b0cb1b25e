/*
 * Checks that page loaders lay out Drasator books as PageLayout lists. Most tests build a book
 * from a content string, get a loader from PageLoaderScene and collect every page through
 * ReadAllPages. They then check the words, images, buttons and token bounds of those pages. Two
 * tests instead build choice components directly and advance the engine with EngineLoop.Reset and
 * EngineLoop.Step. The geometry checks share AssertInsideAndApart and Overlap, which read a rect's
 * Y as its top edge and Y minus Height as its bottom edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PridaVia.Enum;
using SytaRen.Books;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.Utilities.Ejrbook;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SytaRen.Tests.Books
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so tests in the "EngineLoop"
    /// collection (TokenLoaderTests too) never share the engine loop concurrently.
    /// </summary>
    [Collection("EngineLoop")]
    public class PageLayoutTests
    {
        /// <summary>
        /// Tolerance in layout units for float comparisons, so rounding or rects that merely touch
        /// at an edge pass the checks.
        /// </summary>
        private const float Eps = 0.01f;

        /// <summary>
        /// Forty sentences of eight words each (320 words), enough to overflow one page; every
        /// sentence ends in a period, so a break at a sentence end can be seen.
        /// </summary>
        private static readonly string LongText = string.Concat(Enumerable.Range(0, 40).Select(i => $"The fox number {i} ran over the hill. "));

        /// <summary>
        /// maxX is a parameter so image pages can narrow the column; vertically a word must lie
        /// between 0 and the page area's height, not between yMin and yMax.
        /// </summary>
        private static void AssertInsideAndApart(PageLayout page, float maxX)
        {
            var area = PageLoaderScene.PageArea;
            foreach (var word in page.Words)
            {
                Assert.True(word.Rect.X >= area.xMin - Eps && word.Rect.XMax <= maxX + Eps, $"{word} lies outside the text column");
                Assert.True(word.Rect.Y <= area.height + Eps && word.Rect.Y - word.Rect.Height >= -Eps, $"{word} lies outside the page height");
            }
            // Pairs each word only with the words after it, so n words give n(n-1)/2 pairs and no
            // pair is checked twice.
            foreach (var pair in page.Words.SelectMany((a, i) => page.Words.Skip(i + 1).Select(b => (a, b))))
            {
                Assert.False(Overlap(pair.a.Rect, pair.b.Rect), $"{pair.a} overlaps {pair.b}");
            }
        }

        /// <summary>
        /// Overlap is the intersection width times height being positive in both directions beyond
        /// Eps; rects that share just an edge give 0 and do not count.
        /// </summary>
        private static bool Overlap(JsonRect a, JsonRect b)
        {
            float width = System.Math.Min(a.XMax, b.XMax) - System.Math.Max(a.X, b.X);
            // Example: a with Y 100 and Height 10 spans 90..100, and b with Y 95 and Height 10
            // spans 85..95; then min(100, 95) - max(90, 85) = 5, which is more than Eps.
            float height = System.Math.Min(a.Y, b.Y) - System.Math.Max(a.Y - a.Height, b.Y - b.Height);
            return width > Eps && height > Eps;
        }

        [Fact]
        public void LinearBook_BecomesPages_BrokenAtPageTokensAndOnOverflow()
        {
            // The content is a heading plus a short page, then an explicit [page], then the long
            // text, then another [page] and a two-word last page.
            string content = "[h1]Foxes[/h1] A short first page. [page] " + LongText + "[page] The end.";
            var book = new DrasatorThinBook(content, BookFiles.Info(BookReadingFormat.Drasator), null);
            var scene = new PageLoaderScene();
            var loader = scene.Loader<PageLoader>(book, null);

            // Pages come back ordered by their page index, so pages[0] is the first page laid out.
            List<PageLayout> pages = PageLoaderScene.ReadAllPages(loader);

            // A second token loader over the same book, used only to look up the token at a page's
            // last bound.
            var tokens = new LazyTokenLoader(book);
            // The first page is the cover: a thin book's token stream begins with an image tag
            // keyed "[cover]", and that page has no words.
            Assert.Equal("[cover]", pages[0].ImageKey);
            Assert.Empty(pages[0].Words);
            // More than four pages means the cover page, the short page, at least two pages for
            // the long text and the last page.
            Assert.True(pages.Count > 4, "the long text needs more than one page");
            for (int i = 1; i < pages.Count; i++)
            {
                // Each page starts one token after the previous one ended, so no token is skipped
                // or laid out twice.
                Assert.Equal(pages[i - 1].TokenBounds.Second + 1, pages[i].TokenBounds.First);
                AssertInsideAndApart(pages[i], PageLoaderScene.PageArea.xMax);
                // A page that did not end at a page token was full, and ends at a sentence end.
                if (i < pages.Count - 1 && tokens[pages[i].TokenBounds.Second] != "[page]")
                {
                    // A full page must break after a word ending in "."; words are ordered by
                    // TokenIndex because the Words list order is not relied on.
                    Assert.EndsWith(".", pages[i].Words.OrderBy(w => w.TokenIndex).Last().WordRaw);
                }
            }
            // Skip(1) drops the heading word "Foxes".
            Assert.Equal(new[] { "A", "short", "first", "page." }, pages[1].Words.Select(w => w.WordRaw).Skip(1));
            Assert.Equal("[page]", tokens[pages[1].TokenBounds.Second]);
            Assert.True(pages.Last().IsLastPage);
            Assert.Equal(new[] { "The", "end." }, pages.Last().Words.Select(w => w.WordRaw));

            // Book words are all tokens that are not tags; compared in page order and token order,
            // they must match the laid-out words exactly.
            var bookWords = DrasatorBookUtils.StringToTokens(content).Where(t => !t.StartsWith("[")).ToList();
            var laidOut = pages.SelectMany(p => p.Words.OrderBy(w => w.TokenIndex)).ToList();
            Assert.Equal(bookWords, laidOut.Select(w => w.WordRaw));
            // WordIndex counts laid-out words 0, 1, 2, ... across pages with no gap, so tag tokens
            // take no word index.
            Assert.Equal(Enumerable.Range(0, bookWords.Count), laidOut.Select(w => w.WordIndex));
        }

        [Fact]
        public void Image_GoesToItsOwnSlot_AndASecondImageStartsTheNextPage()
        {
            // One page of text, then a page with an image and text, then a second image inside the
            // same stretch between page tokens.
            string content = "Before the pictures. [page] [img=\"pic.png\"][/img] A fox beside the picture. [img=\"second.png\"][/img] Another fox.";
            var book = new DrasatorThinBook(content, BookFiles.Info(BookReadingFormat.Drasator), null);
            var loader = new PageLoaderScene().Loader<PageLoader>(book, null);

            List<PageLayout> pages = PageLoaderScene.ReadAllPages(loader);

            // Single requires each image key to appear on exactly one page.
            var withPicture = pages.Single(p => p.ImageKey == "pic.png");
            var withSecond = pages.Single(p => p.ImageKey == "second.png");
            // The second image's page starts after the first image's page ends, so the second
            // image forced a new page.
            Assert.True(withPicture.TokenBounds.Second < withSecond.TokenBounds.First);
            Assert.Equal(new[] { "A", "fox", "beside", "the", "picture." }, withPicture.Words.Select(w => w.WordRaw));
            Assert.Equal(new[] { "Another", "fox." }, withSecond.Words.Select(w => w.WordRaw));
            // The text keeps to the left half; the picture has the rest of the page.
            float leftHalf = PageLoaderScene.PageArea.xMin + PageLoaderScene.PageArea.width * 0.5f;
            AssertInsideAndApart(withPicture, leftHalf);
            AssertInsideAndApart(withSecond, leftHalf);
        }

        [Fact]
        public void Choices_BecomeButtons_InTwoColumnsWhenMoreThanFour()
        {
            // Two choice points: "0" after the first sentence and "1" at the end, each ending the
            // text of its page.
            string content = "Where does the fox go? [choice=\"0\"] It goes home. Then what? [choice=\"1\"]";
            var book = new DrasatorThinBook(content, BookFiles.Info(BookReadingFormat.Drasator), null);
            // Option "0" has two texts and option "1" has six, to show one column for up to four
            // options and two columns beyond that.
            var choices = new FixedChoices(new Dictionary<string, string[]>
            {
                ["0"] = new[] { "To the forest", "Home" },
                ["1"] = new[] { "Sleep", "Eat", "Run", "Hide", "Sing", "Dig" }
            });
            // The choice points of an Ink story, given here by a text book laid out as a branching one.
            var loader = new PageLoaderScene().Loader<PageLoaderBranching>(book, choices, BookReadingFormat.Ink);

            // The page whose ContentKey is "0" holds the first choice point.
            List<PageLayout> pages = PageLoaderScene.ReadAllPages(loader);

            var first = pages.Single(p => p.ContentKey == "0");
            Assert.Equal(SlotContentType.ChoiceButtons, first.ContentType);
            Assert.Equal(new[] { "Where", "does", "the", "fox", "go?" }, first.Words.Select(w => w.WordRaw));
            // Each button's text is rebuilt from its words; FixedChoices splits each option text
            // on spaces.
            Assert.Equal(new[] { "To the forest", "Home" }, first.Buttons.Select(b => string.Join(" ", b.Words.Select(w => w.WordRaw))));
            // ContentId is the choice point id; ContentValue is the option's position as a string,
            // as FixedChoices numbers them.
            Assert.All(first.Buttons, b => Assert.Equal("0", b.ContentId));
            Assert.Equal(new[] { "0", "1" }, first.Buttons.Select(b => b.ContentValue));
            // contentLeft is the page area's left edge plus LEFT_FROM_CONTENT_FRACTION of its
            // width; no button may start left of it.
            float contentLeft = PageLoaderScene.PageArea.xMin + PageLoaderScene.PageArea.width * WordLayoutGroupBase.LEFT_FROM_CONTENT_FRACTION;
            Assert.All(first.Buttons, b => Assert.True(b.Rect.X >= contentLeft - Eps));
            // One distinct X means the two buttons stand in a single column.
            Assert.Single(first.Buttons.Select(b => b.Rect.X).Distinct());

            var second = pages.Single(p => p.ContentKey == "1");
            Assert.Equal(6, second.Buttons.Count);
            // Six options give exactly two distinct X positions, that is, two columns.
            Assert.Equal(2, second.Buttons.Select(b => b.Rect.X).Distinct().Count());
            Assert.All(second.Buttons, b => Assert.True(b.Rect.X >= contentLeft - Eps));
            var buttonRects = second.Buttons.Select(b => b.Rect).ToList();
            Assert.DoesNotContain(buttonRects.SelectMany((a, i) => buttonRects.Skip(i + 1).Select(b => (a, b))), p => Overlap(p.a, p.b));
            var wordIndexes = pages.SelectMany(p => p.AllWords).Select(w => w.WordIndex).ToList();
            // Comparing the count with the distinct count shows that no WordIndex is reused across
            // all words of all pages.
            Assert.Equal(wordIndexes.Count, wordIndexes.Distinct().Count());
        }

        [Fact]
        public void ChoiceContainer_TakesFiveNewChoicesInTwoColumnsAfterClear()
        {
            EngineLoop.Reset();
            // The container is a ChoiceContainerTwoColumns on an object that also has a
            // VerticalLayoutGroup; the rows are presumably stacked vertically.
            var container = new GameObject("Choices").AddComponent<VerticalLayoutGroup>().gameObject.AddComponent<global::Unity.ChoiceContainerTwoColumns>();
            var button = new GameObject("ChoiceButton").AddComponent<ChoiceButton>();
            new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(button.transform);
            // Fields.Set fills the private serialized prefab fields, which would otherwise be set
            // from a scene.
            Fields.Set(container, "buttonPrefab", button);
            Fields.Set(container, "rowPrefab", new GameObject("Row").AddComponent<HorizontalLayoutGroup>());
            // Choices(n) makes n labelled choices, each with an empty action.
            Tuple<string, Action>[] Choices(int n) => Enumerable.Range(0, n).Select(i => Tuple.Create("Choice " + i, (Action)(() => { }))).ToArray();

            container.AddButtons(Choices(2));
            container.Clear();
            container.AddButtons(Choices(5));
            // The counts are taken after one engine step; they must show none of the two cleared
            // buttons or their row left over.
            EngineLoop.Step();

            Assert.Equal(5, container.GetComponentsInChildren<ChoiceButton>().Length);
            // Five choices in rows of two give three rows: 2, 2 and 1.
            Assert.Equal(3, container.GetComponentsInChildren<HorizontalLayoutGroup>().Length);
        }

        [Fact]
        public void ChoiceButton_OfAPageThatIsGone_NoLongerTakesTheChoice()
        {
            EngineLoop.Reset();
            var events = new GameObject("Events").AddComponent<EventManager>();
            ChoiceButton Button()
            {
                var button = new GameObject("ChoiceButton").AddComponent<ChoiceButton>();
                button.EventManager = events;
                // Both buttons are set up for the same choice point "door" and option "1", and
                // both share one EventManager.
                button.InitializeChoiceButton("door", "1", true);
                return button;
            }
            var gone = Button();
            var shown = Button();
            UnityEngine.Object.Destroy(gone.gameObject);
            // Object.Destroy takes effect only at the end of a frame, so the step is needed before
            // the destroyed button counts as gone.
            EngineLoop.Step();

            events.TriggerEvent(EventManager.Event.OnChoiceMade, null, new SytaRen.TransferModel.EventValues.MakeChoiceEventValue("door", "1"));

            Assert.False(shown.interactable);
            // The destroyed button keeps interactable true, which shows it no longer handled
            // OnChoiceMade after it was destroyed.
            Assert.True(gone.interactable, "the destroyed button's handler did not run");
        }

        [Fact]
        public void ListBullet_IsMeasuredAsTheBullet_NotAsItsTag()
        {
            // Two [*] items inside a [list] produce two bullet words.
            string content = "Fruit: [list] [*] apple [*] pear [/list]";
            var book = new DrasatorThinBook(content, BookFiles.Info(BookReadingFormat.Drasator), null);
            var loader = new PageLoaderScene().Loader<PageLoader>(book, null);

            var words = PageLoaderScene.ReadAllPages(loader).SelectMany(p => p.Words).ToList();

            var bullets = words.Where(w => w.WordRaw == "•").ToList();
            Assert.Equal(2, bullets.Count);
            // A WordIndex of -1 keeps bullets out of the book's word numbering.
            Assert.All(bullets, b => Assert.Equal(-1, b.WordIndex));
            // A single character width means the bullet was measured as the bullet character, not
            // as the three characters of "[*]".
            Assert.All(bullets, b => Assert.Single(b.CharacterWidths));
            var pear = words.Single(w => w.WordRaw == "pear");
            Assert.True(bullets[0].Rect.Width < pear.Rect.Width);
            Assert.Equal(pear.Rect.Y, bullets[1].Rect.Y);
            // Same Y and a right edge at or before pear's left edge mean the bullet starts pear's
            // line.
            Assert.True(bullets[1].Rect.XMax <= pear.Rect.X + Eps, "a bullet starts the line of its item");
        }

        [Fact]
        public void Bold_CarriesOverAPageBreak()
        {
            string content = "Plain words. [b]Bold words. [page] Still bold.[/b] Plain again.";
            var book = new DrasatorThinBook(content, BookFiles.Info(BookReadingFormat.Drasator), null);
            var loader = new PageLoaderScene().Loader<PageLoader>(book, null);

            var words = PageLoaderScene.ReadAllPages(loader).SelectMany(p => p.Words).ToList();

            // The four words between [b] and [/b] are bold even though the second page holds no
            // [b] token of its own; the words outside stay plain.
            Assert.Equal(new[] { "Bold", "words.", "Still", "bold." }, words.Where(w => w.IsBold).Select(w => w.WordRaw));
        }
    }
}

/*
 * Checks how token loaders read a book. LazyTokenLoader reads folder and thin Drasator books, and
 * LayoutTokenLoader rebuilds tokens from a BookLayout that has been serialized and read back. Both
 * Drasator book kinds yield three cover tokens (image tag, [/img], [page]) before the content's
 * tokens. For that reason the indexes in these tests count those three tokens first. ReadAll
 * drains a loader from wherever its position stands.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PridaVia.Enum;
using SytaRen.Books;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.Utilities.Ejrbook;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.Books
{
    [Collection("EngineLoop")]
    public class TokenLoaderTests
    {
        /// <summary>
        /// With the three cover tokens first, "[b]" is token 6, "time" is token 7, "was" is token
        /// 11 and the "a" after "[/i]" is token 13.
        /// </summary>
        private const string Content = "Once upon a [b]time[/b] there [i]was[/i] a fox. [page] The fox ran home.";

        /// <summary>
        /// Reads through MoveNext and Current until MoveNext returns false, starting from the
        /// loader's current position.
        /// </summary>
        private static List<string> ReadAll(ITokenLoader loader)
        {
            var tokens = new List<string>();
            while (loader.MoveNext())
            {
                tokens.Add(loader.Current);
            }
            return tokens;
        }

        [Fact]
        public void FolderAndThinBooks_PageThroughTheirTokens()
        {
            // A folder book is built from a meta file, the book text and a 3 by 3 cover image.
            var folder = BookFiles.Folder(BookFiles.Meta(BookReadingFormat.Drasator), new Dictionary<string, byte[]>
            {
                ["book.txt"] = BookFiles.Text(Content),
                ["cover.png"] = BookFiles.Png(3, 3)
            });
            var folderBook = new DrasatorFolderBook(folder, BookFiles.Info(BookReadingFormat.Drasator));
            var thinBook = new DrasatorThinBook(Content, BookFiles.Info(BookReadingFormat.Drasator), null);
            var body = DrasatorBookUtils.StringToTokens(Content).ToList();

            var folderLoader = new LazyTokenLoader(folderBook);
            // The folder book's cover tag names its image file, "cover.png".
            Assert.Equal(new[] { "[img=\"cover.png\"]", "[/img]", "[page]" }.Concat(body), ReadAll(folderLoader));
            // The index one past the last token returns null rather than throwing.
            Assert.Null(folderLoader[3 + body.Count]);
            // GetRange includes both ends: 6 through 8 is three tokens.
            Assert.Equal(new[] { "[b]", "time", "[/b]" }, folderLoader.GetRange(6, 8));
            // SetCurrentIndex accepts an index inside the stream and moves Current to it; one past
            // the end returns false.
            Assert.True(folderLoader.SetCurrentIndex(7));
            Assert.Equal("time", folderLoader.Current);
            Assert.False(folderLoader.SetCurrentIndex(3 + body.Count));
            // The 3 by 3 PNG gives a texture width of 3.
            Assert.Equal(3, folderBook.GetImage("cover.png").texture.width);

            var thinLoader = new LazyTokenLoader(thinBook);
            // A thin book has no cover file, so its cover tag uses the key "[cover]".
            var thinTokens = new[] { "[img=\"[cover]\"]", "[/img]", "[page]" }.Concat(body).ToList();
            Assert.Equal(thinTokens, ReadAll(thinLoader));
            // After a Reset the same tokens are read again, none of them twice.
            thinLoader.Reset();
            Assert.Equal(thinTokens, ReadAll(thinLoader));
            Sprite called = null;
            thinBook.GetImageAsync("[cover]", (key, sprite) => called = sprite);
            // The thin book gives no sprite for "[cover]", so called is still null.
            Assert.Null(called);
        }

        /// <summary>
        /// Only the b and i scopes are kept, so any other open scope does not affect the
        /// assertions.
        /// </summary>
        private static IEnumerable<string> Styles(IEnumerable<string> scopes)
        {
            return scopes.Where(s => s == "b" || s == "i");
        }

        [Fact]
        public void LazyTokenLoader_OpenScopes_AreTheTagsOpenAtTheIndex()
        {
            var loader = new LazyTokenLoader(new DrasatorThinBook(Content, BookFiles.Info(BookReadingFormat.Drasator), null));

            // Index 7 is "time" inside [b], 11 is "was" inside [i], 13 is "a" after both closed.
            Assert.Equal(new[] { "b" }, Styles(loader.GetOpenScopes(7)));
            Assert.Equal(new[] { "i" }, Styles(loader.GetOpenScopes(11)));
            Assert.Empty(Styles(loader.GetOpenScopes(13)));
        }

        [Fact]
        public void DrasatorBooks_RefuseABranchingBook()
        {
            // Assert.Throws requires the exact type System.Exception, not a subclass.
            Assert.Throws<System.Exception>(() => new DrasatorThinBook(Content, BookFiles.Info(BookReadingFormat.Branching), null));
        }

        [Fact]
        public void LayoutTokenLoader_RebuildsTokensFromAStoredLayout()
        {
            // Tokens: 0 [img="cover.png"] 1 [/img] 2 [page] 3 Once 4 upon 5 [b] 6 time. 7 [/b] 8 [page] 9 The 10 end.
            var layout = new BookLayout { Resoultion = new short[] { 1366, 768 } };
            // Page 0 spans tokens 0 to 2 with an image key, which rebuilds as the image tag,
            // [/img] and [page].
            layout.AddPageMeasures(0, new PageLayout { TokenBounds = new JsonTuple<int, int>(0, 2), ImageKey = "cover.png" });
            var page1 = new PageLayout { TokenBounds = new JsonTuple<int, int>(3, 8) };
            page1.Words.Add(new WordMeasure("Once", "Once", 0, 3, 50, false, false, new JsonRect(137, 600, 100, 60), null));
            page1.Words.Add(new WordMeasure("upon", "upon", 1, 4, 50, false, false, new JsonRect(237, 600, 100, 60), null));
            // The fourth argument is the token index (6), and the first flag set here makes token
            // 6 read as inside a b scope; its second text, "time.", is what the loader returns.
            page1.Words.Add(new WordMeasure("time", "time.", 2, 6, 50, true, false, new JsonRect(337, 600, 100, 60), null));
            layout.AddPageMeasures(1, page1);
            var page2 = new PageLayout { TokenBounds = new JsonTuple<int, int>(9, 10) };
            // The second flag set here makes tokens 9 and 10 read as inside an i scope.
            page2.Words.Add(new WordMeasure("The", "The", 3, 9, 50, false, true, new JsonRect(137, 600, 100, 60), null));
            page2.Words.Add(new WordMeasure("end", "end.", 4, 10, 50, false, true, new JsonRect(237, 600, 100, 60), null));
            layout.AddPageMeasures(2, page2);
            // A JSON round trip, so the loader works on the layout as it would be read back from
            // storage.
            var stored = JsonConvert.DeserializeObject<BookLayout>(JsonConvert.SerializeObject(layout));

            var loader = new LayoutTokenLoader(stored);

            Assert.Equal("[img=\"cover.png\"]", loader[0]);
            Assert.Equal("[page]", loader[2]);
            Assert.Equal(new[] { "Once", "upon" }, loader.GetRange(3, 4));
            // Token 5 lies between words of a page and belongs to no word, so it comes back as
            // "[br]".
            Assert.Equal("[br]", loader[5]);
            Assert.Equal("time.", loader[6]);
            // A page's last bound that holds no word comes back as "[page]".
            Assert.Equal("[page]", loader[8]);
            Assert.Equal("end.", loader[10]);
            Assert.Null(loader[11]);
            Assert.Equal(new[] { "b" }, loader.GetOpenScopes(6));
            Assert.Equal(new[] { "i" }, loader.GetOpenScopes(10));
            // Tokens 0 through 10 give eleven tokens.
            Assert.Equal(11, ReadAll(loader).Count);
        }
    }
}

/*
 * Builds zipped books in memory with the BookFiles helpers and opens them through the
 * BookFactory.Zip factory resolved from a Zenject container. The first test checks the book kind
 * chosen, its title, tokens, images and raw bytes. The second shows that a reading format with no
 * matching book kind makes Create throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PridaVia.Enum;
using SytaRen.Books;
using SytaRen.DI.Factories;
using SytaRen.TransferModel.Book;
using SytaRen.Utilities.Ejrbook;
using Xunit;
using Zenject;

namespace SytaRen.Tests.Books
{
    [Collection("EngineLoop")]
    public class ZipBookTests
    {
        private const string Content = "[h1]Chapter[/h1] Once upon a [b]time[/b] there was a fox. [page] [img=\"pic.png\"][/img] The fox ran home.";

        /// <summary>
        /// Binds the Zip factory to BookFactory in a new container for each call, so Create always
        /// goes through the real choice of book kind.
        /// </summary>
        private static BookFactory.Zip ZipFactory()
        {
            var container = new DiContainer();
            container.BindFactory<byte[], BookInfo, Book, BookFactory.Zip>().FromFactory<BookFactory>();
            return container.Resolve<BookFactory.Zip>();
        }

        [Fact]
        public void ZipBook_OpensThroughBookFactory_WithTokensCoverAndImages()
        {
            byte[] bytes = BookFiles.Zip(BookFiles.Meta(BookReadingFormat.Drasator), new Dictionary<string, byte[]>
            {
                ["book.txt"] = BookFiles.Text(Content),
                ["cover.png"] = BookFiles.Png(4, 6),
                ["pic.png"] = BookFiles.Png(5, 3)
            });

            // Asked for the Drasator format, the factory returns a DrasatorBook whose
            // ReadingFormat then reads Linear.
            Book book = ZipFactory().Create(bytes, BookFiles.Info(BookReadingFormat.Drasator));

            Assert.IsType<DrasatorBook>(book);
            Assert.Equal("The Test Book", book.Title);
            Assert.Equal(BookReadingFormat.Linear, book.ReadingFormat);
            // The title page holds only the cover: an img token for cover.png, its closing tag and
            // a page break.
            Assert.Equal(new[] { "[img=\"cover.png\"]", "[/img]", "[page]" }, book.GetTitleTokens());
            Assert.Equal(DrasatorBookUtils.StringToTokens(Content), book.GetChapterTokens(0));
            // With "Chapter" as word 0, index 1 is "Once", so the markup tags around them take no
            // word indices.
            Assert.Equal("Once", book.GetWord(1));

            var cover = book.GetImage(book.CoverId);
            Assert.Equal(4, cover.texture.width);
            Assert.Equal(6, cover.texture.height);
            var picture = book.GetImage("pic.png");
            Assert.Equal(5, picture.texture.width);
            // Loading the same id twice returns one object, so images are cached, and an id not in
            // the zip gives null instead of throwing.
            Assert.Same(picture, book.GetImage("pic.png"));
            Assert.Null(book.GetImage("absent.png"));
            Assert.Equal(new[] { "cover.png", "pic.png" }, book.GetImageIds().OrderBy(i => i));
            Assert.Same(bytes, book.GetBytes());
        }

        [Fact]
        public void BookFactory_RefusesAFormatWithoutBookKind()
        {
            // EPUB_BASED has no book kind, so Create throws ArgumentOutOfRangeException even
            // though the zip holds nothing but metadata.
            byte[] bytes = BookFiles.Zip(BookFiles.Meta(BookReadingFormat.EPUB_BASED), new Dictionary<string, byte[]>());

            Assert.Throws<ArgumentOutOfRangeException>(() => ZipFactory().Create(bytes, BookFiles.Info(BookReadingFormat.EPUB_BASED)));
        }
    }
}

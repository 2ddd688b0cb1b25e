using System;
using System.Collections.Generic;
using System.Linq;
using PridaVia.Enum;
using SytaRen.Books;
using SytaRen.DI.Factories;
using SytaRen.TransferModel.Book;
using Xunit;
using Zenject;

namespace SytaRen.Tests.Books
{
    /// <summary>
    /// Ink books run on the Ink.Runtime stand-in, which plays no story: the tests check what the
    /// program makes around it (the book's type, title, options and cover), not the story.
    /// </summary>
    [Collection("EngineLoop")]
    public class InkBookTests
    {
        private const string CompiledStory = "{\"inkVersion\":21,\"root\":[[\"^Once upon a time.\",\"\\n\",[\"done\",{\"#n\":\"g-0\"}],null],\"done\",null],\"listDefs\":{}}";

        [Fact]
        public void InkZipBook_OpensThroughTheStandIn()
        {
            var container = new DiContainer();
            container.BindFactory<byte[], BookInfo, Book, BookFactory.Zip>().FromFactory<BookFactory>();
            byte[] bytes = BookFiles.Zip(BookFiles.Meta(BookReadingFormat.Ink, "story.json"), new Dictionary<string, byte[]>
            {
                ["story.json"] = BookFiles.Text(CompiledStory),
                ["cover.png"] = BookFiles.Png(2, 2)
            });

            Book book = container.Resolve<BookFactory.Zip>().Create(bytes, BookFiles.Info(BookReadingFormat.Ink, "story.json"));

            Assert.IsType<InkBook>(book);
            Assert.Equal("The Test Book", book.Title);
            Assert.Equal(BookEndCondition.CustomCondition, book.LoadOptions.EndCondition);
            Assert.False(book.LoadOptions.PreloadNextPage);
            Assert.Same(book, book.GetChoiceResolver());
            Assert.Equal(2, book.GetImage("cover.png").texture.width);
        }

        [Fact]
        public void InkFolderBook_OpensThroughTheStandIn_WhenTheInkCompilerIsMissing()
        {
            // As Fakes.GetFolderData asks for the local book: the story is recompiled first, and
            // with no compiler at hand that failure is only logged.
            var folder = BookFiles.Folder(BookFiles.Meta(BookReadingFormat.Dynamic, "story.json"), new Dictionary<string, byte[]>
            {
                ["story.json"] = BookFiles.Text(CompiledStory),
                ["story.ink"] = BookFiles.Text("Once upon a time."),
                ["cover.png"] = BookFiles.Png(2, 2)
            });

            var book = new InkFolderBook(folder, BookFiles.Info(BookReadingFormat.Dynamic, "story.json"), true);
            var loader = new LazyTokenLoader(book);

            Assert.Equal(new[] { "[img=\"cover.png\"]", "[/img]", "[page]" }, loader.GetRange(0, 2));
        }

        [Fact]
        public void InkBook_MakeChoice_RefusesAnIndexThatIsNoNumber()
        {
            var book = new InkThinBook(CompiledStory, BookFiles.Info(BookReadingFormat.Ink), null);

            var error = Assert.Throws<Exception>(() => book.MakeChoice("0", "first"));
            Assert.Contains("first", error.Message);
        }
    }
}

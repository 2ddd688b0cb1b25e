/*
 * Creates Book instances for the Thin and Zip placeholder factories, picking the concrete class
 * from info.Metadata.ReadingFormat. The Drasator and Ink formats map to their thin classes for
 * string content and to their full classes for byte content. Each object is built through the
 * injected container, so its own dependencies are filled in too.
 */
using System;
using SytaRen.Books;
using SytaRen.TransferModel.Book;
using Zenject;

namespace SytaRen.DI.Factories {

	public class BookFactory : IFactory<string, BookInfo, Book>, IFactory<byte[], BookInfo, Book> {
		[Inject]
		public DiContainer Container { private get; set; }

		public class Thin : PlaceholderFactory<string, BookInfo, Book> { }

		public class Zip : PlaceholderFactory<byte[], BookInfo, Book> { }

		public Book Create(string rawContent, BookInfo info) {
			switch(info.Metadata.ReadingFormat) {
				case PridaVia.Enum.BookReadingFormat.Drasator:
					return Container.Instantiate<DrasatorThinBook>(new object[] { rawContent, info });
				case PridaVia.Enum.BookReadingFormat.Ink:
					return Container.Instantiate<InkThinBook>(new object[] { rawContent, info });
				default:
					// Any reading format other than Drasator or Ink throws.
					throw new ArgumentOutOfRangeException();
			}
		}

		public Book Create(byte[] drasatorBookBytes, BookInfo info) {
			switch (info.Metadata.ReadingFormat) {
				case PridaVia.Enum.BookReadingFormat.Drasator:
					// Container.Instantiate supplies these extra arguments to the constructor
					// alongside the injected ones, and the trailing true goes to a bool parameter.
					return Container.Instantiate<DrasatorBook>(new object[] { drasatorBookBytes, info, true });
				case PridaVia.Enum.BookReadingFormat.Ink:
					return Container.Instantiate<InkBook>(new object[] { drasatorBookBytes, info, true });
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}

/*
 * Builds a BookItem by instantiating the prefab at Instantiate/General/BookItem through the
 * container. It then passes the item the book info and the restart and continue flags.
 */
namespace SytaRen.DI.Factories {
	using TransferModel.Book;
	using Zenject;

	public class BookItemFactory : PlaceholderFactory<BookInfo, bool, bool, BookItem> {
		public class Custom : IFactory<BookInfo, bool, bool, BookItem> {
			private const string RESOURCE_PATH = "Instantiate/General/BookItem";

			[Inject] public DiContainer Container { private get; set; }

			public BookItem Create(BookInfo book, bool canRestart, bool canContinue) {
				var item = Container.InstantiatePrefabResourceForComponent<BookItem>(RESOURCE_PATH);
				item.SetBookInfo(book, canRestart, canContinue);
				return item;
			}
		}
	}
}

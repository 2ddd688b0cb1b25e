/*
 * Rejects construction with an exception unless the supplied BookInfo's Metadata.ReadingFormat is
 * Linear. The check reads the caller's BookInfo, not any metadata the subclass loads later, and
 * runs after Book's constructor.
 */
using PridaVia.Enum;
using Ionic.Zip;

namespace SytaRen.Books
{
    public abstract class DrasatorBookBase : Book
    {
        public DrasatorBookBase(TransferModel.Book.BookInfo bookInfo) : base(bookInfo)
        {
            if (bookInfo.Metadata.ReadingFormat != BookReadingFormat.Linear)
            {
                throw new System.Exception("Drasator Books support only Linear ReadingFormat");
            }
        }
    }
}

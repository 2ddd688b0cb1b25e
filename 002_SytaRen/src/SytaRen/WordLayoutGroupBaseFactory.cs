/*
 * Turns a book reading format into its word layout group: the nested custom factory picks the type
 * and the Zenject container builds it, so injected members are filled in.
 */
using PridaVia.Enum;
using System;
using Zenject;

namespace SytaRen
{
    public class WordLayoutGroupBaseFactory : PlaceholderFactory<BookReadingFormat, WordLayoutGroupBase>
    {
        public class Custom : IFactory<BookReadingFormat, WordLayoutGroupBase>
        {
            [Inject]
            public DiContainer Container { private get; set; }

            public WordLayoutGroupBase Create(BookReadingFormat bookReadingFormat)
            {
                switch (bookReadingFormat)
                {
                    case BookReadingFormat.LINEAR:
                        return Container.Instantiate<WordLayoutGroup>();
                    case BookReadingFormat.BRANCHING:
                        return Container.Instantiate<WordLayoutGroupBranching>();
                    default:
                        // Any format other than linear or branching has no layout group and fails
                        // here instead of returning null.
                        throw new ArgumentOutOfRangeException("bookReadingFormat", bookReadingFormat, null);
                }
            }
        }
    }
}

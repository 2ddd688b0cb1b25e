namespace PridaVia.Enum
{
    /// <summary>
    /// How a book is read. The code names one format under several names; names that must
    /// mean the same thing for loading and layout share one value: the linear names (a Drasator
    /// book is linear only) and the branching names (Ink, dynamic and adventure books load through
    /// the branching page loader). A book without a format reads as linear.
    /// </summary>
    public enum BookReadingFormat
    {
        Linear = 0,
        LINEAR = Linear,
        LinearReading = Linear,
        Drasator = Linear,
        Branching = 1,
        BRANCHING = Branching,
        Ink = Branching,
        Dynamic = Branching,
        Adventure = Branching,
        EPUB_BASED = 2
    }
}

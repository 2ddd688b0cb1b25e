namespace SytaRen.TransferModel.Planning
{
    /// <summary>
    /// Reading helps a reader may use; sent as numbers.
    /// </summary>
    public enum ReadingHelpType
    {
        None = 0,
        Word = 1,
        Syllables = 2,
        Audio = 3,
        SignLanguage = 4,
        Definitions = 5,
        Gender = 6
    }
}

namespace SytaRen.TransferModel.Planning
{
    /// <summary>
    /// Reading helps a reader may use; sent as numbers, which SyllablesHelp.ID and
    /// SignLanguageHelp.ID repeat.
    /// </summary>
    public enum ReadingHelpType
    {
        None = 0,
        Word = 1,
        Syllables = 2,
        Audio = 3,
        Definitions = 4,
        SignLanguage = 5,
        Gender = 6
    }
}

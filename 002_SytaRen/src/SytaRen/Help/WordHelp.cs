namespace SytaRen.Help
{
    /// <summary>
    /// Shows the word on its own, as it is written.
    /// </summary>
    public class WordHelp : ReadingHelp
    {
        public override SytaRen.TransferModel.Planning.ReadingHelpType GetHelpType()
        {
            return SytaRen.TransferModel.Planning.ReadingHelpType.Word;
        }

        public override string GetName()
        {
            return "readinghelp.word";
        }

        public override string GetSpriteName()
        {
            return "dwellhelp_word";
        }
    }
}

namespace SytaRen.Help
{
    /// <summary>
    /// The gender help. GuiWizHelpModes offers it only for the institutions it lists; the word
    /// is shown as it is written.
    /// </summary>
    public class GenderHelp : ReadingHelp
    {
        public override SytaRen.TransferModel.Planning.ReadingHelpType GetHelpType()
        {
            return SytaRen.TransferModel.Planning.ReadingHelpType.Gender;
        }

        public override string GetName()
        {
            return "readinghelp.gender";
        }

        public override string GetSpriteName()
        {
            return "dwellhelp_gender";
        }
    }
}

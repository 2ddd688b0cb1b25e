namespace SytaRen.TransferModel.Enum
{
    /// <summary>
    /// Why a session ended; stored by number.
    /// </summary>
    public enum SessionTermination
    {
        PressedTerminateButton = 0,
        RunOutOfTime = 1,
        ReadMaximumNumberOfWords = 2,
        ReadMaximumNumberOfPages = 3,
        EndOfBook = 4
    }
}

namespace SytaRen.TransferModel.Planning
{
    /// <summary>
    /// With whom notes are shared.
    /// </summary>
    public enum SharingLevel
    {
        None = 0,
        Institution = 1,
        All = 2
    }
}

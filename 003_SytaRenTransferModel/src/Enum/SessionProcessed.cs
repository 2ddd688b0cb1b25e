namespace SytaRen.TransferModel.Enum
{
    /// <summary>
    /// Whether the server has finished processing a session.
    /// </summary>
    public enum SessionProcessed
    {
        Processing = 0,
        Complete = 1
    }
}

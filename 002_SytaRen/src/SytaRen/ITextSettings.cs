namespace SytaRen
{
    /// <summary>
    /// Reading font and size, passed from the page loader down to its pages and layout groups.
    /// </summary>
    public interface ITextSettings
    {
        string Font { get; set; }
        int FontSize { get; set; }
    }
}

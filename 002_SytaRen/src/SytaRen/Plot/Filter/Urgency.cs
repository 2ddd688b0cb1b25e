namespace SytaRen.Plot.Filter
{
    /// <summary>
    /// How urgent what a filter finds is.
    /// </summary>
    public enum Urgency
    {
        Normal
    }
}

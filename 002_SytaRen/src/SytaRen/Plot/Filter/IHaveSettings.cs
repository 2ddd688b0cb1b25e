namespace SytaRen.Plot.Filter
{
    /// <summary>
    /// Something whose settings can be restored.
    /// </summary>
    public interface IHaveSettings
    {
        void SetSettings(object settings);
    }
}

namespace SytaRen.Plot.Filter
{
    /// <summary>
    /// Something whose settings can be read and restored.
    /// </summary>
    public interface IHaveSettings
    {
        object GetSettings();

        void SetSettings(object settings);
    }
}

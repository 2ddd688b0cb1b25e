namespace SytaRen.Loading
{
    /// <summary>
    /// Runs loading tasks behind the loading overlay.
    /// </summary>
    public interface ILoading
    {
        void StartLoading(LoadingTask task);

        bool IsLoading();
    }
}

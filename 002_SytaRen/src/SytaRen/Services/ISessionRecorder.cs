namespace SytaRen.Services
{
    /// <summary>
    /// Records reading sessions; UseEyeTracking tells whether the current one reads the gaze.
    /// </summary>
    public interface ISessionRecorder
    {
        bool UseEyeTracking { get; }
    }
}

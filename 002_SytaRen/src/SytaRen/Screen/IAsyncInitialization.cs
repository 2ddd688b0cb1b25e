using SytaRen.Loading;

namespace SytaRen.Screen
{
    /// <summary>
    /// A screen with loading jobs to run when it is pushed.
    /// </summary>
    public interface IAsyncInitialization
    {
        /// <summary>
        /// Adds the screen's jobs to the task. loadBeforeShow true holds the screen back until
        /// the jobs are done; false shows it at once.
        /// </summary>
        void AddAsyncJobs(LoadingTask loadAsync, out bool loadBeforeShow);

        /// <summary>
        /// Receives the results of the jobs once the task completes.
        /// </summary>
        void ProcessResult(LoadingCarry carry);
    }
}

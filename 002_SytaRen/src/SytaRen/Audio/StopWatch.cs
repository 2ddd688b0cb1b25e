using System.Diagnostics;

namespace SytaRen.Audio
{
    /// <summary>
    /// Times one piece of work at a time and logs how long it took.
    /// </summary>
    public static class StopWatch
    {
        private static readonly Stopwatch watch = new Stopwatch();
        private static string name;

        public static void Start(string label)
        {
            name = label;
            watch.Restart();
        }

        public static void Stop()
        {
            watch.Stop();
            UnityEngine.Debug.LogFormat("{0}: {1} ms", name, watch.ElapsedMilliseconds);
        }
    }
}

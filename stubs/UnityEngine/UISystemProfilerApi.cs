// Stand-in for the Unity engine (plain, headless): UI profiler markers; there is no profiler headless.
namespace UnityEngine
{
    public static class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj) { }
    }
}

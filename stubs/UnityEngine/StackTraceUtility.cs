// Stand-in for the Unity engine (plain, headless): the current stack trace as text.
using System.Diagnostics;

namespace UnityEngine
{
    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => new StackTrace(1, true).ToString();
    }
}

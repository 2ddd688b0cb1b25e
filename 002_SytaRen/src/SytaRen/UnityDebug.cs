using System.Diagnostics;
using System.Linq;
using Debug = UnityEngine.Debug;

namespace SytaRen
{
    /// <summary>
    /// Debug logging helpers that name the calling method.
    /// </summary>
    public class UnityDebug
    {
        /// <summary>
        /// Time of day with milliseconds, for timestamps in logs and reports.
        /// </summary>
        public const string TIME_FORMAT = "HH:mm:ss.fff";

        /// <summary>
        /// Logs "Type.Method(arg1, arg2, ...)" for the calling method.
        /// </summary>
        public static void LogMethod(params object[] args)
        {
            Debug.Log($"{GetCaller()}({FormatValues(args)})");
        }

        /// <summary>
        /// Logs "Type.Method: value1, value2, ..." for the calling method.
        /// </summary>
        public static void LogVariables(params object[] values)
        {
            Debug.Log($"{GetCaller()}: {FormatValues(values)}");
        }

        private static string GetCaller()
        {
            var method = new StackFrame(2).GetMethod();
            return method == null ? "?" : $"{method.DeclaringType?.Name}.{method.Name}";
        }

        private static string FormatValues(object[] values)
        {
            return values == null ? "null" : string.Join(", ", values.Select(v => v?.ToString() ?? "null"));
        }
    }
}

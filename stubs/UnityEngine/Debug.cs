// Stand-in for the Unity engine (plain, headless): logs to the console (errors, exceptions and asserts to
// Console.Error) and raises Application.logMessageReceived as Unity does.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Lock = new object();

        public static void Log(object message) => Write(LogType.Log, message, null);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, Format(format, args), null);

        public static void LogWarning(object message) => Write(LogType.Warning, message, null);

        /// <summary>
        /// The context object is ignored here, whereas Unity links the message to it in the
        /// Console.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);

        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, Format(format, args), null);

        public static void LogError(object message) => Write(LogType.Error, message, null);

        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, Format(format, args), null);

        public static void LogException(Exception exception)
        {
            if (exception == null) return;
            Write(LogType.Exception, $"{exception.GetType().FullName}: {exception.Message}", exception.StackTrace ?? "");
        }

        static string Format(string format, object[] args) => string.Format(format, args);

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message is Object o && !o ? "null" : message?.ToString() ?? "Null";
            stackTrace = stackTrace ?? new StackTrace(2, false).ToString();
            lock (s_Lock)
            {
                bool error = type == LogType.Error || type == LogType.Exception || type == LogType.Assert;
                var writer = error ? Console.Error : Console.Out;
                writer.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
                if (type == LogType.Exception && stackTrace.Length > 0) writer.WriteLine(stackTrace);
            }
            Application.RaiseLogMessage(text, stackTrace, type);
        }
    }
}

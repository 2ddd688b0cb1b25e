// Stand-in for the Unity engine (plain, headless): the running player. Paths lie beside the program
// (dataPath) and in the user's local data folder (persistentDataPath); Quit hands on to the EngineLoop.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_PersistentDataPath;

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            Raise(logMessageReceivedThreaded, condition, stackTrace, type);
            Raise(logMessageReceived, condition, stackTrace, type);
        }

        /// <summary>Calls each handler; as in Unity, a handler's exception goes to the console, not to the code that logged.</summary>
        static void Raise(LogCallback callback, string condition, string stackTrace, LogType type)
        {
            foreach (LogCallback handler in callback?.GetInvocationList() ?? new Delegate[0])
            {
                try { handler(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine(e); }
            }
        }

        /// <summary>The program's data folder: "Data" beside the program.</summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data").Replace('\\', '/');

        /// <summary>A writable folder for the program's data, under the user's local data folder (or the temp folder).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath != null) return s_PersistentDataPath;
                string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
                string path = Path.Combine(root, "SytaRen");
                Directory.CreateDirectory(path);
                return s_PersistentDataPath = path.Replace('\\', '/');
            }
        }

        /// <summary>True when the player was started with the -batchmode command-line flag.</summary>
        public static bool isBatchMode => Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0;

        public static bool isFocused => true;

        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform
            => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
                : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
                : RuntimePlatform.LinuxPlayer;

        public static void Quit() => EngineLoop.RequestQuit();

        /// <summary>Grants nothing: the operation completes at once and HasUserAuthorization stays false.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }
    }
}

// The host: does the part Unity plays for SytaRen and no more. It builds the scene context with
// DRASATORMonoInstaller (which runs DRASATORInstaller, CheckForBinHack first), resolves the NonLazy
// roots, calls Initialize, then steps the engine frame loop until Application.Quit or the frame
// count given on the command line (default 600). It prints what it did and, where it stops, why.
using System;
using System.IO;
using System.Linq;
using SytaRen.DI.Installers;
using UnityEngine;
using Zenject;

namespace SytaRen.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = 600;
            if (args.Length > 0 && (!int.TryParse(args[0], out frames) || frames < 0))
            {
                Console.Error.WriteLine("usage: dotnet run --project host -- [frames]");
                return 2;
            }

            // A player runs in its install folder; here that is the host's output folder, which
            // holds no bin subfolder, so CheckForBinHack relaunches nothing.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Console.WriteLine($"[host] working directory {Directory.GetCurrentDirectory()}");
            Console.WriteLine($"[host] resources folder {Resources.RootPath} ({(Directory.Exists(Resources.RootPath) ? "present" : "absent: no scene prefabs")})");

            var contextObject = new GameObject("SceneContext");
            var installer = contextObject.AddComponent<DRASATORMonoInstaller>();
            var context = contextObject.AddComponent<SceneContext>();
            context.Installers = new MonoInstaller[] { installer };

            Console.WriteLine("[host] installing DRASATORMonoInstaller");
            if (!Run(context.Install))
            {
                return 1;
            }
            Console.WriteLine("[host] installed the bindings");

            Console.WriteLine("[host] resolving the NonLazy roots, then initializing");
            if (!Run(context.Resolve))
            {
                return 1;
            }
            Console.WriteLine($"[host] roots: {string.Join(", ", context.Roots.Select(Describe))}");
            Console.WriteLine($"[host] initialized: {string.Join(", ", context.Initialized.Select(Describe))}");

            Console.WriteLine($"[host] stepping up to {frames} frames");
            while (!EngineLoop.QuitRequested && EngineLoop.Frame < frames)
            {
                if (!Run(() => EngineLoop.Step()))
                {
                    Console.WriteLine($"[host] stopped in frame {EngineLoop.Frame}");
                    return 1;
                }
            }
            Console.WriteLine(EngineLoop.QuitRequested
                ? $"[host] Application.Quit after {EngineLoop.Frame} frames"
                : $"[host] ran {EngineLoop.Frame} frames");
            return 0;
        }

        private static bool Run(Action step)
        {
            try
            {
                step();
                return true;
            }
            catch (Exception e)
            {
                var reason = Reason(e);
                Console.WriteLine($"[host] stopped: {reason ?? e.GetType().Name + ": " + e.Message}");
                if (reason == null)
                {
                    Console.WriteLine(e);
                }
                return false;
            }
        }

        /// <summary>
        /// The missing prefab (named by the container's error when it finds no prefab) or the hidden
        /// configuration; null for any other error, a binding or circular dependency among them.
        /// </summary>
        private static string Reason(Exception e)
        {
            for (var inner = e; inner != null; inner = inner.InnerException)
            {
                if (inner is ZenjectException && inner.Message.Contains("Could not find prefab"))
                {
                    return "missing engine asset (the scene's prefabs are not part of the repository): " + inner.Message;
                }
                if (inner.Message.Contains("InternalSafeConfig") || inner.StackTrace?.Contains("Configuration.get_LazyInternalSafe") == true)
                {
                    return "hidden configuration (InternalSafeConfig is not shipped): " + inner.Message;
                }
            }
            return null;
        }

        private static string Describe(object value)
        {
            return value == null ? "null" : value.GetType().Name;
        }
    }
}

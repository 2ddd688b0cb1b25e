// Stand-in for the Unity engine (plain, headless): assets read from the folder Resources.RootPath on disk.
// A path names a file without its extension. TextAsset comes from any file, Texture2D and Sprite from image files
// (missing ones answer a blank placeholder); there are no prefabs, clips or other assets on disk, so those answer null,
// unless an asset made at run time is held under the path (Hold), as the editor's asset database holds a prefab.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".webp" };
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<string, Object> s_Held = new Dictionary<string, Object>();

        /// <summary>The folder that Load reads from.</summary>
        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void ClearCache()
        {
            lock (s_Cache)
            {
                s_Cache.Clear();
                s_Held.Clear();
            }
        }

        /// <summary>Load answers the asset (a prefab or ScriptableObject made in code) for the path until the cache is cleared.</summary>
        public static void Hold(string path, Object asset)
        {
            lock (s_Cache) s_Held[path.Replace('\\', '/').Trim('/')] = asset;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            var key = (path, systemTypeInstance);
            lock (s_Cache)
            {
                if (s_Held.TryGetValue(path, out var held) && systemTypeInstance.IsInstanceOfType(held)) return held;
                if (s_Cache.TryGetValue(key, out var cached) && cached) return cached;
            }

            var files = FindFiles(path);
            var asset = files.Select(f => FromFile(f, systemTypeInstance)).FirstOrDefault(a => a != null);
            if (asset == null) asset = Placeholder(Path.GetFileName(path), systemTypeInstance);
            if (asset != null)
                lock (s_Cache) s_Cache[key] = asset;
            return asset;
        }

        /// <summary>Every asset of the type in the folder and below it.</summary>
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Path.Combine(RootPath, (path ?? "").Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(folder)) return new Object[0];
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => FromFile(f, systemTypeInstance))
                .Where(a => a != null)
                .ToArray();
        }

        static IEnumerable<string> FindFiles(string path)
        {
            string full = Path.Combine(RootPath, path);
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (string.IsNullOrEmpty(name) || !Directory.Exists(dir)) return Enumerable.Empty<string>();
            return Directory.GetFiles(dir)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)
                            && string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        static bool IsImage(string file) => s_ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());

        static Object FromFile(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            bool image = IsImage(file);
            if (image && (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite)))
            {
                var texture = new Texture2D(0, 0) { name = name };
                if (!texture.LoadImage(File.ReadAllBytes(file))) return null;
                if (type == typeof(Sprite)) return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                return texture;
            }
            if (!image && type == typeof(TextAsset))
                return new TextAsset(name, File.ReadAllBytes(file));
            return null;
        }

        /// <summary>Missing art answers a blank (white) placeholder; anything else missing answers null.</summary>
        static Object Placeholder(string name, Type type)
        {
            if (type != typeof(Texture2D) && type != typeof(Texture) && type != typeof(Sprite)) return null;
            var texture = new Texture2D(4, 4) { name = name };
            texture.Fill(Color.white);
            if (type != typeof(Sprite)) return texture;
            return Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        }
    }
}

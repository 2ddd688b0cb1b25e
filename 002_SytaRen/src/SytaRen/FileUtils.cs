/*
 * Static helpers for files and folders under the app's persistent data path. Most of them build
 * paths below a "DRASATOR Data" root and list the entries of a subfolder by bare name. Every
 * listing method first creates the folder if it is missing, so a new folder gives an empty result
 * rather than an exception. The rest are recursive deletion, path joining and string helpers for
 * file names and extensions.
 */
using System.IO;
using System.Linq;
using UnityEngine;

namespace SytaRen
{
    public static class FileUtils
    {
        /// <summary>
        /// Read once, when the class is first used; every path built below starts from this
        /// captured value.
        /// </summary>
        private static string PERSISTENT_DATA_PATH = Application.persistentDataPath;
        
        public static string SanitizeForFilename(string str)
        {
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            foreach (var invalidFileNameChar in invalidFileNameChars)
            {
                // Each invalid character is removed, not replaced. On a platform where '/' is
                // invalid, "report/1" becomes "report1".
                str = str.Replace("" + invalidFileNameChar, "");
            }
            return str;
        }

        public static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (var file in files)
            {
                // Resets attributes first, because File.Delete fails on read-only files.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            
            foreach (var dir in dirs)
            {
                // Subfolders are emptied depth-first before their parent is removed.
                DeleteDirectory(dir);
            }
            
            // Non-recursive delete works only because the loops above have already emptied the
            // folder.
            Directory.Delete(target_dir, false);
        }

        public static string CombinePaths(params string[] paths)
        {
            // Folds from an empty seed, and Path.Combine("", "x") gives "x", so ("x", "y", "z")
            // becomes "x/y/z" with the platform separator. A rooted later segment discards
            // everything before it.
            return paths.Aggregate(string.Empty, (acc, p) => Path.Combine(acc, p));
        }

        public static string GetRootFolder()
        {
            DirectoryInfo parent = Directory.GetParent(Application.dataPath);
            // When the data folder sits inside a folder named "bin", climbs one more level, so
            // both layouts resolve to the same root; the result always ends with a separator.
            if (parent.Name == "bin")
                parent = parent.Parent;
            return parent.ToString() + Path.DirectorySeparatorChar;
        }

        public static string GetDRASATORDataFolder()
        {
            // Ends with a separator so callers can append a file name directly.
            return Path.Combine(PERSISTENT_DATA_PATH, "DRASATOR Data") + Path.DirectorySeparatorChar;
        }

        public static string GetDRASATORFolder(string subfolderName)
        {
            return Path.Combine(GetDRASATORDataFolder(), subfolderName);
        }

        public static System.Collections.Generic.IEnumerable<string> GetFoldersInFolder(string subfolderName)
        {
            var path = GetDRASATORFolder(subfolderName);
            SecureFolder(path);
            return Directory.GetDirectories(path).Select(s => Path.GetFileName(s));
        }

        public static System.Collections.Generic.IEnumerable<string> GetFilesInFolder(string subfolderName)
        {
            var path = GetDRASATORFolder(subfolderName);
            SecureFolder(path);
            return Directory.GetFiles(path).Select(s => Path.GetFileName(s));
        }
        
        public static System.Collections.Generic.IEnumerable<string> GetFilesInFolder(string subfolderName, string searchPattern)
        {
            var path = GetDRASATORFolder(subfolderName);
            SecureFolder(path);
            return Directory.GetFiles(path, searchPattern).Select(s => Path.GetFileName(s));
        }

        public static void SecureFolder(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        public static string GetParent(string path)
        {
            return Directory.GetParent(path).FullName;
        }

        public static string RemoveFileExtension(string filename)
        {
            if (!filename.Contains('.'))
                return filename;
            // Cuts at the last dot only: "a.tar.gz" gives "a.tar", and ".cfg" gives an empty
            // string.
            return filename.Substring(0, filename.LastIndexOf('.'));
        }

        public static string GetFileExtension(string filename)
        {
            if (!filename.Contains('.'))
                return string.Empty;
            // Takes the text after the last dot: "a.tar.gz" gives "gz", and "name." gives an empty
            // string.
            return filename.Substring(filename.LastIndexOf('.') + 1);
        }


    }
}

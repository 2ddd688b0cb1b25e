/*
 * Provides path helpers: a relative path between two absolute paths worked out through URIs, a
 * path with its extension stripped but its directory kept, and an unused numbered file name among
 * siblings.
 */
using System;
using System.IO;
using System.Linq;

namespace SytaRen.Utilities
{
    public static class FileUtils
    {
        public static string GetRelativePath(string filePath, string folder)
        {
            var separator = '/';
            var fileUri = new Uri(filePath);
            if (!folder.EndsWith(separator.ToString()))
            {
                // Without the trailing slash, MakeRelativeUri treats the folder's last segment as
                // a file. For "C:/a/b.txt", the folder "C:/a" gives "a/b.txt", while "C:/a/" gives
                // "b.txt".
                folder += separator.ToString();
            }
            var folderUri = new Uri(folder);
            // Unescaping turns URI escapes such as %20 back into plain characters.
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(fileUri).ToString().Replace('/', separator));
        }

        public static string GetPathWithoutExtension(string filePath)
        {
            var extension = Path.GetExtension(filePath);
            // Path.GetExtension includes the dot, so "dir/file.txt" becomes "dir/file".
            return filePath.Substring(0, filePath.Length - extension.Length);
        }

        public static string GetNextFilename(string filename, string[] allSiblings)
        {
            if (allSiblings == null || !allSiblings.Contains(filename))
            {
                return filename;
            }
            else
            {
                var extension = Path.GetExtension(filename);
                var name = Path.GetFileNameWithoutExtension(filename);
                // Trailing digits are split off and counted upward. For "img2.png" with siblings
                // img2.png and img3.png, img3.png is tried and then img4.png is returned, and
                // "a.txt" becomes "a1.txt".
                var digits = new string(name.ToCharArray().Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
                var baseName = name.Substring(0, name.Length - digits.Length);
                var number = string.IsNullOrEmpty(digits) ? 1 : int.Parse(digits) + 1;
                string candidate;
                do
                {
                    candidate = baseName + number.ToString() + extension;
                    number++;
                }
                while (allSiblings.Contains(candidate));
                return candidate;
            }
        }
    }
}

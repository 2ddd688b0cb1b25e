/*
 * Reads the uncompressed contents of one zip entry into memory, returning it either as text
 * decoded by a StreamReader or as a raw byte array.
 */
using System.IO;
using Ionic.Zip;
using UnityEngine;

namespace Books {
    public class BookUtils {
        /// <summary>
        /// Turn a ZipEntry into a string
        /// </summary>
        public static string EntryToString(ZipEntry entry) {
            using (var entryStream = new MemoryStream()) {
                using (var entryStreamReader = new StreamReader(entryStream)) {
                    entry.Extract(entryStream);
                    // Extract leaves the stream positioned at its end, so the stream is rewound to
                    // 0 before reading; otherwise ReadToEnd would return an empty string.
                    entryStream.Position = 0L;
                    return entryStreamReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Turn a ZipEntry into a byte array
        /// </summary>
        public static byte[] EntryToBytes(ZipEntry entry) {
            using (var entryStream = new MemoryStream()) {
                entry.Extract(entryStream);
                entryStream.Position = 0L;
                return entryStream.ToArray();
            }
        }
    }
}

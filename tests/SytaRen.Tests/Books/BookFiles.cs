/*
 * Builds the inputs the book tests open: fixed metadata, a small solid-colour PNG, and either a
 * zipped archive or an unpacked temp folder, each holding meta.json beside the given entries. Meta
 * feeds Info, and both Zip and Folder serialize that metadata with Json.NET, so an archive and a
 * folder built from one Meta describe the same book.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Newtonsoft.Json;
using PridaVia.Enum;
using SkiaSharp;
using SytaRen.TransferModel.Book;

namespace SytaRen.Tests.Books
{
    /// <summary>
    /// Book files made by the tests: metadata, PNG images, zipped .ejrbook archives and unpacked
    /// book folders.
    /// </summary>
    internal static class BookFiles
    {
        /// <summary>
        /// content and cover name the entries the book loads as its text and its cover, so callers
        /// pass the same names they put into the entries, such as story.json.
        /// </summary>
        public static ZipBookMeta Meta(BookReadingFormat format, string content = "book.txt", string cover = "cover.png")
        {
            return new ZipBookMeta
            {
                Title = "The Test Book",
                Creator = "Tester",
                Publisher = "Test Press",
                Description = "A book made by a test.",
                Language = "da",
                ContentRef = content,
                CoverRef = cover,
                ReadingFormat = format,
                WordCount = 12,
                Lix = 20,
                WordTypeCounts = new Dictionary<string, int>()
            };
        }

        public static BookInfo Info(BookReadingFormat format, string content = "book.txt")
        {
            return new BookInfo { Id = 42, FileVersion = 3, Metadata = Meta(format, content), BookBundles = new List<BookBundle>() };
        }

        public static byte[] Png(int width, int height)
        {
            using (var bitmap = new SKBitmap(width, height))
            {
                // Every pixel gets the same colour, so the tests can rely only on the image's
                // size.
                bitmap.Erase(SKColors.CornflowerBlue);
                using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return data.ToArray();
                }
            }
        }

        /// <summary>
        /// An archive holding meta.json and the given entries.
        /// </summary>
        public static byte[] Zip(ZipBookMeta meta, IDictionary<string, byte[]> entries)
        {
            using (var zip = new ZipFile())
            {
                // meta.json is added before the caller's entries, so the entries must not include
                // another meta.json.
                zip.AddEntry("meta.json", System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(meta)));
                foreach (var entry in entries)
                {
                    zip.AddEntry(entry.Key, entry.Value);
                }
                using (var stream = new MemoryStream())
                {
                    zip.Save(stream);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// A new folder under the temp folder holding meta.json and the given files.
        /// </summary>
        public static string Folder(ZipBookMeta meta, IDictionary<string, byte[]> files)
        {
            // The GUID in N format gives 32 hex digits without dashes, so each call gets a fresh
            // folder, and nothing here deletes it afterwards.
            var folder = Path.Combine(Path.GetTempPath(), "sytaren-book-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "meta.json"), JsonConvert.SerializeObject(meta));
            foreach (var file in files)
            {
                File.WriteAllBytes(Path.Combine(folder, file.Key), file.Value);
            }
            return folder;
        }

        /// <summary>
        /// UTF-8 GetBytes writes no byte order mark, so the bytes hold only the encoded text.
        /// </summary>
        public static byte[] Text(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes(text);
        }
    }
}

/*
 * Loads an Ink book from a folder on disk. The constructor reads meta.json for metadata, can
 * recompile the .ink source with the inklecate compiler, then reads the compiled story named by
 * ContentRef and passes it to SetStory. Images are files in the same folder, decoded into sprites
 * on first request and cached by id. Metadata properties read straight from the parsed meta, with
 * Subject and Year fixed to "Unknown".
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SytaRen.TransferModel.Book;
using SytaRen.Utilities.BBCode;
using SytaRen.Utilities.Extensions;
using PridaVia.Enum;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SytaRen.Books
{
	public class InkFolderBook : InkBookBase
	{
		string folder;
		/// <summary>
		/// The path is relative to the Unity data folder and points only to a Windows executable.
		/// </summary>
		private readonly string _compiler = Application.dataPath + "/../inklecate_windows/inklecate.exe";
		ZipBookMeta meta;
	    Dictionary<string, Sprite> imageCache = null;
		public InkFolderBook(string folderPath, BookInfo bookInfo, bool recompileInk = false) : base(bookInfo)
		{
		    folder = folderPath;
            imageCache = new Dictionary<string, Sprite>();
			
            var path = Path.Combine(folderPath, "meta.json");
            meta = JsonConvert.DeserializeObject<ZipBookMeta>(File.ReadAllText(path));

            if (recompileInk)
            {
                try
                {
                    // Strips the extension from ContentRef, so story.json becomes story and the
                    // source is expected at story.ink beside the output; a ContentRef with no dot
                    // throws here and is only logged.
                    var cleanContentRef = meta.ContentRef.Substring(0, meta.ContentRef.LastIndexOf(".", System.StringComparison.Ordinal));
                    RecompileInk(folderPath + "/" + cleanContentRef + ".ink", folderPath + "/" + meta.ContentRef);
                }
                catch (System.Exception e)
                {
                    Debug.Log(e);
                }
            }

            var contentPath = Path.Combine(folderPath, meta.ContentRef);
			var content = File.ReadAllText(contentPath);
			SetStory(content);
		}

		public override string CoverId { get { return meta.CoverRef; } }
		public override string Creator { get { return meta.Creator; } }
		public override string Description { get { return meta.Description; } }
		public override string Publisher { get { return meta.Publisher; } }
		public override string Subject { get { return "Unknown"; } }
		public override string Title { get { return meta.Title; } }
		public override string Year { get { return "Unknown"; } }
		public override float Lix { get { return meta.Lix; } }
		public override int WordCount { get { return meta.WordCount; } }
        public override BookReadingFormat ReadingFormat { get { return meta.ReadingFormat; } }

		public override byte[] GetBytes()
		{
		    return null;
		}

        public override Sprite GetImage(string id)
		{
		    if (!imageCache.ContainsKey(id))
		    {
                var bytes = File.ReadAllBytes(Path.Combine(folder, id));
                // LoadImage resizes this 0x0 texture to the decoded image's size.
                Texture2D tex = new Texture2D(0, 0);
		        tex.wrapMode = TextureWrapMode.Clamp;
		        tex.LoadImage(bytes);
                imageCache.Add(id, Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero));
		    }

            return imageCache[id];
		}

		public override IEnumerable<string> GetImageIds()
		{
			// Returns full file paths, matched on extension without regard to case.
			return Directory.GetFiles(folder).Where(f => f.ToLower().EndsWithAny(new[]{ ".png", ".jpg", ".jpeg" }));
		}

		public override void Load()
		{
		}
		
		void RecompileInk(string input, string output)
		{
			var process = new Process();
			process.StartInfo.FileName = _compiler;
			process.StartInfo.Arguments = "-j -o \"" + output + "\" \"" + input + "\"";
			process.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.CreateNoWindow = true;
			process.Start();

			// Reads stdout to the end before WaitForExit so that a full output pipe cannot stall
			// the compiler.
			while (!process.StandardOutput.EndOfStream)
			{
				string line = process.StandardOutput.ReadLine();
				Debug.Log("RecompileInk: " + line);
			}
			process.WaitForExit();
		}
	}
}

/*
 * Supplies a fixed local book record, the folder that book is loaded from, and a way to resume
 * reading from a JSON session save in that folder. LoadBookChoiceProgress gets the folder from
 * GetFolderData and reads save.json from it. It returns the recorded choices together with the
 * furthest position reached. It returns null whenever there is nothing to resume.
 */
using System;
using System.IO;
using System.Linq;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Session;
using Newtonsoft.Json;
using UnityEngine;

namespace Books {
    public static class Fakes {
        public static readonly string SaveFile = "save.json";
        
        /// <summary>
        /// A book record with constant metadata; ContentRef names book-content.txt as the content
        /// entry, and the word-type counts and bundle list start empty.
        /// </summary>
        public static readonly BookInfo FakeBook = new BookInfo {
            Id = 1232143,
            IsDeleted = false,
            Metadata = new ZipBookMeta {
                Creator = "_LocalBook",
                Description = "_LocalBook",
                WordCount = 5,
                Title = "_LocalBook",
                Publisher = "_LocalBook",
                CoverRef = "_LocalBook",
                Lix = 10,
                Identifier = "_LocalBook",
                Language = "_LocalBook",
                Lettal = 10,
                ContentRef = "book-content.txt",
                ReadingFormat = PridaVia.Enum.BookReadingFormat.Dynamic,
                WordTypeCounts = new System.Collections.Generic.Dictionary<string, int>()
            },
            
            BookBundles = new System.Collections.Generic.List<BookBundle>(),
            FileVersion = 999,
            IsAccessible = true
        };
        
        public static FakeBookData GetFolderData(){
            var ExperimentBook = "../books/localbook";
            var RecompileInk = true;
            // The folder path is Application.dataPath followed by "/../books/localbook", which is
            // a books/localbook folder one level above the data folder; RecompileInk is always
            // true here.
            return new FakeBookData {FolderPath = Application.dataPath + "/" + ExperimentBook, RecompileInk = RecompileInk};
        }
        
        public static Tuple<MakeChoiceEventValue[], long> LoadBookChoiceProgress(){
            var folderData = GetFolderData();
                var savePath = Path.Combine(folderData.FolderPath, SaveFile);
                // A missing save file, or one that is empty, means there is no progress to resume.
                if (!File.Exists(savePath)) return null;
                
                var data = File.ReadAllText(savePath);
                if (string.IsNullOrEmpty(data)) return null;

                try {
                    var inf = Newtonsoft.Json.JsonConvert.DeserializeObject<SessionData>(data);
                    if (inf.BookLayout.data.Values.Any(i => i.IsLastPage)) {
                        // book is finished so clear the state and dont prompt
                        return null;
                    }
                    // Each MakeChoice event value is copied into a new MakeChoiceEventValue that
                    // carries only its ChoiceId and SelectedIndex.
                    var promptButtons =  inf.Events.Where(i => i.EventType == SessionData.SessionEventType.MakeChoice)
                        .Select(i => i.GetValue<MakeChoiceEventValue>())
                        .Select(i => new MakeChoiceEventValue(i.ChoiceId, i.SelectedIndex))
                        .ToArray();
                    // The resume position is the largest Position event value; Max throws when
                    // there are no Position events, and the catch below turns that into a null
                    // result.
                    var sessionPosition = inf.Events.Where(i => i.EventType == SessionData.SessionEventType.Position)
                        .Select(i => i.GetValue<long>())
                        .Max();
                    return new Tuple<MakeChoiceEventValue[], long>(promptButtons, sessionPosition);
                } catch (Exception ex) {
                    // Any deserialization error, missing field or empty sequence is logged, and
                    // the method falls through to return null.
                    Debug.Log($"Error {ex}");
                } 
                return null;
        }
    }
    
    public class FakeBookData {
        public string FolderPath { get; set; }

        public bool RecompileInk { get; set; }
    }
}

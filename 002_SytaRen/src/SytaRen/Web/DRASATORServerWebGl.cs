/*
 * Sends session data to the backend as the base server does, but first writes a JSON copy of each
 * saved session to a per-book folder on local disk and logs how long that write took. The static
 * LoadBookChoiceProgress reads the same file back to recover the choices made and the furthest
 * page reached, giving a resume point for a book that has not been finished. GetFilePath is shared
 * by the writer and the reader, so both agree on the location.
 */
using System;
using System.Diagnostics;
using System.Linq;
using SytaRen.Services;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Session;
using SytaRen.Unity;
using SytaRen.Utilities.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

using System.IO;

namespace SytaRen.Web
{
    /// <summary>
    /// An DRASATOR server that can handle requests to the backend
    /// </summary>
    public class DRASATORServerWebGl : DRASATORServer
    {
        public DRASATORServerWebGl(IUnityRunner context, Configuration configuration, RequestFileCacheManager fileCache = null) : base(context, configuration, fileCache)
        {}
        
        /// <summary>
        /// Save data to the server
        /// </summary>
        /// <param name="data">The data to save</param>
        /// <param name="callback">Callback from the server</param>
        public override HttpRequest SaveSessionData(SessionData data, ResponseDelegate<SessionData> callback)
        {
            // The local copy is written synchronously before the upload starts, so an exception
            // while writing the file stops the upload from being sent.
            SaveAsString(data);
            return base.SaveSessionData(data, callback);
        }
        
        /// <summary>
        /// Save data using json method. Debugging purposes
        /// </summary>
        private void SaveAsString(SessionData data)
        {
            var stopwatch = Stopwatch.StartNew();
            var filePath = GetFilePath(data.BookLayout.BookId, true);
            var dataObject = JsonConvert.SerializeObject(data, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto
            });
            if (!string.IsNullOrEmpty(dataObject))
            {
                System.IO.File.WriteAllText(filePath, dataObject);
            }
            stopwatch.Stop();
            Debug.Log($"DRASATORServerWebGl SaveSessionData JsonConvert.SerializeObject: {stopwatch.ElapsedMilliseconds} ms");
        }
        
        private static string GetFilePath(long bookId, bool isString)
        { 
            // Resolves to a books folder beside Application.dataPath, e.g. book 42 gives
            // <dataPath>/../books/42. The directory is created on demand, so calling this has a
            // side effect even when the caller only reads.
            var folderPath = $"{Application.dataPath}/../books/{bookId}";
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            // Both callers in this class pass true, so only the JSON file name is used here.
            var fileName = isString ? "data.json" : "data.bin";
            var filePath = $"{folderPath}/{fileName}";
            return filePath;
        }

        public static Tuple<MakeChoiceEventValue[], long> LoadBookChoiceProgress(long bookId)
        {
            var filePath = GetFilePath(bookId, true);
            if (!System.IO.File.Exists(filePath)) return null;
            var text = System.IO.File.ReadAllText(filePath);
            if (string.IsNullOrEmpty(text)) return null;
            try
            {
                var data = JsonConvert.DeserializeObject<SessionData>(text);
                // If any layout entry is flagged IsLastPage, no progress is returned.
                if (data.BookLayout.data.Values.Any(i => i.IsLastPage))
                {
                    return null;
                }
                // Each MakeChoice event is copied into a new MakeChoiceEventValue holding only its
                // ChoiceId and SelectedIndex, kept in event order.
                var spDial = data.Events.Where(i => i.EventType == SessionData.SessionEventType.MakeChoice).Select(i =>
                {
                    var value = i.GetValue<MakeChoiceEventValue>();
                    return new MakeChoiceEventValue(value.ChoiceId, value.SelectedIndex);
                }).ToArray();
                // The largest Page event value is taken as the furthest page. With no Page events,
                // Max throws and the catch below returns null.
                var maxPage = data.Events.Where(i => i.EventType == SessionData.SessionEventType.Page).Select(i =>
                    i.GetValue<long>()).Max();
                return new Tuple<MakeChoiceEventValue[], long>(spDial, maxPage);
            }
            catch(Exception ex)
            {
                Debug.Log($"Error {ex}");
            }
            return null;
        }


        public override HttpRequest GetSessionData(long id, bool includeRawScanpath, ResponseDelegate<SessionData> callback, ErrorDelegate errorCallback)
        {
            return base.GetSessionData(id, includeRawScanpath, callback, errorCallback);
        }
    }
}

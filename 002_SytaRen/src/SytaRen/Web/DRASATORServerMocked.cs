/*
 * Intercepts session save and load for the fake book so they use a local JSON file instead of the
 * backend, and passes every other book or id to the base DRASATORServer. Both paths build the same
 * path from Fakes.GetFolderData().FolderPath and Fakes.SaveFile, so a save followed by a load for
 * the fake book round-trips through that file.
 */
using Books;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using SytaRen.Services;
using SytaRen.TransferModel;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Meta;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using SytaRen.Unity;
using UnityEngine;

namespace SytaRen.Web
{
    /// <summary>
    /// An DRASATOR server that can handle requests to the backend
    /// </summary>
    public class DRASATORServerMocked : DRASATORServer
    {
        public DRASATORServerMocked(IUnityRunner context, Configuration configuration, RequestFileCacheManager fileCache = null) : base(context, configuration, fileCache)
        { }
        
        public override HttpRequest SaveSessionData(SessionData data, ResponseDelegate<SessionData> callback)
        {
            // Only the fake book is handled locally: the callback is invoked synchronously with OK
            // and an empty HttpRequest is returned, so no network call is made.
            if (data.BookLayout.BookId == Fakes.FakeBook.Id)
            {
                var folderData = Fakes.GetFolderData();
                var filePath = Path.Combine(folderData.FolderPath, Fakes.SaveFile);
                // Auto type names are written so that polymorphic members of SessionData can be
                // restored when GetSessionData reads the file back.
                var dataObject = JsonConvert.SerializeObject(data, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });
                if (!string.IsNullOrEmpty(dataObject))
                {
                    System.IO.File.WriteAllText(filePath, dataObject);
                }
                callback.Invoke(data, HttpStatusCode.OK);
                return new HttpRequest();
            }
            else
            {
                return base.SaveSessionData(data, callback);
            }
        }
        
        public override HttpRequest GetSessionData(long id, bool includeRawScanpath, ResponseDelegate<SessionData> callback, ErrorDelegate errorCallback)
        {
            if (id == Fakes.FakeBook.Id)
            {
                var folderData = Fakes.GetFolderData();
                var filePath = Path.Combine(folderData.FolderPath, Fakes.SaveFile);
                // A missing or empty file, or a deserialization failure, returns null without
                // invoking either the callback or errorCallback.
                if (!System.IO.File.Exists(filePath)) return null;
                var text = System.IO.File.ReadAllText(filePath);
                if (string.IsNullOrEmpty(text)) return null;
                try
                {
                    // Read back with the same auto type names it was written with.
                    var data1 = JsonConvert.DeserializeObject<SessionData>(text, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
                    callback.Invoke(data1, HttpStatusCode.OK);
                    return new HttpRequest();
                }
                catch(Exception ex)
                {
                    Debug.Log($"Error {ex}");
                }
                return null;
            }
            // Any other id goes through the normal backend request.
            return base.GetSessionData(id, includeRawScanpath, callback, errorCallback);
        }
    }
}

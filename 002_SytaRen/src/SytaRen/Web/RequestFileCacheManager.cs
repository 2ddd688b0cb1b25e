using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SytaRen.Crypto;
using SytaRen.Services;
using SytaRen.Utilities;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace SytaRen.Web
{
    /// <summary>
    /// This is a manager for caching http requests
    /// </summary>
    public class RequestFileCacheManager: IInitializable
    {
        [Inject]
        public Configuration Configuration { private get; set; }
        [Inject]
        public ILoginInfo LoginInfo { private get; set; }

        private static readonly string CACHE_FOLDER = "RequestCache";
        private static readonly string FILE_EXTENSION = ".dat";
        private static readonly string BODY_DATA_EXTENSION = ".body";

        private static readonly string INSTITUTION_HEADER_KEY = "InstitutionId";
        private static readonly string DISTRICT_HEADER_KEY = "DistrictId";
        private static readonly string USER_HEADER_KEY = "UserId";

        private FileEncryptor crypto = null;

        private string lastPath = null;

        public void Initialize()
        {
            // The encryptor is created in Initialize, so it must run before any cache, read or
            // list call.
            crypto = new FileEncryptor(Configuration.CACHE_KEY);
        }

        /// <summary>
        /// Get all the cached files
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetPresentFiles()
        {
            string folderPath = GetCacheFolder();
            // The listing returns names relative to the folder. They are joined back onto the full
            // cache folder path so GetFile and DeleteCache can use them directly. They are listed
            // in the order they were saved, as a cached survey needs its session sent first; files
            // saved within one clock tick take the free numbers in turn, so the name breaks a tie.
            return FileUtils.GetFilesInFolder(CACHE_FOLDER, "*.dat").Select(f => Path.Combine(folderPath, f))
                .OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f.Length).ThenBy(f => f, StringComparer.Ordinal);
        }

        /// <summary>
        /// Cache a request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="dependency">Optional key-value dependency</param>
        public string CacheThis(HttpBuilder request, Tuple<string, string> dependency = null)
        {
            // Empty strings stand in when no login manager, institution or user is set, so these
            // three headers are always added, even when nobody is logged in.
            request.AddHeader(INSTITUTION_HEADER_KEY, LoginInfo.LoginManager?.SelectedInstitution?.Id.ToString() ?? "");
            request.AddHeader(DISTRICT_HEADER_KEY, LoginInfo.LoginManager?.SelectedInstitution?.District.Id.ToString() ?? "");
            request.AddHeader(USER_HEADER_KEY, LoginInfo.LoginManager?.CurrentUser?.Id.ToString() ?? "");

            var file = new FileCache
            {
                Request = request,
                Dependency = dependency
            };

            return CacheThis(file);
        }

        /// <summary>
        /// Cache a request
        /// </summary>
        /// <param name="file"></param>
        public string CacheThis(FileCache file)
        {
            string path = GetNextFilename();
            Debug.LogFormat("Cache saved to: {0}", path);
            // The parent folder is secured before anything is written into it.
            FileUtils.SecureFolder(FileUtils.GetParent(path));

            byte[] body = file.Request.bodyBytes;
            // The body is taken out before serializing so it is kept out of the JSON and goes into
            // its own ".body" file. The builder passed in is left with a null body afterwards.
            file.Request.bodyBytes = null;

            string json = JsonConvert.SerializeObject(file, Configuration.JSON_SETTINGS);
            // save the object to file
            crypto.EncryptString(json, path);

            if (body != null)
            {
                // save the body to file
                crypto.EncryptBytes(body, path + BODY_DATA_EXTENSION);
            }

            // Set here but never read in this class.
            lastPath = path;
            return path;
        }

        public void DeleteCache(string path)
        {
            // Only IOException is swallowed. Other errors, such as a null path or a denied
            // permission, still reach the caller.
            try
            {
                // only delete files inside the cache folder
                if (path.StartsWith(GetCacheFolder()))
                {
                    // delete the file
                    File.Delete(path);
                    if (File.Exists(path + BODY_DATA_EXTENSION))
                    {
                        // delete the body file if it exists
                        File.Delete(path + BODY_DATA_EXTENSION);
                    }
                }
            }
            catch (IOException)
            {
                // file does not exist, this is ok.
            }
        }

        /// <summary>
        /// Get a cache object
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public FileCache GetFile(string path)
        {
            string json = null;
            byte[] body = null;

            try
            {
                json = crypto.DecryptFileToString(path);
                if (File.Exists(path + BODY_DATA_EXTENSION))
                {
                    body = crypto.DecryptFileToBytes(path + BODY_DATA_EXTENSION);
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }

            // When decryption fails, json stays null and null is returned. A body that decrypts
            // without its main file is dropped.
            if (json != null)
            {
                // Deserialized without Configuration.JSON_SETTINGS, unlike the save path, so
                // settings that affect reading apply only on one side.
                FileCache request = JsonConvert.DeserializeObject<FileCache>(json);
                if (body != null)
                {
                    request.Request.bodyBytes = body;
                }
                return request;
            }

            return null;
        }

        private string GetCacheFolder()
        {
            return FileUtils.GetDRASATORFolder(CACHE_FOLDER);
        }

        private string GetNextFilename()
        {
            string pathFormat = "cache" + FILE_EXTENSION;
            // Only the ".dat" names are passed in, so the ".body" companions never take part in
            // picking the next name.
            string[] files = Directory.GetFiles(GetCacheFolder(), "*.dat").Select(Path.GetFileName).ToArray();
            string nextFile = Utilities.FileUtils.GetNextFilename(pathFormat, files);
            return Path.Combine(GetCacheFolder(), nextFile);
        }

        public class FileCache
        {
            [JsonProperty(PropertyName = "request")]
            public HttpBuilder Request { get; set; }
            /// <summary>
            /// Dependency to another keyword
            /// </summary>
            /// <example>{ "user", "uia8i20j-fjauku2n-92jfn" }</example>
            [JsonProperty(PropertyName = "dependency")]
            public Tuple<string, string> Dependency { get; set; }
        }
    }
}

/*
 * Replays requests that were cached to disk, one at a time: each request is sent only after the
 * previous response arrives, chained through the HTTP callback. A request may depend on an earlier
 * one, in which case the earlier response value is injected as a URL parameter. The chain stops at
 * the first non-OK response. Every file that succeeded is then deleted, while the rest stay cached
 * for another attempt.
 */
using System;
using Zenject;
using System.Net;
using UnityEngine;

namespace SytaRen.Web
{
    public class FileCacheSender
    {
        [Inject] public IHttpConnection HttpConnection { private get; set; }
        [Inject] public RequestFileCacheManager FileCache { private get; set; }
        [Inject] public DRASATORRaygun raygun { private get; set; }

        public void TrySendFileCache()
        {
            var iterator = new FileCacheIterator(this.FileCache);

            if (iterator.CachedFileCount > 0)
            {
                this.raygun.LogErrorToRaygun(
                    "FileCache found cached files",
                    new System.Collections.Generic.SortedDictionary<string, string>
                    {
                        { "CachedFileCount", iterator.CachedFileCount.ToString() }
                    },
                    string.Format("FileCache found {0} cached files", iterator.CachedFileCount));
            }

            this.ResolveNextCacheFile(iterator);
        }

        private void ResolveNextCacheFile(FileCacheIterator iterator)
        {
            if (!iterator.MoveNext())
            {
                return;
            }

            var cachePath = iterator.Current;
            var fileCache = this.FileCache.GetFile(cachePath);
            if (fileCache == null)
            {
                this.raygun.LogErrorToRaygun(
                    "FileCache unable to read (or decrypt) cached file",
                    new System.Collections.Generic.SortedDictionary<string, string>
                    {
                        { "CachedFilePath", cachePath }
                    },
                    "FileCache unable to read (or decrypt) cached file at path: $" + cachePath);
                // An unreadable file is treated as a success with an empty key and result -1, so
                // it is deleted and the chain moves on.
                this.OnSendFileCacheResult(String.Empty, -1L, HttpStatusCode.OK, iterator);
                Debug.LogWarningFormat("Unable to read (or decrypt) cached file at path: {0}", cachePath);
                return;
            }

            var request = fileCache.Request;
            // Item1 is the key of an earlier result (that request's path), and Item2 is the name
            // of the URL parameter that receives it.
            if (fileCache.Dependency != null)
            {
                if (iterator.GetResult(fileCache.Dependency.Item1) != null)
                {
                    request = request.AddURLParameter(fileCache.Dependency.Item2, iterator.GetResult(fileCache.Dependency.Item1));
                }
                else
                {
                    this.raygun.LogErrorToRaygun(
                        "FileCache " + request.GetPath() + " Lost Dependency " + fileCache.Dependency.Item2,
                        new System.Collections.Generic.SortedDictionary<string, string>
                        {
                            { "CachedPath", request.GetPath()},
                            { "DependencyName", fileCache.Dependency.Item2},
                            { "DependencyKey", fileCache.Dependency.Item1}
                        },
                        "FileCache " + request.GetPath() + " Lost Dependency " + fileCache.Dependency.Item2);
                    // A request whose dependency has no result is also recorded as a success with
                    // -1. It is deleted, and any later request that depends on its path receives
                    // "-1".
                    this.OnSendFileCacheResult(request.GetPath(), -1L, HttpStatusCode.OK, iterator);
                    Debug.LogWarningFormat("Unable to resolve cached request's ({0}) dependency: {1}", request.GetPath(), fileCache.Dependency);
                    return;
                }
            }

            // The response body is read as a long, falling back to -1, and stored under this
            // request's path for any dependents.
            this.HttpConnection.Send(request, r => this.OnSendFileCacheResult(request.GetPath(), r.GetJsonBody(-1L), (HttpStatusCode)r.GetResponseCode(), iterator));
        }

        private void OnSendFileCacheResult(string cachePath, long response, HttpStatusCode status, FileCacheIterator iterator)
        {
            if (status == HttpStatusCode.OK)
            {
                iterator.SetResult(cachePath, response.ToString());
            }

            // Example with three files: if the second returns 500, the first stays marked
            // completed and the chain stops. The first file is then deleted, the second and third
            // remain, and the failure is logged because the iterator is not at its end.
            if (status == HttpStatusCode.OK && !iterator.AtEnd())
            {
                this.ResolveNextCacheFile(iterator);
            }
            else
            {
                iterator.DeleteSuccesses();
                if (!iterator.AtEnd())
                {
                    raygun.LogErrorToRaygun("Failed to re-send all previously failed uploads.");
                    Debug.LogWarningFormat("Failed to re-send all previously failed uploads.");
                }
            }
        }
    }
}

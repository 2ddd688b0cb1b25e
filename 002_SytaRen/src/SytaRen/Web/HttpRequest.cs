/*
 * Wraps a UnityWebRequest with an abort flag and a progress value, and carries the stack trace
 * that HttpConnection records when sending.
 */
using System;
using UnityEngine.Networking;

namespace SytaRen.Web
{
    public class HttpRequest
    {
        internal string StackTrace;
        public UnityWebRequest Web { get; } = null;
        /// <summary>
        /// Set by Abort; WaitForRequest checks it to skip building the response and calling the
        /// callback.
        /// </summary>
        public bool IsAborted { get; private set; } = false;

        /// <summary>
        /// Leaves Web null, so Status reports 1 and Abort only sets the flag.
        /// </summary>
        public HttpRequest()
        {
            // For Mocking
        }

        public HttpRequest(UnityWebRequest www)
        {
            Web = www;
        }

        public float Status
        {
            get { return GetProgress(Web); }
        }

        public void Abort()
        {
            IsAborted = true;
            if (Web != null)
            {
                Web.Abort();
            }
        }

        private float GetProgress(UnityWebRequest request)
        {
            if (Web == null)
            {
                return 1.0f;
            }
            else
            {
                // GET requests report download progress and other methods report upload progress;
                // Max turns any negative value into 0.
                var progress = request.method.Equals("GET") ? request.downloadProgress : request.uploadProgress;
                return Math.Max(0.0f, progress);
            }
        }
    }
}

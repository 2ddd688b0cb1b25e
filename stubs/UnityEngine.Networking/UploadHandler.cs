// Stand-in for Unity's networking (plain, headless, on HttpClient): the body a UnityWebRequest sends.
using System;

namespace UnityEngine.Networking
{
	public abstract class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }

		/// <summary>
		/// Sent as the Content-Type header unless the request sets one itself.
		/// </summary>
		public string contentType { get; set; }

		public virtual void Dispose()
		{
		}
	}
}

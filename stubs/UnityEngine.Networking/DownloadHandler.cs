// Stand-in for Unity's networking (plain, headless, on HttpClient): receives the body of a UnityWebRequest's response.
using System;
using System.Text;

namespace UnityEngine.Networking
{
	public abstract class DownloadHandler : IDisposable
	{
		private byte[] received;

		/// <summary>
		/// The body as received; null before the response arrives.
		/// </summary>
		public virtual byte[] data => received;

		/// <summary>
		/// The body read as UTF-8.
		/// </summary>
		public virtual string text => received == null ? null : Encoding.UTF8.GetString(received);

		internal virtual void ReceiveData(byte[] body)
		{
			received = body;
		}

		public virtual void Dispose()
		{
		}
	}
}

// Stand-in for Unity's networking (plain, headless): an HTTP request that hands on to System.Net.Http.HttpClient.
// SendWebRequest starts the exchange in the background; the coroutine that yields the returned operation resumes
// on the frame after it has finished. The body goes to the download handler; without one it is dropped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public enum Result
		{
			InProgress,
			Success,
			ConnectionError,
			ProtocolError,
			DataProcessingError
		}

		private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true })
		{
			// Unity's requests wait as long as it takes unless a timeout is set.
			Timeout = Timeout.InfiniteTimeSpan
		};

		private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, string> responseHeaders;
		private readonly CancellationTokenSource abort = new CancellationTokenSource();
		private UnityWebRequestAsyncOperation operation;
		private volatile bool done;

		public UnityWebRequest(string url) : this(url, "GET")
		{
		}

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
			request.uploadHandler = new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] };
			return request;
		}

		private string address;

		/// <summary>
		/// A relative URL (no scheme) is resolved against http://localhost, as in Unity.
		/// </summary>
		public string url
		{
			get { return address; }
			set { address = value == null || value.Contains("://") ? value : "http://localhost/" + value.TrimStart('/'); }
		}

		public Uri uri => new Uri(url);

		public string method { get; set; }

		public UploadHandler uploadHandler { get; set; }

		public DownloadHandler downloadHandler { get; set; }

		public long responseCode { get; private set; }

		public Result result { get; private set; } = Result.InProgress;

		/// <summary>
		/// Null on success; the HTTP status line on an error status, the failure's message on a connection error.
		/// </summary>
		public string error { get; private set; }

		public bool isDone => done;

		/// <summary>
		/// The body arrives in one piece, so progress is 0 until the exchange ends and 1 after.
		/// </summary>
		public float downloadProgress => done ? 1f : 0f;

		public float uploadProgress => done ? 1f : 0f;

		public void SetRequestHeader(string name, string value)
		{
			requestHeaders[name] = value;
		}

		public string GetRequestHeader(string name)
		{
			string value;
			return requestHeaders.TryGetValue(name, out value) ? value : null;
		}

		/// <summary>
		/// The response headers, names compared without case; null before a response has arrived.
		/// </summary>
		public Dictionary<string, string> GetResponseHeaders()
		{
			return responseHeaders;
		}

		public string GetResponseHeader(string name)
		{
			if (responseHeaders == null)
				return null;
			string value;
			return responseHeaders.TryGetValue(name, out value) ? value : null;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (operation != null)
				throw new InvalidOperationException("UnityWebRequest has already been sent; a request cannot be sent twice.");
			operation = new UnityWebRequestAsyncOperation(this);
			Task.Run(Exchange);
			return operation;
		}

		public void Abort()
		{
			abort.Cancel();
		}

		private async Task Exchange()
		{
			try
			{
				using (var message = BuildMessage())
				using (var response = await client.SendAsync(message, abort.Token).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (var header in response.Headers.Concat(response.Content.Headers))
						headers[header.Key] = string.Join(", ", header.Value);

					responseHeaders = headers;
					responseCode = (long)response.StatusCode;
					downloadHandler?.ReceiveData(body);
					if (responseCode >= 400)
					{
						error = $"HTTP/{response.Version.Major}.{response.Version.Minor} {responseCode} {response.ReasonPhrase}";
						result = Result.ProtocolError;
					}
					else
					{
						result = Result.Success;
					}
				}
			}
			catch (Exception e)
			{
				error = abort.IsCancellationRequested ? "Request aborted" : e.GetBaseException().Message;
				result = Result.ConnectionError;
			}
			finally
			{
				done = true;
			}
		}

		private HttpRequestMessage BuildMessage()
		{
			var message = new HttpRequestMessage(new HttpMethod(method), url);
			if (uploadHandler?.data != null)
			{
				message.Content = new ByteArrayContent(uploadHandler.data);
				if (!string.IsNullOrEmpty(uploadHandler.contentType))
					message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
			}
			foreach (var header in requestHeaders)
			{
				if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
				{
					if (message.Content == null)
						continue;
					message.Content.Headers.Remove(header.Key);
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
				else
				{
					message.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			return message;
		}

		public void Dispose()
		{
			uploadHandler?.Dispose();
			downloadHandler?.Dispose();
			abort.Cancel();
		}
	}
}

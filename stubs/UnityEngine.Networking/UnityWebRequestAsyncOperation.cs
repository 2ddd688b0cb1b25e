// Stand-in for Unity's networking (plain, headless, on HttpClient): what SendWebRequest returns; a coroutine that
// yields it resumes once the HttpClient exchange has finished.
namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			webRequest = request;
		}

		public UnityWebRequest webRequest { get; }

		/// <summary>
		/// Polled by the frame loop; the first poll after the exchange ends raises completed on the polling thread.
		/// </summary>
		public override bool isDone
		{
			get
			{
				if (!base.isDone && webRequest.isDone)
					SetDone();
				return base.isDone;
			}
		}

		public override float progress => webRequest.isDone ? 1f : 0f;
	}
}

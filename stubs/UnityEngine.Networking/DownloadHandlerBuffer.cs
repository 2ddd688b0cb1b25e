// Stand-in for Unity's networking (plain, headless, on HttpClient): keeps the whole response body in memory.
namespace UnityEngine.Networking
{
	public class DownloadHandlerBuffer : DownloadHandler
	{
	}
}

// Stand-in for Unity's networking (plain, headless, on HttpClient): sends a byte array as the request body.
namespace UnityEngine.Networking
{
	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			this.data = data;
		}
	}
}

// Stand-in for Unity's networking (plain, headless): only the URL escaping of the old WWW class.
using System.Net;

namespace UnityEngine
{
	public static class WWW
	{
		/// <summary>
		/// Escapes a text for a URL query: space as '+', other reserved characters as %XX of their UTF-8 bytes.
		/// </summary>
		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}
	}
}

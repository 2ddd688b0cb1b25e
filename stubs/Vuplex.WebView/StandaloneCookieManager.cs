// Stand-in for Vuplex.WebView (an embedded browser), plain: with no browser engine there are no
// cookies, so deleting them completes at once.
using System.Threading.Tasks;

namespace Vuplex.WebView
{
    public class StandaloneCookieManager
    {
        public static StandaloneCookieManager Instance { get; } = new StandaloneCookieManager();

        /// <summary>
        /// Deletes the cookies of the url (all for an empty url) with the name (all for null).
        /// </summary>
        public Task<bool> DeleteCookies(string url, string cookieName = null)
        {
            return Task.FromResult(true);
        }
    }
}

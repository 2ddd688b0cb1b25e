// Stand-in for Vuplex.WebView (an embedded browser), plain: no browser engine is attached, so
// WebView stays null and no page is ever shown.
using UnityEngine;

namespace Vuplex.WebView
{
    public class CanvasWebViewPrefab : MonoBehaviour
    {
        /// <summary>
        /// The browser of this prefab; null, as no browser engine is attached.
        /// </summary>
        public IWebView WebView { get; private set; }

        public bool LogConsoleMessages { get; set; }

        public bool CursorIconsEnabled { get; set; }
    }
}

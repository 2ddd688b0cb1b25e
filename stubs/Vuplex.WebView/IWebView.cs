// Stand-in for Vuplex.WebView (an embedded browser), plain: the members of a browser view that the
// program calls.
using System;
using System.Threading.Tasks;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;

        string Url { get; }

        void SetDefaultBackgroundEnabled(bool enabled);

        void LoadUrl(string url);

        Task<string> ExecuteJavaScript(string javaScript);
    }
}

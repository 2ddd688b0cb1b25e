// Stand-in for Vuplex.WebView (an embedded browser), plain: the stages of a page load.
namespace Vuplex.WebView
{
    public enum ProgressChangeType
    {
        Started,
        Updated,
        Finished,
        Failed
    }
}

using Sentry;

namespace SytaRen.Loading
{
    /// <summary>
    /// Supplies the Sentry span that reports and request headers attach to, in place of the
    /// span active in Sentry.
    /// </summary>
    public interface ISpanOverride
    {
        ISpan GetSpan();
    }
}

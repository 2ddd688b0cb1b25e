using SytaRen.TransferModel.Basic;

namespace SytaRen.TransferModel.Utilities
{
    /// <summary>
    /// Anything laid out on a page with a measured rectangle.
    /// </summary>
    public interface IMeasuredObject
    {
        JsonRect Rect { get; }
    }
}

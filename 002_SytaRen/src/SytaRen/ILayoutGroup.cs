using SytaRen.TransferModel.Book;

namespace SytaRen
{
    /// <summary>
    /// A layout group that is filling a page layout.
    /// </summary>
    public interface ILayoutGroup
    {
        PageLayout GetPageLayout();
    }
}

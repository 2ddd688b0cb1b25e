using SmartLocalization;
using SytaRen.Extensions;
using SytaRen.TransferModel.Book;
using TMPro;
using UnityEngine;

namespace GuiWizard
{
    /// <summary>
    /// Details of the book under the pointer; hidden while no book is.
    /// </summary>
    public class BookInfoPanel : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text labelTitle = null;
        [SerializeField]
        private TMP_Text labelDetails = null;
        [SerializeField]
        private TMP_Text labelDescription = null;

        /// <summary>
        /// Shows the book, or hides the panel for null.
        /// </summary>
        public void SetBook(BookInfo book)
        {
            gameObject.SetActive(book != null);
            if (book == null)
            {
                return;
            }
            ZipBookMeta meta = book.Metadata;
            labelTitle.SetTextSafe(meta.Title);
            labelDetails.SetTextSafe(
                $"{LanguageManager.Instance.GetTextValue("book.publisher")}: {meta.Publisher}\n" +
                $"{LanguageManager.Instance.GetTextValue("book.lix")}: {book.GetLixInt()}\n" +
                $"{LanguageManager.Instance.GetTextValue("book.let")}: {meta.Lettal}");
            labelDescription.SetTextSafe(meta.Description);
        }
    }
}

using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen
{
    /// <summary>
    /// Shows the children of its GameObject a page at a time, in sibling order, with buttons
    /// to the previous and next page.
    /// </summary>
    public class Paginator : MonoBehaviour
    {
        [SerializeField]
        private int itemsPerPage = 8;
        [SerializeField]
        private Button buttonPrevious = null;
        [SerializeField]
        private Button buttonNext = null;
        [SerializeField]
        private TMP_Text labelPage = null;

        private int page = 0;

        private void Start()
        {
            buttonPrevious.onClick.AddListener(() => SetPage(page - 1));
            buttonNext.onClick.AddListener(() => SetPage(page + 1));
            ShowPage();
        }

        private int PageCount
        {
            get { return Mathf.Max(1, Mathf.CeilToInt(transform.childCount / (float)itemsPerPage)); }
        }

        /// <summary>
        /// Shows the page, kept within the pages there are.
        /// </summary>
        public void SetPage(int page)
        {
            this.page = Mathf.Clamp(page, 0, PageCount - 1);
            ShowPage();
        }

        /// <summary>
        /// Lays the pages out again after the children changed, staying on the page if it is
        /// still there.
        /// </summary>
        public void Clear()
        {
            SetPage(page);
        }

        private void ShowPage()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(i / itemsPerPage == page);
            }
            buttonPrevious.gameObject.SetActive(page > 0);
            buttonNext.gameObject.SetActive(page < PageCount - 1);
            labelPage.SetTextSafe($"{page + 1}/{PageCount}");
        }
    }
}

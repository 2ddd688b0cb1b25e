using SytaRen.Extensions;
using SytaRen.Table;
using TMPro;
using UnityEngine;

namespace GuiWizard
{
    /// <summary>
    /// A table of labelled dropdowns, one a row: the label in column 0, the dropdown in column 1.
    /// The book filters place themselves in it.
    /// </summary>
    public class GuiWizSimpleSelector : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text labelPrefab = null;
        [SerializeField]
        private TMP_Dropdown dropdownPrefab = null;

        /// <summary>
        /// The table the rows are laid out in, on this GameObject.
        /// </summary>
        public TableLayoutGroup table
        {
            get { return this.SecureComponent<TableLayoutGroup>(); }
        }

        /// <summary>
        /// Places a label and a new dropdown in the row and returns the dropdown.
        /// </summary>
        public TMP_Dropdown AddDropdown(int row, string label)
        {
            TMP_Text text = Instantiate(labelPrefab);
            text.SetTextSafe(label);
            TableLayoutUtils.PlaceInCell(row, 0, text, table);

            TMP_Dropdown dropdown = Instantiate(dropdownPrefab);
            TableLayoutUtils.PlaceInCell(row, 1, dropdown, table);
            return dropdown;
        }
    }
}

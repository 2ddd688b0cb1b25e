using System;
using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SytaRen.Table
{
    /// <summary>
    /// Puts objects into the cells of a TableLayoutGroup. Rows and columns count from 0; a column
    /// span below 1 reaches to the last column.
    /// </summary>
    public static class TableLayoutUtils
    {
        /// <summary>
        /// Places an active copy of the text prefab showing text. With onClick the copy also works as
        /// a button.
        /// </summary>
        public static TMP_Text WriteToCellPrefab(int row, int column, int rowSpan, int columnSpan, string text, TMP_Text prefab, TableLayoutGroup table, Action onClick = null)
        {
            TMP_Text label = Object.Instantiate(prefab);
            label.gameObject.SetActive(true);
            label.SetTextSafe(text);
            if (onClick != null)
            {
                label.SecureComponent<Button>().onClick.AddListener(() => onClick());
            }
            PlaceInCell(row, column, rowSpan, columnSpan, label, table);
            return label;
        }

        public static TableLayoutElement PlaceInCell(int row, int column, Component element, TableLayoutGroup table)
        {
            return PlaceInCell(row, column, 1, 1, element, table);
        }

        public static TableLayoutElement PlaceInCell(int row, int column, int rowSpan, int columnSpan, Component element, TableLayoutGroup table)
        {
            element.transform.SetParent(table.transform, false);
            var cell = element.SecureComponent<TableLayoutElement>();
            cell.row = row;
            cell.column = column;
            cell.rowSpan = rowSpan;
            cell.columnSpan = columnSpan;
            return cell;
        }
    }
}

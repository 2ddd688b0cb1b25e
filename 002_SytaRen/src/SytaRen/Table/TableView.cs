/*
 * Keeps a table in two parallel forms: the layout cells, whose row and column fields place them,
 * and the list of row tags, whose index is the data row. Data row r sits at layout row r + 1,
 * because layout row 0 holds the headers. InsertEmptyRow, DeleteRow and SortByColumn move the
 * cells' row fields and then reorder the tag list the same way, so the two stay in step. Writing
 * into a row past the end pads the tag list with null tags first. Sorting treats each row without
 * a tag as following the tagged row above it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SytaRen.Table
{
    /// <summary>
    /// A table of cells on a TableLayoutGroup: a header row, then data rows counted from 0 (layout
    /// row 1 is data row 0). Every data row may carry a tag, and any placed object may carry its own
    /// tag. Clicking a header sorts the rows by that column's text, or by the row tags for columns
    /// set to custom sorting; a second click reverses the order.
    /// </summary>
    [RequireComponent(typeof(TableLayoutGroup))]
    public class TableView : MonoBehaviour
    {
        /// <summary>
        /// Copied once per header title; the click handler that sorts is added to each copy.
        /// </summary>
        [SerializeField]
        private TMP_Text headerPrefab = null;

        /// <summary>
        /// Copied for every text written into a data cell.
        /// </summary>
        [SerializeField]
        private TMP_Text textPrefab = null;

        /// <summary>
        /// The labels from the last SetHeaders call, indexed by column.
        /// </summary>
        private TMP_Text[] headers = new TMP_Text[0];
        /// <summary>
        /// Holds one entry per data row, with index = layout row - 1; a null entry marks an
        /// untagged row.
        /// </summary>
        private readonly List<object> rowTags = new List<object>();
        /// <summary>
        /// Tags of objects placed through AddInCell, keyed by their GameObject; RemoveCell drops
        /// the entry when it destroys the cell.
        /// </summary>
        private readonly Dictionary<GameObject, object> elementTags = new Dictionary<GameObject, object>();
        /// <summary>
        /// Columns that sort by row tag rather than by cell text; adding a column twice has no
        /// effect.
        /// </summary>
        private readonly HashSet<int> customSortColumns = new HashSet<int>();
        /// <summary>
        /// -1 means no column has been sorted yet, so the first click on any header sorts
        /// ascending.
        /// </summary>
        private int sortColumn = -1;
        private bool sortAscending = true;

        /// <summary>
        /// Looked up through SecureComponent on every use rather than kept in a field.
        /// </summary>
        private TableLayoutGroup Layout => this.SecureComponent<TableLayoutGroup>();

        public void SetHeaders(string[] titles)
        {
            // Destroy only takes effect at the end of the frame, so the old headers are
            // deactivated first to hide them at once.
            foreach (var header in headers)
            {
                header.gameObject.SetActive(false);
                Destroy(header.gameObject);
            }
            headers = new TMP_Text[titles.Length];
            for (int i = 0; i < titles.Length; i++)
            {
                // The loop variable is copied so that each lambda captures its own column;
                // capturing i would make every header sort by column titles.Length.
                int column = i;
                headers[i] = TableLayoutUtils.WriteToCellPrefab(0, i, 1, 1, titles[i], headerPrefab, Layout, () => SortByColumn(column));
            }
        }

        public TMP_Text GetHeader(int column)
        {
            // The column must be below the number of titles given to the last SetHeaders call.
            return headers[column];
        }

        public void SetColumnWeak(int column)
        {
            Layout.SetColumnWeak(column);
        }

        public void SetMinColumnWidth(int column, float width)
        {
            Layout.SetMinColumnWidth(column, width);
        }

        public void SetCustomSortingByTag(int column)
        {
            customSortColumns.Add(column);
        }

        /// <summary>
        /// Appends a row with one text a column from column 0 and returns its index. With clickable,
        /// clicking any of its texts runs onClick.
        /// </summary>
        public int WriteToNewRow(Action onClick, object tag, bool clickable, params string[] texts)
        {
            // Rows padded by SecureRow count too: after WriteInCell(4, ...) on an empty table the
            // tag list has 5 entries, so this returns 5 and writes to layout row 6.
            int row = rowTags.Count;
            rowTags.Add(tag);
            for (int i = 0; i < texts.Length; i++)
            {
                // Passing null when clickable is false keeps the copies from getting a Button.
                TableLayoutUtils.WriteToCellPrefab(row + 1, i, 1, 1, texts[i], textPrefab, Layout, clickable ? onClick : null);
            }
            return row;
        }

        public void SetRowTag(int row, object tag)
        {
            // Padding lets a tag be set on a row that has no cells yet.
            SecureRow(row);
            rowTags[row] = tag;
        }

        public TMP_Text WriteInCell(int row, int column, int rowSpan, int columnSpan, string text)
        {
            SecureRow(row);
            return TableLayoutUtils.WriteToCellPrefab(row + 1, column, rowSpan, columnSpan, text, textPrefab, Layout);
        }

        public void AddInCell(int row, int column, int rowSpan, int columnSpan, GameObject element, object tag = null)
        {
            SecureRow(row);
            TableLayoutUtils.PlaceInCell(row + 1, column, rowSpan, columnSpan, element.transform, Layout);
            // A null tag leaves any earlier tag for the same element in place.
            if (tag != null)
            {
                elementTags[element] = tag;
            }
        }

        public Image AddImageInCell(int row, int column, int rowSpan, int columnSpan, string spritePath)
        {
            Image image = new GameObject("Image").AddComponent<Image>();
            // Resources.Load returns null when no sprite exists at the path, and the image then
            // has no sprite.
            image.sprite = Resources.Load<Sprite>(spritePath);
            AddInCell(row, column, rowSpan, columnSpan, image.gameObject);
            return image;
        }

        public int GetRowOfTag(object tag)
        {
            // Gives -1 when no row matches; a null tag matches the first untagged row.
            return rowTags.FindIndex(t => Equals(t, tag));
        }

        public IEnumerable<GameObject> GetElementsWithTag<T>(Func<T, bool> predicate)
        {
            // Unity makes destroyed objects compare equal to null, so their entries are skipped;
            // ToList returns a snapshot of the matches.
            return elementTags
                .Where(e => e.Key != null && e.Value is T && predicate((T)e.Value))
                .Select(e => e.Key)
                .ToList();
        }

        /// <summary>
        /// Calls onHover with true when the pointer enters a cell in the rows the element spans, and
        /// with false when it leaves.
        /// </summary>
        public void OnTableHoverRows(GameObject element, Action<bool> onHover)
        {
            // The element must already be placed in the table, because its row and span come from
            // its TableLayoutElement.
            var placed = element.GetComponent<TableLayoutElement>();
            // A span below 1 counts as 1. For example, row 3 with span 2 covers layout rows 3 and
            // 4, so last is 5.
            int last = placed.row + Math.Max(placed.rowSpan, 1);
            // Only cells that exist now get a relay; each call adds one more handler, so calling
            // twice fires onHover twice.
            foreach (var cell in GetDataCells().Where(c => c.row >= placed.row && c.row < last))
            {
                var relay = cell.gameObject.SecureComponent<HoverRelay>();
                relay.OnHover += onHover;
            }
        }

        public void InsertEmptyRow(int row)
        {
            // Shifts every cell at or below the new layout row down by one before the null tag is
            // inserted, so cells and tags stay aligned.
            foreach (var cell in GetDataCells().Where(c => c.row >= row + 1))
            {
                cell.row++;
            }
            rowTags.Insert(row, null);
        }

        /// <summary>
        /// Removes the cells that start in the row and moves the rows below it up.
        /// </summary>
        public void DeleteRow(int row)
        {
            // GetDataCells returns a list, so cells can be destroyed while the loop runs. For
            // example, DeleteRow(2) removes the cells at layout row 3 and moves the cells at row 4
            // to row 3.
            foreach (var cell in GetDataCells())
            {
                if (cell.row == row + 1)
                {
                    RemoveCell(cell);
                }
                else if (cell.row > row + 1)
                {
                    cell.row--;
                }
            }
            rowTags.RemoveAt(row);
        }

        public void Clear()
        {
            // Removes only data cells; the headers, the custom sort columns and the sort state
            // stay as they are.
            foreach (var cell in GetDataCells())
            {
                RemoveCell(cell);
            }
            rowTags.Clear();
            elementTags.Clear();
        }

        public void ScrollToRow(int row, float animateTime)
        {
            // Does nothing when no cell starts in that row.
            var cell = GetDataCells().FirstOrDefault(c => c.row == row + 1);
            if (cell != null)
            {
                AnimationUtils.ScrollToElement(cell.gameObject, animateTime);
            }
        }

        private void SortByColumn(int column)
        {
            // A click on the sorted column flips the order and a click on any other column starts
            // ascending: clicking column 2 gives ascending, clicking it again gives descending,
            // then clicking column 1 gives ascending.
            sortAscending = sortColumn != column || !sortAscending;
            sortColumn = column;

            // The cells are copied before any row changes, so the key lookups below see the old
            // rows.
            var cells = GetDataCells().ToList();
            Func<int, object> key;
            if (customSortColumns.Contains(column))
            {
                // Comparer<object>.Default puts nulls first and needs the tags in one column to be
                // comparable with each other; tags of mixed types make the sort throw.
                key = r => rowTags[r];
            }
            else
            {
                // The key is the text of the cell that starts at this row and column, or null when
                // no such cell exists.
                key = r => cells.FirstOrDefault(c => c.row == r + 1 && c.column == column)?.GetComponent<TMP_Text>()?.text;
            }
            // An untagged row (such as an open details row) moves with the tagged row above it.
            var order = Enumerable.Range(0, rowTags.Count).Where(r => r == 0 || rowTags[r] != null).ToList();
            // Sorts only the leading rows, then follows each with the untagged rows after it. For
            // tags [tag, null, tag] and texts "Bo" (row 0) and "Al" (row 2), ascending order gives
            // [2, 0] and then [2, 0, 1]. OrderBy is stable, so rows with equal keys keep their
            // order.
            order = (sortAscending
                ? order.OrderBy(key, Comparer<object>.Default)
                : order.OrderByDescending(key, Comparer<object>.Default))
                .SelectMany(r => Enumerable.Range(r, rowTags.Count - r).TakeWhile(n => n == r || rowTags[n] == null)).ToList();

            // Turns the new order into a map from old row to new row: [2, 0, 1] becomes newRowOf =
            // [1, 2, 0].
            var newRowOf = new int[order.Count];
            for (int i = 0; i < order.Count; i++)
            {
                newRowOf[order[i]] = i;
            }
            // Cells below the last row in the tag list keep their layout row.
            foreach (var cell in cells.Where(c => c.row - 1 < newRowOf.Length))
            {
                cell.row = newRowOf[cell.row - 1] + 1;
            }
            // Reorders the tags the same way as the cells, so GetRowOfTag and custom sorting still
            // match the rows shown.
            var tags = order.Select(r => rowTags[r]).ToList();
            rowTags.Clear();
            rowTags.AddRange(tags);
        }

        private void SecureRow(int row)
        {
            // Adds null tags until the row exists; an existing or negative row adds nothing.
            while (rowTags.Count <= row)
            {
                rowTags.Add(null);
            }
        }

        private IEnumerable<TableLayoutElement> GetDataCells()
        {
            // Layout row 0 holds the headers and is left out; the list is a copy, so callers can
            // move or destroy cells while going through it.
            return Layout.GetCells(true).Where(c => c.row > 0).ToList();
        }

        private void RemoveCell(TableLayoutElement cell)
        {
            // The tag entry is dropped before the object is destroyed, so the map does not keep a
            // key for a dead object.
            elementTags.Remove(cell.gameObject);
            cell.gameObject.SetActive(false);
            Destroy(cell.gameObject);
        }

        /// <summary>
        /// Forwards pointer enter and exit on its own GameObject to every handler added through
        /// OnTableHoverRows.
        /// </summary>
        private class HoverRelay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
        {
            public event Action<bool> OnHover;

            public void OnPointerEnter(PointerEventData eventData)
            {
                // With no handler added, an enter or exit does nothing.
                OnHover?.Invoke(true);
            }

            public void OnPointerExit(PointerEventData eventData)
            {
                OnHover?.Invoke(false);
            }
        }
    }
}

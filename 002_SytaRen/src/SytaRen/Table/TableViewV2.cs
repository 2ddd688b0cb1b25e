/*
 * Shows an ITableViewData source as a Unity table: a row of header cells, plus a body that reuses
 * a small fixed pool of row objects as the scroll view moves. ShowData stores the source and, if
 * the object is inactive, waits for Start or OnEnable. Otherwise it builds the headers and the row
 * pool once, applies the current sort and fills the rows. OnScrolling moves pool rows from one end
 * to the other so the pool follows the visible range. GetRowVerticalPosition places every row,
 * pushing rows after an optional details row further down. The sort state is shared by headers,
 * data source and row refresh, and row and header clicks are forwarded through the public
 * UnityEvents.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using Zenject;

namespace SytaRen.Table
{
    public class TableViewV2 : MonoBehaviour
    {
        /// <summary>
        /// The index into this array is the column index used by headers, rows, GetColumn and
        /// sorting; BuildHeader writes Index, Width and XPosition back onto each column.
        /// </summary>
        [SerializeField]
        private TableViewColumn[] columns;
        [SerializeField]
        private TableViewHeaderCell headerCellPrefab;
        [SerializeField]
        private RectTransform headerRow;
        [SerializeField]
        private RectTransform bodyArea;
        [SerializeField]
        private TableViewRow rowPrefab;
        [SerializeField]
        private ScrollRect scrollView;
        /// <summary>
        /// Offset of the first column from the left edge; it is also taken off the width shared
        /// among columns.
        /// </summary>
        [SerializeField]
        private float leftSpacing = 16;
        [SerializeField]
        private float columnSpacing = 0;

        private List<TableViewHeaderCell> _headers;
        /// <summary>
        /// Pool of row objects kept in ascending RowIndex order; OnScrolling keeps that order by
        /// rotating rows from one end to the other.
        /// </summary>
        private List<TableViewRow> _rows;
        /// <summary>
        /// Set from the row prefab's height in BuildRows and zero before that, so all position
        /// maths needs BuildRows to have run.
        /// </summary>
        private float rowHeight;
        /// <summary>
        /// -1 means no column is sorted; together with _currentSorting it is reapplied to new data
        /// and to newly built headers.
        /// </summary>
        private int _sortingColumn = -1;
        private Sorting _currentSorting = Sorting.None;
        /// <summary>
        /// Data index of the row the details row follows, or -1 when there is none;
        /// GetRowVerticalPosition reads it.
        /// </summary>
        private int _detailsIndex = -1;
            
        private ITableViewData _tableData;
        private RectTransform _detailsRow;
        /// <summary>
        /// Set when ShowData is called while inactive, so the stored data is shown once the object
        /// becomes active.
        /// </summary>
        private bool _showPending;
        private bool _started;

        public UnityEvent<TableViewColumn> OnHeaderClicked;
        public UnityEvent<int> OnRowClicked;
        public UnityEvent<int> OnPointerEnterRow;
        public UnityEvent<int> OnPointerExitRow;
        public UnityEvent<int, TableViewColumn> OnCellClicked;
        public UnityEvent<int, Sorting> OnSortingChanged;
        public UnityEvent<int> OnHeaderToggleClicked;
        public UnityEvent OnUpdateRows;

        [Inject]
        public MarkdownTrigger.Factory MarkdownFactory { private get; set; }

        public TableViewColumn GetColumn(int index)
        {
            return columns[index];
        }

        void Awake()
        {
            scrollView.onValueChanged.AddListener(OnScrolling);
        }

        void OnEnable()
        {
            // Replays only after Start has run or headers exist; the first show on activation is
            // left to Start, which can wait for layout.
            if (_showPending && (_started || _headers != null))
            {
                ShowData(_tableData);
            }
        }

        IEnumerator Start()
        {
            _started = true;
            if (_tableData != null && _headers == null)
            {
                // If layout has not yet given the header row a width, wait one frame so
                // BuildHeader does not share out zero width.
                if ((headerRow.transform as RectTransform).rect.width == 0)
                {
                    yield return null;
                }
                Debug.Log("Showing Data on Enable!");
                ShowData(_tableData);
            }
        }

        void BuildHeader() {
            // Width left for flexible columns, e.g. header 800 wide, 4 columns, spacing 10,
            // leftSpacing 16: 800 - 30 - 16 = 754.
            var totalWidth = (headerRow.transform as RectTransform).rect.width 
                - (this.columns.Length - 1) * columnSpacing 
                - leftSpacing;

            // Columns with a positive ColumnWidth keep it and count against the total; the rest
            // are counted and share the remainder equally.
            var empty = 0;
            for (var i = 0; i < columns.Length; i++) {
                if (columns[i].ColumnWidth > 0) {
                    columns[i].Width = columns[i].ColumnWidth;
                    totalWidth -= columns[i].Width;
                } else {
                    empty++;
                }
            }

            // E.g. fixed widths 200 and 154 leave 400 for two flexible columns, 200 each. With no
            // flexible columns the quotient is never assigned.
            float columnWidth = totalWidth / empty;
            for (var i = 0; i < columns.Length; i++) {
                if (!(columns[i].ColumnWidth > 0)) {
                    columns[i].Width = columnWidth;
                }
            }

            _headers = new List<TableViewHeaderCell>();

            var headerHeight = (headerRow.transform as RectTransform).rect.height;
            var totalOffset = leftSpacing;

            for (var i = 0; i < columns.Length; i++)
            {
                var column = columns[i];
                column.Index = i;

                var newHeader = Instantiate(headerCellPrefab, headerRow);
                (newHeader.transform as RectTransform).sizeDelta = new Vector2(column.Width, headerHeight);
                (newHeader.transform as RectTransform).anchoredPosition = new Vector2(totalOffset, 0);
                // Stored so AddChain can place overlays at this column's x.
                column.XPosition = totalOffset;
                totalOffset += column.Width + columnSpacing;

                newHeader.Initialize(column);
                _headers.Add(newHeader);

                // Restores a sort indicator set through Sort before the headers existed.
                if (i == _sortingColumn)
                {
                    newHeader.Sorting = _currentSorting;
                }

                newHeader.OnSortingChanged.AddListener(Column_OnSortingChanged);
                newHeader.OnToggleClicked.AddListener(Column_OnHeaderToggleClicked);
                // The lambda captures the loop-local column, so each header reports its own
                // column.
                newHeader.OnClick.AddListener(() => OnHeaderClicked.Invoke(column));

                if (!string.IsNullOrEmpty(column.MarkdownTrigger))
                {
                    DRASATORUtils.PlaceMarkdownTrigger(MarkdownFactory, newHeader, column.MarkdownTrigger);
                }
            }
        }

        /// <summary>
        /// Updates the contents of the header
        /// Can be used to change the header text without having to update the entire tableview
        /// Change the header through
        /// headers[x].Column.Title = "foo";
        /// and then call HeaderContentsChanged() to refresh all headers, or pass a column index to refresh one.
        /// </summary>
        public void HeaderContentsChanged(int column = -1)
        {
            // -1 refreshes every header; any other value indexes one header directly.
            if (column == -1)
                for (int i = 0; i < this._headers.Count; i++)
                {
                    _headers[i].UpdateContents();
                }
            else
            {
                _headers[column].UpdateContents();
            }
        }
        public void ShowData(ITableViewData tableData)
        {
            // While the object is inactive, the data is only stored. Start or OnEnable shows it
            // once the object becomes active.
            if (!gameObject.activeInHierarchy)
            {
                _tableData = tableData;
                _showPending = true;
                Debug.Log("Dont show data, we're not active!");
                return;
            }
            _showPending = false;

            // Headers and the row pool are built only once; later calls reuse them and only swap
            // the data.
            if (this._headers == null || this._headers.Count < this.columns.Length)
            {
                this.BuildHeader();
            }
            if (_rows == null)
            {
                BuildRows();
            }
            _tableData = tableData;

            // A sort chosen earlier is applied to the new data before its first fill.
            if (_sortingColumn > -1)
            {
                _tableData.Sort(columns[_sortingColumn], _currentSorting);
            }
            _tableData.OnDataChanged.AddListener(View_OnDataChanged);

            UpdateRows();
        }

        public void ResetScroll()
        {
            View_OnDataChanged(false);
        }

        public void UpdateCellContents(int rowIndex, int cellIndex, Func<TableCellContents, TableCellContents> contentsTransform)
        {
            // rowIndex is a data index; the pool is contiguous, so the slot is its offset from the
            // first pool row, e.g. first row 12 and request 15 give slot 3. Rows not in the pool
            // are ignored.
            var startingRowIndex = this._rows[0].RowIndex;
            var realRowIndex = rowIndex - startingRowIndex;
            if (realRowIndex < 0 || realRowIndex >= _rows.Count)
            {
                return;
            }

            this._rows[realRowIndex].SetCellContents(cellIndex, contentsTransform(_tableData.GetContents(this._rows[realRowIndex].RowIndex, columns[cellIndex])));
            return;
        }

        void SetAreaSize()
        {
            // E.g. 50 rows of height 30 give 1500; a 120-high details row adds 120 + 15 for 1635.
            var height = _tableData.Count * (rowPrefab.transform as RectTransform).rect.height;
            if (_detailsRow != null)
                height += _detailsRow.sizeDelta.y + rowHeight/2;

            bodyArea.sizeDelta = new Vector2(bodyArea.sizeDelta.x, height);
        }

        /// <summary>
        /// Only one details row exists at a time: a previous one is removed, and a new row prefab
        /// becomes the container below rowIndex, with later rows moved down.
        /// </summary>
        public void AddDetailsRow(RectTransform details, int rowIndex)
        {
            if (_detailsRow != null)
            {
                RemoveDetailsRow();
            }

            var newRow = Instantiate(rowPrefab, bodyArea);
            _detailsRow = newRow.transform as RectTransform;
            _detailsRow.name = name + " DetailsRow";
            details.SetParent(_detailsRow.transform, false);
            var height = details.sizeDelta.y;
            _detailsRow.sizeDelta = new Vector2(_detailsRow.sizeDelta.x, height);
            // Computed before _detailsIndex is set, so this is the unshifted position of the
            // following row.
            _detailsRow.anchoredPosition = new Vector2(0, GetRowVerticalPosition(rowIndex + 1) - height/2);
            _detailsIndex = rowIndex;

            newRow.DisableInput();

            for (var i = 0; i < _rows.Count; i++)
            {
                if (_rows[i].RowIndex > _detailsIndex)
                {
                    SetRowPosition(_rows[i]);
                }
            }
            SetAreaSize();
            // If the new details row sits below the visible bottom, tween the scroll over 0.25 s
            // so that row rowIndex's top edge reaches the top of the view (target rowHeight *
            // rowIndex).
            if (-GetRowVerticalPosition(rowIndex+1) > bodyArea.anchoredPosition.y + (scrollView.transform as RectTransform).rect.height)
            {
                DOTween.To(()=> bodyArea.anchoredPosition.y, y => bodyArea.anchoredPosition = new Vector2(0, y), -GetRowVerticalPosition(rowIndex) - rowHeight / 2, 0.25f);
            }
        }

        public void RemoveDetailsRow()
        {
            if (_detailsRow != null)
            {
                Destroy(_detailsRow.gameObject);
                _detailsRow = null;
                _detailsIndex = -1;

                for (var i = 0; i < _rows.Count; i++)
                {
                    // _detailsIndex is already -1 here, so every pool row is repositioned.
                    if (_rows[i].RowIndex > _detailsIndex)
                    {
                        SetRowPosition(_rows[i]);
                    }
                }
                SetAreaSize();
            }
        }

        /// <summary>
        /// Places rt over rowSpan rows starting at row, at the column's x. E.g. rowHeight 30, row
        /// 2, span 3: top -60, bottom -150, height 90.
        /// </summary>
        public void AddChain(int row, int column, int rowSpan, RectTransform rt)
        {
            rt.SetParent(bodyArea, false);
            float topY = GetRowVerticalPosition(row) + rowHeight / 2;
            float bottomY = GetRowVerticalPosition(row + rowSpan) + rowHeight / 2;
            rt.anchoredPosition = new Vector2(columns[column].XPosition, topY);
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, topY - bottomY);
        }

        /// <summary>
        /// Refreshes itself based on the latest rows
        /// </summary>
        public void RefreshView()
        {
            UpdateRows();
        }

        float GetRowVerticalPosition(int rowIndex)
        {
            // Centre of the row, e.g. rowHeight 30, row 3 gives -105; rows after the details row
            // shift down by its height plus half a row.
            float position = -rowHeight * rowIndex - rowHeight / 2; // raw, using full height
            if (_detailsIndex > -1 && rowIndex > _detailsIndex)
            {
                return position - _detailsRow.sizeDelta.y - rowHeight/2;
            }
            return position;
        }

        void SetRowPosition(TableViewRow row)
        {
            (row.transform as RectTransform).anchoredPosition = new Vector2(0, GetRowVerticalPosition(row.RowIndex));
        }

        void BuildRows() {
            _rows = new List<TableViewRow>();
            rowHeight = (rowPrefab.transform as RectTransform).rect.height;
            // Enough rows to cover the view plus one for partly visible rows, e.g. 400 / 30 rounds
            // up to 14, plus 1 gives 15.
            var count = Mathf.CeilToInt((scrollView.transform as RectTransform).rect.height / rowHeight) + 1;

            for (int i = 0; i < count; i++)
            {
                var row = Instantiate(rowPrefab, bodyArea);
                row.Build(i, columns);

                SetRowPosition(row);
                row.OnClick.AddListener(OnRowClicked.Invoke);
                row.OnCellClicked.AddListener(OnCellClicked.Invoke);
                row.OnPointerEnterRow.AddListener(OnPointerEnterRow.Invoke);
                row.OnPointerExitRow.AddListener(OnPointerExitRow.Invoke);

                _rows.Add(row);
            }

            // Temporary height; SetAreaSize sets the real one from the data count.
            bodyArea.sizeDelta = new Vector2(bodyArea.sizeDelta.x, (scrollView.transform as RectTransform).rect.height);
        }

        void UpdateRows()
        {
            OnUpdateRows?.Invoke();
            for (int i = 0; i < _rows.Count; i++)
            {
                // Pool rows beyond the data count are cleared, so short data leaves blank rows.
                if (_rows[i].RowIndex < _tableData.Count)
                    _rows[i].SetData(_tableData);
                else
                    _rows[i].ClearData();
            }
            SetAreaSize();
        }

        void View_OnDataChanged(bool preserveScroll = false)
        {
            // With preserveScroll the pool is realigned to the current scroll before refreshing;
            // otherwise the view drops any details row, scrolls to the top and renumbers the pool
            // from 0.
            if (preserveScroll)
            {
                OnScrolling(bodyArea.anchoredPosition);
                UpdateRows();
            }
            else
            {
                RemoveDetailsRow();
                bodyArea.anchoredPosition = new Vector2(0, 0);
                for (int i = 0; i < _rows.Count(); i++)
                {
                    var row = _rows[i];
                    row.RowIndex = i;
                    SetRowPosition(row);
                }
                UpdateRows();
            }
        }

        void OnScrolling(Vector2 a)
        {
            var rt = _rows[0].transform as RectTransform;
            // if bottom of first row is less than y of body plus height, 
            // move first row to next
            
            while (bodyArea.anchoredPosition.y >= -rt.anchoredPosition.y)
            {
                if (_rows.Last().RowIndex < _tableData.Count-1)
                {
                    TableViewRow first = _rows[0];
                    first.RowIndex = _rows.Last().RowIndex + 1;
                    _rows.RemoveAt(0);
                    _rows.Add(first);
                    SetRowPosition(first);
                    first.SetData(_tableData);
                    rt = _rows[0].transform as RectTransform;
                }
                else
                {
                    break;
                }
            }

            // Reverse case: while the scroll is more than a row above the first row's centre and
            // index 0 is not yet shown, the last row moves to the front with the previous index.
            while (_rows[0].RowIndex > 0 && bodyArea.anchoredPosition.y < -(rt.anchoredPosition.y + rowHeight))
            {
                TableViewRow last = _rows.Last();
                last.RowIndex = _rows[0].RowIndex-1;
                _rows.Remove(last);
                _rows.Insert(0, last);
                SetRowPosition(last);
                last.SetData(_tableData);
                rt = _rows[0].transform as RectTransform;
            }
        }

        /// <summary>
        /// Records the sort, sorts the data if present and removes the details row, since sorting
        /// may move the row it follows. Rows are not refreshed here.
        /// </summary>
        void SetSorting(int columnIndex, Sorting sorting)
        {
            _currentSorting = sorting;
            _sortingColumn = columnIndex;
            if(_tableData != null)
                _tableData.Sort(columns[columnIndex], sorting);
            RemoveDetailsRow();
        }

        /// <summary>
        /// Programmatic sort: updates the header indicator if headers exist (otherwise BuildHeader
        /// applies it) but neither refreshes rows nor raises OnSortingChanged.
        /// </summary>
        public void Sort(int columnIndex, Sorting sorting)
        {
            SetSorting(columnIndex, sorting);
            if (_headers != null)
                _headers[columnIndex].SetSorting(sorting);
        }

        /// <summary>
        /// User-driven sort from a header: refreshes rows, clears the indicator on every other
        /// header, then raises OnSortingChanged.
        /// </summary>
        void Column_OnSortingChanged(int columnIndex, Sorting sorting)
        {
            SetSorting(columnIndex, sorting);
            UpdateRows();

            for (int i = 0; i < columns.Length; i++)
            {
                if (i == columnIndex)
                    continue;
                _headers[i].Sorting = Sorting.None;
            }

            OnSortingChanged?.Invoke(columnIndex, sorting);
        }

        void Column_OnHeaderToggleClicked(int columnIndex)
        {
            OnHeaderToggleClicked?.Invoke(columnIndex);
        }
    }
}

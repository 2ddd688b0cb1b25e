/*
 * Shows tabular data in a scroll view by using a small, fixed pool of row widgets that are
 * recycled as the body scrolls, with a header row above them that can be sorted. ShowData builds
 * the header cells and the row pool on first use and then fills the rows from ITableViewData.
 * After that, scrolling, data changes and sorting all go through UpdateRows and OnScrolling. A
 * single details row can be inserted below a data row, which pushes later rows down. Vertical
 * chain lines that span rows are placed over the body, and hovering a row can animate the chains
 * that cover it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SytaRen;
using SytaRen.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using Zenject;
using SytaRen.Table;

/**
*   High level view of a table, supports different types of data and has sorting, fixating of content, custom row details view
*/
namespace SytaRen.Table {
    public class TableViewV2ScrollableHeader : MonoBehaviour {

        public TableViewColumn GetColumn(int index) => this.columns[index];
        /// <summary>
        /// Horizontal gap before the first column. It is used when placing header cells, the
        /// details row and when sharing out auto width.
        /// </summary>
        [SerializeField] private float leftSpacing = 16;
        /// <summary>
        /// Gap between neighbouring columns. For n columns there are n - 1 gaps.
        /// </summary>
        [SerializeField] private float columnSpacing = 0;
        /// <summary>
        /// Column definitions in display order. A column with ColumnWidth greater than 0 has a
        /// fixed width; the others share whatever width is left.
        /// </summary>
        [SerializeField] private TableViewColumn[] columns;
        [SerializeField] private TableViewHeaderCell headerCellPrefab;
        [SerializeField] private RectTransform headerRowContainer;
        [SerializeField] private RectTransform headerRow;
        [SerializeField] private RectTransform bodyArea;
        [SerializeField] private TableViewRow rowPrefab;
        [SerializeField] private ScrollRect scrollView;

        [Inject]
        public MarkdownTrigger.Factory MarkdownFactory { private get; set; }
        
        private List<TableViewHeaderCell> _headers;
        /// <summary>
        /// Pool of recycled row widgets, ordered by ascending RowIndex. UpdateRowContents and
        /// OnScrolling rely on this order because they use the first and last entries as the
        /// visible range.
        /// </summary>
        private List<TableViewRow> _rows;
        /// <summary>
        /// Index of the sorted column, or -1 when nothing is sorted. It is kept even before data
        /// arrives, so that BuildHeader and ShowData can apply it later.
        /// </summary>
        private int _sortingColumn = -1;
        private Sorting _currentSorting = Sorting.None;
        /// <summary>
        /// Data row that the details row hangs below, or -1 when there is none. Rows with a higher
        /// index are shifted down by GetRowVerticalPosition.
        /// </summary>
        private int _detailsIndex = -1;
        /// <summary>
        /// Height of one row, read from the row prefab in BuildRows. It stays 0 until BuildRows has
        /// run.
        /// </summary>
        private float rowHeight;
        private ITableViewData _tableData;
        /// <summary>
        /// Anchored position of the header container, taken after the header is built.
        /// UpdateHeaderPosition offsets the header from this position.
        /// </summary>
        private Vector2 headerStartPos;
        private bool isHeaderVisible = true;
        private float GetBodyScrollY() => this.bodyArea.anchoredPosition.y;

        // better make a func a method so it's easier to debug
        private void SetBodyScrollY(float v) => this.bodyArea.anchoredPosition = new Vector2(0, v);

        private List<ChainLineWrapper> chains = new List<ChainLineWrapper>();
        /// <summary>
        /// Set when ShowData is called while the object is inactive, so that OnEnable or Start can
        /// show the stored data later.
        /// </summary>
        private bool _pendingData = false;
        private bool _started = false;
        private RectTransform _detailsRow;
        /// <summary>
        /// Chain ids that were animated last. TriggerChainAnimation uses them to avoid replaying
        /// the same chains while the pointer moves between rows of one chain.
        /// </summary>
        private List<long> lastChainIdAnimation = null;
        private bool isChainAnimationInitialized = false;
        public bool ShowChains { get; set; }

        public UnityEvent<TableViewColumn> OnHeaderClicked;
        public UnityEvent<int> OnRowClicked;
        public UnityEvent<int> OnPointerEnterRow;
        public UnityEvent<int> OnPointerExitRow;
        public UnityEvent<int, TableViewColumn> OnCellClicked;
        public UnityEvent<int, Sorting> OnSortingChanged;
        public UnityEvent<int> OnHeaderToggleClicked;
        public UnityEvent OnUpdateRows;
        
        // Chains need to be animated on Row hover, as such we need mapping from row to the chain that is needed
        // to be animate.
        public Dictionary<int, List<ChainLine>> ChainLinesAnimationToTrigger { get; private set; }

        /**
        *   Configure scroll view
        */
        private void Awake() {
            // Every scroll event goes through OnScrolling, which recycles row widgets and moves
            // the header.
            scrollView.onValueChanged.AddListener(OnScrolling);
        }

        private void OnEnable() {
            // Data stored while inactive after Start has run is shown here, since Start runs only
            // once.
            if (_pendingData && (_started || _headers != null)) {
                ShowData(_tableData);
            }
        }

        /// <summary>
        /// Runs as a coroutine so it can wait one frame when the header rect has no width yet. That
        /// way, column widths are not computed from an empty layout.
        /// </summary>
        private IEnumerator Start() {
            _started = true;
            chains = chains ?? new List<ChainLineWrapper>();
            ShowChains = true;

            if (_tableData != null && _headers == null) {
                if (((RectTransform) headerRow.transform).rect.width == 0) {
                    yield return null;
                }

                Debug.Log("Showing Data on Enable!");
                ShowData(_tableData);
            }
        }

        /** 
        *   Create and configure headers
        */
        private void BuildHeader() {
            /**
            *   Sizing headers depends on the static layout and dynamic rule based on proportions 
            */
            float widthAvailable = ((RectTransform) headerRow.transform).rect.width - (columns.Length - 1) * columnSpacing - leftSpacing;
            // Fixed widths are subtracted first, and the remainder is split evenly. Example: a
            // header 516 wide, leftSpacing 16, spacing 0, and columns of 200, auto, auto. That
            // gives 500 - 200 = 300, so each auto column is 150 wide. When no column is auto, the
            // division result is never used.
            int numAutoResize = 0;
            for (int i = 0; i < columns.Length; i++) {
                if (columns[i].ColumnWidth > 0) {
                    columns[i].Width = columns[i].ColumnWidth;
                    widthAvailable -= columns[i].Width;
                } else {
                    numAutoResize++;
                }
            }

            float columnWidth = widthAvailable / numAutoResize;
            for (int i = 0; i < columns.Length; i++) {
                if (columns[i].ColumnWidth <= 0) {
                    columns[i].Width = columnWidth;
                }
            }

            _headers = new List<TableViewHeaderCell>();
            float headerHeight = ((RectTransform) headerRow.transform).rect.height;
            float startX = leftSpacing;

            /** 
            *   Actual creation and configuration 
            */
            for (int i = 0; i < columns.Length; i++) {
                TableViewColumn column = columns[i];
                column.Index = i;
                TableViewHeaderCell headerCell = Instantiate(headerCellPrefab, headerRow);
                
                ((RectTransform) headerCell.transform).sizeDelta = new Vector2(column.Width, headerHeight);
                ((RectTransform) headerCell.transform).anchoredPosition = new Vector2(startX, 0);

                // XPosition is stored on the column so that chain lines can later be placed over
                // it without reading the header cell.
                column.XPosition = startX;
                startX += column.Width + columnSpacing;
                headerCell.Initialize(column);
                
                _headers.Add(headerCell);
                // Restores a sort that was chosen before the header existed, for example through
                // Sort.
                if (i == _sortingColumn) {
                    headerCell.Sorting = _currentSorting;
                }

                headerCell.OnSortingChanged.AddListener(Column_OnSortingChanged);
                headerCell.OnToggleClicked.AddListener(Column_OnHeaderToggleClicked);
                headerCell.OnClick.AddListener(() => OnHeaderClicked.Invoke(column));

                if (!String.IsNullOrEmpty(column.MarkdownTrigger)) {
                    DRASATORUtils.PlaceMarkdownTrigger(MarkdownFactory, headerCell, column.MarkdownTrigger);
                }
            }

            // Read after the cells are placed, so that UpdateHeaderPosition has a stable origin to
            // scroll the header from.
            headerStartPos = ((RectTransform) headerRowContainer.transform).anchoredPosition;
        }

        /// <summary>
        /// Passing -1 refreshes every header cell. Any other value is used as an index into the
        /// header list, so the header must already be built.
        /// </summary>
        public void HeaderContentsChanged(int column = -1) {
            if (column == -1) {
                for (int i = 0; i < _headers.Count; i++) {
                    _headers[i].UpdateContents();
                }
            } else {
                _headers[column].UpdateContents();
            }
        }

        /**
        *   Pass table data from the outside, producer 
        */
        public void ShowData(ITableViewData tableData) {
            // While inactive, only the data is stored. Start shows it later while the headers have
            // not been built yet, otherwise OnEnable shows it.
            if (!gameObject.activeInHierarchy) {
                this._tableData = tableData;
                _pendingData = true;

                Debug.Log("Dont show data, we're not active!");
                return;
            }

            _pendingData = false;

            // The header is built once, or rebuilt when it has fewer cells than there are columns.
            // The row pool is built only once, so later calls reuse both.
            if (_headers == null || _headers.Count < columns.Length) {
                BuildHeader();
            }

            TryForceLayoutHeader();


            if (_rows == null) {
                BuildRows();
            }

            _tableData = tableData;

            // The current sort is applied to each new data set before rows are filled, so a newly
            // shown table keeps the selected order.
            if (_sortingColumn > -1) {
                _tableData.Sort(columns[_sortingColumn], _currentSorting);
            }
            
            // Data changes reach View_OnDataChanged through this listener, which refreshes or
            // resets the rows.
            _tableData.OnDataChanged.AddListener(View_OnDataChanged);
            UpdateRows();
        }

        public void ResetScroll() {
            AnimationUtils.SetScrollPosition(gameObject.transform as RectTransform, 0);
        }

        /// <summary>
        /// Only the row that currently has a pooled widget is changed. The position of rowIndex
        /// relative to the first widget's RowIndex picks the widget, and rows that are scrolled out
        /// of the pool are ignored. Every cell gets the table data passed through
        /// contentsTransform.
        /// </summary>
        public void UpdateRowContents(int rowIndex, Func<TableCellContents, TableCellContents> contentsTransform) {
            int firstIndex = _rows[0].RowIndex;
            int diff = rowIndex - firstIndex;
            if (diff >= 0 && diff < _rows.Count) {
                foreach (int cellIndex in columns.Select((x, index) => index)) {
                    _rows[diff].SetCellContents(cellIndex, contentsTransform(_tableData.GetContents(_rows[diff].RowIndex, columns[cellIndex])));
                }
            }
        }

        /// <summary>
        /// Same lookup as UpdateRowContents, but only the one cell at cellIndex is rewritten.
        /// </summary>
        public void UpdateCellContents(int rowIndex, int cellIndex, Func<TableCellContents, TableCellContents> contentsTransform) {
            int firstIndex = _rows[0].RowIndex;
            int diff = rowIndex - firstIndex;
            if (diff >= 0 && diff < _rows.Count) {
                _rows[diff].SetCellContents(cellIndex, contentsTransform(_tableData.GetContents(_rows[diff].RowIndex, columns[cellIndex])));
            }
            
        }

        /**
        *   Update the height of the table based on number of rows and and the row size
        */
        private void SetAreaSize() {
            // The body height is the row count times the row height, plus the header. When a
            // details row is open, its height plus half a row is added too, which matches the
            // extra offset in GetRowVerticalPosition.
            float height = _tableData.Count * ((RectTransform) rowPrefab.transform).rect.height;
            height += ((RectTransform) headerRowContainer.transform).rect.height;

            if (_detailsRow != null) {
                height += _detailsRow.sizeDelta.y + rowHeight / 2;
            }

            bodyArea.sizeDelta = new Vector2(bodyArea.sizeDelta.x, height);
        }

        private RectTransform GetHeaderRectTransform() {
            LayoutGroup lg = headerRowContainer.GetComponent<LayoutGroup>();
            if (lg != null) {
                lg.ForceLayout();
                return lg.transform as RectTransform;
            } else {
                return headerRowContainer.transform as RectTransform;
            }
        }

        private void TryForceLayoutHeader() {
            LayoutGroup lg = headerRowContainer.GetComponent<LayoutGroup>();
            if (lg != null) {
                lg.ForceLayout();
            }
        }

        /// <summary>
        /// Only one details row exists at a time, so an open one is removed first. The height comes
        /// from a LayoutElement's preferred height if there is one, and otherwise from the object's
        /// own size.
        /// </summary>
        public void AddDetailsRow(GameObject detailsGo, int rowIndex, int column, int colSpan) {
            if (_detailsRow != null) {
                RemoveDetailsRow();
            }

            RectTransform detailsRt = detailsGo.transform as RectTransform;
            LayoutElement le = detailsGo.GetComponent<LayoutElement>();
            float detailsHeight = le != null ? le.preferredHeight : detailsRt.sizeDelta.y;

            TableViewRow detailsRowTableElement = Instantiate(rowPrefab, bodyArea);
            _detailsRow = detailsRowTableElement.transform as RectTransform;
            _detailsRow.name = name + " DetailsRow";
            detailsRt.SetParent(_detailsRow.transform, false);

            // The details row starts at the left edge of the given column and ends at the right
            // edge of column + colSpan - 1. Both sum the widths and the spacing between columns.
            float xStart = leftSpacing + columns.Take(column).Sum(i => i.Width) + column * columnSpacing;
            float totalWidth = columns.Take(column + colSpan).Sum(i => i.Width) + (column + colSpan - 1) * columnSpacing;
            float xEnd = leftSpacing + totalWidth;

            _detailsRow.sizeDelta = new Vector2(_detailsRow.sizeDelta.x - leftSpacing - (_detailsRow.rect.width -  xEnd), detailsHeight);
            // The details row is centred inside the gap that opens below rowIndex. The row after
            // it is already shifted by the details height plus half a row.
            _detailsRow.anchoredPosition = new Vector2(xStart, GetRowVerticalPosition(rowIndex + 1) - detailsHeight / 2);
            _detailsIndex = rowIndex;
            detailsRowTableElement.DisableInput();

            // Only rows after the details row move down. Rows above it keep their place.
            for (int i = 0; i < _rows.Count; i++) {
                if (_rows[i].RowIndex > _detailsIndex) {
                    SetRowPosition(_rows[i]);
                }
            } 
            
            SetAreaSize(); 
            UpdateChains();

            // When the row after the details row falls below the visible area, the body is tweened
            // over 0.25 seconds so that the expanded row is near the top.
            if (-GetRowVerticalPosition(rowIndex + 1) > bodyArea.anchoredPosition.y + ((RectTransform) scrollView.transform).rect.height) {
                DOTween.To(GetBodyScrollY, SetBodyScrollY, -GetRowVerticalPosition(rowIndex) - rowHeight/2, .25f);
            }
        }
        
        public void RemoveDetailsRow() {
            if (_detailsRow != null) {
                Destroy(_detailsRow.gameObject);
                _detailsRow = null;
                // _detailsIndex is already -1 here, so the loop below repositions every pooled row
                // back to its plain slot.
                _detailsIndex = -1;
                
                for (int i = 0; i < _rows.Count; i++) {
                    if (_rows[i].RowIndex > _detailsIndex) {
                        SetRowPosition(_rows[i]);
                    }
                }

                SetAreaSize();
                UpdateChains();
            }
        }
        
        /// <summary>
        /// Creates the row-to-chain map that SetChainRowAnimations writes into. This must run
        /// before the first chain is positioned. It also drops the hover listener and destroys
        /// every chain object.
        /// </summary>
        public void ResetChains() {
            ChainLinesAnimationToTrigger = new Dictionary<int, List<ChainLine>>();
            lastChainIdAnimation = null;
            OnPointerEnterRow.RemoveListener(TriggerChainAnimation);
            isChainAnimationInitialized = false;
            
            if (chains != null && chains.Any()) {
                chains.ForEach(i => Destroy(i.ChainLine.gameObject));
            }
            chains = new List<ChainLineWrapper>();
        }

        /// <summary>
        /// The chain is reparented to the body so that it scrolls with the rows. It is positioned
        /// right away from its current table position.
        /// </summary>
        public void AddChain(ChainLine chainLine) {
            RectTransform rectTransform = chainLine.transform as RectTransform;
            rectTransform.SetParent(bodyArea, false);

            ChainLineWrapper chainLineWrapper = new ChainLineWrapper(chainLine);
            UpdateChainPosition(chainLineWrapper);
            chains.Add(chainLineWrapper);
        }
        
        private void UpdateChains() {
            foreach (ChainLineWrapper chain in chains) {
                UpdateChainPosition(chain);
            }
        }

        public void UpdateChainPosition(long chainId) {
            ChainLineWrapper chainLineWrapper = chains.FirstOrDefault(i => i.ChainLine.ChainId == chainId);
            if (chainLineWrapper != null) {
                UpdateChainPosition(chainLineWrapper);
            }
        }

        /// <summary>
        /// Returns early when the chain reports no position. Otherwise it syncs visibility with
        /// ShowChains and stretches the chain from the top edge of its first row to the bottom edge
        /// of its last row. Example: rowHeight 40, header 30, row 1 and rowSpan 3. The top is -90 +
        /// 20 = -70, the bottom is -170 - 20 = -190, so the height is 120 and the centre is at
        /// -130.
        /// </summary>
        private void UpdateChainPosition(ChainLineWrapper chainLineWrapper) {
            ChainLine chain = chainLineWrapper.ChainLine;
            ChainTablePosition chainPosition = chain.GetCurrentPosition();
            if (chainPosition == null) {
                return;
            }

            if (ShowChains && !chain.isActiveAndEnabled) {
                chain.ShowChainLine();
            } else if (!ShowChains && chain.isActiveAndEnabled) {
                chain.HideChainLine();
            }

            RectTransform crt = chain.transform as RectTransform;
            
            int row = chainPosition.Row;
            int col = chainPosition.Column;
            int rowSpan = chainPosition.RowSpan;
            float startYPos = GetRowVerticalPosition(row) + rowHeight / 2;
            float endYPos = GetRowVerticalPosition(row + rowSpan - 1) - rowHeight / 2;
            float height = startYPos - endYPos;
            crt.anchoredPosition = new Vector2(columns[col].XPosition + crt.sizeDelta.x / 2, startYPos - height / 2);
            crt.sizeDelta = new Vector2(crt.sizeDelta.x, height);
            
            // Row mappings for hover animation are written only the first time a chain is
            // positioned, so moving it later does not touch the map.
            if (!chainLineWrapper.IsInitialised) {
                SetChainRowAnimations(chain, row, rowSpan);
                chainLineWrapper.SetInitialized();
            }
        }

        /// <summary>
        /// Each covered row maps to a list holding only this chain. A later chain that covers the
        /// same row replaces the earlier entry.
        /// </summary>
        private void SetChainRowAnimations(ChainLine chainLine, int row, int rowSpan) {
            for (int i = row; i < row + rowSpan; i++) {
                ChainLinesAnimationToTrigger[i] = new List<ChainLine> { chainLine };
            }
        }

        /// <summary>
        /// The flag keeps the hover listener from being added twice. ResetChains clears it.
        /// </summary>
        public void EnableChainAnimation() {
            if (isChainAnimationInitialized) return;
            OnPointerEnterRow.AddListener(TriggerChainAnimation);
            isChainAnimationInitialized = true;
        }

        /// <summary>
        /// Chains are animated only when none of their ids are among the last animated ones.
        /// Hovering a row without chains clears that record, so coming back to a chain plays its
        /// animation again.
        /// </summary>
        private void TriggerChainAnimation(int rowIndex) {
            if (ChainLinesAnimationToTrigger.TryGetValue(rowIndex, out List<ChainLine> chainsToAnimate)) {
                // Extract chainIds for the specified chains
                List<long> chainIds = chainsToAnimate.Select(i => i.ChainId).ToList();
                
                // Only new chain animations
                if (lastChainIdAnimation == null || !lastChainIdAnimation.Intersect(chainIds).Any()) {
                    // Trigger animation for each chain
                    chainsToAnimate.Foreach(i => DRASATORUtils.AnimateChainLine(i, true));
                    lastChainIdAnimation = chainIds;
                }
            } else if (lastChainIdAnimation != null) {
                lastChainIdAnimation = null;
            }
        }

        /// <summary>
        /// Repositions the details row, every pooled row and every chain after a layout change. It
        /// then runs the scroll handler so the pool and header match the current scroll offset.
        /// </summary>
        public void RefreshPosition() {
            TryForceLayoutHeader();
            
            // Set details row position
            if (_detailsRow != null) {
                float detailsHeight = _detailsRow.sizeDelta.y;
                _detailsRow.anchoredPosition =
                    new Vector2(leftSpacing, GetRowVerticalPosition(_detailsIndex + 1, true) - detailsHeight/2);
            }
            
            _rows.ForEach(SetRowPosition);
            UpdateChains();

            OnScrolling(bodyArea.anchoredPosition);
        }

        public void RefreshView() {
            UpdateRows();
        }

        
        /// <summary>
        /// Returns the centre Y of a data row in the body, measured downward from the header.
        /// Example: rowHeight 40, header 30, row 2 gives -80 - 20 - 30 = -130. With details open
        /// below row 1 at height 100, row 2 moves to -130 - 100 - 20 = -250. Passing ignoreDetails
        /// skips that shift.
        /// </summary>
        private float GetRowVerticalPosition(int rowIndex, bool ignoreDetails = false) {
            float result = -rowHeight * rowIndex - rowHeight / 2 - headerRowContainer.rect.height;
            if (!ignoreDetails && _detailsIndex > -1 && rowIndex > _detailsIndex) {
                return result - _detailsRow.sizeDelta.y - rowHeight / 2;
            }
            else return result;
        }
        
        private void SetRowPosition(TableViewRow row) {
            ((RectTransform) row.transform).anchoredPosition = new Vector2(0, GetRowVerticalPosition(row.RowIndex));
        }
        
        /// <summary>
        /// The pool holds enough widgets to fill the scroll view plus one extra. Example: a view
        /// 300 high with rows 40 high gives ceil(7.5) + 1 = 9 widgets. Their events are forwarded
        /// to this table's own events.
        /// </summary>
        private void BuildRows() {
            _rows = new List<TableViewRow>();
            rowHeight = ((RectTransform) rowPrefab.transform).rect.height;
            int n = Mathf.CeilToInt(((RectTransform) scrollView.transform).rect.height / rowHeight ) + 1;
            for (int i = 0; i < n; i++) {
                TableViewRow rowBuilt = Instantiate(rowPrefab, bodyArea);
                rowBuilt.Build(i, columns);
                SetRowPosition(rowBuilt);
                rowBuilt.OnClick.AddListener(OnRowClicked.Invoke);
                rowBuilt.OnCellClicked.AddListener(OnCellClicked.Invoke);
                rowBuilt.OnPointerEnterRow.AddListener(OnPointerEnterRow.Invoke);
                rowBuilt.OnPointerExitRow.AddListener(OnPointerExitRow.Invoke);
                _rows.Add(rowBuilt);
            }
            // The body starts at the view height. SetAreaSize sets the real height once data is
            // present.
            bodyArea.sizeDelta = new Vector2(bodyArea.sizeDelta.x, ((RectTransform) scrollView.transform).rect.height);
        }
        
        /**
        *   Adjusting subsequent rows
        */
        private void UpdateRows() {
            OnUpdateRows?.Invoke();
            // Each widget reads its own data row by its RowIndex from the table data. Pool widgets
            // beyond the data count are cleared rather than removed, so the pool size stays fixed.
            for (int i = 0; i < _rows.Count; i++) {
                // Pool widgets beyond the data count are cleared rather than removed, so the pool
                // size stays fixed.
                if (_rows[i].RowIndex < _tableData.Count) {
                    _rows[i].SetData(_tableData);
                } else {
                    _rows[i].ClearData();
                }
            }
            
            SetAreaSize();
            UpdateChains();
        }

        /**
        *   Table has content diff
        */
        private void View_OnDataChanged(bool preserveScroll = false) {
            TryForceLayoutHeader();

            if (preserveScroll) {
                OnScrolling(bodyArea.anchoredPosition);
                UpdateRows();
            } else {
                RemoveDetailsRow();
                bodyArea.anchoredPosition = new Vector2(0, 0);
                for (int i = 0; i < _rows.Count(); i++) {
                    TableViewRow row = _rows[i];
                    row.RowIndex = i;
                    SetRowPosition(row);
                }

                UpdateRows();
            }

        }
        
        /** 
        *   Handle moving active widget list on scrolling based on the current content 
        */
        private void OnScrolling(Vector2 a) {
            RectTransform firstRt = _rows[0].transform as RectTransform;
            
            UpdateHeaderPosition();

            // While the body has scrolled at least to the first widget's centre, that widget moves
            // to after the last one, as long as data rows are left. Example: with header 30 and
            // row 40, row 0 sits at -50, so it is moved once the scroll Y reaches 50.
            while (bodyArea.anchoredPosition.y >= -firstRt.anchoredPosition.y) {
                if (_rows.Last().RowIndex < _tableData.Count - 1) {
                    TableViewRow firstRow = _rows[0];
                    firstRow.RowIndex = _rows.Last().RowIndex + 1;
                    _rows.RemoveAt(0);
                    _rows.Add(firstRow);
                    SetRowPosition(firstRow);
                    firstRow.SetData(_tableData);
                    firstRt = _rows[0].transform as RectTransform;
                } else {
                    break;
                }
            }
            
            // Going back up, the last widget is moved in front once the scroll Y is below the top
            // edge of the first widget. This leaves a band of one row where neither loop acts, so
            // widgets do not flip back and forth.
            while(_rows[0].RowIndex > 0 && bodyArea.anchoredPosition.y < -(firstRt.anchoredPosition.y + rowHeight)) {
                TableViewRow lastRow = _rows.Last();
                lastRow.RowIndex = _rows[0].RowIndex - 1;
                _rows.Remove(lastRow);
                _rows.Insert(0, lastRow);
                SetRowPosition(lastRow);
                lastRow.SetData(_tableData);
                firstRt = _rows[0].transform as RectTransform;
            }
        }
        
        /// <summary>
        /// The header follows the body until it has scrolled up by its own height, then it stops.
        /// Example: with a header 30 high, a scroll Y of 12 moves it by 12, and a scroll Y of 50
        /// moves it by 30.
        /// </summary>
        private void UpdateHeaderPosition() {
            float bodyAnchoredY = bodyArea.anchoredPosition.y;
            RectTransform headerRt = headerRowContainer.transform as RectTransform;
            float headerHeight = headerRowContainer.rect.height;
            Vector2 currentHeaderAnchoredPosition = headerRt.anchoredPosition;
            Vector2 newHeaderAnchoredPosition = bodyAnchoredY > headerHeight ? 
                new Vector2(headerStartPos.x, headerStartPos.y + headerHeight) : 
                new Vector2(headerStartPos.x, headerStartPos.y + bodyAnchoredY);

            if (newHeaderAnchoredPosition != currentHeaderAnchoredPosition) {
                headerRt.anchoredPosition = newHeaderAnchoredPosition;
            }
        }

        /// <summary>
        /// Stores the sort so that later data sets and headers get it, sorts any current data, and
        /// closes the details row, since its row index no longer means the same row.
        /// </summary>
        private void SetSorting(int columnIndex, Sorting sorting) {
            _currentSorting = sorting;
            _sortingColumn = columnIndex;
            if (_tableData != null) {
                _tableData.Sort(columns[columnIndex], sorting);
            }
            RemoveDetailsRow();
        }

        /// <summary>
        /// Updates the stored sort and that column's header cell. It does not refresh the rows or
        /// reset the other headers, unlike a header click.
        /// </summary>
        public void Sort(int columnIndex, Sorting sorting) {
            SetSorting(columnIndex, sorting);
            if (_headers != null) {
                _headers[columnIndex].SetSorting(sorting);
            }
        }

        /// <summary>
        /// Passes -1 and Sorting.None when no sort has been chosen.
        /// </summary>
        public void ApplyCurrentSort(UnityAction<int, Sorting> action) => action(_sortingColumn, _currentSorting);
        
        /// <summary>
        /// Runs when a header cell changes its sort. It re-sorts, refills the rows, and sets every
        /// other header cell back to None so that only one column shows a sort.
        /// </summary>
        private void Column_OnSortingChanged(int columnIndex, Sorting sorting) {
            SetSorting(columnIndex, sorting);
            UpdateRows();

            for (int i = 0; i < columns.Length; i++) {
                if (i != columnIndex) {
                    _headers[i].Sorting = Sorting.None;
                }
            }
            OnSortingChanged?.Invoke(columnIndex, sorting);
        }

        private void Column_OnHeaderToggleClicked(int columnIndex) {
            OnHeaderToggleClicked?.Invoke(columnIndex);
        }

        /// <summary>
        /// Pairs a chain line with a flag that records whether its row-to-chain hover mapping has
        /// been written.
        /// </summary>
        private class ChainLineWrapper {
            public bool IsInitialised { get; private set; }
            public ChainLine ChainLine { get; private set; }
            
            public ChainLineWrapper(ChainLine chainLine) {
                ChainLine = chainLine;
                IsInitialised = false;
            }

            public void SetInitialized() {
                IsInitialised = true;
            }
        }
    }
}

/*
 * Builds and shows one table row. Build creates a cell per column from one of two prefabs; SetData
 * then fills the cells from ITableViewData at RowIndex, or hides the row when that index is
 * outside the data. Row clicks, clicks on clickable cells, and pointer enter and exit are all
 * reported with RowIndex as read when the event fires, so a row reused at another index reports
 * the new index. Build must run before SetData or SetCellContents, because both index the cells it
 * creates.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SytaRen.Table
{
    
    public class TableViewRow : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        [SerializeField]
        private TableViewCell cellPrefab;
        [SerializeField]
        private TableViewCell clickableCellPrefab;

        private UnityEngine.UI.Button button;
        internal UnityEvent<int> OnClick = new UnityEvent<int>();
        internal UnityEvent<int, TableViewColumn> OnCellClicked = new UnityEvent<int, TableViewColumn>();

        internal UnityEvent<int> OnPointerEnterRow = new UnityEvent<int>();
        internal UnityEvent<int> OnPointerExitRow = new UnityEvent<int>();
        
        internal int RowIndex { get; set; }

        private TableViewCell[] _cells;
        private TableViewColumn[] _columns;

        private bool pointerOver = false;

        private void Awake()
        {
            button = GetComponent<UnityEngine.UI.Button>();
            if(button)
            {
                // RowIndex is read when the click happens, not when the listener is added.
                button.onClick.AddListener(() => { OnClick?.Invoke(RowIndex); });
            }
        }
        
        internal void Build(int index, TableViewColumn[] columns)
        {
            _columns = columns;
            RowIndex = index;
            _cells = new TableViewCell[columns.Length];
            
            // Every cell takes the row's full height and its column's width and x position.
            var rowHeight = (transform as RectTransform).rect.height;
            for (int i = 0; i < columns.Length; i++)
            {
                var column = columns[i];

                var cell = Instantiate(
                    column.CellsClickable ? clickableCellPrefab : cellPrefab, 
                    this.transform
                );
                var cellTransform = cell.transform as RectTransform;

                cellTransform.sizeDelta = new Vector2(column.Width, rowHeight);
                cellTransform.anchoredPosition = new Vector2(column.XPosition, 0);
                _cells[i] = cell;

                if(column.CellsClickable){
                    if (_cells[i].OnClick != null)
                    {
                        // column is a fresh local on each iteration, so each listener reports its
                        // own column.
                        _cells[i].OnClick.AddListener(() => OnCellClicked.Invoke(RowIndex, column));
                    }
                    else
                    {
                        Debug.LogWarning("The column " + (column.HeaderContents.Text ?? column.Index.ToString()) + " is clickable, but the prefab for the cell does not have a body.");
                    }
                }
            }

            // The row stays hidden until SetData finds a valid index.
            gameObject.SetActive(false);
        }

        public void SetData(ITableViewData tableData)
        {
            // For example, with Count 10 rows 0 to 9 are shown, while RowIndex 10 or -1 hides the
            // row.
            if (tableData != null && tableData.Count > RowIndex && RowIndex >= 0)
            {
                for (int i = 0; i < _cells.Length; i++)
                {
                    _cells[i].SetContents(tableData.GetContents(RowIndex, _columns[i]));
                }
                gameObject.SetActive(true);
                // Raising enter again lets hover handling apply to the new data under a pointer
                // that never moved.
                if(pointerOver){
                    OnPointerEnterRow.Invoke(RowIndex);
                }
            }
            else
            {
                // Clearing the flag keeps a hidden row from raising enter when it is shown later.
                pointerOver = false;
                gameObject.SetActive(false);
            }
        }

        public void SetCellContents(int cellIndex, TableCellContents contents)
        {
            _cells[cellIndex].SetContents(contents);
        }

        public void ClearData()
        {
            pointerOver = false;
            gameObject.SetActive(false);
        }

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            pointerOver = true;
            OnPointerEnterRow.Invoke(RowIndex);
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            pointerOver = false;
            OnPointerExitRow.Invoke(RowIndex);
        }

        /// <summary>
        /// Only the row's own button is disabled; clickable cells keep responding.
        /// </summary>
        public void DisableInput()
        {
            if(button){
                button.enabled = false;
            }
        }
    }
}

using UnityEngine.Events;

namespace SytaRen.Table
{
    /// <summary>
    /// The rows a table view shows, by visible row index. OnDataChanged tells the view to redraw,
    /// with true when it should keep its scroll position.
    /// </summary>
    public interface ITableViewData
    {
        int Count { get; }
        UnityEvent<bool> OnDataChanged { get; }
        TableCellContents GetContents(int row, TableViewColumn column);
        void Sort(TableViewColumn column, Sorting sorting);
    }
}

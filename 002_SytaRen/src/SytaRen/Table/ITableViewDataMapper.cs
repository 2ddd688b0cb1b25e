using System.Collections.Generic;
using UnityEngine.Events;

namespace SytaRen.Table
{
    /// <summary>
    /// Turns items of T into table cells, and filters and sorts them. OnFilterApplied fires when the
    /// filters change, with true when the view should keep its scroll position.
    /// </summary>
    public interface ITableViewDataMapper<T>
    {
        bool HasFilters { get; }
        UnityEvent<bool> OnFilterApplied { get; }
        TableCellContents GetCellContents(T t, TableViewColumn column);
        IEnumerable<T> Filter(IEnumerable<T> data);
        IEnumerable<T> Sort(IEnumerable<T> data, TableViewColumn column, Sorting sorting);
    }
}

/*
 * Holds a table's source rows together with a sorted copy and a filtered copy. Row lookups use the
 * filtered list whenever the mapper has filters and the sorted list otherwise. Sorting always
 * starts again from Data and filtering always runs over the sorted list, so a row index is a
 * position in what the table currently shows. Changes are announced through OnDataChanged, whose
 * flag tells listeners whether to keep the scroll position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace SytaRen.Table
{
    public class TableViewData<T> : ITableViewData
    {
        public IEnumerable<T> Data { get; private set; }
        public ITableViewDataMapper<T> Mapper { get; }

        public UnityEvent<bool> OnDataChanged { get; } = new UnityEvent<bool>();

        private TableViewColumn _sortingColumn = null;
        private Sorting _sorting = Sorting.None;
        private List<T> _sortedData;
        private List<T> _filteredData;

        public TableViewData(IEnumerable<T> data, ITableViewDataMapper<T> mapper)
        {
            this.Mapper = mapper;
            // Subscribing here keeps the filtered list in step with every ApplyFilter,
            // RemoveFilter or ClearFilters call on the mapper.
            this.Mapper.OnFilterApplied.AddListener(Mapper_OnFilterApplied);
            ReplaceData(data);
        }

        public void ReplaceData(IEnumerable<T> data)
        {
            this.Data = data;

            // The data is copied in original order; a set sort is applied again below.
            if (_sortedData == null)
            {
                _sortedData = new List<T>(data);
            }
            else
            {
                _sortedData.Clear();
                _sortedData.AddRange(data);
            }

            if (_filteredData == null)
            {
                _filteredData = new List<T>(_sortedData.Count);
            }
            else
            {
                _filteredData.Clear();
            }

            // Reapplying the stored column and direction keeps the user's sort when the data is
            // replaced.
            if (_sortingColumn != null)
            {
                Sort(_sortingColumn, _sorting);
            }

            // With filters, refiltering raises OnDataChanged itself; otherwise it is raised here.
            if (Mapper.HasFilters)
            {
                Mapper_OnFilterApplied(false);
            }
            else
            {
                this.OnDataChanged.Invoke(false);
            }
        }

        /// <summary>
        /// rowIndex is a position in the visible list, so the changed item is the one the user
        /// sees. With filters, the list is rebuilt after the change, so an item that no longer
        /// passes drops out and later indices shift.
        /// </summary>
        public void ChangeRow(int rowIndex, Action<T> changeRow)
        {
            if (Mapper.HasFilters)
            {
                changeRow(_filteredData[rowIndex]);
                Mapper_OnFilterApplied(true);
            }
            else
            {
                changeRow(_sortedData[rowIndex]);
            }

            OnDataChanged.Invoke(true);
        }

        public int GetRowIndex(Predicate<T> predicate)
        {
            List<T> list = Mapper.HasFilters ? _filteredData : _sortedData;

            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                {
                    return i;
                }
            }

            return -1; // Not found
        }

        private void Mapper_OnFilterApplied(bool preserveScroll = false)
        {
            _filteredData.Clear();
            _filteredData.AddRange(Mapper.Filter(_sortedData));
            OnDataChanged.Invoke(preserveScroll);
        }

        public T this[int rowIndex] => Mapper.HasFilters ? _filteredData[rowIndex] : _sortedData[rowIndex];
        public TableCellContents GetContents(int row, TableViewColumn column) => Mapper.GetCellContents(this[row], column);
        public void Sort(TableViewColumn column, Sorting sorting)
        {
            _sortingColumn = column;
            _sorting = sorting;
            _sortedData.Clear();
            // None restores the order of Data. For example, Data [c, a, b] sorted Ascending gives
            // [a, b, c], and None then gives [c, a, b] again.
            _sortedData.AddRange(sorting == Sorting.None ? Data : Mapper.Sort(Data, column, sorting));

            if (Mapper.HasFilters)
            {
                Mapper_OnFilterApplied(false);
            }
        }

        public int Count => Mapper.HasFilters ? _filteredData.Count : _sortedData.Count();
    }
}

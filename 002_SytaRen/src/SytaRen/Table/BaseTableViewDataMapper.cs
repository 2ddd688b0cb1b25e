/*
 * Maps items of type T to table cell contents and holds named row filters plus a default sort by
 * cell text. Filters are stored by name, so applying a name again replaces its predicate. Every
 * filter change raises OnFilterApplied with the caller's preserveScroll flag, and TableViewData
 * rebuilds its filtered list from that event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace SytaRen.Table
{
    public abstract class BaseTableViewDataMapper<T> : ITableViewDataMapper<T>
    {
        /// <summary>
        /// Each predicate receives the item and this mapper, so it can compare by cell text through
        /// GetCellContents.
        /// </summary>
        private Dictionary<string, Func<T, ITableViewDataMapper<T>, bool>> Filters = new Dictionary<string, Func<T, ITableViewDataMapper<T>, bool>>();
        public UnityEvent<bool> OnFilterApplied { get; } = new UnityEvent<bool>();

        public bool HasFilters => Filters.Count > 0;

        public abstract TableCellContents GetCellContents(T t, TableViewColumn column);

        /// <summary>
        /// Chains one deferred Where per filter, so an item is kept only if every filter returns
        /// true. Nothing runs until the result is enumerated.
        /// </summary>
        public IEnumerable<T> Filter(IEnumerable<T> data)
        {
            foreach (var filter in Filters.Values)
            {
                data = data.Where(u => filter(u, this));
            }

            return data;
        }

        public void ApplyFilter(string filterName, Func<T, ITableViewDataMapper<T>, bool> filter, bool preserveScroll = false)
        {
            Filters[filterName] = filter;
            OnFilterApplied?.Invoke(preserveScroll);
        }

        public void ClearFilters(bool preserveScroll = false)
        {
            Filters.Clear();
            OnFilterApplied?.Invoke(preserveScroll);
        }

        public void RemoveFilter(string filterName, bool preserveScroll = false)
        {
            Filters.Remove(filterName);
            OnFilterApplied?.Invoke(preserveScroll);
        }

        /// <summary>
        /// Orders by the column's cell text using the default string comparer. Image-only cells
        /// have null Text and so come first in ascending order.
        /// </summary>
        public virtual IEnumerable<T> Sort(IEnumerable<T> data, TableViewColumn column, Sorting sorting)
        {
            return sorting == Sorting.Ascending ?
                data.OrderBy(item => GetCellContents(item, column).Text) :
                data.OrderByDescending(item => GetCellContents(item, column).Text);
        }
    }
}

using System.Collections.Generic;
using UnityEngine.Events;

namespace SytaRen.Plot.Filter
{
    /// <summary>
    /// A named filter over the data of a plot.
    /// </summary>
    public interface IPlotFilter<T>
    {
        UnityEvent OnFilterChanged { get; }

        /// <summary>
        /// Prepares the filter for the data before Matches is called.
        /// </summary>
        void Initialize(IEnumerable<T> data, bool reset = false);

        /// <summary>
        /// Whether t, one item of all, passes the filter.
        /// </summary>
        bool Matches(T t, IEnumerable<T> all);

        string GetID();
    }
}

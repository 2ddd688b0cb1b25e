using UnityEngine;

namespace SytaRen.Plot.Controls
{
    /// <summary>
    /// An element placed in a plot by data coordinates. A null bound leaves that side to the
    /// element; IgnoreForBounds keeps the element out of the plot's range.
    /// </summary>
    public interface IPlotElement
    {
        float? XMin { get; }
        float? XMax { get; }
        float? YMin { get; }
        float? YMax { get; }
        bool IgnoreForBounds { get; }
        GameObject gameObject { get; }
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SytaRen.Plot.Controls
{
    /// <summary>
    /// Places the plot elements below it by their data bounds. The plot's range spans the bounds of
    /// all elements not ignored for bounds; each element then covers its share of this object's
    /// rect, a missing bound reaching to that edge of the range.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class PlotLayout : MonoBehaviour
    {
        public void RefreshPositions()
        {
            List<IPlotElement> elements = GetComponentsInChildren<IPlotElement>(true).ToList();
            var bounded = elements.Where(e => !e.IgnoreForBounds).ToList();
            float xMin = Lowest(bounded.Select(e => e.XMin).Concat(bounded.Select(e => e.XMax)));
            float xMax = Highest(bounded.Select(e => e.XMin).Concat(bounded.Select(e => e.XMax)));
            float yMin = Lowest(bounded.Select(e => e.YMin).Concat(bounded.Select(e => e.YMax)));
            float yMax = Highest(bounded.Select(e => e.YMin).Concat(bounded.Select(e => e.YMax)));

            foreach (var element in elements)
            {
                var rt = element.gameObject.transform as RectTransform;
                if (rt == null)
                {
                    continue;
                }
                rt.anchorMin = new Vector2(Normalize(element.XMin ?? xMin, xMin, xMax), Normalize(element.YMin ?? yMin, yMin, yMax));
                rt.anchorMax = new Vector2(Normalize(element.XMax ?? xMax, xMin, xMax), Normalize(element.YMax ?? yMax, yMin, yMax));
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
            }
        }

        private static float Lowest(IEnumerable<float?> values)
        {
            var set = values.Where(v => v.HasValue).Select(v => v.Value).ToList();
            return set.Count == 0 ? 0f : set.Min();
        }

        private static float Highest(IEnumerable<float?> values)
        {
            var set = values.Where(v => v.HasValue).Select(v => v.Value).ToList();
            return set.Count == 0 ? 1f : set.Max();
        }

        private static float Normalize(float value, float min, float max)
        {
            return max > min ? (value - min) / (max - min) : 0f;
        }
    }
}

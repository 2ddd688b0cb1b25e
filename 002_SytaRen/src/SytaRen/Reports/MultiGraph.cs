/*
 * Draws a multi-line graph from GraphData points. SetData replaces the stored points, sorted by x,
 * destroys every previous line and dot, and then creates one UILineRenderer per line stretched
 * over this rect. It also creates one dot for each point that has a value for that line.
 * UpdateLines then maps the values to 0..1 anchors. lines[i] and dots[i] are built with the same
 * filter on points that UpdateLines uses, so the j-th dot of a line belongs to the j-th position
 * of that line.
 */
using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using SytaRen.TransferModel.Report;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Zenject;

namespace SytaRen.Reports
{
    /// <summary>
    /// A graph of several lines over the same points: line i runs through the points' i-th plot
    /// value, at x = column + fraction. The x range spans the points, the y range runs from 0 to the
    /// largest value. A line that is not toggled on is hidden.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class MultiGraph : MonoBehaviour
    {
        [Inject]
        public MultiGraphPoint.Factory PointFactory { private get; set; }

        /// <summary>
        /// Line i takes lineColors[i % length], so with two colors a third line repeats the first
        /// color; an empty array gives black.
        /// </summary>
        [SerializeField]
        private Color[] lineColors = { DRASATORConstants.COLOR_PLOT_SEEN_WPM, DRASATORConstants.COLOR_PLOT_PRESENTED_WPM };

        private readonly List<GraphData.Point> points = new List<GraphData.Point>();
        private readonly List<bool> toggled = new List<bool>();
        private readonly List<UILineRenderer> lines = new List<UILineRenderer>();
        private readonly List<List<MultiGraphPoint>> dots = new List<List<MultiGraphPoint>>();

        public void SetData(IEnumerable<GraphData.Point> points, IEnumerable<string> legends, IEnumerable<bool> toggled)
        {
            this.points.Clear();
            this.points.AddRange(points.OrderBy(X));
            this.toggled.Clear();
            this.toggled.AddRange(toggled);

            lines.ForEach(l => Destroy(l.gameObject));
            lines.Clear();
            dots.SelectMany(d => d).ToList().ForEach(d => Destroy(d.gameObject));
            dots.Clear();

            // The line count is the larger of the legend count and the longest PlotValues array.
            // For example, two legends with points of up to three values give three lines, while
            // legends beyond the values give lines that have no points.
            int count = Mathf.Max(legends.Count(), this.points.Count == 0 ? 0 : this.points.Max(p => p.PlotValues.Length));
            for (int i = 0; i < count; i++)
            {
                Color color = lineColors.Length == 0 ? Color.black : lineColors[i % lineColors.Length];
                var line = new GameObject("Line" + i).AddComponent<UILineRenderer>();
                line.transform.SetParent(transform, false);
                line.rectTransform.anchorMin = Vector2.zero;
                line.rectTransform.anchorMax = Vector2.one;
                line.rectTransform.offsetMin = Vector2.zero;
                line.rectTransform.offsetMax = Vector2.zero;
                line.color = color;
                lines.Add(line);

                var lineDots = new List<MultiGraphPoint>();
                foreach (var point in this.points.Where(p => p.PlotValues.Length > i))
                {
                    MultiGraphPoint dot = PointFactory.Create();
                    // Dots are children of the line, which fills the graph rect, so the anchors
                    // set in UpdateLines are fractions of the graph area; hiding a line also hides
                    // its dots.
                    dot.transform.SetParent(line.transform, false);
                    dot.SetPoint(point.Text, color);
                    lineDots.Add(dot);
                }
                dots.Add(lineDots);
            }
            UpdateLines();
        }

        /// <summary>
        /// Puts the lines and dots where the current data places them.
        /// </summary>
        public void UpdateLines()
        {
            if (points.Count == 0)
            {
                return;
            }
            float xMin = points.Min(X);
            float xMax = points.Max(X);
            // The y range always starts at 0, so values are drawn relative to zero and not to the
            // smallest value. For example, values 30 and 60 give 0.5 and 1.
            float yMax = points.SelectMany(p => p.PlotValues).DefaultIfEmpty(0).Max();

            for (int i = 0; i < lines.Count; i++)
            {
                var positions = points
                    .Where(p => p.PlotValues.Length > i)
                    .Select(p => new Vector2(Fraction(X(p), xMin, xMax), Fraction(p.PlotValues[i], 0, yMax)))
                    .ToArray();
                lines[i].Points = positions;
                // A line with no matching toggled entry stays visible; only an explicit false
                // hides it.
                lines[i].gameObject.SetActive(i >= toggled.Count || toggled[i]);
                for (int j = 0; j < positions.Length; j++)
                {
                    var rt = (RectTransform)dots[i][j].transform;
                    rt.anchorMin = positions[j];
                    rt.anchorMax = positions[j];
                    rt.anchoredPosition = Vector2.zero;
                }
            }
        }

        private static float X(GraphData.Point point)
        {
            return point.ColumnValue + point.ColumnFraction;
        }

        private static float Fraction(float value, float min, float max)
        {
            // When min equals max, as with a single point or all-zero values, every value lands at
            // 0.5, the middle, instead of dividing by zero. For example, one session at x 0.5
            // gives xMin = xMax = 0.5, so the point is centred.
            return max > min ? (value - min) / (max - min) : 0.5f;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using SytaRen.Utilities;
using UnityEngine;

namespace SytaRen.Reports
{
    /// <summary>
    /// Lays out the elements of one report component in a given width. Rects are in component
    /// units with y growing downward from the component's top. An element without a RelativeTo is
    /// stacked below everything placed so far. An element relative to another is put at the anchor
    /// point of that element's rect (anchor y 0 is its top edge, 1 its bottom edge), moved by
    /// OffsetMin, y downward. A size of 0 means: as wide as the room to the right, and as high as
    /// the element turns out (SetActualHeight). Element names may carry a number after the base
    /// name of their definition, as "notes2".
    /// </summary>
    public class ReportLayoutCalculator
    {
        private readonly ComponentType type;
        private readonly float width;
        private readonly Dictionary<string, Rect> placed = new Dictionary<string, Rect>();
        private readonly Dictionary<string, float> actualHeights = new Dictionary<string, float>();

        public ReportLayoutCalculator(ComponentType type, float width)
        {
            this.type = type;
            this.width = width;
        }

        /// <summary>
        /// The element names in the order they must be placed: an element after the one it is
        /// relative to, otherwise in the order of the component's definition.
        /// </summary>
        public IEnumerable<string> GetOrderedElements(IEnumerable<string> elements)
        {
            var remaining = elements.OrderBy(e => type.Elements.FindIndex(pe => pe.Name == BaseName(e))).ToList();
            var ordered = new List<string>();
            while (remaining.Count > 0)
            {
                string next = remaining.FirstOrDefault(e =>
                {
                    string target = GetDefinition(e)?.RelativeTo;
                    return target == null || !remaining.Any(r => BaseName(r) == target);
                }) ?? remaining[0];
                remaining.Remove(next);
                ordered.Add(next);
            }
            return ordered;
        }

        public Rect GetBoundsForElement(string element)
        {
            var definition = GetDefinition(element);
            float height = actualHeights.ContainsKey(element) ? actualHeights[element] : definition.Size.Y;
            float x;
            float y;
            Rect relative;
            if (definition.RelativeTo != null && TryGetPlaced(definition.RelativeTo, out relative))
            {
                if (definition.HasAnchor())
                {
                    x = relative.xMin + definition.AnchorMin.X * relative.width + definition.OffsetMin.X;
                    y = relative.yMin + definition.AnchorMin.Y * relative.height + definition.OffsetMin.Y;
                }
                else
                {
                    x = relative.xMin + definition.OffsetMin.X;
                    y = relative.yMax + definition.OffsetMin.Y;
                }
            }
            else
            {
                x = definition.OffsetMin.X;
                y = GetCurrentHeight() + definition.OffsetMin.Y;
            }
            float w = definition.Size.X > 0 ? definition.Size.X : width - x + definition.OffsetMax.X;
            var bounds = new Rect(x, y, w, height);
            placed[element] = bounds;
            return bounds;
        }

        public void SetActualHeight(string element, float height)
        {
            actualHeights[element] = height;
            Rect bounds;
            if (placed.TryGetValue(element, out bounds))
            {
                placed[element] = new Rect(bounds.x, bounds.y, bounds.width, height);
            }
        }

        /// <summary>
        /// The lowest bottom edge of the elements placed so far.
        /// </summary>
        public float GetCurrentHeight()
        {
            return placed.Count == 0 ? 0 : Mathf.Max(0, placed.Values.Max(r => r.yMax));
        }

        private bool TryGetPlaced(string baseName, out Rect rect)
        {
            var match = placed.Where(p => BaseName(p.Key) == baseName).ToList();
            rect = match.Count > 0 ? match.Last().Value : default(Rect);
            return match.Count > 0;
        }

        private ComponentType.PlacedElement GetDefinition(string element)
        {
            string baseName = BaseName(element);
            return type.Elements.FirstOrDefault(pe => pe.Name == baseName);
        }

        private static string BaseName(string element)
        {
            return Utils.SeparateNumber(element).Item1;
        }
    }
}

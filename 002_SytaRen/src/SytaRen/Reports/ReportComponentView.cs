/*
 * Builds and lays out one report component. Initialize creates a view for each placed element
 * through the factory, keyed by element name, and then applies data. SetData pushes each element's
 * stored value and hidden flag into its view and lays the component out again. When a view reports
 * an edit, its value is copied back into Data.ElementData under its name, the layout is redone,
 * and the component raises its own change event. Relayout asks ReportLayoutCalculator for the
 * order and bounds, and lets elements that need more height grow.
 */
using System.Collections.Generic;
using System.Linq;
using SytaRen.DI.Factories;
using SytaRen.TransferModel.Report;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace SytaRen.Reports
{
    /// <summary>
    /// View of one report component: one element view per element of its type, stacked by the
    /// layout calculator. Edits in an element are written into the component's data and reported
    /// through OnDataChanged.
    /// </summary>
    public class ReportComponentView : MonoBehaviour
    {
        public class DataChangedEvent : UnityEvent<ReportComponentView> { }

        [Inject]
        public ReportElementFactory ElementFactory { private get; set; }

        /// <summary>
        /// Keyed by PlacedElement.Name; GetElement, SetData and Element_OnDataChanged all find
        /// views through these names.
        /// </summary>
        private readonly Dictionary<string, ReportElementView> elements = new Dictionary<string, ReportElementView>();
        private ReportRange range = null;

        public ComponentType Type { get; private set; }

        public Report.ComponentData Data { get; private set; }

        public DataChangedEvent OnDataChanged { get; } = new DataChangedEvent();

        /// <summary>
        /// Creates the element views of the type and fills them from its default data.
        /// </summary>
        public void Initialize(ComponentType type)
        {
            Type = type;
            foreach (var placed in type.Elements)
            {
                ReportElementView view = ElementFactory.Create(placed.ElementType);
                view.transform.SetParent(transform, false);
                view.SetSource(placed);
                view.SetConfig(placed.ElementConfig);
                view.OnDataChanged.AddListener(Element_OnDataChanged);
                elements[placed.Name] = view;
            }
            // Without default data, an empty ComponentData tagged with the type is used, so Data
            // is set before any element can report an edit.
            SetData(type.DefaultData ?? new Report.ComponentData { ComponentType = type.Type });
        }

        public virtual void SetData(Report.ComponentData data)
        {
            Data = data;
            foreach (var element in elements)
            {
                object value;
                // Elements missing from ElementData keep what they showed before; only the listed
                // ones are overwritten.
                if (data.ElementData.TryGetValue(element.Key, out value))
                {
                    element.Value.SetData(value);
                }
                bool hidden;
                // Only a stored true hides an element; a missing entry shows it.
                element.Value.SetHidden(data.ElementHidden.TryGetValue(element.Key, out hidden) && hidden);
            }
            if (data.ComponentConfig != null)
            {
                // SetConfig is virtual, so a subclass can apply the config; the base only stores
                // it in Data.
                SetConfig(data.ComponentConfig);
            }
            Relayout();
        }

        public virtual void SetConfig(object componentConfig)
        {
            Data.ComponentConfig = componentConfig;
        }

        public void SetRange(ReportRange range)
        {
            this.range = range;
        }

        public ReportRange GetRange()
        {
            return range;
        }

        public ReportElementView GetElement(string name)
        {
            ReportElementView view;
            return elements.TryGetValue(name, out view) ? view : null;
        }

        public void SetEditMode(bool isEdit)
        {
            foreach (var view in elements.Values)
            {
                view.SetEditMode(isEdit);
            }
            Relayout();
        }

        protected void NotifyDataChanged()
        {
            OnDataChanged.Invoke(this);
        }

        private void Element_OnDataChanged(ReportElementView view)
        {
            // Only views created in Initialize carry this listener, so a match is found by
            // reference among the stored views.
            string name = elements.First(e => e.Value == view).Key;
            Data.ElementData[name] = view.GetData();
            Relayout();
            NotifyDataChanged();
        }

        /// <summary>
        /// Places the elements below each other in the layout order and sizes this view to them.
        /// </summary>
        private void Relayout()
        {
            var rt = (RectTransform)transform;
            // A new calculator is made on every layout, so heights measured in an earlier layout
            // are not kept.
            var calc = new ReportLayoutCalculator(Type, rt.rect.width);
            foreach (var name in calc.GetOrderedElements(elements.Keys))
            {
                var view = elements[name];
                if (view.IsHidden())
                {
                    // A hidden element is never placed, so an element defined relative to it is
                    // stacked below everything placed so far instead.
                    calc.SetActualHeight(name, 0);
                    continue;
                }
                Rect bounds = calc.GetBoundsForElement(name);
                var elementRt = (RectTransform)view.transform;
                elementRt.anchorMin = new Vector2(0, 1);
                elementRt.anchorMax = new Vector2(0, 1);
                elementRt.pivot = new Vector2(0, 1);
                // Calculator rects have y growing downward from the top, so y is negated for a
                // child anchored at the top left.
                elementRt.anchoredPosition = new Vector2(bounds.xMin, -bounds.yMin);
                elementRt.sizeDelta = new Vector2(bounds.width, bounds.height);
                // Views only grow, never shrink: content taller than its slot stretches it.
                // Updating the calculator makes later elements stacked below start beneath the
                // taller content.
                if (view.preferredHeight > bounds.height)
                {
                    calc.SetActualHeight(name, view.preferredHeight);
                    elementRt.sizeDelta = new Vector2(bounds.width, view.preferredHeight);
                }
            }
            // Only the height follows the elements; the width stays as the parent layout set it.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, calc.GetCurrentHeight());
        }
    }
}

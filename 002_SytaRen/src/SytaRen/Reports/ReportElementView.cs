/*
 * Base of the report element views. It holds the element's definition, edit and hidden flags, and
 * a change event. Subclasses supply GetData and SetData and call NotifyDataChanged after an edit;
 * ReportComponentView listens to that event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SytaRen.Reports
{
    /// <summary>
    /// View of one element of a report component. Source is the element's definition; the view
    /// shows the element's data, edits it in edit mode and reports edits through OnDataChanged.
    /// </summary>
    public abstract class ReportElementView : MonoBehaviour
    {
        public class DataChangedEvent : UnityEvent<ReportElementView> { }

        private bool isEditMode = false;
        private bool isHidden = false;

        public ComponentType.PlacedElement Source { get; private set; }

        public DataChangedEvent OnDataChanged { get; } = new DataChangedEvent();

        public virtual float preferredWidth
        {
            get { return ((RectTransform)transform).rect.width; }
        }

        /// <summary>
        /// ReportComponentView grows the element to this height when it exceeds the layout slot.
        /// The base returns the current rect height, so a view grows only if a subclass overrides
        /// this to ask for more room.
        /// </summary>
        public virtual float preferredHeight
        {
            get { return ((RectTransform)transform).rect.height; }
        }

        protected virtual void Start()
        {
        }

        public void SetSource(ComponentType.PlacedElement source)
        {
            Source = source;
        }

        public abstract object GetData();

        public abstract void SetData(object data);

        public virtual void SetConfig(object config)
        {
        }

        public virtual void SetEditMode(bool isEdit)
        {
            isEditMode = isEdit;
        }

        public bool IsEditMode()
        {
            return isEditMode;
        }

        public virtual void SetHidden(bool isHidden)
        {
            // Only stores the flag; the base does not deactivate the object, and
            // ReportComponentView's layout skips hidden elements.
            this.isHidden = isHidden;
        }

        public bool IsHidden()
        {
            return isHidden;
        }

        protected void NotifyDataChanged()
        {
            OnDataChanged.Invoke(this);
        }
    }
}

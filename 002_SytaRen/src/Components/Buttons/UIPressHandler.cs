using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Components.Buttons {
    /// <summary>
    /// Use this component when a MouseDown event is needed for a UI element. This works similarly to a button, but it uses events for mouse down checks.
    /// </summary>
    public class UIPressHandler: MonoBehaviour, IPointerDownHandler {
        /// <summary>
        /// The UnityEvent that will be fired when a mousedown event has been detected.
        /// </summary>
        public ButtonPressEvent OnPress = new ButtonPressEvent();

        /// <summary>
        /// Fires on press rather than on release, so it reacts before a normal button click would.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData) {
            OnPress.Invoke();
        }

        /// <summary>
        /// Custom Unity event used to invoke extra methods on mouse down events.
        /// </summary>
        [System.Serializable]
        public class ButtonPressEvent : UnityEvent { }
    }
}

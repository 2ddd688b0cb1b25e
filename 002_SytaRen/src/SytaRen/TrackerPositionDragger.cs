/*
 * Lets a UI element be dragged horizontally only, and reads or sets its x position as a fraction
 * of the screen width.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace SytaRen {
    public class TrackerPositionDragger : MonoBehaviour, IDragHandler {

        public RectTransform RectTransform {
            get {
                return base.GetComponent<RectTransform>();
            }
        }

        // Use this for initialization
        void Start() {
        }

        // Update is called once per frame
        void Update() {

        }

        public void OnDrag(PointerEventData eventData) {
            Vector3 initialPos = RectTransform.localPosition;
            // Adds the pointer's x movement to the local x and keeps y and z fixed. No limits are
            // applied.
            RectTransform.localPosition = new Vector3(initialPos.x + eventData.delta.x, initialPos.y, initialPos.z);
        }

        public float GetNormalizedX() {
            // Uses the world x divided by the screen width; for example, x = 480 on a 1920-pixel
            // screen gives 0.25.
            return RectTransform.position.x / UnityEngine.Screen.width;
        }

        public void SetNormalizedX(float normalizedValue) {
            Vector3 pos = RectTransform.position;
            pos.x = normalizedValue * UnityEngine.Screen.width;
            RectTransform.position = pos;
        }
    }
}

/*
 * One header in a numbered tab strip. It shows a 1-based step number and a title, exposes its
 * button's click event, and shows connector lines only toward the tabs that exist on either side.
 */
using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen {
    public class TabHeader : MonoBehaviour {

        [SerializeField]
        Button button = null;
        [SerializeField]
        TMP_Text labelTitle = null;
        [SerializeField]
        GuiCircleNumber circle = null;
        [SerializeField]
        Image connectorBefore = null;
        [SerializeField]
        Image connectorAfter = null;

        public Button.ButtonClickedEvent OnClick {
            get {
                return button.onClick;
            }
        }

        // Use this for initialization
        void Start() {

        }

        // Update is called once per frame
        void Update() {

        }

        /// <summary>
        /// Example: index 0 of 3 shows "1" with only the after connector; index 2 shows "3" with
        /// only the before connector. The number is found with GetComponentInChildren rather than
        /// through the circle field.
        /// </summary>
        public void SetIndex(int index, int count, Color color) {
            GuiCircleNumber number = GetComponentInChildren<GuiCircleNumber>();
            if (number != null) {
                number.SetNumberColor(Color.white);
                number.SetNumber(index + 1);
            }
            if (connectorBefore != null) {
                connectorBefore.color = color;
                connectorBefore.gameObject.SetActive(index > 0);
            }
            if (connectorAfter != null) {
                connectorAfter.color = color;
                connectorAfter.gameObject.SetActive(index < count - 1);
            }
        }

        public void SetText(string text) {
            labelTitle.SetTextSafe(text);
        }

        public void SetTextColor(Color color) {
            labelTitle.color = color;
        }

        public void SetCircleColor(Color color) {
            if (circle != null) {
                circle.SetCircleColor(color);
            }
        }
    }
}

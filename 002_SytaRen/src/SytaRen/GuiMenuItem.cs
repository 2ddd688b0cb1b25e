/*
 * A menu entry whose text and click action are set by callers and whose background switches
 * between two constant colours on hover. Awake finds the label and Button, so SetText and SetClick
 * depend on it having run. Start paints the non-hover colour.
 */
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen {
    public class GuiMenuItem : MonoBehaviour {
        [SerializeField] Image background = null;
        TMP_Text label = null;
        UnityEngine.UI.Button button = null;

        void Awake() {
            label = GetComponentInChildren<TMP_Text>();
            button = GetComponent<Button>();
        }

        private void Start() {
            OnHoverExit();
        }

        public void SetText(string text) {
            label.text = text;
        }

        public void SetClick(UnityEngine.Events.UnityAction call) {
            button.onClick.AddListener(call);
        }

        /// <summary>
        /// Both public hover methods route to OnHover, which picks the background colour from the
        /// flag.
        /// </summary>
        public void OnHoverOver() {
            OnHover(true);
        }

        public void OnHoverExit() {
            OnHover(false);
        }

        private void OnHover(bool isHover) {
            background.color = isHover ? DRASATORConstants.COLOR_MENU_ITEM_HOVER : DRASATORConstants.COLOR_MENU_ITEM_DEFAULT;
        }
    }
}

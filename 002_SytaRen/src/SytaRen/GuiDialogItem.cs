/*
 * A clickable dialog row that forwards its Button's clicks to its own onClick event and lets
 * callers set the label text, alignment, height and hover colour. The woken flag makes component
 * lookup run once, so each setter can call Awake first and still work before Unity activates the
 * object.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SytaRen {
    public class GuiDialogItem : MonoBehaviour {
        private Image background = null;
        private Button btn = null;
        private TMP_Text label = null;
        /// <summary>
        /// Keeps Awake idempotent; without it, every repeated call would add another forwarding
        /// listener, and onClick would fire several times per click.
        /// </summary>
        private bool woken = false;
        private Button.ButtonClickedEvent _onClick = new Button.ButtonClickedEvent();
        public Button.ButtonClickedEvent onClick { get { return _onClick; } }

        private void Awake() {
            if (woken) return;
            background = GetComponent<Image>();
            // Passing true includes inactive children, so a hidden label is still found.
            label = GetComponentInChildren<TMP_Text>(true);
            btn = GetComponent<Button>();
            btn.onClick.AddListener(onClick.Invoke);
            woken = true;
        }

        void Start() {

        }

        void Update() {

        }

        public void SetLabelAlignment(TextAlignmentOptions aligment) {
            Awake();
            label.alignment = aligment;
        }

        public void SetLabel(string text) {
            Awake();
            label.text = text;
        }

        public void SetPreferredHeight(float pixels) {
            // Unlike the other setters, this one does not call Awake, and it needs a LayoutElement
            // on this same object.
            GetComponent<LayoutElement>().preferredHeight = pixels;
        }

        public void OnHover(bool isHover) {
            Awake();
            background.color = isHover ? DRASATORConstants.COLOR_GRAY_DIALOG_HOVER : DRASATORConstants.COLOR_GRAY_DIALOG_DEFAULT;
        }

        public Button GetButton() { return btn; }
    }
}

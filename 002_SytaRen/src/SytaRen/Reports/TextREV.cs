/*
 * Report text element that shows an input field while editing and a plain label otherwise, keeping
 * both holding the same text. Finished user edits are copied to the label and raise a data-changed
 * notification. SetData writes both with notifications turned off. Preferred height is the label's
 * wrapped text height, raised to at least the source's height when editing is allowed.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using SytaRen.Extensions;

namespace SytaRen.Reports
{
    public class TextREV : ReportElementView
    {
        [SerializeField]
        TMP_InputField input = null;

        [SerializeField]
        TMP_Text label = null;

        bool notifyChanges = true;
        public override float preferredWidth { get { return 0; } }
        public override float preferredHeight { get { return GetPreferredHeight(); } }

        /// <summary>
        /// Looks up the Button on every access; null when the label has none.
        /// </summary>
        public Button.ButtonClickedEvent onClick {
            get {
                Button b = label.GetComponent<Button>();
                return b == null ? null : b.onClick;
            }
        }

        protected override void Start()
        {
            base.Start();
            // Applies the current mode before the end-edit listener is attached.
            SetEditMode(IsEditMode());
            input.onEndEdit.AddListener(InputFieldChanged);
        }


        public override object GetData()
        {
            // Empty text returns null, so empty and absent data read the same.
            if(input.text != null && input.text.Length > 0)
            {
                return input.text;
            }
            return null;
        }

        public override void SetData(object obj)
        {
            // Suppresses notifications while both fields are written. A non-string value only logs
            // a warning and leaves the text as it was; null changes nothing.
            notifyChanges = false;
            if(obj is string)
            {
                string text = obj as string;
                input.text = text;
                label.text = text;
            }
            else if(obj != null)
            {
                UnityEngine.Debug.LogWarningFormat("TextREV unable to set data = {0}", obj.ToString());
            }
            notifyChanges = true;
        }

        public override void SetEditMode(bool isEdit)
        {
            base.SetEditMode(isEdit);
            // The base receives the requested mode, but a non-editable source always shows the
            // label.
            if(!Source.IsEditable)
            {
                isEdit = false;
            }
            input.gameObject.SetActive(isEdit);
            label.gameObject.SetActive(!isEdit);
        }

        public override void SetHidden(bool isHidden)
        {
            base.SetHidden(isHidden);
            input.interactable = !isHidden;
            var color = isHidden ? DRASATORConstants.COLOR_REPORT_TEXT_DISABLED : DRASATORConstants.COLOR_REPORT_TEXT_ENABLED;
            this.input.textComponent.color = color;
            this.label.color = color;
        }

        public override void SetConfig(object obj)
        {
            if(obj is string)
            {
                // The config string is used as a localization key, and the placeholder shows its
                // translated text.
                input.SetPlaceholder(SmartLocalization.LanguageManager.Instance.GetTextValue(obj as string));
            }
            else if(obj != null)
            {
                UnityEngine.Debug.LogWarningFormat("TextREV unable to set config (placeholder text) = {0}", obj.ToString());
            }
        }
        

        void InputFieldChanged(string newValue)
        {
            // Compared against the label, so ending an edit without changing the text raises no
            // notification.
            if (!label.text.Equals(newValue))
            {
                label.text = newValue;
                if (notifyChanges)
                {
                    NotifyDataChanged();
                }
            }
        }

        float GetPreferredHeight()
        {
            if (IsEditMode() && Source != null && Source.IsEditable)
            { 
                // Example: text height 20 and Source.Size.Y 40 give 40.
                return UnityEngine.Mathf.Max(GetTextHeight(), Source.Size.Y);
            }
            return GetTextHeight();
        }

        float GetTextHeight()
        {
            var size = label.GetComponent<UnityEngine.RectTransform>().Size();
            // Uses the label's current width with unbounded height to get the wrapped text height.
            var preferredHeight = label.GetPreferredValues(size.x, float.MaxValue).y;
            return preferredHeight;
        }
    }
}

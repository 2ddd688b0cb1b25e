/*
 * Wraps a TMP input field with a search icon and a clear button: the icon shows while the text is
 * empty, and the clear button shows otherwise. Submission is exposed as its own event, raised only
 * when editing ends with Return held.
 */
using System;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SytaRen.Extensions;

namespace SytaRen {
    public class SearchField : MonoBehaviour {

        public class OnSubmitEvent : UnityEvent {

        }

        [SerializeField]
        TMP_InputField input = null;
        [SerializeField]
        Image searchIcon = null;
        [SerializeField]
        Button deleteButton = null;

        private OnSubmitEvent submitEvent;

        public string Text {
            // Reading trims surrounding whitespace; writing stores the value unchanged.
            get { return input.text.Trim(); }
            set { input.text = value; }
        }

        // Use this for initialization
        void Awake() {
            // Created in Awake so onSubmit is already non-null when other components subscribe in
            // their Start.
            submitEvent = new OnSubmitEvent();
        }

        // Use this for initialization
        void Start() {
            input.SetPlaceholder(LanguageManager.Instance.GetTextValue("search.placeholder"));
            // ControlButtons runs only on changes, so the icon and clear button keep their scene
            // state until the text first changes.
            onValueChanged.AddListener(ControlButtons);
            deleteButton.onClick.AddListener(ClearSearch);
        }

        // Update is called once per frame
        void Update() {

        }

        public void ClearSearch() {
            // Does nothing on already empty text. Otherwise, clearing fires onValueChanged, which
            // brings back the icon, and the field is refocused.
            if (!input.text.Equals(string.Empty)) {
                input.text = string.Empty;
                input.Select();
            }
        }

        public TMP_InputField GetInputField() {
            return input;
        }

        public void OnEndEdit() {
            // Submits only if Return is held when editing ends, so losing focus by clicking
            // elsewhere does not submit.
            if (Input.GetKey(KeyCode.Return)) {
                submitEvent.Invoke();
            }
        }

        public TMP_InputField.OnChangeEvent onValueChanged {
            get {
                return input.onValueChanged;
            }
        }

        public OnSubmitEvent onSubmit {
            get {
                return submitEvent;
            }
        }

        private void ControlButtons(string newString) {
            searchIcon.gameObject.SetActive(newString.Length == 0);
            deleteButton.gameObject.SetActive(newString.Length > 0);
        }

        void OnEnable() {
        }
    }
}

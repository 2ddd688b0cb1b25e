/*
 * Raises OnDebounce with the input field's text once typing has paused for Delay seconds while the
 * field is selected. It can also raise it when editing ends. In both cases it fires only if the
 * text differs from the last reported value.
 */
using System;
using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SytaRen.Unity {
  [RequireComponent(typeof(TMP_InputField))]
  public class InputDebounce : MonoBehaviour {
    [SerializeField]
    private float delay = 0.5f;
    [SerializeField]
    private bool invokeOnExit = true;
    public bool InvokeOnExit {
      get {
        return invokeOnExit;
      }

      set {
        invokeOnExit = value;
      }
    }

    public float Delay {
      get {
        return delay;
      }

      set {
        delay = value;
      }
    }

    public OnDebounceEvent OnDebounce { get; set; } = new OnDebounceEvent();

    private TMP_InputField input;
    private DateTime lastNotesChanged = DateTime.MaxValue;
    private string prevText = null;

    private void Awake() {
      input = GetComponent<TMP_InputField>();
    }

    private void Start() {
      // Seeding prevText with the starting text stops the initial value from being reported as a
      // change.
      prevText = input.text;
      input.onValueChanged.AddListener(s => lastNotesChanged = DateTime.Now);
      input.onEndEdit.AddListener(s => {
        if (InvokeOnExit) {
          Debounce(s);
        }
      });
    }

    private void Update() {
      // With a 0.5 s delay, typing at 0 s and 0.3 s reports once at about 0.8 s. Debounce then
      // resets the timestamp, so later idle checks repeat every Delay seconds but report nothing
      // while the text is unchanged.
      if (input.IsSelected() && lastNotesChanged.SecondsSince() >= delay) {
        Debounce(input.text);
      }
    }

    private void Debounce(string curText) {
      lastNotesChanged = DateTime.Now;
      if (TextChanged(curText)) {
        prevText = input.text;
        OnDebounce.Invoke(prevText);
      }
    }

    private bool TextChanged(string curText) => !curText.Equals(prevText);

    public class OnDebounceEvent : UnityEvent<string> { }
  }
}

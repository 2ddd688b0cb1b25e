/*
 * Pairs a Button with an Image that shows one of several named sprites as its current state.
 * Awake, guarded by isAwake, finds the button and the icon. SetState, GetImage and GetButton call
 * Awake again, so they work even before Unity has run it. Start applies the first state if none is
 * set and forwards the button's clicks to this component's own onClick event. SetNextState cycles
 * through the states in array order and wraps at the end.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using SytaRen.Utilities.Extensions;

namespace SytaRen {

[RequireComponent(typeof(Button))]
public class ImageButton : MonoBehaviour {

  [Serializable]
  public struct NamedImage {
    public string name;
    public Sprite image;
  }

  [SerializeField]
  private Image icon = null;

  [SerializeField]
  public NamedImage[] states = null;

  private string state = null;

  /// <summary>
  /// Callers subscribe here; Start relays the underlying Button's clicks to this event.
  /// </summary>
  public Button.ButtonClickedEvent onClick = new Button.ButtonClickedEvent();

  private Button button;

  private bool isAwake = false;

  public void Awake() {
    if (!isAwake) {
      button = GetComponent<Button>();
      if (button == null) {
        button = GetComponentInChildren<Button>();
      }
      if (icon == null) {
        icon = GetComponentInChildren<Image>();
      }
      isAwake = true;
    }
  }

  public void Start() {
    if (state == null) {
      // The states array must have at least one entry, or this indexing throws.
      SetState(states[0].name);
    }
    button.onClick.AddListener(onClick.Invoke);
  }

  public void SetState(string key) {
    Awake();
    state = key;
    icon.sprite = Get(key);
  }

  public void SetNextState() {
    int curIndex = states.IndexOf(s => s.name.Equals(state));
    // The index wraps to the start: with 3 states, moving on from index 2 gives (2 + 1) % 3 = 0.
    int newIndex = (curIndex + 1) % states.Length;
    SetState(states[newIndex].name);
  }

  public string GetState() {
    return state;
  }

  public void ShowImage(bool toShow) {
    // Unlike the getters, this does not call Awake first, so it relies on the icon having already
    // been found.
    icon.gameObject.SetActive(toShow);
  }

  public Image GetImage() {
    Awake();
    return icon;
  }

  public Button GetButton() {
    Awake();
    return button;
  }

  private Sprite Get(string key) {
    // First throws if no state has the given name, so each key passed to SetState must match a
    // state's name.
    return states.First(ni => ni.name.Equals(key)).image;
  }

} // class ImageButton

} // namespace SytaRen

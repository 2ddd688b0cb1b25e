/*
 * Drives a screen header made of a back button, a title with an optional edit button, a subtitle,
 * a help toggle and a feedback box. All setup lives in Start, which isStarted guards. Every public
 * setter calls Start first, so other code can configure the header before Unity has run Start;
 * Unity's own later call then does nothing. A back click raises the OnBack event, the help button
 * toggles UI help through the injected manager, and the feedback button toggles the feedback box.
 */
using SytaRen.Screen.Controller;
using SytaRen.Services;
using SytaRen.Extensions;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen {

public class GuiTeacherHeader : MonoBehaviour {

  [Inject]
  public EventManager EventManager { private get; set; }

  [Inject]
  public UIHelpManager Help { private get; set; }

  [SerializeField]
  Button btnBack = null;

  [SerializeField]
  TMP_Text labelTitle = null;

  [SerializeField]
  Button btnEditTitle = null;

  [SerializeField]
  TMP_Text labelSubtitle = null;

  [SerializeField]
  Image btnHelp = null;

  [SerializeField]
  Image btnFeedback = null;

  [SerializeField]
  FeedbackBox feedbackBox = null;

  /// <summary>
  /// Lets Start run its body exactly once, even though both Unity and the public methods call it.
  /// </summary>
  private bool isStarted = false;

  private void Awake() {
    // Everything in Start; Start might not actually run due to lazy init.
  }

  private void Start() {
    if (!isStarted) {
      isStarted = true;
      btnBack.GetComponent<Button>().onClick.AddListener(OnBackClicked);
      btnHelp.GetComponent<Button>().onClick.AddListener(this.Help.ToggleShowUIHelp);
      btnFeedback.GetComponent<Button>().onClick.AddListener(feedbackBox.Toggle);
      feedbackBox.Hide(true);
      // The header starts with no subtitle and no back button until a screen sets them.
      SetSubtitle(null);
      DisableBack();
    }
  }

  private void Update() { }

  /// <summary>
  /// The header only reports whether the feedback box is selected.
  /// </summary>
  public bool IsSelected() {
    return feedbackBox.IsSelected();
  }

  public void ToggleBack(IScreenInfo info, bool isEnabled) {
    if (isEnabled) {
      EnableBack(info);
    } else {
      DisableBack();
    }
  }

  public void EnableBack(string text) {
    Start();
    btnBack.gameObject.SetActive(true);
    btnBack.GetComponentInChildren<TMP_Text>().SetText(text);
  }

  public void EnableBack(IScreenInfo info) {
    Start();
    btnBack.gameObject.SetActive(true);
    // Builds the caption by filling the localized "student.back" template with the previous
    // screen's localized name, so info must have a previous screen.
    btnBack.GetComponentInChildren<TMP_Text>().SetTextSafe(SmartLocalization.LanguageManager.Instance.GetTextValueFormatted("student.back", info.GetPreviousScreen().GetLocalizedName()));
  }

  public void DisableBack() {
    Start();
    btnBack.gameObject.SetActive(false);
  }

  public void SetTitle(string text) {
    Start();
    labelTitle.SetTextSafe(text);
    // Setting a plain title hides any edit button left over from an earlier SetTitle call that had
    // an edit action.
    btnEditTitle.gameObject.SetActive(false);
  }

  public void SetTitle(string text, string editText, Action onEditClicked) {
    SetTitle(text);
    btnEditTitle.GetComponentInChildren<TMP_Text>().SetTextSafe(editText);
    btnEditTitle.gameObject.SetActive(true);
    Button btn = btnEditTitle.GetComponent<Button>();
    // Clearing the listeners first means repeated calls replace the edit handler instead of
    // stacking handlers.
    btn.onClick.RemoveAllListeners();
    // onEditClicked must not be null, because taking its Invoke method group dereferences it at
    // this point.
    btn.onClick.AddListener(onEditClicked.Invoke);
  }

  public void SetSubtitle(string text) {
    Start();
    labelSubtitle.SetTextSafe(text);
  }

  private void OnBackClicked() {
    EventManager.TriggerEvent(EventManager.Event.OnBack);
  }

}

} // namespace SytaRen

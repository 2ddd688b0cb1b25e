/*
 * Steps through a list of replay highlights. Each highlight works out a time in seconds from the
 * session data, and the control passes that time to a callback to seek. It also shows the
 * highlight's title and updates the previous and next buttons. Show stores the list, the data and
 * the callback and points at the first entry without seeking; Hide clears the stored state. Start
 * is guarded so that Show can run it before Unity does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using UnityEngine;
using UnityEngine.UI;

using SytaRen.TransferModel.Session;
using static SytaRen.Screen.GuiReplay.ReplayArguments;
using TMPro;

namespace SytaRen {

public class HighlightControl : MonoBehaviour {

  [SerializeField]
  private Button btnHighlightPrev = null;

  [SerializeField]
  private Button btnHighlightNext = null;

  [SerializeField]
  private TMP_Text highlightTitle = null;

  /// <summary>
  /// The value is -1 after Reset, meaning no highlight is current; Show sets it to 0.
  /// </summary>
  private int curHighlight;
  private ISessionData data;
  private Action<float> gotoTime = null;
  private List<Highlight> highlights;
  private bool isStarted = false;

  private void Start() {
    if (!isStarted) {
      highlightTitle.color = DRASATORConstants.COLOR_BLUE_HIGHLIGHT;
      // The lambdas read curHighlight when the button is clicked, so they always step relative to
      // the highlight shown at that moment.
      btnHighlightPrev.onClick.AddListener(() => GoToHighlight(curHighlight - 1));
      btnHighlightNext.onClick.AddListener(() => GoToHighlight(curHighlight + 1));
      highlightTitle.GetComponent<Button>().onClick.AddListener(() => GoToHighlight(curHighlight));
      Reset();
      isStarted = true;
    }
  }

  private void Update() { }

  public void Show(List<Highlight> highlights, ISessionData data, Action<float> goToTime) {
    Start();
    this.gotoTime = goToTime;
    this.data = data;
    this.highlights = highlights;
    // No seek happens here, so the title and the buttons keep their old state until GoToHighlight
    // is called.
    curHighlight = 0; //start at beginning
    gameObject.SetActive(true);
  }

  public void Hide() {
    Reset();
    gameObject.SetActive(false);
  }

  public void GoToHighlight(int index) {
    // An out-of-range index or a missing list only logs a warning and leaves the state unchanged;
    // for example, with 3 highlights, index 3 or -1 is rejected.
    if ((highlights != null) && (index >= 0) && (highlights.Count > index)) {
      curHighlight = index;
      Highlight highlight = highlights[index];

      float secs = highlight.TimeSelector(data);
      gotoTime(secs);
      highlightTitle.text = highlight.Title;

      UpdateHighlightButtons();
    } else {
      Debug.LogWarningFormat("Ordered to go to invalid highlight (index={0}). Highlights?={1} Count={2}", index, highlights != null, highlights != null ? highlights.Count : -1);
    }
  }

  public Highlight GetCurrentHighlight() {
    // Returns null after Reset, because the index is then -1 and the list is null.
    return ((highlights != null) && (curHighlight >= 0) && (curHighlight < highlights.Count)) ? highlights[curHighlight] : null;
  }

  private void Reset() {
    data = null;
    highlights = null;
    curHighlight = -1;
  }

  private void UpdateHighlightButtons() {
    // Each button is both disabled and hidden when there is nowhere to step. With 3 highlights,
    // index 0 shows only Next, index 1 shows both, and index 2 shows only Prev.
    btnHighlightPrev.interactable = curHighlight > 0;
    btnHighlightNext.interactable = highlights.Count > (curHighlight + 1);

    btnHighlightPrev.gameObject.SetActive(curHighlight > 0);
    btnHighlightNext.gameObject.SetActive(highlights.Count > (curHighlight + 1));
  }

}

} // namespace SytaRen

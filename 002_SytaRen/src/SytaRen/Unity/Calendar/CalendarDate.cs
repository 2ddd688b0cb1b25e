/*
 * One clickable day cell of a calendar: callers can recolor its background, set its label from
 * text or a number, toggle bold, read the label back, and subscribe through OnClick to the Button
 * on the same object.
 */
using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Unity.Calendar {
  public class CalendarDate : MonoBehaviour {
    [SerializeField]
    private Image background = null;
    [SerializeField]
    private TMP_Text label = null;
    
    public Button.ButtonClickedEvent OnClick {
      get {
        return this.SecureComponent<Button>().onClick;
      }
    }

    public void SetColor(Color color) {
      background.color = color;
    }
    
    public void SetBold(bool isBold) {
      label.SetBold(isBold);
    }

    public void SetText(string text) {
      label.SetTextSafe(text);
    }

    public void SetText(int number) {
      SetText(number.ToString());
    }

    public string GetText() {
      return label.text;
    }
  }
}

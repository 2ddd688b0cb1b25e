/*
 * Fades the GameObject's Image in or out over half a second; fading in uses a cubic in-out ease.
 */
using DG.Tweening;
using SytaRen.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen {

public class GuiUIHelpIcon : MonoBehaviour {
  public void Show() => GetComponent<Image>().DOFadeImageIn(0.5f, Ease.InOutCubic);
  public void Hide() => GetComponent<Image>().DOFadeImageOut(0.5f);
}

} // namespace SytaRen

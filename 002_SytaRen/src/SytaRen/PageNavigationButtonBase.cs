/*
 * Abstract contract for a page navigation button: click event, hover exit, last-page flag, and
 * visibility with a gaze option.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen
{
	public abstract class PageNavigationButtonBase
			: MonoBehaviour
	{

		public abstract Button.ButtonClickedEvent onClick { get; }
		public abstract void OnHoverExit();
		public abstract void SetLast(bool value);
		public abstract void Show(bool value, bool allowGaze);
	}
}

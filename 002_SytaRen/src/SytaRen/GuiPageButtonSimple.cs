/*
 * A plain page navigation button with no hover or gaze behaviour. Clicks on the Button are
 * forwarded to its own onClick event, Show only toggles the object, and SetLast swaps the icon
 * between the normal sprite and the last-page sprite. The allowGaze argument is ignored, and
 * OnHoverExit does nothing.
 */
using SytaRen.EyeTracking;
using SytaRen.Extensions;
using SytaRen.Services;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace SytaRen
{
	[RequireComponent(typeof(Button))]
	public class GuiPageButtonSimple : PageNavigationButtonBase
	{
		[SerializeField] private Image flap = null;
		[SerializeField] private Image icon = null;
		[SerializeField] private Sprite activeSprite = null;
		[SerializeField] private Sprite lastActiveSprite = null;
		bool isLast = false;

		private Button.ButtonClickedEvent _onClick = null;
		public override Button.ButtonClickedEvent onClick { get => _onClick; }

		private Button button;

		public void Awake()
		{
			_onClick = new Button.ButtonClickedEvent();
			button = GetComponent<Button>();
			// The lambda reads _onClick when the click happens, so it invokes the event created
			// just above.
			button.onClick.AddListener(() => _onClick.Invoke());
		}

		public void Start()
		{

		}

		public override void Show(bool value, bool allowGaze)
		{
			if (value)
			{
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		public override void OnHoverExit()
		{

		}

		public override void SetLast(bool value)
		{
			isLast = value;
			icon.SetSprite(GetSprite());
		}

		private Sprite GetSprite()
		{
			return isLast ? lastActiveSprite : activeSprite;
		}
	}
}

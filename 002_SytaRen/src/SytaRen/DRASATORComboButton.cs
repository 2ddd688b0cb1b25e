/*
 * A combo option label with an optional icon and right-hand label. Start's setup runs only once,
 * guarded by isStarted, and each text and icon setter calls Start first, so setup happens even
 * when a setter runs before Unity's Start. Setup calls SetColumnWeak(0) on the parent table layout
 * if there is one, hides the icon when it is shown only on hover, and hides the right label until
 * text is set.
 */
using SytaRen.Extensions;
using TMPro;
using SytaRen.Table;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen
{
	public class DRASATORComboButton : MonoBehaviour 
	{
		[SerializeField]
		private TMP_Text label = null;
		[SerializeField]
		private Image icon = null;
		[SerializeField]
		private TMP_Text labelRight = null;
		[SerializeField]
		private bool alwaysShowIcon = true;

		private bool isStarted = false;

		void Start()
		{
			if (!isStarted)
			{
				isStarted = true;
				var tableLayout = label.GetComponentInParent<TableLayoutGroup>();
				if (tableLayout != null)
				{
					tableLayout.SetColumnWeak(0);
				}

				if (!alwaysShowIcon)
				{
					OnHover(false);
				}

				if (labelRight != null)
				{
					labelRight.gameObject.SetActive(false);
				}

			}
		}

		void Update()
		{
		}

		public Button.ButtonClickedEvent OnClick
		{
			get { return this.SecureComponent<Button>().onClick; }
		}

		public void SetText(string text)
		{
			Start();
			label.SetTextSafe(text);
		}

		public void SetTextFontStyle(FontStyles style)
		{
			Start();
			label.fontStyle = style;
		}

		public void SetTextRight(string text)
		{
			Start();
			// Null or empty text hides the right label.
			labelRight.gameObject.SetActive(!string.IsNullOrEmpty(text));
			labelRight.SetTextSafe(text);
		}

		public void SetIcon(string assetName)
		{
			Start();
			// An empty asset name clears the sprite, and OnHover then never shows the icon.
			if (!string.IsNullOrEmpty(assetName))
			{
				icon.SetSprite("Sprites/" + assetName);
			}
			else
			{
				icon.sprite = null;
			}
		}

		public void ToggleIcon(bool isOn)
		{
			icon.transform.parent.gameObject.SetActive(isOn);

			// With the icon, the label is left-aligned with a 12-unit left margin; without it, the
			// label is centred with no margin.
			if (isOn)
			{
				label.alignment = TextAlignmentOptions.CaplineLeft;
				label.margin = new Vector4(12, 0,0,0);
			}
			else
			{
				label.alignment = TextAlignmentOptions.CaplineCenter;
				label.margin = Vector4.zero;
			}
		}

		public void OnHover(bool isHover)
		{
			// The icon container toggles only in hover-only mode and only when a sprite is set.
			if (!alwaysShowIcon && icon.sprite != null)
			{
				icon.transform.parent.gameObject.SetActive(isHover);
			}
		}

		public void SetLabelMargin(Vector4 margin)
		{
			label.margin = margin;
		}

		public void SetLabelRightMargin(Vector4 margin)
		{
			labelRight.margin = margin;
		}
	}
}

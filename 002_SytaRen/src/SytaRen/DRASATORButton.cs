/*
 * Wraps the required Button with a main label and a side label shown on either the left or the
 * right. SetTextLeft and SetTextRight each show their own label and hide the other.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen
{
	[RequireComponent(typeof(Button))]
	public class DRASATORButton : MonoBehaviour
	{
		private Button button;

		[SerializeField] private TMP_Text buttonText = null;
		[SerializeField] private TMP_Text leftText = null;
		[SerializeField] private TMP_Text rightText = null;

		private void Awake()
		{
			button = GetComponent<Button>();
		}

		private void Update()
		{
		}

		public Button.ButtonClickedEvent onClick
		{
			get
			{
				// onClick may be read before Awake has run, so the Button is fetched on demand.
				if (button == null) Awake();
				return button.onClick;
			}
		}

		public void SetTextLeft(string text)
		{
			leftText.text = text;
			leftText.gameObject.SetActive(true);
			rightText.gameObject.SetActive(false);
		}

		public void SetTextRight(string text)
		{
			rightText.text = text;
			leftText.gameObject.SetActive(false);
			rightText.gameObject.SetActive(true);
		}

		public void SetTextButton(string text)
		{
			buttonText.text = text;
		}
	}
}

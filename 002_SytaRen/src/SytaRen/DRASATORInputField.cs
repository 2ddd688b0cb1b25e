/*
 * Exposes a header label and an input field so that callers can set the header text and reach the
 * field directly.
 */
using TMPro;
using UnityEngine;

namespace SytaRen
{
	public class DRASATORInputField : MonoBehaviour 
	{
		[SerializeField]
		private TMP_Text header = null;

		[SerializeField]
		protected TMP_InputField inputField = null;

		public void OnBlur()
		{

		}

		public void SetHeaderText(string text)
		{
			header.text = text;
		}

		public TMP_InputField GetInputField()
		{
			return inputField;
		}
	}
}

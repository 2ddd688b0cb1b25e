using System;
using DG.Tweening;
using SytaRen.Extensions;
using SytaRen.Screen;
using SytaRen.Services;
using SytaRen.TransferModel.User;
using SytaRen.Web;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen
{
	/// <summary>
	/// Box where the signed-in user writes feedback to the makers. Send hands the text to the
	/// server and closes the box.
	/// </summary>
	public class FeedbackBox : MonoBehaviour
	{
		private const float FADE_TIME = 0.25f;

		[SerializeField]
		private TMP_InputField input = null;

		[SerializeField]
		private Button btnSend = null;

		[Inject]
		public IServerAPI Server { private get; set; }

		[Inject]
		public ILoginManager Login { private get; set; }

		[Inject]
		public IToast Toast { private get; set; }

		private void Start()
		{
			btnSend.onClick.AddListener(Send);
		}

		public void Toggle()
		{
			if (gameObject.activeSelf)
			{
				Hide(false);
			}
			else
			{
				gameObject.SetActive(true);
				this.SecureComponent<CanvasGroup>().DOFade(1f, FADE_TIME);
			}
		}

		/// <summary>
		/// Fades the box out, or closes it at once.
		/// </summary>
		public void Hide(bool immediately)
		{
			if (immediately)
			{
				this.SecureComponent<CanvasGroup>().alpha = 0f;
				gameObject.SetActive(false);
			}
			else
			{
				this.SecureComponent<CanvasGroup>().DOFade(0f, FADE_TIME).OnComplete(() => gameObject.SetActive(false));
			}
		}

		/// <summary>
		/// True while the feedback text is being edited.
		/// </summary>
		public bool IsSelected()
		{
			return input.IsSelected();
		}

		private void Send()
		{
			if (string.IsNullOrWhiteSpace(input.text) || Login.CurrentUser == null)
			{
				return;
			}
			var feedback = new UserFeedback
			{
				UserId = Login.CurrentUser.Id,
				Timestamp = DateTimeOffset.Now,
				Text = input.text
			};
			Server.SendFeedback(feedback, (ok, status) => Toast.Show(LanguageManager.Instance.GetTextValue("loading.saved")), null);
			input.text = string.Empty;
			Hide(false);
		}
	}
}

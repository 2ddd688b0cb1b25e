/*
 * Shows a short message through a CanvasGroup fade. Show fades the group to 0.9 alpha over 0.65
 * seconds and schedules a fade-out after 3 seconds unless the message is sticky. Clicking the
 * toast hides it at once. ShowError maps request error types to localized messages. The object
 * needs a CanvasGroup component.
 */
using DG.Tweening;
using SytaRen.TransferModel.Meta;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen {
	public class Toast : MonoBehaviour, IToast {

		[SerializeField]
		private TMP_Text label = null;

		[SerializeField]
		private Button button = null;

		[SerializeField]
		private Image warningIcon = null;

		[Inject] public LanguageManager Language { private get; set; }

		/// <summary>
		/// Show calls Start by hand, and Unity may call it again later, so this flag stops the
		/// click listener from being added twice.
		/// </summary>
		private bool isStarted = false;

		private static readonly float FADE_TIME = 0.65f;
		private static readonly float TOAST_TIME = 3f;
		private static readonly float TOAST_ALPHA = 0.9f;
		private static readonly Ease FADE_EASE = Ease.InOutCubic;

		private void Awake() {
			
		}

		private void Start() {
			if(!isStarted) {
				button.onClick.AddListener(() => { Hide(true); });
				isStarted = true;
			}
		}

		private void Update() {
			
		}

		public void Show(string message, bool sticky = false) {
			if(message == null) {
				Debug.LogWarning("Not showing toast with message = null");
				return;
			}
			Start();
			label.text = message;
			warningIcon.gameObject.SetActive(sticky);
			CanvasGroup group = GetComponent<CanvasGroup>();
			// Stops any running fade, including a fade-out whose completion would otherwise
			// deactivate the newly shown toast.
			group.DOKill();
			group.DOFade(TOAST_ALPHA, FADE_TIME).SetEase(FADE_EASE);
			// Cancels any pending auto-hide so a new message gets its full display time. A
			// sticky message schedules no new auto-hide, so it stays until clicked.
			CancelInvoke();
			if (!sticky) {
				// Invoke finds the parameterless Hide by name, which fades out instead of hiding
				// at once.
				Invoke(nameof(Hide), TOAST_TIME);
			}
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Cancels any pending auto-hide first. An immediate hide zeroes alpha and deactivates now;
		/// otherwise the object is deactivated when the fade completes.
		/// </summary>
		public void Hide(bool immediately) {
			CancelInvoke();
			if(immediately) {
				GetComponent<CanvasGroup>().alpha = 0f;
				gameObject.SetActive(false);
			} else {
				GetComponent<CanvasGroup>().DOFade(0f, FADE_TIME).SetEase(FADE_EASE).OnComplete(OnHideComplete);
			}
		}
		
		/// <summary>
		/// Errors not listed use the unknown-error text, and all of them are shown as non-sticky
		/// toasts.
		/// </summary>
		public void ShowError(RequestError.ErrorType err) {
			string errKey = null;
			switch(err) {
				case RequestError.ErrorType.InvalidUserName: errKey = "wizard.user.error.username"; break;
				case RequestError.ErrorType.InvalidEmail: errKey = "wizard.user.error.email"; break;
				case RequestError.ErrorType.InvalidDisplayName: errKey = "wizard.user.error.name"; break;
				case RequestError.ErrorType.InvalidPassword: errKey = "wizard.user.error.password"; break;
				case RequestError.ErrorType.DuplicateEmail: errKey = "wizard.user.error.emailused"; break;
				default: errKey = "wizard.user.error.unknown"; break;
				}
			if (errKey != null) {
				Show(Language.GetTextValue(errKey), false);
			}
		}

		/// <summary>
		/// Parameterless overload so Invoke can call it by name for the timed fade-out.
		/// </summary>
		private void Hide() {
			Hide(false);
		}

		private void OnHideComplete() {
			gameObject.SetActive(false);
		}
	}
}

/*
 * A book tile in a book selection list. It shows the title, a localized readability number, a
 * cover image and read/continue buttons, and passes clicks on itself and its buttons on through
 * three public events. SetBookInfo stores the book and keeps cover loading as a deferred callback,
 * which runs on the next OnEnable while no cover sprite exists. The cover is fetched from the
 * server, with an animated loading icon parented to the cover until a response arrives. Hovering
 * and showing the button panel both tween the cover larger and offset its shadow, and the cover
 * stays enlarged for as long as the panel is showing.
 */
using DG.Tweening;
using SytaRen.Extensions;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Meta;
using SytaRen.Web;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace SytaRen
{
	public class BookItem : MonoBehaviour
	{
		[Inject]
		public IServerAPI Server { private get; set; }

		[SerializeField]
		private Image background = null;

		[SerializeField]
		private Image textureCover = null;

		[SerializeField]
		private TMP_Text labelStoryName = null;

		[SerializeField]
		private LayoutGroup panelButtons = null;

		[SerializeField]
		private Button buttonRead = null;

		[SerializeField]
		private Image iconRead = null;

		[SerializeField]
		private Button buttonContinue = null;

		[SerializeField]
		private TMP_Text lixNumber = null;

		public Button.ButtonClickedEvent onItemClicked = new Button.ButtonClickedEvent();
		public Button.ButtonClickedEvent onPlayClicked = new Button.ButtonClickedEvent();
		public Button.ButtonClickedEvent onContinueClicked = new Button.ButtonClickedEvent();

		private const float LARGE_SCALE = 1.2f;
		private const float SCALE_TIME = .25f;

		private System.Action setImage = null;

		private BookInfo book = null;
		private Button thisButton;

		private void Awake()
		{
			thisButton = GetComponent<Button>();
		}

		private void Start()
		{
			// Each method group binds to the event object present at Start, so assigning a new
			// event to these public fields later would not rewire the buttons.
			thisButton.onClick.AddListener(onItemClicked.Invoke);
			buttonRead.onClick.AddListener(onPlayClicked.Invoke);
			buttonContinue.onClick.AddListener(onContinueClicked.Invoke);

			SetButtonText(buttonContinue, "bookselect.button.continue");

			ShowButtons(false);
			// The panel is hidden on the line above, so this really resets the cover to scale 1
			// and the shadow to zero.
			OnHoverExit();

			if (textureCover.sprite == null)
				textureCover.SetSprite(null);
		}

		private void OnEnable()
		{
			// setImage is null until SetBookInfo has run; SetCover checks for a missing sprite
			// again before fetching.
			if (setImage != null && textureCover.sprite == null)
				setImage();
		}

		public void Reset()
		{
			textureCover.transform.localScale = Vector3.one;
			ShowButtons(false);
		}

		public BookInfo GetBookInfo()
		{
			return book;
		}

		public void SetBookInfo(BookInfo book, bool canRestart, bool canContinue)
		{
			this.book = book;
			labelStoryName.text = book.Metadata.Title;
			setImage = () => SetCover(book);
			// The book's readability value is rounded to an integer by GetLixInt and inserted into
			// the localized "bookselect.lix" format.
			lixNumber.text = SmartLocalization.LanguageManager.Instance.GetTextValueFormatted("bookselect.lix", book.GetLixInt().ToString());
			buttonContinue.gameObject.SetActive(canContinue);
			// Visibility of the read button follows canRestart, while its label and icon below
			// follow canContinue alone.
			buttonRead.gameObject.SetActive(canRestart);

			if (canContinue)
			{
				SetButtonText(buttonRead, "bookselect.button.restart");
				iconRead.sprite = Resources.Load<Sprite>("Sprites/btn_read_again");
			}
			else
			{
				SetButtonText(buttonRead, "bookselect.button.read");
				iconRead.sprite = Resources.Load<Sprite>("Sprites/btn_read");
			}
		}

		public void ShowButtons(bool value)
		{
			panelButtons.gameObject.SetActive(value);
			// The background fades linearly to fully opaque or fully transparent over the same
			// time as the cover scale tween.
			background.DOColorAlpha(value ? 1f : 0f, SCALE_TIME, Ease.Linear);
			OnHover(value);
		}

		/// <summary>
		/// Unlike the private overload, this one sets raw text with no localization lookup; true
		/// targets the read/restart button and false targets the continue button.
		/// </summary>
		public void SetButtonText(bool isRestartButton, string buttonText)
		{
			Button theButton = isRestartButton ? buttonRead : buttonContinue;
			theButton.GetComponentInChildren<TMP_Text>().text = buttonText;
		}

		public bool IsButtonShowing()
		{
			return panelButtons.gameObject.activeInHierarchy;
		}

		public void OnHoverOver()
		{
			OnHover(true);
		}

		public void OnHoverExit()
		{
			OnHover(false);
		}

		private void OnHover(bool value)
		{
			// While the panel is showing, hover exit cannot shrink the cover. For example,
			// ShowButtons(false) deactivates the panel first, so its OnHover(false) call then
			// shrinks the cover.
			if (IsButtonShowing())
				value = true;

			if (value)
			{
				textureCover.rectTransform.DOScale(LARGE_SCALE, SCALE_TIME);
				textureCover.GetComponent<Shadow>().DOShadowPos(new Vector2(8, -16), SCALE_TIME);
			}
			else
			{
				textureCover.rectTransform.DOScale(Vector3.one, SCALE_TIME);
				textureCover.GetComponent<Shadow>().DOShadowPos(Vector2.zero, SCALE_TIME);
			}
		}

		private void SetCover(BookInfo book)
		{
			if (textureCover.sprite == null)
			{
				Image loading = AnimationUtils.CreateAnimatedLoadingIcon();
				loading.transform.SetParent(textureCover.transform, false);

				// Both success and failure end in OnBookCoverResponse; on failure the sprite is
				// null, so the spinner is still removed.
				Server.GetBookCover(book.Id, (r, s) => OnBookCoverResponse(r, loading),
					(e, s) => OnBookCoverResponse(null, loading));
			}
		}

		private void OnBookCoverResponse(Sprite response, Image loadingAnimation)
		{
			// Unity's overloaded equality reports a destroyed object as null; the spinner is a
			// child of the cover, so it is destroyed together with the item.
			if (loadingAnimation == null)
				return; // Book Item has been destroyed.

			Destroy(loadingAnimation.gameObject);
			textureCover.SetSprite(response);
		}

		/// <summary>
		/// Looks up the localized text for the key and writes it into the first TMP_Text found
		/// under the button.
		/// </summary>
		private void SetButtonText(Button button, string key)
		{
			button.GetComponentInChildren<TMP_Text>().text = LanguageManager.Instance.GetTextValue(key);
		}
	}
}

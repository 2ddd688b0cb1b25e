/*
 * A page-turn button that reacts to both mouse and gaze. Hovering shows a flap and a pressed icon
 * whose alpha fades in over a set time, and a gaze held for gazeHoverTime clicks the button.
 * Update drives the fade and the gaze click. OnGazeHover refreshes lastGaze, and the hover ends
 * once no gaze arrives for gazeTimeout seconds. Clicks pass through SafeInvoke, a mouse hover
 * blocks gaze from taking over, and a page change resets the hover.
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
	public class GuiPageButton : PageNavigationButtonBase, IGazeable
	{
		[SerializeField] private Image flap = null;
		[SerializeField] private Image icon = null;
		[SerializeField] private Sprite activeSprite = null;
		[SerializeField] private Sprite pressedSprite = null;
		[SerializeField] private Sprite lastActiveSprite = null;
		[SerializeField] private Sprite lastPressedSprite = null;
		[SerializeField] private float mouseHoverTime = 0.5f;
		[SerializeField] private float gazeHoverTime = 1.5f;
		/// <summary>
		/// Seconds without a gaze sample before a gaze hover is dropped; for example, if samples
		/// stop at t=5.0, the hover ends on the first frame after t=5.2.
		/// </summary>
		private readonly float gazeTimeout = 0.2f;
		private bool allowGaze = true;
		private bool isLast = false;
		private bool hovering = false;
		private bool isGazeHover = false;
		private float deltaTime = 0;
		private System.DateTime lastGaze = System.DateTime.MinValue;
		private Button.ButtonClickedEvent _onClick = null;
		public override Button.ButtonClickedEvent onClick { get => _onClick; }

		private Button button;

		[Inject] public EventManager EventManager { private get; set; }
		[Inject] public ISessionRecorder SessionRecorder { private get; set; }

		public void Awake()
		{
			_onClick = new Button.ButtonClickedEvent();
			button = GetComponent<Button>();
			button.onClick.AddListener(SafeInvoke(_onClick));
		}

		public void Start()
		{
			EventManager.SubscribeTo(global::EventManager.Event.OnPrePageChange, OnHoverExit);
			Debug.Log($"GuiPageButton Start OnHoverExit");

			OnHoverExit();
		}

		public void Update()
		{
			if (hovering)
			{
				if (isGazeHover && TimeSinceGaze() > gazeTimeout)
				{
					Debug.Log($"GuiPageButton Update isGazeHover: {isGazeHover}");
					OnHoverModal(false, true);
				}
				else
				{
					deltaTime += Time.deltaTime;
					// Alpha grows linearly with hover time: with the 0.5 s mouse time, 0.25 s of
					// hovering gives 0.5, and clamping holds it at 1 after that.
					float alpha = deltaTime / (isGazeHover ? gazeHoverTime : mouseHoverTime);
					SetAlpha(Mathf.Clamp(alpha, 0, 1));

					if (isGazeHover && deltaTime >= gazeHoverTime)
					{
						// Resetting the timer means a continued gaze clicks again only after
						// another full gazeHoverTime.
						deltaTime = 0;
						button.onClick.Invoke();
					}
				}
			}
		}

		private double TimeSinceGaze()
		{
			return (System.DateTime.Now - lastGaze).TotalSeconds;
		}

		public void OnHoverEnter()
		{
			Debug.Log($"GuiPageButton OnHoverEnter");
			OnHoverModal(true, false);
		}

		public override void OnHoverExit()
		{
			Debug.Log($"GuiPageButton OnHoverExit");

			OnHoverModal(false, false);
		}

		public override void Show(bool value, bool allowGaze)
		{
			if (value)
			{
				this.allowGaze = allowGaze;
				gameObject.SetActive(true);
				OnHoverExit();
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		public override void SetLast(bool value)
		{
			isLast = value;
			icon.SetSprite(GetSprite(hovering));
		}

		public void OnGazeHoverStart(System.DateTime timestamp)
		{
			OnGazeHover(timestamp);
		}

		public void OnGazeHover(System.DateTime timestamp)
		{
			if (!hovering && SessionRecorder.UseEyeTracking && allowGaze)
			{
				Debug.Log($"GuiPageButton OnGazeHover");

				OnHoverModal(true, true);
			}
			// Updated on every gaze sample, even when no hover starts, so that Update can measure
			// the gap since the last one.
			lastGaze = timestamp;
		}

		public void OnGazeHoverExit()
		{

		}

		public void OnGazeFixation(Vector3 screenPoint) { }

		private UnityAction SafeInvoke(Button.ButtonClickedEvent onClick)
		{
			return delegate ()
			{
				// The button is disabled while the handlers run. Afterwards, if the top UI object
				// under the mouse is this button, the hover look is applied again.
				button.interactable = false;
				onClick.Invoke();
				button.interactable = true;
				if (gameObject == DRASATORUtils.GetTopUI(Input.mousePosition))
				{
					OnHoverEnter();
				}
			};
		}

		private void SetAlpha(float alpha)
		{
			Color color = new Color(1, 1, 1, alpha);
			flap.color = color;
			icon.color = color;
		}

		private void OnHoverModal(bool isHover, bool _isGazeHover)
		{
			Debug.Log($"GuiPageButton OnHoverModal isHover: {isHover}, _isGazeHover: {_isGazeHover}");
			if (hovering && !isGazeHover && _isGazeHover)
			{
				//flap was clicked with mouse, don't allow gaze to override
				return;
			}

			if (!hovering)
			{
				//reset flap alpha
				SetAlpha(1);
				deltaTime = 0;
			}

			hovering = isHover;
			isGazeHover = _isGazeHover;
			flap.gameObject.SetActive(isHover);

			icon.SetSprite(GetSprite(isHover));
		}

		/// <summary>
		/// Chooses among four sprites: the last-page variants when isLast is set, and the pressed
		/// variants while hovering.
		/// </summary>
		private Sprite GetSprite(bool isHover)
		{
			if (isLast)
			{
				return isHover ? lastPressedSprite : lastActiveSprite;
			}
			else
			{
				return isHover ? pressedSprite : activeSprite;
			}
		}
	}
}

/*
 * Overlay screen where the user drags two markers along the horizontal axis to give the tracker
 * position. Show places the markers from Configuration.TRACKER_POSITION or, when that is null, at
 * 0.33 and 0.67. Confirm broadcasts the sorted positions, goes back, and pushes the calibration
 * screen if a user is logged in. A missing eye tracker raises OnTrackerNotFound on show and stops
 * confirm.
 */
using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using SytaRen.EyeTracking;
using SytaRen.Screen.Transition;
using SytaRen.Services;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen {
	public class GuiTrackerPosition : GuiScreen {

		/// <summary>
		/// Optional, so Show uses a null-conditional call to hide the menu.
		/// </summary>
		[InjectOptional] public GuiMenu menu = null;

		[Inject] public Configuration Configuration { get; set; }

		[Inject] public ILoginManager Login { private get; set; }
		[Inject] public GazeHandler GazeHandler { private get; set; }

		[SerializeField]
		private TMPro.TMP_Text instructions = null;

		[SerializeField]
		private Button confirm = null,
			skip = null;

		[SerializeField]
		private TrackerPositionDragger left = null;
		[SerializeField]
		private TrackerPositionDragger right = null;

		public void Start() {

			confirm.onClick.AddListener(OnConfirmClicked);
			skip.onClick.AddListener(OnSkipClicked);

			confirm.GetComponentInChildren<TMPro.TMP_Text>().text = LanguageManager.Instance.GetTextValue("main.save");
			skip.GetComponentInChildren<TMPro.TMP_Text>().text = LanguageManager.Instance.GetTextValue("main.back");
			instructions.text = LanguageManager.Instance.GetTextValue("trackermeasure.instructions");
		}

		public override string GetScreenNameKey() {
			return "screen.trackermeasure";
		}

		/// <summary>
		/// A non-immediate hide fades out over one second and returns that duration.
		/// </summary>
		public override float Hide(bool immediately) {
			if(immediately) {
				gameObject.SetActive(false);
				return 0f;
			} else {
				this.DOFadeOut(1f);
				return 1f;
			}
		}

		public override bool IsOverlay() {
			return true;
		}

		public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens) {
			// Show goes on after raising the event, so the markers can still be placed without a
			// tracker.
			if(!GazeHandler.GetEyeTracker().HasTracker()) {
				EventManager.TriggerEvent(global::EventManager.Event.OnTrackerNotFound);
			}
			UnityDebug.LogMethod(reset);
			gameObject.SetActive(true);

			// Hide the menu
			menu?.Hide();

			// When set, the array must hold at least two values, the left and right marker
			// positions.
			if(Configuration.TRACKER_POSITION != null) {
				left.SetNormalizedX(Configuration.TRACKER_POSITION[0]);
				right.SetNormalizedX(Configuration.TRACKER_POSITION[1]);
			} else {
				left.SetNormalizedX(0.33f);
				right.SetNormalizedX(0.67f);
			}
			return 0f;
		}

		private void OnConfirmClicked() {
			if(!GazeHandler.GetEyeTracker().HasTracker()) {
				EventManager.TriggerEvent(global::EventManager.Event.OnTrackerNotFound);
				return;
			}
			// Sorting gives smaller-then-larger whichever way the markers were dragged, e.g. left
			// 0.7 and right 0.2 yield [0.2, 0.7].
			float[] positions = new[] { left.GetNormalizedX(), right.GetNormalizedX() }.OrderBy(f => f).ToArray();
			EventManager.TriggerEvent(global::EventManager.Event.OnTrackerMeasured, this, positions);

			// The back event is raised first and the calibration screen is pushed after it.
			EventManager.TriggerEvent(global::EventManager.Event.OnBack);
			if(Login.CurrentUser != null)
				EventManager.TriggerEvent(global::EventManager.Event.InvokeTransition, null, ScreenTransition.CreatePushTransition<GuiCalibration>());
		}

		private void OnSkipClicked() {
			EventManager.TriggerEvent(global::EventManager.Event.OnBack);
		}

	}
}

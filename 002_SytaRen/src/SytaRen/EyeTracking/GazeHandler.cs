using System;
using System.Collections.Generic;
using SytaRen.DI.Factories;
using SytaRen.Services;
using SytaRen.TransferModel.Session;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// Owns the eye tracker named by the configuration and hands its gaze to the program: it
	/// passes the tracker's events on, and tells the <see cref="IGazeable"/> under the gaze point
	/// that it is looked at.
	/// </summary>
	public class GazeHandler : MonoBehaviour
	{
		[Inject] public EyeTrackerFactory EyeTrackerFactory { private get; set; }
		[Inject] public Configuration Configuration { private get; set; }

		/// <summary>
		/// Raised on the main thread for every gaze sample.
		/// </summary>
		public event Action<Gaze> OnGazeReceived;

		/// <summary>
		/// Raised on the main thread with the eyes' positions in the tracking box.
		/// </summary>
		public event Action<Eye?, Eye?> OnEyesReceived;

		/// <summary>
		/// The last calibration result, which each session begun after it carries; null before
		/// the first calibration.
		/// </summary>
		public CalibrationResult CalibrationResult { get; set; }

		private IEyeTracker eyeTracker;
		private bool creating;
		private IGazeable gazed;
		private readonly List<RaycastResult> hits = new List<RaycastResult>();

		private void Start()
		{
			GetEyeTracker();
		}

		/// <summary>
		/// The tracker, made on first use from Configuration.TRACKER; null for a tracker type the
		/// factory does not know.
		/// </summary>
		public IEyeTracker GetEyeTracker()
		{
			// Making the tracker may log errors, and the error logger asks for the tracker again.
			if(eyeTracker == null && !creating)
			{
				creating = true;
				try
				{
					eyeTracker = EyeTrackerFactory.Create(Configuration.TRACKER);
				}
				finally
				{
					creating = false;
				}
				if(eyeTracker != null)
				{
					eyeTracker.OnGazeReceived += HandleGaze;
					eyeTracker.OnEyesReceived += HandleEyes;
				}
			}
			return eyeTracker;
		}

		private void HandleGaze(Gaze gaze)
		{
			OnGazeReceived?.Invoke(gaze);
			UpdateGazed(gaze);
		}

		private void HandleEyes(Eye? left, Eye? right)
		{
			OnEyesReceived?.Invoke(left, right);
		}

		/// <summary>
		/// Finds the IGazeable under the gaze point (0..1 of the screen) and tells it, and the one
		/// looked at before, what changed.
		/// </summary>
		private void UpdateGazed(Gaze gaze)
		{
			IGazeable current = null;
			var eventSystem = EventSystem.current;
			if(eventSystem != null)
			{
				var pointer = new PointerEventData(eventSystem)
				{
					position = new Vector2(gaze.Point.x * UnityEngine.Screen.width, gaze.Point.y * UnityEngine.Screen.height)
				};
				hits.Clear();
				eventSystem.RaycastAll(pointer, hits);
				foreach(var hit in hits)
				{
					current = hit.gameObject.GetComponentInParent<IGazeable>();
					if(current != null)
						break;
				}
			}

			if(current != gazed)
			{
				gazed?.OnGazeHoverExit();
				gazed = current;
				gazed?.OnGazeHoverStart(gaze.TimeStamp);
			}
			else
			{
				gazed?.OnGazeHover(gaze.TimeStamp);
			}
		}

		private void OnDestroy()
		{
			if(eyeTracker != null)
			{
				eyeTracker.OnGazeReceived -= HandleGaze;
				eyeTracker.OnEyesReceived -= HandleEyes;
				eyeTracker.Close();
				eyeTracker = null;
			}
		}
	}
}

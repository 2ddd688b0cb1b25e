/*
 * Creates the eye tracker chosen by EyeTrackerType through the container and initializes it right
 * away when it implements IInitializable.
 */
using SytaRen.EyeTracking.Tobii;
using Zenject;

namespace SytaRen.DI.Factories {
	using EyeTracking;
	using UnityEngine;

	public class EyeTrackerFactory : PlaceholderFactory<EyeTrackerType, IEyeTracker> {
		public class Custom : IFactory<EyeTrackerType, IEyeTracker> {
			[Inject]
			public DiContainer Container { private get; set; }

			public IEyeTracker Create(EyeTrackerType type) {
				IEyeTracker eyeTracker = null;
				switch(type) {
					case EyeTrackerType.Tobii:
						eyeTracker = Container.Instantiate<TobiiEyeTracker>();
						break;
					case EyeTrackerType.TobiiStreamEngine:
						eyeTracker = Container.Instantiate<TobiiStreamEngine>();
						break;
					case EyeTrackerType.NoEyeTracker:
						eyeTracker = Container.Instantiate<NoEyeTracker>();
						break;
					// An unsupported type only logs a warning, so Create returns null and callers
					// must handle that.
					default:
						Debug.LogWarningFormat("Unsupported type of Tracker defined in config.");
						break;
				}
				// Trackers made with Container.Instantiate are initialized here directly. A null
				// tracker fails this type test and is skipped.
				if(eyeTracker is IInitializable initializableEyeTracker) {
					initializableEyeTracker.Initialize();
				}
				return eyeTracker;
			}
		}
	}
}

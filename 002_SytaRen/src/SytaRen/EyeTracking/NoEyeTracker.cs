using System;

namespace SytaRen.EyeTracking
{
	/// <summary>
	/// The tracker for sessions without eye tracking: it has no device, never tracks and raises no
	/// events.
	/// </summary>
	public class NoEyeTracker : IEyeTracker
	{
		public event Action<Gaze> OnGazeReceived
		{
			add { }
			remove { }
		}

		public event Action<Eye?, Eye?> OnEyesReceived
		{
			add { }
			remove { }
		}

		public bool HasTracker()
		{
			return false;
		}

		public string GetModel()
		{
			return null;
		}

		public string GetSerialNumber()
		{
			return null;
		}

		public ICalibrationController GetCalibrationController()
		{
			return null;
		}

		public void Close()
		{
		}
	}
}

// Stand-in for the Tobii Pro SDK (plain, headless): a machine with no eye tracker attached; licences are always refused.
using System;

namespace Tobii.Research
{
	public interface IEyeTracker
	{
		string SerialNumber { get; }
		string Model { get; }

		event EventHandler<GazeDataEventArgs> GazeDataReceived;

		/// <summary>Stores a licence key on the tracker; false if refused.</summary>
		bool TryApplyLicense(byte[] licenseKey);

		DisplayArea GetDisplayArea();
	}
}

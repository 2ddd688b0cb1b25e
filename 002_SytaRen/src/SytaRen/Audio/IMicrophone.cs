using UnityEngine;

namespace SytaRen.Audio
{
    /// <summary>
    /// The calls of Unity's Microphone that the capture code makes, so a silent one can stand in.
    /// </summary>
    public interface IMicrophone
    {
        string[] devices { get; }

        void End(string deviceName);

        int GetPosition(string deviceName);

        void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq);

        AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency);

        bool IsRecording(string deviceName);

        /// <summary>
        /// False when the microphone is not to be used at all.
        /// </summary>
        bool UseMicrophone();
    }
}

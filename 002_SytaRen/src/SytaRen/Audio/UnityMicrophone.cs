/*
 * Passes each IMicrophone call straight to Unity's static Microphone API, giving the capture code
 * an interface to call instead of the static class.
 */
using UnityEngine;

namespace SytaRen.Audio
{
    public class UnityMicrophone : IMicrophone
    {
        public string[] devices
        {
            get
            {
                return Microphone.devices;
            }
        }

        public void End(string deviceName)
        {
            Microphone.End(deviceName);
        }

        public int GetPosition(string deviceName)
        {
            return Microphone.GetPosition(deviceName);
        }

        public void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            Microphone.GetDeviceCaps(deviceName, out minFreq, out maxFreq);
        }

        /// <summary>
        /// With loop set, the returned clip is overwritten from the start after lengthSec seconds,
        /// so GetPosition can wrap back below an earlier value.
        /// </summary>
        public AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            return Microphone.Start(deviceName, loop, lengthSec, frequency);
        }

        public bool IsRecording(string deviceName)
        {
            return Microphone.IsRecording(deviceName);
        }

        /// <summary>
        /// Always true, so recording is always attempted here.
        /// </summary>
        public bool UseMicrophone()
        {
            return true;
        }
    }
}

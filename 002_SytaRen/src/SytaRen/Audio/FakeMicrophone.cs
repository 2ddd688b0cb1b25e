/*
 * Implements IMicrophone without any device: it lists no devices, never records, declines
 * microphone use, ignores End and reports zero positions and frequencies. Start returns a
 * one-sample, one-channel clip at 1000 Hz.
 */
using SytaRen.Utilities;
using UnityEngine;

namespace SytaRen.Audio
{
    public class FakeMicrophone : IMicrophone
    {
        public void End(string deviceName)
        {
        }

        public int GetPosition(string deviceName)
        {
            return 0;
        }

        public void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }

        public AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            return AudioClip.Create("empty", 1, 1, 1000, false);
        }

        public bool IsRecording(string deviceName)
        {
            return false;
        }

        public bool UseMicrophone()
        {
            return false;
        }

        public string[] devices => new string[] { };
    }
}

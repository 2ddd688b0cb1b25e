using System;
using UnityEngine;

namespace SytaRen.Audio
{
    /// <summary>
    /// Records the microphone during a session.
    /// </summary>
    public interface IAudioCapture
    {
        void StartRecording();

        void StopRecording();

        /// <summary>
        /// The recording made by the last StartRecording/StopRecording, or null.
        /// </summary>
        AudioClip TryGetAudioClip();

        DateTimeOffset? GetStartTime();
    }
}

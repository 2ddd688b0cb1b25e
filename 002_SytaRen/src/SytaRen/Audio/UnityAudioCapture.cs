using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Utilities.Extensions;
using NAudio.Wave;
using SmartLocalization;
using UnityEngine;
using Zenject;

namespace SytaRen.Audio
{
    /// <summary>
    ///     Wrapper around Unity's Microphone object.
    /// </summary>
    [RequireComponent(typeof(AudioListener))]
    public class UnityAudioCapture : MonoBehaviour, IAudioCapture
    {
        // In Hz
        public static int MAX_FREQUENCY = 22050;

        /// <summary>
        /// The Unity clip loops over twice this length (240 s). Copying starts once 120 s have
        /// built up, so data is taken out before the write head laps the read position.
        /// </summary>
        private static readonly int CHUNK_LENGTH_SECONDS = 120;

        private string device = null;
        private AudioClip recordingClip = null;
        private AudioClip finalClip = null;
        private WaveInEvent NAudioRecording = null;
        /// <summary>
        /// Set by the RecordingStopped handler and acted on in Update, where the Raygun report and
        /// the toast are issued.
        /// </summary>
        private Exception NAudioRecordingException = null;

        private List<float[]> buffers;
        private List<short[]> nAudioBuffers;
        private int nAudioVolume;

        private DateTimeOffset? startTime = null;
        private DateTimeOffset? endTime = null;
        private List<Tuple<DateTime, string>> recordingEvents = null;

        private string audioRecorder = "None";

        private int clipPosition = 0;
        private bool isAwake = false;

        // No reliable way to listen for device.result from Microphone
        // so keep track when a device comes unplugged.
        private int lastDeviceCount = 0;

        /// <summary>
        /// Only set on the Unity path. At 22050 Hz it is 120 × 22050 = 2,646,000 samples.
        /// </summary>
        private int samplesTargetPerChunk;

        [Inject] private DRASATORRaygun DRASATORRaygun;

        [Inject] private IMicrophone Microphone;
        [Inject] public SytaRen.Screen.IToast Toast { private get; set; }

        private void Awake()
        {
            // StartRecording calls Awake directly, so this guard stops the lists being reallocated
            // when Unity calls it too.
            if (isAwake) return;


            recordingEvents = new List<Tuple<DateTime, string>>();
            buffers = new List<float[]>(100);
            nAudioBuffers = new List<short[]>(100);
            isAwake = true;
        }


        private void OnDestroy()
        {
            if (NAudioRecording != null)
            {
                NAudioRecording.StopRecording();
                NAudioRecording = null;
            }
        }

        /// <summary>
        /// Only does work while startTime is set. Clearing startTime ends polling, and it also
        /// turns StopRecording into a no-op, so no final clip is built.
        /// </summary>
        private void Update()
        {
            // CopyMicrophoneBuffer is super expensive, so preferably we really only
            // would call it when the buff size approaches CHUNK_SIZE or whatever.
            // Doing it right every X frames (and wasting X frames) is still faster
            // than no breaks (which take longer as the bufferSize gets larger.)

            // If we start a recording, every update ("second"), check that the
            // microphone source is still plugged in. If we lose it, end the
            // recording early (and display a warning most likely.)
            if (startTime != null)
            {
                if (NAudioRecording != null)
                {
                    if (NAudioRecordingException != null)
                    {
                        DRASATORRaygun.SendRaygun(NAudioRecordingException);
                        NAudioRecordingException = null;

                        Log("Microphone unplugged.");
                        Toast.Show(LanguageManager.Instance.GetTextValue("error.lostmicrophone"), false);

                        startTime = null;
                        endTime = null;

                        NAudioRecording.StopRecording();
                        NAudioRecording = null;
                    }

                    // On the NAudio path, samples arrive through DataAvailable, so the Unity
                    // buffer copy and the device polling are skipped.
                    return;
                }

                var deviceCount = Microphone.devices.Length;
                if (deviceCount > 0)
                {
                    CopyMicrophoneBuffer(false);
                }
                else if (lastDeviceCount > 0)
                {
                    Log("Microphone unplugged.");
                    Toast.Show(LanguageManager.Instance.GetTextValue("error.lostmicrophone"), false);

                    Microphone.End(device);
                    startTime = null;
                    endTime = null;
                }

                lastDeviceCount = deviceCount;
            }
        }

        private void CopyMicrophoneBuffer(bool lastCopy)
        {
            int position = Microphone.GetPosition(device);

            // Position hasn't changed, so there's nothing to copy.
            if (position == clipPosition)
                return;

            // The clip is a ring buffer of 240 × 22050 = 5,292,000 samples. With clipPosition
            // 5,000,000 and position 100,000, delta is 292,000 + 100,000 = 392,000.
            int delta = position > clipPosition
                ? position - clipPosition
                : recordingClip.samples - clipPosition + position;

            // Between copies, samples stay in the looping clip. The final copy ignores the
            // threshold so the remainder is not lost.
            if (lastCopy || delta > samplesTargetPerChunk)
            {
                float[] sampleBuffer = new float[delta];
                recordingClip.GetData(sampleBuffer, clipPosition);
                clipPosition = position;
                buffers.Add(sampleBuffer);
            }
        }

        public string GetLog()
        {
            // One line per logged event, formatted as time: message.
            return recordingEvents.BuildString(t => string.Format("{0}: {1}", t.Item1.ToString(UnityDebug.TIME_FORMAT), t.Item2), "\n");
        }

        public void StartRecording()
        {
            // Makes sure the lists exist even if Unity has not run Awake on this component yet.
            Awake();

            finalClip = null;
            endTime = null;
            clipPosition = 0;
            buffers.Clear();
            nAudioBuffers.Clear();
            recordingEvents.Clear();

            // When hiding, don't try to record
            if (!Microphone.UseMicrophone()) return;

            // Some people don't have a microphone plugged in. Instead of a flashing
            // vaporeon, tell the person instead.
            lastDeviceCount = Microphone.devices.Length;
            if (lastDeviceCount > 0)
            {
                // Just leave null to use the first one
                device = null;

                int minFreq;
                int maxFreq;
                Microphone.GetDeviceCaps(device, out minFreq, out maxFreq);

                /* If Unity logs errors while starting the microphone, capturing through Unity
                 * will fail, so fall back to NAudio instead. The errors Unity logs here are
                 * hidden from Raygun and only counted.
                 */
                int originalRaygunErrors = DRASATORRaygun.LogErrorCount;
                DRASATORRaygun.HideLogError = 2;
                // Looping capture at 22050 Hz into a 240 s buffer.
                recordingClip = Microphone.Start(device, true, CHUNK_LENGTH_SECONDS * 2, MAX_FREQUENCY);

                // Reset before the comparison, so errors logged after this point are reported
                // normally.
                DRASATORRaygun.HideLogError = 0;
                if (DRASATORRaygun.LogErrorCount != originalRaygunErrors)
                {
                    // The Unity clip is discarded because capture goes through NAudio from here
                    // on.
                    UnityEngine.Object.Destroy(recordingClip);

                    Log("NAudio Create!");
                    audioRecorder = "NAudio";
                    // Peak level is tracked per recording and later used for normalization.
                    nAudioVolume = 0;
                    NAudioRecording = new WaveInEvent();
                    // 16-bit mono PCM at 22050 Hz, matching the final clip created in
                    // StopRecording.
                    NAudioRecording.WaveFormat = new WaveFormat(MAX_FREQUENCY, 1);

                    NAudioRecording.DataAvailable += WaveSource_DataAvailable;
                    NAudioRecording.RecordingStopped += WaveSource_RecordingStopped;
                    NAudioRecording.StartRecording();
                }
                else
                {
                    audioRecorder = "Unity";
                    samplesTargetPerChunk = CHUNK_LENGTH_SECONDS * MAX_FREQUENCY;

                    // Block until ready
                    while (Microphone.GetPosition(device) < 1) ;
                }

                // Set for both capture paths; Update and StopRecording act only while it is
                // non-null.
                startTime = DateTimeOffset.Now;
                Log(string.Format("Audio Recording Started (startTime={0}).", startTime));
            }
            else
            {
                Log("No microphone found.");
                Toast.Show(LanguageManager.Instance.GetTextValue("error.nomicrophone"), true);
            }
        }

        public string GetAudioRecorder()
        {
            return audioRecorder;
        }

        private void WaveSource_RecordingStopped(object sender, StoppedEventArgs e)
        {
            Log("NAudio: " + e.Exception?.Message);
            NAudioRecordingException = e.Exception;
        }

        private void WaveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            // Two bytes per 16-bit sample, so 4410 bytes give 2205 samples.
            int bytesRecorded = e.BytesRecorded / 2;
            var buffer = new short[bytesRecorded];
            for (int i = 0; i < bytesRecorded; i++)
            {
                // https://stackoverflow.com/questions/31646332/decode-an-audio-stream-byte-data-array-to-sample-values-in-java
                short current = BitConverter.ToInt16(e.Buffer, i * 2);
                // The short is widened to int first, so -32768 becomes 32768 without overflow.
                var currentVolume = Mathf.Abs(current);

                if (currentVolume > nAudioVolume)
                {
                    nAudioVolume = currentVolume;
                }

                buffer[i] = current;

            }
            Log(string.Format("Audio Copied {0} samples into buffer {1}", e.BytesRecorded, nAudioBuffers.Count));
            nAudioBuffers.Add(buffer);
        }

        /// <summary>
        /// Does nothing unless a recording is running.
        /// </summary>
        public void StopRecording()
        {
            if (startTime != null)
            {
                // Stop NAudio
                if (NAudioRecording != null)
                {
                    NAudioRecording.StopRecording();
                    NAudioRecording = null;
                    endTime = DateTimeOffset.Now;
                    // Combine the arrays

                    int totalSize = nAudioBuffers.Sum(b => b.Length);

                    if (totalSize > 0)
                    {
                        finalClip = AudioClip.Create("Combined", totalSize, 1, MAX_FREQUENCY, false);

                        float minVol = float.MaxValue;
                        float maxVol = float.MinValue;
                        Log("NAudio Volume: " + nAudioVolume);
                        // Scales the loudest sample to full range. With a silent recording (peak
                        // 0) the factor is 0 and every sample becomes 0.
                        float normalizeFactor = nAudioVolume > 0 ? 1f / nAudioVolume : 0f;
                        // Quiet recordings are scaled to half range instead. With a peak of 5000
                        // the factor is 0.5 / 5000 = 0.0001, so the peak sample becomes 0.5.
                        if (nAudioVolume < 7000)
                        {
                            normalizeFactor *= 0.5f;
                        }
                        int offset = 0;
                        foreach (var buffer in nAudioBuffers)
                        {
                            float[] samples = new float[buffer.Length];
                            for (int i = 0; i < buffer.Length; i++)
                            {
                                float adjustedSample = buffer[i] * normalizeFactor;
                                samples[i] = adjustedSample;

                                if (adjustedSample < minVol)
                                {
                                    minVol = adjustedSample;
                                }
                                if (adjustedSample > maxVol)
                                {
                                    maxVol = adjustedSample;
                                }
                            }
                            // The offset counts samples of the mono clip, so it advances by each
                            // buffer's length.
                            finalClip.SetData(samples, offset);
                            offset += buffer.Length;
                        }
                        Log(string.Format("NAudio: [{0} - {1}], samples {2}", minVol, maxVol, totalSize));
                    }
                    else
                    {
                        Log(string.Format("NAudio: {0}", totalSize));
                    }
                    startTime = null;
                }
                else
                {
                    int position = Microphone.GetPosition(device);
                    Log(string.Format("About to end Recording: cur_samples={0} recording={1} buffers={2}", position, Microphone.IsRecording(device), buffers.Count + 1));
                    // Copy what is left over before we stop the microphone.
                    CopyMicrophoneBuffer(true);
                    // Stop before the composite is stitched (which is slow)
                    // Optimally the time spot where the stop button is should
                    // be the very last element of technically used audio,
                    // but Unity's math is not precise enough for that.
                    //
                    // Know that the time between the last recording and here
                    // is questionable. If it's slow, then the processing
                    // overhead of CombineClips also counts, which could be
                    // hundreds of millseconds long. So setting endTime now
                    // instead of at the end of the function.
                    endTime = DateTimeOffset.Now;
                    // Capture is stopped only after the final copy above has drained the ring
                    // buffer.
                    Microphone.End(device);
                    device = null;
                    int samples = buffers.Sum(b => b.Length);
                    // With no samples, finalClip stays null, because StartRecording already reset
                    // it.
                    if (samples > 0)
                    {
                        // The combined clip takes its channel count and rate from the Unity
                        // recording clip.
                        finalClip = AudioClip.Create("Combined", samples, recordingClip.channels, recordingClip.frequency, false);
                        var offset = 0;
                        foreach (var buffer in buffers)
                        {
                            finalClip.SetData(buffer, offset);
                            offset += buffer.Length;
                        }
                        UnityEngine.Object.Destroy(recordingClip);
                    }

                    startTime = null;
                }
            }
        }

        public DateTimeOffset? GetStartTime()
        {
            return startTime;
        }

        public DateTimeOffset? GetEndTime()
        {
            return endTime;
        }

        public AudioClip TryGetAudioClip()
        {
            return finalClip;
        }

        /// <summary>
        /// Null entries are skipped. A single clip is returned as it is, without copying. An empty
        /// or null list gives null.
        /// </summary>
        private AudioClip Combine(List<AudioClip> clips)
        {
            if (clips == null || clips.Count == 0) return null;
            else if (clips.Count == 1)
            {
                // Do not do any work
                return clips[0];
            }

            int length = 0;
            for (int i = 0; i < clips.Count; ++i)
            {
                if (clips[i] == null)
                {
                    continue;
                }
                // For non-mono clips this will probably not work, since
                // GetData returns all samples in all channels in correct
                // order?
                length += clips[i].samples * clips[i].channels;
            }


            float[] data = new float[length];
            length = 0;
            for (int i = 0; i < clips.Count; ++i)
            {
                if (clips[i] == null)
                {
                    continue;
                }

                // Should use clip.get_samples instead of clip.samples to
                // take all channels into account... but obviously only
                // works for mono (and probably stereo?) and .wav files.
                // (Need to either support other formats - eww - or drop
                // support for other clips in the future (or just suck it
                // up for now until someone complains.)
                float[] buffer = new float[clips[i].samples * clips[i].channels];
                clips[i].GetData(buffer, 0);
                buffer.CopyTo(data, length);
                length += buffer.Length;
            }

            if (length == 0)
            {
                return null;
            }
            else
            {
                // The result uses the channel count and frequency of recordingClip, not those of
                // the clips passed in.
                AudioClip clip = AudioClip.Create("Combined", length, recordingClip.channels, recordingClip.frequency, false);
                clip.SetData(data, 0);
                Log(string.Format("Created combined AudioClip from {0} clips with a total length of {1} samples.", clips.Count, length));
                return clip;
            }
        }


        /// <summary>
        /// Also kept in recordingEvents for GetLog, which requires Awake to have created the list.
        /// </summary>
        private void Log(string str)
        {
            Debug.Log(str);
            recordingEvents.Add(new Tuple<DateTime, string>(DateTime.Now, str));
        }
    }
}

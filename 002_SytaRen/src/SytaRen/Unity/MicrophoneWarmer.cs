/*
 * At startup, if microphone use is enabled, opens the microphone through IMicrophone for TIME
 * seconds and releases it again after TIME + 1 real-time seconds. Errors are counted through
 * DRASATORRaygun.LogErrorCount. If that count grows during the start call, an NAudio WaveInEvent
 * recording also opens at the same rate in mono. That recording is stopped by the same coroutine
 * or when the object is destroyed.
 */
using System.Collections;
using SytaRen.Audio;
using NAudio.Wave;
using UnityEngine;
using Zenject;

namespace SytaRen.Unity {
  public class MicrophoneWarmer : MonoBehaviour {
    const int TIME = 5;

    [Inject]
    IMicrophone Microphone;
    [Inject]
    private DRASATORRaygun DRASATORRaygun;

    AudioClip clip;
    WaveInEvent NAudioRecording;

    void Start() {
      if (Microphone.UseMicrophone()) {
        int start = DRASATORRaygun.LogErrorCount;
        // HideLogError is set to 2 only around the start call and is returned to 0 right after it.
        DRASATORRaygun.HideLogError = 2;
        clip = Microphone.Start(null, false, TIME, UnityAudioCapture.MAX_FREQUENCY);
        DRASATORRaygun.HideLogError = 0;
        if (DRASATORRaygun.LogErrorCount != start) {
          NAudioRecording = new WaveInEvent();
          NAudioRecording.WaveFormat = new WaveFormat(UnityAudioCapture.MAX_FREQUENCY, 1);
          NAudioRecording.DataAvailable += WaveSource_DataAvailable;
          NAudioRecording.RecordingStopped += WaveSource_RecordingStopped;
          NAudioRecording.StartRecording();
        }

        StartCoroutine(ForgetClip());
      }
    }

    void OnDestroy() {
      if (NAudioRecording != null) {
        NAudioRecording.StopRecording();
        NAudioRecording = null;
      }
    }

    private void WaveSource_RecordingStopped(object sender, StoppedEventArgs e) {
    }

    private void WaveSource_DataAvailable(object sender, WaveInEventArgs e) {
    }

    private IEnumerator ForgetClip() {
      // This wait uses real time, so a zero time scale does not delay the release.
      yield return new WaitForSecondsRealtime(TIME + 1);
      Destroy(clip);
      clip = null;
      if (NAudioRecording != null) {
        NAudioRecording.StopRecording();
        NAudioRecording = null;
      }
    }
  }
}

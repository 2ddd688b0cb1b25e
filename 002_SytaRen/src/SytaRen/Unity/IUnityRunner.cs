using System;
using UnityEngine;

namespace SytaRen.Unity {
  /// <summary>
  /// Runs actions on Unity's main thread; safe to call from any thread.
  /// </summary>
  public interface IUnityRunner {
    MonoBehaviour GetMono();

    void RunOnMain(Action action);

    void RunEveryUpdate(Action action);

    void RemoveTask(Action toRemove);

    void RunInSeconds(Action action, float seconds);

    void RunEverySeconds(Action toRun, float intervalSeconds);

    void RunTimesInSeconds(Action toRun, int repetitions, float duration);
  }
}

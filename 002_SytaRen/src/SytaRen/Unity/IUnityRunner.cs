using System;
using UnityEngine;

namespace SytaRen.Unity {
  /// <summary>
  /// Runs actions on Unity's main thread; safe to call from any thread.
  /// </summary>
  public interface IUnityRunner {
    MonoBehaviour GetMono();

    void RunOnMain(Action action);

    void RunInSeconds(Action action, float seconds);
  }
}

/*
 * Runs actions on Unity's main thread for code on any thread. It handles queued one-shot actions,
 * delayed actions, and actions repeated every frame or on an interval. Both collections are locked
 * because callers may add to them from other threads while Update drains them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SytaRen.Extensions;
using UnityEngine;

namespace SytaRen.Unity {
  public class UnityRunner : MonoBehaviour, IUnityRunner {
    private Queue<Tuple<Action, float>> invokeOnMainThread;
    private List<Action> invokeInUpdate;

    private void Awake() {
      invokeOnMainThread = new Queue<Tuple<Action, float>>();
      invokeInUpdate = new List<Action>();
    }

    private void Update() {
      List<Action> runNow = new List<Action>();
      // The queue is drained under the lock, but the actions run only after it is released, so
      // callers on other threads are not blocked. Actions queued in the meantime run on the next
      // frame.
      lock (invokeOnMainThread) {
        while (invokeOnMainThread.Count > 0) {
          Tuple<Action, float> actionPair = invokeOnMainThread.Dequeue();
          if (actionPair.Item2 > 0) {
            // The action has a delay, so it is run once that time has passed
            StartCoroutine(ExecuteAfterTime(actionPair.Item1, actionPair.Item2));
          } else {
            // the action needs to be run right away
            runNow.Add(actionPair.Item1);
          }
        }
      }

      foreach (Action action in runNow) {
        try {
          action();
        } catch (Exception e) {
          // A failing action is logged, and the rest of this frame's actions still run.
          Debug.LogException(e);
        }
      }

      lock (invokeInUpdate) {
        // Iterating over a copy lets an action add or remove tasks without changing the list being
        // walked.
        new List<Action>(invokeInUpdate).ForEach(a => a());
      }
    }

    public MonoBehaviour GetMono() {
      return this;
    }

    public void RunOnMain(Action action) {
      lock (invokeOnMainThread) {
        invokeOnMainThread.Enqueue(new Tuple<Action, float>(action, 0f));
      }
    }

    public void RunEveryUpdate(Action action) {
      lock (invokeInUpdate) {
        invokeInUpdate.Add(action);
      }
    }

    public void RemoveTask(Action toRemove) {
      lock (invokeInUpdate) {
        invokeInUpdate.Remove(toRemove);
      }
    }

    public void RunInSeconds(Action action, float seconds) {
      lock (invokeOnMainThread) {
        invokeOnMainThread.Enqueue(new Tuple<Action, float>(action, seconds));
      }
    }

    public void RunEverySeconds(Action toRun, float intervalSeconds) {
      Action refreshingAction = null;
      // The closure puts itself back in the queue, so toRun runs on the next Update and then every
      // intervalSeconds after that.
      refreshingAction = () => {
        toRun();
        RunInSeconds(refreshingAction, intervalSeconds);
      };

      RunOnMain(refreshingAction);
    }

    public void RunTimesInSeconds(Action toRun, int repetitions, float duration) {
      StartCoroutine(EnumRunTimesInSeconds(toRun, repetitions, duration));
    }

    private IEnumerator EnumRunTimesInSeconds(Action toRun, int repetitions, float duration) {
      // For 5 repetitions over 2 s the interval is 0.5 s, giving runs at 0, 0.5, 1, 1.5 and 2 s.
      // With one repetition the loop is skipped and toRun runs once.
      float interval = duration / (repetitions - 1);
      toRun();
      for (int i = 1; i < repetitions; i++) {
        yield return new WaitForSeconds(interval);
        toRun();
      }
    }

    private IEnumerator ExecuteAfterTime(Action action, float seconds) {
      yield return new WaitForSeconds(seconds);
      action();
    }


  }
}

/*
 * Each time the object is enabled, waits one frame and then switches overrideSorting on the
 * attached Canvas off and back on.
 */
using System.Collections;
using UnityEngine;

namespace SytaRen.Unity {
  [RequireComponent(typeof(Canvas))]
  public class UnityCanvasLayerBug : MonoBehaviour {
    void OnEnable() {
      StartCoroutine(Fix());
    }

    private void Update() {
    }

    private IEnumerator Fix() {
      yield return 0;
      GetComponent<Canvas>().overrideSorting = false;
      GetComponent<Canvas>().overrideSorting = true;
      yield return 0;
    }
  }
}

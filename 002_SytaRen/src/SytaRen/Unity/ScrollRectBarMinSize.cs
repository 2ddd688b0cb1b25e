/*
 * Keeps each present scrollbar of the ScrollRect at least minimumSizeFrac long by raising its size
 * after every scroll change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Unity {
  [RequireComponent(typeof(ScrollRect))]
  public class ScrollRectBarMinSize : MonoBehaviour {
    [SerializeField, Range(0f, 1f)]
    private float minimumSizeFrac = 0.1f;

    private ScrollRect scroll = null;

    void Awake() {
      scroll = GetComponent<ScrollRect>();
    }

    private void Start() {
      scroll.onValueChanged.AddListener(EnforceMinimumSize);
    }

    private void EnforceMinimumSize(Vector2 pos) {
      SecureSize(scroll.verticalScrollbar);
      SecureSize(scroll.horizontalScrollbar);
    }

    private void SecureSize(Scrollbar bar) {
      if (bar != null) {
        // With the default 0.1, a bar size of 0.04 becomes 0.1, while a size of 0.3 is kept.
        bar.size = Math.Max(minimumSizeFrac, bar.size);
      }
    }
  }
}

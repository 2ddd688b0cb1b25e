using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SytaRen.Screen
{
    /// <summary>
    /// The reading timer of a book read by time: it counts down from the time set, shows what is
    /// left as minutes and seconds, and raises OnComplete once when it runs out.
    /// </summary>
    public class GuiBookAlarm : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text label = null;

        /// <summary>
        /// Raised when the time has run out.
        /// </summary>
        public UnityEvent OnComplete { get; } = new UnityEvent();

        private float secondsLeft = 0f;
        private bool running = false;
        private bool ended = false;

        /// <summary>
        /// Sets the time to count down from, in seconds; the alarm stops and has not ended.
        /// </summary>
        public void SetTime(int seconds)
        {
            secondsLeft = seconds;
            running = false;
            ended = false;
            ShowTime();
        }

        public void StartTimer()
        {
            running = !ended;
        }

        public void StopTimer()
        {
            running = false;
        }

        /// <summary>
        /// True once the time set has run out.
        /// </summary>
        public bool HasEnded()
        {
            return ended;
        }

        private void Update()
        {
            if (!running)
            {
                return;
            }
            secondsLeft -= Time.deltaTime;
            if (secondsLeft <= 0f)
            {
                secondsLeft = 0f;
                running = false;
                ended = true;
                ShowTime();
                OnComplete.Invoke();
                return;
            }
            ShowTime();
        }

        private void ShowTime()
        {
            int seconds = Mathf.CeilToInt(secondsLeft);
            label.SetTextSafe($"{seconds / 60}:{seconds % 60:00}");
        }
    }
}

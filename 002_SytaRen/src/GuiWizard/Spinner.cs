using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GuiWizard
{
    /// <summary>
    /// A whole number with buttons that step it up and down, never below its minimum.
    /// </summary>
    public class Spinner : MonoBehaviour
    {
        public class SpinnerEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private TMP_Text label = null;
        [SerializeField]
        private Button buttonUp = null;
        [SerializeField]
        private Button buttonDown = null;
        [SerializeField]
        private int step = 1;

        private int value = 0;
        private int minValue = int.MinValue;

        /// <summary>
        /// Raised with the new value whenever it changes.
        /// </summary>
        public SpinnerEvent OnValueChanged { get; } = new SpinnerEvent();

        /// <summary>
        /// A value below the minimum becomes the minimum.
        /// </summary>
        public int Value
        {
            get { return value; }
            set
            {
                int newValue = Mathf.Max(minValue, value);
                label.SetTextSafe(newValue.ToString());
                if (this.value != newValue)
                {
                    this.value = newValue;
                    OnValueChanged.Invoke(newValue);
                }
            }
        }

        private void Start()
        {
            buttonUp.onClick.AddListener(() => Value += step);
            buttonDown.onClick.AddListener(() => Value -= step);
            Value = value;
        }

        public void SetMinValue(int minValue)
        {
            this.minValue = minValue;
            Value = value;
        }
    }
}

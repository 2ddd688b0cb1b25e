using System.Collections.Generic;
using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GuiWizard
{
    /// <summary>
    /// A row of options of which exactly one is chosen; Value is the chosen option's index.
    /// The options are toggles made from a prefab, one per option.
    /// </summary>
    public class Switch : MonoBehaviour
    {
        public class SwitchChangedEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private Toggle optionPrefab = null;
        [SerializeField]
        private RectTransform optionContainer = null;

        private readonly List<Toggle> options = new List<Toggle>();
        private int value = 0;

        /// <summary>
        /// Raised with the new index whenever the chosen option changes.
        /// </summary>
        public SwitchChangedEvent onSwitchChanged { get; } = new SwitchChangedEvent();

        public int Value
        {
            get { return value; }
            set
            {
                if (this.value == value)
                {
                    return;
                }
                this.value = value;
                for (int i = 0; i < options.Count; i++)
                {
                    options[i].isOn = i == value;
                }
                onSwitchChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Makes one toggle per option; the first option is chosen.
        /// </summary>
        public void SetOptionCount(int count)
        {
            options.ForEach(t => Destroy(t.gameObject));
            options.Clear();
            for (int i = 0; i < count && optionPrefab != null; i++)
            {
                int index = i;
                Toggle option = Instantiate(optionPrefab, optionContainer != null ? optionContainer : transform);
                option.isOn = i == value;
                option.onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        Value = index;
                    }
                    else if (index == Value)
                    {
                        // The chosen option cannot be turned off; another one must be chosen.
                        option.isOn = true;
                    }
                });
                options.Add(option);
            }
        }

        /// <summary>
        /// The option labels, in option order.
        /// </summary>
        public void SetTexts(string[] texts)
        {
            for (int i = 0; i < options.Count && i < texts.Length; i++)
            {
                options[i].GetComponentInChildren<TMP_Text>().SetTextSafe(texts[i]);
            }
        }
    }
}

/*
 * A Unity component for one shown word. It combines a TextMeshPro-based label, a word button and
 * an add button, the word's token and word indices, its language, and a linked list of metadata
 * keyed by type. Clicks and hovers are passed on through an injected EventManager together with
 * the word and its index. The component implements IMeasurer so measuring code can reach its
 * components and text sizes. Its nested factory creates it from a prefab resource through Zenject.
 * WordMeasure must be set before GetWordPageAreaPosition or UpdateCharacterWidths is called.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SytaRen.Extensions;
using SytaRen.TransferModel.Book;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace SytaRen
{
    /// <summary>
    /// ExecuteInEditMode makes Start run in the editor as well, so the add-button listener is also
    /// attached there.
    /// </summary>
    [ExecuteInEditMode]
    public class Word : MonoBehaviour, IMeasurer
    {
        [SerializeField]
        public Button wordButton = null;
        [SerializeField]
        Button addButton = null;
        public RectTransform HighLight { get; set; } = null;

        /// <summary>
        /// -1 marks a word without an index; HasIndex tests wordIndex against 0.
        /// </summary>
        [SerializeField]
        int tokenIndex = -1;
        [SerializeField]
        int wordIndex = -1;
        [SerializeField]
        string language = null;
        [SerializeField]
        private WordMeta wordMeta;

        private static readonly Regex rgx = new Regex("[^\\w-]|_");

        private TMP_TextMeasured _label;

        /// <summary>
        /// Removes every character that is not a letter, digit or hyphen. Each offending character
        /// removes all of its copies at once, e.g. "don't!" becomes "dont" and "well-known" stays
        /// whole. An empty input returns empty.
        /// </summary>
        public static string CleanWord(string dirty)
        {
            string clean = dirty;
            foreach (char c in dirty) {
                if (char.IsLetterOrDigit(c) || c == '-')
                    continue;

                clean = clean.Replace(c.ToString(), "");
            }
            return clean;
        }

        [Inject]
        public EventManager EventManager { private get; set; }

        public TMP_TextMeasured Label
        {
            get
            {
                // The component is looked up once and cached; Unity's null check fetches it again
                // if the cached object was destroyed.
                if (_label == null)
                {
                    _label = GetComponent<TMP_TextMeasured>();
                }

                return _label;
            }
        }

        /// <summary>
        /// Duplicate keys are allowed. Because GetMeta searches from the head, the newest value
        /// wins: adding "a" then "b" for one type returns "b".
        /// </summary>
        public void AddMeta(Type type, string value)
        {
            var next = wordMeta;
            wordMeta = new WordMeta
            {
                Key = type,
                Value = value,
                Next = next
            };
        }

        public string GetMeta(Type type)
        {
            var iter = wordMeta;
            while (iter != null)
            {
                if (iter.Key == type)
                {
                    return iter.Value;
                }
                iter = iter.Next;
            }
            return null;
        }

        /// <summary>
        /// Yields lazily, newest entry first, so changes made while iterating affect what is
        /// yielded next.
        /// </summary>
        public IEnumerable<(Type, string)> GetMetas() {
            var iter = wordMeta;
            while (iter != null) {
                yield return (iter.Key, iter.Value);
                iter = iter.Next;
            }
        }

        public bool IsBold {
            get => Label.IsBold();
            set => Label.SetBold(value);
        }
        public bool IsItalic {
            get => Label.IsItalic();
            set => Label.SetItalic(value);
        }

        public TMP_FontAsset Font {
            get => Label.font;
            set => Label.font = value;
        }
        public int FontSize {
            // The label's float size is rounded, e.g. 17.6 reads as 18.
            get => Mathf.RoundToInt(Label.fontSize);
            set => Label.fontSize = value;
        }
        public Vector2 PreferredSize {
            // Measured again from the visible raw text on each access; nothing is cached.
            get => Label.GetPreferredValuesOptimizedForNonAutoSize(GetRawText());
        }
        public WordMeasure WordMeasure { get; set; }

        void Start()
        {
            addButton.onClick.AddListener(OnAddClicked);
        }

        /// <summary>
        /// A color given here goes through InitColor, which does not record a previous color, so
        /// the first later SetColor records this one.
        /// </summary>
        public void Initialize(string labelText, string language, int tokenIndex, int index, Color? color = null)
        {
            SetText(labelText, language);
            SetIndex(tokenIndex, index);
            if (color != null)
                InitColor(color.Value);
            name = "Word " + labelText + " (" + language + ")";
        }

        public void SetFont(string fontName)
        {
            Label.SetFontResource(fontName);
        }

        public void SetIndex(int tokenIndex, int wordIndex)
        {
            this.tokenIndex = tokenIndex;
            this.wordIndex = wordIndex;
            // The word-button listener is attached here rather than in Start, so clicks report
            // whatever index this call set.
            wordButton.onClick.AddListener(OnWordClicked);
        }
        public int GetTokenIndex() => tokenIndex;
        public int GetIndex() => wordIndex;
        public bool HasIndex() => GetIndex() >= 0;

        public int GetCharacterIndex(Vector2 screenPos)
        {
            // Passes no camera and looks only at visible characters.
            return TMP_TextUtilities.FindNearestCharacter(Label, screenPos, null, true);
        }

        public LibraryExtensions.SimpleTextMeasure MeasureText(string str) {
            return Label.MeasureText(str, true);
        }

        public string GetText()
        {
            return CleanWord(Label.GetVisibleText());
        }
        public string GetLanguage() => language;

        public string GetRawText()
        {
            return Label.GetVisibleText();
        }

        void InitColor (Color color)
        {
            SetColorInternal(color, true);
        }

        public void SetColor(Color color)
        {
            SetColorInternal(color, false);
        }

        /// <summary>
        /// The first SetColor saves the label's color and later calls keep that saved value.
        /// RevertColor restores it and clears it, so the next SetColor saves again.
        /// </summary>
        Color? previousColor = null;
        void SetColorInternal (Color color, bool ignorePrevious)
        {
            if (!previousColor.HasValue && !ignorePrevious) {
                previousColor = Label.color;
            }
            Label.color = color;
        }
        public void RevertColor()
        {
            if (previousColor.HasValue) {
                Label.color = previousColor.Value;
                previousColor = null;
            }
        }

        public void ToggleAdd(bool isOn)
        {
            addButton.gameObject.SetActive(isOn);
        }

        void SetText(string labelText, string language)
        {
            Label.text = labelText;
            this.language = language;
        }

        public override string ToString()
        {
            return $"Word[text={GetText()} raw={GetRawText()} index={GetIndex()}]";
        }

        public void OnHoverReceived(bool isHover)
        {
            EventManager.TriggerEvent(global::EventManager.Event.OnWordHover, this, isHover);
        }

        void OnWordClicked()
        {
            EventManager.TriggerEvent(global::EventManager.Event.OnWordClicked, this, GetIndex());
        }

        void OnAddClicked()
        {
            EventManager.TriggerEvent(global::EventManager.Event.OnWordAddClicked, this, GetIndex());
        }

        T IMeasurer.SecureComponent<T>() {
            return this.SecureComponent<T>();
        }

        /// <summary>
        /// Fills in character widths first, then builds a rect from the anchored position and the
        /// rect size. It narrows that rect with the label's left (x) and right (z) margins through
        /// WordMeasure's clean offset and width.
        /// </summary>
        public Rect GetWordPageAreaPosition () {
            UpdateCharacterWidths();

            var rectTransform = GetComponent<RectTransform>();
            var pos = rectTransform.anchoredPosition;

            var rect = new Rect(pos.x, pos.y, rectTransform.rect.width, rectTransform.rect.height);
            rect.x += WordMeasure.GetCleanOffset(Label.margin.x);
            rect.width = WordMeasure.GetCleanWidth(Label.margin.x, Label.margin.z);
            return rect;
        }

        public void UpdateCharacterWidths() {
            var lab = Label;
            // Measures only when widths are missing or empty. The preferred-values call runs first
            // for its side effect, and its result is discarded before the sizes are read.
            if (WordMeasure.CharacterWidths == null || WordMeasure.CharacterWidths.Count == 0) {
                lab.GetPreferredValuesOptimizedForNonAutoSize(WordMeasure.WordRaw);
                WordMeasure.CharacterWidths = lab.GetSizesAfterCalculatingPreferred(WordMeasure.WordRaw);
            }
        }

        public class OnWordHoverEvent : UnityEvent<bool> { }

        public class Factory : PlaceholderFactory<Word>
        {
            public class Custom : IFactory<Word>, IFactory<IMeasurer>
            {
                [Inject]
                public DiContainer Container { get; set; }

                public Word Create()
                {
                    // Creates the prefab from Resources through the container, so the injected
                    // members such as EventManager are filled in.
                    return Container.InstantiatePrefabResourceForComponent<Word>("Instantiate/General/BookWord");
                }

                /// <summary>
                /// Serves IMeasurer requests with the same Word creation.
                /// </summary>
                IMeasurer IFactory<IMeasurer>.Create()
                {
                    return Create();
                }
            }
        }
    }
}

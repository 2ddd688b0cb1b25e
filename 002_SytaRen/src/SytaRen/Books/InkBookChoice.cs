/*
 * Holds the data for an Ink choice point. InkBookChoiceSelect groups the options under an id, with
 * an optional image key and the chosen index stored as a string. InkBookChoice holds one option's
 * index, raw text and text tokens. Selections are matched by comparing those index strings for
 * equality.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace SytaRen.Books
{
    public class InkBookChoiceSelect
    {
        public string Id { get; private set; }
        public List<InkBookChoice> Choices { get; private set; }
        [CanBeNull]
        public string ImageKey { get; private set; }
        [CanBeNull]
        public string SelectedIndex { get; private set; }

        public InkBookChoiceSelect(string id, List<InkBookChoice> choices, [CanBeNull] string imageKey, string selectedIndex = null)
        {
            Id = id;
            Choices = choices;
            ImageKey = imageKey;
            SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Creates a select with no options and no image key, as InkBookBase returns for unknown
        /// ids.
        /// </summary>
        public InkBookChoiceSelect(string id, string selectedIndex = null) :
            this(id, new List<InkBookChoice>(), null, selectedIndex)
        { }

        public void SelectItem(string index)
        {
            // Only an index already present among the options is accepted, so a select with no
            // options rejects every index.
            if (!Choices.Select(i => i.Index).Contains(index))
            {
                throw new System.Exception("Can't select index. Index does not exists: " + index);
            }
            SelectedIndex = index;
        }
        [CanBeNull]
        public InkBookChoice GetSelectedItem()
        {
            // Returns null when nothing is selected or when no option's index matches.
            return Choices.FirstOrDefault(i => i.Index == SelectedIndex);
        }
    }

    public class InkBookChoice
    {
        public string Index { get; private set; }
        public string Text { get; private set; }
        public List<string> TextTokens { get; private set; }

        public InkBookChoice(string index, string text, List<string> textTokens)
        {
            Index = index;
            Text = text;
            TextTokens = textTokens;
        }
    }
}

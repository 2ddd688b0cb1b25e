/*
 * Turns an Ink story into the reader's token stream, with choice points. Each GetChapterTokens
 * call continues the story until it stops, then tokenizes and appends the new text. If the story
 * is waiting on choices, it registers an InkBookChoiceSelect under the next sequential id and
 * appends a choice token for it. MakeChoice advances the story, so the next GetChapterTokens call
 * continues past that choice. SetInitialChoices turns on replay mode, in which choice points with
 * matching saved ids are chosen automatically and GetChapterTokens calls itself until a pass
 * yields no new text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.EventValues;
using SytaRen.Utilities.BBCode;
using SytaRen.Utilities.Ejrbook;
using SytaRen.Utilities.Extensions;
using PridaVia.Enum;
using Ink.Runtime;
using JetBrains.Annotations;

namespace SytaRen.Books
{
    public abstract class InkBookBase : Book, IChoiceResolver
    {
        /// <summary>
        /// Story stays null until SetStory runs, and every story method here depends on it.
        /// </summary>
        protected Story Story { get; private set; }
        /// <summary>
        /// This is false only during a replay started by SetInitialChoices, and it becomes true
        /// again once a pass yields no new tokens.
        /// </summary>
        private bool IsChoicesInitialized { get; set; }
        private MakeChoiceEventValue[] InitialChoices { get; set; }
        private const string ImageKeyPrefix = "choice_image_";

        private readonly string TokenBreak = DrasatorBookUtils.TOKEN_BREAK;

        /// <summary>
        /// Keys are choiceCounter values as strings, "0", "1", and so on, assigned in the order the
        /// choice points are reached.
        /// </summary>
        private Dictionary<string, InkBookChoiceSelect> choiceCache;
        private int choiceCounter;

        /// <summary>
        /// Tokens accumulate across calls. Each call returns the whole list so far, as the same
        /// instance, so callers see later additions.
        /// </summary>
        private List<string> tokens = new List<string>();

        protected InkBookBase(BookInfo info) : base(info)
        {
            choiceCounter = 0;
            choiceCache = new Dictionary<string, InkBookChoiceSelect>();

            // The end check is now the custom one, which Book already wired to IsEnd, and pages
            // load one at a time.
            LoadOptions.EndCondition = BookEndCondition.CustomCondition;
            LoadOptions.PreloadNextPage = false;
            IsChoicesInitialized = true;
            InitialChoices = Array.Empty<MakeChoiceEventValue>();
        }

        protected void SetStory(String content)
        {
            Story = new Story(content);
        }

        public override IEnumerable<string> GetChapterTokens(Int32 fromIndex, Int32 toIndex)
        {
            var newText = GetNewText();
            var newTokens = DrasatorBookUtils.StringToTokens(newText).ToList();
            
            if (newTokens.Count > 0)
            {
                tokens.AddRange(newTokens);
            }
            
            // Replay finishes on the first pass that adds no text.
            if (newTokens.Count <= 0 && !IsChoicesInitialized)
            {
                IsChoicesInitialized = true;
            }
            
            // A choice point is registered only when this pass produced new text. Example: the
            // story stops with three options, so id "0" is created and its choice token is
            // appended. If InitialChoices holds ChoiceId "0" with SelectedIndex "2", option 2 is
            // chosen immediately.
            if (newTokens.Count > 0 && IsAnyChoice())
            {
                var choiceSelect = LoadCurrentChoices(GetChoiceSettings(newTokens));
                tokens.Add(DrasatorBookUtils.GetChoiceToken(choiceSelect.Id));
            }
            

            UnityEngine.Debug.Log(
                $"GetChapterTokens IsChoicesInitialized: {IsChoicesInitialized} \n newTokens: {string.Join(", ", newTokens)} \n tokens: {string.Join(", ", tokens)}");

            // During replay, each pass recurses, once per replayed choice, until no new text
            // appears.
            return IsChoicesInitialized ? tokens : GetChapterTokens(fromIndex, toIndex);
        }

        private string GetNewText()
        {
            var newText = "";
            while (Story.canContinue)
            {
                var text = Story.Continue().Trim();
                // Consecutive lines are joined with TokenBreak unless the line is itself a
                // TokenBreak. The first line gets no separator. Example: lines "A" and "B" produce
                // "A", then TokenBreak, then "B".
                if (!String.IsNullOrEmpty(newText) && text != TokenBreak)
                {
                    newText += TokenBreak;
                }
                newText += text;
            }

            return newText;
        }

        public override int GetChapterCount()
        {
            return 1;
        }

        public override int GetFirstRealChapter()
        {
            return 0;
        }

        public override int GetLastRealChapter()
        {
            return 0;
        }

        public override IChoiceResolver GetChoiceResolver()
        {
            return this;
        }

        public override bool IsEnd()
        {
            UnityEngine.Debug.Log($"InkBook.IsEnd: {!Story.canContinue && Story.currentChoices.Count == 0}");
            // The story has ended when it can neither continue nor offer any choices.
            return !Story.canContinue && Story.currentChoices.Count == 0;
        }

        private Boolean IsAnyChoice()
        {
            return Story.currentChoices.Count > 0;
        }
        
        private ChoiceSettings GetChoiceSettings(List<string> newTokens)
        {
            var settings = new ChoiceSettings();
            // Each token is parsed as BB code. The last open "choice-img" tag with a non-empty
            // value supplies the image key.
            foreach (var token in newTokens.Select(BBToken.Parse))
            {
                switch (token?.Name)
                {
                    case "choice-img" when !token.IsClosed && !String.IsNullOrEmpty(token.Value):
                        settings.ImageKey = token.Value;
                        break;
                }
            }
            return settings;
        }
        
        private InkBookChoiceSelect LoadCurrentChoices(ChoiceSettings settings)
        {
            // The only caller checks IsAnyChoice first, so the null branch is not reached from
            // GetChapterTokens.
            if(!IsAnyChoice()) return null;
            var id = choiceCounter.ToString();
            // A saved selection is matched by ChoiceId equal to this point's counter id, and its
            // SelectedIndex string is kept.
            var selectedChoice = InitialChoices.FirstOrDefault(i => i.ChoiceId == id)?.SelectedIndex;
            var selector = new InkBookChoiceSelect(id, GetInkBookChoices(), settings.ImageKey, selectedChoice);

            UnityEngine.Debug.Log($"Story.currentChoices: {string.Join(", ", Story.currentChoices.Select(i => i.text))}");
            // Add throws on a duplicate key. The counter increments after each registration, so
            // ids stay unique.
            choiceCache.Add(choiceCounter.ToString(), selector);
            
            // The saved index has already been passed to the selector's constructor, so only the
            // story needs advancing here.
            if(!string.IsNullOrEmpty(selectedChoice)) MakeChoiceInternal(id, selectedChoice);
            
            choiceCounter++;
            
            return selector;
        }

        private List<InkBookChoice> GetInkBookChoices()
        {
            var choices = Story.currentChoices;
            return choices.Select(i =>
            {
                var text = i.text;
                var textTokens = DrasatorBookUtils.StringToTokens(text).ToList();
                // Each option's Index is the Ink choice index as a string, which MakeChoice later
                // parses back to an integer.
                return new InkBookChoice(i.index.ToString(), text, textTokens);
            }).ToList();
        }

        public void SetInitialChoices(MakeChoiceEventValue[] initialChoices)
        {
            // An empty array leaves normal mode untouched. This must run before the first
            // GetChapterTokens call for the replay to start from the beginning.
            if (initialChoices.Length == 0) return;
            IsChoicesInitialized = false;
            InitialChoices = initialChoices;
        }

        public InkBookChoiceSelect GetChoices(string id)
        {
            // An empty or unknown id returns a new select with id "-1" and no choices, which is
            // not cached. Calling SelectItem on it always throws.
            if (string.IsNullOrEmpty(id) || !choiceCache.TryGetValue(id, out var val)) return new InkBookChoiceSelect((-1).ToString());
            return val;
        }

        [CanBeNull]
        private string GetChoiceImage(string id)
        {
            // Reads the story variable named "choice_image_" plus the id. The string cast throws
            // if that variable holds a non-string value.
            return (string) Story.variablesState[ImageKeyPrefix + id];
        }

        public void MakeChoice(string id, string index)
        {
            // The story advances before the cache records the selection. If SelectItem then
            // throws, the story has already moved on.
            MakeChoiceInternal(id, index);
            UpdateCache(id, index);
        }

        private void MakeChoiceInternal(string id, string index)
        {
            // An index that is not an integer is logged and then thrown as an Exception.
            if (int.TryParse(index, out var choiceNumber))
            {
                MakeChoiceInternal(id, choiceNumber);
            }
            else {
                var error = $"Error parsing {index} to Int. Can't make choice!";
                UnityEngine.Debug.LogError(error);
                throw new Exception(error);
            }
        }
        
        private void MakeChoiceInternal(string id, int index)
        {
            UnityEngine.Debug.Log($"MakeChoice {index}");
            // The index refers to the story's current choice list.
            Story.ChooseChoiceIndex(index);
        }

        private void UpdateCache(string id, string index)
        {
            var cache = GetChoices(id);
            cache.SelectItem(index);
        }
        
        /// <summary>
        /// This always reports true.
        /// </summary>
        public bool IsInteractable => true;
    }

    /// <summary>
    /// Carries the image key found in a choice point's text tokens, which stays null when no
    /// choice-img tag is present.
    /// </summary>
    public class ChoiceSettings
    {
        public string ImageKey { get; set;}
    }
}

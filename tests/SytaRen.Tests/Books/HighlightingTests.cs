/*
 * Checks that the word highlight engine, once loaded with named highlighting sets, answers lookups
 * for the set named after SignLanguageHelp, and that SignLanguageHelp marks matched words. A
 * phrase is found across consecutive page words regardless of letter case. The longest phrase
 * wins, and a phrase cut off by the page edge is skipped. The help then gives each word of a
 * phrase a video link and a background.
 */
using System.Collections.Generic;
using System.Linq;
using SytaRen.Help;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Highlighting;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SytaRen.Tests.Books
{
    [Collection("EngineLoop")]
    public class HighlightingTests
    {
        private static List<WordMeasure> Words(params string[] words)
        {
            // Each word gets the same number as its WordIndex and TokenIndex, so a list position
            // is also the index the lookups take.
            return words.Select((w, i) => new WordMeasure { Word = w, WordRaw = w, WordIndex = i, TokenIndex = i }).ToList();
        }

        private static IWordHighlightSet SignLanguageSet(params HighlightSequence[] sequences)
        {
            var engine = new WordHighlightEngine();
            // The unrelated "Other" set is loaded too, so the lookup has to pick the set by its
            // name.
            engine.UpdateHighlights(new List<HighLightingSet>
            {
                new HighLightingSet { SetName = "Other", Sequences = new List<HighlightSequence>() },
                new HighLightingSet { SetName = nameof(SignLanguageHelp), Sequences = sequences.ToList() }
            });
            return engine.GetHighlightLookup<SignLanguageHelp>();
        }

        private static HighlightSequence Sequence(string key, params string[] words)
        {
            return new HighlightSequence { key = key, words = words.ToList() };
        }

        [Fact]
        public void WordHighlightSet_FindsAPhraseAmongThePageWords()
        {
            var set = SignLanguageSet(Sequence("good-morning", "good", "morning"), Sequence("sun", "sun"));
            var page = Words("A", "Good", "morning", "to", "the", "sun");

            // "Good" at index 1 matches "good", so letter case is ignored. Both words of the
            // phrase answer the whole phrase key, while "A" and "to" answer (false, null).
            Assert.Equal((false, (string)null), set.ShouldHighlight(page, 0));
            Assert.Equal((true, "good-morning"), set.ShouldHighlight(page, 1));
            Assert.Equal((true, "good-morning"), set.ShouldHighlight(page, 2));
            Assert.Equal((false, (string)null), set.ShouldHighlight(page, 3));
            Assert.Equal((true, "sun"), set.ShouldHighlight(page, 5));
        }

        [Fact]
        public void WordHighlightSet_PrefersTheLongestPhrase_AndSkipsPhrasesCutByThePageEdge()
        {
            var set = SignLanguageSet(Sequence("morning", "morning"), Sequence("good-morning-all", "good", "morning", "all"));

            // All three words are on the page, so index 1 belongs to the three-word phrase rather
            // than the one-word "morning".
            Assert.Equal((true, "good-morning-all"), set.ShouldHighlight(Words("good", "morning", "all"), 1));
            // Without "all" after it, or "good" before it (next line), the long phrase cannot be
            // completed, so the single word "morning" is chosen.
            Assert.Equal((true, "morning"), set.ShouldHighlight(Words("good", "morning"), 1));
            Assert.Equal((true, "morning"), set.ShouldHighlight(Words("morning", "all"), 0));
        }

        [Fact]
        public void SignLanguageHelp_MarksAPhraseWord_WithItsVideoAndABackground()
        {
            var engine = new WordHighlightEngine();
            engine.UpdateHighlights(new List<HighLightingSet>
            {
                new HighLightingSet { SetName = nameof(SignLanguageHelp), Sequences = new List<HighlightSequence> { Sequence("good-morning", "good", "morning") } }
            });
            IWordHighlighter help = new SignLanguageHelp { WordHighlightEngine = engine, WordHighlighter = ScriptableObject.CreateInstance<BookWordHighlighter>() };
            var page = new GameObject("Page").AddComponent<RectTransform>();
            Word Shown(string name)
            {
                var wordObject = new GameObject(name);
                // Each shown word sits under the page, and the assertions expect its highlight
                // background to be placed under that same parent.
                wordObject.AddComponent<TMP_TextMeasured>();
                wordObject.transform.SetParent(page, false);
                return wordObject.AddComponent<Word>();
            }
            var words = Words("Good", "morning", "fox");
            var morning = Shown("morning");
            var fox = Shown("fox");

            help.HighLightWord(words, 1, morning, words[1].Rect);
            help.HighLightWord(words, 2, fox, words[2].Rect);

            // The link ends in the phrase key. "fox" matches no phrase, so it gets neither a link
            // nor a background.
            Assert.Equal("https://videolexicon.example/video/good-morning.mp4", morning.GetMeta(typeof(SignLanguageHelp)));
            Assert.NotNull(morning.HighLight);
            Assert.Same(page, morning.HighLight.parent);
            Assert.Equal(new Color(1f, 1f, 0.6f), morning.HighLight.GetComponent<Image>().color);
            Assert.Null(fox.GetMeta(typeof(SignLanguageHelp)));
            Assert.Null(fox.HighLight);

            // Sets loaded again later are the ones the help reads.
            engine.UpdateHighlights(new List<HighLightingSet>
            {
                new HighLightingSet { SetName = nameof(SignLanguageHelp), Sequences = new List<HighlightSequence> { Sequence("fox", "fox") } }
            });
            // The same help, with nothing rebuilt, now finds "fox" in the newly loaded set.
            help.HighLightWord(words, 2, fox, words[2].Rect);
            Assert.Equal("https://videolexicon.example/video/fox.mp4", fox.GetMeta(typeof(SignLanguageHelp)));
        }
    }
}

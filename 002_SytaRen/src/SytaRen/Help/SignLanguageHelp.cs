/*
 * Marks words that belong to a known sign-language sequence. It fetches its highlight set from the
 * engine under its own class name, asks that set about each word, and for a match stores a video
 * address built from the returned key as word metadata and paints a pale background. The help
 * reports itself as visual and can only run when the Word help is enabled.
 */
using System.Linq;
using SytaRen.TransferModel.Basic;
using UnityEngine;
using Zenject;

namespace SytaRen.Help
{
    public class SignLanguageHelp : ReadingHelp, IWordHighlighter, IInitializable
    {
        public static byte ID = 5;
        private IWordHighlightSet signLanguageHighlightSet;

        [Inject]
        public IWordHighlightEngine WordHighlightEngine { get; set; }

        [Inject]
        public IBookWordHighlighter WordHighlighter { get; set; }

        public void Initialize()
        {
            // The set is found by the simple class name, so the engine needs a set named exactly
            // SignLanguageHelp; otherwise this stays null.
            signLanguageHighlightSet = WordHighlightEngine.GetHighlightLookup<SignLanguageHelp>();
        }

        public override SytaRen.TransferModel.Planning.ReadingHelpType GetHelpType()
        {
            return SytaRen.TransferModel.Planning.ReadingHelpType.SignLanguage;
        }

        public override string GetName()
        {
            return "readinghelp.signlanguage";
        }

        public override string GetSpriteName()
        {
            return "dwellhelp_noun_sign_language_661703";
        }

        public override bool IsVisual()
        {
            return true;
        }

        public override bool DependencySatisfied(System.Collections.Generic.IEnumerable<SytaRen.TransferModel.Planning.ReadingHelpType> enabledIds)
        {
            // Sign-language highlighting depends on the Word reading help.
            return enabledIds.Contains(SytaRen.TransferModel.Planning.ReadingHelpType.Word);
        }

        public override System.Collections.Generic.IEnumerable<SytaRen.TransferModel.Planning.ReadingHelpType> ToBeSatisfied(System.Collections.Generic.IEnumerable<SytaRen.TransferModel.Planning.ReadingHelpType> enabledIds)
        {
            // Gives no missing dependency when Word is enabled, and otherwise the one it needs:
            // Word.
            return DependencySatisfied(enabledIds) ? new SytaRen.TransferModel.Planning.ReadingHelpType[0] : new[] { SytaRen.TransferModel.Planning.ReadingHelpType.Word };
        }

        void IWordHighlighter.HighLightWord(System.Collections.Generic.List<SytaRen.TransferModel.Book.WordMeasure> wordList, int index, Word word, JsonRect rect)
        {
            // Sets may load or be replaced after Initialize ran, so the lookup is made again for
            // each word. With no set, nothing is highlighted.
            Initialize();
            if (signLanguageHighlightSet == null)
                return;

            (var highlight, string videoName) = signLanguageHighlightSet.ShouldHighlight(wordList, index);
            if (highlight)
            {
                // The metadata is keyed by this type, and the video file name is the key from the
                // matched sequence.
                word.AddMeta(typeof(SignLanguageHelp), "https://videolexicon.example/video/" + videoName + ".mp4");
                // The colour (1, 1, 0.6) is a pale yellow drawn behind the word inside the given
                // rect.
                WordHighlighter.SetBackgroundColor(word, new Color(1f, 1f, 0.6f), rect);
            }
        }
    }
}

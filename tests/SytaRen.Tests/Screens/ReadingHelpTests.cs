/*
 * Checks the reading helps end to end on a ReadingScene. It checks that the help factory makes one
 * help per help type, and that a word with a definition highlight is marked and shows its
 * definition when clicked. It also checks that the audio help colours each letter sound frame by
 * frame while the session records it. Each test gets its own scene through the instance field, and
 * Read starts a one-page book with only the listed helps allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PridaVia.Enum;
using SytaRen.Audio;
using SytaRen.Books;
using SytaRen.Help;
using SytaRen.Screen;
using SytaRen.Tests.Books;
using SytaRen.Tests.EyeTrackingAudio;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Highlighting;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Session;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// The scene resets and steps a shared engine loop, so the tests of this collection are run one
    /// after another rather than in parallel.
    /// </summary>
    [Collection("EngineLoop")]
    public class ReadingHelpTests
    {
        private readonly ReadingScene scene = new ReadingScene();

        private GuiBook Read(string content, params ReadingHelpType[] allowedHelp)
        {
            var book = new DrasatorThinBook(content, BookFiles.Info(BookReadingFormat.Drasator), null);
            return scene.Read(new GuiBook.BookStartArgs
            {
                BookInfo = book.Info,
                Book = book,
                ImageResolver = book,
                DisplayMode = GuiBook.DisplayMode.Read,
                ReadingSettings = new ReadingSettings { EndRule = ReadingSettings.TerminationRule.BySelection, AllowedHelp = allowedHelp.ToList() },
                StartPage = 1
            });
        }

        [Fact]
        public void EveryHelpTypeHasItsHelp_NumberedAsItsId()
        {
            // CreateAll is expected to yield the helps in the enum's declared order, leaving out
            // its first value.
            var helps = scene.Container.Resolve<ReadingHelpFactory>().CreateAll().ToList();

            // Sign language needs the Word help, which the help selector must be able to tick.
            Assert.Equal(Enum.GetValues(typeof(ReadingHelpType)).Cast<ReadingHelpType>().Skip(1), helps.Select(h => h.GetHelpType()));
            // The numeric value of each of these help types must equal the ID constant of its help
            // class.
            Assert.Equal(SyllablesHelp.ID, (int)helps.OfType<SyllablesHelp>().Single().GetHelpType());
            Assert.Equal(SignLanguageHelp.ID, (int)helps.OfType<SignLanguageHelp>().Single().GetHelpType());
        }

        [Fact]
        public void AClickedWordWithADefinitionIsMarked_AndShownAsItsDefinition()
        {
            // The highlights are set before the book is read, because pages call the word
            // highlighters while they load. The sequence key is the text the help later shows for
            // "puppy".
            scene.Container.Resolve<IWordHighlightEngine>().UpdateHighlights(new List<HighLightingSet>
            {
                new HighLightingSet { SetName = nameof(DefinitionsHelp), Sequences = new List<HighlightSequence> { new HighlightSequence { key = "a young dog", words = new List<string> { "puppy" } } } }
            });
            var book = Read("The puppy sleeps.", ReadingHelpType.Word, ReadingHelpType.Definitions);

            // Word 0 ("The") is in no sequence; word 1 ("puppy") is.
            Assert.Null(book.GetWord(0).HighLight);
            Assert.NotNull(book.GetWord(1).HighLight);
            // The click event carries the word index as its argument.
            scene.Events.TriggerEvent(EventManager.Event.OnWordClicked, null, 1);

            Assert.Equal("a young dog", book.GetHelpWord().Label.text);
        }

        [Fact]
        public void TheAudioHelpPlaysTheLetterSounds_ColouringEach_AndTheSessionRecordsIt()
        {
            // The server answers the letter sounds of "fox" from this entry.
            scene.LetterSounds["fox"] = "f|o|x";
            var book = Read("A fox sleeps.", ReadingHelpType.Audio);
            var coloured = new List<string>();

            scene.Events.TriggerEvent(EventManager.Event.OnWordClicked, null, 1);
            for (int frame = 0; frame < 5; frame++)
            {
                // Takes the text inside the first colour tag of the help word; when no tag is
                // present the failed match gives an empty string.
                coloured.Add(Regex.Match(book.GetHelpWord().Label.text, "<color=[^>]*>(.*?)</color>").Groups[1].Value);
                EngineLoop.Step();
            }
            // Ending the session makes the recorder save it, and the server keeps it in Saved.
            scene.Events.TriggerEvent(EventManager.Event.OnSessionTerminated);

            // The first three frames colour one sound each; the two frames after them have no
            // coloured sound.
            Assert.Equal(new[] { "f", "o", "x", "", "" }, coloured);
            Assert.Equal(new[] { "f", "o", "x" }, StandIn.CallsOn(scene.Library).Where(c => c.Method == nameof(IAudioClipLibrary.GetLetterSoundPath)).Select(c => c.Args[0]));
            var recorded = scene.Saved.Single().Events.Where(e => e.EventType == SessionData.SessionEventType.HelpCharacter).Select(e => (HelpCharacterEventValue)e.Value).ToList();
            Assert.All(recorded, v => Assert.Equal(1, v.WordIndex));
            // One event per sound, with indices 0, 1 and 2, then a last event carrying no indices.
            Assert.Equal(new[] { new[] { 0 }, new[] { 1 }, new[] { 2 }, null }, recorded.Select(v => v.CharacterIndices));
        }
    }
}

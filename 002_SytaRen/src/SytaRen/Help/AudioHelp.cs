using System.Linq;
using SytaRen.Audio;
using SytaRen.Screen;
using SytaRen.Screen.Controller;
using SytaRen.TransferModel.EventValues;
using SytaRen.Web;
using Zenject;

namespace SytaRen.Help
{
    /// <summary>
    /// Sounds the word out: the word is shown as it is written, then its letter sounds from the
    /// server play one after another on the help overlay, the letters of each coloured while it
    /// plays. Each colouring is raised as OnHelpCharacter, so the session records it; the last
    /// one, with no characters, clears the colour.
    /// </summary>
    public class AudioHelp : ReadingHelp
    {
        [Inject]
        public IServerAPI Server { private get; set; }

        [Inject]
        public IAudioClipLibrary AudioClipLibrary { private get; set; }

        [Inject]
        public IScreenInfo ScreenInfo { private get; set; }

        [Inject]
        public EventManager EventManager { private get; set; }

        public override SytaRen.TransferModel.Planning.ReadingHelpType GetHelpType()
        {
            return SytaRen.TransferModel.Planning.ReadingHelpType.Audio;
        }

        public override string GetName()
        {
            return "readinghelp.audio";
        }

        public override string GetSpriteName()
        {
            return "dwellhelp_audio";
        }

        /// <summary>
        /// The word is shown first; without letter sounds from the server nothing plays.
        /// </summary>
        public override void TransformWord(string word, string lan, System.Action<string> callback)
        {
            callback.Invoke(word);
            var book = ScreenInfo.GetTopScreen<GuiBook>();
            Server.GetWordLetterSounds(word, lan, (sounds, status) => PlayLetterSound(book, sounds.GetLetterSounds(), 0, 0), null);
        }

        /// <summary>
        /// Colours the letters of sound number index, which start at firstCharacter, and plays it;
        /// when it ends the next one follows. Hiding the overlay stops its player, and with it the
        /// chain.
        /// </summary>
        private void PlayLetterSound(GuiBook book, string[] sounds, int index, int firstCharacter)
        {
            int[] characters = index < sounds.Length ? Enumerable.Range(firstCharacter, sounds[index].Length).ToArray() : null;
            book.ColorHelpCharacters(characters);
            EventManager.TriggerEvent(global::EventManager.Event.OnHelpCharacter, book, new HelpCharacterEventValue(book.GetHelpOverlay().GetShownWordIndex(), characters));
            if (characters != null)
            {
                var clip = AudioClipLibrary.GetSoundClip(AudioClipLibrary.GetLetterSoundPath(sounds[index]));
                book.GetHelpOverlay().AudioSource.PlayClip(clip, () => PlayLetterSound(book, sounds, index + 1, firstCharacter + sounds[index].Length));
            }
        }
    }
}

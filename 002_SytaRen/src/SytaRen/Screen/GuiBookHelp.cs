using System.Collections.Generic;
using System.Linq;
using System.Text;
using DG.Tweening;
using SytaRen.Audio;
using SytaRen.Extensions;
using SytaRen.Help;
using SytaRen.TransferModel.EventValues;
using SytaRen.TransferModel.Planning;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen
{
    /// <summary>
    /// The help overlay of the book: the chosen word moves from its place on the page to the
    /// middle of the screen, where it is shown as the help transforms it (e.g. split into
    /// syllables). Once it is in place, OnHelpSelected is raised. Only the helps allowed for the
    /// reading are offered, as buttons beside the word.
    /// </summary>
    public class GuiBookHelp : MonoBehaviour
    {
        private const float MOVE_TIME = 0.4f;

        [SerializeField]
        private Word centerWord = null;
        [SerializeField]
        private RectTransform helpButtonContainer = null;
        [SerializeField]
        private Button helpButtonPrefab = null;
        [SerializeField]
        private Button dismissButton = null;
        [SerializeField]
        private AudioClipController audioSource = null;
        [SerializeField]
        private Color highlightColor = Color.red;

        [Inject]
        public EventManager EventManager { private get; set; }

        [Inject]
        public ReadingHelpFactory ReadingHelpFactory { private get; set; }

        private List<ReadingHelp> allowedHelp = new List<ReadingHelp>();
        private List<ReadingHelp> allHelp = null;
        private bool animating = false;
        private string shownText = string.Empty;
        private int shownWordIndex = -1;

        /// <summary>
        /// Every help there is, whether allowed or not.
        /// </summary>
        public IEnumerable<ReadingHelp> allHelpOptions
        {
            get { return allHelp ?? (allHelp = ReadingHelpFactory.CreateAll().ToList()); }
        }

        public AudioClipController AudioSource
        {
            get { return audioSource; }
        }

        private void Start()
        {
            dismissButton.onClick.AddListener(() => Hide(false));
        }

        public IEnumerable<ReadingHelp> GetAllowedReadingHelp()
        {
            return allowedHelp;
        }

        /// <summary>
        /// Sets the helps offered; without interaction the buttons only show which help is used.
        /// </summary>
        public void SetAllowedReadingHelp(IEnumerable<ReadingHelp> helps, bool isInteractive)
        {
            allowedHelp = helps.ToList();
            helpButtonContainer.Clear();
            foreach (ReadingHelp help in allowedHelp)
            {
                Button button = Instantiate(helpButtonPrefab, helpButtonContainer, false);
                button.GetComponent<Image>().SetSprite(Resources.Load<Sprite>($"Sprites/{help.GetSpriteName()}"));
                button.interactable = isInteractive;
                ReadingHelpType type = help.GetHelpType();
                button.onClick.AddListener(() => EventManager.TriggerEvent(global::EventManager.Event.OnSelectHelp, this,
                    new HelpSelectedEventValue(shownWordIndex, type)));
            }
            dismissButton.interactable = isInteractive;
        }

        /// <summary>
        /// Shows the word with the help, the help transforming the word first.
        /// </summary>
        public void Show(Word word, ReadingHelpType helpMode, bool stopOnWord)
        {
            ReadingHelp help = allowedHelp.First(h => h.GetHelpType() == helpMode);
            help.TransformWord(word.GetText(), word.GetLanguage(), text => Show(word, helpMode, text, stopOnWord));
        }

        /// <summary>
        /// Shows the word as the given text, already transformed by the help. With stopOnWord the
        /// overlay stays until it is dismissed; otherwise it only shows.
        /// </summary>
        public void Show(Word word, ReadingHelpType helpMode, string wordRaw, bool stopOnWord)
        {
            gameObject.SetActive(true);
            dismissButton.gameObject.SetActive(stopOnWord);
            shownText = wordRaw;
            centerWord.Label.text = wordRaw;
            shownWordIndex = word.GetIndex();

            // The word flies from its place on the page to the middle of the overlay.
            RectTransform rect = centerWord.GetComponent<RectTransform>();
            Vector2 target = rect.anchoredPosition;
            rect.position = word.transform.position;
            animating = true;
            rect.DOAnchorPos(target, MOVE_TIME).OnComplete(() =>
            {
                animating = false;
                EventManager.TriggerEvent(global::EventManager.Event.OnHelpSelected, this, new HelpSelectedEventValue(word.GetIndex(), helpMode));
            });
        }

        public void Hide(bool immediately)
        {
            animating = false;
            audioSource.StopPlaying();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The book index of the word shown.
        /// </summary>
        public int GetShownWordIndex()
        {
            return shownWordIndex;
        }

        public bool IsShowing()
        {
            return gameObject.activeSelf;
        }

        public bool IsAnimating()
        {
            return animating;
        }

        public Word GetCenterWord()
        {
            return centerWord;
        }

        /// <summary>
        /// Where the center word ends up, in GUI coordinates.
        /// </summary>
        public Rect GetFinalWordPosition()
        {
            return centerWord.GetGUIPosition();
        }

        public void ClearColoring()
        {
            centerWord.Label.text = shownText;
        }

        /// <summary>
        /// Colours only the characters at the given indices of the shown word.
        /// </summary>
        public void ColorOnlyCharacters(int[] characterIndices)
        {
            string color = highlightColor.ToHex();
            var text = new StringBuilder();
            for (int i = 0; i < shownText.Length; i++)
            {
                if (characterIndices.Contains(i))
                {
                    text.Append($"<color={color}>{shownText[i]}</color>");
                }
                else
                {
                    text.Append(shownText[i]);
                }
            }
            centerWord.Label.text = text.ToString();
        }
    }
}

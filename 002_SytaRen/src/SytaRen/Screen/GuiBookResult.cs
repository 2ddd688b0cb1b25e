/*
 * Shows a finished session's book title, its reading time in minutes and seconds, and the number
 * of words seen, all filled in by Initialize before the screen shows. Show and Hide only switch
 * the GameObject and report no transition time. The session kept by Initialize later gives its id
 * to the collected data.
 */
using System.Collections.Generic;
using SmartLocalization;
using SytaRen.Extensions;
using SytaRen.TransferModel.Session;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Screen
{
    /// <summary>
    /// The result of a finished reading, shown after the survey: the book, the reading time and
    /// the words read. Reading on goes to book selection with the next planned reading, as the
    /// menu's Read does.
    /// </summary>
    public class GuiBookResult : GuiScreen, IInitializable<SessionData>
    {
        [SerializeField]
        private TMP_Text labelTitle = null;
        [SerializeField]
        private TMP_Text labelTime = null;
        [SerializeField]
        private TMP_Text labelWords = null;
        [SerializeField]
        private Button buttonReadOn = null;

        private SessionData data = null;

        private void Start()
        {
            // Reading on raises OnStudentLoggedIn with no sender or value and leaves the choice of
            // the next screen to whatever handles that event.
            buttonReadOn.onClick.AddListener(() => EventManager.TriggerEvent(global::EventManager.Event.OnStudentLoggedIn));
        }

        public void Initialize(SessionData data)
        {
            this.data = data;
            SessionInfo info = data.Info;
            labelTitle.SetTextSafe(info.Book?.Metadata?.Title);
            // The length is rounded to whole seconds before it is split, so 125.6 seconds becomes
            // 126 and shows as minute 2 and seconds "06".
            int seconds = Mathf.RoundToInt(info.LengthSeconds);
            // The seconds go in as a string padded to two digits, so the localized text needs no
            // number format of its own.
            labelTime.SetTextSafe(LanguageManager.Instance.GetTextValueFormatted("result.time", seconds / 60, (seconds % 60).ToString("00")));
            labelWords.SetTextSafe(LanguageManager.Instance.GetTextValueFormatted("result.words", info.SeenWordsCount));
        }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            base.Show(reset, refresh, subscreens);
            gameObject.SetActive(true);
            return 0f;
        }

        public override float Hide(bool immediately)
        {
            base.Hide(immediately);
            gameObject.SetActive(false);
            return 0f;
        }

        public override string GetScreenNameKey()
        {
            return "screen.bookresult";
        }

        public override GuiMenu.MenuOption[] GetMenuOptions()
        {
            return new[] {
                GuiMenu.MenuOption.Read,
                GuiMenu.MenuOption.Logout,
                GuiMenu.MenuOption.Exit
            };
        }

        public override void CollectCustomData(DataCollector data)
        {
            base.CollectCustomData(data);
            // Null when Initialize has not run yet.
            data["SessionId"] = this.data?.Id;
        }
    }
}

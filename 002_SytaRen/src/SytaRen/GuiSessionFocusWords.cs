/*
 * Shows the focus-point attentions of a recorded reading session as three clickable word tables,
 * each row giving a word, its total focus time and how often it drew focus compared with how often
 * it appeared on the visited pages. SetSession stores the session, and the tables are built the
 * next time the component is enabled or the view dropdown changes. UpdateContent groups the
 * attentions by word and sorts them into tables, either by the 120 and 360 word lists or by
 * syllable count. Missing syllable counts are fetched from the server, cached in a JSON file, and
 * trigger one more rebuild once every pending reply has arrived. Clicking a word opens the replay
 * screen with its occurrences highlighted, print buttons export a table's words to a PDF, and most
 * actions send analytics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using SytaRen.Extensions;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using SytaRen.TransferModel.Extensions;
using SytaRen.Utilities;
using SytaRen.Web;
using SytaRen.DI.Factories;
using SytaRen.Reports;
using SytaRen.Screen;
using SytaRen.Screen.Transition;
using TMPro;
using Zenject;
using SytaRen.Table;
using SytaRen.Utilities.Extensions;
using SytaRen.Screen.Controller;
using SytaRen.AttentionPatterns;
using LorbeVik.Processing.AttentionPatterns.Matching;
using LorbeVik.Processing.Attentions;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen {
    
    public class GuiSessionFocusWords : MonoBehaviour {
        
        [SerializeField]
        private GuiAttention attentionPrefab = null;
        
        [SerializeField]
        private TMP_Text attentionNotesTextPrefab = null;

        [SerializeField]
        private TMP_Text headerTable120 = null;

        [SerializeField]
        private TableLayoutGroup table120 = null;

        [SerializeField]
        private TMP_Text headerTable360 = null;

        [SerializeField]
        private TableLayoutGroup table360 = null;

        [SerializeField]
        private TMP_Text headerTableRemaining = null;

        [SerializeField]
        private TableLayoutGroup tableRemaining = null;

        [SerializeField]
        private TMP_Dropdown viewDropdown = null;

        [SerializeField]
        private Toggle onlyErrorsToggle = null;

        [SerializeField]
        private Button print120 = null;

        [SerializeField]
        private Button print360 = null;

        [SerializeField]
        private Button printRemaining = null;

        /// <summary>
        /// Null until SetSession runs; the table building, analytics and click handlers all
        /// dereference it.
        /// </summary>
        private SessionData data = null;

        private IEnumerable<User> users = null;

        /// <summary>
        /// Start is also called by hand from OnEnable and SetSession, so this flag keeps listeners
        /// from being added more than once.
        /// </summary>
        private bool started = false;

        [Inject]
        public EventManager EventManager { private get; set; }
        
        [Inject]
        public Services.ILoginManager Login { private get; set; }
        
        [Inject]
        public Web.IServerAPI Server { private get; set; }
        
        [Inject]
        public ReadingHelpFactory HelpFactory { private get; set; }
        
        /// <summary>
        /// Words shown in each table, in table order, rebuilt on every refresh; the print buttons
        /// export these lists.
        /// </summary>
        private List<string> words120 = new List<string>();
        private List<string> words360 = new List<string>();
        private List<string> wordsRemaining = new List<string>();

        const int MAXIMUM_SPLIT_TIMES = 8;
        /// <summary>
        /// Only attentions of this type are listed, and AddFocusPointAttentions creates new ones
        /// with this type.
        /// </summary>
        private const long FocusPointTypeId = 8;
        private ListWordType wordList120;
        private ListWordType wordList360;
        /// <summary>
        /// Lowercased word to syllable count, loaded from and saved to WordLengthList.json;
        /// OnGetSyllables writes to it, and both sides lock on it.
        /// </summary>
        private Dictionary<string, int> wordLength;
        /// <summary>
        /// Number of syllable requests still waiting for a reply; when a successful reply brings it
        /// to zero, the tables are rebuilt.
        /// </summary>
        private volatile int requestCounter = 0;
        /// <summary>
        /// 0 shows the word-list view and 1 the syllable view; it also goes into the View tag of
        /// analytics.
        /// </summary>
        private int SelectedView;
        
        /// <summary>
        /// At most one delayed duration event is pending; starting a new one or disabling the
        /// component cancels the old one.
        /// </summary>
        private Coroutine activeCoroutine;
        /// <summary>
        /// Analytics tag values for the three tables; OnViewChange switches them together with the
        /// headers.
        /// </summary>
        private string key120;
        private string key360;
        private string keyRemaining;

        [ScreenTransition]
        public static ScreenTransition TransitionShowReplay(GuiReplay.ReplayArguments args) {
            return ScreenTransition.CreateCustomTransition<GuiReplay>(
                c => c.SecureScreen<GuiReplay, GuiReplay.ReplayArguments>(args)
            );
        }

        /// <summary>
        /// Sets localized headers and dropdown labels, which requires at least two dropdown
        /// options, wires the buttons and loads the syllable cache.
        /// </summary>
        void Start() {
            if (!started) {
                headerTable120.text = LanguageManager.Instance.GetTextValue("replay.focusword.list120");
                headerTable360.text = LanguageManager.Instance.GetTextValue("replay.focusword.list360");
                headerTableRemaining.text = LanguageManager.Instance.GetTextValue("replay.focusword.remaining");

                viewDropdown.options[0].text = LanguageManager.Instance.GetTextValue("replay.focusword.frequent");
                viewDropdown.options[1].text = LanguageManager.Instance.GetTextValue("replay.focusword.long");
                viewDropdown.onValueChanged.AddListener(OnViewChange);

                print120.onClick.AddListener(Print120);
                print360.onClick.AddListener(Print360);
                printRemaining.onClick.AddListener(PrintRemaining);

                started = true;

                var wordlists = ListWordType.GetAll().ToList();
                wordList120=wordlists.FirstOrDefault(wl => wl.GetName() == "wordtype.120words");
                wordList360=wordlists.FirstOrDefault(wl => wl.GetName() == "wordtype.360words");

                // A relative path, so the cache is read from and written to the process's current
                // directory.
                if (File.Exists("WordLengthList.json"))
                {
                    wordLength = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText("WordLengthList.json"));
                }
                else
                {
                    wordLength=new Dictionary<string, int>(); 
                }

                // These key values match view 0 in OnViewChange, which is also where SelectedView
                // starts.
                requestCounter = 0;
                key120 = "List120";
                key360 = "List360";
                keyRemaining = "Not360";
            }
        }

        private void PrintRemaining()
        {
            Print(wordsRemaining, keyRemaining);
        }

        private void Print360()
        {
            Print(words360, key360);
        }

        private void Print120()
        {
            Print(words120,key120);
        }


        /// <summary>
        /// The path is used only for its folder; ExportToPDF calls GetWordCardPath again, which
        /// resolves to the same folder, so the opened folder holds the new file.
        /// </summary>
        private void Print(List<string> words, string key)
        {
            SendAnalytics("Print", ("List", key), ("Words", words.Count.ToString()));

            var path = GetWordCardPath();
            
            WordCardExporter exporter = new WordCardExporter();

            exporter.ExportToPDF(words.Select(w => new WordCard() { Word = w }).ToArray(), LanguageManager.Instance.GetTextValue("screen.report"),
                GetWordCardPath(), 2, 4);

            // Opens the folder that the file is generated in
            System.Diagnostics.Process.Start(Path.GetDirectoryName(path));
        }

        /// <summary>
        /// Builds the file name from the localized section header and the reader's name, and picks
        /// an unused name in the SytaRen documents folder so earlier prints are not overwritten.
        /// </summary>
        private string GetWordCardPath() {
            // For example, a full name with spaces is title-cased and its whitespace removed, so
            // the file becomes header-Name.pdf. GetNextFilename then changes that name if it
            // already exists in the folder.
            string sectionName = LanguageManager.Instance.GetTextValue("replay.focusword.header");
            var username = data.Info.User.FullName.ToTitleCase().RemoveWhitespace();

            string reportFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SytaRen");
            FileUtils.SecureFolder(reportFolder);

            string filename = FileUtils.SanitizeForFilename($"{sectionName}-{username}.pdf");
            filename = Utilities.FileUtils.GetNextFilename(filename, Directory.GetFiles(reportFolder).Select(Path.GetFileName).ToArray());
            string wholeName = Path.Combine(reportFolder, filename);
            return wholeName;
        }

        /// <summary>
        /// Only indices 0 and 1 change headers and keys; any other index still updates SelectedView
        /// and the rebuild, but keeps the previous labels.
        /// </summary>
        private void OnViewChange(int selectedView) {
            SelectedView = selectedView;
            switch(selectedView)
            {
                case 0:
                    headerTable120.text = LanguageManager.Instance.GetTextValue("replay.focusword.list120");
                    headerTable360.text = LanguageManager.Instance.GetTextValue("replay.focusword.list360");
                    headerTableRemaining.text = LanguageManager.Instance.GetTextValue("replay.focusword.remaining");
                    key120 = "List120";
                    key360 = "List360";
                    keyRemaining = "Not360";
                    break;
                case 1:
                    headerTable120.text = LanguageManager.Instance.GetTextValue("replay.focusword.onesyllable");
                    headerTable360.text = LanguageManager.Instance.GetTextValue("replay.focusword.twosyllables");
                    headerTableRemaining.text = LanguageManager.Instance.GetTextValue("replay.focusword.moresyllables");
                    key120 = "OneSyllable";
                    key360 = "TwoSyllables";
                    keyRemaining = "MoreSyllables";
                    break;
            }

            // The rebuild runs before the analytics call, so the View change is complete when the
            // event is sent.
            UpdateContent();
                        
            string selectedViewString=selectedView.ToString();
            // Because the second argument is a string, this call uses the overload that also
            // starts the delayed duration event.
            SendAnalytics("ViewChange", "ViewDuration", ("Tab", selectedViewString));                              
        }
        
        /// <summary>
        /// Sends the event at once, then restarts the delayed event under durationMeasurement with
        /// the same tag dictionary. The delayed event is sent only if no other call restarts it and
        /// the component stays enabled for the full delay. Unlike the other overload, this one adds
        /// no View tag.
        /// </summary>
        private void SendAnalytics(string measurement, string durationMeasurement, params (string,object)[] tags)
        {
            Dictionary<string, string> stringTags = new Dictionary<string, string>();
            stringTags["SessionId"] = data.Info.Id.ToString();
            stringTags["ReaderId"] = data.Info.UserId.ToString();
            foreach (var param in tags)
            {
                stringTags[param.Item1] = param.Item2.ToString();
            }
            Server.SendAnalytics($"GuiReplay_FocusWords_{measurement}", stringTags);

            if (activeCoroutine != null) {
                StopCoroutine(activeCoroutine);
            }
            activeCoroutine = StartCoroutine(DelayedCoroutine(durationMeasurement, stringTags));

        }
        
        /// <summary>
        /// Calls whose arguments after the name are all tuples use this overload, which tags the
        /// current view and starts no timer.
        /// </summary>
        private void SendAnalytics(string measurement, params (string, object)[] tags)
        {
            Dictionary<string, string> stringTags = new Dictionary<string, string>();
            stringTags["SessionId"] = data.Info.Id.ToString();
            stringTags["ReaderId"] = data.Info.UserId.ToString();
            stringTags["View"] = SelectedView.ToString();
            foreach (var param in tags)
            {
                stringTags[param.Item1] = param.Item2.ToString();
            }
            Server.SendAnalytics($"GuiReplay_FocusWords_{measurement}", stringTags);

        }
        
        IEnumerator DelayedCoroutine(string measurement, Dictionary<string, string> tags)
        {
            // Integer division, so the wait is 10 seconds.
            yield return new WaitForSeconds(1000 / 100);
            Server.SendAnalytics($"GuiReplay_FocusWords_{measurement}", tags);

            // Clearing the handle lets OnDisable and the next SendAnalytics skip StopCoroutine.
            activeCoroutine = null;
        }


        /// <summary>
        /// Rebuilds only after SetSession has supplied data; the guarded Start call just makes sure
        /// the listeners and cache exist.
        /// </summary>
        public void OnEnable() {
            if(data != null) {
                Start();
                UpdateContent();
            }
        }

        /// <summary>
        /// Stopping the coroutine drops the pending duration event instead of sending it later.
        /// </summary>
        public void OnDisable()
        {
            if (activeCoroutine != null)
            {
                Debug.Log("Stopping Coroutine");
                StopCoroutine(activeCoroutine);
                activeCoroutine = null;
            }
        }

        /// <summary>
        /// Sets the attentions for a session.
        /// This is an initialization first, which means we need to BUILD the view first.
        /// </summary>
        /// <param name="data">The session data.</param>
        /// <param name="users">The users related to the session.</param>
        public void SetSession(SessionData data, IEnumerable<User> users) {
            // Start runs first because this may be called before Unity's own Start. The tables are
            // not built here but on the next OnEnable or view change.
            Start();
            this.data = data;
            this.users = users;
        }

        /// <summary>
        /// Rebuilds the focus word tables.
        /// </summary>
        private void UpdateContent() {
            SetAttentionNotes();
        }

        /// <summary>
        /// Adds computed focus points to the list in place, but only when none of the resolved
        /// attentions already has the focus-point type and session data exists.
        /// </summary>
        private void AddFocusPointAttentions(List<ResolvedAttention> resolvedAttentions)
        {
            if (resolvedAttentions.Any(ra => ra.Attention.TypeId == FocusPointTypeId))
            {
                return; //only add focus points if they don't exist in the data
            }
            else if(data == null)
            {
                return; //skip immediately if no data exists
            }

            SessionData sd = data;
            // Each match becomes one visible, automatic fixation attention whose fixation indices
            // are the indices of the matched values.
            var attCalc = new AttentionCalculator(data);
            var matches=attCalc.FindMatches(FocusPointTypeId);

            foreach (var match in matches)
            {
                var fa = new FixationAttention
                {
                    SessionId = sd.Id,
                    TypeId = FocusPointTypeId,
                    Hidden = false,
                    Manmade = false,
                    FixationIndices = match.MatchValues.Select(f => f.Index).ToList()

                };
                resolvedAttentions.Add(new ResolvedFixationAttention(fa, data));
            }
        }
        
        /// <summary>
        /// Fills the focus word tables.
        /// </summary>
        private void SetAttentionNotes() {
            // Every refresh starts from empty tables and lists, and each table keeps its own row
            // counter.
            table120.ClearLayouted(false);
            table360.ClearLayouted(false);
            tableRemaining.ClearLayouted(false);

            words120.Clear();
            words360.Clear();
            wordsRemaining.Clear();

            int row = 0;
            int row360 = 0;
            int rowRemaining = 0;


            // Set when any word's syllable count is still unknown, so the list-size analytics wait
            // for the complete rebuild.
            bool usedPlaceholderLengths = false;
            var attentions = data.GetResolvedAttentions();
            // Works on the list returned by GetResolvedAttentions, and computed focus points are
            // appended to that list.
            AddFocusPointAttentions(attentions);
            // Groups visible focus-point attentions by their lowercased word and sorts the groups by
            // total duration, longest first. The table order and the bold top five depend on this order.
            var attentionGroups=attentions.Where(a => !a.Attention.Hidden).Where(a => a.Attention.TypeId == FocusPointTypeId)
                .GroupBy(a => a.GetFocusWord().ToLower()).OrderByDescending(a => a.Sum(b => b.GetDuration()));
            int sortedIndex = 0;

            // Counts how often each lowercased word appears on the distinct pages the reader
            // arrived at, skipping pages with no layout words. A page visited twice is counted
            // once. A focus word that is not a key here counts as zero below.
            var countedWords = data.GetEvents(SessionData.SessionEventType.PageArrival).Select(e => e.GetValueInt())
                .Distinct().Where(p => data.BookLayout?.GetPageLayout(p)?.Words != null)
                .SelectMany(p => data.BookLayout.GetPageLayout(p).Words.Select(w=>w.Word.ToLower())).GroupBy(w=>w)
                .ToDictionary(wg => wg.Key, wg => wg.Count());

            foreach (var attentionGroup in attentionGroups)
            {
                var wordLower = attentionGroup.Key.ToLower();
                bool show120;
                bool show360;
                // In view 0 a word on both lists lands in both tables; in view 1 a word lands in
                // exactly one table.
                if (SelectedView == 0)
                {
                    show120 = wordList120.ContainsWord(wordLower);
                    show360 = wordList360.ContainsWord(wordLower);
                }
                else
                {
                    // An uncached word triggers a server request with language code "da". It gets
                    // 30 for now, which is neither 1 nor 2, so it sits in the third table until
                    // the reply arrives.
                    int length;
                    lock (wordLength)
                    {
                        if (!wordLength.TryGetValue(wordLower, out length))
                        {
                            requestCounter++;
                            Server.GetWordSyllables(wordLower, "da", OnGetSyllables, null);
                            length = 30;
                            usedPlaceholderLengths = true;
                        }
                    }

                    show120 = length == 1;
                    show360 = length == 2;
                    
                }

                // Materialized so each click handler keeps a fixed array of this word's
                // attentions.
                var attGroup = attentionGroup.ToArray();
                int presentedCount;
                // Stays 0 when the word does not occur on any visited page.
                countedWords.TryGetValue(wordLower, out presentedCount);
               if (show120)
               {
                   var action = new Action(() => OnFocusWordClicked(wordLower, key120, attGroup));
                    words120.Add(wordLower);
                    AddFocusWord(ref row, action, attGroup, wordLower, presentedCount, table120,sortedIndex);
                }
                if (show360)
                {
                    var action360 = new Action(() => OnFocusWordClicked(wordLower, key360, attGroup));
                    words360.Add(wordLower);
                    AddFocusWord(ref row360, action360, attGroup, wordLower, presentedCount, table360,sortedIndex);
                }
                if (!show360 && !show120)
                {
                    var actionRemaining = new Action(() => OnFocusWordClicked(wordLower, keyRemaining, attGroup));
                    wordsRemaining.Add(wordLower);
                    AddFocusWord(ref rowRemaining, actionRemaining, attGroup, wordLower, presentedCount, tableRemaining,sortedIndex);
                }

                // Counts across all three tables, so the bold top five is a shared rank. For
                // example, if the three longest words go to the 120 table, only the first two rows
                // of the other tables can be bold.
                sortedIndex++;
            }

            // List sizes are reported only for a rebuild where every count was known, which avoids
            // reporting placeholder placements.
            if (!usedPlaceholderLengths)
            {
                SendAnalytics("FocusWordList", ("List", key120), ("Words", words120.Count.ToString()));
                SendAnalytics("FocusWordList", ("List", key360), ("Words", words360.Count.ToString()));
                SendAnalytics("FocusWordList", ("List", keyRemaining),
                    ("Words", wordsRemaining.Count.ToString()));
            }
        }
        
        /// <summary>
        /// Unity's overloaded null check returns early if the component was destroyed before the
        /// reply arrived.
        /// </summary>
        private void OnGetSyllables(List<string> response, HttpStatusCode status) {
            if (this == null) {
                return;
            }

            if (response != null && response.Count > 0) {
                // The key is the joined syllables, so a reply of two syllables that join to
                // "huset" stores "huset" with count 2. The cache entry is found later only if the
                // joined text matches the lowercased word that was requested.
                var wordLower = String.Join("", response);
                bool third;
                lock (wordLength) {
                    wordLength[wordLower] = response.Count;
                    // The whole cache is rewritten after every successful reply, so counts survive
                    // between runs.
                    File.WriteAllText("WordLengthList.json",Newtonsoft.Json.JsonConvert.SerializeObject(wordLength));
                    requestCounter--;
                    third = requestCounter == 0;
                }

                // Only the reply that brings the counter to zero triggers a rebuild; that rebuild
                // may request words again if some are still missing.
                if (third) {
                    UpdateContent();
                }
            } else {
                // A failed or empty reply only decrements the counter and never triggers a
                // rebuild, so the words it covers keep their placeholder until the next refresh.
                lock (wordLength) {
                    requestCounter--;
                }
            }
        }

        /// <summary>
        /// Writes two cells in the given row and then advances the row. For durations 0.4 and 1.3
        /// across 2 attentions, on a word seen 5 times, the second cell reads "(1.7s, 2/5)".
        /// </summary>
        private void AddFocusWord(ref int row, Action onClick, ResolvedAttention[] attGroup, string wordLower, int presentedCount, TableLayoutGroup table, int sortedIndex)
        {
            var text = TableLayoutUtils.WriteToCellPrefab(row, 0, 1, 1, wordLower, attentionNotesTextPrefab, table, onClick);
            // Rows for the five longest-focused words overall are bold.
            text.SetFontStyle(TMPro.FontStyles.Bold, sortedIndex < 5);
            
            // Disabling the LayoutElement of both cells leaves their size to the table layout.
            text.GetComponent<LayoutElement>().enabled = false;
            var wholeDuration = string.Format("({0:0.0}s, {1}/{2})", attGroup.Sum(a => a.GetDuration()), attGroup.Count(), presentedCount);
            var duration = TableLayoutUtils.WriteToCellPrefab(row, 1, 1, 1, wholeDuration, attentionNotesTextPrefab, table, onClick);
            duration.SetFontStyle(TMPro.FontStyles.Bold, sortedIndex < 5);
            
            duration.GetComponent<LayoutElement>().enabled = false;
            
            row++;
        }
        
        /// <summary>
        /// Opens the replay for this session with every occurrence of the word highlighted at its
        /// start time and word index. The type of the first attention is toggled on, and every
        /// attention in the group has the focus-point type.
        /// </summary>
        private void OnFocusWordClicked(string word, string key, ResolvedAttention[] attGroup) {
            SendAnalytics("Clicked", ("List", key), ("Word", word),("Appearances",attGroup.Count().ToString()));
            
            GuiReplay.ReplayArguments args = new GuiReplay.ReplayArguments(data.Id);
            args.Data = data;
            args.ToggledAttentions.Add(attGroup[0].Attention.TypeId);
            foreach (var attention in attGroup)
            {
                args.AddHighlight(word,attention.GetStartTime(),attention.GetFocusWordIndex().Value);
            }
            
            EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, TransitionShowReplay(args));
        }
        
        /// <summary>
        /// Opens the replay starting at the icon's attention, with that attention's type toggled
        /// on.
        /// </summary>
        private void OnAttentionIconClicked(GuiAttention icon)
        {
            GuiReplay.ReplayArguments args = new GuiReplay.ReplayArguments(data.Id);
            args.Data = data;
            args.StartObject = icon.GetAttention().Attention;
            args.ToggledAttentions.Add(icon.GetAttention().Attention.TypeId);
            EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, TransitionShowReplay(args));
        }

    }
}

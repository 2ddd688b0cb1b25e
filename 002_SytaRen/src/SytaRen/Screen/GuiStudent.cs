/*
 * Shows one user's reading sessions, planned readings, profile, analysis plot and reports as a
 * four-tab screen. Initialize(User) must run before the screen is shown, because fetching, the
 * header and new readings all dereference the stored user. Selecting tab 0 calls FetchData, which
 * clears both tables and starts a LoadingTask with four jobs; DataLoaded then fills the
 * planned-readings table, the sessions table, the chain lines that link the two tables, the
 * overview and the plot. Sessions still being processed are polled through GetSessionsReady until
 * each reports ready or Hide aborts the pending request. The mutable state is shared across
 * callbacks: sessions, sessionData, showingDetails and sessionStatusRequest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SytaRen;
using SytaRen.DI.Factories;
using SytaRen.Loading;
using SytaRen.Plot.Sessions;
using SytaRen.Screen.Transition;
using SytaRen.Screen.Wizard;
using SytaRen.Services;
using SytaRen.Extensions;
using SytaRen.Table;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.Meta;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using SytaRen.Utilities.Extensions;
using SytaRen.Web;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen
{
    /// <summary>
    /// Receives the displayed user through Initialize, and gets its services by Zenject property
    /// injection before Start runs.
    /// </summary>
    public class GuiStudent : GuiTabScreen, IInitializable<User>
    {
        [SerializeField]
        private GuiTeacherHeader header = null;
        [SerializeField]
        private StudentProfilePanel studentProfilePanel = null;
        [SerializeField]
        private DRASATORComboButton btnCreateReading = null;
        [SerializeField]
        private TableView plannedTable = null;
        [SerializeField]
        private TableViewV2ScrollableHeader sessionsTable = null;
        [SerializeField]
        private SearchField searchSessions = null;
        [SerializeField]
        private TMP_Text labelPlanned = null;
        [SerializeField]
        private TMP_Text labelHistory = null;
        [SerializeField]
        private GuiProfileArea overviewTab = null;
        [SerializeField]
        private SessionInfoPlotController plot = null;
        [SerializeField]
        private GuiReportsList reports = null;

        [Inject]
        public ILoginManager Login { private get; set; }
        [Inject]
        public Configuration Configuration { private get; set; }
        [Inject]
        public IServerAPI Server { private get; set; }
        [Inject]
        public ReadingHelpFactory ReadingHelpFactory { private get; set; }
        [Inject]
        public LoadingTask.Factory TaskFactory { private get; set; }
        [Inject]
        public MarkdownTrigger.Factory MarkdownFactory { private get; set; }
        [Inject]
        public GuiSessionDetailsRow.Factory PopupFactory { private get; set; }
        [Inject]
        public IToast Toast { private get; set; }
        [Inject]
        public CultureInfo Culture { private get; set; }

        /// <summary>
        /// Pending poll for sessions that are still processing. It is kept so AbortBackgroundTasks
        /// can cancel it on Hide, and before DataLoaded starts a new poll.
        /// </summary>
        private HttpRequest sessionStatusRequest = null;

        /// <summary>
        /// Set only by Initialize; FetchData, AddReadingClicked and RefreshStudentName read its Id,
        /// Institutions and name without a null check.
        /// </summary>
        private User user = null;
        /// <summary>
        /// Id of the session whose details row is open, or null. It is stored as an id rather than
        /// a row index because sorting and reloading move rows; DataLoaded reopens the row by this
        /// id.
        /// </summary>
        private long? showingDetails = null;
        /// <summary>
        /// Localized short unit labels in the order day, hour, minute, second, handed to the
        /// session mapper for duration text.
        /// </summary>
        private string[] timeLabels;
        /// <summary>
        /// Non-hidden sessions from the last load. Details rows and session removal both read this
        /// list.
        /// </summary>
        private List<SessionInfo> sessions;
        /// <summary>
        /// May be null after a load, because a failed GetUserSettings call is recorded as a success
        /// with a null value.
        /// </summary>
        private UserSettings settings;
        private List<long> lastChainIdAnimation = null;
        /// <summary>
        /// Created once in Start. It holds the cell formatting and the "AllFields" search filter
        /// for the sessions table.
        /// </summary>
        private SessionsTableDataMapper sessionTableMapper = null;
        /// <summary>
        /// Created on the first UpdateSessions call and reused after that through ReplaceData, so
        /// the same mapper and filter stay attached across reloads.
        /// </summary>
        private TableViewData<SessionInfo> sessionData = null;
        private List<BookInfo> books;
        private List<PlannedReading> readings;

        /// <summary>
        /// One-time wiring of buttons, table headers, help triggers, listeners and tab labels; no
        /// data is loaded here.
        /// </summary>
        private void Start()
        {
            btnCreateReading.SetText("+");
            btnCreateReading.SetTextRight(LanguageManager.Instance.GetTextValue("wizard.reading.header.create"));
            btnCreateReading.ToggleIcon(false);
            btnCreateReading.OnClick.AddListener(AddReadingClicked);
            // Clicking the planned label toggles the visibility of the planned table.
            labelPlanned.SecureComponent<Button>().onClick.AddListener(OnPlannedReadingLabelClicked);

            // Setup table for planned readings
            plannedTable.SetMinColumnWidth(1, 200f);
            plannedTable.SetColumnWeak(0);
            plannedTable.SetColumnWeak(2);
            plannedTable.SetColumnWeak(6);
            // Only the first seven localized headers are used, covering columns 0 to 6; column 6
            // later holds the delete buttons.
            plannedTable.SetHeaders(LanguageManager.Instance.GetTextArray("reading.columns").Take(7).ToArray());
            DRASATORUtils.PlaceMarkdownTrigger(MarkdownFactory, plannedTable.GetHeader(1), "help.readings.title");
            DRASATORUtils.PlaceMarkdownTrigger(MarkdownFactory, plannedTable.GetHeader(2), "help.readings.books");
            DRASATORUtils.PlaceMarkdownTrigger(MarkdownFactory, plannedTable.GetHeader(3), "help.readings.start");
            DRASATORUtils.PlaceMarkdownTrigger(MarkdownFactory, plannedTable.GetHeader(4), "help.readings.studenthelp");
            DRASATORUtils.PlaceMarkdownTrigger(MarkdownFactory, plannedTable.GetHeader(5), "help.readings.termination");
            // The delete help trigger is the only one given an extra Vector2.one argument.
            DRASATORUtils.PlaceMarkdownTrigger(MarkdownFactory, plannedTable.GetHeader(6), "help.readings.delete", Vector2.one);

            timeLabels = new string[]
            {
                LanguageManager.Instance.GetTextValue("main.time.day.short"),
                LanguageManager.Instance.GetTextValue("main.time.hour.short"),
                LanguageManager.Instance.GetTextValue("main.time.minute.short"),
                LanguageManager.Instance.GetTextValue("main.time.second.short"),
            };

            // The mapper gets the culture, labels and configuration it needs to turn each
            // SessionInfo into cell text.
            sessionTableMapper = new SessionsTableDataMapper()
            {
                Culture = Culture,
                TimeLabels = timeLabels,
                Configuration = Configuration,
            };

            // The i-th localized label becomes the header of column i, so the order of the
            // localized array must match the column order.
            int cIndex = 0;
            foreach (var label in LanguageManager.Instance.GetTextArray("student.sessions.columns"))
            {
                sessionsTable.GetColumn(cIndex++).HeaderContents.Text = label;
            }

            sessionsTable.OnRowClicked.AddListener(ToggleDetails);
            sessionsTable.OnCellClicked.AddListener(SessionsTable_OnCellClicked);
            // Column 7 is white only while the pointer is over its row and fully transparent
            // otherwise, so its content shows only for the hovered row.
            sessionsTable.OnPointerEnterRow.AddListener(i => sessionsTable.UpdateCellContents(i, 7, tc => { tc.Color = Color.white; return tc; }));
            sessionsTable.OnPointerExitRow.AddListener(i => sessionsTable.UpdateCellContents(i, 7, tc => { tc.Color = Color.white.WithAlpha(0); return tc; }));
            // Newest first by default, assuming column 1 holds the start time; ChainLine sorting
            // listeners read this state through ApplyCurrentSort.
            sessionsTable.Sort(1, Sorting.Descending);
            searchSessions.onValueChanged.AddListener(OnSearchFieldChanged);

            // Tab indices 0 sessions, 1 profile, 2 analysis and 3 reports; OnTabChanged switches
            // on the same indices.
            TabController h = GetTabs();
            h.SetTabText(0, LanguageManager.Instance.GetTextValue("student.tabs.sessions"));
            h.SetTabText(1, LanguageManager.Instance.GetTextValue("student.tabs.profile"));
            h.SetTabText(2, LanguageManager.Instance.GetTextValue("student.tabs.analysis"));
            h.SetTabText(3, LanguageManager.Instance.GetTextValue("student.tabs.reports"));
            h.onTabChanged.AddListener(OnTabChanged);
            
            // readings is still null at this point, so the label is drawn without the asterisk.
            UpdatePlannedReadingLabelText();
            labelHistory.SetTextSafe(LanguageManager.Instance.GetTextValue("student.sessions.history"));
        }

        /// <summary>
        /// rowIndex indexes the mapped, sorted and filtered sessionData, so it resolves to the
        /// session actually shown in that row. Only the column with Id "delete" reacts.
        /// </summary>
        private void SessionsTable_OnCellClicked(int rowIndex, TableViewColumn column)
        {
            if ("delete".Equals(column.Id))
            {
                SessionInfo info = sessionData[rowIndex];
                ShowRemoveSessionDialog(info);
            }
        }

        /// <summary>
        /// An empty search removes the filter and shows chains again. Any other text keeps only
        /// sessions where columns 1 to 5, as rendered by the mapper, contain the text ignoring
        /// case. This means the search matches the formatted text the user sees.
        /// </summary>
        private void OnSearchFieldChanged(string search)
        {
            if (string.IsNullOrEmpty(search))
            {
                sessionsTable.ShowChains = true;
                sessionTableMapper.RemoveFilter("AllFields", false);
            }
            else
            {
                sessionsTable.ShowChains = false; // keep it simple: don't dis-/enable during search
                string lowerSearch = search.ToLower();
                int[] tablesToSearch = { 1, 2, 3, 4, 5 };
                // Example: typing "Ab" gives "ab"; a row whose column 3 reads "Tabby" becomes
                // "tabby", which contains "ab", so the row is kept.
                sessionTableMapper.ApplyFilter("AllFields", (us, mapper) =>
                {
                    foreach (int i in tablesToSearch)
                    {
                        if (mapper.GetCellContents(us, sessionsTable.GetColumn(i)).Text.ToLower().Contains(lowerSearch))
                        {
                            return true;
                        }
                    }
                    return false;
                }, false);
            }
        }

        /// <summary>
        /// Adds the user's teacher flag and id to the collected data; both are null before
        /// Initialize.
        /// </summary>
        public override void CollectCustomData(DataCollector data)
        {
            base.CollectCustomData(data);
            data["IsTeacher"] = user?.IsTeacher;
            data["StudentId"] = user?.Id;
        }

        /// <summary>
        /// Tab 0 refetches everything each time it is selected. Tab 1 has no case here; the profile
        /// panel is refreshed through SetDirty in Show instead.
        /// </summary>
        private void OnTabChanged(int index)
        {
            switch (index)
            {
                case 0:
                    FetchData();
                    break;
                case 2:
                    plot.Refresh();
                    break;
                case 3:
                    reports.UpdateReports();
                    break;
            }
        }

        /// <summary>
        /// Hiding or showing the planned table shifts the sessions table, so its position is
        /// refreshed after the asterisk is updated.
        /// </summary>
        private void OnPlannedReadingLabelClicked()
        {
            bool target = !plannedTable.gameObject.activeSelf;
            plannedTable.gameObject.SetActive(target);
            UpdatePlannedReadingLabelText();
            sessionsTable.RefreshPosition();
        }

        /// <summary>
        /// The gray asterisk is added only when the planned table is hidden and at least one
        /// reading is loaded. For example, a hidden table with 2 readings gives the label plus "*";
        /// a visible table or 0 readings gives the label alone.
        /// </summary>
        private void UpdatePlannedReadingLabelText()
        {
            string adder = !plannedTable.gameObject.activeSelf && readings != null && readings.Count > 0 ? DRASATORUtils.GetColoredText("*", DRASATORConstants.COLOR_GRAY_TEXT) : string.Empty;
            string value = $"{LanguageManager.Instance.GetTextValue("student.sessions.planned")}{adder}";
            labelPlanned.SetTextSafe(value);
        }

        /// <summary>
        /// The new reading is prefilled with the selected institution, the logged-in user as
        /// creator and the displayed user as its only member. The OnEditReading listener opens the
        /// editor for it.
        /// </summary>
        private void AddReadingClicked()
        {
            PlannedReading reading = new PlannedReading();
            reading.InstitutionId = Login.SelectedInstitution.Id;
            reading.CreatorId = Login.CurrentUser.Id;
            reading.Users.Add(user.Id);
            EventManager.TriggerEvent(EventManager.Event.OnEditReading, this, reading);
        }

        /// <summary>
        /// Deactivates the screen and cancels any pending processing poll, so no poll callback
        /// arrives while the screen is hidden.
        /// </summary>
        public override float Hide(bool immediately)
        {
            base.Hide(immediately);
            gameObject.SetActive(false);
            AbortBackgroundTasks();
            return 0f;
        }

        /// <summary>
        /// With reset, the tabs are reset, the title is rebuilt and the back button is enabled.
        /// With refresh but no reset, the selected tab's handler runs again. Any refresh marks the
        /// profile panel dirty.
        /// </summary>
        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            base.Show(reset, refresh, subscreens);

            if (reset)
            {
                GetTabs().Reset();
                RefreshStudentName();
                header.EnableBack(Controller);
            }
            else if (refresh)
            {
                OnTabChanged(GetSelectedTab());
            }

            if (refresh)
            {
                studentProfilePanel.SetDirty();
            }

            gameObject.SetActive(true);
            return 0f;
        }
        
        public override string GetScreenNameKey()
        {
            return "screen.student";
        }

        public override GuiMenu.MenuOption[] GetMenuOptions()
        {
            return new GuiMenu.MenuOption[] { GuiMenu.MenuOption.Logout, GuiMenu.MenuOption.Exit };
        }

        /// <summary>
        /// Pushes the user to every sub-panel; reports get this user both as the environment and as
        /// a one-element user list. showingDetails is cleared so a previous user's open row is not
        /// reopened by DataLoaded.
        /// </summary>
        public void Initialize(User user)
        {
            this.user = user;
            studentProfilePanel.SetUser(user);
            overviewTab.SetUser(user);
            plot.SetUser(user);
            reports.SetEnvironment(user, new User[] { user });
            showingDetails = null;
        }

        public void SetPlotSettings(Dictionary<string, object> settings)
        {
            plot.SetFilterSettings(settings);
        }

        /// <summary>
        /// A teacher viewed here gets a parenthesized suffix in text size 16 after the name. Anyone
        /// else gets a settings subtitle that opens the settings wizard.
        /// </summary>
        private void RefreshStudentName()
        {
            if (user.IsTeacher)
            {
                header.SetTitle($"{user.FullName}{DRASATORUtils.GetTextWithSize(string.Format(" ({0})", LanguageManager.Instance.GetTextValue("student.header.asstudent")), 16)}");
            }
            else
            {
                string sub = LanguageManager.Instance.GetTextValue("main.settings");
                header.SetTitle(user.FullName, sub, OnUserSettingsClicked);
            }
        }

        /// <summary>
        /// Books, the planned table and the session rows are emptied first, so nothing from an
        /// earlier user or load stays visible while the request runs.
        /// </summary>
        private void FetchData()
        {
            books = null;
            plannedTable.Clear();
            UpdateSessions(new List<SessionInfo>());
            if (user == null)
            {
                Debug.LogWarningFormat("No user set before fetching of data.");
            }

            // The institution is read once so all four jobs query the same institution.
            long curInst = Login.SelectedInstitution.Id;
            // The job keys "settings", "sessions", "books" and "readings" are read back in
            // DataLoaded. A settings error still counts as success with a null value, while a
            // books or readings error fails its job. The sessions job passes onlyCompleted false,
            // so unfinished and processing sessions are included. Books are fetched for every
            // institution of the user, not only the selected one.
            LoadingTask dataDownload = TaskFactory.Create("GuiStudent.UpdateSessions")
                .AddJob("GetUserSettings", t => t.Server.GetUserSettings(user.Id, curInst,
                    (res, status) => t.MarkJobComplete("settings", res, status),
                    (err, status) => t.MarkJobSuccess<UserSettings>("settings", null)))
                .AddParallelJob("GetSessionInfosForUsers", (t, idx) => t.Server.GetSessionInfosForUsers(new long[] { user.Id }, curInst, onlyCompleted: false, "User-,ReadingSetting-,MisreadWords-,SessionNotes-,**",
                    (res, status) => t.MarkJobComplete("sessions", res, status, idx)))
                .AddParallelJob("GetBookInfosForInstitutions", (t, idx) => t.Server.GetBookInfosForInstitutions(user.Institutions.Select(i => i.Id),
                    (res, status) => t.MarkJobComplete("books", res, status, idx),
                    (err, status) => t.MarkJobFailed(idx)))
                .AddParallelJob("GetPlannedReadingsForStudent", (t, idx) => t.Server.GetPlannedReadingsForStudent(user.Id, curInst,
                    (res, status) => t.MarkJobComplete("readings", res, status, idx),
                    (err, status) => t.MarkJobFailed(idx)))
                .SetOnComplete(DataLoaded);
            // The StartLoading listener runs the task; DataLoaded is its completion callback.
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, dataDownload);
        }

        private void DataLoaded(LoadingCarry carry, bool success)
        {
            // Unity's overloaded == makes this == null true once the screen object is destroyed,
            // so a late completion does nothing.
            if (!success || this == null || plannedTable == null)
            {
                return;
            }
            settings = carry.GetValue<UserSettings>("settings");
            // Sessions hidden through RemoveSession are dropped here.
            sessions = carry.GetValue<List<SessionInfo>>("sessions").Where(s => !s.Hidden).ToList();
            books = carry.GetValue<List<BookInfo>>("books");
            readings = carry.GetValue<List<PlannedReading>>("readings");

            // A reading is kept only if the user is not excluded from it and has not already
            // performed it.
            readings = readings
                .Where(r => !r.UsersExcluded.Contains(user.Id))
                .Where(r => !r.MemberPerformed.ContainsKey(user.Id))
                .ToList();

            if (books == null)
            {
                Debug.LogWarning("No books received.");
            }
            UpdatePlannedReadingLabelText();
            // Scrolls the planned table's parent back to the top before refilling.
            ResetScroll(plannedTable.transform.parent.GetComponent<RectTransform>());
            plannedTable.Clear();
            if (readings.Count > 0)
            {
                for (int i = 0; i < readings.Count; i++)
                {
                    // Row 0 gets a white background and later rows a future-gray one; index -1 is
                    // never passed from here.
                    plannedTable.AddInCell(i, 1, 1, -1, GetReadingBackground(i));

                    PlannedReading curReading = readings[i];
                    ReadingSettings cset = readings[i].Settings;

                    // Readings that belong to a chain show the chain title instead of their own
                    // title.
                    string readingTitle = curReading.Chain == null ? curReading.GetTitle() : DRASATORUtils.GetReadingChainTitle(curReading.Chain);
                    string booksTitle = cset.GetBooksTitle(readings, books);
                    // Grouped readings open the planned-readings screen for their group; other
                    // readings open the editor.
                    Action eventTrigger = curReading.GroupId.HasValue
                        ? (Action)(() => EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, TransitionGroupOfPlannedReading(curReading.GroupId.Value)))
                        : () => EventManager.TriggerEvent(EventManager.Event.OnEditReading, this, curReading);

                    DRASATORUtils.PopulateReadingSettingsTable(plannedTable, i, 1, readingTitle, cset, ReadingHelpFactory, booksTitle, eventTrigger, readings[i].Id);
                    // Only readings without a group get a delete button, placed in column 6.
                    if (!curReading.GroupId.HasValue)
                    {
                        DRASATORUtils.PlaceHoverButtonInTable(plannedTable, i, 6, "Sprites/garbage_bin_default", () => EventManager.TriggerEvent(EventManager.Event.OnPromptDeleteReading, this, new Tuple<PlannedReading, Action>(curReading, null)));
                    }
                }

                // One extra row after the last reading, at index readings.Count, holds a framed,
                // centered note.
                Image containerBackground = plannedTable.AddImageInCell(readings.Count, 1, 1, -1, "Sprites/bg_frame_rgb_233-233-233");
                TableLayoutElement containerLayout = containerBackground.GetComponent<TableLayoutElement>();
                containerBackground.type = Image.Type.Sliced;
                containerLayout.horizontalAlignment = TableLayoutElement.HorizontalAlignment.Stretch;
                containerLayout.verticalAlignment = TableLayoutElement.VerticalAlignment.Stretch;
                string text = LanguageManager.Instance.GetTextValue("student.sessions.planned.profile");
                TMP_Text container = plannedTable.WriteInCell(readings.Count, 1, 1, -1, text);
                container.alignment = TextAlignmentOptions.Center;
            }
            else
            {
                string text = LanguageManager.Instance.GetTextValue("student.sessions.planned.empty");
                // With no readings, row 0 holds only the centered empty-state text.
                TMP_Text empty = plannedTable.WriteInCell(0, 0, 1, -1, text);
                empty.alignment = TextAlignmentOptions.Center;

                LayoutElement le = empty.SecureComponent<LayoutElement>();
                le.preferredHeight = -1;
            }
            // Draws chain lines for the planned readings that are part of a chain. The returned
            // lines are linked to the sessions table below.
            IEnumerable<ChainLine> plannedChainLines = DRASATORUtils.PutChainsInReadingSettingsTable(plannedTable, readings.Select(r => new Tuple<PlannedReadingChain.ChainInfo, object>(r.Chain, r.Id)), true);

            // Cancels the previous poll first, so at most one status request is pending.
            AbortBackgroundTasks();
            long[] queriedSessionIds = sessions.Where(s => s.IsProcessed == SessionProcessed.Processing).Select(s => s.Id).ToArray();
            if (queriedSessionIds.Length > 0)
            {
                // Passing an empty response marks nothing ready and starts polling for every
                // processing id.
                OnSessionsReady(queriedSessionIds, new List<long>(), System.Net.HttpStatusCode.OK);
            }

            UpdateSessions(sessions);

            // Only completed sessions take part in historic chains.
            List<ChainLine> historicChainLines = PutChainsInReadingSettingsTable(sessionsTable, sessions.Where(s => s.IsCompleted).Select(s => new Tuple<PlannedReadingChain.ChainInfo, long>(s.ChainInfo, s.Id)).ToList());

            // Connect chain lines between planned and past readings
            historicChainLines.ForEach(line => ConnectChainLine(line, plannedTable));
            // Each table's chain lines are registered with the other table, so hovering in either
            // table animates the matching chain.
            plannedChainLines.ForEach(line => ConnectChainLine(line, sessionsTable));

            overviewTab.SetSessions(sessions);
            plot.SetSessions(sessions, showLimitedOptions: false);

            if (showingDetails.HasValue)
            {
                long toShowId = showingDetails.Value;
                showingDetails = null;
                // The id is cleared first. If the session was filtered out or is gone, GetRowIndex
                // returns a negative index and the details stay closed.
                int rowIndexToShow = this.sessionData.GetRowIndex(i => i.Id == toShowId);
                if (rowIndexToShow >= 0)
                {
                    ToggleDetails(rowIndexToShow);
                }
            }
        }

        /// <summary>
        /// Clears the table's chains and makes one ChainLine per chain id, ignoring tags without a
        /// chain. Each line finds its rows through GetCurrentRows, so its position follows the
        /// current sort and filter.
        /// </summary>
        private List<ChainLine> PutChainsInReadingSettingsTable(TableViewV2ScrollableHeader table, List<Tuple<PlannedReadingChain.ChainInfo, long>> chainTags)
        {
            List<ChainLine> lines = new List<ChainLine>();

            table.ResetChains();
            table.EnableChainAnimation();
            var toPut = chainTags.Where(t => t.Item1 != null).GroupBy(t => t.Item1.Id);
            foreach (var chain in toPut)
            {
                var line = table.InstantiatePrefab<ChainLine>("Instantiate/General/ChainLineV2");
                // The suffix is the count of lines made so far, so lines within one call get
                // distinct object names.
                line.name = line.name + lines.Count;
                line.Initialize(chain.Key, chain, GetCurrentRows);

                UnityAction<int, Sorting> onSortingChanged = line.SetChainLineActive;
                // The current sort is applied to the new line at once, so its initial active state
                // matches before any sorting change occurs.
                sessionsTable.ApplyCurrentSort(onSortingChanged);
                sessionsTable.OnSortingChanged.AddListener(onSortingChanged);
                // The sorting listener is removed when the line is destroyed, so listeners do not
                // pile up across reloads.
                line.OnObjectDestroyed.AddListener(() => sessionsTable.OnSortingChanged.RemoveListener(onSortingChanged));
                // Update chain position after scrolling or expanding/shrinking the tableview
                line.OnPositionChange.AddListener(i => sessionsTable.UpdateChainPosition(i.ChainId));

                table.AddChain(line);
                lines.Add(line);
            }

            return lines;
        }

        /// <summary>
        /// Takes one row per distinct chain index and spans from the lowest to the highest.
        /// Example: rows 2, 5 and 3 give Row 2 and RowSpan 5 - 2 + 1 = 4.
        /// </summary>
        private ChainTablePosition GetCurrentRows(IEnumerable<Tuple<PlannedReadingChain.ChainInfo, long>> chain)
        {
            var rowsToConnect = chain.DistinctBy(t => t.Item1.ChainIndex).Select(t => sessionData.GetRowIndex(i => i.Id == t.Item2)).ToList();
            int rowMin = rowsToConnect.Min();
            int rowMax = rowsToConnect.Max();
            // GetRowIndex may return -1 for some chains that were then excluded by filtering

            int rowSpan = Mathf.Max(rowMin, rowMax) - Mathf.Min(rowMin, rowMax) + 1;
            ChainTablePosition pos = new ChainTablePosition()
            {
                Row = rowMin,
                Column = 0,
                RowSpan = rowSpan,
            };
            return pos;
        }

        /// <summary>
        /// Reusing the existing TableViewData keeps its mapper and active search filter; only the
        /// first call builds a new one.
        /// </summary>
        private void UpdateSessions(List<SessionInfo> newSessions)
        {
            if (sessionData == null)
            {
                sessionData = new TableViewData<SessionInfo>(newSessions, sessionTableMapper);
            }
            else
            {
                sessionData.ReplaceData(newSessions);
            }
            sessionsTable.ShowData(sessionData);
        }

        /// <summary>
        /// Marks each ready id as Complete and redraws its row with an identity update, so the
        /// cells are re-rendered. Ids not yet ready are asked for again, and an error response is
        /// treated as nothing ready, so the same ids are retried. Example: queried {7, 8, 9} and
        /// response {8} redraw session 8 and poll again for {7, 9}.
        /// </summary>
        private void OnSessionsReady(long[] queriedSessionIds, List<long> response, System.Net.HttpStatusCode status)
        {
            foreach (long sid in response)
            {
                SessionInfo info = this.sessionData.Data.FirstOrDefault(i => i.Id == sid);
                if (info != null)
                {
                    info.IsProcessed = SessionProcessed.Complete;
                }
                int rowIndex = sessionData.GetRowIndex(i => i.Id == sid);
                sessionsTable.UpdateRowContents(rowIndex, tc => tc);
            }
            long[] remaining = queriedSessionIds.Except(response).ToArray();
            if (remaining.Length > 0)
            {
                // The field always holds the latest request, so AbortBackgroundTasks cancels the
                // request currently in flight.
                this.sessionStatusRequest = Server.GetSessionsReady(remaining,
                    (r, s) => OnSessionsReady(remaining, r, s),
                    (e, s) => OnSessionsReady(remaining, new List<long>(), s));
            }
        }

        /// <summary>
        /// Builds a fresh background object per call. Index -1 means a past reading, 0 the first
        /// (active) row, and any other index a future reading.
        /// </summary>
        private GameObject GetReadingBackground(int index)
        {
            GameObject background = new GameObject("ReadingBackground");
            background.SecureComponent<RectTransform>();
            Image img = background.SecureComponent<Image>();
            switch (index)
            {
                case -1:
                    // An old reading from the past
                    img.color = DRASATORConstants.COLOR_GRAY_READING_PROFILE;
                    break;
                case 0:
                    // Latest (active reading)
                    img.color = Color.white;
                    break;
                default:
                    // Future reading
                    img.color = DRASATORConstants.COLOR_GRAY_READING_FUTURE;
                    break;
            }
            return background;
        }

        /// <summary>
        /// Finds the first planned-table row tagged with the line's chain id; hovering that row
        /// animates the line. If no row is found, nothing is linked.
        /// </summary>
        private void ConnectChainLine(ChainLine line, TableView otherTable)
        {
            GameObject row = otherTable.GetElementsWithTag<PlannedReadingChain.ChainInfo>(c => c.Id == line.ChainId).FirstOrDefault();
            if (row != null)
            {
                otherTable.OnTableHoverRows(row, b => DRASATORUtils.AnimateChainLine(line, b));
            }
        }

        private void ConnectChainLine(ChainLine line, TableViewV2ScrollableHeader otherTable)
        {
            // Only add chain line when its row is displayed, so that it can triggered by mouse hover events
            foreach (var idxRowLinePair in otherTable.ChainLinesAnimationToTrigger)
            {
                // The line joins the first hover group that already holds a line with the same
                // chain id, and the break stops after that one group.
                if (idxRowLinePair.Value.Select(i => i.ChainId).Contains(line.ChainId))
                {
                    idxRowLinePair.Value.Add(line);
                    break;
                }
            }
        }

        /// <summary>
        /// Only the vertical position is reset; the horizontal offset is kept.
        /// </summary>
        private void ResetScroll(RectTransform rt)
        {
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, 0.0f);
        }

        private void OnUserSettingsClicked()
        {
            // The wizard gets the current settings, which may be null, and the configured language
            // culture. It reports errors through a toast and completion through
            // OnUserSettingsCompleted.
            UserSettingsWizardController usController = new UserSettingsWizardController(user, Login.SelectedInstitution, settings, Configuration.LANGUAGE_CULTURE, OnUserSettingsCompleted, Toast.ShowError);
            EventManager.TriggerEvent(EventManager.Event.OnShowWizard, this, usController.GetWizardConfig());
        }

        private void OnUserSettingsCompleted(UserSettings settings, RegisterModel wizardUser)
        {
            // The settings are stored before saving, so this.settings holds the wizard result even
            // if the save then fails.
            this.settings = settings;
            // The jobs are added with AddJob rather than AddParallelJob: the user update is queued
            // before the settings save.
            LoadingTask saveSettingsTask = TaskFactory.Create("GuiStudent.OnUserSettingsCompleted")
                .AddJob("MaybeSaveUser", t => MaybeSaveUser(t, wizardUser))
                .AddJob("SaveUserSettings", t => t.Server.SaveUserSettings(this.settings,
                    (res, status) => t.MarkJobSuccess(),
                    (req, status) => t.MarkJobFailed()))
                .SetOnComplete(OnUserSettingsSaved);
            EventManager.TriggerEvent(EventManager.Event.StartLoading, this, saveSettingsTask);
        }

        /// <summary>
        /// Calls UpdateUser only when the wizard returned a user and something differs, and stores
        /// the updated user under "user" for OnUserSettingsSaved. Otherwise the job is simply
        /// marked successful.
        /// </summary>
        private HttpRequest MaybeSaveUser(LoadingTask task, RegisterModel wizardUser)
        {
            if (wizardUser != null && UserHasChanged(user, wizardUser))
            {
                task.Server.UpdateUser(wizardUser, (r, s) => task.MarkJobSuccess("user", r), (e, s) => task.MarkJobFailed());
            }
            else
            {
                task.MarkJobSuccess();
            }
            return null;
        }

        /// <summary>
        /// Compares against the displayed user held in this.user. Any non-empty password counts as
        /// a change, as does a ChangePassword flag that differs from whether the user has a
        /// PasswordResetRequired notice.
        /// </summary>
        private bool UserHasChanged(User user, RegisterModel wizardUser)
        {
            return  wizardUser.Username != this.user.Username ||
                    wizardUser.Email != this.user.Email ||
                    wizardUser.FullName != this.user.FullName ||
                    !string.IsNullOrEmpty(wizardUser.Password) ||
                    wizardUser.ChangePassword != this.user.Notices.Any(t => t.First == UserNotice.PasswordResetRequired);
        }

        private void OnUserSettingsSaved(LoadingCarry carry, bool success)
        {
            // "user" is present only when UpdateUser succeeded, and the title is rebuilt from the
            // updated name.
            if (carry.ContainsKey("user"))
            {
                user = carry.GetValue<User>("user");
                RefreshStudentName();
            }

            // The wizard closes only when the saves succeeded; on failure it stays open.
            if (success)
            {
                EventManager.TriggerEvent(EventManager.Event.OnBack);
            }
        }

        /// <summary>
        /// The first open marks the session as seen, un-bolds its row and notifies the server
        /// without callbacks. Clicking the row that is already open closes it. Otherwise a details
        /// row spanning columns 1 to 7 is added, fed with every loaded session that started earlier
        /// than this one.
        /// </summary>
        private void ToggleDetails(int rowIndex)
        {
            SessionInfo info = sessionData[rowIndex];

            long id = info.Id;
            if (!info.IsSeen)
            {
                info.IsSeen = true;
                sessionsTable.UpdateRowContents(rowIndex, tc => { tc.FontStyle = FontStyles.Normal; return tc; });
                Server.MarkSessionSeen(id, null, null);
            }

            if (showingDetails == info.Id)
            {
                RemoveDetails();
            }
            else
            {
                IEnumerable<SessionInfo> chainInfos = sessions.Where(s => s.GlobalStartTime < info.GlobalStartTime);
                GuiSessionDetailsRow details = PopupFactory.Create(info, chainInfos);
                details.onClick.AddListener(RemoveDetails);
                sessionsTable.AddDetailsRow(details.gameObject, rowIndex, 1, 7);
                showingDetails = info.Id;
            }
        }

        /// <summary>
        /// Does nothing when no details row is open, so it is safe to call from both the row click
        /// and the details click.
        /// </summary>
        private void RemoveDetails()
        {
            if (showingDetails.HasValue)
            {
                sessionsTable.RemoveDetailsRow();
                showingDetails = null;
            }
        }

        /// <summary>
        /// "No" only dismisses. AutoHide is false, so after "Yes" the dialog stays open until the
        /// save callback in RemoveSession dismisses it.
        /// </summary>
        private void ShowRemoveSessionDialog(SessionInfo session)
        {
            GuiDialog.Args args = new GuiDialog.Args()
            {
                Header = LanguageManager.Instance.GetTextValue("student.sessions.dialog.header"),
                Subtitle = LanguageManager.Instance.GetTextValue("student.sessions.dialog.question"),
            };
            args.AddOption(LanguageManager.Instance.GetTextValue("main.no"), d => d.Dismiss());
            args.AddOption(LanguageManager.Instance.GetTextValue("main.yes"), d => RemoveSession(d, session));
            args.AutoHide = false;

            ScreenTransition showDialog = ScreenTransition.CreatePushTransition<GuiDialog, GuiDialog.Args>(args);
            EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, showDialog);
        }

        /// <summary>
        /// Closes the details first if they belong to this session. The session is then marked
        /// hidden and saved; since the dialog is dismissed only in the success callback, a failed
        /// save leaves it open. The session also leaves the local list, and the next load filters
        /// it out by its Hidden flag.
        /// </summary>
        private void RemoveSession(GuiDialog dialog, SessionInfo session)
        {
            if (showingDetails == session.Id)
            {
                RemoveDetails();
            }
            session.Hidden = true;
            Server.SaveSessionInfo(session, (r, s) => dialog.Dismiss());
            sessions.Remove(session);
        }

        /// <summary>
        /// Aborts and forgets the pending status poll, if there is one.
        /// </summary>
        private void AbortBackgroundTasks()
        {
            if (sessionStatusRequest != null)
            {
                sessionStatusRequest.Abort();
                sessionStatusRequest = null;
            }
        }

        [ScreenTransition]
        public static ScreenTransition TransitionReplaySession(SessionInfo session)
        {
            // A null session gives replay id 0.
            GuiReplay.ReplayArguments args = new GuiReplay.ReplayArguments(session?.Id ?? 0);
            return ScreenTransition.CreatePushTransition<GuiReplay, GuiReplay.ReplayArguments>(args);
        }

        [ScreenTransition]
        public static ScreenTransition TransitionGroupOfPlannedReading(long readingGroupId)
        {
            // Pushes the planned-readings screen for the group id; planned rows of grouped
            // readings use this transition.
            ScreenTransition transition = ScreenTransition.CreatePushTransition<GuiPlannedReadings, long>(readingGroupId);
            return transition;
        }
    }
}

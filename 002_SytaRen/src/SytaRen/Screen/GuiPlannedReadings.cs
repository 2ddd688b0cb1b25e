/*
 * Initialize keeps only the group id. AddAsyncJobs then queues four server requests for that group
 * and the selected institution and asks for them to finish before the screen shows. ProcessResult
 * takes each result out of the loading carry by its key, and Show builds the readings table and
 * the reports table from those fields. Clicking a row and pressing the create button both raise
 * OnEditReading with a PlannedReading: the existing reading for a row, a new one for the button.
 */
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using SytaRen.Loading;
using SytaRen.Table;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Report;
using UnityEngine;
using Zenject;

namespace SytaRen.Screen
{
    /// <summary>
    /// The planned readings and the reports of a reading group, loaded before the screen shows.
    /// A reading is opened for editing by clicking it; a new one is planned for the whole group.
    /// </summary>
    public class GuiPlannedReadings : GuiScreen, IInitializable<long>, IAsyncInitialization
    {
        [SerializeField]
        private GuiTeacherHeader header = null;
        [SerializeField]
        private TableView tableReadings = null;
        [SerializeField]
        private DRASATORComboButton btnCreateReading = null;
        [SerializeField]
        private GuiGroupReportsList reports = null;

        [Inject]
        public Services.ILoginManager Login { private get; set; }

        /// <summary>
        /// Read by the job lambdas when the jobs run, so Initialize has to come before
        /// AddAsyncJobs.
        /// </summary>
        private long groupId;
        private ReadingGroup group = null;
        private List<PlannedReading> readings = new List<PlannedReading>();
        private List<ReportInfo> reportInfos = new List<ReportInfo>();
        private List<ReportTemplate> templates = new List<ReportTemplate>();

        private void Start()
        {
            tableReadings.SetHeaders(LanguageManager.Instance.GetTextArray("group.readings.columns"));
            btnCreateReading.ToggleIcon(false);
            btnCreateReading.SetTextRight(LanguageManager.Instance.GetTextValue("student.reading.create"));
            btnCreateReading.OnClick.AddListener(CreateReadingClicked);
        }

        public void Initialize(long readingGroupId)
        {
            groupId = readingGroupId;
        }

        public void AddAsyncJobs(LoadingTask loadAsync, out bool loadBeforeShow)
        {
            // The keys "group", "readings", "reports" and "templates" have to match the ones
            // ProcessResult reads. The group is the first one returned, or null when the list is
            // empty.
            loadAsync.AddJob("GetReadingGroups", t => t.Server.GetReadingGroups(new[] { groupId },
                (r, s) => t.MarkJobSuccess("group", r.FirstOrDefault())));
            loadAsync.AddJob("GetPlannedReadings", t => t.Server.GetPlannedReadings(groupId,
                (r, s) => t.MarkJobSuccess("readings", r)));
            loadAsync.AddJob("GetReportInfosForGroup", t => t.Server.GetReportInfosForGroup(groupId,
                (r, s) => t.MarkJobSuccess("reports", r), (e, s) => t.MarkJobFailed()));
            // The institution is read from the login manager when the job runs, not when it is
            // queued.
            loadAsync.AddJob("GetReportTemplatesForInstitution", t => t.Server.GetReportTemplatesForInstitution(Login.SelectedInstitution.Id,
                (r, s) => t.MarkJobSuccess("templates", r), (e, s) => t.MarkJobFailed()));
            loadBeforeShow = true;
        }

        public void ProcessResult(LoadingCarry carry)
        {
            // The group can be null; Show and CreateReadingClicked reach into it only through null
            // checks.
            group = carry.GetValue<ReadingGroup>("group");
            // A missing list becomes an empty one, so the loop in Show and the reports table never
            // get null.
            readings = carry.GetValue<List<PlannedReading>>("readings") ?? new List<PlannedReading>();
            reportInfos = carry.GetValue<List<ReportInfo>>("reports") ?? new List<ReportInfo>();
            templates = carry.GetValue<List<ReportTemplate>>("templates") ?? new List<ReportTemplate>();
        }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            base.Show(reset, refresh, subscreens);
            gameObject.SetActive(true);
            // Show rebuilds both tables on every call, whether or not reset is set, so they
            // reflect the last load.
            header.SetTitle(group?.Name);
            header.EnableBack(Controller);
            tableReadings.Clear();
            foreach (PlannedReading reading in readings)
            {
                // Each row's click handler captures its own reading.
                PlannedReading curReading = reading;
                // A row gets the reading id, true, the title and the number of users, which is 0
                // when Users is null.
                tableReadings.WriteToNewRow(() => EventManager.TriggerEvent(global::EventManager.Event.OnEditReading, this, curReading),
                    reading.Id, true, reading.GetTitle(), (reading.Users?.Count ?? 0).ToString());
            }
            reports.PopulateTable(group, reportInfos, templates);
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
            return "screen.plannedreadings";
        }

        public override GuiMenu.MenuOption[] GetMenuOptions()
        {
            return new[] { GuiMenu.MenuOption.Logout, GuiMenu.MenuOption.Exit };
        }

        public override void CollectCustomData(DataCollector data)
        {
            base.CollectCustomData(data);
            // The id is set by Initialize, so it is collected even when the loading has failed.
            data["GroupId"] = groupId;
        }

        private void CreateReadingClicked()
        {
            // The new reading is not saved here; it goes to the editor with the group, institution
            // and creator already set.
            PlannedReading reading = new PlannedReading();
            reading.GroupId = groupId;
            reading.InstitutionId = Login.SelectedInstitution.Id;
            reading.CreatorId = Login.CurrentUser.Id;
            // When the group or its user list is missing, the reading starts without the group's
            // users.
            if (group?.Users != null)
            {
                reading.Users.AddRange(group.Users);
            }
            EventManager.TriggerEvent(global::EventManager.Event.OnEditReading, this, reading);
        }
    }
}

/*
 * Lists a reading group's reports in a table and offers a button to create a new report for that
 * group. Setup in Start is guarded by isStarted, so ClearTable and PopulateTable can run it on
 * demand. PopulateTable must run before the button is clicked, because the click handler builds
 * the report from the stored group and broadcasts it through the event manager.
 */
using SytaRen.Table;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Report;
using SmartLocalization;
using System.Collections.Generic;
using Zenject;

namespace SytaRen
{
	public class GuiGroupReportsList : UnityEngine.MonoBehaviour
	{
		[UnityEngine.SerializeField] DRASATORComboButton btnCreateReport = null;
		[UnityEngine.SerializeField] TableView tableReports = null;
		ReportTableController tableController = null;

		ReadingGroup group = null;

		[Zenject.Inject] public EventManager EventManager { private get; set; }
		[Zenject.Inject] public SytaRen.Services.ILoginManager Login { private get; set; }
		[Zenject.Inject] public ReportTableController.Factory TableFactory { private get; set; }

		/// <summary>
		/// Lets setup run once, whether Unity or ClearTable calls Start first, so the click
		/// listener is added only once.
		/// </summary>
		private bool isStarted = false;
		private void Start()
		{
			if (!isStarted)
			{
				btnCreateReport.ToggleIcon(false);
				btnCreateReport.SetTextRight(LanguageManager.Instance.GetTextValue("report.create"));

				tableController = TableFactory.Create(tableReports);
				btnCreateReport.OnClick.AddListener(CreateReportClicked);

				isStarted = true;
			}
		}

		private void Update()
		{

		}

		public void ClearTable()
		{
			Start();
			tableController.ClearTable();
		}

		public void PopulateTable(ReadingGroup group, IEnumerable<ReportInfo> reports, List<ReportTemplate> templates)
		{
			this.group = group;

			// Clearing also runs setup, so the controller exists before SetReports is called.
			ClearTable();
			tableController.SetReports(reports, templates);
		}

		private void CreateReportClicked()
		{
			// The new report gets the group's id and institution, with the logged-in user as
			// creator; the group is the one last passed to PopulateTable.
			Report report = new Report(group.Id);
			report.Info.InstitutionId = group.InstitutionId;
			report.Info.CreatorId = Login.CurrentUser.Id;

			EventManager.TriggerEvent(global::EventManager.Event.OnCreateReport, this, report);
		}
	}
}

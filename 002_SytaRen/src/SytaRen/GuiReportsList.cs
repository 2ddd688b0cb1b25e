using System;
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using SytaRen.Loading;
using SytaRen.Services;
using SytaRen.Table;
using SytaRen.TransferModel.Report;
using SytaRen.TransferModel.User;
using UnityEngine;
using Zenject;

namespace SytaRen
{
	/// <summary>
	/// The reports tab: the reports of one student, or of the institution on the teacher's main
	/// screen, with a button that creates a report on the users of the environment.
	/// </summary>
	public class GuiReportsList : MonoBehaviour
	{
		[SerializeField] DRASATORComboButton btnCreateReport = null;
		[SerializeField] TableView tableReports = null;
		ReportTableController tableController = null;

		private User student = null;
		private List<User> users = new List<User>();

		[Inject] public EventManager EventManager { private get; set; }
		[Inject] public ILoginManager Login { private get; set; }
		[Inject] public ReportTableController.Factory TableFactory { private get; set; }
		[Inject] public LoadingTask.Factory TaskFactory { private get; set; }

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

		/// <summary>
		/// The reports of the student, made on the given users.
		/// </summary>
		public void SetEnvironment(User student, IEnumerable<User> users)
		{
			this.student = student;
			this.users = users.ToList();
		}

		/// <summary>
		/// The reports of the selected institution, made on the given users.
		/// </summary>
		public void SetEnvironment(IEnumerable<User> users)
		{
			SetEnvironment(null, users);
		}

		/// <summary>
		/// Loads the reports and the institution's report templates and shows them.
		/// </summary>
		public void UpdateReports()
		{
			Start();
			tableController.ClearTable();
			long institutionId = Login.SelectedInstitution.Id;
			LoadingTask task = TaskFactory.Create("GuiReportsList.UpdateReports")
				.AddJob("GetReportInfos", t => student != null
					? t.Server.GetReportInfosForStudent(student.Id, institutionId, (r, s) => t.MarkJobSuccess("reports", r), (e, s) => t.MarkJobFailed())
					: t.Server.GetReportInfosForInst(institutionId, (r, s) => t.MarkJobSuccess("reports", r), (e, s) => t.MarkJobFailed()))
				.AddJob("GetReportTemplates", t => t.Server.GetReportTemplatesForInstitution(institutionId, (r, s) => t.MarkJobSuccess("templates", r), (e, s) => t.MarkJobFailed()))
				.SetOnComplete((carry, success) =>
				{
					if (success)
					{
						tableController.SetReports(carry.GetValue<List<ReportInfo>>("reports"), carry.GetValue<List<ReportTemplate>>("templates"));
					}
				});
			EventManager.TriggerEvent(global::EventManager.Event.StartLoading, this, task);
		}

		/// <summary>
		/// The new report covers the users of the environment over the last month.
		/// </summary>
		private void CreateReportClicked()
		{
			DateTimeOffset now = DateTimeOffset.Now;
			Report report = new Report(now.AddMonths(-1), now, users.Select(u => u.Id).ToArray());
			report.Info.InstitutionId = Login.SelectedInstitution.Id;
			report.Info.CreatorId = Login.CurrentUser.Id;

			EventManager.TriggerEvent(global::EventManager.Event.OnCreateReport, this, report);
		}
	}
}

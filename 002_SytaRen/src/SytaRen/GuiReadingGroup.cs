/*
 * Shows the selected institution's reading groups in a table, sorted by name, with each group's
 * student count. UpdateGroups loads the groups through a loading task and fills the table only if
 * the task succeeds. Clicking a row moves to that group's planned readings.
 */
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using SytaRen.Loading;
using SytaRen.Screen;
using SytaRen.Services;
using SytaRen.Table;
using SytaRen.TransferModel.Planning;
using UnityEngine;
using Zenject;

namespace SytaRen
{
	/// <summary>
	/// The reading groups tab of the teacher's main screen: the groups of the selected
	/// institution by name, with their number of students. Clicking a group opens its planned
	/// readings.
	/// </summary>
	public class GuiReadingGroup : MonoBehaviour
	{
		[SerializeField] TableView tableGroups = null;

		[Inject] public EventManager EventManager { private get; set; }
		[Inject] public ILoginManager Login { private get; set; }
		[Inject] public LoadingTask.Factory TaskFactory { private get; set; }

		/// <summary>
		/// Start can run twice, once from Unity and once from UpdateGroups, so this flag keeps the
		/// headers from being set again.
		/// </summary>
		private bool isStarted = false;

		private void Start()
		{
			if (!isStarted)
			{
				tableGroups.SetHeaders(LanguageManager.Instance.GetTextArray("teacher.groups.columns"));
				isStarted = true;
			}
		}

		public void UpdateGroups()
		{
			// Start is called here so the headers exist even if this runs before Unity calls
			// Start.
			Start();
			// The old rows go first, so if loading fails the table stays empty.
			tableGroups.Clear();
			long institutionId = Login.SelectedInstitution.Id;
			LoadingTask task = TaskFactory.Create("GuiReadingGroup.UpdateGroups")
				.AddJob("GetReadingGroups", t => t.Server.GetReadingGroupsForInstitutions(new[] { institutionId },
					(r, s) => t.MarkJobSuccess("groups", r), (e, s) => t.MarkJobFailed()))
				.SetOnComplete((carry, success) =>
				{
					if (success)
					{
						ShowGroups(carry.GetValue<List<ReadingGroup>>("groups"));
					}
				});
			EventManager.TriggerEvent(global::EventManager.Event.StartLoading, this, task);
		}

		private void ShowGroups(IEnumerable<ReadingGroup> groups)
		{
			foreach (ReadingGroup group in groups.OrderBy(g => g.Name))
			{
				// A group whose Users is null shows 0 students.
				tableGroups.WriteToNewRow(() => OpenGroup(group), group.Id, true, group.Name, (group.Users?.Count ?? 0).ToString());
			}
		}

		private void OpenGroup(ReadingGroup group)
		{
			EventManager.TriggerEvent(global::EventManager.Event.InvokeTransition, this, GuiStudent.TransitionGroupOfPlannedReading(group.Id));
		}
	}
}

/*
 * Runs the teacher's main screen, whose four tabs are students, reading groups, analysis and
 * reports. Start wires the student table, tabs, search field and class dropdown once. Show then
 * either resets the screen, by clearing the search, setting tab texts and resetting the tabs, or
 * reloads the selected tab. The students tab starts a loading task that fetches user stats for the
 * selected institution, and OnStudentsResult rebuilds the class dropdown, fills the table through
 * studentTableMapper and feeds the analysis plot. Row filters live on the mapper under the keys
 * "Hidden", "Klasse" and "Name", and each handler applies or removes only its own key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SytaRen.Extensions;
using SytaRen.EyeTracking;
using SytaRen.Help;
using SytaRen.Loading;
using SytaRen.Screen.Transition;
using SytaRen.Services;
using SytaRen.Table;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Highlighting;
using SytaRen.TransferModel.User;
using SytaRen.Web;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen {
	public class GuiTeacherMain : GuiScreen {

		[SerializeField]
		private GuiTeacherHeader header = null;

		[SerializeField]
		private TabController tabs = null;

		[SerializeField]
		private DRASATORComboButton createUser = null;

		[SerializeField]
		private TableViewV2 studentTable = null;

		[SerializeField]
		private SearchField searchField = null;

		[SerializeField]
		private TMPro.TMP_Dropdown ddClass = null;

		[SerializeField]
		private GuiReadingGroup groups = null;

		[SerializeField]
		private GuiReportsList reports = null;

		[SerializeField]
		private Plot.Users.StudentStatsPlotController analysis = null;

		/// <summary>
		/// Passed to the mapper and also swapped into the "hide" column header: show is displayed
		/// while hidden students are filtered out, and hide while they are listed.
		/// </summary>
		[SerializeField]
		private Sprite hide, show;

		/// <summary>
		/// Last student list loaded from the server; the cell-click handler passes it to the
		/// analysis plot again after a visibility toggle.
		/// </summary>
		private List<UserStats> userStats = null;
		/// <summary>
		/// Starts false to match the "Hidden" filter that Start applies.
		/// </summary>
		private bool showHiddenStudents = false;

		private StudentsTableDataMapper studentTableMapper = null;
		/// <summary>
		/// Created on the first loaded result and reused afterwards through ReplaceData, so the
		/// table keeps one data object.
		/// </summary>
		private TableViewData<UserStats> studentData = null;

		/// <summary>
		/// Pushes the GuiStudent screen with the clicked student as its argument.
		/// </summary>
		[ScreenTransitionAttribute]
		public static ScreenTransition TransitionShowStudent(User student) {
			return ScreenTransition.CreatePushTransition<GuiStudent, User>(student);
		}

		[Inject] public ILoginManager Login { private get; set; }
		[Inject] public IServerAPI Server { private get; set; }

		[Inject] public CultureInfo Culture { private get; set; }

		[Inject] public LoadingTask.Factory TaskFactory { private get; set; }
		[Inject] public MarkdownTrigger.Factory MarkdownFactory { private get; set; }

		[Inject] public IWordHighlightEngine WordHighlightEngine { private get; set; }

		private void Start() {
			Debug.Log("GuiTeacherMain Start");
			EventManager.SubscribeTo<Institution>(global::EventManager.Event.OnActiveInstitutionChanged, OnInstitutionChanged);

			studentTableMapper = new StudentsTableDataMapper() {
				Hide = hide,
				Show = show,
				Culture = Culture
			};
			// The "Hidden" filter is on from the start, so only rows with IsVisible true are
			// listed until the hide header is clicked.
			studentTableMapper.ApplyFilter("Hidden", (us, mapper) => us.IsVisible, false);

			header.SetTitle(LanguageManager.Instance.GetTextValue("teacher.header"));

			// Column i gets the i-th string of the localized array, so the array must not hold
			// more entries than the table has columns.
			int i = 0;
			foreach (string text in LanguageManager.Instance.GetTextArray("teacher.students.columns")) {
				studentTable.GetColumn(i++).HeaderContents.Text = text;
			}
			studentTable.OnHeaderClicked.AddListener(StudentTable_OnHeaderClicked);
			studentTable.OnRowClicked.AddListener(OnStudentClicked);
			studentTable.OnCellClicked.AddListener(StudentTable_OnCellClicked);
			// Entering a row makes its column 5 cell opaque and leaving makes it transparent, so
			// that cell only shows on the hovered row.
			studentTable.OnPointerEnterRow.AddListener((rowIndex) => studentTable.UpdateCellContents(rowIndex, 5, (tc) => { tc.Color = DRASATORConstants.COLOR_PLOT_TITLE.WithAlpha(1f); return tc; }));
			studentTable.OnPointerExitRow.AddListener((rowIndex) => studentTable.UpdateCellContents(rowIndex, 5, (tc) => { tc.Color = DRASATORConstants.COLOR_PLOT_TITLE.WithAlpha(0f); return tc; }));
			studentTable.Sort(0, Sorting.Ascending);

			tabs.onTabChanged.AddListener(OnTabChanged);

			// The button only raises OnCreateUser; the screen itself does nothing more on click.
			createUser.GetComponent<Button>().onClick.AddListener(() => EventManager.TriggerEvent(global::EventManager.Event.OnCreateUser));

			searchField.onValueChanged.AddListener(OnSearchFieldChanged);
			ddClass.onValueChanged.AddListener(OnClassDropDownChanged);
		}

		/// <summary>
		/// Deactivates at once whatever the flag says and reports a zero-second transition.
		/// </summary>
		public override float Hide(bool immediately) {
			gameObject.SetActive(false);
			return 0f;
		}

		/// <summary>
		/// With reset the screen reinitializes and no data is reloaded here; with only refresh the
		/// current tab reloads; with neither, the screen is just activated.
		/// </summary>
		public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens) {
			if (reset) {
				searchField.ClearSearch();
				Init();

				GetComponentInChildren<TabController>().Reset();
			} else if (refresh) {
				studentTable.ResetScroll();
				// Reuses the tab-change handler so the data of the selected tab, such as the
				// students list for tab 0, is fetched again.
				OnTabChanged(tabs.GetSelectedTab());
			}

			gameObject.SetActive(true);
			return 0f;
		}

		public override string GetScreenNameKey() {
			return "screen.teacher";
		}

		public override GuiMenu.MenuOption[] GetMenuOptions() {
			return new GuiMenu.MenuOption[] { GuiMenu.MenuOption.Read, GuiMenu.MenuOption.ViewOwnStudent, GuiMenu.MenuOption.DisplayArea, GuiMenu.MenuOption.Logout, GuiMenu.MenuOption.Exit };
		}

		public override Selectable GetFirstSelectable() {
			return searchField.GetInputField();
		}

		/// <summary>
		/// Null institutions are ignored; otherwise the tab controller is marked dirty and the
		/// create button is relabeled for the new data source.
		/// </summary>
		private void OnInstitutionChanged(MonoBehaviour source, Institution inst) {
			if (inst == null) return;
			tabs.SetDirty();
			UpdateCreateUserButton(inst);
		}

		/// <summary>
		/// Tab indices 0 to 3 must stay in the same order as the cases in OnTabChanged.
		/// </summary>
		private void Init() {
			tabs.SetTabText(0, LanguageManager.Instance.GetTextValue("teacher.tabs.students"));
			tabs.SetTabText(1, LanguageManager.Instance.GetTextValue("teacher.tabs.groups"));
			tabs.SetTabText(2, LanguageManager.Instance.GetTextValue("teacher.tabs.analysis"));
			tabs.SetTabText(3, LanguageManager.Instance.GetTextValue("teacher.tabs.reports"));
			Institution inst = Login.SelectedInstitution;
			if (inst != null) UpdateCreateUserButton(inst);
		}

		private void UpdateCreateUserButton(Institution institution) {
			string key;
			// Only DRASATOR institutions create users here; any other data source activates them
			// instead, and the help text key is built from the source name in lower case.
			if (institution.DataSource == DataSource.DRASATOR) {
				key = "teacher.user.create";
			} else {
				key = "teacher.user.activate";
			}
			createUser.SetText("+");
			createUser.SetTextRight(LanguageManager.Instance.GetTextValue(key));
			createUser.ToggleIcon(false);
			// For example a DRASATOR institution yields the key
			// "help.teacher.student.add.drasator".
			string asset = string.Format("help.teacher.student.add.{0}", institution.DataSource.ToString().ToLower());
			MarkdownFactory.Create(createUser.gameObject).TextAssetKey = asset;
		}

		/// <summary>
		/// Any index outside 0 to 3 does nothing.
		/// </summary>
		private void OnTabChanged(int index) {
			switch (index) {
				case 0: UpdateStudents(); break;
				case 1: groups.UpdateGroups(); break;
				case 2: UpdateAnalysis(); break;
				case 3: reports.UpdateReports(); break;
			}
		}

		private void UpdateAnalysis() {
			analysis.Refresh();
		}

		private void UpdateStudents() {
			// The selected class is read before the dropdown is cut back to its placeholder, and
			// it travels in the task carry so the selection can be restored after loading.
			InstitutionGroup filterClass = ddClass.GetTag<InstitutionGroup>();
			ddClass.SetOptions(new Tuple<string, object>(LanguageManager.Instance.GetTextValue("teacher.filter.class"), null), true);

			// Needs Login.SelectedInstitution to be non-null when the job runs, since its Id is
			// read inside the job. Success stores the response under "stats", the key that
			// OnStudentsResult reads.
			LoadingTask studentLoader = TaskFactory.Create("GuiTeacherMain.UpdateStudents")
				.AddJob("GetUserStatsForInstitution", (t) => t.Server.GetUserStatsForInstitution(
					Login.SelectedInstitution.Id,
					"StatLongestWord-,MisreadWords-,UserInstitutions,ApplicationUser-,AuthorizedAt-,UserConsents-,InstitutionGroupUsers[InstitutionGroup],**",
					(r, s) => t.MarkJobComplete("stats", r, s),
					(e, s) => t.MarkJobFailed()))
				.SetOnComplete(OnStudentsResult);
			studentLoader.GetCarry().SetValue("class", filterClass);
			EventManager.TriggerEvent(global::EventManager.Event.StartLoading, this, studentLoader);

			// A separate task loads word highlighting and hands it to WordHighlightEngine, apart
			// from the student load.
			EventManager.TriggerEvent(global::EventManager.Event.StartLoading, this, TaskFactory.Create("TeacherLoggedIn")
				.AddJob("GetHighlighting", (t) => Server.GetHighlighting(
					(r, s) => { WordHighlightEngine.UpdateHighlights(r); t.MarkJobComplete(s); }
				))
			);
		}

		/// <summary>
		/// Stores the list and updates reports and table only while an institution is selected.
		/// </summary>
		private void UpdateStudents(List<UserStats> students) {
			this.userStats = students;
			if (Login.SelectedInstitution != null) {
				reports.SetEnvironment(userStats.Select(us => us.User));
				if (studentData == null) studentData = new TableViewData<UserStats>(userStats, studentTableMapper);
				else studentData.ReplaceData(userStats);
				studentTable.ShowData(studentData);
			}
		}

		/// <summary>
		/// Only the "hide" column reacts. Turning hidden students off applies the IsVisible filter
		/// again, and turning them on removes it.
		/// </summary>
		private void StudentTable_OnHeaderClicked(TableViewColumn column) {
			if (column.Id == "hide") {
				showHiddenStudents = !showHiddenStudents;
				if (!showHiddenStudents) {
					studentTableMapper.ApplyFilter("Hidden", (us, mapper) => us.IsVisible, false);
					column.HeaderContents.Image = show;
				} else {
					studentTableMapper.RemoveFilter("Hidden", false);
					column.HeaderContents.Image = hide;
				}

				studentTable.HeaderContentsChanged(column.Index);
			}
		}

		/// <summary>
		/// Flips IsVisible on the clicked row's stats, sends the new value to the server with the
		/// current user's id, and passes userStats to the analysis plot again.
		/// </summary>
		private void StudentTable_OnCellClicked(int rowIndex, TableViewColumn column) {
			if (column.Id == "hide") {
				studentData.ChangeRow(rowIndex, (user) => {
					user.IsVisible = !user.IsVisible;
					Server.SetUserVisible(user.User.Id, Login.CurrentUser.Id, user.IsVisible);
					analysis.SetStudents(userStats);
				});
			}
		}

		/// <summary>
		/// The placeholder entry carries a null tag, so picking it removes the class filter; any
		/// other entry keeps students whose groups contain the chosen one.
		/// </summary>
		private void OnClassDropDownChanged(int index) {
			InstitutionGroup filterClass = ddClass.GetTag<InstitutionGroup>();
			if (filterClass == null) studentTableMapper.RemoveFilter("Klasse", false);
			else {
				studentTableMapper.ApplyFilter("Klasse", (us, mapper) => us.User.InstitutionGroups.Any(g => g.Equals(filterClass)), false);
			}
		}

		/// <summary>
		/// Case-insensitive substring match on the text shown in column 0, e.g. "an" matches
		/// "Anna"; an empty search removes the filter.
		/// </summary>
		private void OnSearchFieldChanged(string search) {
			if (string.IsNullOrEmpty(search)) {
				studentTableMapper.RemoveFilter("Name", false);
			} else {
				string lowerSearch = search.ToLower();
				studentTableMapper.ApplyFilter("Name", (us, mapper) => {
					return mapper.GetCellContents(us, studentTable.GetColumn(0)).Text.ToLower().Contains(lowerSearch);
				}, false);
			}
		}

		public void OnStudentClicked(int rowIndex) {
			UserStats userStats = studentData[rowIndex];
			EventManager.TriggerEvent(global::EventManager.Event.InvokeTransition, this, TransitionShowStudent(userStats.User));
		}

		/// <summary>
		/// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		/// result that arrives after the screen is gone is dropped.
		/// </summary>
		private void OnStudentsResult(LoadingCarry carry, bool success) {
			if (this == null) return;
			List<UserStats> students = carry.GetValue<List<UserStats>>("stats");
			if (!success || students == null) {
				return;
			}
			// The dropdown is rebuilt as the null-tagged placeholder followed by the distinct
			// groups of all students, sorted by name, and then the class chosen before loading is
			// selected again.
			List<Tuple<string, object>> classes = new List<Tuple<string, object>>();
			classes.Add(new Tuple<string, object>(LanguageManager.Instance.GetTextValue("teacher.filter.class"), null));
			var selectableClasses = students.SelectMany(u => u.User.InstitutionGroups).Distinct();
			classes.AddRange(selectableClasses.OrderBy(g => g.Name).Select(g => new Tuple<string, object> (GetNameSafe(g), g)));
			ddClass.SetOptions(classes, true);
			ddClass.SetValueByTag(carry.GetValue<InstitutionGroup>("class"));
			UpdateStudents(students);
			analysis.SetStudents(students);
		}

		/// <summary>
		/// Uses a localized fallback label when a group name is null or empty.
		/// </summary>
		private string GetNameSafe(InstitutionGroup group) {
			if (string.IsNullOrEmpty(group.Name)) return LanguageManager.Instance.GetTextValue("institution.group.noname");
			return group.Name;
		}
	}
}

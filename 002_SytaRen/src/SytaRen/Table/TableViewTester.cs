/*
 * Loads student records from students.json in the persistent data path, shows them in a table, and
 * wires the mapper's named filters to the UI. The "Hidden" filter starts active and is switched
 * off and on by clicks on the column 5 header. Clicking a clickable cell flips that student's
 * IsVisible through ChangeRow. The dropdown filters on column 1's text and the input field on text
 * contained in column 0.
 */
using UnityEngine;
using System;
using TMPro;
using System.IO;
using SytaRen.TransferModel.User;
using Newtonsoft.Json;
using System.Linq;

namespace SytaRen.Table
{
	public class TableViewTester : MonoBehaviour
	{
		[SerializeField]
		private TableViewV2 table;
        [SerializeField]
        private TMP_Dropdown klasser;
        [SerializeField]
        private TMP_InputField filter;
        [SerializeField]
        private Sprite hidden, shown;

        private bool showHidden = false;


		void Start()
		{
            var usersLocation = Path.Combine(Application.persistentDataPath, "students.json");
            var json = File.ReadAllText(usersLocation);

            UserStats[] data = JsonConvert.DeserializeObject<UserStats[]>(json);


            StudentsTableDataMapper mapper = new StudentsTableDataMapper {
                Hide = shown, Show = hidden
            };
            // The table starts by showing only visible students.
            mapper.ApplyFilter("Hidden", (us, a) => us.IsVisible);
			TableViewData<UserStats> tableData = new TableViewData<UserStats>(data, mapper);

			table.OnHeaderClicked.AddListener((column) => {
                if (column.Index == 5) {
                    showHidden = !showHidden;
                    if (!showHidden) {
                        mapper.ApplyFilter("Hidden", (us, d) => us.IsVisible);
                        // The new header image shows only after the HeaderContentsChanged call
                        // below.
                        column.HeaderContents.Image = hidden;
                    } else {
                        mapper.RemoveFilter("Hidden");
                        column.HeaderContents.Image = shown;
                    }

                    table.HeaderContentsChanged(column.Index);
                }
			});

			table.OnRowClicked.AddListener((rowIndex) => {
				Debug.Log($"Clicked {tableData[rowIndex].User.FullName}");
			});

            table.OnCellClicked.AddListener((rowIndex, column) => {
                // While the Hidden filter is active, hiding a student removes its row at once.
                tableData.ChangeRow(rowIndex, user => user.IsVisible = !user.IsVisible);
            });

            // Each user needs at least one institution group, because First throws on an empty
            // sequence.
            var klasseData = tableData.Data
                .Select(u => u.User.InstitutionGroups.First().Name)
                .Distinct()
                .OrderBy(u => u)
                .ToList();
            
            klasser.options.Clear();
            // The placeholder at position 0 keeps list positions equal to dropdown indices, so
            // klasseData[index] is the chosen class.
            klasseData.Insert(0, "Vælg klasse");
            klasser.AddOptions(klasseData);
            klasser.onValueChanged.AddListener(index => {
                if (index == 0) {
                    mapper.RemoveFilter("Klasse");
                } else {
                    mapper.ApplyFilter("Klasse", (us, e) => e.GetCellContents(us, table.GetColumn(1)).Text == klasseData[index]);
                }
            });


            filter.onEndEdit.AddListener(text => {
                Debug.Log("Filter " + text);
                if (string.IsNullOrEmpty(text)) {
                    mapper.RemoveFilter("Name");
                } else {
                    // Contains is ordinal and case-sensitive. The filter changes only when editing
                    // ends, and applying "Name" again replaces the previous name filter.
                    mapper.ApplyFilter("Name", (us, f) => f.GetCellContents(us, table.GetColumn(0)).Text.Contains(text));
                }
            });

			table.ShowData(tableData);
		}
    }
}

/*
 * Exercises the reports table controller against a real TableView with Danish texts. It checks
 * which reports get rows, what deleting one does, and how an open details row follows its report
 * when the table is sorted. WithReports builds the table, a Zenject container for the controller's
 * helpers and a proxy server, loads three reports, and hands them to the test body, switching the
 * language back afterwards. Rows and Click read and drive the table through its cells and buttons.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SmartLocalization;
using SytaRen.Screen;
using SytaRen.Table;
using SytaRen.TransferModel.Report;
using SytaRen.Web;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace SytaRen.Tests.UI
{
    [Collection("EngineLoop")]
    public class ReportTableControllerTests
    {
        /// <summary>
        /// Server that answers nothing and keeps the reports it is asked to save.
        /// </summary>
        public class SavingServer : DispatchProxy
        {
            /// <summary>
            /// Reports passed to SaveReportInfo, in call order.
            /// </summary>
            public List<ReportInfo> Saved = new List<ReportInfo>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == nameof(IServerAPI.SaveReportInfo))
                {
                    Saved.Add((ReportInfo)args[0]);
                }
                // SaveReportInfo and every other call return null.
                return null;
            }
        }

        /// <summary>
        /// Cells of the data rows, by layout row: the texts, and "bin" for the delete button.
        /// </summary>
        private static IEnumerable<string> Rows(TableView table)
        {
            // Row 0 is the header and is skipped. A cell with both a Button and an Image is
            // written as "bin@" plus its column, any other cell as its text, and cells are joined
            // with "|".
            return table.GetComponent<TableLayoutGroup>().GetCells()
                .Where(c => c.row > 0)
                .GroupBy(c => c.row)
                .OrderBy(g => g.Key)
                .Select(g => string.Join("|", g.OrderBy(c => c.column).Select(c =>
                    c.GetComponent<Button>() != null && c.GetComponent<Image>() != null ? "bin@" + c.column : c.GetComponent<TMP_Text>().text)))
                .ToList();
        }

        /// <summary>
        /// Details rows as a plain label; the scene's prefab is an engine asset.
        /// </summary>
        private class DetailsRows : IFactory<GuiReportDetailsRow>
        {
            /// <summary>
            /// Each call builds a fresh row whose label is a TextMeshPro text on the row's own
            /// object.
            /// </summary>
            public GuiReportDetailsRow Create()
            {
                var row = new GameObject("details").AddComponent<GuiReportDetailsRow>();
                Fields.Set(row, "label", row.gameObject.AddComponent<TextMeshProUGUI>());
                return row;
            }
        }

        /// <summary>
        /// The reports table with the program's Danish texts, filled with a January and a March report
        /// and a hidden one between them.
        /// </summary>
        private static void WithReports(Action<TableView, ReportTableController, ReportInfo, ReportInfo, SavingServer> test)
        {
            EngineLoop.Reset();
            // Danish makes the headers read Titel, Grundlag, Periode and Slet. The finally block
            // passes null to switch the language back.
            LanguageManager.Instance.ChangeLanguage("da-DK");
            try
            {
                var table = new GameObject("reports").AddComponent<TableView>();
                Fields.Set(table, "headerPrefab", new GameObject("header").AddComponent<TextMeshProUGUI>());
                Fields.Set(table, "textPrefab", new GameObject("text").AddComponent<TextMeshProUGUI>());
                var container = new DiContainer();
                // EventManager and UIHelpManager are bound as singles, so everything resolved from
                // this container shares one instance of each. The details factory builds its rows
                // through DetailsRows.
                container.Bind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
                container.Bind<UIHelpManager>().FromNew().AsSingle();
                container.BindFactory<GameObject, MarkdownTrigger, MarkdownTrigger.Factory>().FromFactory<MarkdownTrigger.Factory.Custom>();
                container.BindFactory<GuiReportDetailsRow, GuiReportDetailsRow.Factory>().FromFactory<DetailsRows>();
                var server = DispatchProxy.Create<IServerAPI, SavingServer>();
                var controller = new ReportTableController(table, container.Resolve<MarkdownTrigger.Factory>())
                {
                    EventManager = container.Resolve<EventManager>(),
                    Culture = CultureInfo.InvariantCulture,
                    Server = server,
                    DetailsFactory = container.Resolve<GuiReportDetailsRow.Factory>()
                };

                // The January report is created 50 days before the March report and the hidden one
                // 40 days before it.
                var day = new DateTimeOffset(2024, 3, 1, 0, 0, 0, TimeSpan.Zero);
                var january = new ReportInfo(11, 5, 100) { Title = "Januar", CreationTime = day.AddDays(-50) };
                var hidden = new ReportInfo(12, 5, 101) { Title = "Skjult", CreationTime = day.AddDays(-40), Hidden = true };
                var march = new ReportInfo(13, 5, 102) { Title = "Marts", CreationTime = day };
                // The reports go in newest first with the hidden one in the middle. Only the two
                // visible ones get rows, with January above March.
                controller.SetReports(new[] { march, hidden, january }, new ReportTemplate[0]);
                test(table, controller, january, march, (SavingServer)(object)server);
            }
            finally
            {
                LanguageManager.Instance.ChangeLanguage(null);
            }
        }

        [Fact]
        public void DeletingAReportHidesAndSavesItAndRemovesItsOwnRow()
        {
            WithReports((table, controller, january, march, server) =>
            {
                Assert.Equal(new[] { "Titel", "Grundlag", "Periode", "Slet" }, Enumerable.Range(0, 4).Select(c => table.GetHeader(c).text));
                // The third constructor argument shows in the Grundlag column, the period cell is
                // empty, and the bin sits in column 3.
                Assert.Equal(new[] { "Januar|100||bin@3", "Marts|102||bin@3" }, Rows(table));

                // RemoveReport is non-public, so it is reached through reflection, with null as
                // its first argument.
                typeof(ReportTableController).GetMethod("RemoveReport", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(controller, new object[] { null, january });

                Assert.True(january.Hidden);
                Assert.Equal(new[] { january }, server.Saved);
                Assert.Equal(new[] { "Marts|102||bin@3" }, Rows(table));
            });
        }

        [Fact]
        public void SortingWithDetailsOpenKeepsThemUnderTheirReport()
        {
            WithReports((table, controller, january, march, server) =>
            {
                // Finds the first text showing the given string and fires the Button on the same
                // object, as a click would.
                void Click(string text) => table.GetComponentsInChildren<TMP_Text>().First(t => t.text == text).GetComponent<Button>().onClick.Invoke();

                // Clicking a report's title opens its details row right under it.
                Click("Marts");
                Click("Titel");
                Click("Titel");
                // After two clicks on the Titel header, March comes first. Its details row, whose
                // label shows the title and 102 on separate lines, still sits under it.
                Assert.Equal(new[] { "Marts|102||bin@3", "Marts\n102\n", "Januar|100||bin@3" }, Rows(table));

                // Clicking the title again closes the details row.
                Click("Marts");
                Assert.Equal(new[] { "Marts|102||bin@3", "Januar|100||bin@3" }, Rows(table));
            });
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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
            public List<ReportInfo> Saved = new List<ReportInfo>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == nameof(IServerAPI.SaveReportInfo))
                {
                    Saved.Add((ReportInfo)args[0]);
                }
                return null;
            }
        }

        /// <summary>
        /// Cells of the data rows, by layout row: the texts, and "bin" for the delete button.
        /// </summary>
        private static IEnumerable<string> Rows(TableView table)
        {
            return table.GetComponent<TableLayoutGroup>().GetCells()
                .Where(c => c.row > 0)
                .GroupBy(c => c.row)
                .OrderBy(g => g.Key)
                .Select(g => string.Join("|", g.OrderBy(c => c.column).Select(c =>
                    c.GetComponent<Button>() != null && c.GetComponent<Image>() != null ? "bin@" + c.column : c.GetComponent<TMP_Text>().text)))
                .ToList();
        }

        [Fact]
        public void DeletingAReportHidesAndSavesItAndRemovesItsOwnRow()
        {
            EngineLoop.Reset();
            string resources = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(resources, "Localization"));
            File.WriteAllText(Path.Combine(resources, "Localization", "Language.test.txt"), "report.columns=Titel|Grundlag|Periode|Slet\n");
            string rootPath = Resources.RootPath;
            Resources.RootPath = resources;
            LanguageManager.Instance.ChangeLanguage("test");
            try
            {
                var table = new GameObject("reports").AddComponent<TableView>();
                Fields.Set(table, "headerPrefab", new GameObject("header").AddComponent<TextMeshProUGUI>());
                Fields.Set(table, "textPrefab", new GameObject("text").AddComponent<TextMeshProUGUI>());
                var container = new DiContainer();
                container.Bind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
                container.Bind<UIHelpManager>().FromNew().AsSingle();
                container.BindFactory<GameObject, MarkdownTrigger, MarkdownTrigger.Factory>().FromFactory<MarkdownTrigger.Factory.Custom>();
                var server = DispatchProxy.Create<IServerAPI, SavingServer>();
                var controller = new ReportTableController(table, container.Resolve<MarkdownTrigger.Factory>())
                {
                    EventManager = container.Resolve<EventManager>(),
                    Culture = CultureInfo.InvariantCulture,
                    Server = server
                };

                var day = new DateTimeOffset(2024, 3, 1, 0, 0, 0, TimeSpan.Zero);
                var january = new ReportInfo(11, 5, 100) { Title = "Januar", CreationTime = day.AddDays(-50) };
                var hidden = new ReportInfo(12, 5, 101) { Title = "Skjult", CreationTime = day.AddDays(-40), Hidden = true };
                var march = new ReportInfo(13, 5, 102) { Title = "Marts", CreationTime = day };
                controller.SetReports(new[] { march, hidden, january }, new ReportTemplate[0]);

                Assert.Equal(4, table.GetComponent<TableLayoutGroup>().GetCells().Count(c => c.row == 0));
                Assert.Equal(new[] { "Januar|100||bin@3", "Marts|102||bin@3" }, Rows(table));

                typeof(ReportTableController).GetMethod("RemoveReport", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(controller, new object[] { null, january });

                Assert.True(january.Hidden);
                Assert.Equal(new[] { january }, ((SavingServer)(object)server).Saved);
                Assert.Equal(new[] { "Marts|102||bin@3" }, Rows(table));
            }
            finally
            {
                LanguageManager.Instance.ChangeLanguage(null);
                Resources.RootPath = rootPath;
                Directory.Delete(resources, true);
            }
        }
    }
}

/*
 * Checks that a report survives JSON and keeps handing out component ids, and that graph data
 * compares and hashes by content.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SytaRen.TransferModel.Report;
using Xunit;

namespace SytaRen.Tests.TransferModel
{
    public class ReportTests
    {
        [Fact]
        public void LoadedReportHandsOutComponentIdsAfterTheHighest()
        {
            var report = new Report(5, 11, 12) { GlobalData = new Report.DataContent() };
            report.GlobalData.Components.Add(new Report.ComponentData { Id = 4, ComponentType = ReportComponentType.Graph });
            report.GlobalData.Components.Add(new Report.ComponentData { Id = 9, ComponentType = ReportComponentType.Notes });

            var loaded = JsonConvert.DeserializeObject<Report>(JsonConvert.SerializeObject(report));

            // Built without an id, the report still has none after loading.
            Assert.False(loaded.HasId());
            Assert.Equal(new long[] { 11, 12 }, loaded.Info.PlannedReadingIds);
            // The highest loaded component id is 9, so new ids continue from 10 and each call
            // takes the next one.
            Assert.Equal(10, loaded.GetNewComponentId());
            Assert.Equal(11, loaded.GetNewComponentId());
        }

        [Fact]
        public void GraphsEqualByContentHashAlike()
        {
            GraphData Graph() => new GraphData
            {
                Points = new List<GraphData.Point> { new GraphData.Point("a", 1, 0.5f, 2, 3) },
                Legends = new List<string> { "wpm" },
                Toggled = new List<bool> { true },
            };

            // Two separately built graphs with the same points, legends and toggles are equal and
            // hash alike, as do their points.
            Assert.Equal(Graph(), Graph());
            Assert.Equal(Graph().GetHashCode(), Graph().GetHashCode());
            Assert.Equal(Graph().Points[0].GetHashCode(), Graph().Points[0].GetHashCode());
        }
    }
}

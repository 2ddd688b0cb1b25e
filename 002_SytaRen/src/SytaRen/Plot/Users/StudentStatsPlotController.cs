using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using SytaRen.Reports;
using SytaRen.TransferModel.Report;
using SytaRen.TransferModel.User;
using UnityEngine;

namespace SytaRen.Plot.Users
{
    /// <summary>
    /// The analysis tab of the teacher's main screen: words per minute seen and presented by
    /// each visible student, by name.
    /// </summary>
    public class StudentStatsPlotController : MonoBehaviour
    {
        [SerializeField]
        private MultiGraph graph = null;

        private List<UserStats> students = new List<UserStats>();

        public void SetStudents(IEnumerable<UserStats> students)
        {
            this.students = students.ToList();
        }

        public void Refresh()
        {
            var shown = students.Where(s => s.IsVisible).OrderBy(s => s.User.FullName).ToList();
            var points = shown.Select((s, i) => new GraphData.Point(s.User.FullName, i, 0.5f, s.SeenWPM, s.PresentedWPM));
            var legends = new[] { LanguageManager.Instance.GetTextValue("plot.seenwpm"), LanguageManager.Instance.GetTextValue("plot.presentedwpm") };
            graph.SetData(points, legends, new[] { true, true });
        }
    }
}

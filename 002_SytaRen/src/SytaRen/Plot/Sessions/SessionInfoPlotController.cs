/*
 * Plots a student's reading sessions as two lines of words per minute, with one point per session,
 * sorted by start time and labelled with its local short date. A PredicateFilter reads and writes
 * the onlyCompleted flag, so the toggle, the stored settings and the filter all share one value.
 * SetSessions and toggle changes both end in Refresh, which rebuilds the whole graph. Refresh
 * calls Start itself, so the toggle listener is wired before the first plot even if Unity has not
 * yet run Start.
 */
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using SytaRen.Extensions;
using SytaRen.Reports;
using SytaRen.TransferModel.Report;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Plot.Sessions
{
    /// <summary>
    /// The analysis tab of a student: words per minute seen and presented in each reading
    /// session, in time order. A toggle limits the plot to completed sessions; with limited
    /// options the toggle is not offered.
    /// </summary>
    public class SessionInfoPlotController : MonoBehaviour
    {
        private const string FILTER_COMPLETED = "completed";

        [SerializeField]
        private MultiGraph graph = null;
        [SerializeField]
        private TMP_Text labelTitle = null;
        [SerializeField]
        private Toggle toggleCompleted = null;

        private readonly PredicateFilter<SessionInfo> filterCompleted;
        private bool onlyCompleted = false;
        private List<SessionInfo> sessions = new List<SessionInfo>();
        /// <summary>
        /// Guards Start so the toggle listener is added only once, since Refresh calls Start on
        /// every refresh.
        /// </summary>
        private bool started = false;

        public SessionInfoPlotController()
        {
            // The predicate, getter and setter all close over onlyCompleted. With the flag off
            // every session matches; with it on, only sessions whose IsCompleted is true. Restored
            // settings must be a boxed bool, because the setter casts directly.
            filterCompleted = new PredicateFilter<SessionInfo>(FILTER_COMPLETED, (s, all) => !onlyCompleted || s.IsCompleted,
                () => onlyCompleted, v => onlyCompleted = (bool)v);
        }

        private void Start()
        {
            if (!started)
            {
                toggleCompleted.isOn = onlyCompleted;
                toggleCompleted.onValueChanged.AddListener(isOn =>
                {
                    onlyCompleted = isOn;
                    Refresh();
                });
                started = true;
            }
        }

        public void SetUser(User user)
        {
            labelTitle.SetTextSafe(user?.FullName);
        }

        public void SetSessions(IEnumerable<SessionInfo> sessions, bool showLimitedOptions)
        {
            this.sessions = sessions.ToList();
            // Hiding the toggle does not reset onlyCompleted, so a filter that was set earlier
            // still applies when only limited options are shown.
            toggleCompleted.gameObject.SetActive(!showLimitedOptions);
            Refresh();
        }

        /// <summary>
        /// Applies stored filter settings, keyed by filter id.
        /// </summary>
        public void SetFilterSettings(Dictionary<string, object> settings)
        {
            if (settings != null && settings.TryGetValue(filterCompleted.GetID(), out object value))
            {
                filterCompleted.SetSettings(value);
                // A Toggle fires onValueChanged only when isOn actually changes, so the plot
                // refreshes here only if the value differs and the listener from Start is already
                // attached.
                toggleCompleted.isOn = onlyCompleted;
            }
        }

        public void Refresh()
        {
            Start();
            var shown = sessions.Where(s => filterCompleted.Matches(s, sessions)).OrderBy(s => s.GlobalStartTime).ToList();
            // Each session takes column i with fraction 0.5, so x = i + 0.5. For example, three
            // sessions sit at 0.5, 1.5 and 2.5, however far apart in time they were. The first
            // plot value is seen WPM and the second is presented WPM, matching the order of the
            // legends.
            var points = shown.Select((s, i) => new GraphData.Point(s.GlobalStartTime.ToLocalTime().ToString("d"), i, 0.5f, s.SeenWPM, s.PresentedWPM));
            var legends = new[] { LanguageManager.Instance.GetTextValue("plot.seenwpm"), LanguageManager.Instance.GetTextValue("plot.presentedwpm") };
            graph.SetData(points, legends, new[] { true, true });
        }
    }
}

/*
 * Drives the session focus-words panel with a session built in code and checks the three word
 * tables it fills and the analytics it sends. Word lists are served from a temporary resources
 * folder, the panel's fields are set by name, and a proxy stands in for the server. SetSession
 * comes before OnEnable, which builds the tables. Calling OnEnable again after the session changes
 * rebuilds them from the new data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using SytaRen.Table;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using SytaRen.Web;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SytaRen.Tests.UI
{
    /// <summary>
    /// Being in the EngineLoop collection keeps xUnit from running this test in parallel with the
    /// other engine-loop tests.
    /// </summary>
    [Collection("EngineLoop")]
    public class GuiSessionFocusWordsTests
    {
        /// <summary>
        /// Server that answers nothing and keeps the analytics it is sent.
        /// </summary>
        public class AnalyticsServer : DispatchProxy
        {
            /// <summary>
            /// Each SendAnalytics call is kept as its measurement name and tag dictionary, in call
            /// order.
            /// </summary>
            public List<(string Measurement, Dictionary<string, string> Tags)> Sent = new List<(string, Dictionary<string, string>)>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == nameof(IServerAPI.SendAnalytics))
                {
                    Sent.Add(((string)args[0], (Dictionary<string, string>)args[1]));
                }
                // Every call, SendAnalytics included, returns null.
                return null;
            }
        }

        private static T Make<T>(string name) where T : Component
        {
            return new GameObject(name).AddComponent<T>();
        }

        /// <summary>
        /// One page of words; each fixation rests on one word for the given seconds.
        /// </summary>
        private static SessionData Session(string[] words, float[] fixationSeconds)
        {
            // Words get a WordIndex equal to their position. The page-change event for page 0 at
            // time 0 is what lets the words count as presented.
            var data = new SessionData { Info = new SessionInfo { Id = 7, UserId = 3, LengthSeconds = 60, User = new User { FullName = "Ida Holm" } } };
            var page = new PageLayout { Words = words.Select((w, i) => new WordMeasure { Word = w, WordIndex = i }).ToList() };
            data.BookLayout = new BookLayout();
            data.BookLayout.AddPageMeasures(0, page);
            data.Events.Add(new SessionData.SessionEvent(SessionData.SessionEventType.PageChange, 0, 0f));
            float time = 0;
            // Fixations run back to back, and fixation i always lands on word i. With durations
            // {1, 3, 4, 2.5, 0.5}, fixation 2 spans 4 s to 8 s.
            for (int i = 0; i < fixationSeconds.Length; i++)
            {
                data.CleanedScanpath.AddLast(new SessionData.ScanpathPoint
                {
                    Parent = data, Fixation = i, WordIndex = i, Hit = SessionData.ScanpathPoint.HitType.Word,
                    StartTime = time, EndTime = time + fixationSeconds[i]
                });
                time += fixationSeconds[i];
            }
            return data;
        }

        private static FixationAttention Focus(long id, int fixation, long type = 8, bool hidden = false)
        {
            // Each focus point covers exactly one fixation, and the type defaults to 8.
            return new FixationAttention { Id = id, TypeId = type, Hidden = hidden, FixationIndices = new List<int> { fixation } };
        }

        private static IEnumerable<string> Rows(TableLayoutGroup table)
        {
            // Cell texts are grouped by layout row with rows in order, and each row's cells are
            // joined by a space in column order.
            return table.GetCells()
                .GroupBy(c => c.row)
                .OrderBy(g => g.Key)
                .Select(g => string.Join(" ", g.OrderBy(c => c.column).Select(c => c.GetComponent<TMP_Text>().text)))
                .ToList();
        }

        [Fact]
        public void VisibleFocusPointsAreGroupedByWordLongestFirstIntoTheWordListTables()
        {
            EngineLoop.Reset();
            var culture = CultureInfo.CurrentCulture;
            // The invariant culture makes seconds print with a dot, as in "3.5s". The original
            // culture is restored in finally.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string resources = Path.Combine(Path.GetTempPath(), "focuswords-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(resources, "WordTypes"));
            // The 120 list holds hund and kat, and the 360 list holds hund and bil. A word on
            // neither list goes to the remaining table.
            File.WriteAllText(Path.Combine(resources, "WordTypes", "wordtype.120words.txt"), "hund\nkat\n");
            File.WriteAllText(Path.Combine(resources, "WordTypes", "wordtype.360words.txt"), "hund\nbil\n");
            string rootPath = Resources.RootPath;
            Resources.RootPath = resources;
            try
            {
                var data = Session(new[] { "hund", "kat", "bil", "Hund", "sol" }, new[] { 1f, 3f, 4f, 2.5f, 0.5f });
                data.AddAttention(Focus(1, 0));
                data.AddAttention(Focus(2, 1));
                // Of the two bil points, one is hidden and the other has type 3. Neither is
                // counted, so bil is missing from table360 even though it is on that list.
                data.AddAttention(Focus(3, 2, hidden: true));
                data.AddAttention(Focus(4, 2, type: 3));
                data.AddAttention(Focus(5, 3));
                data.AddAttention(Focus(6, 4));

                var focusWords = Make<GuiSessionFocusWords>("focus");
                var prefab = Make<TextMeshProUGUI>("prefab");
                prefab.gameObject.AddComponent<LayoutElement>();
                var dropdown = Make<TMP_Dropdown>("view");
                dropdown.options.Add(new TMP_Dropdown.OptionData("frequent"));
                dropdown.options.Add(new TMP_Dropdown.OptionData("long"));
                var tables = new[] { "table120", "table360", "tableRemaining" }.ToDictionary(n => n, n => Make<TableLayoutGroup>(n));
                // Tables, headers and print buttons are set on the panel by field name.
                foreach (var table in tables)
                {
                    Fields.Set(focusWords, table.Key, table.Value);
                }
                foreach (var header in new[] { "headerTable120", "headerTable360", "headerTableRemaining" })
                {
                    Fields.Set(focusWords, header, Make<TextMeshProUGUI>(header));
                }
                foreach (var button in new[] { "print120", "print360", "printRemaining" })
                {
                    Fields.Set(focusWords, button, Make<Button>(button));
                }
                Fields.Set(focusWords, "attentionNotesTextPrefab", prefab);
                Fields.Set(focusWords, "viewDropdown", dropdown);
                var server = DispatchProxy.Create<IServerAPI, AnalyticsServer>();
                focusWords.Server = server;
                focusWords.EventManager = Make<EventManager>("events");

                // An empty user array goes along with the session. This call must come before
                // OnEnable.
                focusWords.SetSession(data, new User[0]);
                focusWords.OnEnable();

                // hund: 1 s + 2.5 s over two focus points ("Hund" is the same word), seen twice on the page; kat 3 s; sol 0.5 s.
                Assert.Equal(new[] { "hund (3.5s, 2/2)", "kat (3.0s, 1/1)" }, Rows(tables["table120"]));
                Assert.Equal(new[] { "hund (3.5s, 2/2)" }, Rows(tables["table360"]));
                Assert.Equal(new[] { "sol (0.5s, 1/1)" }, Rows(tables["tableRemaining"]));
                // Words that are on neither list are shown in bold.
                Assert.True(tables["tableRemaining"].GetCells().All(c => (c.GetComponent<TMP_Text>().fontStyle & FontStyles.Bold) != 0));

                var lists = ((AnalyticsServer)(object)server).Sent
                    .Where(s => s.Measurement == "GuiReplay_FocusWords_FocusWordList")
                    .Select(s => s.Tags["List"] + "=" + s.Tags["Words"]);
                // One FocusWordList measurement is sent per table, tagged with its list name and
                // word count: two words for the 120 table, one for the 360 table, and one for the
                // remaining table, which is tagged Not360.
                Assert.Equal(new[] { "List120=2", "List360=1", "Not360=1" }, lists);

                // Without the page-arrival event, no word counts as presented.
                data.Events.Clear();
                // OnEnable rebuilds the tables from the changed session. Seconds and focus counts
                // stay the same.
                focusWords.OnEnable();
                Assert.Equal(new[] { "hund (3.5s, 2/0)", "kat (3.0s, 1/0)" }, Rows(tables["table120"]));
                Assert.Equal(new[] { "sol (0.5s, 1/0)" }, Rows(tables["tableRemaining"]));
            }
            finally
            {
                // The global root path and culture are put back before the temporary folder is
                // deleted.
                Resources.RootPath = rootPath;
                CultureInfo.CurrentCulture = culture;
                Directory.Delete(resources, true);
            }
        }
    }
}

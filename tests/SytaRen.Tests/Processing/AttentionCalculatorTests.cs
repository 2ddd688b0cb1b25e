using System.Collections.Generic;
using System.Linq;
using LorbeVik.Processing.Attentions;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Session;
using Xunit;
using static SytaRen.TransferModel.Session.SessionData;

namespace SytaRen.Tests.Processing
{
    public class AttentionCalculatorTests
    {
        /// <summary>
        /// One page: words 0 and 1 on the first line, word 2 first on the second line. Fixations:
        /// 0-2 dwell on word 0 for 2.2 s, 3 jumps to word 2 on the next line, 4-5 look at the
        /// picture for 2.1 s.
        /// </summary>
        private static SessionData MakeSession()
        {
            var page = new PageLayout();
            page.Words.Add(new WordMeasure("Der", "Der", 0, 0, 20, false, false, new JsonRect(10, 100, 20, 10), new List<float> { 5, 5, 10 }));
            page.Words.Add(new WordMeasure("var", "var", 1, 1, 20, false, false, new JsonRect(40, 100, 20, 10), new List<float> { 6, 7, 7 }));
            page.Words.Add(new WordMeasure("engang", "engang", 2, 2, 20, false, false, new JsonRect(10, 80, 30, 10), new List<float> { 5, 5, 5, 5, 5, 5 }));
            var layout = new BookLayout();
            layout.AddPageMeasures(0, page);
            var session = new SessionData { BookLayout = layout };

            AddFixation(session, 0, ScanpathPoint.HitType.Word, 0, 0.0f, 0.8f);
            AddFixation(session, 1, ScanpathPoint.HitType.Word, 0, 0.85f, 1.6f);
            AddFixation(session, 2, ScanpathPoint.HitType.Word, 0, 1.65f, 2.3f);
            AddFixation(session, 3, ScanpathPoint.HitType.Word, 2, 2.4f, 2.6f);
            AddFixation(session, 4, ScanpathPoint.HitType.outside, null, 3.0f, 4.0f);
            AddFixation(session, 5, ScanpathPoint.HitType.outside, null, 4.1f, 5.2f);
            return session;
        }

        /// <summary>
        /// Two scanpath points per fixation, splitting its time.
        /// </summary>
        private static void AddFixation(SessionData session, int fixation, ScanpathPoint.HitType hit, int? word, float start, float end)
        {
            float middle = (start + end) / 2;
            foreach (var (from, to) in new[] { (start, middle), (middle, end) })
            {
                session.CleanedScanpath.AddLast(new ScanpathPoint
                {
                    Parent = session,
                    Fixation = fixation,
                    Hit = hit,
                    WordIndex = word,
                    StartTime = from,
                    EndTime = to
                });
            }
        }

        private static List<int[]> Matches(AttentionCalculator calculator, long id)
        {
            return calculator.FindMatches(id).Select(m => m.MatchIndices.ToArray()).ToList();
        }

        [Fact]
        public void FindsDwellingLineJumpAndLookingAway()
        {
            var calculator = new AttentionCalculator(MakeSession());

            // 3: at least 2 s on the same word.
            Assert.Equal(new[] { new[] { 0, 1, 2 } }, Matches(calculator, 3));
            // 4: from a word to the first word of the next line, two words on.
            Assert.Equal(new[] { new[] { 2, 3 } }, Matches(calculator, 4));
            // 1: at least 2 s outside the text.
            Assert.Equal(new[] { new[] { 4, 5 } }, Matches(calculator, 1));
        }

        [Fact]
        public void UnknownAttentionIdFindsNothing()
        {
            Assert.Empty(new AttentionCalculator(MakeSession()).FindMatches(5));
        }
    }
}

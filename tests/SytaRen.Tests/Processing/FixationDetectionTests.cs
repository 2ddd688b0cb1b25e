/*
 * Checks the IVT and I2MC fixation detectors on synthetic gaze from GazeSample.Generate: two
 * fixations at set points, joined by SACCADE_SAMPLES samples. Each test checks how many fixations
 * come out, where each lies by its mean x, and that the start and end times follow the first and
 * last samples. The cases include samples without coordinates and a jump small enough for I2MC to
 * merge the two fixations.
 */
using System.Linq;
using System.Numerics;
using LorbeVik.Processing.EyeTracking.I2MC;
using LorbeVik.Processing.EyeTracking.IVT;
using Xunit;

namespace SytaRen.Tests.Processing
{
    public class FixationDetectionTests
    {
        private const int SAMPLES_EACH = 60;
        private const int SACCADE_SAMPLES = 4;

        [Fact]
        public void IvtFindsBothFixationsIncludingTheFirst()
        {
            // The two centres are 500 px apart in x, so the mean x of each fixation must fall in
            // its own range below.
            var gaze = GazeSample.Generate(SAMPLES_EACH, SACCADE_SAMPLES, new Vector2(100, 100), new Vector2(600, 120));

            var fixations = new IVT().DetectEvents(gaze).ToList();

            Assert.Equal(2, fixations.Count);
            Assert.All(fixations, f => Assert.Equal(IVT.EventType.Fixation, f.EventType));
            // The first fixation must start at the first sample, at time 0, so no leading samples
            // are dropped.
            Assert.Equal(0f, fixations[0].StartTime);
            Assert.InRange(fixations[0].Samples.Average(s => s.GetAvgCoords().Value.X), 95, 105);
            Assert.InRange(fixations[1].Samples.Average(s => s.GetAvgCoords().Value.X), 595, 605);
            // The last fixation runs to the end of the last sample, not to its start.
            Assert.Equal(gaze.Last().EndTime, fixations[1].EndTime);
        }

        [Fact]
        public void I2mcFindsBothFixationsAndNotTheSaccade()
        {
            var gaze = GazeSample.Generate(SAMPLES_EACH, SACCADE_SAMPLES, new Vector2(100, 100), new Vector2(600, 120));

            // With no minimum duration, only the weight cutoff keeps the saccade out.
            var fixations = MakeI2mc(minFixDur: 0).GetFixations(gaze, new I2MC.DataParams { Frequency = GazeSample.FREQUENCY }).ToList();

            Assert.Equal(2, fixations.Count);
            Assert.Equal(0f, fixations[0].StartTime);
            // These ranges are wider on the side facing the other fixation (95 to 110, 590 to
            // 605). That allows each mean to be pulled a little toward the saccade.
            Assert.InRange(fixations[0].Samples.Average(s => s.GetAvgCoords().Value.X), 95, 110);
            Assert.InRange(fixations[1].Samples.Average(s => s.GetAvgCoords().Value.X), 590, 605);
            Assert.Equal(gaze.Last().EndTime, fixations[1].EndTime);
        }

        [Fact]
        public void I2mcFindsTheFixationsAroundLostTracking()
        {
            // Tracking is lost for the first samples and, for two samples, within the first fixation.
            var gaze = GazeSample.Generate(SAMPLES_EACH, SACCADE_SAMPLES, new Vector2(100, 100), new Vector2(600, 120))
                .Select((s, i) => i < 3 || i == 30 || i == 31 ? new GazeSample(s.StartTime, null) : s).ToList();

            var fixations = MakeI2mc(minFixDur: 0).GetFixations(gaze, new I2MC.DataParams { Frequency = GazeSample.FREQUENCY }).ToList();

            Assert.Equal(2, fixations.Count);
            // No sample without coordinates may end up inside a fixation.
            Assert.All(fixations.SelectMany(f => f.Samples), s => Assert.NotNull(s.GetAvgCoords()));
            // Samples 0 to 2 have no coordinates, so the first fixation has to start at the fourth
            // sample.
            Assert.Equal(gaze[3].StartTime, fixations[0].StartTime);
            Assert.InRange(fixations[0].Samples.Average(s => s.GetAvgCoords().Value.X), 95, 110);
            Assert.InRange(fixations[1].Samples.Average(s => s.GetAvgCoords().Value.X), 590, 605);
        }

        /// <summary>
        /// Every test uses the same I2MC settings; only the minimum fixation duration varies. It is
        /// 40 by default and 0 where a test needs the weight cutoff alone to separate the
        /// fixations.
        /// </summary>
        private static I2MC MakeI2mc(float minFixDur = 40)
        {
            return new I2MC(new I2MC.Settings
            {
                InterpWindowTime = 100,
                WindowTime = 200,
                StepTime = 20,
                CutoffStd = 2,
                MaxMergeTime = 30,
                MaxMergeDist = 30,
                MinFixDur = minFixDur
            });
        }

        [Fact]
        public void I2mcMergesFixationsCloseInTimeAndPlace()
        {
            // A 10 px jump is a change the clustering weighs, but the two parts are close enough
            // to be one fixation.
            var gaze = GazeSample.Generate(SAMPLES_EACH, 0, new Vector2(100, 100), new Vector2(110, 100));
            // There are no saccade samples, and the second point is 10 px to the right, which is
            // below the MaxMergeDist of 30. With the default minimum duration, both halves must
            // come back as one fixation.
            var fixations = MakeI2mc().GetFixations(gaze, new I2MC.DataParams { Frequency = GazeSample.FREQUENCY }).ToList();

            Assert.Single(fixations);
            Assert.Equal(0f, fixations[0].StartTime);
            // The merged fixation keeps the first part's start and the second part's end.
            Assert.Equal(gaze.Last().EndTime, fixations[0].EndTime);
        }
    }
}

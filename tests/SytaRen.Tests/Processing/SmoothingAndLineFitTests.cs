/*
 * Tests the Savitzky-Golay smoother and VertAccAdjust, which finds the vertical offset between
 * gaze samples and expected text line heights. The smoother checks cover a quadratic kept exact in
 * the interior, the 7-point weights, and a constant kept up to the edges. The line fit checks
 * cover an offset found from three evenly spaced lines, and null where the lines are irregular,
 * too few, or cannot be found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using LorbeVik.Processing;
using LorbeVik.Processing.EyeTracking;
using LorbeVik.Processing.EyeTracking.VertAccAdjust;
using Xunit;

namespace SytaRen.Tests.Processing
{
    public class SmoothingAndLineFitTests
    {
        [Fact]
        public void SavitzkyGolayKeepsAQuadraticAwayFromTheEdges()
        {
            // A second-degree polynomial is reproduced exactly by a quadratic fit, so interior
            // points must match to 9 decimals. The three points at each end are left out of the
            // check.
            double[] data = Enumerable.Range(0, 20).Select(i => 0.5 * i * i - 3 * i + 2).ToArray();

            double[] smoothed = new SavitzkyGolay(3, 2, "mirror").Smooth(data);

            Assert.Equal(data.Length, smoothed.Length);
            for (int i = 3; i < data.Length - 3; i++)
                Assert.Equal(data[i], smoothed[i], 9);
        }

        [Fact]
        public void SavitzkyGolayWeightsAndMirroredEdges()
        {
            // Three points on each side with order 2 give the weights (-2, 3, 6, 7, 6, 3, -2) /
            // 21, which sum to 1.
            var coefficients = SavitzkyGolay.ComputeCoefficients(3, 3, 2).Coeffs[0];
            Assert.Equal(new[] { -2, 3, 6, 7, 6, 3, -2 }.Select(c => c / 21.0), coefficients, new DoubleComparer(1e-12));

            // Mirroring repeats the edge samples, so a constant stays constant up to the edges.
            Assert.All(new SavitzkyGolay().Smooth(Enumerable.Repeat(4.0, 10).ToArray()), v => Assert.Equal(4.0, v, 9));
            // (1, 0, 2) gives too few points for an order 2 fit, so an ArgumentException is
            // expected.
            Assert.Throws<System.ArgumentException>(() => SavitzkyGolay.ComputeCoefficients(1, 0, 2));
        }

        /// <summary>
        /// Each line gets ten samples 20 px apart in x, with times starting at the line's index.
        /// The y values cycle through 1 below, on, and 1 above the line. For i = 0 to 9 the offsets
        /// are -1, 0, 1 three times plus a final -1, which averages -0.1.
        /// </summary>
        private static IEnumerable<IGazePoint> PointsOnLines(params float[] lineYs)
        {
            return lineYs.SelectMany((y, line) => Enumerable.Range(0, 10)
                .Select(i => (IGazePoint)new GazeSample(line + i * 0.1f, new Vector2(20 * i, y + (i % 3) - 1))));
        }

        [Fact]
        public void VertAccAdjustGivesTheMeanOffsetFromTheLineCentres()
        {
            // Lines read 10 below where they were expected, with the expected spacing; the samples
            // average 0.1 above their line.
            float? offset = new VertAccAdjust().OptimizeOffset(PointsOnLines(110, 160, 210), new float[] { 100, 150, 200 });

            Assert.NotNull(offset);
            // Each line's samples average y - 0.1, for example 109.9 against an expected 100. The
            // mean offset is therefore 9.9, compared to one decimal.
            Assert.Equal(9.9f, offset.Value, 1);
        }

        [Fact]
        public void VertAccAdjustRejectsIrregularSpacingAndTooFewLines()
        {
            var adjust = new VertAccAdjust();

            Assert.Null(adjust.OptimizeOffset(PointsOnLines(100, 130, 220), new float[] { 100, 150, 200 }));
            // All points at one height cannot be split into three lines.
            var oneLine = Enumerable.Range(0, 10).Select(i => (IGazePoint)new GazeSample(i * 0.1f, new Vector2(20 * i, 100)));
            Assert.Null(adjust.OptimizeOffset(oneLine, new float[] { 100, 150, 200 }));
            // One expected line gives no spacing to compare.
            Assert.Null(adjust.OptimizeOffset(oneLine, new float[] { 100 }));
        }

        /// <summary>
        /// Treats doubles within the tolerance as equal. GetHashCode is a constant, so hashing can
        /// never separate two values that compare as equal.
        /// </summary>
        private class DoubleComparer : IEqualityComparer<double>
        {
            private readonly double tolerance;
            public DoubleComparer(double tolerance) { this.tolerance = tolerance; }
            public bool Equals(double x, double y) => System.Math.Abs(x - y) <= tolerance;
            public int GetHashCode(double obj) => 0;
        }
    }
}

/*
 * Builds synthetic gaze for the eye-tracking detector tests. Each GazeSample lasts one 120 Hz
 * period and reports the same position for the average, left and right eye. Generate lays out
 * fixations at the given targets with a small jitter and joins them with straight-line saccade
 * samples. Add timestamps each sample from its place in the list, so the samples follow on with no
 * gap.
 */
using System.Collections.Generic;
using System.Numerics;
using LorbeVik.Processing.EyeTracking;

namespace SytaRen.Tests.Processing
{
    /// <summary>
    /// A gaze sample for the detectors, and generated gaze: fixations joined by saccades at 120 Hz.
    /// </summary>
    internal class GazeSample : IGazePoint
    {
        /// <summary>
        /// At 120 Hz each sample lasts about 8.33 ms.
        /// </summary>
        public const int FREQUENCY = 120;

        /// <summary>
        /// A null position is passed through unchanged by all three coordinate getters.
        /// </summary>
        private readonly Vector2? position;

        public float StartTime { get; }
        public float EndTime { get; }

        public GazeSample(float startTime, Vector2? position)
        {
            StartTime = startTime;
            EndTime = startTime + 1f / FREQUENCY;
            this.position = position;
        }

        public Vector2? GetAvgCoords() => position;
        public Vector2? GetLeftCoords() => position;
        public Vector2? GetRightCoords() => position;

        /// <summary>
        /// samplesEach samples at each target with a ±1 px jitter, moving between targets in
        /// saccadeSamples steps.
        /// </summary>
        internal static List<IGazePoint> Generate(int samplesEach, int saccadeSamples, params Vector2[] targets)
        {
            var samples = new List<IGazePoint>();
            for (int t = 0; t < targets.Length; t++)
            {
                if (t > 0)
                {
                    // The step fraction runs from 1/(saccadeSamples+1) to
                    // saccadeSamples/(saccadeSamples+1), leaving out both targets; with 3 steps
                    // the fractions are 0.25, 0.5 and 0.75.
                    for (int s = 1; s <= saccadeSamples; s++)
                        Add(samples, Vector2.Lerp(targets[t - 1], targets[t], s / (saccadeSamples + 1f)));
                }
                // The jitter cycles through (1,1), (-1,-1), (1,-1), (-1,1), (1,-1), (-1,-1) for s
                // = 0 to 5, so the fixation stays within 1 px of its target.
                for (int s = 0; s < samplesEach; s++)
                    Add(samples, targets[t] + new Vector2(s % 2 == 0 ? 1 : -1, s % 3 == 0 ? 1 : -1));
            }
            return samples;
        }

        private static void Add(List<IGazePoint> samples, Vector2 position)
        {
            // The start time is the sample's index over 120; for example, index 12 starts at 0.1
            // s.
            samples.Add(new GazeSample(samples.Count / (float)FREQUENCY, position));
        }
    }
}

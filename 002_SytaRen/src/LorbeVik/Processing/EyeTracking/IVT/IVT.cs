/*
 * Labels gaze samples by a velocity threshold. Velocity is the distance between consecutive
 * average coordinates, smoothed with a Savitzky-Golay filter. Runs of low-velocity samples long
 * enough become fixations with ids from 1; shorter runs are merged into the surrounding saccade
 * labels. Only fixation events are returned, each grouping the samples that share an id. Stages
 * are timed with one stopwatch and written to debug output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;

namespace LorbeVik.Processing.EyeTracking.IVT
{
	public class IVT
	{
		/// <summary>
		/// Compared with the smoothed distance between consecutive samples, in average-coordinate
		/// units per sample, with no division by time.
		/// </summary>
		private const int VEL_THRESHOLD = 16;
		/// <summary>
		/// Counted in samples.
		/// </summary>
		private const int FIX_MINIMUM_LENGTH = 4;
		private const int SAVGOL_WINDOW = 3;
		private const int SAVGOL_POL_ORDER = 2;
		private readonly SavitzkyGolay savgol;
		private readonly System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

		public IVT()
		{
			sw.Start();
			savgol = new SavitzkyGolay(SAVGOL_WINDOW, SAVGOL_POL_ORDER, "mirror");
			sw.Stop();
			System.Diagnostics.Debug.WriteLine($"IVT Constructor: {sw.ElapsedMilliseconds} ms");
		}

		public IEnumerable<Event> DetectEvents(IEnumerable<IGazePoint> gazeData)
		{
			sw.Restart();
			// Every point needs average coordinates, or .Value throws. A null prev gives 0.
			double DistanceBetweenPoints(IGazePoint cur, IGazePoint prev)
			{
				if(prev == null)
					return 0.0;
				return Math.Sqrt(Math.Pow(cur.GetAvgCoords().Value.X - prev.GetAvgCoords().Value.X, 2) + Math.Pow(cur.GetAvgCoords().Value.Y - prev.GetAvgCoords().Value.Y, 2));
			}

			var velocity = gazeData.SelectByPrev(DistanceBetweenPoints);
			var smoothed = savgol.Smooth(velocity.ToArray()).ToList();
			System.Diagnostics.Debug.WriteLine("IVT DetectEvents Smoothed: {0} ms", sw.ElapsedMilliseconds);
			sw.Restart();
			// Fixation ids start at 1 because 0 in fixations marks samples outside any fixation.
			int fixIndex = 1;
			int sacIndex = 0;
			int fixCounter = 0;
			int sacCounter = 0;
			int[] fixations = new int[smoothed.Count];
			int[] saccades = new int[smoothed.Count];

			for(int i = 0; i < smoothed.Count; i++)
			{
				// Example, threshold 16, smoothed [1,2,3,4,20,2,30]: samples 0–3 get fixation 1
				// when 20 arrives. Sample 4 gets saccade 0 when 2 arrives. That lone 2 falls back
				// to saccade 0 at 30, and sample 6 joins saccade 0 after the loop.
				if(Math.Abs(smoothed[i]) <= VEL_THRESHOLD)
				{
					fixCounter++;
					if(sacCounter >= 1)
					{
						PrimitiveUtils.Range(i - sacCounter, i - 1).ForEach(j => saccades[j] = sacIndex);
						sacIndex++;
						sacCounter = 0;
					}
				}
				else
				{
					sacCounter++;
					if(fixCounter >= FIX_MINIMUM_LENGTH)
					{
						PrimitiveUtils.Range(i - fixCounter, i - 1).ForEach(j => fixations[j] = fixIndex);
						fixIndex++;
						fixCounter = 0;
					}
					else if(fixCounter >= 1)
					{
						// Merges sandwiched fix between saccades
						sacIndex = Math.Max(0, sacIndex - 1);
						// Lowering sacIndex gives the short run the id of the saccade before it.
						PrimitiveUtils.Range(i - fixCounter, i - 1).ForEach(j => saccades[j] = sacIndex);
						fixCounter = 0;
					}
				}
			}

			// A run is labelled only when the opposite kind begins, so the run still open at the
			// end is labelled here by the same rules.
			int n = smoothed.Count;
			if(sacCounter > 0)
			{
				PrimitiveUtils.Range(n - sacCounter, n - 1).ForEach(j => saccades[j] = sacIndex);
			}
			else if(fixCounter >= FIX_MINIMUM_LENGTH)
			{
				PrimitiveUtils.Range(n - fixCounter, n - 1).ForEach(j => fixations[j] = fixIndex);
			}
			else if(fixCounter > 0)
			{
				PrimitiveUtils.Range(n - fixCounter, n - 1).ForEach(j => saccades[j] = sacIndex);
			}

			System.Diagnostics.Debug.WriteLine($"IVT DetectEvents Detected: {sw.ElapsedMilliseconds} ms");
			sw.Restart();
			// Fixation indices start at 1; key 0 is the default for unlabelled samples and is
			// dropped.
			var res = PrimitiveUtils.Range(0, fixations.Length - 1)
				.GroupBy(i => fixations[i])
				.Where(g => g.Key != 0)
				.Select(g => new Event
				{
					EventType = EventType.Fixation,
					Samples = g.Select(ii => gazeData.Skip(ii).First())
				}).ToList();
			System.Diagnostics.Debug.WriteLine($"IVT DetectEvents Packaged: {sw.ElapsedMilliseconds} ms");
			sw.Restart();
			return res;
		}

		/// <summary>
		/// DetectEvents produces only Fixation events.
		/// </summary>
		public enum EventType
		{
			None, Fixation, Saccade, Glissade
		}

		public class Event
		{
			public EventType EventType { get; set; }
			/// <summary>
			/// From DetectEvents this is a deferred query that picks input samples by position, so
			/// each read enumerates the gaze data again.
			/// </summary>
			public IEnumerable<IGazePoint> Samples { get; set; }
			public float StartTime { get { return Samples.Min(p => p.StartTime); } }
			public float EndTime { get { return Samples.Max(p => p.EndTime); } }
		}
	}
}

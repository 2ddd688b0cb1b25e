using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;

namespace LorbeVik.Processing.EyeTracking.I2MC
{
	public class I2MC
	{
		public class Fixation
		{
			public List<IGazePoint> Samples { get; set; }
			public float StartTime
			{
				get => Samples.First().StartTime;
			}
			public float EndTime
			{
				get => Samples.Last().EndTime;
			}

			public Fixation(IEnumerable<IGazePoint> samples)
			{
				Samples = samples.ToList();
			}
		}

		public struct Settings
		{
			public int InterpWindowTime { get; set; }
			public int WindowTime { get; set; }
			public int StepTime { get; set; }
			public int CutoffStd { get; set; }
			public float MaxMergeTime { get; set; }
			public double MaxMergeDist { get; set; }
			public float MinFixDur { get; set; }
		}

		public struct DataParams
		{
			public Vector2 ScreenResolution { get; set; }
			public int Frequency { get; set; }
		}

		private Settings _settings;
		private DataParams _dataParams;

		public I2MC(Settings settings)
		{
			_settings = settings;
		}

		/// <summary>
		/// Runs interpolation, two-cluster weighting and thresholding, then merges close fixations
		/// and drops short ones.
		/// </summary>
		public IEnumerable<Fixation> GetFixations(IEnumerable<IGazePoint> points, DataParams dataParams)
		{
			_dataParams = dataParams;
			// Both flags are fixed false, so the averaged coordinates in the final branch are
			// always used.
			bool left = false;
			bool right = false;

			bool bino;
			Func<IGazePoint, Vector2?> selector;
			if(left && !right)
			{
				bino = false;
				selector = (p) => p.GetLeftCoords();
			}
			else if(right && !left)
			{
				bino = false;
				selector = (p) => p.GetRightCoords();
			}
			else if(left && right)
			{
				bino = true;
				selector = (p) => p.GetAvgCoords();
			}
			else
			{
				bino = false;
				selector = (p) => p.GetAvgCoords();
			}

			IEnumerable<IGazePoint> interpolated = SteffenInterpolation.Interpolate(points, _settings.InterpWindowTime, dataParams.Frequency);
			IEnumerable<Tuple<IGazePoint, float, bool>> weighted;
			if(!bino)
				weighted = TwoClusterWeighting(interpolated, selector);
			else
			{
				Tuple<IGazePoint, float, bool>[] leftW = TwoClusterWeighting(interpolated, (p) => p.GetLeftCoords()).ToArray();
				Tuple<IGazePoint, float, bool>[] rightW = TwoClusterWeighting(interpolated, (p) => p.GetRightCoords()).ToArray();
				// Binocular weights are the per-sample mean of the left and right eye weights;
				// both arrays come from the same interpolated sequence, so lengths match.
				weighted = leftW.Select((t, i) => Tuple.Create(t.Item1, (t.Item2 + rightW[i].Item2) / 2, t.Item3));
			}
			return DetermineFixations(weighted, selector);
		}

		/// <summary>
		/// Slides a window over the samples, splits each window into two k-means clusters and gives
		/// weight to samples where the cluster label changes; a sample's weight is its accumulated
		/// share divided by how many windows tested it.
		/// </summary>
		private IEnumerable<Tuple<IGazePoint, float, bool>> TwoClusterWeighting(IEnumerable<IGazePoint> seq, Func<IGazePoint, Vector2?> posSelector)
		{
			IGazePoint[] arr = seq.ToArray();
			float windowtime = _settings.WindowTime / 1000f;
			float steptime = _settings.StepTime / 1000f;
			// Window length in samples: e.g. 200 ms at 120 Hz gives round(0.2 / (1/120)) = 24.
			int windowsamp = (int)Math.Round(windowtime / (1f / _dataParams.Frequency));
			// At least 1 so the loop always advances.
			int stepsamp = Math.Max(1, (int)Math.Round(steptime / (1f / _dataParams.Frequency)));
			var totalweights = new float[arr.Length];
			var nrtests = new float[arr.Length];
			int i = 0;
			while(i + windowsamp <= arr.Length)
			{
				// skip initial nan's
				// Before each window, jump past the last sample without a position in it, so
				// clustering only sees positioned samples.
				var nans = arr.Skip(i).Take(windowsamp).IndexesOf(p => !posSelector(p).HasValue);
				if(nans.Any())
				{
					i += nans.Last() + 1;
					continue;
				}
				IGazePoint[] window = arr.Skip(i).Take(windowsamp).ToArray();
				// Every sample in the window has a position, as the skip above made sure.
				int[] ids = KMeans.Cluster(window.Select(posSelector).Select(v => new double[] { v.Value.X, v.Value.Y }).ToArray(), 2);
				if(ids.Distinct().Count() < 2)
				{
					i += stepsamp;
					continue; // only one cluster
				}
				var clusterSwitchIndices = ids.IndexesOfByPrev((c, p) => c != p); //Boundaries where they are not the same.
				// Each change point gets an equal share of 1, so one window contributes a total
				// weight of 1 however many switches it has.
				float weightFactor = 1f / clusterSwitchIndices.Count();
				for(int j = 0; j < window.Length; j++)
				{
					if(clusterSwitchIndices.Contains(j))
					{
						totalweights[i + j] += weightFactor;
					}
					nrtests[i + j]++; // !!! This is different than I2MC.m, where it counts cluster0not1. This method is more true to what I think it should be.
				}
				i += stepsamp;
			}
			// Samples never covered by a full window get weight 0.
			return arr.Select((p, index) => Tuple.Create(p, nrtests[index] > 0 ? totalweights[index] / nrtests[index] : 0f, false));
		}

		private IEnumerable<Fixation> DetermineFixations(IEnumerable<Tuple<IGazePoint, float, bool>> weightings, Func<IGazePoint, Vector2?> posSelector)
		{
			float weightcutoffM = weightings.Average(t => t.Item2);
			float weightcutoffStd = StdDev(weightings.Select(t => t.Item2), false);
			// Samples with weight below mean + CutoffStd standard deviations count as fixation
			// samples.
			float cutoff = weightcutoffM + _settings.CutoffStd * weightcutoffStd;
			// ClusterBy groups consecutive runs; only the runs below the cutoff of samples with a
			// position become candidates.
			IEnumerable<IGrouping<bool, Tuple<IGazePoint, float, bool>>> clustered = weightings.ClusterBy(t => t.Item2 < cutoff && posSelector(t.Item1).HasValue);
			var candidates = clustered.Where(grouping => grouping.Key).Select(grouping => new Fixation(grouping.Select(s => s.Item1))).ToList();
			candidates = MergeClose(candidates, weightings, posSelector);
			// MinFixDur is in milliseconds and sample times in seconds, hence the division by
			// 1000.
			candidates.RemoveAll(f => f.EndTime - f.StartTime < _settings.MinFixDur / 1000);
			return candidates;
		}

		public List<Fixation> MergeClose(List<Fixation> candidates, IEnumerable<Tuple<IGazePoint, float, bool>> weightings, Func<IGazePoint, Vector2?> posSelector)
		{
			var ret = new List<Fixation>(); // Need to return a list of stuff modified inside a for each loop.
			foreach(Fixation f in candidates)
			{
				Fixation prev = ret.LastOrDefault();
				if(prev != null && TooClose(prev, f, posSelector))
				{
					// Rebuilds the merged fixation from every sample with a position between the
					// start of prev and the end of f, including the gap samples.
					IEnumerable<IGazePoint> inBetweenPs = weightings.SkipWhile(t => t.Item1.StartTime < prev.Samples.First().StartTime).TakeWhile(t => t.Item1.EndTime <= f.Samples.Last().EndTime).Select(t => t.Item1).Where(p => posSelector(p).HasValue);
					Fixation newF = new Fixation(inBetweenPs);
					// Replacing prev lets the merged fixation be compared with the next candidate,
					// so chains of close fixations collapse into one.
					ret.Remove(prev);
					ret.Add(newF);
				}
				else
				{
					ret.Add(f);
				}
			}
			return ret;
		}

		private bool TooClose(Fixation prev, Fixation cur, Func<IGazePoint, Vector2?> posSelector)
		{
			float xcur = cur.Samples.Select(posSelector).Average(v => v.Value.X);
			float ycur = cur.Samples.Select(posSelector).Average(v => v.Value.Y);
			float xprev = prev.Samples.Select(posSelector).Average(v => v.Value.X);
			float yprev = prev.Samples.Select(posSelector).Average(v => v.Value.Y);
			// Merge only if both the time gap (ms converted to seconds) and the distance between
			// mean positions are under their limits.
			if(cur.StartTime - prev.EndTime < _settings.MaxMergeTime / 1000 && Hypot(xcur - xprev, ycur - yprev) < _settings.MaxMergeDist)
			{
				return true;
			}
			else
				return false;
		}

		// Returns the standard deviation of a series of numbers.
		private static float StdDev(IEnumerable<float> values, bool as_sample)
		{
			// Get the mean.
			double mean = values.Sum() / values.Count();

			// Get the sum of the squares of the differences
			// between the values and the mean.
			var squares_query =
				from value in values
				select (value - mean) * (value - mean);
			// Population form is used by the caller; an empty sequence divides by zero.
			double sum_of_squares = squares_query.Sum();

			if(as_sample)
			{
				return (float)Math.Sqrt(sum_of_squares / (values.Count() - 1));
			}
			else
			{
				return (float)Math.Sqrt(sum_of_squares / values.Count());
			}
		}

		private double Hypot(double a, double b)
		{
			return Math.Sqrt(Math.Pow(Math.Abs(a), 2) + Math.Pow(Math.Abs(b), 2));
		}
	}
}

using System;
using System.Linq;

namespace LorbeVik.Processing.EyeTracking
{
	/// <summary>
	/// Lloyd's k-means clustering with k-means++ seeding from a fixed seed, so the same input always
	/// gives the same labels.
	/// </summary>
	public static class KMeans
	{
		private const int MAX_ITERATIONS = 100;
		private const int SEED = 1;

		/// <summary>
		/// Assigns each row to one of k clusters and returns the cluster labels 0..k-1, one per row.
		/// A cluster may end up empty when there are fewer distinct rows than k.
		/// </summary>
		public static int[] Cluster(double[][] data, int k)
		{
			if(k < 1)
				throw new ArgumentException("k must be at least 1", nameof(k));
			int n = data.Length;
			var labels = new int[n];
			if(n == 0)
				return labels;

			double[][] centroids = SeedCentroids(data, k, new Random(SEED));
			for(int iteration = 0; iteration < MAX_ITERATIONS; iteration++)
			{
				bool changed = false;
				for(int i = 0; i < n; i++)
				{
					int nearest = Nearest(data[i], centroids);
					if(nearest != labels[i])
					{
						labels[i] = nearest;
						changed = true;
					}
				}
				if(!changed && iteration > 0)
					break;

				for(int c = 0; c < k; c++)
				{
					var members = Enumerable.Range(0, n).Where(i => labels[i] == c).ToList();
					// An empty cluster keeps its centroid.
					if(members.Count == 0)
						continue;
					centroids[c] = Enumerable.Range(0, data[0].Length).Select(d => members.Average(i => data[i][d])).ToArray();
				}
			}
			return labels;
		}

		/// <summary>
		/// k-means++: the first centroid is a random row, each further one a row drawn with
		/// probability proportional to its squared distance from the nearest chosen centroid.
		/// </summary>
		private static double[][] SeedCentroids(double[][] data, int k, Random random)
		{
			var centroids = new double[k][];
			centroids[0] = (double[])data[random.Next(data.Length)].Clone();
			for(int c = 1; c < k; c++)
			{
				var chosen = centroids.Take(c).ToArray();
				double[] distances = data.Select(row => SquaredDistance(row, chosen[Nearest(row, chosen)])).ToArray();
				double total = distances.Sum();
				int pick = 0;
				if(total > 0)
				{
					double target = random.NextDouble() * total;
					double sum = 0;
					for(pick = 0; pick < distances.Length - 1; pick++)
					{
						sum += distances[pick];
						if(sum > target)
							break;
					}
				}
				centroids[c] = (double[])data[pick].Clone();
			}
			return centroids;
		}

		private static int Nearest(double[] row, double[][] centroids)
		{
			int best = 0;
			double bestDistance = double.MaxValue;
			for(int c = 0; c < centroids.Length; c++)
			{
				double distance = SquaredDistance(row, centroids[c]);
				if(distance < bestDistance)
				{
					best = c;
					bestDistance = distance;
				}
			}
			return best;
		}

		private static double SquaredDistance(double[] a, double[] b)
		{
			double sum = 0;
			for(int d = 0; d < a.Length; d++)
				sum += (a[d] - b[d]) * (a[d] - b[d]);
			return sum;
		}
	}
}

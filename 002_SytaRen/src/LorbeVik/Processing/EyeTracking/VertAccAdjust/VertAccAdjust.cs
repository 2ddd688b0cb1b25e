/*
 * Estimates a vertical offset between gaze points and known text line centers. OptimizeOffset
 * clusters the points' average Y values into one KMeans cluster per line, sorts the cluster means
 * and compares their spacing with the centers' spacing; only a close match yields an offset,
 * otherwise null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Utilities.Extensions;
using UnityEngine;

namespace LorbeVik.Processing.EyeTracking.VertAccAdjust
{
    public class VertAccAdjust
    {   
        public float? OptimizeOffset(IEnumerable<IGazePoint> points, float[] curLineCenters)
        {
            var pointList = points.Where(p => p.GetAvgCoords() != null).ToList();

            var pointsMatrix = pointList.Select(p => new double[] {p.GetAvgCoords().Value.Y}).ToArray();
            var clusters = KMeans.Cluster(pointsMatrix, curLineCenters.Length);

            // An empty cluster would leave rows unable to pair one-to-one with line centers.
            if (clusters.Distinct().Count() != curLineCenters.Length) return null;
            var pointsWithClusters = clusters.Select((c, i) => new {point = pointList[i], cluster = c});
            var byCluster = pointsWithClusters.GroupBy(a => a.cluster);
            var rows = byCluster.Select(g => g.Average(p => p.point.GetAvgCoords().Value.Y)).OrderBy(f => f);
            Log("CLUSTERS: " + byCluster.BuildString(g => $"{rows.ElementAt(g.Key)}: {g.Count()}", ","));

            var rowsDist = rows.SelectByPrev((c,p) => p == 0 ? 0 : Math.Abs(c - p)).Skip(1);
            var curRowsDist = curLineCenters.SelectByPrev((c,p) => p == 0 ? 0 : Math.Abs(c - p)).Skip(1);

            var distDiffs = rowsDist.Select((r, i) => r - curRowsDist.ElementAt(i));
            if (!curRowsDist.Any()) return null;
            var sdDist = distDiffs.StdDev(f => f);
            // Accepts when gap differences spread less than a fifth of the first center gap; e.g.
            // means 105, 135, 165 against centers 100, 130, 160 give spread 0 < 6 and return 5.
            if (sdDist < 0.2 * curRowsDist.First())
            {
                //WE have an awesome match!
                var avgDist = rows.Select((r, i) => r - curLineCenters[i]).Average();
                return avgDist;
            }

            return null;
        }

        private void Log(string format, params object[] args)
        {
            UnityEngine.Debug.LogFormat(format, args);
        }
	}
}

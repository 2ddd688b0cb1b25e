using System.Linq;
using SytaRen.TransferModel.Session;

namespace SytaRen.Extensions
{
    public static class CalibrationResultExtensions
    {
        /// <summary>
        /// A point whose accuracy (gaze error in cm) is at most this counts as a star.
        /// </summary>
        public const float GOOD_POINT_ACCURACY = 3.0f;

        /// <summary>
        /// Sets Stars to the number of good points and Score, the confidence, to the share of the
        /// points that are good (0 without points).
        /// </summary>
        public static void RecalculateScore(this CalibrationResult result)
        {
            var points = result.PointAccuracies ?? new CalibrationResult.Point[0];
            result.Stars = points.Count(p => p.Accuracy <= GOOD_POINT_ACCURACY);
            result.Score = points.Length == 0 ? 0f : (float)result.Stars / points.Length;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Session;
using Tobii.StreamEngine;
using UnityEngine;
using ProSDK = global::Tobii.Research;

namespace SytaRen.Extensions
{
    /// <summary>
    /// Conversions from the Tobii libraries' types to the project's own.
    /// </summary>
    public static class TobiiExtensions
    {
        public static bool IsValid(this tobii_validity_t validity)
        {
            return validity == tobii_validity_t.TOBII_VALIDITY_VALID;
        }

        /// <summary>
        /// One result point per calibration point that has an eye sample used in the calibration;
        /// its accuracy is the mean distance in cm between the point and where the eyes were
        /// mapped. Sizes come from the display area, or screenSizeCM when the area is unset.
        /// </summary>
        public static CalibrationResult ToAbstraction(this List<tobii_calibration_point_data_t> points, tobii_display_area_t displayArea, int numPoints, Vector2 screenSizeCM)
        {
            Vector2 sizeCM = new Vector2(
                Distance(displayArea.top_left_mm_xyz, displayArea.top_right_mm_xyz) / 10f,
                Distance(displayArea.top_left_mm_xyz, displayArea.bottom_left_mm_xyz) / 10f);
            if (sizeCM.x <= 0 || sizeCM.y <= 0)
                sizeCM = screenSizeCM;

            const tobii_calibration_point_status_t used = tobii_calibration_point_status_t.TOBII_CALIBRATION_POINT_STATUS_VALID_AND_USED_IN_CALIBRATION;
            var accuracies = points
                .GroupBy(p => new Vector2(p.point_xy.x, p.point_xy.y))
                .Select(g => new
                {
                    Point = g.Key,
                    Mapped = g.Where(p => p.left_status == used).Select(p => ToVector(p.left_mapping_xy))
                        .Concat(g.Where(p => p.right_status == used).Select(p => ToVector(p.right_mapping_xy))).ToList()
                })
                .Where(p => p.Mapped.Count > 0)
                .Select(p => new CalibrationResult.Point(p.Point.ToJsonVector(), p.Mapped.Average(m => DistanceCM(p.Point, m, sizeCM))))
                .ToArray();

            return ToResult(accuracies, accuracies.Length == numPoints, screenSizeCM);
        }

        /// <summary>
        /// One result point per calibration point that has eye samples; its accuracy is the mean
        /// distance in cm between the point and the samples.
        /// </summary>
        public static CalibrationResult ToAbstraction(this ProSDK.CalibrationResult result, ProSDK.DisplayArea displayArea)
        {
            var sizeCM = new Vector2(displayArea.Width / 10f, displayArea.Height / 10f);
            var accuracies = result.CalibrationPoints
                .Select(c => new
                {
                    Point = new Vector2(c.Position.X, c.Position.Y),
                    Mapped = c.LeftEyeSamples.Concat(c.RightEyeSamples).Select(s => new Vector2(s.X, s.Y)).ToList()
                })
                .Where(p => p.Mapped.Count > 0)
                .Select(p => new CalibrationResult.Point(p.Point.ToJsonVector(), p.Mapped.Average(m => DistanceCM(p.Point, m, sizeCM))))
                .ToArray();

            return ToResult(accuracies, result.Status == ProSDK.CalibrationStatus.Success, sizeCM);
        }

        private static CalibrationResult ToResult(CalibrationResult.Point[] accuracies, bool success, Vector2 screenSizeCM)
        {
            var result = new CalibrationResult
            {
                WasSuccess = success,
                PointAccuracies = accuracies,
                ScreenSize = screenSizeCM.ToJsonVector()
            };
            result.RecalculateScore();
            return result;
        }

        private static Vector2 ToVector(TobiiVector2 v)
        {
            return new Vector2(v.x, v.y);
        }

        private static float DistanceCM(Vector2 a, Vector2 b, Vector2 sizeCM)
        {
            return new Vector2((a.x - b.x) * sizeCM.x, (a.y - b.y) * sizeCM.y).magnitude;
        }

        private static float Distance(TobiiVector3 a, TobiiVector3 b)
        {
            return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }
    }
}

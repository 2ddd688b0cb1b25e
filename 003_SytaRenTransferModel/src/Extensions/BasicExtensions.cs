using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Utilities;
using SytaRen.Utilities.Extensions;

namespace SytaRen.TransferModel.Extensions
{
    /// <summary>
    /// A set of extensions for various basic and transfer-model types.
    /// </summary>
    public static class BasicExtensions
    {
        #region JsonRectangle

        /// <summary>
        /// Calculates the distance from a point to a rectangle, which is the minimum distance from the point to any edge of the rectangle.
        /// </summary>
        /// <param name="rect">The rectangle we want to calculate the point from.</param>
        /// <param name="point">The point we want to calculate the distance to.</param>
        /// <returns>The distance from the point to the rectangle, which is the minimum distance from the point to any edge of the rectangle.</returns>
        public static float Distance(this JsonRect rect, JsonVector2 point)
        {
            // The point is sorted into one of nine regions around the rectangle; a corner region
            // measures to the nearest corner, an edge region to the nearest side. Example: rect
            // (0,0,10,10) and point (-3,-4) give a distance of 5 to corner (0,0).
            if (point.X < rect.X)
            {
                if (point.Y < rect.Y)
                {
                    // Above Toward Left
                    JsonVector2 distanceToVector = point - new JsonVector2(rect.X, rect.Y);

                    // Only the magnitude is used, so the order of subtraction does not change the
                    // result.
                    return distanceToVector.Magnitude;
                }
                if (point.Y > rect.YMax)
                {
                    // Bottom Toward Left
                    JsonVector2 distanceToVector = point - new JsonVector2(rect.X, rect.YMax);

                    return distanceToVector.Magnitude;
                }

                // Dead Left
                return rect.X - point.X;
            }
            // Points inside the horizontal span fall through to the vertical checks below.
            if (point.X > rect.XMax)
            {
                if (point.Y < rect.Y)
                {
                    // Above Toward Right
                    JsonVector2 distanceToVector = point - new JsonVector2(rect.XMax, rect.Y);

                    return distanceToVector.Magnitude;
                }
                if (point.Y > rect.YMax)
                {
                    // Bottom Toward Right
                    JsonVector2 distanceToVector = point - new JsonVector2(rect.XMax, rect.YMax);

                    return distanceToVector.Magnitude;
                }

                // Dead Right
                return point.X - rect.XMax;
            }

            // Vertical Inline
            if (point.Y < rect.Y)
            {
                // Dead Above
                return rect.Y - point.Y;
            }
            // Points on an edge count as inside and give zero.
            if (point.Y > rect.YMax)
            {
                // Dead below
                return point.Y - rect.YMax;
            }

            // Point is inside Rect
            return 0f;
        }

        /// <summary>
        /// Normalizes a point coordinate from global coordinates to local coordinates.
        /// </summary>
        /// <param name="rect">The rectangle defining the global coordinate system.</param>
        /// <param name="globalPoint">The point with coordinates relative to the global coordinate system.</param>
        /// <returns>The equivalent point with coordinates in the local coordinate system described by the input rectangle.</returns>
        public static JsonVector2 Normalize(this JsonRect rect, JsonVector2 globalPoint)
        {
            // Maps the rectangle to the unit square, so its origin becomes (0,0) and its far
            // corner (1,1); a zero width or height divides by zero.
            return new JsonVector2((globalPoint.X - rect.X) / rect.Width, (globalPoint.Y - rect.Y) / rect.Height);
        }

        #endregion

        #region JsonVector2

        /// <summary>
        /// Creates a vector2 positioned inside the provided rectangle according to the relative coordinates of the provided point.
        /// </summary>
        /// <param name="rect">The rectangle we want to position the point in.</param>
        /// <param name="point">The point used for relative positioning.</param>
        /// <returns>The equivalent local point as if the input point was within the provided bounds.</returns>
        public static JsonVector2 RelativeInside(this JsonRect rect, JsonVector2 point)
        {
            // The point's X and Y are used as fractions of the rectangle's width and height, not
            // as absolute coordinates.
            return RelativeInside(rect, point.X, point.Y);
        }

        /// <summary>
        /// Creates a vector2 positioned inside the provided rectangle according to the provided relative coordinates.
        /// </summary>
        /// <param name="rect">The rectangle we want to position the point in.</param>
        /// <returns>The equivalent local point as if point (<paramref name="x"/>, <paramref name="y"/>) was within the provided bounds.</returns>
        public static JsonVector2 RelativeInside(this JsonRect rect, float x, float y)
        {
            // This is the inverse of Normalize. Example: rect (10,20,100,50) with (0.5,0.5) gives
            // (60,45).
            return new JsonVector2(rect.X + rect.Width * x, rect.Y + rect.Height * y);
        }

        /// <summary>
        /// Returns the two-endpoint intersections of a rectangle and a line segment.
        /// </summary>
        /// <param name="rect">The rectangle to calculate the intersections with the line segment.</param>
        /// <param name="lineSegFirst">The first endpoint of the line segment.</param>
        /// <param name="lineSegSecond">The second endpoint of the line segment.</param>
        /// <returns>All points of intersection (there should be no more than 2).</returns>
        public static IEnumerable<JsonVector2> Intersections(this JsonRect rect, JsonVector2 lineSegFirst, JsonVector2 lineSegSecond)
        {
            return Intersections(rect, new[] { lineSegFirst.X, lineSegFirst.Y, lineSegSecond.X, lineSegSecond.Y });
        }

        /// <summary>
        /// Returns the two-endpoint intersections of a rectangle and a line segment.
        /// </summary>
        /// <param name="rect">The rectangle to calculate the intersections with the line segment.</param>
        /// <param name="seg">The array denoting the endpoints of the line segment to check for intersections.</param>
        /// <returns>All points of intersection (there should be no more than 2).</returns>
        public static IEnumerable<JsonVector2> Intersections(this JsonRect rect, float[] seg)
        {
            // Each edge is tested as its own segment, so a line through a corner hits two edges at
            // the same point; Distinct below folds those into one.
            List<JsonVector2> intersections = new List<JsonVector2>();
            foreach (float[] edge in rect.LineSegments())
            {
                // Index names into the {x1, y1, x2, y2} arrays used for both the edge and the
                // segment.
                const int X = 0;
                const int Y = 1;

                float edgeVx = edge[2] - edge[0];
                float edgeVy = edge[3] - edge[1];

                float ldVx = seg[2] - seg[0];
                float ldVy = seg[3] - seg[1];

                // s is the parameter along the given segment and t the parameter along the edge;
                // both must lie in [0,1] for the two segments to cross. When they are parallel the
                // shared denominator is zero, and no hit is recorded.
                float s = (-edgeVy * (edge[X] - seg[X]) + edgeVx * (edge[Y] - seg[Y])) / (-ldVx * edgeVy + edgeVx * ldVy);
                float t = (ldVx * (edge[Y] - seg[Y]) - ldVy * (edge[X] - seg[X])) / (-ldVx * edgeVy + edgeVx * ldVy);
                // The bounds are inclusive, so touching an endpoint or a corner counts as a
                // crossing.
                if (s >= 0 && s <= 1 && t >= 0 && t <= 1)
                {
                    // Means that they DID collide.
                    float newX = edge[X] + (t * edgeVx);
                    // The point is rebuilt from the edge parameter t; using s on the segment would
                    // give the same point.
                    float newY = edge[Y] + (t * edgeVy);

                    intersections.Add(new JsonVector2(newX, newY));
                }
            }

            // Distinct relies on JsonVector2 equality, so two corner hits only merge if their
            // float values match exactly.
            return intersections.Distinct();
        }

        /// <summary>
        /// Calculates an array of line segments which represent the boundaries of this rectangle in local coordinates.
        /// </summary>
        /// <param name="rect">The rectangle to calculate the line segments from.</param>
        /// <returns>An array containing all four bounding line-segments of this rectangle.</returns>
        private static float[][] LineSegments(this JsonRect rect)
        {
            // The edges run in one loop, left, bottom, right, top, so each edge starts where the
            // one before it ends.
            return new[]
            {
                // Left
                new[] { rect.X, rect.Y, rect.X, rect.YMax },

                // Bottom
                new[] { rect.X, rect.YMax, rect.XMax, rect.YMax },

                // Right
                new[] { rect.XMax, rect.YMax, rect.XMax, rect.Y },

                // Top
                new[] { rect.XMax, rect.Y, rect.X, rect.Y }
            };
        }

        /// <summary>
        /// Calculates the distance between two vectors using basic trigonometric principles.
        /// </summary>
        /// <param name="v1">The vector we want to calculate the distance from.</param>
        /// <param name="other">The vector we want to calculate the distance to.</param>
        /// <returns>The norm of the distance between point <paramref name="v1"/> and <paramref name="other"/>.</returns>
        public static float Distance(this JsonVector2 v1, JsonVector2 other)
        {
            float dX = (v1.X - other.X);
            float dY = (v1.Y - other.Y);
            // The squared distance is kept until the final square root.
            float distance = dX * dX + dY * dY;

            return (float) Math.Sqrt(distance);
        }

        /// <summary>
        /// Performs linear interpolation between the provided vectors given the input fraction.
        /// </summary>
        /// <param name="firstVector">The starting point/vector which is used for interpolation.</param>
        /// <param name="secondVector">The stopping point/vector which is used for interpolation.</param>
        /// <param name="frac">If zero we will receive <paramref name="firstVector"/>. If one we will receive <paramref name="secondVector"/>. Any value in between will define how "close" to each vector we will receive in our interpolated result.</param>
        /// <returns>The linearly interpolated vector.</returns>
        public static JsonVector2 Lerp(this JsonVector2 firstVector, JsonVector2 secondVector, float frac)
        {
            float x = Lerp(firstVector.X, secondVector.X, frac);
            float y = Lerp(firstVector.Y, secondVector.Y, frac);

            return new JsonVector2(x, y);
        }

        /// <summary>
        /// Linearly interpolates between the provided begin/end values with the provided interpolation fractional value.
        /// </summary>
        /// <param name="firstFloat">The starting point which is used for interpolation.</param>
        /// <param name="secondFloat">The stopping point which is used for interpolation.</param>
        /// <param name="frac">If zero we will receive <paramref name="firstFloat"/>. If one we will receive <paramref name="secondFloat"/>. Any value in between will define how "close" to each value we will receive in our interpolated result.</param>
        /// <returns>Single linearly interpolated value from the provided arguments.</returns>
        private static float Lerp(float firstFloat, float secondFloat, float frac)
        {
            // frac is not clamped, so values outside [0,1] extrapolate past the endpoints.
            return (firstFloat * (1 - frac) + secondFloat * frac);
        }
        #endregion
    }
}

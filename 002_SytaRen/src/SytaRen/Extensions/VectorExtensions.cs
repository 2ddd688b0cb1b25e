/*
 * Converts between Unity's Vector2 and JsonVector2 in both directions by copying the X and Y
 * components.
 */
using SytaRen.TransferModel.Basic;
using UnityEngine;

namespace SytaRen.Extensions
{
    public static class VectorExtensions
    {
        public static JsonVector2 ToJsonVector(this Vector2 vector)
        {
            return new JsonVector2(vector.x, vector.y);
        }

        public static Vector2 ToUnityVector(this JsonVector2 vector)
        {
            return new Vector2(vector.X, vector.Y);
        }
    }
}

/*
 * A two-float point or vector with the same flat-list JSON face as the rectangle type. Coords and
 * the ICollection<float> members both order the values X then Y, and two Add calls refill them in
 * turn. The operators add and subtract componentwise into new instances, and Equals compares both
 * floats exactly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SytaRen.TransferModel.Basic
{
    public class JsonVector2
        : ICollection<float>
    {
        /// <summary>
        /// Each use returns the same shared instance, not a copy.
        /// </summary>
        static public JsonVector2 Zero = new JsonVector2(0, 0);
        static public JsonVector2 One = new JsonVector2(1, 1);

        [JsonProperty("v")]
        public float[] Coords { get {
                // Returns a new array on each read; the setter needs at least two elements.
                return new float[] { X, Y };
            } set {
                this.X = value[0];
                this.Y = value[1];
            }
        }

        [JsonIgnore]
        public float X { get; set; }
        [JsonIgnore]
        public float Y { get; set; }

        [JsonIgnore]
        public float Magnitude { get { return (float)Math.Sqrt(Math.Pow(X, 2) + Math.Pow(Y, 2)); } }

        public JsonVector2()
        {
            this.X = 0;
            this.Y = 0;
        }

        public JsonVector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public override string ToString()
        {
            // Rounds to at most two decimals and drops trailing zeros: (1.234, 5) prints [1.23,5].
            return string.Format("[{0:0.##},{1:0.##}]",X,Y);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is JsonVector2))
                return false;

            JsonVector2 other = (obj as JsonVector2);
            return X.Equals(other.X)
                && Y.Equals(other.Y);
        }
        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares.
            return new { X, Y }.GetHashCode();
        }


        public static JsonVector2 operator +(JsonVector2 first, JsonVector2 second)
        {
            // Returns a new vector; neither operand is changed.
            return new JsonVector2(first.X + second.X, first.Y + second.Y);
        }
        public static JsonVector2 operator -(JsonVector2 first, JsonVector2 second)
        {
            return new JsonVector2(first.X - second.X, first.Y - second.Y);
        }

        #region ICollection<float> implementation

        public int Count
        {
            get { return 2; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Picks the field the next Add fills, first X and then Y; later calls change nothing.
        /// </summary>
        private int deserializeIndex = 0;
        public void Add(float item)
        {
            switch (deserializeIndex)
            {
                case 0:
                    this.X = item;
                    break;
                case 1:
                    this.Y = item;
                    break;
            }
            deserializeIndex = deserializeIndex +1;
        }

        public void Clear()
        {
            this.X = 0;
            this.Y = 0;
        }

        public bool Contains(float item)
        {
            return false;
        }

        public void CopyTo(float[] array, int arrayIndex)
        {
					// The array needs room at arrayIndex and arrayIndex + 1.
					array[arrayIndex] = this.X;
					array[arrayIndex + 1] = this.Y;
        }

        public bool Remove(float item)
        {
            return false;
        }

        public IEnumerator<float> GetEnumerator()
        {
					// Uses the same X-then-Y order as Coords and Add.
					yield return this.X;
					yield return this.Y;
        }

				System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
				{
					yield return this.X;
					yield return this.Y;
				}

        #endregion
    }

}

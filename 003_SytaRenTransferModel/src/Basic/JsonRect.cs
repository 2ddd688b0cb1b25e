/*
 * A rectangle of four floats (X, Y, Width, Height) with geometry helpers and an ICollection<float>
 * face, so it can be read and written as a flat four-number list. The values property and the
 * collection members both use the order X, Y, Width, Height. The derived edges, center and size
 * are computed from those four fields on each call. Equality compares all four floats exactly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SytaRen.TransferModel.Basic
{
    public class JsonRect : ICollection<float>
    {
        /// <summary>
        /// Each use returns the same shared instance, not a copy; One spans the unit square from
        /// the origin.
        /// </summary>
        static public JsonRect Zero = new JsonRect(0, 0, 0, 0);
        static public JsonRect One = new JsonRect(0, 0, 1, 1);

        [JsonProperty("v")]
        public float[] values {
            // Returns a fresh array on each read, so writing into it does not change the
            // rectangle.
            get { return new float[] {X, Y, Width, Height};  }
            set {
                // The setter reads four elements in the order X, Y, Width, Height; an array
                // shorter than four throws.
                this.X = value[0];
                this.Y = value[1];
                this.Width = value[2];
                this.Height = value[3];
            }
        }

        [JsonIgnore]
        public float X { get; set; }
		[JsonIgnore]
		public float Y { get; set; }
        [JsonIgnore]
		public float Width { get; set; }
        [JsonIgnore]
		public float Height { get; set; }

        [JsonIgnore]
        public float XMax { get { return X + Width; } }
        [JsonIgnore]
        public float YMax { get { return Y + Height; } }

        [JsonIgnore]
        public JsonVector2 Center { get { return new JsonVector2(X + Width / 2, Y + Height / 2); } }
        [JsonIgnore]
        public JsonVector2 Size { get { return new JsonVector2(Width, Height); } }

        public JsonRect() { }

        public JsonRect(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height= height;
        }

        public JsonRect(JsonRect source)
        {
            this.X = source.X;
            this.Y = source.Y;
            this.Width = source.Width;
            this.Height = source.Height;
        }

        public bool Contains(JsonVector2 point)
        {
            // Edges count as inside: for the rect (0,0,10,10), the point (10,10) is contained.
            return point.X >= X && point.X <= XMax && point.Y >= Y && point.Y <= YMax;
        }

        public bool Contains(JsonRect rect)
        {
            return rect.X >= X && rect.XMax <= XMax && rect.Y >= Y && rect.YMax <= YMax;
        }

        public bool Overlaps(JsonRect other, float tolerance)
        {
            // Edges that touch, or come within tolerance of each other, do not count. With this at
            // X 0 and Width 10, and other at X 9.5 with tolerance 1, other.X + 1 = 10.5 is at
            // least XMax 10, so the result is false.
            return
                !(X + tolerance >= other.XMax) &&
                !(Y + tolerance >= other.YMax) &&
                !(other.X + tolerance >= XMax) &&
                !(other.Y + tolerance >= YMax);
        }

        public void Join(JsonRect r)
        {
            // Grows this rectangle in place to the bounding box of both: (0,0,2,2) joined with
            // (1,1,3,3) becomes (0,0,4,4).
            float xMin = (X < r.X) ? X : r.X;
            float xMax = (XMax > r.XMax) ? XMax : r.XMax;
            float yMin = (Y < r.Y) ? Y : r.Y;
            float yMax = (YMax > r.YMax) ? YMax : r.YMax;
            this.X = xMin;
            this.Y = yMin;
            this.Width = xMax - xMin;
            this.Height = yMax - yMin;
        }
        public override bool Equals(object obj)
        {


            if (!(obj is JsonRect))
                return false;

            JsonRect other = (obj as JsonRect);
            return X.Equals(other.X)
                && Y.Equals(other.Y)
                && Width.Equals(other.Width)
                && Height.Equals(other.Height);
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields that Equals compares, so equal rectangles get equal
            // hashes.
            return new { X, Y, Width, Height }.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("JsonRect[X={0}, Y={1}, Width={2}, Height={3}]", X, Y, Width, Height);
        }

        #region ICollection<float> implementation

        public int Count
        {
            get { return 4; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Counts Add calls so that each call fills the next field; calls past the fourth change
        /// nothing but still advance the counter.
        /// </summary>
        private int deserializeIndex = 0;
        /// <summary>
        /// Successive Add calls, such as a collection reader makes for a four-element array,
        /// rebuild the rectangle one field at a time.
        /// </summary>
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
                case 2:
                    this.Width = item;
                    break;
                case 3:
                    this.Height = item;
                    break;
            }
            deserializeIndex = deserializeIndex +1;
        }

        public void Clear()
        {
            this.X = 0;
            this.Y = 0;
            this.Width = 0;
            this.Height = 0;
        }

        public bool Contains(float item)
        {
            return false;
        }

        public void CopyTo(float[] array, int arrayIndex)
        {
 				// Writes four slots starting at arrayIndex, so the array needs room through
 				// arrayIndex + 3.
 				array[arrayIndex] = this.X;
				array[arrayIndex + 1] = this.Y;
				array[arrayIndex + 2] = this.Width;
				array[arrayIndex + 3] = this.Height;
        }

        public bool Remove(float item)
        {
            return false;
        }

        public IEnumerator<float> GetEnumerator()
        {
			// Enumerates in the same order that the values property and Add use.
			yield return this.X;
			yield return this.Y;
			yield return this.Width;
			yield return this.Height;
        }

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			yield return this.X;
			yield return this.Y;
			yield return this.Width;
			yield return this.Height;
		}

		#endregion
    }
}

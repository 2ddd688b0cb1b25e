using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SytaRen.TransferModel.Report
{
    /// <summary>
    /// Class that stores data points that will be presented on a graph and passing its meta data to client.
    /// </summary>
    public class GraphData
    {
        /// <summary>
        /// Points to Plot
        /// </summary>
        [JsonProperty(PropertyName = "points")]
        public List<Point> Points { get; set; }

        /// <summary>
        /// Legends of the graph
        /// </summary>
        [JsonProperty(PropertyName = "legends")]
        public List<string> Legends { get; set; }

        /// <summary>
        /// Toggled points
        /// </summary>
        [JsonProperty(PropertyName = "toggled")]
        public List<bool> Toggled { get; set; }

        public GraphData()
        {
            Points = new List<Point>();
            Legends = new List<string>();
            Toggled = new List<bool>();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is GraphData)) return false;
            GraphData other = obj as GraphData;

            // Comparison is by content and in order: points, legends and toggle states must match
            // element by element. A null list on either side throws.
            if (!Points.SequenceEqual(other.Points)) return false;
            if (!Legends.SequenceEqual(other.Legends)) return false;
            if (!Toggled.SequenceEqual(other.Toggled)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            var hashCode = 1812921526;
            // Hashes the list lengths, so graphs that are Equal by content hash alike.
            hashCode = hashCode * -1521134295 + Points.Count;
            hashCode = hashCode * -1521134295 + Legends.Count;
            hashCode = hashCode * -1521134295 + Toggled.Count;
            return hashCode;
        }

        /// <summary>
        /// Point for representing values
        /// </summary>
        public class Point
        {
            /// <summary>
            /// a label of the point to show
            /// </summary>
            [JsonProperty(PropertyName = "text")]
            public string Text { get; set; }
            /// <summary>
            /// column number
            /// </summary>
            [JsonProperty(PropertyName = "column")]
            public int ColumnValue { get; set; }
            /// <summary>
            /// The position on x axis
            /// </summary>
            [JsonProperty(PropertyName = "fraction")]
            public float ColumnFraction { get; set; }
            /// <summary>
            /// y axis values
            /// </summary>
            [JsonProperty(PropertyName = "plots")]
            public float[] PlotValues { get; set; }

            public Point(string text, int column, float frac, params float[] plots)
            {
                Text = text;
                ColumnValue = column;
                ColumnFraction = frac;
                PlotValues = plots;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is Point)) return false;
                Point other = obj as Point;

                if(Text != other.Text) return false;
                if (ColumnValue != other.ColumnValue) return false;
                // This is an exact float comparison. Fractions that are computed differently but
                // are nearly equal count as unequal.
                if (ColumnFraction != other.ColumnFraction) return false;
                // This throws when either PlotValues is null. The params argument yields an empty
                // array, not null, when no plots are passed.
                if (!PlotValues.SequenceEqual(other.PlotValues)) return false;

                return true;
            }

            public override int GetHashCode()
            {
                var hashCode = -1258126245;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
                hashCode = hashCode * -1521134295 + ColumnValue.GetHashCode();
                hashCode = hashCode * -1521134295 + ColumnFraction.GetHashCode();
                // The array is hashed by its length, matching the content comparison done in Equals.
                hashCode = hashCode * -1521134295 + PlotValues.Length;
                return hashCode;
            }
        }
    }
}

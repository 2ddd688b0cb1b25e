using System;
using System.Text;
using Newtonsoft.Json;
using Basic = SytaRen.TransferModel.Basic;
using LINQ = SytaRen.Utilities.Extensions.LINQExtensions;

namespace SytaRen.TransferModel.Session
{
    
    /// <summary>
    /// Bundles the result of the calibration, which is sent to the
    /// server after a reading and which is included in session data.
    /// </summary>
    public class CalibrationResult
	{

        
        /// <summary>
        /// Gets or sets whether the calibration succeeded. If this is the case,
        /// the other properties are normally in such a range that they can be used.
        /// </summary>
        [JsonProperty(PropertyName = "success")]
        public bool WasSuccess { get; set; }
        /// <summary>
        /// Gets or sets the score which represents the overall confidence of the calibration attempt.
        /// </summary>
        [JsonProperty(PropertyName = "score")]
        public float Score { get; set; }
        /// <summary>
        /// Gets or sets the number of points in the screen which have a good accuracy.
        /// </summary>
        [JsonProperty(PropertyName = "stars")]
        public int Stars { get; set; }

        /// <summary>
        /// Gets or sets the accuracies for each calibration point.
        /// </summary>
        [JsonProperty(PropertyName="accuracy")]
        public Point[] PointAccuracies { get; set; }
        /// <summary>
        /// Gets or sets the eye distance at which the calibration was done.
        /// If this is out of the boundaries given by the experiment, the calibration
        /// is meant to be unsuccessful.
        /// </summary>
        [JsonProperty(PropertyName = "eyeDist")]
        public float EyeDistance { get; set; }
        /// <summary>
        /// Gets or sets the size of the screen where the reading was performed.
        /// </summary>
        [JsonProperty(PropertyName = "screen")]
        public Basic.JsonVector2 ScreenSize { get; set; }

		/// <summary>
		/// The parameterless constructor is used when deserializing; every property keeps its
		/// default, and PointAccuracies and ScreenSize stay null.
		/// </summary>
		public CalibrationResult()
		{
            
		}
		
		/// <summary>
		/// Builds a multi-line text, one property per line, with the point list written inside
		/// brackets.
		/// </summary>
		public override string ToString()
		{
            StringBuilder b = new StringBuilder();
			
			b.Append("CalibrationResult:\n");
			b.Append("WasSuccess=");
			b.Append(WasSuccess);
            b.Append("\nScore="); 
            b.Append(Score);
            b.Append("\nStars="); 
            b.Append(Stars);

            b.Append("\nPointAccuracies=[");
            // PointAccuracies may still be null here when the object comes from the empty
            // constructor.
            b.Append(LINQ.BuildString(PointAccuracies, ", "));
			
            b.Append("]\nEyeDistance=");
			b.Append(EyeDistance);
            b.Append("\nScreenSize=");
            // A null ScreenSize appends nothing, which leaves the line empty after the equals
            // sign.
            b.Append(ScreenSize);
			
			return b.ToString();
		}

        /// <summary>
        /// Contains information about a point in the calibration graph.
        /// </summary>
        public class Point
        {
            [JsonProperty(PropertyName = "coords")]
            public Basic.JsonVector2 Coordinates { get; set; }
            [JsonProperty(PropertyName = "accuracy")]
            public float Accuracy { get; set; }

            /// <summary>
            /// The only constructor takes arguments, so Json.NET has to bind the "coords" and
            /// "accuracy" values to these parameters by name.
            /// </summary>
            public Point(Basic.JsonVector2 coords, float accuracy)
            {
                Coordinates = coords;
                Accuracy = accuracy;
            }

            public override string ToString()
            {
                return String.Format("Point[Coords={0}, Accuracy={1}]", Coordinates, Accuracy);
            }
        }
	}
}

using System;
using Newtonsoft.Json;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using SytaRen.TransferModel.Extensions;
using SytaRen.TransferModel.Utilities.Fixation;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;

namespace SytaRen.TransferModel.Session
{
	/// <summary>
	/// Data object which holds information about a session, distinct from
	/// the database table: It contains all scanpath and event data instead of a
	/// simple reference to this (this reference is encapsulated by the <see cref="SessionInfo"/>).
	/// </summary>
	public partial class SessionData : IIdentity, ISessionData
	{
		/// <summary>
		/// Gets the unique identifier of this item. The identifier is determined in the database. This property is merely a redirection to the <see cref="SessionInfo"/>'s identifier.
		/// </summary>
		[JsonIgnore]
		public long Id
		{
			// Throws when Info is null, while the setter quietly does nothing in that case.
			get
			{
				return Info.Id;
			}
			set
			{
				// The constructor sets Id = -1 while Info is still null, so this check keeps that
				// call from throwing, and the value is discarded.
				if (Info != null)
				{
					Info.Id = value;
				}
			}
		}
		
		/// <summary>
		/// Gets the basic informations about this session.
		/// </summary>
		[JsonProperty(PropertyName = "info")]
		public SessionInfo Info { get; set; }

		/// <summary>
		/// Gets or sets the previously recorded calibration result.
		/// </summary>
		[JsonProperty(PropertyName = "calib")]
		public CalibrationResult CalibrationResult { get; set; }

		/// <summary>
		/// Gets or sets the survey data for this session.
		/// </summary>
		[JsonProperty(PropertyName = "survey")]
		public List<SurveyAnswer> SurveyAnswers { get; set; }

		/// <summary>
		/// Order = 2 writes the bulky lists after the properties without an order, which are
		/// written first, and before the layout at Order 3.
		/// </summary>
		[JsonProperty(PropertyName = "events", Order = 2)]
        public List<SessionEvent> Events { get; set; }

		/// <summary>
		/// Keyed by AttentionType Id; AddAttention keeps each key matching the TypeId of the
		/// attentions in its list.
		/// </summary>
		[JsonProperty(PropertyName = "atts", Order = 2)]
		public Dictionary<long, List<Attention>> Attentions { get; set; }

		/// <summary>
		/// Read-only scanpath. Disturbed scanpath points are marked
		/// by a property, but still present in the data.
		/// </summary>
		[JsonProperty(PropertyName = "scanpath_raw", Order=2)]
		public LinkedList<ScanpathPoint> RawScanpath { get; set; }

		/// <summary>
		/// Cleaned scanpath. Disturbed scanpath points have been removed.
		/// </summary>
		[JsonProperty(PropertyName = "scanpath_clean", Order=2)]
		public LinkedList<ScanpathPoint> CleanedScanpath { get; set; }

		/// <summary>
		/// Gets the length in seconds of this session.
		/// </summary>
		/// <returns>The length seconds.</returns>
		public float LengthSeconds { get => Info.LengthSeconds; }

		/// <summary>
		/// Gets the book layout which was the basis of this session.
		/// </summary>
		[JsonProperty(PropertyName = "layout", Order=3)]
		public BookLayout BookLayout { get; set; }

		/// <summary>
		/// Cache for GetFixations; nothing here resets it, so later scanpath changes are not
		/// reflected.
		/// </summary>
		FixationCollection _fixations = null;

		/// <summary>
		/// Info and CalibrationResult stay null here, so reading Id or LengthSeconds throws until
		/// Info is set.
		/// </summary>
		public SessionData()
		{
            Id = -1;
			Events = new List<SessionEvent>();
			RawScanpath = new LinkedList<ScanpathPoint>();
			CleanedScanpath = new LinkedList<ScanpathPoint>();
			Attentions = new Dictionary<long, List<Attention>>();
			SurveyAnswers = new List<SurveyAnswer>();
		}

		/// <summary>
		/// Parent is not serialized and has to be restored after loading, so each point can reach
		/// its session again.
		/// </summary>
		[OnDeserialized]
		internal void OnDeserialized(StreamingContext context)
		{
			foreach(var p in CleanedScanpath)
				p.Parent = this;
			foreach(var p in RawScanpath)
				p.Parent = this;
		}

		public IEnumerable<SessionInfo> GetSessionInfos()
		{
			yield return Info;
		}

		/// <summary>
		/// A single session has one time base, so time passes through unchanged.
		/// </summary>
		public float GetSessionTime(float time)
		{
			return time;
		}

		/// <summary>
		/// The time argument is ignored because one SessionData holds exactly one session.
		/// </summary>
		public SessionInfo GetInfo(float time)
		{
			return Info;
		}

		public IEnumerable<SessionEvent> GetEvents()
		{
			return Events;
		}

		/// <summary>
		/// Consumers get the cleaned scanpath; the raw one is only reachable through
		/// GetScanpathBetween with raw set.
		/// </summary>
		public IEnumerable<ScanpathPoint> GetScanpath()
		{
			return CleanedScanpath;
		}

		public IEnumerable<ScanpathPoint> GetScanpathBetween(float startTime, float endTime)
		{
			return GetScanpathBetween(startTime, endTime, false);
		}

		/// <summary>
		/// Calculated lazily on first call, then reused.
		/// </summary>
		public FixationCollection GetFixations()
		{
			if (_fixations == null)
			{
				_fixations = this.CalculateFixations();
			}
			return _fixations;
		}

		public CalibrationResult GetCalibrationResult(float time)
		{
			return CalibrationResult;
		}

		public IEnumerable<SurveyAnswer> GetSurveyAnswers(float time)
		{
			return SurveyAnswers;
		}

		public BookLayout GetBookLayout(float time)
		{
			return BookLayout;
		}

		/// <summary>
		/// Flattens every type list into one sequence; the order follows the dictionary, not time.
		/// </summary>
		public IEnumerable<Attention> GetAttentions()
		{
			return Attentions.SelectMany(kv => kv.Value);
		}

		/// <summary>
		/// Adds the attention.
		/// </summary>
		/// <description>Inserts the attention at the right position. This method should be preferred over manual insertion.</description>
		/// <param name="att">Att.</param>
		public void AddAttention(Attention att)
		{
			// Takes the current Id, so an attention added before the session has its real Id keeps
			// the old value.
			att.SessionId = this.Id;
			if (!Attentions.ContainsKey(att.TypeId))
			{
				Attentions[att.TypeId] = new List<Attention>();
			}
			Attentions[att.TypeId].Add(att);
		}
		
		/// <summary>
		/// Records the answer to a survey question; null when that survey is already answered,
		/// so a second answer is not stored or sent.
		/// </summary>
		public SurveyAnswer AddSurveyAnswer(long surveyId, string question, object answer, float time)
		{
			if (SurveyAnswers.Any(a => a.SurveyId == surveyId))
				return null;
			var surveyAnswer = new SurveyAnswer(Id, surveyId, question, answer, time);
			SurveyAnswers.Add(surveyAnswer);
			return surveyAnswer;
		}

		/// <summary>
		/// The time argument is ignored; misread words are kept per session.
		/// </summary>
		public IEnumerable<int> GetMisread(float time)
		{
			return this.Info.MisreadWords.Keys;
		}
		
		public void SetMisread(float time, int wordIndex, bool isOn)
		{
			if (isOn)
			{
				// Dictionary.Add throws if the word is already marked, while Remove on a missing
				// word simply returns false.
				Info.MisreadWords.Add(wordIndex, this.GetBookLayout(time).GetWord(wordIndex).Word);
			}
			else
			{
				Info.MisreadWords.Remove(wordIndex);
			}
		}

		/// <summary>
		/// Assumes the points are sorted by time. Leading points that end before startTime are
		/// skipped, then points are taken until one starts after endTime; with points at 0-1, 1-2
		/// and 2-3 and the range 1.5 to 2.5, the result is the last two.
		/// </summary>
		public IEnumerable<ScanpathPoint> GetScanpathBetween(float startTime, float endTime, bool raw)
		{
			var path = raw ? RawScanpath : CleanedScanpath;
			// ToList takes a snapshot so callers do not iterate the live linked list.
			return path.SkipWhile(p => p.EndTime < startTime).TakeWhile(p => p.StartTime <= endTime).ToList();
		}

		public override bool Equals(object obj)
		{
			return this.IdentityEquals(obj);
		}

		/// <summary>
		/// Reading Id throws when Info is null.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

        /// <summary>
        /// The type of the event that occured. Specifies the exact changes and 
        /// sets the correct meaningt to <see cref="SessionEvent.Value"/>.
        /// </summary>
        public enum SessionEventType
        {
            /// <summary>
            /// These numbers are what goes over the wire, so existing values must not be
            /// renumbered.
            /// </summary>
            PageChange              = 0,
            HelpSelected            = 1,
            HelpCharacter           = 2,
            AudioFilePlayed         = 3,
            HeadboxWarning          = 4,
            HeadboxDismissed        = 5,
            SessionChange           = 6,
            MakeChoice              = 7,
            // Other names under which readers look up the page change (its value is the page index).
            Page                    = PageChange,
            Position                = PageChange,
            PageArrival             = PageChange,
        }

		/// <summary>
		/// Represents a single event that occured during the viewing session. Session events
		/// are not obligatory, but extremely useful and therefore the default.
		/// </summary>
		public partial class SessionEvent
		{
			/// <summary>
			/// Gets or sets the type of the event.
			/// </summary>
			/// <value>The type of the event.</value>
            [JsonProperty(PropertyName="event_type")]
			public SessionEventType EventType { get; set; }

            /// <summary>
            /// Gets the value associated with this event. This property
            /// should only be used internally (by serialization). For
            /// explicit usage, rather take one of the getter-methods.
            /// </summary>
            [JsonProperty(PropertyName="value")]
			public Object Value { get; set; }

			/// <summary>
			/// Gets or sets the time at which the session event occured.
			/// </summary>
			/// <value>The time.</value>
            [JsonProperty(PropertyName="time")]
			public float Time { get; set; }

			public SessionEvent()
			{
                
			}

			public SessionEvent(SessionEventType type, Object value, float relativeTime)
			{
				EventType = type;
				Value = value;
				Time = relativeTime;
			}

			/// <summary>
			/// Json.NET reads JSON integers into an object property as long, so both int and long
			/// are accepted; the cast to int truncates large values.
			/// </summary>
			public int GetValueInt()
			{
				if (Value is int)
					return GetValue<int>();
				else if (Value is long)
					return (int)GetValue<long>();
				else
					throw new InvalidCastException(String.Format("Unable to cast value of type {0} to int", Value.GetType().Name));
			}

			/// <summary>
			/// A null Value is printed as "null", not thrown on.
			/// </summary>
			public override String ToString()
			{
				var valuestr = Value != null ? Value.ToString() : "null";
				var typestr = Value != null ? Value.GetType().ToString() : "Null";
				return String.Format("{0} {1} ({2} as {3})", Time, EventType.ToString(), valuestr, typestr);
			}

			/// <summary>
			/// Shallow copy: Value is shared, not duplicated.
			/// </summary>
			public SessionEvent Clone()
			{
				return new SessionEvent
				{
					EventType = this.EventType,
					Value = this.Value,
					Time = this.Time
				};
			}
		}

		/// <summary>
		/// Holds one scanpath point. Depending on the fact, whether it is local
		/// referenced in the <see cref="SessionData.CleanedScanpath"/> or the <see cref="SessionData.RawScanpath"/>,
		/// the <see cref="Disturbed"/> flag is true or false.
		/// </summary>
		public class ScanpathPoint
		{

            /// <summary>
            /// Gets the session this scanpath belongs to.
            /// </summary>
            [JsonIgnore]
            public SessionData Parent { get; set; }

			/// <summary>
			/// Enumeration of different hit types an eye hit can have.
			/// </summary>
			public enum HitType {
				Unknown = 0,
				Word = 1,
				Image = 2,
				// Names the analysis uses: a hit on the text, and a gaze outside it (on the picture).
				stimulus = Word,
				outside = Image
			}

			public ScanpathPoint()
			{
			}

			/// <summary>
			/// Gets the hit type of this point.
			/// </summary>
			/// <value>The type of the hit.</value>
            [JsonProperty(PropertyName="hit")]
			public HitType Hit { get; set; }
			/// <summary>
			/// Gets the index of the hit word. Is unset, if the <see cref="Hit"/> is not a <see cref="HitType.Word"/>.
			/// </summary>
			/// <value>The index of the hit word.</value>
            [JsonProperty(PropertyName="word_index")]
            public int? WordIndex { get; set; }
			/// <summary>
			/// Gets the index of the hit character. Is unset, if the <see cref="Hit"/> is not a <see cref="HitType.Word"/>.
			/// </summary>
			/// <value>The index of the hit character.</value>
            [JsonProperty(PropertyName="char")]
			public int? CharacterIndex { get; set; }
			/// <summary>
			/// Gets the x position in meters on the screen.
			/// </summary>
			/// <value>The x relative.</value>
            [JsonProperty(PropertyName="x")]
			public float XRel { get; set; }
			/// <summary>
			/// Gets the y position in meters on the screen.
			/// </summary>
			/// <value>The y rel.</value>
            [JsonProperty(PropertyName="y")]
			public float YRel { get; set; }
			/// <summary>
			/// Gets the x position in screen pixels.
			/// </summary>
			/// <value>The x raw.</value>
            [JsonProperty(PropertyName="xRaw")]
			public float XRaw { get; set; }
			/// <summary>
			/// Gets the y position in screen pixels.
			/// </summary>
			/// <value>The y raw.</value>
            [JsonProperty(PropertyName="yRaw")]
			public float YRaw { get; set; }
			/// <summary>
			/// Gets the left-eye tracker values, if available. Null otherwise.
			/// </summary>
			/// <value>The left eye.</value>
            [JsonProperty(PropertyName="left_eye")]
			public JsonVector2 LeftEye { get; set; }
			/// <summary>
			/// Gets the right-eye tracked values if available. Null otherwise.
			/// </summary>
			/// <value>The right eye.</value>
            [JsonProperty(PropertyName="right_eye")]
			public JsonVector2 RightEye { get; set; }
			/// <summary>
			/// Gets tracked scanpath time value.
			/// </summary>
			/// <value>The start time.</value>
            [JsonProperty(PropertyName="start")]
			public float StartTime { get; set; }
			/// <summary>
			/// Gets the end time.
			/// </summary>
			/// <value>The end time.</value>
            [JsonProperty(PropertyName="end")]
			public float EndTime { get; set; }

			/// <summary>
			/// Gets the pupil radius for the left pupil if available. Null otherwise.
			/// </summary>
			/// <value>The pupil left.</value>
            [JsonProperty(PropertyName="pupil_left")]
			public float? PupilLeft { get; set; }
			/// <summary>
			/// Gets the pupil radius for the right pupil if available. Null otherwise.
			/// </summary>
			/// <value>The pupil right.</value>
            [JsonProperty(PropertyName="pupil_right")]
			public float? PupilRight { get; set; }
			/// <summary>
			/// Gets the number of how many scanpath points have been merged together to create this one.
			/// </summary>
			/// <value>The size of the cluster.</value>
            [JsonProperty(PropertyName="cluster")]
			public int ClusterCount { get; set; }
			/// <summary>
			/// Gets the temporal length in seconds this scanpath point was recorded.
			/// </summary>
			/// <value>The duration.</value>
			[JsonIgnore]
			public float Duration { get { return EndTime - StartTime; } }

			/// <summary>
			/// In calculated scanpaths (not raw scanpaths) it specifies the fixation identifier
			/// </summary>
			/// <value>The index of the fixation.</value>
            [JsonProperty(PropertyName="fixation")]
			public int? Fixation { get; set; }

			public override string ToString ()
			{
				var builder = new System.Text.StringBuilder();
				builder.Append("ScanpathPoint:[hit=");
				builder.Append(this.Hit);
				builder.Append(" index=");
				builder.Append(this.WordIndex);
				builder.Append(" startTime=");
				builder.Append(this.StartTime);
				builder.Append(" endTime=");
				builder.Append(this.EndTime);
				builder.Append(" xRaw=");
				builder.Append(this.XRaw);
				builder.Append(" yRaw=");
				builder.Append(this.YRaw);
				builder.Append(" xRel=");
				builder.Append(this.XRel);
				builder.Append(" yRel=");
				builder.Append(this.YRel);
				builder.Append(" clusterCount=");
				builder.Append(this.ClusterCount);
				builder.Append("]");
				return builder.ToString ();
			}
			

			/// <summary>
			/// Copies every field including Parent, so the clone still points to the same session
			/// until it is reassigned.
			/// </summary>
			public ScanpathPoint Clone()
			{
				return new ScanpathPoint
				{
					Parent = this.Parent,
					Hit = this.Hit,
					WordIndex = this.WordIndex,
					CharacterIndex = this.CharacterIndex,
					XRel = this.XRel,
					YRel = this.YRel,
					XRaw = this.XRaw,
					YRaw = this.YRaw,
					LeftEye = this.LeftEye,
					RightEye = this.RightEye,
					StartTime = this.StartTime,
					EndTime = this.EndTime,
					PupilLeft = this.PupilLeft,
					PupilRight = this.PupilRight,
					ClusterCount = this.ClusterCount,
					Fixation = this.Fixation
				};
			}
		}
	}
}

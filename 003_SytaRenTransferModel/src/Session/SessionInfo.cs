using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.User;
using SytaRen.TransferModel.Extensions;

namespace SytaRen.TransferModel.Session
{
    /// <summary>
    /// Class for storing information about a single sessions.
    /// </summary>
	public class SessionInfo : IIdentity
	{
        /// <summary>
        /// Represents the ID of the session.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
		public long Id { get; set; }

        /// <summary>
        /// A string that specify client's version.
        /// </summary>
        [JsonProperty(PropertyName = "client_version")]
        public string ClientVersion { get; set; }
        
        /// <summary>
        /// Represent global session's starting time.
        /// </summary>
        [JsonProperty(PropertyName = "start_time")]
        public DateTimeOffset GlobalStartTime { get; set; }

        /// <summary>
        /// Represent the session's length in seconds.
        /// </summary>
        [JsonProperty(PropertyName = "length")]
        public float LengthSeconds { get; set; }

        /// <summary>
        /// Boolean property that specify whether the session is hidden or not.
        /// </summary>
        [JsonProperty(PropertyName = "hidden")]
        public bool Hidden { get; set; }

        /// <summary>
        /// Refers to the information stored in DB that tells whether the session had an eye tracker during the session or not.
        /// </summary>
        [JsonProperty(PropertyName = "eyetracked")]
        public bool IsEyeTracked { get; set; }

        /// <summary>
        /// Refers to the information stored in DB that specifies what is the eye tracker's name for the session.
        /// </summary>
        [JsonProperty(PropertyName = "eyetracker")]
        public string EyeTracker { get; set; }

        /// <summary>
        /// Refers to the information stored in DB that specifies what is the eye tracker's hardware model for the session.
        /// </summary>
        [JsonProperty(PropertyName = "eyetracker_model")]
        public string EyeTrackerModel { get; set; }

        /// <summary>
        /// Refers to the information stored in DB that specifies what is the eye tracker's GUID for the session.
        /// </summary>
        [JsonProperty(PropertyName = "tracker_id")]
        public string TrackerId { get; set; }

        /// <summary>
        /// Refers to the information stored in DB that tells whether the session had audio during the session or not.
        /// </summary>
        [JsonProperty(PropertyName = "has_audio")]
        public bool IsAudioRecorded { get; set; }

        /// <summary>
        /// Represents the reading ID stored in DB that the session was scheduled to happen.
        /// </summary>
        [JsonProperty(PropertyName = "reading_id")]
        public long? ReadingId { get; set; }

        /// <summary>
        /// A struct that saves information about session's inclusion in a reading chain.
        /// </summary>
        [JsonProperty(PropertyName = "reading_chain")]
        public PlannedReadingChain.ChainInfo ChainInfo { get; set; }

        /// <summary>
        /// Refers to the information stored in DB that tells whether the session complete or not.
        /// </summary>
        [JsonProperty(PropertyName = "complete")]
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Refers to the information stored in DB that specifies the reason for ending the session.
        /// </summary>
        [JsonProperty(PropertyName = "term")]
        public SessionTermination Termination { get; set; }
        
        /// <summary>
        /// Represents the book ID that the session refers in DB.
        /// </summary>
        [JsonProperty(PropertyName = "book_id")]
        public long BookId { get; set; }
        
        /// <summary>
        /// Refers to the information stored in DB that tells which user does the session belong.
        /// </summary>
        [JsonProperty(PropertyName = "user_id")]
        public long UserId { get; set; }

        /// <summary>
        /// User object that contains important information about the user in the session.
        /// </summary>
        [JsonProperty(PropertyName = "user")]
        public User.User User { get; set; }
        /// <summary>
        /// Reference ID of the institution that the user and the session belong to.
        /// </summary>
        [JsonProperty(PropertyName = "inst_id")]
        public long InstitutionId { get; set; }
        
        /// <summary>
        /// Settings object that represents how the book was shown during the session.
        /// </summary>
        [JsonProperty(PropertyName = "settings")]
        public ReadingSettings ReadingSettings { get; set; }
        
        /// <summary>
        /// Important information about the book that the session uses.
        /// </summary>
        [JsonProperty(PropertyName = "book")]
        public BookInfo Book { get; set; }


        /// <summary>
        /// Start point/number of the session.
        /// </summary>
        [JsonProperty(PropertyName = "first_page")]
        public int FirstPage { get; set; }


        /// <summary>
        /// End point/number of the session.
        /// </summary>
        [JsonProperty(PropertyName = "last_page")]
        public int LastPage { get; set; }

        /// <summary>
        /// The count that specifies the number of words that was displayed all the time during session. 
        /// For example when reader reads a page more than one words that has continuous focus time above threshold will be counted only one time.
        /// </summary>
        [JsonProperty(PropertyName = "seen_words")]
        public int SeenWordsCount { get; set; }
        
        /// <summary>
        /// The count that represents presented words count all the time during session. 
        /// For example when reader reads a page more than one same word will be counted all as displayed times.
        /// </summary>
        [JsonProperty(PropertyName = "presented_words")]
        public int PresentedWordsCount { get; set; }
        
        /// <summary>
        /// Represents the reading speed in Words Per Minute using number of seen words.
        /// </summary>
        [JsonProperty(PropertyName = "seen_wpm")]
        public float SeenWPM { get; set; }

        /// <summary>
        /// Represents the reading speed in Words Per Minute using number of presented words.
        /// </summary>
        [JsonProperty(PropertyName = "presented_wpm")]
        public float PresentedWPM { get; set; }

        /// <summary>
        /// Refers to the information stored in DB that tells the session's current state.
        /// </summary>
        [JsonProperty(PropertyName = "ready")]
        public SessionProcessed IsProcessed { get; set; }
        
        /// <summary>
        /// Refers to the audio format saved in DB.
        /// </summary>
        [JsonProperty(PropertyName = "audio_format")]
        public string AudioFormat { get; set; }

        /// <summary>
        /// A dictionary that represents notes that was belong to the session.
        /// Key is the timing of the note in an audio record. Value is the note.
        /// </summary>
        [JsonProperty(PropertyName = "notes")]
        public Dictionary<long, string> Notes { get; set; } 

        /// <summary>
        /// Misread words' indices and values collection. 
        /// Value can be "skip" which counts as undefined and "on"/"off" which counts as yes/no for counting correctness. 
        /// </summary>
        [JsonProperty(PropertyName = "misread", Order = 1)]
        public Dictionary<int, string> MisreadWords { get; set; } 

        /// <summary>
        /// Session's correctness. Used for Adaptive Session.
        /// </summary>
        [JsonProperty(PropertyName = "corrected")]
        public bool IsCorrected { get; set; }

        /// <summary>
        /// Boolean property that tells if the book was shown to the reader in client in past.
        /// </summary>
        [JsonProperty(PropertyName = "is_seen")]
        public bool IsSeen { get; set; }

		/// <summary>
		/// Starts with an Id of -1 so a new object is not mistaken for a stored session; both
		/// dictionaries start empty rather than null, so callers can add notes and misread words
		/// without checking first.
		/// </summary>
		public SessionInfo()
		{
			// The value -1 marks a session that does not have a database id yet.
			Id = -1;
            Notes = new Dictionary<long, string>();
            MisreadWords = new Dictionary<int, string>();
		}
	
		/// <summary>
		/// Equality is delegated to the IdentityEquals extension, so two SessionInfo objects are
		/// meant to compare by identity, not by their other fields.
		/// </summary>
		public override bool Equals(object obj)
		{			
			return this.IdentityEquals(obj);
		}
		
		/// <summary>
		/// The hash is taken from the full long Id, so sessions whose id is outside the int range
		/// hash as well.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}

using Newtonsoft.Json;

namespace SytaRen.TransferModel.Session
{
    /// <summary>
    /// Class that stores information about answer to given survey.
    /// </summary>
    public class SurveyAnswer
    {
        /// <summary>
        /// Saves session id.
        /// </summary>
        [JsonProperty(PropertyName = "session_id")]
        public long SessionId { get; set; }

        /// <summary>
        /// Saves survey id.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public long SurveyId { get; set; }

        /// <summary>
        /// Question text.
        /// </summary>
        [JsonProperty(PropertyName = "question")]
        public string Question { get; set; }

        /// <summary>
        /// Given answer by the reader.
        /// </summary>
        [JsonProperty(PropertyName = "answer")]
        public object Answer { get; set; }
        
        /// <summary>
        /// Answering time.
        /// </summary>
        [JsonProperty(PropertyName = "time_taken")]
        public float TimeTaken { get; set; }

        /// <summary>
        /// This parameterless constructor is kept so that the JSON deserialiser can create the
        /// object.
        /// </summary>
        public SurveyAnswer() { }

        public SurveyAnswer(long sessionId, long surveyId, string question, object answer, float time)
        {
            SessionId = sessionId;
            SurveyId = surveyId;
            Question = question;
            Answer = answer;
            // The time parameter is stored as TimeTaken.
            TimeTaken = time;
        }
    }
}

using System.Collections.Generic;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Utilities.Fixation;

namespace SytaRen.TransferModel.Session
{
    /// <summary>
    /// A recorded reading as seen by the analysis: one session (SessionData) or several joined
    /// into one timeline (SessionSnippets). Times are on this object's own timeline.
    /// </summary>
    public interface ISessionData
    {
        float LengthSeconds { get; }

        IEnumerable<SessionInfo> GetSessionInfos();
        SessionInfo GetInfo(float time);

        IEnumerable<SessionData.SessionEvent> GetEvents();
        IEnumerable<SessionData.ScanpathPoint> GetScanpath();
        IEnumerable<SessionData.ScanpathPoint> GetScanpathBetween(float startTime, float endTime);
        FixationCollection GetFixations();

        BookLayout GetBookLayout(float time);
        CalibrationResult GetCalibrationResult(float time);
        IEnumerable<SurveyAnswer> GetSurveyAnswers(float time);

        IEnumerable<Attention> GetAttentions();
        void AddAttention(Attention att);

        IEnumerable<int> GetMisread(float time);
        void SetMisread(float time, int wordIndex, bool isOn);
    }
}

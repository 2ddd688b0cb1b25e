/*
 * Declares the requests the program can make. Most methods return an HttpRequest at once and
 * deliver the result later to a ResponseDelegate<T>, with the HTTP status. Failures go to an
 * ErrorDelegate, which some methods require, some make optional with a null default and some do
 * not take at all. Authenticate, Register, UpdateUser, ValidateUsername, SaveAudio and UploadFile
 * return void, so a caller gets no HttpRequest back from them. A few members answer synchronously
 * with a bool and take no callback.
 */
using System.Collections.Generic;
using System.Globalization;
using SytaRen.Books;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.External;
using SytaRen.TransferModel.Highlighting;
using SytaRen.TransferModel.Meta;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Report;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using SytaRen.Utilities.Text;
using UnityEngine;

namespace SytaRen.Web
{
    /// <summary>
    /// The server's REST API as the program uses it. DRASATORServer talks to the server and
    /// ServerCache wraps it with memory caches; callers hold this interface.
    /// </summary>
    public interface IServerAPI
    {
        /// <summary>
        /// A read-only flag; callers can only read it through this interface.
        /// </summary>
        bool AudioIsBeingCached { get; }

        /// <summary>
        /// Answers at once as a bool, with no callback, as HasActiveConnections does.
        /// </summary>
        bool IsReady();
        bool HasActiveConnections();
        /// <summary>
        /// Takes the same ErrorDelegate shape as the errorCallback parameters of single requests.
        /// </summary>
        void SetGlobalErrorCallback(ErrorDelegate callback);

        // Authenticate
        void Authenticate(string username, string password, ResponseDelegate<User> callback, ErrorDelegate errorCallback = null);
        /// <summary>
        /// Takes a token JSON string in place of a username and password, and reports the same User
        /// result as the credential overload.
        /// </summary>
        void Authenticate(string tokenJson, ResponseDelegate<User> callback, ErrorDelegate errorCallback = null);
        /// <summary>
        /// Takes four strings instead of a username and password, but has the same callback shape
        /// as the other Authenticate overloads.
        /// </summary>
        void AuthenticateFake(string user, string auth, string page, string challenge, ResponseDelegate<User> callback, ErrorDelegate errorCallback = null);
        /// <summary>
        /// Reports a long to the callback, unlike UpdateUser, which reports a User for the same
        /// RegisterModel.
        /// </summary>
        void Register(RegisterModel data, ResponseDelegate<long> callback, ErrorDelegate errorCallback = null);
        /// <summary>
        /// Unlike Register, this method has no default for errorCallback, so a caller must pass
        /// one, even if it is null.
        /// </summary>
        void UpdateUser(RegisterModel data, ResponseDelegate<User> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Returns nothing itself; the bool result comes only through the callback.
        /// </summary>
        void ValidateUsername(string username, ResponseDelegate<bool> callback, ErrorDelegate errorDelegate);
        /// <summary>
        /// Answers synchronously with a bool, unlike the token overload of Authenticate, which
        /// reports through callbacks.
        /// </summary>
        bool IsTokenJsonValid(string tokenJson);

        // User
        HttpRequest GetUsers(IEnumerable<long> ids, bool details, string tree, ResponseDelegate<List<User>> callback, ErrorDelegate errorCallback = null);
        HttpRequest GetUsersForInstitution(long institutionId, ResponseDelegate<List<User>> callback, ErrorDelegate errorCallback = null);
        /// <summary>
        /// Takes both a list of user ids and an institution, whereas the ForInstitution variant
        /// below takes an institution and a tree string.
        /// </summary>
        HttpRequest GetUserStats(IEnumerable<long> ids, long institutionId, ResponseDelegate<List<UserStats>> callback, ErrorDelegate errorCallback = null);
        HttpRequest GetUserStatsForInstitution(long institutionId, string tree, ResponseDelegate<List<UserStats>> callback, ErrorDelegate errorCallback);
        HttpRequest GetUserSettings(long userId, long institutionId, ResponseDelegate<UserSettings> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Both callbacks default to null, so a caller may pass only the settings and ignore the
        /// result.
        /// </summary>
        HttpRequest SaveUserSettings(UserSettings userSettings, ResponseDelegate<bool> callback = null, ErrorDelegate errorCallback = null);
        /// <summary>
        /// The bool isVisible lets one call either show or hide the user; both callbacks are
        /// optional.
        /// </summary>
        HttpRequest SetUserVisible(long userId, long toUserId, bool isVisible, ResponseDelegate<bool> callback = null, ErrorDelegate errorCallback = null);
        HttpRequest AuthorizeTeachers(long institutionId, List<User> authorizations, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);

        // Organization
        HttpRequest GetDistricts(IEnumerable<long> ids, ResponseDelegate<List<District>> callback);
        /// <summary>
        /// Has no error callback parameter, like all four district and institution lookups; the
        /// long overload takes a user id and the list overload takes record ids.
        /// </summary>
        HttpRequest GetDistricts(long userId, ResponseDelegate<List<District>> callback);
        HttpRequest GetInstitutions(IEnumerable<long> ids, ResponseDelegate<List<Institution>> callback);
        HttpRequest GetInstitutions(long userId, ResponseDelegate<List<Institution>> callback);
        HttpRequest GetInstitutionConsents(long institutionId, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback);
        HttpRequest GetInstitutionTeachers(long institutionId, ResponseDelegate<List<User>> callback, ErrorDelegate errorCallback);

        // Planning
        HttpRequest GetReadingGroups(IEnumerable<long> ids, ResponseDelegate<List<ReadingGroup>> callback);
        /// <summary>
        /// Unlike GetReadingGroups, this method takes a required error callback.
        /// </summary>
        HttpRequest GetReadingGroupsForInstitutions(IEnumerable<long> institutionIds, ResponseDelegate<List<ReadingGroup>> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// The callback receives a ReadingGroup, the same type that was saved.
        /// </summary>
        HttpRequest SaveReadingGroup(ReadingGroup group, ResponseDelegate<ReadingGroup> callback);
        /// <summary>
        /// Overload resolution picks this version for a single long, so a group id goes here and a
        /// list of reading ids goes to the overload below.
        /// </summary>
        HttpRequest GetPlannedReadings(long groupId, ResponseDelegate<List<PlannedReading>> callback);
        HttpRequest GetPlannedReadings(IEnumerable<long> ids, ResponseDelegate<List<PlannedReading>> callback);
        HttpRequest GetPlannedReadingsForStudent(long userId, long institutionId, ResponseDelegate<List<PlannedReading>> callback, ErrorDelegate errorCallback);
        HttpRequest GetNextPlannedReading(long userId, long institutionId, ResponseDelegate<NextReadingBundle> callback, ErrorDelegate errorCallback);
        HttpRequest SavePlannedReading(PlannedReading reading, ResponseDelegate<PlannedReading> callback);
        /// <summary>
        /// The isExcluded flag lets the same call exclude a user or take the exclusion back.
        /// </summary>
        HttpRequest ExcludeUserFromPlannedReading(long plannedReadingId, long userId, bool isExcluded, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);
        HttpRequest GetPlannedReadingChain(long id, ResponseDelegate<PlannedReadingChain> callback, ErrorDelegate errorCallback);
        HttpRequest SavePlannedReadingChain(PlannedReadingChain chain, ResponseDelegate<PlannedReadingChain> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Reports only a bool, while SavePlannedReadingChain reports the whole chain.
        /// </summary>
        HttpRequest HidePlannedReadingChain(long id, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);

        // Report
        HttpRequest GetReportTemplates(ResponseDelegate<List<ReportTemplate>> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// With no ids, the overload above takes only callbacks.
        /// </summary>
        HttpRequest GetReportTemplates(IEnumerable<long> ids, ResponseDelegate<List<ReportTemplate>> callback, ErrorDelegate errorCallback);
        HttpRequest GetReportTemplatesForInstitution(long institutionId, ResponseDelegate<List<ReportTemplate>> callback, ErrorDelegate errorCallback);
        HttpRequest SaveReportTemplate(ReportTemplate reportTemplate, ResponseDelegate<ReportTemplate> callback, ErrorDelegate errorCallback);
        HttpRequest GetReportInfos(IEnumerable<long> ids, ResponseDelegate<List<ReportInfo>> callback, ErrorDelegate errorCallback);
        HttpRequest GetReportInfosForGroup(long groupId, ResponseDelegate<List<ReportInfo>> callback, ErrorDelegate errorCallback);
        HttpRequest GetReportInfosForInst(long institutionId, ResponseDelegate<List<ReportInfo>> callback, ErrorDelegate errorCallback);
        HttpRequest GetReportInfosForStudent(long userId, long institutionId, ResponseDelegate<List<ReportInfo>> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Reports a bool, whereas SaveReportTemplate reports the saved template; errorCallback is
        /// optional only here among the report saves.
        /// </summary>
        HttpRequest SaveReportInfo(ReportInfo reportInfo, ResponseDelegate<bool> callback, ErrorDelegate errorCallback = null);
        HttpRequest GetReport(long id, ResponseDelegate<Report> callback, ErrorDelegate errorCallback);
        HttpRequest CreateReport(Report report, ResponseDelegate<Report> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Sends the global data of the report; SaveReportUserData sends one user's data from the
        /// same Report, chosen by userId.
        /// </summary>
        HttpRequest SaveReportGlobalData(Report report, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);
        HttpRequest SaveReportUserData(Report report, long userId, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);

        // Highlighting
        HttpRequest GetHighlighting(ResponseDelegate<List<HighLightingSet>> callback);

        // Book
        HttpRequest GetBookInfos(ResponseDelegate<List<BookInfo>> callback);
        HttpRequest GetBookInfos(IEnumerable<long> ids, ResponseDelegate<List<BookInfo>> callback);
        /// <summary>
        /// Takes several institution ids and a required error callback, unlike the two GetBookInfos
        /// overloads.
        /// </summary>
        HttpRequest GetBookInfosForInstitutions(IEnumerable<long> institutionIds, ResponseDelegate<List<BookInfo>> callback, ErrorDelegate errorCallback);

        // Session
        HttpRequest GetSessionInfosForUsers(IEnumerable<long> userIds, long institutionId, bool onlyCompleted, string tree, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback = null);
        /// <summary>
        /// The includeRawScanpath flag selects whether the raw scanpath is asked for along with the
        /// session data.
        /// </summary>
        HttpRequest GetSessionData(long id, bool includeRawScanpath, ResponseDelegate<SessionData> callback, ErrorDelegate errorCallback);
        HttpRequest GetSessionInfos(IEnumerable<long> ids, bool allowHidden, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// userId is nullable, so the call can be made for the whole group without a user.
        /// </summary>
        HttpRequest GetSessionInfosForGroup(long groupId, long? userId, bool allowHidden, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback);
        HttpRequest GetSessionInfosForReport(long reportId, long userId, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Like SaveSessionInfo and SaveAttention, this method takes no error callback and reports
        /// the saved object back.
        /// </summary>
        HttpRequest SaveSessionData(SessionData data, ResponseDelegate<SessionData> callback);
        HttpRequest SaveSessionInfo(SessionInfo session, ResponseDelegate<SessionInfo> callback);
        /// <summary>
        /// The only parameter besides the answer is an optional callback, so the call may be made
        /// with the answer alone.
        /// </summary>
        HttpRequest SetSurveyAnswer(SurveyAnswer answer, ResponseDelegate<bool> callback = null);
        HttpRequest GetAttentions(IEnumerable<long> sessionIds, ResponseDelegate<List<Attention>> callback, ErrorDelegate errorCallback);
        HttpRequest SaveAttention(Attention attention, ResponseDelegate<Attention> callback);
        HttpRequest MarkMisread(MisreadWord misreadWord, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);
        HttpRequest SetSessionNote(long sessionId, string note, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);
        HttpRequest SetSessionCorrected(long sessionId, bool isCorrected, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);
        HttpRequest GetSessionStats(IEnumerable<long> sessionIds, ResponseDelegate<SessionStats> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// limit caps how many fixations are asked for.
        /// </summary>
        HttpRequest GetSessionLongestFix(long sessionId, int limit, ResponseDelegate<List<FixationInfo>> callback, ErrorDelegate errorCallback);
        HttpRequest MarkSessionSeen(long sessionId, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);
        HttpRequest GetSessionsReady(IEnumerable<long> sessionIds, ResponseDelegate<List<long>> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// limit and offset page through the snippets, and validSessionIds restricts them to the
        /// given sessions.
        /// </summary>
        HttpRequest GetSessionSnippetsMisread(long userId, string word, int limit, int offset, long[] validSessionIds, ResponseDelegate<SessionSnippets> callback, ErrorDelegate errorCallback);
        HttpRequest GetAttentionTypes(ResponseDelegate<List<AttentionType>> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Delivers a Unity Sprite rather than a transfer model, as GetBookImage does.
        /// </summary>
        HttpRequest GetBookCover(long bookId, ResponseDelegate<Sprite> callback, ErrorDelegate errorCallback = null);
        HttpRequest GetBook(BookInfo bookInfo, ResponseDelegate<Book> callback, ErrorDelegate errorCallback);
        HttpRequest GetBookMeta(BookInfo bookInfo, ResponseDelegate<ZipBookMeta> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// tokenStart and tokenEnd go with the image path to pick the image within the book.
        /// </summary>
        HttpRequest GetBookImage(long bookId, string imageFilePath, int tokenStart, int tokenEnd, ResponseDelegate<Sprite> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Delivers an AudioClip; the stream flag is passed along with the session.
        /// </summary>
        HttpRequest GetAudio(SessionInfo session, bool stream, ResponseDelegate<AudioClip> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Returns void, unlike GetAudio, so the upload cannot be held as an HttpRequest.
        /// </summary>
        void SaveAudio(long sessionId, AudioClip audioClip, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);

        // External
        HttpRequest GetExternalGroups(long institutionId, ResponseDelegate<List<ExternalGroup>> callback, ErrorDelegate errorCallback);
        HttpRequest GetExternalUsers(ExternalGroup externalGroup, ResponseDelegate<List<ExternalUser>> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Reports a long to the callback, as Register does.
        /// </summary>
        HttpRequest ActivateExternalUser(long institutionId, ExternalUser externalUser, ResponseDelegate<long> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Takes a DataSource as well as the institution, as GetExternalTeachers does.
        /// </summary>
        HttpRequest GetInstitutionAuthorizedTeachers(long institutionId, DataSource source, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback);
        HttpRequest GetExternalTeachers(long institutionId, DataSource source, ResponseDelegate<List<ExternalUser>> callback, ErrorDelegate errorCallback);

        // Meta
        HttpRequest LogError(ClientError error, ResponseDelegate<bool> callback = null);
        /// <summary>
        /// Takes no callbacks at all; fields defaults to null, so a message with tags is enough.
        /// </summary>
        HttpRequest SendAnalytics(string message, Dictionary<string, string> tags, Dictionary<string, string> fields = null);
        /// <summary>
        /// Takes a CultureInfo, while GetDynamicTextAsset takes a language code string.
        /// </summary>
        HttpRequest GetTextAsset(string key, CultureInfo culture, ResponseDelegate<string> callback, ErrorDelegate errorCallback);
        HttpRequest GetDynamicTextAsset(string dynamicKey, string languageCode, ResponseDelegate<string> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Reports the version as a plain string; errorCallback is optional.
        /// </summary>
        HttpRequest GetVersion(string clientId, ResponseDelegate<string> callback, ErrorDelegate errorCallback = null);
        HttpRequest SendFeedback(UserFeedback feedback, ResponseDelegate<bool> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Like the morpheme and letter sound lookups, takes a word and a language code string.
        /// </summary>
        HttpRequest GetWordSyllables(string word, string languageCode, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback);
        HttpRequest GetWordMorphemes(string word, string languageCode, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback);
        HttpRequest GetWordLetterSounds(string word, string languageCode, ResponseDelegate<WordLetterSounds> callback, ErrorDelegate errorCallback);
        /// <summary>
        /// Takes no callbacks and returns nothing, so a caller learns neither the result nor any
        /// error through this interface.
        /// </summary>
        void UploadFile(byte[] bytes, string filename);
    }
}

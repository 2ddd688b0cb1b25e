/*
 * Implements IServerAPI by wrapping another IServerAPI and passing every call on to it, with a
 * local cache in front of a subset of the read calls. For cached calls, a hit invokes the callback
 * at once with HttpStatusCode.OK and returns a new HttpRequest, so no request goes out. A miss
 * sends the request with the caller's callback wrapped by DoFirst, which stores an OK result and
 * then hands it on. Book infos, attention types, images, text assets, syllables, letter sounds and
 * external data are kept in a string-keyed memory cache. Covers and audio are kept in
 * dictionaries, and highlighting sets in a list. Highlighting is also written to a JSON file and
 * read back as a fallback when the server call fails, and nothing in this class removes cached
 * entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using SytaRen.Audio;
using SytaRen.Books;
using SytaRen.Cache;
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
using Newtonsoft.Json;
using UnityEngine;
using ApplicationException = System.ApplicationException;

namespace SytaRen.Web
{
    /// <summary>
    /// Implements the same interface it wraps, so callers can hold it wherever an IServerAPI is
    /// expected. Calls with no cache logic below keep the inner server's behaviour exactly,
    /// including the HttpRequest it returns.
    /// </summary>
    public class ServerCache : IServerAPI
    {
        /// <summary>
        /// Status passed to callbacks on every cache hit, so a hit looks like a successful server
        /// response to the caller.
        /// </summary>
        private static readonly HttpStatusCode OK = HttpStatusCode.OK;
        /// <summary>
        /// Inner API that every miss and every uncached call goes to. It is set once in the
        /// constructor, from the DRASATORServer passed in.
        /// </summary>
        private IServerAPI server;
        /// <summary>
        /// Keys are strings built per method: book ids as decimal text, image keys as bookId plus
        /// path, text keys as two-letter language plus key, syllable keys as word plus language
        /// code, letter-sound keys as the word alone, and external keys from institution or group
        /// fields.
        /// </summary>
        private IObjectCache memoryCache;

        /// <summary>
        /// Read from the inner server on each access; this class keeps no audio-caching state of
        /// its own for it.
        /// </summary>
        public bool AudioIsBeingCached { get { return server.AudioIsBeingCached; } }
        
        /// <summary>
        /// Becomes true only after an OK highlighting response. From then on GetHighlighting
        /// answers from HighlightSets and never calls the server again for this instance.
        /// </summary>
        private bool hasUpdatedHighlighting = false;
        /// <summary>
        /// Set only by CacheAllBookInfos, which runs after the full-list GetBookInfos returns OK.
        /// Once true, both GetBookInfos overloads answer from memoryCache.
        /// </summary>
        private bool hasAllBookInfos = false;
        /// <summary>
        /// Cover sprites by book id, filled by CacheCover. An existing entry for an id is
        /// overwritten by a later fetch, and entries are never removed here.
        /// </summary>
        private Dictionary<long, Sprite> bookCovers;
        /// <summary>
        /// Audio clips by session id, filled by CacheAudio, which skips null clips.
        /// </summary>
        private Dictionary<long, AudioClip> audio;
        /// <summary>
        /// Last highlighting list taken from an OK response or loaded from the JSON file. The
        /// constructor does not set it, so it is null until one of those happens, and null means no
        /// fallback is available.
        /// </summary>
        private List<HighLightingSet> HighlightSets;

        /// <summary>
        /// All caches start empty, so the first call of each cached kind always goes to the server.
        /// </summary>
        public ServerCache(DRASATORServer proxy)
        {
            server = proxy;
            memoryCache = new MemoryCache();
            bookCovers = new Dictionary<long, Sprite>();
            audio = new Dictionary<long, AudioClip>();
            hasAllBookInfos = false;
        }

        /// <summary>
        /// Readiness, connection state and the global error callback all belong to the inner
        /// server, so they are passed straight through.
        /// </summary>
        public bool IsReady()
        {
            return server.IsReady();
        }
        
        public bool HasActiveConnections()
        {
            return server.HasActiveConnections();
        }

        public void SetGlobalErrorCallback(ErrorDelegate callback)
        {
            server.SetGlobalErrorCallback(callback);
        }
        
        // Authenticate
        
        public void Authenticate(string username, string password, ResponseDelegate<User> callback, ErrorDelegate errorCallback = null)
        {
            // Authentication calls are forwarded unchanged; nothing about the user, password or
            // token is kept here.
            server.Authenticate(username, password, callback, errorCallback);
        }

        public void Authenticate(string tokenJson, ResponseDelegate<User> callback, ErrorDelegate errorCallback = null)
        {
            server.Authenticate(tokenJson, callback, errorCallback);
        }

        public void AuthenticateFake(string user, string auth, string page, string challenge, ResponseDelegate<User> callback, ErrorDelegate errorCallback = null)
        {
            server.AuthenticateFake(user, auth, page, challenge, callback, errorCallback);
        }
        
        public  void Register(RegisterModel data, ResponseDelegate<long> callback, ErrorDelegate errorCallback = null)
        { 
            server.Register(data, callback, errorCallback);

        }
        public  void UpdateUser(RegisterModel data, ResponseDelegate<User> callback, ErrorDelegate errorCallback)
        {
            server.UpdateUser(data, callback, errorCallback);
        }

        public  void ValidateUsername(string username, ResponseDelegate<bool> callback, ErrorDelegate errorDelegate)
        {
            server.ValidateUsername(username, callback, errorDelegate);
        }
        
        /// <summary>
        /// Synchronous check answered entirely by the inner server.
        /// </summary>
        public bool IsTokenJsonValid(string tokenJson)
        {
            return server.IsTokenJsonValid(tokenJson);
        }

        // User

        public HttpRequest GetUsers(IEnumerable<long> ids, bool details, string tree, ResponseDelegate<List<User>> callback, ErrorDelegate errorCallback = null)
        {
            // User calls are not cached, so each call makes a server request and returns the
            // server's HttpRequest.
            return server.GetUsers(ids, details, tree, callback, errorCallback);
        }

        public HttpRequest GetUsersForInstitution(long institutionId, ResponseDelegate<List<User>> callback, ErrorDelegate errorCallback = null)
        {
            return server.GetUsersForInstitution(institutionId, callback, errorCallback);
        }
        
        public HttpRequest GetUserStats(IEnumerable<long> ids, long institutionId, ResponseDelegate<List<UserStats>> callback, ErrorDelegate errorCallback = null)
        {
            return server.GetUserStats(ids, institutionId, callback, errorCallback);
            
        }
        
        public HttpRequest GetUserStatsForInstitution(long institutionId, string tree, ResponseDelegate<List<UserStats>> callback, ErrorDelegate errorCallback)
        {
            return server.GetUserStatsForInstitution(institutionId, tree, callback, errorCallback);
            
        }

        public HttpRequest GetUserSettings(long userId, long institutionId, ResponseDelegate<UserSettings> callback, ErrorDelegate errorCallback)
        {
            return server.GetUserSettings(userId, institutionId, callback, errorCallback);
        }

        public HttpRequest SaveUserSettings(UserSettings userSettings, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.SaveUserSettings(userSettings, callback, errorCallback);
        }

        public HttpRequest SetUserVisible(long userId, long toUserId, bool isHidden, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.SetUserVisible(userId, toUserId, isHidden, callback, errorCallback);
        }

        public HttpRequest AuthorizeTeachers(long institutionId, List<User> authorizations, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.AuthorizeTeachers(institutionId, authorizations, callback, errorCallback);
        }


        // Organization

        public HttpRequest GetDistricts(IEnumerable<long> ids, ResponseDelegate<List<District>> callback)
        {
            // Organization lookups are forwarded without caching, for both the id-list and the
            // user-id overloads.
            return server.GetDistricts(ids, callback);
        }

        public HttpRequest GetDistricts(long userId, ResponseDelegate<List<District>> callback)
        {
            return server.GetDistricts(userId, callback);
        }

        public HttpRequest GetInstitutions(IEnumerable<long> ids, ResponseDelegate<List<Institution>> callback)
        {
            return server.GetInstitutions(ids, callback);
        }

        public HttpRequest GetInstitutions(long userId, ResponseDelegate<List<Institution>> callback)
        {
            return server.GetInstitutions(userId, callback);
        }

        public HttpRequest GetInstitutionConsents(long institutionId, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback)
        {
            return server.GetInstitutionConsents(institutionId, callback, errorCallback);
        }

        public HttpRequest GetInstitutionTeachers(long institutionId, ResponseDelegate<List<User>> callback, ErrorDelegate errorCallback)
        {
            return server.GetInstitutionTeachers(institutionId, callback, errorCallback);
        }

        
        // Planning

        public HttpRequest GetReadingGroups(IEnumerable<long> ids, ResponseDelegate<List<ReadingGroup>> callback)
        {
            // Planning reads and writes always reach the server, so saved groups and readings are
            // never served from a stale local copy.
            return server.GetReadingGroups(ids, callback);
        }
        
        public HttpRequest GetReadingGroupsForInstitutions(IEnumerable<long> institutionIds, ResponseDelegate<List<ReadingGroup>> callback, ErrorDelegate errorCallback)
        {
            return server.GetReadingGroupsForInstitutions(institutionIds, callback, errorCallback);
        }

        public HttpRequest SaveReadingGroup(ReadingGroup group, ResponseDelegate<ReadingGroup> callback)
        {
            return server.SaveReadingGroup(group, callback);
        }
        
        public HttpRequest GetPlannedReadings(long groupId, ResponseDelegate<List<PlannedReading>> callback)
        {
            return server.GetPlannedReadings(groupId, callback);
        }

        public HttpRequest GetPlannedReadings(IEnumerable<long> ids, ResponseDelegate<List<PlannedReading>> callback)
        {
            return server.GetPlannedReadings(ids, callback);
        }

        public HttpRequest GetPlannedReadingsForStudent(long userId, long institutionId, ResponseDelegate<List<PlannedReading>> callback, ErrorDelegate errorCallback)
        {
            return server.GetPlannedReadingsForStudent(userId, institutionId, callback, errorCallback);
        }
        public HttpRequest GetNextPlannedReading(long userId, long institutionId, ResponseDelegate<NextReadingBundle> callback, ErrorDelegate errorCallback)
        {
            return server.GetNextPlannedReading(userId, institutionId, callback, errorCallback);
        }

        public HttpRequest SavePlannedReading(PlannedReading reading, ResponseDelegate<PlannedReading> callback)
        {
            return server.SavePlannedReading(reading, callback);
        }

        public HttpRequest ExcludeUserFromPlannedReading(long plannedReadingId, long userId, bool isExcluded, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.ExcludeUserFromPlannedReading(plannedReadingId, userId, isExcluded, callback, errorCallback);
        }
        
        public HttpRequest GetPlannedReadingChain(long id, ResponseDelegate<PlannedReadingChain> callback, ErrorDelegate errorCallback)
        {
            return server.GetPlannedReadingChain(id, callback, errorCallback);
        }

        public HttpRequest SavePlannedReadingChain(PlannedReadingChain chain, ResponseDelegate<PlannedReadingChain> callback, ErrorDelegate errorCallback)
        {
            return server.SavePlannedReadingChain(chain, callback, errorCallback);
        }

        public HttpRequest HidePlannedReadingChain(long id, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.HidePlannedReadingChain(id, callback, errorCallback);
        }


        // Report

        public HttpRequest GetReportTemplates(ResponseDelegate<List<ReportTemplate>> callback, ErrorDelegate errorCallback)
        {
            // None of the report calls are cached; every overload goes to the server.
            return server.GetReportTemplates(callback, errorCallback);
        }

        public HttpRequest GetReportTemplates(IEnumerable<long> ids, ResponseDelegate<List<ReportTemplate>> callback, ErrorDelegate errorCallback)
        {
            return server.GetReportTemplates(ids, callback, errorCallback);
        }
        
        public HttpRequest GetReportTemplatesForInstitution(long institutionId, ResponseDelegate<List<ReportTemplate>> callback, ErrorDelegate errorCallback)
        {
            return server.GetReportTemplatesForInstitution(institutionId, callback, errorCallback);
        }

        public HttpRequest SaveReportTemplate(ReportTemplate reportTemplate, ResponseDelegate<ReportTemplate> callback, ErrorDelegate errorCallback)
        {
            return server.SaveReportTemplate(reportTemplate, callback, errorCallback);
        }

        public HttpRequest GetReportInfos(IEnumerable<long> ids, ResponseDelegate<List<ReportInfo>> callback, ErrorDelegate errorCallback)
        {
            return server.GetReportInfos(ids, callback, errorCallback);
        }

        public HttpRequest GetReportInfosForGroup(long groupId, ResponseDelegate<List<ReportInfo>> callback, ErrorDelegate errorCallback)
        {
            return server.GetReportInfosForGroup(groupId, callback, errorCallback);
        }


        public HttpRequest GetReportInfosForInst(long institutionId, ResponseDelegate<List<ReportInfo>> callback, ErrorDelegate errorCallback)
        {
            return server.GetReportInfosForInst(institutionId, callback, errorCallback);
        }

        public HttpRequest GetReportInfosForStudent(long userId, long institutionId, ResponseDelegate<List<ReportInfo>> callback, ErrorDelegate errorCallback)
        {
            return server.GetReportInfosForStudent(userId, institutionId, callback, errorCallback);
        }

        public HttpRequest SaveReportInfo(ReportInfo reportInfo, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.SaveReportInfo(reportInfo, callback, errorCallback);
        }

        public HttpRequest GetReport(long id, ResponseDelegate<Report> callback, ErrorDelegate errorCallback)
        {
            return server.GetReport(id, callback, errorCallback);
        }

        public HttpRequest CreateReport(Report report, ResponseDelegate<Report> callback, ErrorDelegate errorCallback)
        {
            return server.CreateReport(report, callback, errorCallback);
        }

        public HttpRequest SaveReportGlobalData(Report report, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.SaveReportGlobalData(report, callback, errorCallback);
        }

        public HttpRequest SaveReportUserData(Report report, long userId, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.SaveReportUserData(report, userId, callback, errorCallback);
        }

        // Highlighting
        
        HttpRequest IServerAPI.GetHighlighting(ResponseDelegate<List<HighLightingSet>> callback)
        {
            // Explicit interface implementation, so it can only be called through an IServerAPI
            // reference. A hit requires an earlier OK response, and the callback runs
            // synchronously with HighlightSets before the empty HttpRequest is returned.
            if(hasUpdatedHighlighting)
            {
                callback.Invoke(HighlightSets, OK);
                return new HttpRequest();
            }
            else
            {
                // CacheHighlighting takes ref parameters, so the modifier overload of DoFirst is
                // chosen. It runs on every status and can turn a failure into a cached success
                // before the caller's callback sees it.
                return server.GetHighlighting(DoFirst<List<HighLightingSet>>(CacheHighlighting, callback));
            }
        }
        
        /// <summary>
        /// Always uses the file-backed variant; the WebGL variant keeps the same memory logic
        /// without any file access.
        /// </summary>
        private void CacheHighlighting(ref List<HighLightingSet> r, ref HttpStatusCode s)
        {
            CacheHighlightingWin(ref r,  ref s);
        }
        
        /// <summary>
        /// Memory-only form of the highlighting cache. An OK response is kept, and a failure is
        /// replaced only if a list is already held in memory.
        /// </summary>
        private void CacheHighlightingWebgl(ref List<HighLightingSet> r, ref HttpStatusCode s)
        {
            Debug.Log("CacheHighlightingWebgl1");

            if (s == HttpStatusCode.OK)
            {
                // The flag is set together with the list, so a later GetHighlighting can return
                // this list without a request.
                hasUpdatedHighlighting = true;
                HighlightSets = r;
            }
            else
            {
                Debug.Log("CacheHighlightingWebgl2");

                // With no earlier list the failed response and status reach the callback
                // unchanged. With one, the callback gets that list and OK instead of the error.
                if (HighlightSets != null)
                {
                    r = HighlightSets;
                    s = HttpStatusCode.OK;
                }
                
            }
        }
        
        /// <summary>
        /// Same memory handling as the WebGL variant, plus persistence. An OK response is saved to
        /// HighlightingPath, and a failure with no list in memory falls back to that file.
        /// </summary>
        private void CacheHighlightingWin(ref List<HighLightingSet> r, ref HttpStatusCode s)
        {
            Debug.Log("CacheHighlighting1");

            if (s == HttpStatusCode.OK)
            {
                // Memory is updated before the file write, so the in-memory cache is already
                // filled even if writing the file throws.
                hasUpdatedHighlighting = true;
                HighlightSets = r;
                
                Debug.Log("CacheHighlighting2");
                
                // Serializes the list exactly as received from the server, which is the same shape
                // the fallback later deserializes into List<HighLightingSet>.
                string json = JsonConvert.SerializeObject(r);
                
                Debug.Log("CacheHighlighting3");

                // Overwrites the file on every OK response, so it holds the most recent successful
                // list. An IO exception here propagates out of the wrapper before the caller's
                // callback runs.
                File.WriteAllText(HighlightingPath(), json);
                
                Debug.Log("CacheHighlighting4");

            }
            else
            {
                Debug.Log("CacheHighlighting5");

                // Fallback order on failure: the list in memory first, then the file, and
                // otherwise the failure passes through unchanged.
                if(HighlightSets != null)
                {
                    r = HighlightSets;
                    s = HttpStatusCode.OK;
                }
                else if(File.Exists(HighlightingPath()))
                {
                    Debug.Log("CacheHighlighting6");

                    // The loaded list is kept in memory so later failures skip the file read.
                    // hasUpdatedHighlighting stays false, so the next GetHighlighting still tries
                    // the server first.
                    HighlightSets = JsonConvert.DeserializeObject<List<HighLightingSet>>(File.ReadAllText(HighlightingPath()));
                    
                    Debug.Log("CacheHighlighting7");

                    // Replacing both ref values makes the caller's callback see a success built
                    // from the file contents.
                    r = HighlightSets;
                    s = HttpStatusCode.OK;
                }
            }
        }
        
        /// <summary>
        /// The file lives under Unity's persistentDataPath, so it is kept between runs of the
        /// application.
        /// </summary>
        private static string HighlightingPath()
        {
            return Path.Combine(Application.persistentDataPath, "Highlighting.json");
        }
        
        // Book

        public HttpRequest GetBookInfos(ResponseDelegate<List<BookInfo>> callback)
        {
            // Only a completed full-list fetch makes this a hit; id-based or institution fetches
            // cache entries but do not set the flag.
            if(hasAllBookInfos)
            {
                // Returns every BookInfo held in memoryCache, built into a new list for this call.
                callback.Invoke(memoryCache.GetAll<BookInfo>().ToList(), OK);
                return new HttpRequest();
            }
            else
            {
                // The Action overload of DoFirst runs CacheAllBookInfos only on OK, so a failed
                // full fetch leaves hasAllBookInfos false and the next call retries.
                return server.GetBookInfos(DoFirst<List<BookInfo>>(CacheAllBookInfos, callback)); 
            }
        }

        public HttpRequest GetBookInfos(IEnumerable<long> ids, ResponseDelegate<List<BookInfo>> callback)
        {
            // Ids become decimal strings to match the keys written by CacheBookInfos; for example
            // id 42 is looked up as "42". The ids sequence is enumerated more than once, so a
            // lazily generated sequence runs again each time.
            if(hasAllBookInfos || memoryCache.HasAll<BookInfo>(ids.Select(l => l.ToString()).ToArray()))
            {
                // The result is built from the memory cache in the order of the requested ids, and
                // the callback runs before the empty HttpRequest is returned.
                callback.Invoke(memoryCache.GetObjects<BookInfo>(ids.Select(l => l.ToString()).ToArray()).ToList(), OK);
                return new HttpRequest();
            }
            else
            {
                // A partial fetch caches each returned BookInfo by id but leaves hasAllBookInfos
                // false, so the full-list overload still goes to the server.
                return server.GetBookInfos(ids, DoFirst<List<BookInfo>>(CacheBookInfos, callback));
            }
        }

        public HttpRequest GetBookInfosForInstitutions(IEnumerable<long> institutionIds,
                                                       ResponseDelegate<List<BookInfo>> callback,
                                                       ErrorDelegate errorCallback)
        {
            // Always sent to the server, but returned BookInfos are cached by id, so a later
            // GetBookInfos(ids) for them can be a hit.
            return server.GetBookInfosForInstitutions(institutionIds, DoFirst<List<BookInfo>>(CacheBookInfos, callback), errorCallback);
        }
        
        // Session

        public HttpRequest GetSessionInfosForUsers(IEnumerable<long> userIds, long institutionId, bool allowHidden, string tree, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback)
        {
            // Session calls are forwarded without caching, so session data and infos always
            // reflect the server.
            return server.GetSessionInfosForUsers(userIds, institutionId, allowHidden, tree, callback, errorCallback);
        }

        public HttpRequest GetSessionData(long id, bool includeRawScanpath, ResponseDelegate<SessionData> callback, ErrorDelegate errorCallback)
        {
            return server.GetSessionData(id, includeRawScanpath, callback, errorCallback);
        }

        public HttpRequest GetSessionInfos(IEnumerable<long> ids, bool allowHidden, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback)
        {
            return server.GetSessionInfos(ids, allowHidden, callback, errorCallback);
        }

        public HttpRequest GetSessionInfosForGroup(long groupId, long? userId, bool allowHidden, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback)
        {
            return server.GetSessionInfosForGroup(groupId, userId, allowHidden, callback, errorCallback);
        }

        public HttpRequest GetSessionInfosForReport(long reportId, long userId, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback)
        {
            return server.GetSessionInfosForReport(reportId, userId, callback, errorCallback);
        }

        public HttpRequest SaveSessionData(SessionData data, ResponseDelegate<SessionData> callback)
        {
            return server.SaveSessionData(data, callback);
        }

        public HttpRequest SaveSessionInfo(SessionInfo session, ResponseDelegate<SessionInfo> callback)
        {
            return server.SaveSessionInfo(session, callback);
        }

        public HttpRequest SetSurveyAnswer(SurveyAnswer answer, ResponseDelegate<bool> callback)
        {
            return server.SetSurveyAnswer(answer, callback);
        }

        public HttpRequest GetAttentions(IEnumerable<long> sessionIds, ResponseDelegate<List<Attention>> callback, ErrorDelegate errorCallback)
        {
            return server.GetAttentions(sessionIds, callback, errorCallback);
        }

        public HttpRequest SaveAttention(Attention attention, ResponseDelegate<Attention> callback)
        {
            return server.SaveAttention(attention, callback);
        }

        public HttpRequest MarkMisread(MisreadWord misreadWord, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.MarkMisread(misreadWord, callback, errorCallback);
        }

        public HttpRequest SetSessionNote(long sessionId, string note, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.SetSessionNote(sessionId, note, callback, errorCallback);
        }
        
        public HttpRequest SetSessionCorrected(long sessionId, bool isCorrected, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.SetSessionCorrected(sessionId, isCorrected, callback, errorCallback);
        }

        public HttpRequest GetSessionStats(IEnumerable<long> sessionIds, ResponseDelegate<SessionStats> callback, ErrorDelegate errorCallback)
        {
            return server.GetSessionStats(sessionIds, callback, errorCallback);
        }

        public HttpRequest GetSessionLongestFix(long sessionId, int limit, ResponseDelegate<List<FixationInfo>> callback, ErrorDelegate errorCallback)
        {
            return server.GetSessionLongestFix(sessionId, limit, callback, errorCallback);
        }

        public HttpRequest MarkSessionSeen(long sessionId, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.MarkSessionSeen(sessionId, callback, errorCallback);
        }

        public HttpRequest GetSessionsReady(IEnumerable<long> sessionIds, ResponseDelegate<List<long>> callback, ErrorDelegate errorCallback)
        {
            return server.GetSessionsReady(sessionIds, callback, errorCallback);
        }

        public HttpRequest GetSessionSnippetsMisread(long userId, string word, int limit, int offset, 
                                                     long[] validSessionIds, ResponseDelegate<SessionSnippets> callback, 
                                                     ErrorDelegate errorCallback)
        {
            return server.GetSessionSnippetsMisread(userId, word, limit, offset, validSessionIds, callback, errorCallback);
        }

        public HttpRequest GetAttentionTypes(ResponseDelegate<List<AttentionType>> callback, ErrorDelegate errorCallback)
        {
            // Any cached AttentionType counts as the complete set, because they are only cached
            // together from one response.
            List<AttentionType> attTypes = memoryCache.GetAll<AttentionType>().ToList();
            if (attTypes.Count > 0)
            {
                callback(attTypes, HttpStatusCode.OK);
                // The hit path returns null rather than an HttpRequest, so a caller of this method
                // must accept a null request.
                return null;
            }
            // The single-parameter lambda matches the Action overload of DoFirst, so each type is
            // cached by its id string only when the status is OK.
            return server.GetAttentionTypes(DoFirst(l => l.ForEach(at => memoryCache.CacheObject(at.Id.ToString(), at)), callback), errorCallback);
        }

        public HttpRequest GetBookCover(long bookId, ResponseDelegate<Sprite> callback, ErrorDelegate errorCallback)
        {
            // Keyed by book id alone; a hit returns the stored sprite synchronously.
            if(bookCovers.ContainsKey(bookId))
            {
                callback.Invoke(bookCovers[bookId], OK);
                return new HttpRequest();
            }    
            else
            {
                // CacheCover runs only on OK and stores whatever sprite came back without a null
                // check, so that value is what later hits return.
                return server.GetBookCover(bookId, DoFirst<Sprite>(r => CacheCover(bookId, r), callback), errorCallback);
            } 
        }
        
        public HttpRequest GetBook(BookInfo bookInfo, ResponseDelegate<Book> callback, ErrorDelegate errorCallback)
        {
           // Books and book metadata are not cached; each call goes to the server.
           return server.GetBook(bookInfo, callback, errorCallback);
        }

        public HttpRequest GetBookMeta(BookInfo bookInfo, ResponseDelegate<ZipBookMeta> callback, ErrorDelegate errorCallback)
        {
            return server.GetBookMeta(bookInfo, callback, errorCallback);
        }

        public HttpRequest GetBookImage(long bookId, string imageFilePath, int tokenStart, int tokenEnd, ResponseDelegate<Sprite> callback, ErrorDelegate errorCallback)
        {
            // The key is the id followed directly by the path; for example book 7 with "img/a.png"
            // gives "7img/a.png". tokenStart and tokenEnd are not in the key, so the first sprite
            // cached for a path is returned for any token range.
            string key = bookId + imageFilePath;
            if (memoryCache.HasAll<Sprite>(key))
            {
                callback(memoryCache.GetObject<Sprite>(key, out _), HttpStatusCode.OK);
                return new HttpRequest();
            }
            // The image is stored under the same key on OK, before the caller's callback runs.
            return server.GetBookImage(bookId, imageFilePath, tokenStart, tokenEnd, DoFirst<Sprite>(s => memoryCache.CacheObject(key, s), callback), errorCallback);
        }

        public HttpRequest GetAudio(SessionInfo session, bool stream, ResponseDelegate<AudioClip> callback, ErrorDelegate errorCallback)
        {
            // Keyed by session id only; the stream flag is not part of the key, so a clip fetched
            // one way is returned for both.
            if(audio.ContainsKey(session.Id))
            {
                callback.Invoke(audio[session.Id], OK);
                return new HttpRequest();
            }
            else
            {
                // CacheAudio runs on OK and ignores a null clip, so a null result is not stored
                // and the next call fetches again.
                return server.GetAudio(session, stream, DoFirst<AudioClip>(r => CacheAudio(session.Id, r), callback), errorCallback);
            }
        }
        
        public void SaveAudio(long sessionId, AudioClip audioClip, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            // Only positive session ids are cached locally. The clip is stored before the upload,
            // whatever its outcome, and the upload is sent for every id.
            if(sessionId > 0)
            {
                CacheAudio(sessionId, audioClip);
            }
            server.SaveAudio(sessionId, audioClip, callback, errorCallback);
        }

        /// <summary>
        /// Stores the byte array in memoryCache under the serial number string; a null response is
        /// not stored.
        /// </summary>
        private void CacheTobiiLicense(string serialNumber, byte[] response)
        {
            if (response != null)
            {
                memoryCache.CacheObject(serialNumber, response);
            }
        }

        
        // External

        public HttpRequest GetExternalGroups(long institutionId, ResponseDelegate<List<ExternalGroup>> callback, ErrorDelegate errorCallback)
        {
            // The out flag reports whether an entry exists, which separates a miss from a cached
            // value. The key is the institution id as text, for example 12 becomes "12".
            List<ExternalGroup> groups = memoryCache.GetObject<List<ExternalGroup>>(institutionId.ToString(), out var any);
            if (any)
            {
                callback(groups, HttpStatusCode.OK);
                return new HttpRequest();
            }
            // On OK the whole list is stored under the institution key, so later calls for that
            // institution never reach the server.
            return server.GetExternalGroups(institutionId, DoFirst<List<ExternalGroup>>(r => memoryCache.CacheObject(institutionId.ToString(), r), callback), errorCallback);
        }
        
        public HttpRequest GetExternalUsers(ExternalGroup externalGroup, ResponseDelegate<List<ExternalUser>> callback, ErrorDelegate errorCallback)
        {
            // The key joins external type, institution key and group key with no separator.
            string key = $"{externalGroup.ExternalType.ToString()}{externalGroup.InstitutionKey}{externalGroup.Key}";
            List<ExternalUser> users = memoryCache.GetObject<List<ExternalUser>>(key, out var any);
            if (any)
            {
                callback(users, HttpStatusCode.OK);
                return new HttpRequest();
            }
            // Caches the list under the composed key on OK; the lambda again matches the Action
            // overload of DoFirst.
            return server.GetExternalUsers(externalGroup, DoFirst(r => memoryCache.CacheObject(key, r), callback), errorCallback);
           
        }
        
        public HttpRequest ActivateExternalUser(long institutionId, ExternalUser externalUser, ResponseDelegate<long> callback, ErrorDelegate errorCallback)
        {
            // Activation and teacher lookups are forwarded without caching, so their results
            // always come from the server.
            return server.ActivateExternalUser(institutionId, externalUser, callback, errorCallback);
        }
        
        public HttpRequest GetInstitutionAuthorizedTeachers(long institutionId, DataSource source, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback)
        {
            return server.GetInstitutionAuthorizedTeachers(institutionId, source, callback, errorCallback);
        }
        
        public HttpRequest GetExternalTeachers(long institutionId, DataSource source, ResponseDelegate<List<ExternalUser>> callback, ErrorDelegate errorCallback)
        {
            return server.GetExternalTeachers(institutionId, source, callback, errorCallback);
        }


        // Meta

        public HttpRequest LogError(ClientError error, ResponseDelegate<bool> callback)
        {
           // Error logging and analytics are sent straight to the server.
           return server.LogError(error, callback);
        }

        public HttpRequest SendAnalytics(string message, Dictionary<string, string> tags, Dictionary<string, string> fields)
        {
            return server.SendAnalytics(message, tags, fields);
        }
        

        public HttpRequest GetTextAsset(string key, CultureInfo culture, ResponseDelegate<string> callback, ErrorDelegate errorCallback)
        {
            // Only the two-letter language name goes into the key, so "en-US" and "en-GB" share
            // the entry for a key, for example "en" + key.
            string compositeKey = culture.TwoLetterISOLanguageName + key;
            if (memoryCache.HasAll<string>(compositeKey))
            {
                callback.Invoke(memoryCache.GetObject<string>(compositeKey, out _), HttpStatusCode.OK);
                return new HttpRequest();
            }
            // On OK the text is stored under the same composite key, so the next call for that
            // language and key is a hit.
            return server.GetTextAsset(key, culture, DoFirst<string>(r => CacheTextAsset(compositeKey, r), callback), errorCallback);
        }

        /// <summary>
        /// Stores the text under whatever key it is given, replacing an existing entry.
        /// </summary>
        private void CacheTextAsset(string key, string text)
        {
            memoryCache.CacheObject(key, text);
        }
        
        public HttpRequest GetDynamicTextAsset(string dynamicKey, string languageCode, ResponseDelegate<string> callback, ErrorDelegate errorCallback)
        {   
            // Dynamic text assets are not cached; every call goes to the server.
            return server.GetDynamicTextAsset(dynamicKey, languageCode, callback, errorCallback);
        }

        public HttpRequest GetVersion(string clientId, ResponseDelegate<string> callback, ErrorDelegate errorCallback)
        {
            // Version requests and feedback are forwarded unchanged.
            return server.GetVersion(clientId, callback, errorCallback);
        }

        public HttpRequest SendFeedback(UserFeedback feedback, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
        {
            return server.SendFeedback(feedback, callback, errorCallback);
        }

        public HttpRequest GetWordSyllables(string word, string languageCode, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback)
        {
            // Word and language code are joined with no separator; for example "cat" and "en" give
            // "caten".
            string key = word + languageCode;
            List<string> syllables = memoryCache.GetObject<List<string>>(key, out var any);
            if (any)
            {
                callback(syllables, HttpStatusCode.OK);
                return new HttpRequest();
            }
            // The syllable list is cached on OK under the same joined key.
            return server.GetWordSyllables(word, languageCode, DoFirst(l => memoryCache.CacheObject(key, l), callback), errorCallback);
        }

        public HttpRequest GetWordMorphemes(string word, string languageCode, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback)
        {
            // Morphemes are not cached, unlike syllables and letter sounds.
            return server.GetWordMorphemes(word, languageCode, callback, errorCallback);
        }

        public HttpRequest GetWordLetterSounds(string word, string languageCode, ResponseDelegate<WordLetterSounds> callback, ErrorDelegate errorCallback)
        {
            // The key is the word alone; languageCode is not in it, so the same spelling asked for
            // in two languages gets the first cached result.
            if (memoryCache.HasAll<WordLetterSounds>(word))
            {
                callback(memoryCache.GetObject<WordLetterSounds>(word, out _), HttpStatusCode.OK);
                return new HttpRequest();
            }
            return server.GetWordLetterSounds(word, languageCode, DoFirst(w => memoryCache.CacheObject(word, w), callback), errorCallback);
        }
        
        #region Respond

        /// <summary>
        /// Sets the flag before caching, and both steps run before the caller's callback because
        /// DoFirst runs this first.
        /// </summary>
        private void CacheAllBookInfos(List<BookInfo> response)
        {
            hasAllBookInfos = true;
            CacheBookInfos(response);
        }

        /// <summary>
        /// A null clip leaves any existing entry for the session untouched.
        /// </summary>
        private void CacheAudio(long sessionId, AudioClip clip)
        {
            if(clip != null)
            {
                audio[sessionId] = clip;
            }
        }

        /// <summary>
        /// Each BookInfo is stored under its id as decimal text, the same form the id-based lookup
        /// uses. The list must be non-null; DoFirst calls this only for OK responses.
        /// </summary>
        private void CacheBookInfos(List<BookInfo> response)
        {
            response.ForEach(b => memoryCache.CacheObject(b.Id.ToString(), b));
        }

        /// <summary>
        /// Overwrites any earlier cover for the same book.
        /// </summary>
        private void CacheCover(long bookId, Sprite sprite)
        {
            bookCovers[bookId] = sprite;
        }

        #endregion

        #region Utils

        /// <summary>
        /// Returns "zip" only for a DrasatorBook and null for any other book type.
        /// </summary>
        private string GetBookExtension(Book book)
        {
            if (book is DrasatorBook)
            {
                return "zip";
            }
            return null;
        }

        /// <summary>
        /// The action runs only when the status is OK, and the callback always runs afterwards with
        /// the same value and status. Because caching comes first, code in the callback that asks
        /// for the same data again gets a cache hit.
        /// </summary>
        private ResponseDelegate<T> DoFirst<T>(Action<T> todo, ResponseDelegate<T> callback)
        {
            return delegate (T r, HttpStatusCode s)
                   {
                       if(s == HttpStatusCode.OK)
                       {
                           todo(r);
                       }
                       callback(r, s);
                   };
        }
        
        /// <summary>
        /// The modifier runs on every status, so it can replace a failed response.
        /// </summary>
        private ResponseDelegate<T> DoFirst<T>(ResponseModifierDelegate<T> todo, ResponseDelegate<T> callback)
        {
            // The response and status are locals of the wrapper, so the callback receives whatever
            // values the modifier left in them.
            return delegate (T r, HttpStatusCode s)
                   {
                       todo(ref r, ref s);
                       callback(r, s);
                   };
        }
        
        #endregion
        
        /// <summary>
        /// Passed straight to the inner server; the call returns nothing and takes no callback.
        /// </summary>
        public void UploadFile(byte[] bytes, string filename)
        {
            server.UploadFile(bytes, filename);
        }
    }
}

/*
 * Turns each server operation into an HTTP request and routes the reply back to caller-supplied
 * delegates. Each public method fills a builder from HttpFactory with a path, URL parameters, form
 * fields or a JSON body. It then hands that builder to the injected HttpConnection, together with
 * a handler produced by one of the Build*ResponseHandler helpers. Those helpers map the response
 * into a typed result, and SendCallback and HandleError then decide whether the success callback,
 * the per-call error callback or the shared global error callback receives it. Session data,
 * survey answers and audio are also written to the optional RequestFileCacheManager when they
 * cannot be sent yet or a send fails; audio is also written there while its upload is in flight,
 * and AudioIsBeingCached tracks that audio path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using SytaRen.Audio;
using SytaRen.Books;
using SytaRen.DI.Factories;
using Zenject;
using SytaRen.Services;
using SytaRen.TransferModel;
using SytaRen.TransferModel.Analytics;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.External;
using SytaRen.TransferModel.Meta;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Report;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.User;
using SytaRen.Unity;
using Extensions.Threading;
using Newtonsoft.Json;
using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;
using SytaRen.Utilities.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace SytaRen.Web
{
    using HighLightingSet = SytaRen.TransferModel.Highlighting.HighLightingSet;

	/// <summary>
	/// The request methods return the HttpRequest handle from HttpConnection.Send, except where a
	/// request is only put into the cache, which returns a new unsent HttpRequest. The void methods
	/// (the Authenticate overloads, Register, UpdateUser, ValidateUsername, the public SaveAudio
	/// and UploadFile) do not return a handle.
	/// </summary>
	public class DRASATORServer : IServerAPI
	{
		/// <summary>
		/// Read only for SERVER_ADDRESS_WORDS, which the three word endpoints use as their URL root
		/// in place of the builder's default.
		/// </summary>
		private Configuration conf;
		/// <summary>
		/// Supplies, through GetMono, the MonoBehaviour passed to each AsyncRunner.RunAsync call in
		/// this class.
		/// </summary>
		private IUnityRunner context;
		/// <summary>
		/// Set through SetGlobalErrorCallback and may stay null. HandleError calls it when a call
		/// has no error callback or when the response code is 0.
		/// </summary>
		private ErrorDelegate globalErrorCallback;
		/// <summary>
		/// Optional and may be null. Only CacheResponseHandler checks it for null. The survey and
		/// audio caching paths, CacheSessionAudioToFile and RemoveCacheOnResponse dereference it
		/// directly, so those paths need a cache manager to have been supplied.
		/// </summary>
		private RequestFileCacheManager fileCache;
	    
		/// <summary>
		/// Zenject fills these properties after construction, so the constructor cannot use them
		/// and no request method works until injection has run.
		/// </summary>
		[Inject] public BookFactory.Thin BookFactoryThin { private get; set; }
		[Inject] public BookFactory.Zip BookFactoryZip { private get; set; }
		/// <summary>
		/// The getter is protected rather than private, so derived classes can build requests with
		/// the same factory.
		/// </summary>
		[Inject] public HttpBuilder.Factory HttpFactory { protected get; set; }
		[Inject] public IHttpConnection HttpConnection { private get; set; }
		[Inject] public IAsyncRunner AsyncRunner { private get; set; }

		/// <summary>
		/// True from the start of the public SaveAudio until the audio cache file has been written.
		/// When the session has no id yet, it is cleared as soon as the request is queued in the
		/// cache. The upload itself is not tracked by this flag.
		/// </summary>
		public bool AudioIsBeingCached { get; private set; }

		/// <summary>
		/// Only stores the dependencies; the injected members are not available yet at this point.
		/// </summary>
		public DRASATORServer(IUnityRunner context, Configuration configuration, RequestFileCacheManager fileCache = null)
		{
			conf = configuration;
			this.context = context;
			this.fileCache = fileCache;
		}
		
		/// <summary>
		/// Readiness comes purely from the connection's authentication state; no request is made.
		/// </summary>
		public bool IsReady()
		{
			return HttpConnection.IsAuthenticated();
		}

		/// <summary>
		/// Delegates to the connection; nothing in this class counts requests itself.
		/// </summary>
		public bool HasActiveConnections()
		{
			return HttpConnection.IsActive();
		}

		/// <summary>
		/// Replaces any previous global handler. Passing null turns the global path in HandleError
		/// off.
		/// </summary>
		public void SetGlobalErrorCallback(ErrorDelegate callback)
		{
			globalErrorCallback = callback;
		}

		/// <summary>
		/// Credential login. On a reply the connection passes the user id (or null) and the
		/// response to OnUserLoggedIn, which then loads the full user record.
		/// </summary>
		public void Authenticate(string username, string password, ResponseDelegate<User> callback, ErrorDelegate errorCallback = null)
		{
			HttpConnection.Authenticate(username, password, (l, r) => OnUserLoggedIn(l, r, callback, errorCallback));
		}
		
		/// <summary>
		/// Same follow-up as the credential login, but the four strings are forwarded to the
		/// connection's AuthenticateFake unchanged.
		/// </summary>
		public void AuthenticateFake(string user, string auth, string page, string challenge, ResponseDelegate<User> callback, ErrorDelegate errorCallback = null)
		{
			HttpConnection.AuthenticateFake(user, auth, page, challenge, (l, r) => OnUserLoggedIn(l, r, callback, errorCallback));
		}

		/// <summary>
		/// Token login, resolved synchronously: the connection returns the user id taken from the
		/// token JSON, or null. On failure no HTTP request is made, and the error goes only to
		/// errorCallback with Unauthorized, never to the global callback.
		/// </summary>
		public void Authenticate(string tokenJson, ResponseDelegate<User> callback, ErrorDelegate errorCallback = null)
		{
			Debug.Log($"Authenticating");

			long? id = HttpConnection.Authenticate(tokenJson);
			if (id == null)
			{
				Debug.Log($"Error");
				RequestError requestError = null;
				// The token JSON may itself be a server error reply, so it is first read as a
				// RequestError. Anything that throws while parsing becomes a generic InvalidGrant
				// error instead.
				try
				{
					requestError = JsonConvert.DeserializeObject<RequestError>(tokenJson);
				}
				catch (Exception)
				{
					requestError = new RequestError
					{
						Code = RequestError.ErrorType.InvalidGrant,
						Description = "Invalid JWT Token",
						Text = "invalid_grant",
					};
				}
				errorCallback?.Invoke(requestError, HttpStatusCode.Unauthorized);
			}
			else
			{
				Debug.Log($"Success");
				// At this point the id is only a number, so the user record is loaded with
				// details=true, and OnLoginUserResponse hands the first entry of the reply to
				// callback.
				this.GetUsers(new [] {(long)id}, true, null, (r, s) => OnLoginUserResponse(r, s, callback), errorCallback);
			}
		}

		public bool IsTokenJsonValid(string tokenJson)
		{
			return HttpConnection.IsTokenJsonValid(tokenJson);
		}

		/// <summary>
		/// Both a non-null id and HTTP 200 are required. Any other combination, including a 200
		/// with a null id, goes to HandleError, which also reaches the global callback when
		/// errorCallback is null.
		/// </summary>
		private void OnUserLoggedIn(long? id, HttpResponse response, ResponseDelegate<User> callback, ErrorDelegate errorCallback = null)
		{
			var responseCode = response.GetResponseCode();
			if (id != null && responseCode == 200)
			{
				this.GetUsers(new [] {(long)id}, true, null, (r, s) => OnLoginUserResponse(r, s, callback), errorCallback);
			}
			else
			{
				HandleError(response, errorCallback);
			}
		}

		/// <summary>
		/// An empty or null list yields a null user, which is still passed to callback with the
		/// status, so callers must check for null.
		/// </summary>
		private void OnLoginUserResponse(List<User> users, HttpStatusCode status, ResponseDelegate<User> callback)
		{
			var user = users?.FirstOrDefault();
			callback(user, status);
		}

		public void Register(RegisterModel data, ResponseDelegate<long> callback, ErrorDelegate errorCallback = null)
		{
			// The form fields are named after the model's properties through nameof, so renaming a
			// property in RegisterModel changes the field name the server receives. Booleans and
			// the institution id are sent as their ToString text; for a bool that is True or
			// False. The reply is parsed as a JSON long.
			var builder = HttpFactory.Create()
				.SetPath($"api/v1/account/register")
				.AddFormElement(nameof(data.Username), data.Username)
				.AddFormElement(nameof(data.Password), data.Password)
				.AddFormElement(nameof(data.Email), data.Email)
				.AddFormElement(nameof(data.FullName), data.FullName)
				.AddFormElement(nameof(data.IsAdmin), data.IsAdmin.ToString())
				.AddFormElement(nameof(data.InstitutionId), data.InstitutionId.ToString())
				.AddFormElement(nameof(data.IsTeacher), data.IsTeacher.ToString())
				.AddFormElement(nameof(data.ChangePassword), data.ChangePassword.ToString());

			HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public void UpdateUser(RegisterModel data, ResponseDelegate<User> callback, ErrorDelegate errorCallback)
		{
			// UserId.Value is read before the request is built, so UserId must be set. Unlike
			// Register, the admin, teacher and institution fields are not sent.
			var builder = HttpFactory.Create()
				.SetPath($"api/v1/account/update")
				.AddFormElement(nameof(data.UserId), data.UserId.Value.ToString())
				.AddFormElement(nameof(data.Username), data.Username)
				.AddFormElement(nameof(data.Password), data.Password)
				.AddFormElement(nameof(data.Email), data.Email)
				.AddFormElement(nameof(data.FullName), data.FullName)
				.AddFormElement(nameof(data.ChangePassword), data.ChangePassword.ToString());

			HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}
	   
		public void ValidateUsername(string username, ResponseDelegate<bool> callback, ErrorDelegate errorDelegate)
	    {
	        // Only the Result flag of the ValidationResult body reaches callback. A body that
	        // fails to parse on a 200 reply becomes a ResultProcessing error through
	        // BuildResponseHandler.
	        var builder = HttpFactory.Create()
	            .SetPath("api/v1/account/validate")
	            .AddURLParameter("username", username);
	        
	        HttpConnection.Send(builder, BuildResponseHandler(callback, r => r.GetJsonBody<ValidationResult>().Result, errorDelegate));
	    }

		/// <summary>
		/// Fetches Users for specific IDs
		/// </summary>
		public HttpRequest GetUsers(IEnumerable<long> ids, bool details, string tree, ResponseDelegate<List<User>> callback, ErrorDelegate errorCallback = null)
		{
			// details is converted to a byte, so true is sent as 1 and false as 0.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/user")
				.AddURLParameter("ids", ids.BuildString(","))
				.AddURLParameter("details", Convert.ToByte(details));

			// tree is optional. When it is null the parameter is left out entirely rather than
			// sent empty.
			if (tree != null)
				builder = builder.AddURLParameter("tree", tree);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}
		
		/// <summary>
		/// Fetches Users for specific Teacher ID
		/// </summary>
		public HttpRequest GetUsersForTeacher(long teacherId, ResponseDelegate<List<User>> callback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/user")
				.AddURLParameter("teacherid", teacherId.ToString());

			// No error callback is passed here. On a failing status SendCallback therefore still
			// calls callback, with whatever could be parsed from the error body (or the default
			// null list if parsing threw) and the failing status. HandleError and the global
			// callback are not reached.
			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}
		
		/// <summary>
		/// Fetches Users for the specific institution
		/// </summary>
		public HttpRequest GetUsersForInstitution(long institutionId, ResponseDelegate<List<User>> callback, ErrorDelegate errorCallback = null)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/user")
				.AddURLParameter("institutionid", institutionId.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetUserStats(IEnumerable<long> ids, long institutionId, ResponseDelegate<List<UserStats>> callback, ErrorDelegate errorCallback = null)
		{
			// The stats path serves three variants that differ only in the filter: ids plus
			// instid, teacherid alone, or instid plus an optional tree.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/user/stats")
				.AddURLParameter("ids", ids.BuildString(","))
				.AddURLParameter("instid", institutionId);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest GetUserStatsForTeacher(long teacherId, ResponseDelegate<List<UserStats>> callback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/user/stats")
				.AddURLParameter("teacherid", teacherId.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}

		public HttpRequest GetUserStatsForInstitution(long institutionId, string tree, ResponseDelegate<List<UserStats>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/user/stats")
				.AddURLParameter("instid", institutionId.ToString());

			// As in GetUsers, a null tree leaves the parameter out.
			if (tree != null)
				builder = builder.AddURLParameter("tree", tree);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetUserSettings(long userId, long institutionId, ResponseDelegate<UserSettings> callback, ErrorDelegate errorCallback)
		{
		    var builder = HttpFactory.Create()
				.SetPath("api/v1/user/settings")
				.AddURLParameter("id", userId)
				.AddURLParameter("institutionid", institutionId);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest SaveUserSettings(UserSettings userSettings, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			// Success is judged only by the status code: callback gets true on 200, and the reply
			// body is ignored.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/user/settings")
				.SetJsonBody(userSettings);

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}

		public HttpRequest SetUserVisible(long userId, long toUserId, bool isVisible, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			// The visibility flag travels as the JSON body, and the user id as a URL parameter.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/user/visible")
				.AddURLParameter("userid", userId.ToString())
				.SetJsonBody(isVisible);

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest AuthorizeTeachers(long institutionId, List<User> authorizations, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			// The whole list of users is serialized as the JSON body, and the institution goes in
			// the URL.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/user/authorize")
				.AddURLParameter("institutionid", institutionId)
				.SetJsonBody(authorizations);

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetDistricts(long userId, ResponseDelegate<List<District>> callback)
		{
			// Two overloads share the district path: one filters by owning user, the other by
			// explicit ids. The institution overloads below follow the same pattern.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/district")
				.AddURLParameter("userid", userId.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}

		public HttpRequest GetDistricts(IEnumerable<long> ids, ResponseDelegate<List<District>> callback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/district")
				.AddURLParameter("ids", ids.BuildString(","));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}

		public HttpRequest GetInstitutions(long userId, ResponseDelegate<List<Institution>> callback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/institution")
				.AddURLParameter("userid", userId.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}

		public HttpRequest GetInstitutions(IEnumerable<long> ids, ResponseDelegate<List<Institution>> callback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/institution")
				.AddURLParameter("ids", ids.BuildString(","));
			
			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}

		public HttpRequest GetInstitutionConsents(long institutionId, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/institution/consent")
				.AddURLParameter("id", institutionId);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetInstitutionTeachers(long institutionId, ResponseDelegate<List<User>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/institution/teachers")
				.AddURLParameter("id", institutionId);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetReadingGroups(IEnumerable<long> ids, ResponseDelegate<List<ReadingGroup>> callback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/readinggroup")
				.AddURLParameter("ids", ids.BuildString(","));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}
		
		public HttpRequest GetReadingGroupsForInstitutions(IEnumerable<long> institutionIds, ResponseDelegate<List<ReadingGroup>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/readinggroup")
				.AddURLParameter("institutionids", institutionIds.BuildString(","));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest SaveReadingGroup(ReadingGroup group, ResponseDelegate<ReadingGroup> callback)
		{
			// The reply body is read as an id. If it parses to a positive number it is written
			// into group.Id, and the same group object, not a server copy, is passed to callback.
			// With no error callback, a failing reply never calls callback and reaches only the
			// global callback through HandleError.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/readinggroup")
				.SetJsonBody(group);

			return HttpConnection.Send(builder, BuildIdentityResponseHandler(group, callback));
		}

		public HttpRequest GetPlannedReadings(IEnumerable<long> ids, ResponseDelegate<List<PlannedReading>> callback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/plannedreading")
				.AddURLParameter("ids", ids.BuildString(","));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}

		public HttpRequest GetPlannedReadings(long groupId, ResponseDelegate<List<PlannedReading>> callback)
		{
			// Same path as the ids overload, filtered by a single group instead.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/plannedreading")
				.AddURLParameter("groupid", groupId.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}

		public HttpRequest GetPlannedReadingsForStudent(long userId, long institutionId, ResponseDelegate<List<PlannedReading>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/plannedreading")
				.AddURLParameter("userid", userId)
				.AddURLParameter("institutionid", institutionId);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetNextPlannedReading(long userId, long institutionId, ResponseDelegate<NextReadingBundle> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/plannedreading/next")
				.AddURLParameter("userid", userId)
				.AddURLParameter("institutionid", institutionId);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest SavePlannedReading(PlannedReading reading, ResponseDelegate<PlannedReading> callback)
		{
			// Uses the identity handler like SaveReadingGroup, so reading.Id is updated in place
			// and, without an error callback, failures go only to the global callback.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/plannedreading")
				.SetJsonBody(reading);

			return HttpConnection.Send(builder, BuildIdentityResponseHandler(reading, callback));
		}

		public HttpRequest ExcludeUserFromPlannedReading(long plannedReadingId, long userId, bool isExcluded, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			// isExcluded is the JSON body, and both ids go in the URL.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/plannedreading/exclude")
				.AddURLParameter("id", plannedReadingId)
				.AddURLParameter("userid", userId)
				.SetJsonBody(isExcluded);

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetPlannedReadingChain(long id, ResponseDelegate<PlannedReadingChain> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/plannedreading/chain")
				.AddURLParameter("id", id.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest SavePlannedReadingChain(PlannedReadingChain chain, ResponseDelegate<PlannedReadingChain> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/plannedreading/chain")
				.SetJsonBody(chain);

			// The identity handler with an error callback: on a failing status HandleError passes
			// the error to errorCallback instead of the global callback.
			return HttpConnection.Send(builder, BuildIdentityResponseHandler(chain, callback, errorCallback));
		}

		public HttpRequest HidePlannedReadingChain(long id, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			// Unlike the other planned-reading calls, the id is sent as a form field, not a URL
			// parameter.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/plannedreading/chain/hide")
				.AddFormElement("id", id.ToString());

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetBookInfos(ResponseDelegate<List<BookInfo>> callback)
		{
			// Without ids the request carries no filter parameter at all.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/book");

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}

		public HttpRequest GetBookInfos(IEnumerable<long> ids, ResponseDelegate<List<BookInfo>> callback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/book")
				.AddURLParameter("ids", ids.BuildString(","));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback));
		}

		public HttpRequest GetBookInfosForInstitutions(IEnumerable<long> institutionIds, ResponseDelegate<List<BookInfo>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/book")
				.AddURLParameter("institutionids", institutionIds.BuildString(","));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetSessionInfosForUsers(IEnumerable<long> userIds, long institutionId, bool allowHidden, string tree, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback)
		{
		    // allowhidden goes through AddURLBoolParameter, and tree is left out when it is null.
		    var builder = HttpFactory.Create()
		        .SetPath("api/v1/session/info")
		        .AddURLParameter("userids", userIds.BuildString(","))
		        .AddURLParameter("institutionid", institutionId)
		        .AddURLBoolParameter("allowhidden", allowHidden);

		    if (tree != null)
		        builder = builder.AddURLParameter("tree", tree);

		    return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest GetSessionInfos(IEnumerable<long> ids, bool allowHidden, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/info")
				.AddURLParameter("ids", ids.BuildString(","))
                .AddURLBoolParameter("allowhidden", allowHidden);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetSessionInfosForGroup(long groupId, long? userId, bool allowHidden, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/info")
				.AddURLParameter("groupid", groupId)
                .AddURLBoolParameter("allowhidden", allowHidden);

			// userId is optional; the parameter is added only when a value is present.
			if (userId != null)
			{
				builder = builder.AddURLParameter("userid", userId.ToString());
			}
			
			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest GetSessionInfosForReport(long reportId, long userId, ResponseDelegate<List<SessionInfo>> callback, ErrorDelegate errorCallback)
		{
			// Hidden sessions are excluded for reports: allowhidden is fixed to false.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/info")
				.AddURLParameter("reportid", reportId)
				.AddURLParameter("userid", userId)
				.AddURLParameter("allowhidden", false);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest SaveSessionInfo(SessionInfo session, ResponseDelegate<SessionInfo> callback)
		{
			// The identity handler without an error callback: session.Id is updated from a
			// positive numeric body, and failures reach only the global callback.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/info")
				.SetJsonBody(session);

			return HttpConnection.Send(builder, BuildIdentityResponseHandler(session, callback));
		}

		/// <summary>
		/// Virtual, so derived classes can replace how session data is fetched. raw is sent as 1 or
		/// 0. AttachSessionData runs on the parsed object as postProcess, so the scanpath parent
		/// links exist before callback sees the data.
		/// </summary>
		public virtual HttpRequest GetSessionData(long id, bool includeRawScanpath,
						ResponseDelegate<SessionData> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/data")
				.AddURLParameter("id", id.ToString())
				.AddURLParameter("raw", includeRawScanpath ? "1" : "0");

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback, AttachSessionData));
		}

		public virtual HttpRequest SaveSessionData(SessionData data, ResponseDelegate<SessionData> callback)
		{
			// Saved with cache protection: on a non-200 reply, CacheResponseHandler stores the
			// request in fileCache (if one exists) before BuildCreateSessionHandler runs.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/data")
				.SetJsonBody(data);

			var response = BuildCreateSessionHandler(data, callback);

			return SendCacheSecured(builder, response);
		}

		/// <summary>
		/// On 200 the body is the new session id, which is copied into both data.Id and
		/// data.Info.Id; data.Info must therefore be non-null on success. callback receives data in
		/// every case, with unchanged ids and the error status on failure. Errors never reach
		/// HandleError or an error callback here.
		/// </summary>
		private Action<HttpResponse> BuildCreateSessionHandler(SessionData data, ResponseDelegate<SessionData> callback)
		{
			return r =>
			{
				if (r.GetResponseCode() == 200)
				{
					var id = r.GetJsonBody<long>();
					data.Id = id;
					data.Info.Id = id;
				}

				callback(data, HttpStatusToServer(r.GetResponseCode()));
			};
		}

		public HttpRequest SetSurveyAnswer(SurveyAnswer answer, ResponseDelegate<bool> callback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/info/survey")
				.SetJsonBody(answer);

			// Only a survey answer with a positive SessionId is sent, and a failed send is cached.
			// Otherwise the request is cached under the "api/v1/session/data" / "sessionid"
			// resource pair, and is sent with the id of the cached session once that is resent. In
			// that branch the callback is never invoked and fileCache must be non-null.
			if (answer.SessionId > 0)
			{
				return SendCacheSecured(builder, BuildSuccessResponseHandler(callback));
			}
			else
			{
				Debug.Log("About to cache survey!");
				var resource = new Tuple<string, string>("api/v1/session/data", "sessionid");
				fileCache.CacheThis(builder, resource);
				// Nothing is sent on this path; the returned HttpRequest is newly constructed and
				// unsent.
				return new HttpRequest();
			}
		}

		public HttpRequest GetAttentions(IEnumerable<long> sessionIds, ResponseDelegate<List<Attention>> callback,
			ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/data/attention")
				.AddURLParameter("sessionids", sessionIds.BuildString(","));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest SaveAttention(Attention attention, ResponseDelegate<Attention> callback)
		{
			// The reply is mapped by AttentionIdMapper. With no error callback, a non-200 reply
			// still reaches callback with the unchanged attention. A 200 whose body does not parse
			// as a long becomes a ResultProcessing error, and callback then gets null with OK.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/data/attention")
				.SetJsonBody(attention, true);

			var response = BuildResponseHandler(callback, r => AttentionIdMapper(r, attention));
			return HttpConnection.Send(builder, response);
		}

		/// <summary>
		/// Returns the same instance in both cases; only its Id changes, and only on 200.
		/// </summary>
		private Attention AttentionIdMapper(HttpResponse response, Attention attention)
		{
			if (response.GetResponseCode() == 200)
			{
				attention.Id = response.GetJsonBody<long>();
			}
			return attention;
		}

		public HttpRequest MarkMisread(MisreadWord misreadWord, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/info/misread")
				.SetJsonBody(misreadWord);

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}

		public HttpRequest SetSessionNote(long sessionId, string note, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/info/note")
				.AddURLParameter("sessionid", sessionId.ToString())
				.SetJsonBody(note);

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest SetSessionCorrected(long sessionId, bool isCorrected, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/info/corrected")
				.AddURLParameter("sessionid", sessionId.ToString())
				.SetJsonBody(isCorrected);

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest GetSessionStats(IEnumerable<long> sessionIds, ResponseDelegate<SessionStats> callback, ErrorDelegate errorCallback)
		{
			// The reply is one aggregated SessionStats for all listed sessions, not a list.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/stats")
				.AddURLParameter("ids", sessionIds.BuildString(","));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetSessionLongestFix(long sessionId, int limit, ResponseDelegate<List<FixationInfo>> callback,
			ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/data/fixations/longest")
				.AddURLParameter("sessionid", sessionId.ToString())
				.AddURLParameter("limit", limit.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest MarkSessionSeen(long sessionId, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			// POST is set explicitly, and the request has only a URL parameter and no body.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/info/seen")
				.SetHttpMethod(HttpBuilder.HttpMethod.Post)
				.AddURLParameter("sessionid", sessionId.ToString());

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetSessionsReady(IEnumerable<long> sessionIds, ResponseDelegate<List<long>> callback, ErrorDelegate errorCallback)
		{
			// This is the only request in this class built with SetToTrack(false).
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/info/ready")
				.AddURLParameter("ids", sessionIds.BuildString(","))
				.SetToTrack(false);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetSessionSnippetsMisread(long userId, string word, int limit, int offset, 
			long[] validSessionIds, ResponseDelegate<SessionSnippets> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/session/data/snippets/misread")
				.AddURLParameter("userid", userId)
				.AddURLParameter("word", word)
				.AddURLParameter("limit", limit)
				.AddURLParameter("offset", offset)
				.AddURLParameter("sessionids", validSessionIds.BuildString(","));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetAttentionTypes(ResponseDelegate<List<AttentionType>> callback,
			ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create().SetPath("api/v1/attentiontype");
			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetReportTemplates(ResponseDelegate<List<ReportTemplate>> callback,
			ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create().SetPath("api/v1/report/template");
			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetReportTemplates(IEnumerable<long> ids, ResponseDelegate<List<ReportTemplate>> callback,
			ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report/template")
				.AddURLParameter("ids", ids.BuildString(","));
			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetReportTemplatesForInstitution(long institutionId,
			ResponseDelegate<List<ReportTemplate>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report/template")
				.AddURLParameter("institutionid", institutionId.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest SaveReportTemplate(ReportTemplate reportTemplate, ResponseDelegate<ReportTemplate> callback,
			ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report/template")
				.SetJsonBody(reportTemplate);

			return HttpConnection.Send(builder, BuildIdentityResponseHandler(reportTemplate, callback, errorCallback));
		}

		public HttpRequest GetReportInfos(IEnumerable<long> ids, ResponseDelegate<List<ReportInfo>> callback,
			ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report/info")
				.AddURLParameter("ids", ids.BuildString(","));
			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetReportInfosForGroup(long groupId, ResponseDelegate<List<ReportInfo>> callback,
			ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report/info")
				.AddURLParameter("groupid", groupId.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetReportInfosForInst(long institutionId, ResponseDelegate<List<ReportInfo>> callback,
			ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report/info")
				.AddURLParameter("institutionid", institutionId.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetReportInfosForStudent(long userId, long institutionId,
			ResponseDelegate<List<ReportInfo>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report/info")
				.AddURLParameter("userid", userId)
				.AddURLParameter("institutionid", institutionId);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest SaveReportInfo(ReportInfo reportInfo, ResponseDelegate<bool> callback,
			ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report/info")
				.SetJsonBody(reportInfo);

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest GetReport(long id, ResponseDelegate<Report> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report")
				.AddURLParameter("id", id.ToString());
			
			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest CreateReport(Report report, ResponseDelegate<Report> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report")
				.SetJsonBody(report);
			
			return HttpConnection.Send(builder, BuildIdentityResponseHandler(report, callback, errorCallback));
		}
		
		public HttpRequest SaveReportGlobalData(Report report, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			// report.Id goes in the URL and only GlobalData is serialized, so the rest of the
			// report is not sent.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report/global")
				.AddURLParameter("reportid", report.Id)
				.SetJsonBody(report.GlobalData);
			
			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest SaveReportUserData(Report report, long userId, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			// UserData is indexed by userId before the request is built, and only that entry
			// becomes the body.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/report/user")
				.AddURLParameter("reportid", report.Id )
				.AddURLParameter("userid", userId)
				.SetJsonBody(report.UserData[userId]);
			
			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetBookCover(long bookId, ResponseDelegate<Sprite> callback, ErrorDelegate errorCallback)
		{
			// The sprite is named after the book id. The bytes are turned into a sprite through
			// SpriteFromBytes in BuildBytesResponseHandler.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/file/book/cover")
				.AddURLParameter("bookid", bookId.ToString());

			return HttpConnection.Send(builder, BuildSpriteResponseHandler(bookId.ToString(), callback, errorCallback));
		}

		public HttpRequest GetBookMeta(BookInfo bookInfo, ResponseDelegate<ZipBookMeta> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/file/book/meta")
				.AddURLParameter("id", bookInfo.Id);

			return HttpConnection.Send(builder, BuildBookMetaResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetBook(BookInfo bookInfo, ResponseDelegate<Book> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/file/book/content")
				.AddURLParameter("id", bookInfo.Id);
			
			Debug.Log(string.Format("GetBook bookInfo: {0}", bookInfo.Id));

			// Book parsing goes through BuildAsyncResponseHandler, so MapBookResponse runs via
			// AsyncRunner rather than directly in the response handler.
			return HttpConnection.Send(builder, BuildBookResponseHandler(bookInfo, callback, errorCallback));
		}

		public HttpRequest GetBookImage(long bookId, string imageFilePath, int tokenStart, int tokenEnd, ResponseDelegate<Sprite> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/file/book/image")
				.AddURLParameter("bookid", bookId)
				.AddURLParameter("name", imageFilePath)
				.AddURLParameter("tokenstart", tokenStart)
				.AddURLParameter("tokenend", tokenEnd);
			
			// The sprite is named after the file part of imageFilePath, for example
			// books/img/p1.png gives p1.png.
			return HttpConnection.Send(builder, BuildSpriteResponseHandler(Path.GetFileName(imageFilePath), callback, errorCallback));
		}

		public HttpRequest GetAudio(SessionInfo session, bool stream, ResponseDelegate<AudioClip> callback, ErrorDelegate errorCallback)
		{
			// Only the builder's URL is used; the request itself is a new UnityWebRequest whose
			// DownloadHandlerAudioClip decodes audio of the type picked from session.AudioFormat.
			// Accept-Encoding identity asks the server not to compress the body. streamAudio is
			// false whatever the stream flag is; the flag is only forwarded to the server as 1 or
			// 0.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/file/audio")
				.AddURLParameter("sessionid", session.Id)
                .AddURLParameter("stream", stream ? 1 : 0);

			var www = new UnityWebRequest(builder.GetURL());
			www.SetRequestHeader("Accept-Encoding", "identity");

			AudioType type = GetAudioType(session.AudioFormat);
			DownloadHandlerAudioClip download = new DownloadHandlerAudioClip(string.Empty, type);
		    download.streamAudio = false;
			www.downloadHandler = download;

			var response = BuildAudioClipResponseHandler(callback, errorCallback, type);
			
			return HttpConnection.Send(www, response);
		}

        private AudioType GetAudioType(string fileExtension)
        {
	        // Matches the extension exactly, including the leading dot and letter case, so .MP3,
	        // mp3 or null fall through to UNKNOWN.
	        switch (fileExtension)
	        {
				case ".wav":
					return AudioType.WAV;
				case ".mp3":
					return AudioType.MPEG; //AudioType.MP3 is deprecated
				case ".ogg":
					return GetAudioTypeOggVorbis();
				default:
					return AudioType.UNKNOWN;
	        }
        }

        private AudioType GetAudioTypeOggVorbis()
        {
            return AudioType.OGGVORBIS;
        }

		public void SaveAudio(long sessionId, AudioClip audio, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			// The samples and clip properties are read out before the asynchronous step, so only
			// plain arrays and numbers are handed to it. WAV encoding then runs through
			// AsyncRunner, and the resulting byte array is passed to the private SaveAudio
			// overload.
			var samples = new float[audio.samples];
			audio.GetData(samples, 0);

			var sampleRate = audio.frequency;
			var channels = audio.channels;

		    Debug.Log("SaveAudio");
			AudioIsBeingCached = true;
			AsyncRunner.RunAsync(context.GetMono(),
				() => SaveWav.ToWavBytes(samples, sampleRate, channels),
				arr => SaveAudio(sessionId, arr, ".wav", callback, errorCallback));
		}
		
		public void UploadFile(byte[] bytes, string filename)
		{
			// No handler is passed, so neither the result nor any error reaches the caller.
			var builder = HttpFactory.Create()
				.SetHttpMethod(HttpBuilder.HttpMethod.Post)
				.SetPath("api/v1/file/file")
				.AddFileToBody(bytes, filename);
			HttpConnection.Send(builder);
		}

		private HttpRequest SaveAudio(long sessionId, byte[] bytes, string extension, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
            // Reached with the encoded bytes. A positive sessionId uploads now and writes a cache
            // copy at the same time. Otherwise the upload is held in the cache until the session
            // itself has an id.
            var builder = HttpFactory.Create()
                 .SetPath("api/v1/file/audio")
                 .AddURLParameter("sessionid", sessionId.ToString())
                 .AddFileToBody(bytes, $"audio{extension}");

            if (sessionId > 0)
            {
	            // A second builder, made with new HttpBuilder() rather than the factory, holds the
	            // same path, parameter and bytes for the cache copy, so the cache write does not
	            // use the builder being sent.
	            var cacheBuilder = new HttpBuilder()
		             .SetPath("api/v1/file/audio")
		             .AddURLParameter("sessionid", sessionId.ToString())
		             .AddFileToBody(bytes, $"audio{extension}");

	            // Shared by the cache task and the upload handler. First is the session id; Second
	            // starts null and is set by whichever side finishes first, which lets the later
	            // side decide whether to delete the cache file.
	            var cachePath = new JsonTuple<long, string>(sessionId, null);

	            // The cache file write runs via AsyncRunner and is not awaited; the upload is sent
	            // immediately below.
	            AsyncRunner.RunAsync(context.GetMono(), () => CacheSessionAudioToFile(cachePath, cacheBuilder));
				
	            // Wrapping the success handler means cache cleanup on a 200 reply happens before
	            // callback runs.
	            var response = RemoveCacheOnResponse(cachePath, BuildSuccessResponseHandler(callback, errorCallback));
				return HttpConnection.Send(builder, response);
            }
            else
            {
                Debug.Log("About to cache audio! Since session was not uploaded");
                // Same deferred resource pair as for survey answers. callback is never invoked on
                // this path, and AudioIsBeingCached is cleared at once.
                var resource = new Tuple<string, string>("api/v1/session/data", "sessionid");
                fileCache.CacheThis(builder, resource);
                AudioIsBeingCached = false;
				return new HttpRequest();
            }
		}

        /// <summary>
        /// Resolves the order with RemoveCacheOnResponse. If Second is still empty, the upload has
        /// not succeeded yet, so the new file path is recorded for later deletion. If the upload
        /// already succeeded and left a marker there, the freshly written file is removed. For
        /// example, when a 200 arrives first, Second becomes the request URL, and this method then
        /// finds it non-empty and deletes its own file.
        /// </summary>
        private void CacheSessionAudioToFile(JsonTuple<long, string> cachePath, HttpBuilder builder)
        {
	        var cachedFile = fileCache.CacheThis(builder);
			lock (cachePath)
			{
				if (string.IsNullOrEmpty(cachePath.Second))
				{
					cachePath.Second = cachedFile;
				}
				else
				{
					fileCache.DeleteCache(cachedFile);
				}
			}
            AudioIsBeingCached = false;
        }

		public HttpRequest GetExternalGroups(long institutionId, ResponseDelegate<List<ExternalGroup>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath($"api/v1/external/group")
				.AddURLParameter("institutionid", institutionId.ToString());

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest GetExternalUsers(ExternalGroup externalGroup, ResponseDelegate<List<ExternalUser>> callback, ErrorDelegate errorCallback)
		{
			// The external system type is part of the path, and the group's external keys rather
			// than internal ids are sent.
			var builder = HttpFactory.Create()
				.SetPath($"api/v1/external/{externalGroup.ExternalType}/group/users")
				.AddURLParameter("institutionid", externalGroup.InstitutionKey)
				.AddURLParameter("groupid", externalGroup.Key);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest ActivateExternalUser(long institutionId, ExternalUser externalUser, ResponseDelegate<long> callback, ErrorDelegate errorCallback)
		{
			// The reply body is parsed as a JSON long and handed to callback.
			var builder = HttpFactory.Create()
				.SetPath($"api/v1/external/{externalUser.ExternalType}/user/activate")
				.AddURLParameter("institutionid", institutionId)
				.AddURLParameter("userid", externalUser.Key);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest GetInstitutionAuthorizedTeachers(long institutionId, DataSource source, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback)
		{
			// DataSource is cast to its integer value for the path segment, so a member with value
			// 2 gives api/v1/external/2/institution/authorized.
			var builder = HttpFactory.Create()
				.SetPath($"api/v1/external/{(int)source}/institution/authorized")
				.AddURLParameter("institutionid", institutionId);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetExternalTeachers(long institutionId, DataSource source, ResponseDelegate<List<ExternalUser>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath($"api/v1/external/{(int)source}/employee")
				.AddURLParameter("institutionid", institutionId);

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest SendAnalytics(string measurement, Dictionary<string, string> tags, Dictionary<string, string> fields)
		{
			// No callbacks are given at all. BuildSuccessResponseHandler gets null for both, so
			// SendCallback invokes nothing on success or failure, and HandleError with its global
			// callback is never reached.
			var analyticsEvent = new AnalyticsEvent
			{
				measurement = measurement,
				tags = tags,
				fields = fields
			};

			var builder = HttpFactory.Create()
				.SetPath("api/v1/analytics")
				.SetHttpMethod(HttpBuilder.HttpMethod.Post)
				.SetJsonBody(analyticsEvent);
				
			return HttpConnection.Send(builder, BuildSuccessResponseHandler());
		}

		public HttpRequest LogError(ClientError error, ResponseDelegate<bool> callback)
		{
			// Only a callback is given, so a failed log call returns false to callback instead of
			// going to HandleError, and the global error callback is not triggered by it.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/log/error")
				.SetJsonBody(error);

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback));
		}

		public HttpRequest GetTextAsset(string key, System.Globalization.CultureInfo culture, ResponseDelegate<string> callback, ErrorDelegate errorCallback)
		{
			// The culture is reduced to its two-letter ISO language name, for example en for any
			// English culture.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/asset/text")
				.AddURLParameter("key", key)
				.AddURLParameter("language", culture.TwoLetterISOLanguageName);

			return HttpConnection.Send(builder, BuildBodyStringResponseHandler(callback, errorCallback));
		}
		
		public HttpRequest GetDynamicTextAsset(string dynamicKey, string languageCode, ResponseDelegate<string> callback, ErrorDelegate errorCallback)
		{
			// Same endpoint as GetTextAsset, but keyed by a dynamic key and a language code passed
			// as given rather than derived from a CultureInfo.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/asset/text")
				.AddURLParameter("dynamic", dynamicKey)
				.AddURLParameter("language", languageCode);

			return HttpConnection.Send(builder, BuildBodyStringResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetVersion(string clientId, ResponseDelegate<string> callback, ErrorDelegate errorCallback)
		{
			// The body is returned as plain text, not parsed as JSON.
			var builder = HttpFactory.Create()
				.SetPath("api/v1/version")
				.AddURLParameter("id", clientId);

			return HttpConnection.Send(builder, BuildBodyStringResponseHandler(callback, errorCallback));
		}

		public HttpRequest SendFeedback(UserFeedback feedback, ResponseDelegate<bool> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetPath("api/v1/feedback")
				.SetJsonBody(feedback);

			return HttpConnection.Send(builder, BuildSuccessResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetWordSyllables(string word, string languageCode, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback)
		{
			// The three word calls go to the separate words server root from configuration and
			// send the word with the language code shortened by Truncate(2).
			var builder = HttpFactory.Create()
				.SetURLRoot(conf.SERVER_ADDRESS_WORDS)
				.SetPath("api/v1/words/syllables")
				.AddURLParameter("word", word)
				.AddURLParameter("lan", languageCode.Truncate(2));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetWordMorphemes(string word, string languageCode, ResponseDelegate<List<string>> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetURLRoot(conf.SERVER_ADDRESS_WORDS)
				.SetPath("api/v1/words/morpheme")
				.AddURLParameter("word", word)
				.AddURLParameter("lan", languageCode.Truncate(2));

			return HttpConnection.Send(builder, BuildJsonResponseHandler(callback, errorCallback));
		}

		public HttpRequest GetWordLetterSounds(string word, string languageCode, ResponseDelegate<WordLetterSounds> callback, ErrorDelegate errorCallback)
		{
			var builder = HttpFactory.Create()
				.SetURLRoot(conf.SERVER_ADDRESS_WORDS)
				.SetPath("api/v1/words/sounds")
				.AddURLParameter("word", word)
				.AddURLParameter("lan", languageCode.Truncate(2));

			// The raw body text is handed to the WordLetterSounds constructor instead of being
			// parsed as JSON here.
			return HttpConnection.Send(builder, BuildResponseHandler(callback, r => new WordLetterSounds(r.GetBody()), errorCallback));
		}

		private Action<HttpResponse> BuildSuccessResponseHandler(ResponseDelegate<bool> callback = null,
			ErrorDelegate errorCallback = null)
		{
			// Maps success to a bool that is true only for 200. With no errorCallback, a failure
			// still reaches callback as false with the failing status. With one, the failure goes
			// to HandleError, and callback is not called.
			return BuildResponseHandler(callback, r => r.GetResponseCode() == 200, errorCallback);
		}

		private Action<HttpResponse> BuildAudioClipResponseHandler(ResponseDelegate<AudioClip> callback,
			ErrorDelegate errorCallback, AudioType audioType)
		{
			return BuildResponseHandler(callback, r => GetAudioClipSafe(r, audioType), errorCallback);
		}

		/// <summary>
		/// Returns null rather than throwing for a non-200 reply, a missing body, or a clip whose
		/// length is zero or less. A 200 that yields null is still passed to callback as null with
		/// OK.
		/// </summary>
		private AudioClip GetAudioClipSafe(HttpResponse r, AudioType audioType)
		{
			if (r.GetResponseCode() == 200)
			{
				if (!r.HasBody())
					return null;

				AudioClip audioClip = DownloadHandlerAudioClip.GetContent(r.GetUnityWebRequest());
				string[] pathParts = r.GetUnityWebRequest().url.Split('/');
				// Names the clip after the last '/'-separated part of the request URL.
				audioClip.name = pathParts.Last();

				// simple empty-audio validation
				if (audioClip.length <= 0)
					return null;

				return audioClip;
			}

			return null;
		}

		private Action<HttpResponse> BuildBookResponseHandler(BookInfo bookInfo, ResponseDelegate<Book> callback, ErrorDelegate errorCallback)
		{
			return BuildAsyncResponseHandler(callback, r => MapBookResponse(bookInfo, r), errorCallback);
		}
		/// <summary>
		/// Returns null for any non-200 code or an unknown content type. In the unknown-type case
		/// SendCallback sees 200 with no parse error, so callback receives a null book with OK.
		/// </summary>
		private Book MapBookResponse(BookInfo bookInfo, HttpResponse response)
		{
			int responseCode = response.GetResponseCode();
			if (responseCode != 200)
			{
				Debug.LogWarningFormat("Invalid HTTP ResponseCode ({0}) received instead of Book file", responseCode);
				return null;
			}

			int bookVersion = 0;
			int.TryParse(response.GetHeader("BookVersion"), out bookVersion);

			// Keeps only the media type: the text up to the first space, with a trailing semicolon
			// removed. For example, application/zip; charset=binary becomes application/zip.
			string contentType = response.GetContentType().Split(' ')[0].TrimEnd(';');
			switch (contentType)
			{
				// Zip-like types are built from the raw bytes; text/plain is built from the
				// decoded string.
				case "application/octet-stream":
				case "application/zip":
				case "application/x-zip-compressed":
					return BookFactoryZip.Create(response.GetBodyBytes(), bookInfo);
				case "text/plain":
				    Debug.Log("BookFactoryThin.Create1 contentType: " + contentType);
				    string str = response.GetBody();
				    Debug.Log("BookFactoryThin.Create2");
				    var book =  BookFactoryThin.Create(str, bookInfo);
					Debug.Log("BookFactoryThin.Create3");
					return book;
			}
			Debug.LogWarningFormat("Book in unknown format received: \"{0}\"", contentType);
			return null;
		}

		private Action<HttpResponse> BuildBodyStringResponseHandler(ResponseDelegate<string> callback,
					ErrorDelegate errorCallback = null)
		{
			// The body is returned as a string without any parsing.
			return BuildResponseHandler(callback, w => w.GetBody(), errorCallback);
		}

		private Action<HttpResponse> BuildSpriteResponseHandler(string spriteName, ResponseDelegate<Sprite> callback,
				ErrorDelegate errorCallback = null)
		{
			return BuildBytesResponseHandler(callback, b => b.SpriteFromBytes(spriteName), errorCallback);
		}

		private Action<HttpResponse> BuildBookMetaResponseHandler(ResponseDelegate<ZipBookMeta> callback, ErrorDelegate errorCallback = null)
		{
			return BuildResponseHandler(callback, b => JsonConvert.DeserializeObject<ZipBookMeta>(b.GetBody()), errorCallback);
		}

		private Action<HttpResponse> BuildBytesResponseHandler<T>(ResponseDelegate<T> callback,
					Func<byte[], T> mapper, ErrorDelegate errorCallback = null, Func<T, T> postProcess = null)
		{
			// Same as BuildResponseHandler, but the mapper sees only the body bytes and never the
			// status. On a non-200 reply it therefore runs on the error body; if that throws, the
			// error stays null and HandleError parses the body.
			return BuildResponseHandler(callback, r => mapper(r.GetBodyBytes()), errorCallback, postProcess);
		}

		private Action<HttpResponse> BuildIdentityResponseHandler<T>(T identityObject, ResponseDelegate<T> callback, ErrorDelegate errorCallback = null) where T : IIdentity
		{
			// The id is taken from the body before the status is checked, on any status, and only
			// a value above zero is written. For example, a body of 57 sets Id to 57, while 0 or
			// non-numeric text leaves Id unchanged. On any non-200 reply callback is not called,
			// and HandleError reports the failure.
			return r =>
			{
				int code = r.GetResponseCode();
				long id = -1;
				long.TryParse(r.GetBody(), out id);
				if (id > 0) identityObject.Id = id;

				if (code == 200)
				{
					callback?.Invoke(identityObject, HttpStatusToServer(code));
				}
				else
				{
					HandleError(r, errorCallback);
				}
			};
		}

		private Action<HttpResponse> BuildJsonResponseHandler<T>(ResponseDelegate<T> callback,
					ErrorDelegate errorCallback = null, Func<T, T> postProcess = null)
		{
			// Deserializes the whole body as T. When postProcess is given it runs on the parsed
			// value, as GetSessionData does with AttachSessionData.
			return BuildResponseHandler(callback, r => r.GetJsonBody<T>(), errorCallback, postProcess);
		}

		private Action<HttpResponse> BuildAsyncResponseHandler<T>(ResponseDelegate<T> callback,
					Func<HttpResponse, T> mapper, ErrorDelegate errorCallback = null, Func<T, T> postProcess = null)
		{
		    Debug.Log("BuildAsyncResponseHandler");
		    // The response is captured, ProcessResponse runs through AsyncRunner on the context's
		    // MonoBehaviour, and SendCallback receives the result. This variant has no catch
		    // around the mapping, so it produces no ResultProcessing error.
		    return r => AsyncRunner.RunAsync(context.GetMono(), 
				rr => ProcessResponse(rr, mapper, postProcess),
				r, t => SendCallback(t, r, callback, errorCallback));
		}

		private Action<HttpResponse> BuildResponseHandler<T>(ResponseDelegate<T> callback,
					Func<HttpResponse, T> mapper, ErrorDelegate errorCallback = null, Func<T, T> postProcess = null)
		{
			// Maps the response and catches any exception. A mapping failure on a 200 reply
			// becomes a ResultProcessing RequestError carrying the exception type and the body. On
			// other codes the error stays null, so HandleError later tries to read the server's
			// own RequestError from the body. In both cases the result passed on is default(T).
			return r =>
			{
				T mappedResult = default(T);
			    Debug.Log("BuildResponseHandler1");
				try
				{
					mappedResult = ProcessResponse(r, mapper, postProcess);
				}
				catch (Exception e)
				{
					RequestError error = null;
					if (r.GetResponseCode() == 200)
					{
						var newError = new RequestError();
						newError.Code = RequestError.ErrorType.ResultProcessing;
						newError.Text = e.GetType().ToString();
						newError.Description = $"Failed to process response:\nResultType={typeof(T).ToString()}\nBody=\"{r.GetBody()}\"";
						error = newError;
						Debug.LogError(e.ToString());
						Debug.LogError($"{error.Text}\n{error.Description}");
					}

					SendCallback(default(T), r, callback, errorCallback, error);
					return;

				}
			    Debug.Log("BuildResponseHandler2");

				SendCallback(mappedResult, r, callback, errorCallback);
			};
		}
	    
		private T ProcessResponse<T>(HttpResponse response, Func<HttpResponse, T> mapper, Func<T, T> postProcess = null)
		{
		    Debug.Log("ProcessResponse");
			var mappedResult = mapper(response);
			// postProcess runs only when one is given; otherwise the mapped value is returned
			// unchanged.
			var result = postProcess == null ? mappedResult : postProcess(mappedResult);
			return result;
		}

		private void SendCallback<T>(T t, HttpResponse r, ResponseDelegate<T> callback, ErrorDelegate errorCallback, RequestError parseError = null)
		{
		    Debug.Log($"SendCallback r.GetResponseCode(): {r.GetResponseCode()}, parseError: {parseError?.Text}");
			// The decision order is: a 200 without a parse error goes to callback; otherwise, when
			// no errorCallback exists, callback still gets the value and the failing status;
			// HandleError runs only when errorCallback is set. For example, a 404 with no
			// errorCallback calls callback(t, NotFound), and the global callback is not notified.
			if (r.GetResponseCode() == 200 && parseError == null)
			{
				callback?.Invoke(t, HttpStatusToServer(r.GetResponseCode()));
			}
			else if (errorCallback == null)
			{
				callback?.Invoke(t, HttpStatusToServer(r.GetResponseCode()));
			}
			else
			{
				HandleError(r, errorCallback, parseError);
			}
		}

		private void HandleError(HttpResponse response, ErrorDelegate errorCallback, RequestError parseError = null)
		{
			// Uses parseError when one is given; otherwise reads the body as a RequestError and
			// normalizes its code. Only a JsonException is caught, which leaves error null, so the
			// callbacks may receive a null error.
			var error = parseError;
			if (error == null)
			{
				try
				{
					error = response.GetJsonBody<RequestError>();
					VerifyCode(error);
				}
				catch (JsonException ex)
				{
					Debug.LogFormat("Failed to parse RequestError for error response:\n{0}", ex.ToString());
				}
			}

			var serverStatus = HttpStatusToServer(response.GetResponseCode());

			// The global callback fires when the caller gave no errorCallback, or on code 0, which
			// UnityWebRequest reports when no HTTP response arrived. In the code 0 case both the
			// global and the per-call callbacks run.
			if (globalErrorCallback != null && (errorCallback == null || response.GetResponseCode() == 0))
			{
				globalErrorCallback(error, serverStatus);
			}
			
			errorCallback?.Invoke(error, serverStatus);
		}

		private void VerifyCode(RequestError error)
		{	// As of right now server uses RequestError.Code only for result progressing errors
			// If communication error occur the Text is OAuth/.../http standard error text
			if (error != null && error.Code == RequestError.ErrorType.None)
			{
				if (error.Text == "invalid_grant")
				{
					error.Code = RequestError.ErrorType.InvalidGrant;
				}
			}
		}

		private HttpStatusCode HttpStatusToServer(int httpResponseCode)
		{
			try
			{
				// Casts the raw numeric code to HttpStatusCode, so 404 becomes NotFound. Codes
				// with no named member, such as 0, pass through as their numeric value.
				return (HttpStatusCode)httpResponseCode;
			}
			catch (InvalidCastException)
			{
				return HttpStatusCode.InternalServerError;
			}
		}

		protected SessionData AttachSessionData(SessionData data)
		{
			// Used as postProcess by GetSessionData to link each raw and cleaned scanpath point
			// back to the SessionData that owns it. Both lists must be non-null when data is
			// non-null. A null list throws inside BuildResponseHandler's try and, on a 200 reply,
			// becomes a ResultProcessing error.
			if (data != null)
			{
				ConnectScanpath(data.RawScanpath, data);
				ConnectScanpath(data.CleanedScanpath, data);
			}
			return data;
		}

		private void ConnectScanpath(LinkedList<SessionData.ScanpathPoint> scanpath, SessionData source)
		{
			foreach (var point in scanpath)
			{
				point.Parent = source;
			}
		}

		private HttpRequest SendCacheSecured(HttpBuilder builder, Action<HttpResponse> callback)
		{
			// Wraps callback so that a failed send is cached before callback runs.
			return HttpConnection.Send(builder, CacheResponseHandler(builder, callback));
		}

        private Action<HttpResponse> RemoveCacheOnResponse(JsonTuple<long, string> cachePath, Action<HttpResponse> callback)
        {
	        // On a 200 reply, if the cache file has not been written yet, Second is set to the
	        // request URL as a marker, so CacheSessionAudioToFile deletes its file when it
	        // finishes. If the file path is already there, that file is deleted now. A non-200
	        // reply keeps the cache file, and callback runs in every case.
	        return r =>
	        {
		        if (r.GetResponseCode() == 200)
		        {
					if (cachePath.Second == null)
					{
						cachePath.Second = r.GetUnityWebRequest().url;
					}
					else
					{
						fileCache.DeleteCache(cachePath.Second);
						Debug.Log($"Audio cache of session {cachePath.First} deleted.");
					}
		        }

		        callback(r);
	        };
        }

		private Action<HttpResponse> CacheResponseHandler(HttpBuilder builder, Action<HttpResponse> callback)
		{
			// Caches only when fileCache exists and the builder has a body. A 200 reply leaves the
			// cache untouched, and the wrapped callback runs afterwards in every case.
			return r =>
			{
				if (r.GetResponseCode() != 200)
				{
                    if (fileCache != null && builder.HasBody())
                    {
                        fileCache.CacheThis(builder);
                    }
				}

				callback(r);
			};
		}

		/// <summary>
		/// An explicit interface implementation, reachable only through IServerAPI. Success is
		/// judged by UnityWebRequest.result rather than by the status code. A null or empty list is
		/// reported as null, and HandleError and the global callback are not used.
		/// </summary>
		HttpRequest IServerAPI.GetHighlighting(ResponseDelegate<List<HighLightingSet>> callback)
		{
			var builder = HttpFactory.Create().SetPath("api/v1/Highlighting");

			return HttpConnection.Send(builder, response =>
			{
                Debug.Log("DRASATORServer GetHighlighting1");
                var webRequest = response.GetUnityWebRequest();
                Debug.Log("DRASATORServer GetHighlighting2");
                if (webRequest.result == UnityWebRequest.Result.Success)
				{
                    Debug.Log("DRASATORServer GetHighlighting3");
                    var result = response.GetJsonBody<List<HighLightingSet>>();
                    Debug.Log("DRASATORServer GetHighlighting4");
					if (result?.Count > 0)
					{
						callback(result, (HttpStatusCode)webRequest.responseCode);
                        Debug.Log("DRASATORServer GetHighlighting5");
                        return;
					}
				}

				callback(null, (HttpStatusCode)webRequest.responseCode);
			});
		}
	}
}

/*
 * Sends HTTP requests to an API root and obtains tokens from a separate auth root, through two
 * connections that Initialize builds from the injected factory. Initialize must run before any
 * send, authenticate or IsActive call. A token comes either from a password-grant response or from
 * stored JSON, and is decoded to read the user id claim. While a token is held, Send adds bearer,
 * session, request-id and tenancy headers. A token past its exp claim is dropped, a
 * session-expired event is raised, and the request is not sent.
 */
using System;
using System.Collections.Generic;
using SytaRen;
using JWT;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;
using ILoginInfo = SytaRen.Services.ILoginInfo;

namespace SytaRen.Web
{
    public class Auth2HttpConnection : IHttpConnection, IInitializable
    {
        public static readonly string REQUEST_GUID_HEADER_KEY = "RequestGuid";
        private static readonly string SESSION_HEADER_KEY = "SessionGuid";
        private static readonly string INSTITUTION_HEADER_KEY = "InstitutionId";
        private static readonly string DISTRICT_HEADER_KEY = "DistrictId";
        private static readonly string USER_HEADER_KEY = "UserId";
        private static readonly string AUTH_HEADER_KEY = "Authorization";
        private static readonly string AUTH_HEADER_VALUE_FORMAT = "Bearer {0}";
        private static readonly string AUTH_TOKEN_PATH = "connect/token";
        
        /// <summary>
        /// Roots and credentials are kept from construction until Initialize and Authenticate use
        /// them.
        /// </summary>
        private string apiRoot;
        private string authRoot;
        private IHttpConnection apiConn;
        private IHttpConnection authConn;
        
        private string clientId;
        private string clientSecret;
        private string scope;

        /// <summary>
        /// Zenject fills these injected properties before it calls Initialize.
        /// </summary>
        [Inject]
        public HttpConnection.Factory HttpFactory { protected get; set; }

        [Inject]
        public Services.Configuration Configuration { protected get; set; }

        [Inject]
        public DRASATORRaygun DRASATORRaygun { protected get; set; }

        [Inject]
        public EventManager EventManager { protected get; set; }
        
        [Inject]
        public ILoginInfo LoginInfo { private get; set; }
        
        /// <summary>
        /// A null token means unauthenticated. It is set by a successful auth response or by
        /// Authenticate(tokenJson), and cleared on expiry or when the stored JSON has a zero
        /// lifetime.
        /// </summary>
        private IdentityServerToken token = null;

        public Auth2HttpConnection(string apiRoot, string authRoot, string clientId, string clientSecret, string scope)
        {
            this.apiRoot = apiRoot;
            this.authRoot = authRoot;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.scope = scope;
        }

        public void Initialize()
        {
            apiConn = HttpFactory.Create(apiRoot);
            authConn = HttpFactory.Create(authRoot);
        }

        public virtual HttpRequest Send(HttpBuilder builder, Action<HttpResponse> onComplete = null)
        {
            // Without a token the request goes out with none of the auth, session or tenancy
            // headers.
            if (token != null)
            {
                // Expiry comes from the exp claim cached by OpenToken; both paths that store a
                // token call OpenToken on it.
                if (token.IsExpired())
                {
                    // Looks like my token is bad now, so don't let it linger around
                    token = null;
                    EventManager.TriggerEvent(EventManager.Event.OnLoginSessionExpired);
                    // Callers get null and their onComplete is never invoked, so they must handle
                    // a request that was not sent.
                    return null;
                }

                builder.AddHeader(AUTH_HEADER_KEY, GetTokenHeaderValue());
                builder.AddHeader(SESSION_HEADER_KEY, DRASATORRaygun.SessionGuid);
                builder.AddHeader(REQUEST_GUID_HEADER_KEY, Guid.NewGuid().ToString());
                // If we haven't set the district and institution IDs, then just set them to whatever is currently
                // selected
                if (!builder.Headers.ContainsKey(INSTITUTION_HEADER_KEY))
                {
                    // Anything not selected or not logged in is sent as an empty string rather
                    // than being left out.
                    builder.AddHeader(INSTITUTION_HEADER_KEY, LoginInfo.LoginManager?.SelectedInstitution?.Id.ToString() ?? "");
                    builder.AddHeader(DISTRICT_HEADER_KEY, LoginInfo.LoginManager?.SelectedInstitution?.District.Id.ToString() ?? "");
                    builder.AddHeader(USER_HEADER_KEY, LoginInfo.LoginManager?.CurrentUser?.Id.ToString() ?? "");
                }
            }
            return apiConn.Send(builder, onComplete);
        }

        /// <summary>
        /// The raw request path always sets session and request-id headers. It skips the expiry
        /// check and the tenancy headers, so an expired token is still sent here.
        /// </summary>
        public virtual HttpRequest Send(UnityWebRequest requestToLoad, Action<HttpResponse> onComplete = null)
        {
            requestToLoad.SetRequestHeader(SESSION_HEADER_KEY, DRASATORRaygun.SessionGuid);
            if (token != null)
            {
                requestToLoad.SetRequestHeader(AUTH_HEADER_KEY, GetTokenHeaderValue());
            }
            requestToLoad.SetRequestHeader(REQUEST_GUID_HEADER_KEY, Guid.NewGuid().ToString());
            return apiConn.Send(requestToLoad, onComplete);
        }

        public virtual HttpRequest Authenticate(string username, string password, Action<long?, HttpResponse> onComplete)
        {
            // Standard password-grant form posted to the token endpoint with the client
            // credentials and scope.
            HttpBuilder builder = new HttpBuilder()
                .SetPath(AUTH_TOKEN_PATH)
                .AddFormElement("grant_type", "password")
                .AddFormElement("client_id", clientId)
                .AddFormElement("client_secret", clientSecret)
                .AddFormElement("scope", scope)
                .AddFormElement("username", username)
                .AddFormElement("password", password);

            // Returns null, and never calls back, if Initialize has not created the auth
            // connection yet.
            return authConn?.Send(builder, r => OnAuthResponse(r, onComplete));
        }

        public virtual HttpRequest AuthenticateFake(string user, string auth, string page, string challenge, Action<long?, HttpResponse> onComplete)
        {
            // The values travel as URL parameters, and the response is handled exactly like the
            // password grant.
            HttpBuilder builder = new HttpBuilder()
                .SetPath("/oidc/auth-internal")
                .AddURLParameter("user", user)
                .AddURLParameter("token", auth)
                .AddURLParameter("page", page)
                .AddURLParameter("challenge", challenge);

            return authConn?.Send(builder, r => OnAuthResponse(r, onComplete));
        }
        
        public virtual long? Authenticate(string tokenJson)
        {
            // Replaces any current token with the stored one.
            token = JsonConvert.DeserializeObject<IdentityServerToken>(tokenJson, Configuration.JSON_SETTINGS);
            // A zero lifetime is treated as no session: the token and the login manager's access
            // token are both cleared, and null is returned instead of a user id.
            if (token.ExpiresIn == 0)
            {
                token = null;
                LoginInfo.LoginManager.AccessToken = null;
                return null;
            }
            // Decoding here also caches the payload that IsExpired later reads.
            return token.OpenToken(clientSecret).GetClaim<long>("id");
        }

        /// <summary>
        /// Only checks that the JSON deserializes into the token shape; expiry and claims are not
        /// examined.
        /// </summary>
        public virtual bool IsTokenJsonValid(string tokenJson)
        {
            try
            {
                JsonConvert.DeserializeObject<IdentityServerToken>(tokenJson, Configuration.JSON_SETTINGS);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public virtual bool IsAuthenticated()
        {
            return token != null;
        }

        public virtual bool IsActive()
        {
            // Reports true while either connection has a request in flight.
            return apiConn.IsActive() || authConn.IsActive();
        }

        private void OnAuthResponse(HttpResponse response, Action<long?, HttpResponse> callback)
        {
            // A non-200 response, a missing body or an all-empty token all end in callback(null,
            // response), so the caller can still inspect the response.
            if (response.GetResponseCode() == 200)
            {
                IdentityServerToken t = response.GetJsonBody<IdentityServerToken>();
                if (t != null && !t.IsEmpty())
                {
                    token = t;
                    // The token is stored before the callback runs, so IsAuthenticated is already
                    // true inside it.
                    callback.Invoke(token.OpenToken(clientSecret).GetClaim<long>("id"), response);
                    return;
                }
            }
            callback.Invoke(null, response);
        }

        private string GetTokenHeaderValue()
        {
            return string.Format(AUTH_HEADER_VALUE_FORMAT, token.AccessToken);
        }

        /// <summary>
        /// Shape of the token endpoint's JSON. The decoded payload and the expiry time are computed
        /// lazily and then cached.
        /// </summary>
        class IdentityServerToken
        {
            private DateTime? expiresAt = null;

            private JsonWebTokenPayload payload = null;

            [JsonProperty(PropertyName = "access_token")]
            public string AccessToken { get; set; }

            [JsonProperty(PropertyName = "expires_in")]
            public int ExpiresIn { get; set; }

            [JsonProperty(PropertyName = "token_type")]
            public string TokenType { get; set; }

            public JsonWebTokenPayload OpenToken(string clientSecret)
            {
                if (payload == null)
                {
                    // Decodes the access token's payload with the client secret as the key; only
                    // the first call decodes.
                    string jsonPayload = new JwtDecoder(new JWT.Serializers.JsonNetSerializer(), new JwtValidator(new JWT.Serializers.JsonNetSerializer(), new UtcDateTimeProvider()), new JwtBase64UrlEncoder()).Decode(AccessToken, clientSecret, false);
                    payload = new JsonWebTokenPayload(jsonPayload);
                }
                return payload;
            }

            public bool IsExpired()
            {
                if (!expiresAt.HasValue && payload != null)
                {
                    // The exp claim is Unix seconds, converted to local time to match the
                    // DateTime.Now comparison below.
                    expiresAt = DateTimeOffset.FromUnixTimeSeconds(payload.GetClaim<long>("exp")).LocalDateTime;
                }
                Debug.Log("Auth2HttpConnection IsExpired expiresAt: " + expiresAt?.ToShortDateString() + " " + expiresAt?.ToShortTimeString() + ", DateTime.Now: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                if (expiresAt != null)
                {
                    return DateTime.Now > expiresAt;
                }
                else
                {
                    Debug.LogError("Error getting ExpiresAt from Token");
                    // With no payload there is no expiry to check, so the token counts as expired
                    // and Send discards it.
                    return true;
                }
            }

            public bool IsEmpty()
            {
                // Empty only when all three fields are blank; any one present makes the token
                // usable.
                return string.IsNullOrEmpty(AccessToken) && string.IsNullOrEmpty(TokenType) && ExpiresIn == 0;
            }
        }

        /// <summary>
        /// Top-level claims flattened to strings, then parsed back as JSON on request.
        /// </summary>
        class JsonWebTokenPayload
        {
            public Dictionary<string, string> Claims { get; private set; }

            public JsonWebTokenPayload(string jsonPayload)
            {
                Claims = new Dictionary<string, string>();
                Newtonsoft.Json.Linq.JToken json = Newtonsoft.Json.Linq.JObject.Parse(jsonPayload);
                foreach (Newtonsoft.Json.Linq.JProperty p in json.Children<Newtonsoft.Json.Linq.JProperty>())
                {
                    // A numeric claim is stored as its digits, such as "42", so
                    // GetClaim<long>("id") parses it back to 42. A claim name absent from the
                    // payload makes GetClaim throw KeyNotFoundException.
                    Claims.Add(p.Name, p.Value.ToString());
                }
            }

            public T GetClaim<T>(string key)
            {
                return JsonConvert.DeserializeObject<T>(Claims[key]);
            }
        }
    }
}

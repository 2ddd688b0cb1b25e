/*
 * Tests Auth2HttpConnection.Authenticate on token JSON. A real HS256 JWT is signed with the JWT
 * library and put in a token response, then the returned id and the authenticated state are
 * checked, along with error responses. FakeLogin is the login manager, and its AccessToken shows
 * whether the connection kept or cleared the token. xUnit builds the class anew for each test, so
 * each test gets its own connection and FakeLogin.
 */
using System;
using System.Collections.Generic;
using JWT;
using JWT.Algorithms;
using JWT.Serializers;
using SytaRen.Services;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.User;
using SytaRen.Web;
using Xunit;

namespace SytaRen.Tests.Web
{
    /// <summary>
    /// Logging in with a token JSON (as UniLogin hands it over): the JWT's id claim is the user.
    /// </summary>
    public class AuthTokenTests
    {
        /// <summary>
        /// The same value signs the JWT and is given to the connection as its client secret.
        /// </summary>
        private const string SECRET = "client-secret";
        /// <summary>
        /// Starts non-null so the expiry test can see it cleared.
        /// </summary>
        private readonly FakeLogin login = new FakeLogin { AccessToken = "token json" };
        private readonly Auth2HttpConnection connection;

        public AuthTokenTests()
        {
            connection = new Auth2HttpConnection("https://api.example", "https://auth.example", "client", SECRET, "scope")
            {
                Configuration = new Configuration(),
                LoginInfo = new LoginInfo { LoginManager = login }
            };
        }

        [Fact]
        public void TokenJsonGivesTheUserIdOfItsJwt()
        {
            // The id claim is a long, 42, and exp is one hour ahead in Unix seconds, so the token
            // is still valid when read.
            var jwt = new JwtEncoder(new HMACSHA256Algorithm(), new JsonNetSerializer(), new JwtBase64UrlEncoder())
                .Encode(new Dictionary<string, object> { { "id", 42L }, { "exp", DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds() } }, SECRET);

            var id = connection.Authenticate($"{{\"access_token\":\"{jwt}\",\"expires_in\":3600,\"token_type\":\"Bearer\"}}");

            Assert.Equal(42L, id);
            Assert.True(connection.IsAuthenticated());
        }

        [Fact]
        public void TokenThatExpiresAtOnceIsNotKept()
        {
            // An expires_in of 0 yields no id and leaves nothing stored.
            var id = connection.Authenticate("{\"error\":\"invalid_grant\",\"expires_in\":0}");

            Assert.Null(id);
            Assert.False(connection.IsAuthenticated());
            Assert.Null(login.AccessToken);
        }

        [Fact]
        public void JsonThatIsNoTokenBecomesInvalidGrant()
        {
            // A non-JSON reply is rejected, and its error maps to InvalidGrant.
            Assert.False(connection.IsTokenJsonValid("<html>login failed</html>"));
            var error = UtilsWeb.GetRequestErrorFromTokenJson("<html>login failed</html>");

            Assert.Equal(SytaRen.TransferModel.Meta.RequestError.ErrorType.InvalidGrant, error.Code);
        }

        /// <summary>
        /// Every method is empty; only the properties hold state.
        /// </summary>
        private class FakeLogin : ILoginManager
        {
            public User CurrentUser { get; set; }
            public Institution SelectedInstitution { get; set; }
            public string AccessToken { get; set; }
            public void Login(string username, string password) { }
            public void Login(string tokenJson, DataSource externalDataSource) { }
            public void AuthFake(string user, string auth, string page, string challenge) { }
            public void Logout() { }
        }
    }
}

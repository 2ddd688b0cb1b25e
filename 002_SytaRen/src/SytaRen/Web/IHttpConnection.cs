using System;
using UnityEngine.Networking;

namespace SytaRen.Web
{
    /// <summary>
    /// Sends requests to one server. HttpConnection only sends; the authenticating connections
    /// (Auth2HttpConnection and DRASATORHttpConnection) also log in and hold the token, so a
    /// plain connection answers the authentication members as one that cannot log in.
    /// </summary>
    public interface IHttpConnection
    {
        HttpRequest Send(HttpBuilder builder, Action<HttpResponse> onComplete = null);

        HttpRequest Send(UnityWebRequest request, Action<HttpResponse> onComplete = null);

        bool IsActive();

        HttpRequest Authenticate(string username, string password, Action<long?, HttpResponse> onComplete)
        {
            throw new NotSupportedException("This connection does not authenticate.");
        }

        HttpRequest AuthenticateFake(string user, string auth, string page, string challenge, Action<long?, HttpResponse> onComplete)
        {
            throw new NotSupportedException("This connection does not authenticate.");
        }

        long? Authenticate(string tokenJson)
        {
            throw new NotSupportedException("This connection does not authenticate.");
        }

        bool IsTokenJsonValid(string tokenJson)
        {
            return false;
        }

        bool IsAuthenticated()
        {
            return false;
        }
    }
}

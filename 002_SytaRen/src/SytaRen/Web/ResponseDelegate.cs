using System.Net;

namespace SytaRen.Web
{
    /// <summary>
    /// Receives a server response mapped to T, with the HTTP status it came with.
    /// </summary>
    public delegate void ResponseDelegate<T>(T response, HttpStatusCode status);
}

using System.Net;

namespace SytaRen.Web
{
    /// <summary>
    /// Runs before a response reaches its callback and may change the response and its status.
    /// </summary>
    public delegate void ResponseModifierDelegate<T>(ref T response, ref HttpStatusCode status);
}

using System.Net;
using SytaRen.TransferModel.Meta;

namespace SytaRen.Web
{
    /// <summary>
    /// Receives the error of a failed request, with the HTTP status it came with.
    /// </summary>
    public delegate void ErrorDelegate(RequestError error, HttpStatusCode status);
}

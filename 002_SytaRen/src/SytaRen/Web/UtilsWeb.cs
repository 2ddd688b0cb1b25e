using System;
using Newtonsoft.Json;
using SytaRen.TransferModel.Meta;

namespace SytaRen.Web
{
    public static class UtilsWeb
    {
        /// <summary>
        /// Reads a rejected token JSON as the server's error. JSON that is not such an error gives
        /// an InvalidGrant error, as DRASATORServer does for a rejected token.
        /// </summary>
        public static RequestError GetRequestErrorFromTokenJson(string tokenJson)
        {
            RequestError requestError = null;
            try
            {
                requestError = JsonConvert.DeserializeObject<RequestError>(tokenJson);
            }
            catch (Exception)
            {
            }
            return requestError ?? new RequestError
            {
                Code = RequestError.ErrorType.InvalidGrant,
                Description = "Invalid JWT Token",
                Text = "invalid_grant",
            };
        }
    }
}

/*
 * Builds the authenticated connection from the app configuration's API address, auth address and
 * client credentials. Both send paths add a Client-Version header before the base class adds its
 * auth headers. The builder path also attaches a trace header from the current span, unless the
 * caller already set one.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

namespace SytaRen.Web
{
    public class DRASATORHttpConnection : Auth2HttpConnection
    {
        private const string HEADER_ACCEPT_ENCODING = "Accept-Encoding";
        private const string HEADER_CLIENT_VERSION = "Client-Version";

        public DRASATORHttpConnection(Services.Configuration conf) : 
            base(conf.SERVER_ADDRESS_API, conf.SERVER_AUTH_ADDRESS, conf.SERVER_AUTH_CLIENT_ID,
                conf.SERVER_AUTH_CLIENT_SECRET, conf.SERVER_AUTH_SCOPE) { }

        public override HttpRequest Send(HttpBuilder builder, Action<HttpResponse> onComplete = null)
        {
            // Added before base.Send, so it is on the builder even when the base skips sending
            // because the token expired.
            builder.AddHeader(HEADER_CLIENT_VERSION, Configuration.VERSION);
            
            var span = DRASATORRaygun.GetSpan();
            // Only when a span is active and the caller has not set the header, so an explicit
            // trace header is never overwritten.
            if (span != null && !builder.Headers.ContainsKey("sentry-trace"))
            {
                builder.AddHeader("sentry-trace", span.GetTraceHeader().ToString());
            }
            
            return base.Send(builder, onComplete);
        }

        public override HttpRequest Send(UnityWebRequest requestToLoad, Action<HttpResponse> onComplete = null)
        {
            requestToLoad.SetRequestHeader(HEADER_CLIENT_VERSION, Configuration.VERSION);
            return base.Send(requestToLoad, onComplete);
        }
    }
}

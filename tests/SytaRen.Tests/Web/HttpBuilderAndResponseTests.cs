/*
 * Tests HttpBuilder's assembly of UnityWebRequest objects and HttpResponse's reading of real
 * replies. The builder tests inspect the method, URL, headers, body and log text of the built
 * request without sending it. The response tests start OneReplyServer, a local HttpListener that
 * answers one request. They then send through Exchange, which polls until the request is done, and
 * wrap the result in HttpResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SytaRen.Web;
using UnityEngine.Networking;
using Xunit;

namespace SytaRen.Tests.Web
{
    public class HttpBuilderAndResponseTests
    {
        [Fact]
        public void FormBecomesPostWithUrlParametersAndHeaders()
        {
            // Form elements make the request a POST. In the URL the space is encoded as "+", while
            // in the form "&" becomes %26 and the elements are joined with "&" in the order added.
            var www = new HttpBuilder()
                .SetURLRoot("https://auth.example")
                .SetPath("/connect/token")
                .AddURLParameter("page", "a b")
                .AddHeader("InstitutionId", "7")
                .AddFormElement("grant_type", "password")
                .AddFormElement("password", "p&w")
                .Build();

            Assert.Equal("POST", www.method);
            Assert.Equal("https://auth.example/connect/token?page=a+b", www.url);
            Assert.Equal("7", www.GetRequestHeader("InstitutionId"));
            Assert.Equal("grant_type=password&password=p%26w", Encoding.UTF8.GetString(www.uploadHandler.data));
        }

        [Fact]
        public void JsonBodyIsPostedAndNoBodyIsGet()
        {
            // The path here has no leading slash, unlike the one above, and both give a single
            // slash. A JSON body sets the content type and makes a POST, while no body gives a
            // GET.
            var post = new HttpBuilder().SetURLRoot("https://api.example").SetPath("api/v1/user/settings").SetJsonBody(new { Id = 3 }).Build();
            var get = new HttpBuilder().SetURLRoot("https://api.example").SetPath("api/v1/user").AddURLParameter("id", 3).Build();

            Assert.Equal("POST", post.method);
            Assert.Equal("application/json", post.GetRequestHeader("Content-Type"));
            Assert.Equal("{\"Id\":3}", Encoding.UTF8.GetString(post.uploadHandler.data));
            Assert.Equal("GET", get.method);
            Assert.Equal("https://api.example/api/v1/user?id=3", get.url);
        }

        [Fact]
        public void LogTextHidesPasswordAndAuthorization()
        {
            // ToString gives the text meant for logs, which must not carry the password or the
            // Authorization header.
            var text = new HttpBuilder()
                .SetURLRoot("https://auth.example").SetPath("connect/token")
                .AddHeader("Authorization", "Bearer token")
                .AddFormElement("password", "secret")
                .ToString();

            Assert.StartsWith("WWWBuilder: URL=https://auth.example/connect/token", text);
            Assert.DoesNotContain("secret", text);
            Assert.DoesNotContain("Bearer token", text);
        }

        [Fact]
        public void ResponseReadsGzipAndPlainJson()
        {
            // The first reply is gzip-compressed, so GetBody must return the decompressed text.
            var json = "[{\"Id\":1,\"Name\":\"Hus\"}]";
            using (var server = new OneReplyServer(json, gzip: true))
            {
                var response = Exchange(server.Url);
                Assert.Equal(200, response.GetResponseCode());
                Assert.Equal(json, response.GetBody());
                Assert.Equal("Hus", response.GetJsonBody<List<Item>>()[0].Name);
            }
            using (var server = new OneReplyServer("42", gzip: false))
            {
                var response = Exchange(server.Url);
                // The default passed in is the value returned when the body can't be parsed, as
                // the next test shows.
                Assert.Equal(42L, response.GetJsonBody(-1L));
                Assert.StartsWith("application/json", response.GetContentType());
            }
        }

        [Fact]
        public void UnreadableBodyGivesTheDefault()
        {
            using (var server = new OneReplyServer("not json", gzip: false))
            {
                Assert.Equal(-1L, Exchange(server.Url).GetJsonBody(-1L));
            }
        }

        /// <summary>
        /// Target type for deserialising the JSON array, with settable public properties.
        /// </summary>
        public class Item
        {
            public long Id { get; set; }
            public string Name { get; set; }
        }

        private static HttpResponse Exchange(string url)
        {
            // SendWebRequest runs in the background. The loop polls every 10 ms for up to 10
            // seconds, and the assertion makes a reply that never came fail here instead of at a
            // later read.
            var www = new HttpBuilder().SetURL(url).Build();
            www.SendWebRequest();
            var waited = 0;
            while (!www.isDone && waited < 10000)
            {
                Thread.Sleep(10);
                waited += 10;
            }
            Assert.True(www.isDone);
            return new HttpResponse(www);
        }

        /// <summary>
        /// Answers one request on localhost with the JSON body, gzip-compressed if asked.
        /// </summary>
        private class OneReplyServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public string Url { get; }

            public OneReplyServer(string json, bool gzip)
            {
                // Binding to port 0 makes the system choose a free port; the probe is stopped so
                // HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://localhost:{port}/api/v1/test";
                // HttpListener prefixes must end in "/", and the root prefix covers the request
                // path.
                listener.Prefixes.Add($"http://localhost:{port}/");
                listener.Start();
                // Only one BeginGetContext is issued, so exactly one request is answered.
                listener.BeginGetContext(ar =>
                {
                    var context = listener.EndGetContext(ar);
                    var body = Encoding.UTF8.GetBytes(json);
                    if (gzip)
                    {
                        using (var compressed = new MemoryStream())
                        {
                            // The GZipStream must be disposed before ToArray so its final block is
                            // written into the MemoryStream.
                            using (var zip = new GZipStream(compressed, CompressionMode.Compress))
                            {
                                zip.Write(body, 0, body.Length);
                            }
                            body = compressed.ToArray();
                        }
                        // This header tells the client to decompress the body.
                        context.Response.AddHeader("Content-Encoding", "gzip");
                    }
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    // Closing the response sends it and ends the exchange.
                    context.Response.Close();
                }, null);
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}

/*
 * Drives DRASATORServer against a real HttpListener on a free localhost port, wired through a
 * Zenject container. The engine loop is stepped by hand so that queued work runs. The first test
 * checks the path and query each request asks for under the server root. The second test makes the
 * server answer 503 so that three session saves and their survey answers stay in the request file
 * cache. It then answers 200 and has FileCacheSender resend them. It checks that each survey
 * follows its session and carries the id the server gave that session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using SytaRen.Services;
using SytaRen.Tests.EyeTrackingAudio;
using SytaRen.TransferModel.Session;
using SytaRen.Unity;
using SytaRen.Web;
using UnityEngine;
using Xunit;
using Zenject;

namespace SytaRen.Tests.Web
{
    /// <summary>
    /// DRASATORServer and the offline cache sending through HttpConnection, as DRASATORInstaller joins
    /// them, to a server on localhost.
    /// </summary>
    [Collection("EngineLoop")]
    public class ServerRequestTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own listener and port.
        /// </summary>
        private readonly LocalServer server = new LocalServer();
        private readonly DiContainer container = new DiContainer();
        /// <summary>
        /// Deleted before and after each test, so no leftover cached request is resent or counted.
        /// </summary>
        private readonly string cacheFolder = FileUtils.GetDRASATORFolder("RequestCache");

        public ServerRequestTests()
        {
            EngineLoop.Reset();
            DeleteCache();
            var configuration = new Configuration();
            // In the program these come from the hidden configuration, which no run holds.
            Fields.Set(configuration, "internalSafe", new Dictionary<string, string> { { "console.debug", "false" }, { "cache.key", "test-cache-key" } });
            // Singletons give every resolve the same configuration, connection, cache manager and
            // sender, so the sender resends what the server put into the cache.
            container.Bind<Configuration>().FromResolveGetter<DiContainer>(_ => configuration).AsSingle();
            container.Bind<JsonSerializerSettings>().FromResolveGetter<Configuration>(c => c.JSON_SETTINGS).AsTransient();
            container.Bind<IUnityRunner>().To<UnityRunner>().FromNewComponentOnNewGameObject().AsSingle();
            container.Bind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
            container.Bind<IServerAPI>().FromResolveGetter<DiContainer>(_ => StandIn.Of<IServerAPI>()).AsSingle();
            container.Bind<ILoginInfo>().FromResolveGetter<DiContainer>(_ => StandIn.Of<ILoginInfo>()).AsSingle();
            container.Bind<DRASATORRaygun>().FromNewComponentOnNewGameObject().AsSingle();
            container.BindFactory<string, HttpConnection, HttpConnection.Factory>().FromNew();
            container.BindFactory<HttpBuilder, HttpBuilder.Factory>().FromNew();
            // The connection is built on server.Root, so every request path starts with /root as
            // the asserts expect.
            container.Bind<IHttpConnection>().FromResolveGetter<HttpConnection.Factory>(f => f.Create(server.Root)).AsSingle();
            container.BindInterfacesAndSelfTo<RequestFileCacheManager>().FromNew().AsSingle();
            container.Bind<FileCacheSender>().FromNew().AsSingle();
            container.Resolve<RequestFileCacheManager>().Initialize();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            server.Dispose();
            DeleteCache();
        }

        private void DeleteCache()
        {
            if (Directory.Exists(cacheFolder))
            {
                Directory.Delete(cacheFolder, true);
            }
        }

        private DRASATORServer Api()
        {
            // A new server object per call that shares the container's singletons. HttpFactory and
            // HttpConnection are set as properties because the constructor takes neither.
            return new DRASATORServer(container.Resolve<IUnityRunner>(), container.Resolve<Configuration>(), container.Resolve<RequestFileCacheManager>())
            {
                HttpFactory = container.Resolve<HttpBuilder.Factory>(),
                HttpConnection = container.Resolve<IHttpConnection>()
            };
        }

        /// <summary>
        /// Steps the engine loop every 5 ms until done holds, for at most 2000 sleeps of 5 ms,
        /// about ten seconds. On timeout the final assert fails the test instead of hanging.
        /// </summary>
        private static void StepUntil(Func<bool> done)
        {
            for (int waited = 0; !done() && waited < 10000; waited += 5)
            {
                EngineLoop.Step();
                Thread.Sleep(5);
            }
            Assert.True(done());
        }

        [Fact]
        public void RequestsAskForTheirPathUnderTheServerRoot()
        {
            var api = Api();

            // Each call waits for its own request, so the two are recorded in a known order. The
            // callbacks are empty because only the request is checked.
            api.GetAudio(new SessionInfo { Id = 4, AudioFormat = ".wav" }, false, (clip, status) => { }, null);
            StepUntil(() => server.Requests.Count == 1);
            api.SetUserVisible(5, 9, true, (ok, status) => { }, null);
            StepUntil(() => server.Requests.Count == 2);

            // Each entry ends in a space because neither body names a reading, so the regex match
            // is empty.
            Assert.Equal(new[] { "/root/api/v1/file/audio?sessionid=4&stream=0 ", "/root/api/v1/user/visible?userid=5 " }, server.Requests);
        }

        [Fact]
        public void SessionsCachedOfflineAreResentInOrderEachSurveyWithItsSessionsId()
        {
            var sender = container.Resolve<FileCacheSender>();
            // As after a login: the cache is resent (here it is empty), which makes its folder.
            sender.TrySendFileCache();
            var api = Api();
            // Failing every request is what leaves the saves and survey answers in the cache for
            // the resend below.
            server.Reply = request => (503, "");
            for (int i = 1; i <= 3; i++)
            {
                bool saved = false;
                api.SaveSessionData(new SessionData { Info = new SessionInfo { EyeTracker = "reading " + i } }, (data, status) => saved = true);
                // Waits for the save's callback before the survey answer is queued, so each
                // session comes before its survey.
                StepUntil(() => saved);
                api.SetSurveyAnswer(new SurveyAnswer { Question = "reading " + i, Answer = 1 }, null);
            }
            // Drops the failed attempts so that only the resent requests are compared.
            server.Requests.Clear();

            int sessionId = 100;
            // Session uploads get the next id in turn (101, 102, 103) and all other requests get
            // true. The first survey must then carry sessionid=101.
            server.Reply = request => (200, request.Contains("session/data") ? (++sessionId).ToString() : "true");
            sender.TrySendFileCache();
            // Done once the cache folder holds no file, which means every cached request was sent.
            StepUntil(() => Directory.GetFiles(cacheFolder).Length == 0);

            Assert.Equal(new[]
            {
                "/root/api/v1/session/data reading 1", "/root/api/v1/session/info/survey?sessionid=101 reading 1",
                "/root/api/v1/session/data reading 2", "/root/api/v1/session/info/survey?sessionid=102 reading 2",
                "/root/api/v1/session/data reading 3", "/root/api/v1/session/info/survey?sessionid=103 reading 3"
            }, server.Requests);
        }

        /// <summary>
        /// Records each request as its path and query and the "reading N" its body names, and
        /// answers with the status and body that Reply gives for the path.
        /// </summary>
        private class LocalServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public List<string> Requests { get; } = new List<string>();

            public Func<string, (int Status, string Body)> Reply { get; set; } = request => (200, "true");

            public string Root { get; }

            public LocalServer()
            {
                // Port 0 lets the system pick a free port, which is read and then released for the
                // listener to use.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Root = $"http://localhost:{port}/root";
                listener.Prefixes.Add($"http://localhost:{port}/");
                listener.Start();
                // Only one request is awaited at a time; Answer starts the next wait.
                listener.BeginGetContext(Answer, null);
            }

            private void Answer(IAsyncResult result)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.EndGetContext(result);
                    // The next wait starts before this request is handled, so a new request can
                    // arrive while this one is being answered.
                    listener.BeginGetContext(Answer, null);
                }
                catch (Exception)
                {
                    // EndGetContext throws once Dispose has closed the listener. Returning here
                    // ends the chain of waits.
                    return;
                }
                var path = context.Request.Url.PathAndQuery;
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var reply = Reply(path);
                // Answer can run on several pool threads, so additions to Requests are locked.
                lock (Requests)
                {
                    // Keeps only "reading " and one digit from the body. A body without it records
                    // the path followed by a space.
                    Requests.Add(path + " " + Regex.Match(body, @"reading \d").Value);
                }
                var bytes = Encoding.UTF8.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response sends it and ends the request.
                context.Response.Close();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}

/*
 * Runs DRASATORInstaller into a bare Zenject container and checks that its bindings resolve. One
 * test first rebinds the engine-asset and server-connection bindings to plain components or an
 * offline IHttpConnection. It then resolves each listed contract and gathers every failure
 * message, so one run reports them all. The other test resolves without those rebinds and checks
 * that the errors name the prefab paths that could not be loaded, both for the root services and
 * for the IMeasurer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Extensions.Threading;
using Newtonsoft.Json;
using SytaRen.Audio;
using SytaRen.Books;
using SytaRen.Components.Page;
using SytaRen.DI;
using SytaRen.DI.Factories;
using SytaRen.EyeTracking;
using SytaRen.Help;
using SytaRen.Loading;
using SytaRen.Reports;
using SytaRen.Screen.Wizard;
using SytaRen.Services;
using SytaRen.Unity;
using SytaRen.Web;
using UnityEngine;
using Xunit;
using Zenject;

namespace SytaRen.Tests.DI
{
    [Collection("EngineLoop")]
    public class DRASATORInstallerTests
    {
        /// <summary>
        /// Every binding of DRASATORInstaller that needs neither a scene prefab nor a hidden value
        /// (DRASATORHttpConnection is built from the hidden server configuration, the IMeasurer is a
        /// Word from its prefab).
        /// </summary>
        private static readonly Type[] Contracts =
        {
            typeof(DRASATORRaygun), typeof(SmartLocalization.LanguageManager), typeof(ILoginManager), typeof(ILoginInfo),
            typeof(Configuration), typeof(UnityDebug), typeof(IUnityRunner), typeof(IWordHighlightEngine), typeof(IAsyncRunner),
            typeof(JsonSerializerSettings), typeof(CultureInfo), typeof(HttpConnection.Factory),
            typeof(RequestFileCacheManager), typeof(FileCacheSender), typeof(DRASATORServer), typeof(IServerAPI),
            typeof(HttpBuilder.Factory), typeof(IErrorLogger), typeof(ServerImageResolver.Factory), typeof(MarkdownTextFactory),
            typeof(MarkdownImageFactory), typeof(NavigationController), typeof(SessionRecorder), typeof(ISessionRecorder),
            typeof(IAudioCapture), typeof(ReportComponentFactory), typeof(ReportElementFactory), typeof(IMicrophone),
            typeof(ReportExporter), typeof(UIHelpManager), typeof(ReportAddComponentSpacerFactory), typeof(BookFactory.Thin),
            typeof(BookFactory.Zip), typeof(WordLayoutGroupBaseFactory), typeof(IPage.Factory), typeof(Word.Factory),
            typeof(ChoiceButton.Factory), typeof(PageLoaderBase.Factory), typeof(ReadingHelpFactory),
            typeof(BookItemFactory), typeof(IFactory<GuiAttention>), typeof(IFactory<GuiAttentionGroup>), typeof(GazeHandler),
            typeof(Tracking), typeof(TrackingQuality), typeof(EyeTrackerFactory), typeof(ApplicationSetup),
            typeof(LoadingTask.Factory), typeof(GuiScreenFactory), typeof(WizardComponentFactory), typeof(LoginModeFactory),
            typeof(MarkdownTrigger.Factory), typeof(ReportTableController.Factory), typeof(MultiGraphPoint.Factory),
            typeof(GuiSessionDetailsRow.Factory), typeof(GuiReadingDetailsRow.Factory), typeof(GuiReportDetailsRow.Factory),
        };

        /// <summary>
        /// Each test gets its own container, so the rebinds made in one test do not reach the
        /// other.
        /// </summary>
        private static DiContainer Install()
        {
            var container = new DiContainer();
            DRASATORInstaller.Install(container);
            return container;
        }

        [Fact]
        public void InstallerResolvesEveryBindingThatNeedsNoPrefab()
        {
            var container = Install();
            // The scene's prefabs and the asset are engine files the repository does not hold;
            // plain components stand in for them, so the rest of the graph can be built.
            container.Rebind<Canvas>().FromNewComponentOnNewGameObject().AsSingle();
            container.Rebind<EventManager>().FromNewComponentOnNewGameObject().AsSingle();
            container.Rebind<IAudioClipLibrary>().To<AudioClipLibrary>().FromNewComponentOnNewGameObject().AsSingle();
            container.Rebind<CanvasExporter>().FromNewComponentOnNewGameObject().AsSingle();
            container.Rebind<IBookWordHighlighter>().To<BookWordHighlighter>().FromNew().AsSingle();
            // The server connection is made from the hidden configuration; one that sends nothing
            // stands in for it.
            container.Rebind<IHttpConnection>().To<OfflineConnection>().AsSingle();

            // Failures are collected rather than asserted one at a time, so a single run lists
            // every contract that cannot be built, together with its exception message.
            var failed = new List<string>();
            foreach (var contract in Contracts)
            {
                try
                {
                    Assert.NotNull(container.Resolve(contract));
                }
                catch (Exception e)
                {
                    failed.Add(contract.Name + ": " + e.Message);
                }
            }
            Assert.Empty(failed);
            // SessionRecorder and ISessionRecorder must resolve to one shared instance, so
            // anything recorded through the interface lands in the concrete recorder.
            Assert.Same(container.Resolve<SessionRecorder>(), container.Resolve<ISessionRecorder>());
            // LoadingTask.Factory must make a new task on each Create rather than return one
            // shared object.
            Assert.NotSame(container.Resolve<LoadingTask.Factory>().Create("a"), container.Resolve<LoadingTask.Factory>().Create("b"));
        }

        /// <summary>
        /// Every send returns a null request and IsActive reports false, so resolving the graph
        /// sends nothing over the network.
        /// </summary>
        private class OfflineConnection : IHttpConnection
        {
            public HttpRequest Send(HttpBuilder builder, Action<HttpResponse> onComplete = null) => null;

            public HttpRequest Send(UnityEngine.Networking.UnityWebRequest request, Action<HttpResponse> onComplete = null) => null;

            public bool IsActive() => false;
        }

        [Fact]
        public void StartStopsAtTheFirstMissingPrefabAndNamesIt()
        {
            var container = Install();

            // ResolveRoots builds the eagerly created bindings and stops at the first prefab it
            // cannot load.
            var error = Assert.Throws<ZenjectException>(() => container.ResolveRoots());
            var measurerError = Assert.Throws<ZenjectException>(() => container.Resolve<IMeasurer>());

            // Only the path prefix is checked, because which service under Instantiate/Services
            // fails first depends on the order of resolution.
            Assert.Contains("'Instantiate/Services/", error.Message);
            Assert.Contains("'Instantiate/General/BookWord'", measurerError.Message);
        }
    }
}

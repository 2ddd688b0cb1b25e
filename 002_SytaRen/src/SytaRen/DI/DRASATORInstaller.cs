/*
 * Registers the app's services, views and factories with a Zenject container, but may first
 * relaunch the game from a bin subfolder. InstallBindings runs that relaunch check first. It then
 * binds singletons, which are created as new objects, loaded from prefab resources or found under
 * the Canvas prefab. It also binds placeholder factories backed by Custom IFactory classes that
 * build objects on demand. Several bindings read from earlier ones through FromResolveGetter:
 * Canvas supplies the screen controller and GUI views, EventManager supplies the event system, and
 * Configuration supplies JSON settings and culture. On first run, the relaunch check uses
 * CopyDirectoryContents to mirror the install folder into bin.
 */
using Assets.Scripts.Extensions;
using SytaRen.Audio;
using SytaRen.Help;
using SytaRen.Loading;
using SytaRen.Reports;
using SytaRen.Services;
using SytaRen.Table;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Session;
using SytaRen.Web;
using Extensions.Threading;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SytaRen.DI {
	using DI.Factories;
	using Audio;
	using EyeTracking;
	using Screen;
	using Screen.Controller;
	using Screen.Wizard;
	using Unity;
	using Zenject;
	using Books;
	using Extensions;
	using TransferModel.Book;
	using TransferModel.Report;
	using TransferModel.Planning;
	using System.Globalization;


	public class DRASATORInstaller : Installer<DRASATORInstaller> {
		public override void InstallBindings() {
			// Runs before any binding. When it relaunches, it only requests a quit and then
			// returns, so every binding below is still registered in this call.
			CheckForBinHack();
			// NonLazy builds this instance during installation rather than on its first injection.
			Container.Bind<DRASATORRaygun>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
			// The Canvas prefab is instantiated once. The screen controller, loading view, menu,
			// headbox and toast bindings below all search its descendants, so this prefab has to
			// contain them.
			Container.Bind<Canvas>().FromComponentInNewPrefabResource("Instantiate/Services/Canvas").AsSingle().NonLazy();
			Container.Bind<SmartLocalization.LanguageManager>().FromNewComponentOnRoot().AsSingle();
			// Only the interfaces of ScreenController are bound, so it cannot be injected by its
			// concrete type.
			Container.BindInterfacesTo<ScreenController>().FromResolveGetter<Canvas, ScreenController>(c => c.gameObject.GetSubclassComponentInDescendants<ScreenController>()).AsSingle();
			Container.Bind<ILoginManager>().To<LoginManager>().FromNewComponentOnNewGameObject().AsSingle();
			Container.Bind<ILoginInfo>().To<LoginInfo>().FromNew().AsSingle();
			Container.Bind<Configuration>().FromNew().AsSingle();
			Container.Bind<UnityDebug>().FromNew().AsSingle();
			Container.Bind<IUnityRunner>().To<UnityRunner>().FromNewComponentOnNewGameObject().AsSingle();
			Container.Bind<EventManager>().FromComponentInNewPrefabResource("Instantiate/Services/EventManager").AsSingle();
			Container.Bind<IBookWordHighlighter>().To<BookWordHighlighter>().FromScriptableObjectResource("Instantiate/Services/BookWordHighlighter").AsSingle();
			// EventSystem is not created separately. It is read from the EventManager prefab
			// instance, so that prefab must carry the component.
			Container.Bind<UnityEngine.EventSystems.EventSystem>().FromResolveGetter<EventManager>(e => e.GetComponent<UnityEngine.EventSystems.EventSystem>()).AsSingle().NonLazy();
			Container.Bind<IWordHighlightEngine>().To<WordHighlightEngine>().AsSingle();
			Container.Bind<IAsyncRunner>().To<ThreadRunner>().AsSingle();
			// These transient getters read JSON_SETTINGS and LANGUAGE_CULTURE from the
			// Configuration singleton on each injection instead of caching one value.
			Container.Bind<JsonSerializerSettings>().FromResolveGetter<Configuration>(c => c.JSON_SETTINGS).AsTransient();
			Container.Bind<CultureInfo>().FromResolveGetter<Configuration>(c => c.LANGUAGE_CULTURE).AsTransient();
			Container.BindFactory<string, HttpConnection, HttpConnection.Factory>().FromNew();
			Container.BindInterfacesAndSelfTo<DRASATORHttpConnection>().FromNew().AsSingle();
			Container.BindInterfacesAndSelfTo<RequestFileCacheManager>().FromNew().AsSingle();
			Container.Bind<FileCacheSender>().FromNew().AsSingle();
			// Requests for DRASATORServer receive the DRASATORServerMocked subclass.
			Container.Bind<DRASATORServer>().To<DRASATORServerMocked>().AsSingle();
			Container.Bind<IServerAPI>().To<ServerCache>().AsSingle();
			Container.BindFactory<HttpBuilder, HttpBuilder.Factory>().FromNew();
			Container.BindInterfacesTo<ExceptionLogger>().AsSingle();
			Container.BindFactory<BookInfo, BookLayout, ServerImageResolver, ServerImageResolver.Factory>().FromNew();
			// A placeholder factory paired with FromFactory routes each Create call through the
			// named Custom class.
			Container.BindFactory<string, MarkdownText, MarkdownTextFactory>().FromFactory<MarkdownTextFactory.Custom>();
			Container.BindFactory<string, MarkdownImage, MarkdownImageFactory>().FromFactory<MarkdownImageFactory.Custom>();
			Container.Bind<NavigationController>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();
			Container.BindInterfacesAndSelfTo<SessionRecorder>().FromNew().AsSingle();
			Container.Bind<IAudioCapture>().To<UnityAudioCapture>().FromNewComponentOnNewGameObject().AsSingle();
			Container.BindFactory<ComponentType, Reports.ReportComponentView, ReportComponentFactory>().FromFactory<ReportComponentFactory.Custom>();
			Container.BindFactory<ReportElementType, ReportElementView, ReportElementFactory>().FromFactory<ReportElementFactory.Custom>();
			Container.Bind<IAudioClipLibrary>().To<AudioClipLibrary>().FromComponentInNewPrefabResource("Instantiate/Services/AudioClipLibrary").AsSingle();
			Container.Bind<IMicrophone>().FromFactory<MicrophoneFactory.Custom>().AsSingle();
			Container.Bind<CanvasExporter>().FromComponentInNewPrefabResource("Instantiate/Services/CanvasExporter").AsSingle();
			Container.Bind<ReportExporter>().FromNew().AsSingle();
			Container.Bind<UIHelpManager>().FromNew().AsSingle();
			Container.BindFactory<ReportAddComponentSpacer, ReportAddComponentSpacerFactory>().FromFactory<ReportAddComponentSpacerFactory.Custom>();
			// One BookFactory class backs both book factories. Thin calls its string overload and
			// Zip calls its byte[] overload.
			Container.BindFactory<string, BookInfo, Book, BookFactory.Thin>().FromFactory<BookFactory>();
			Container.BindFactory<byte[], BookInfo, Book, BookFactory.Zip>().FromFactory<BookFactory>();
			Container.BindFactory<PridaVia.Enum.BookReadingFormat, WordLayoutGroupBase, WordLayoutGroupBaseFactory>().FromFactory<WordLayoutGroupBaseFactory.Custom>();
			Container.BindFactory<Components.Page.IPage, Components.Page.IPage.Factory>().FromFactory<PageBranching.Factory.Custom>();
			Container.BindFactory<Word, Word.Factory>().FromFactory<Word.Factory.Custom>();
			Container.BindFactory<string, ChoiceButton, ChoiceButton.Factory>().FromFactory<ChoiceButton.Factory.Custom>();
			Container.Bind<IMeasurer>().FromFactory<Word.Factory.Custom>().AsSingle();
			Container.BindFactory<RectTransform, PridaVia.Enum.BookReadingFormat, PageLoaderBase, PageLoaderBase.Factory>().FromFactory<PageLoaderBranching.Factory.Custom>();
			Container.BindFactory<ReadingHelpType, ReadingHelp, ReadingHelpFactory>().FromFactory<ReadingHelpFactory.Custom>();
			Container.BindFactory<BookInfo, bool, bool, BookItem, BookItemFactory>().FromFactory<BookItemFactory.Custom>();
			Container.BindResourceFactory<GuiAttention>();
			Container.BindResourceFactory<GuiAttentionGroup>();
		    Container.Bind<GazeHandler>().FromNewComponentOnNewGameObject().AsSingle();
		    Container.Bind<Tracking>().FromNewComponentOnNewGameObject().AsSingle();
		    Container.Bind<TrackingQuality>().FromNewComponentOnNewGameObject().AsSingle();
			// Each call builds a new eye tracker chosen by EyeTrackerType, and an unsupported type
			// yields null.
			Container.BindFactory<EyeTrackerType, IEyeTracker, EyeTrackerFactory>().FromFactory<EyeTrackerFactory.Custom>();
			Container.Bind<ApplicationSetup>().FromNewComponentOnNewGameObject().AsSingle().NonLazy();

			// NonLazy makes the loading view get looked up from the Canvas as soon as the
			// container is built.
			Container.BindInterfacesAndSelfTo<GuiLoading>().FromResolveGetter<Canvas, GuiLoading>(c => c.gameObject.GetSubclassComponentInDescendants<GuiLoading>()).AsSingle().NonLazy();
			Container.BindFactory<string, LoadingTask, LoadingTask.Factory>().FromNew();

			// These three views are existing children of the Canvas instance, not new objects.
			Container.Bind<GuiMenu>().FromResolveGetter<Canvas>(c => c.gameObject.GetSubclassComponentInDescendants<GuiMenu>()).AsSingle();
			Container.Bind<GuiHeadbox>().FromResolveGetter<Canvas>(c => c.gameObject.GetSubclassComponentInDescendants<GuiHeadbox>()).AsSingle();
			Container.Bind<IToast>().To<Toast>().FromResolveGetter<Canvas>(c => c.gameObject.GetSubclassComponentInDescendants<Toast>()).AsSingle();

			Container.BindFactory<Type, IGuiScreen, GuiScreenFactory>().FromFactory<GuiScreenFactory.Custom>();
			Container.BindFactory<GuiWizard.WizComponentType, GameObject, WizardComponentFactory>().FromFactory<WizardComponentFactory.Custom>();
			Container.BindFactory<DataSource, ILoginMode, LoginModeFactory>().FromFactory<LoginModeFactory.Custom>();

			
			Container.BindFactory<GameObject, MarkdownTrigger, MarkdownTrigger.Factory>().FromFactory<MarkdownTrigger.Factory.Custom>();
			Container.BindFactory<TableView, ReportTableController, ReportTableController.Factory>().FromFactory<ReportTableController.Factory.Custom>();
			Container.BindFactory<MultiGraphPoint, MultiGraphPoint.Factory>().FromFactory<MultiGraphPoint.Factory.Custom>();

			Container.BindFactory<SessionInfo, IEnumerable<SessionInfo>, GuiSessionDetailsRow, GuiSessionDetailsRow.Factory>().FromFactory<GuiSessionDetailsRow.Factory.Custom>();
			Container.BindFactory<GuiReadingDetailsRow, GuiReadingDetailsRow.Factory>().FromFactory<GuiReadingDetailsRow.Factory.Custom>();
			Container.BindFactory<GuiReportDetailsRow, GuiReportDetailsRow.Factory>().FromFactory<GuiReportDetailsRow.Factory.Custom>();
		}

		/// <summary>
		/// Relaunches the game from a bin subfolder. It does nothing when the working directory
		/// already ends in \bin (backslash separator) or has no bin subfolder. Otherwise, if bin
		/// does not yet hold SytaRen.exe, it mirrors the install folder into bin, copies
		/// Patcher_new over Patcher and replaces version.data with version_new.data. It then
		/// switches the working directory to bin, starts bin's SytaRen.exe and asks this instance
		/// to quit. For example, if bin already contains SytaRen.exe, copying is skipped and the
		/// game just relaunches.
		/// </summary>
		private void CheckForBinHack() {
			if (!Directory.GetCurrentDirectory().EndsWith(@"\bin")) {
				var binGamePath = Path.Combine(Directory.GetCurrentDirectory(), "bin");
				if (Directory.Exists(binGamePath)) {
					var destGamePathExe = Path.Combine(binGamePath, "SytaRen.exe");
					if (!File.Exists(destGamePathExe)) {
						UnityEngine.Debug.Log("Copying...");
						// Passing isRoot as true applies the skip lists at the top level, so bin
						// and the patcher folders are not copied into bin.
						CopyDirectoryContents(Directory.GetCurrentDirectory(), binGamePath, true);
						var sourcePathNew = Path.Combine(Directory.GetCurrentDirectory(), "Patcher_new");
						var destinationPatch = Path.Combine(Directory.GetCurrentDirectory(), "Patcher");
						// This call does not pass isRoot, so every file and folder in Patcher_new
						// is copied, and Directory.GetFiles throws if Patcher_new is missing.
						CopyDirectoryContents(sourcePathNew, destinationPatch);
						// Overwrites version.data, and File.Copy throws if version_new.data is
						// absent.
						File.Copy(Path.Combine(Directory.GetCurrentDirectory(), "version_new.data"), Path.Combine(Directory.GetCurrentDirectory(), "version.data"), true);
					}
					UnityEngine.Debug.Log("Executing");
					Directory.SetCurrentDirectory(binGamePath);
					System.Diagnostics.Process.Start(destGamePathExe);
					UnityEngine.Application.Quit();
				}
			}
		}

		/// <summary>
		/// Recursively copies every file and subfolder of sourceDir into targetDir, creating
		/// folders as needed and overwriting existing files. The skip lists apply only when isRoot
		/// is true. Recursive calls never pass that flag, so the lists filter just the top level.
		/// Names are lowercased before they are compared with the lists. For example, a root folder
		/// named Bin is skipped, but a nested data/bin folder is copied.
		/// </summary>
		private static void CopyDirectoryContents(string sourceDir, string targetDir, bool isRoot = false) {
			var skipFolders = new string[] { "bin", "bin2", "bin3", "patcher", "patcher_new" };
			var skipFiles = new string[] { "version.data", "config.cfg", "config", "platform_runtime_IS5LEYETRACKER5L_service.exe" };
			if (!Directory.Exists(targetDir)) {
				Directory.CreateDirectory(targetDir);
			}

			// sub-elements
			var filesToCopy = Directory.GetFiles(sourceDir);
			foreach (var sourcePathFile in filesToCopy) {
				var fileName = Path.GetFileName(sourcePathFile);
				if (isRoot && skipFiles.Contains(fileName.ToLowerInvariant())) {
					continue;
				}
				var destinationPathFile = Path.Combine(targetDir, fileName);
				File.Copy(sourcePathFile, destinationPathFile, true);
			}

			var foldersToCopy = Directory.GetDirectories(sourceDir);
			foreach (var sourcePathFolder in foldersToCopy) {
				var folderName = new DirectoryInfo(sourcePathFolder).Name;
				if (isRoot && skipFolders.Contains(folderName.ToLowerInvariant())) {
					continue;
				}
				var destinationPathFolder = Path.Combine(targetDir, folderName);
				// Nested folders recurse with isRoot false, so their contents are copied without
				// filtering.
				CopyDirectoryContents(sourcePathFolder, destinationPathFolder);
			}
		}
	}
}

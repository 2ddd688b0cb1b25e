/*
 * Builds the program's dependency container for screen tests together with the assets it loads.
 * The constructor resets EngineLoop, makes an inactive "Prefabs" root and runs DRASATORInstaller.
 * The Hold methods then create GameObjects, wire their serialized fields by name with Fields.Set,
 * and register each under its Resources path through Prefab. Only then does it fill the
 * Configuration and resolve the installer's roots in order, stepping one frame. Tests drive it
 * through Events, Transit, Top and StepUntil, with LocalServer answering the program's HTTP calls
 * on a loopback port. Dispose changes the language, closes the listener and resets EngineLoop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GuiWizard;
using SmartLocalization;
using SytaRen.Audio;
using SytaRen.DI;
using SytaRen.Loading;
using SytaRen.Screen;
using SytaRen.Screen.Controller;
using SytaRen.Screen.Transition;
using SytaRen.Screen.Wizard;
using SytaRen.Services;
using SytaRen.Table;
using SytaRen.TransferModel.Customer;
using SytaRen.Web;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Tests.Screens
{
    /// <summary>
    /// The program as the scene starts it: the container that DRASATORInstaller fills, with the
    /// scene's prefabs (engine assets the repository does not hold) made here and held under their
    /// Resources paths, so that the program's own factories instantiate them. The server
    /// configuration's hidden values are given for a server on a local HTTP listener (Server).
    /// ApplicationSetup is left out, and of the IInitializables only the loading overlay and the
    /// server connection are started.
    /// </summary>
    internal class ProgramScene : IDisposable
    {
        public readonly DiContainer Container = new DiContainer();
        public readonly LocalServer Server = new LocalServer();
        /// <summary>
        /// Parent of every prefab and of the helper objects that only prefab fields point to. It is
        /// set inactive, so everything under it is inactive in the hierarchy.
        /// </summary>
        private readonly Transform prefabs;

        public ProgramScene()
        {
            // The loop is reset before anything is created, because tests in the EngineLoop
            // collection share it.
            EngineLoop.Reset();
            prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            // Bindings come first, and prefabs are held before any root is resolved, so the paths
            // exist when the program instantiates them.
            DRASATORInstaller.Install(Container);
            HoldCanvas();
            // Held as a ScriptableObject instance rather than a GameObject prefab.
            Resources.Hold("Instantiate/Services/BookWordHighlighter", ScriptableObject.CreateInstance<SytaRen.Help.BookWordHighlighter>());
            // The EventManager prefab also carries the EventSystem component.
            Prefab<EventManager>("Instantiate/Services/EventManager").gameObject.AddComponent<EventSystem>();
            // The sound mapping is a one-line tab-separated text asset.
            Fields.Set(Prefab<AudioClipLibrary>("Instantiate/Services/AudioClipLibrary"), "soundFileMapping", new TextAsset("sound\tfile"));
            HoldDialog();
            HoldBookSelection();
            HoldWizard();
            HoldLogin();
            HoldReplay();
            HoldBook();

            // The values the hidden configuration would give, for a server on localhost.
            Fields.Set(Container.Resolve<Configuration>(), "internalSafe", new Dictionary<string, string>
            {
                { "server.address", Server.Url }, { "server.auth.address", Server.Url }, { "server.auth.client_id", "client" },
                { "server.auth.client_secret", LocalServer.Secret }, { "server.auth.scope", "scope" }, { "console.debug", "false" },
                { "version", "1.0.0" }
            });

            // The installer's roots in its order, but for ApplicationSetup.
            Container.Resolve<DRASATORRaygun>();
            Container.Resolve<Canvas>();
            Container.Resolve<NavigationController>();
            // Initialize is called by hand here on GuiLoading and, below, on the HTTP connection.
            Container.Resolve<GuiLoading>().Initialize();
            Container.Resolve<EventSystem>();
            Container.Resolve<DRASATORHttpConnection>().Initialize();
            Container.Resolve<ILoginManager>();
            // One frame lets what waits for the first frame run before a test acts.
            EngineLoop.Step();
        }

        public void Dispose()
        {
            // LanguageManager.Instance outlives the scene, so the language is changed here with
            // null after Texts may have set "test".
            LanguageManager.Instance.ChangeLanguage(null);
            Server.Dispose();
            EngineLoop.Reset();
        }

        public EventManager Events => Container.Resolve<EventManager>();

        /// <summary>
        /// Resolved on each access and cast to the concrete ScreenController. The cast throws if
        /// another IScreenController is bound.
        /// </summary>
        public ScreenController Screens => (ScreenController)Container.Resolve<IScreenController>();

        /// <summary>
        /// Null both when no screen is current and when the current screen is of another type.
        /// </summary>
        public T Top<T>() where T : class, IGuiScreen => Screens.GetCurrentScreen() as T;

        public void Transit(ScreenTransition transition)
        {
            // Goes through the event the program raises, so the handler performs the transition;
            // tests step frames afterwards.
            Events.TriggerEvent(EventManager.Event.InvokeTransition, null, transition);
        }

        /// <summary>
        /// Shows the login screen as ApplicationSetup starts the program with it.
        /// </summary>
        public GuiLogin StartAtLogin()
        {
            // Pushes with the transition played and the end event raised.
            return Screens.PushScreen<GuiLogin>(bypassTransition: false, invokeEndEvent: true);
        }

        /// <summary>
        /// The user as the login manager keeps them once logged in, at their first school.
        /// </summary>
        public void LoggedIn(SytaRen.TransferModel.User.User user)
        {
            var login = Container.Resolve<ILoginManager>();
            // Sets CurrentUser through reflection on the login manager's runtime type. This needs
            // that type to have a public settable CurrentUser property.
            login.GetType().GetProperty(nameof(ILoginManager.CurrentUser)).SetValue(login, user);
            // Takes the first institution, so a user with no institutions throws here.
            login.SelectedInstitution = user.Institutions[0];
        }

        /// <summary>
        /// Makes the lines ("key=text") the language's texts.
        /// </summary>
        public void Texts(string lines)
        {
            // Held as Localization/Language.test, which ChangeLanguage("test") then loads.
            Resources.Hold("Localization/Language.test", new TextAsset(lines));
            LanguageManager.Instance.ChangeLanguage("test");
        }

        /// <summary>
        /// Steps frames (letting the server's replies arrive) until the condition holds; false if
        /// it still does not after a few seconds.
        /// </summary>
        public bool StepUntil(Func<bool> condition)
        {
            // At most 500 frames, each followed by a 5 ms sleep: at least 2.5 seconds of waiting,
            // during which LocalServer answers on its own threads. The condition is checked once
            // more after the loop, so the result reflects the last frame.
            for (int i = 0; i < 500 && !condition(); i++)
            {
                EngineLoop.Step();
                Thread.Sleep(5);
            }
            return condition();
        }

        #region Prefabs

        /// <summary>
        /// A new prefab holding T, kept under the path; inactive in the hierarchy, as an asset.
        /// </summary>
        public T Prefab<T>(string path) where T : Component
        {
            // The object is named after the path's last segment: "Screen/GuiDialog" gives
            // "GuiDialog", and a path with no slash uses the whole path since LastIndexOf returns
            // -1.
            var prefab = Part<T>(prefabs, path.Substring(path.LastIndexOf('/') + 1));
            Resources.Hold(path, prefab.gameObject);
            return prefab;
        }

        public static T Part<T>(Component parent, string name) where T : Component
        {
            var holder = new GameObject(name);
            // A null parent leaves the object at the root.
            holder.transform.SetParent(parent?.transform, false);
            // A RectTransform is always added first. If T is RectTransform that same component is
            // returned; otherwise the cast yields null and T is added. Example: Part<Image> gives
            // an object carrying both a RectTransform and an Image.
            return holder.AddComponent<RectTransform>() as T ?? holder.AddComponent<T>();
        }

        /// <summary>
        /// A table cell as its prefab holds it: a label, and an image with a button.
        /// </summary>
        private static TableViewCell Cell(TableViewCell cell)
        {
            Fields.Set(cell, "label", Part<TextMeshProUGUI>(cell, "Label"));
            // The Image sits on the same child object as a Button named "Image", and the cell's
            // field points at the Image.
            Fields.Set(cell, "image", Part<Button>(cell, "Image").gameObject.AddComponent<Image>());
            return cell;
        }

        /// <summary>
        /// A button with its background image and a text below it.
        /// </summary>
        public static Button TextButton(Component parent, string name)
        {
            var button = Part<Button>(parent, name);
            // The button's target graphic is its own Image, and the text is a child named "Text".
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            Part<TextMeshProUGUI>(button, "Text");
            return button;
        }

        /// <summary>
        /// The canvas with the screen controller, the loading overlay, the menu and the toast.
        /// </summary>
        private void HoldCanvas()
        {
            var canvas = Prefab<Canvas>("Instantiate/Services/Canvas");
            // The screen controller is a "Screens" child of the canvas; no field points at it.
            Part<ScreenController>(canvas, "Screens");

            var loading = Part<GuiLoading>(canvas, "Loading");
            // GuiLoading's object also carries a CanvasGroup and an Image. Its connection icon
            // sits on the canvas, not under Loading.
            loading.gameObject.AddComponent<CanvasGroup>();
            loading.gameObject.AddComponent<Image>();
            Fields.Set(loading, "progressLabel", Part<TextMeshProUGUI>(loading, "Progress"));
            Fields.Set(loading, "bgLoadingIcon", Part<Image>(canvas, "ConnectionIcon"));

            var menu = Part<GuiMenu>(canvas, "Menu");
            menu.gameObject.AddComponent<Canvas>();
            // The menu item prefab is made under prefabs but not held under any path; only the
            // menu's itemPrefab field refers to it.
            var item = Part<GuiMenuItem>(prefabs, "MenuItem");
            item.gameObject.AddComponent<Button>();
            Fields.Set(item, "background", item.gameObject.AddComponent<Image>());
            Part<TextMeshProUGUI>(item, "Text");
            Fields.Set(menu, "itemPrefab", item);
            Fields.Set(menu, "header", Part<TextMeshProUGUI>(menu, "Header"));
            var logo = Part<Button>(menu, "Logo");
            logo.gameObject.AddComponent<Image>();
            Fields.Set(menu, "logo", logo);
            Fields.Set(menu, "logoCover", Part<Button>(menu, "LogoCover"));
            Fields.Set(menu, "logoCoverBg", Part<Image>(menu, "LogoCoverBackground"));
            var container = Part<RectTransform>(menu, "Container");
            Fields.Set(menu, "container", container);
            Fields.Set(menu, "options", Part<VerticalLayoutGroup>(container, "Options"));

            var toast = Part<Toast>(canvas, "Toast");
            toast.gameObject.AddComponent<CanvasGroup>();
            Fields.Set(toast, "label", Part<TextMeshProUGUI>(toast, "Label"));
            Fields.Set(toast, "button", Part<Button>(toast, "Button"));
            Fields.Set(toast, "warningIcon", Part<Image>(toast, "Warning"));
            // Inactive at start; tests read activeSelf to tell when a toast is showing.
            toast.gameObject.SetActive(false);
        }

        private void HoldDialog()
        {
            var dialog = Prefab<GuiDialog>("Screen/GuiDialog");
            // Each dialog item carries an Image, a Button and a LayoutElement, with a "Label" text
            // child that DialogTests reads.
            var item = Part<GuiDialogItem>(prefabs, "DialogItem");
            item.gameObject.AddComponent<Image>();
            item.gameObject.AddComponent<Button>();
            item.gameObject.AddComponent<LayoutElement>();
            Part<TextMeshProUGUI>(item, "Label");
            Fields.Set(dialog, "itemPrefab", item);
            Fields.Set(dialog, "labelHeader", Part<TextMeshProUGUI>(dialog, "Header"));
            Fields.Set(dialog, "labelSubtitle", Part<TextMeshProUGUI>(dialog, "Subtitle"));
            // Both option containers are stored as their RectTransforms, one holding a horizontal
            // layout and one a vertical layout.
            Fields.Set(dialog, "optionsHorizontal", Part<HorizontalLayoutGroup>(dialog, "Horizontal").GetComponent<RectTransform>());
            Fields.Set(dialog, "optionsVertical", Part<VerticalLayoutGroup>(dialog, "Vertical").GetComponent<RectTransform>());
        }

        /// <summary>
        /// The header of the teacher's screens, with its back, help and feedback buttons.
        /// </summary>
        public static GuiTeacherHeader Header(Component parent)
        {
            // The help and feedback fields get the buttons' Images (targetGraphic) rather than the
            // Buttons.
            var header = Part<GuiTeacherHeader>(parent, "Header");
            Fields.Set(header, "btnBack", TextButton(header, "Back"));
            Fields.Set(header, "labelTitle", Part<TextMeshProUGUI>(header, "Title"));
            Fields.Set(header, "btnEditTitle", TextButton(header, "EditTitle"));
            Fields.Set(header, "labelSubtitle", Part<TextMeshProUGUI>(header, "Subtitle"));
            Fields.Set(header, "btnHelp", TextButton(header, "Help").targetGraphic);
            Fields.Set(header, "btnFeedback", TextButton(header, "Feedback").targetGraphic);
            var feedback = Part<FeedbackBox>(header, "FeedbackBox");
            Fields.Set(feedback, "input", Part<TMP_InputField>(feedback, "Input"));
            Fields.Set(feedback, "btnSend", TextButton(feedback, "Send"));
            Fields.Set(header, "feedbackBox", feedback);
            return header;
        }

        private void HoldBookSelection()
        {
            var selection = Prefab<GuiBookSelection>("Screen/GuiBookSelection");
            Fields.Set(selection, "header", Header(selection));
            Fields.Set(selection, "ddSortBy", Part<TMP_Dropdown>(selection, "SortBy"));
            var table = Part<VerticalLayoutGroup>(selection, "Stories");
            // The paginator sits on the Stories layout object, while its buttons and page label
            // are children of the selection screen.
            var paginator = table.gameObject.AddComponent<Paginator>();
            Fields.Set(paginator, "buttonPrevious", TextButton(selection, "Previous"));
            Fields.Set(paginator, "buttonNext", TextButton(selection, "Next"));
            Fields.Set(paginator, "labelPage", Part<TextMeshProUGUI>(selection, "Page"));
            Fields.Set(selection, "tableStories", table);

            // Held under its own path, to be instantiated for each listed book.
            var item = Prefab<BookItem>("Instantiate/General/BookItem");
            item.gameObject.AddComponent<Button>();
            Fields.Set(item, "background", item.gameObject.AddComponent<Image>());
            var cover = Part<Image>(item, "Cover");
            cover.gameObject.AddComponent<Shadow>();
            Fields.Set(item, "textureCover", cover);
            Fields.Set(item, "labelStoryName", Part<TextMeshProUGUI>(item, "Title"));
            var buttons = Part<HorizontalLayoutGroup>(item, "Buttons");
            Fields.Set(item, "panelButtons", buttons);
            var read = TextButton(buttons, "Read");
            Fields.Set(item, "buttonRead", read);
            Fields.Set(item, "iconRead", Part<Image>(read, "Icon"));
            Fields.Set(item, "buttonContinue", TextButton(buttons, "Continue"));
            Fields.Set(item, "lixNumber", Part<TextMeshProUGUI>(item, "Lix"));
        }

        /// <summary>
        /// The wizard screen, and each kind of its components as its prefab holds it.
        /// </summary>
        private void HoldWizard()
        {
            var wizard = Prefab<GuiWizard.GuiWizard>("Screen/GuiWizard");
            Fields.Set(wizard, "header", Part<TextMeshProUGUI>(wizard, "Header"));
            Fields.Set(wizard, "tabHeaderContainer", Part<RectTransform>(wizard, "Tabs"));
            var tab = Part<TabHeader>(prefabs, "TabHeader");
            Fields.Set(tab, "button", tab.gameObject.AddComponent<Button>());
            Fields.Set(tab, "labelTitle", Part<TextMeshProUGUI>(tab, "Title"));
            Fields.Set(wizard, "tabHeaderPrefab", tab);
            Fields.Set(wizard, "centerArea", Part<RectTransform>(wizard, "Center"));
            Fields.Set(wizard, "leftArea", Part<RectTransform>(wizard, "Left"));
            Fields.Set(wizard, "rightArea", Part<RectTransform>(wizard, "Right"));
            var toggle = Prefab<Toggle>("Instantiate/Wizard/ComponentToggle");
            Part<TextMeshProUGUI>(toggle, "Label");
            // The switch prefab is not held under a path; its option prefab is the toggle
            // component prefab.
            var switchPrefab = Part<GuiWizard.Switch>(prefabs, "Switch");
            Fields.Set(switchPrefab, "optionPrefab", toggle);
            Fields.Set(wizard, "switchPrefab", switchPrefab);
            foreach (var button in new[] { "buttonPrevious", "buttonNext", "buttonComplete", "buttonCancel" })
            {
                Fields.Set(wizard, button, TextButton(wizard, button));
            }
            // Held for the wizard's table texts.
            Prefab<TextMeshProUGUI>("Instantiate/Table/TableTextMedium");

            const string component = "Instantiate/Wizard/Component";
            // Each component path appends the WizComponentType name to
            // "Instantiate/Wizard/Component". Header gives "Instantiate/Wizard/ComponentHeader",
            // and the object is named "ComponentHeader".
            Prefab<TextMeshProUGUI>(component + WizComponentType.Header);
            Prefab<TextMeshProUGUI>(component + WizComponentType.Hint);
            Part<TextMeshProUGUI>(Prefab<Button>(component + WizComponentType.Button), "Label");
            Prefab<TMP_InputField>(component + WizComponentType.Input);
            Prefab<TMP_Dropdown>(component + WizComponentType.Dropdown);
            var spinner = Prefab<Spinner>(component + WizComponentType.Spinner);
            Fields.Set(spinner, "label", Part<TextMeshProUGUI>(spinner, "Label"));
            Fields.Set(spinner, "buttonUp", Part<Button>(spinner, "Up"));
            Fields.Set(spinner, "buttonDown", Part<Button>(spinner, "Down"));
            var search = Prefab<SearchField>(component + WizComponentType.Search);
            Fields.Set(search, "input", Part<TMP_InputField>(search, "Input"));
            Fields.Set(search, "deleteButton", Part<Button>(search, "Delete"));
            // The simple selector is a TableLayoutGroup object with GuiWizSimpleSelector added.
            // Its label and dropdown prefabs sit under prefabs.
            var selector = Prefab<TableLayoutGroup>(component + WizComponentType.SimpleSelector).gameObject.AddComponent<GuiWizSimpleSelector>();
            Fields.Set(selector, "labelPrefab", Part<TextMeshProUGUI>(prefabs, "LabelPrefab"));
            Fields.Set(selector, "dropdownPrefab", Part<TMP_Dropdown>(prefabs, "DropdownPrefab"));
            var table = Prefab<TableViewV2>(component + WizComponentType.BookSelector);
            // Five columns with ids "c0" to "c3", and "valg" for the fifth.
            Fields.Set(table, "columns", Enumerable.Range(0, 5).Select(i => new TableViewColumn { Id = i == 4 ? "valg" : "c" + i }).ToArray());
            // The table's UnityEvents are created here; no serialized data supplies them.
            table.OnHeaderToggleClicked = new UnityEvent<int>();
            table.OnPointerEnterRow = new UnityEvent<int>();
            table.OnPointerExitRow = new UnityEvent<int>();
            table.OnCellClicked = new UnityEvent<int, TableViewColumn>();
            table.OnRowClicked = new UnityEvent<int>();
            table.OnUpdateRows = new UnityEvent();
            Fields.Set(table, "headerRow", Part<RectTransform>(table, "Header"));
            Fields.Set(table, "bodyArea", Part<RectTransform>(table, "Body"));
            Fields.Set(table, "scrollView", Part<ScrollRect>(table, "Scroll"));
            var header = Part<TableViewHeaderCell>(prefabs, "HeaderCell");
            Fields.Set(header, "sortingIndicator", Part<RectTransform>(header, "Sorting"));
            Cell(header);
            Fields.Set(table, "headerCellPrefab", header);
            var row = Part<TableViewRow>(prefabs, "Row");
            Fields.Set(row, "cellPrefab", Cell(Part<TableViewCell>(prefabs, "Cell")));
            Fields.Set(row, "clickableCellPrefab", Cell(Part<TableViewCell>(prefabs, "ClickableCell")));
            Fields.Set(table, "rowPrefab", row);
            // The book selector sits on the table's own object, with its table field pointing at
            // it. Tests reach it through the wizard component tagged "books".
            Fields.Set(table.gameObject.AddComponent<GuiWizBookSelector>(), "table", table);
            Prefab<BookInfoPanel>(component + WizComponentType.BookInfo);
            // The help modes selector is a TableLayoutGroup object with GuiWizHelpModes added.
            Prefab<TableLayoutGroup>(component + WizComponentType.HelpModesSelector).gameObject.AddComponent<GuiWizHelpModes>();
        }

        /// <summary>
        /// The login screen, offering the local form and UniLogin, and the local form.
        /// </summary>
        private void HoldLogin()
        {
            var login = Prefab<GuiLogin>("Screen/GuiLogin");
            Fields.Set(login, "logo", Part<Image>(login, "Logo"));
            Fields.Set(login, "loginArea", Part<RectTransform>(login, "LoginArea"));
            var version = Part<TextMeshProUGUI>(login, "Version");
            // The version label also carries a Button.
            version.gameObject.AddComponent<Button>();
            Fields.Set(login, "versionNumber", version);
            Fields.Set(login, "labelExitHint", Part<TextMeshProUGUI>(login, "ExitHint"));
            Fields.Set(login, "LoginGreeting", Part<TextMeshProUGUI>(login, "Greeting"));
            Fields.Set(login, "exitHint", Part<RectTransform>(login, "ExitHintArea"));
            var method = TextButton(login, "LoginMethod").gameObject.AddComponent<ImageButton>();
            // An ImageButton on a text button, with two named states. dataSources lists the data
            // sources in that same order.
            method.states = new[] { new ImageButton.NamedImage { name = "Local" }, new ImageButton.NamedImage { name = "UniLogin" } };
            Fields.Set(login, "buttonLoginMethod", method);
            Fields.Set(login, "dataSources", new[] { DataSource.Local, DataSource.UniLogin });

            // The local login form, with username, password and login button.
            var local = Prefab<LocalLogin>("Instantiate/Login/Local");
            Fields.Set(local, "inputUsername", Part<TMP_InputField>(local, "Username"));
            Fields.Set(local, "inputPassword", Part<TMP_InputField>(local, "Password"));
            Fields.Set(local, "buttonLogin", TextButton(local, "Login"));
        }

        /// <summary>
        /// The session row with its replay button, and the replay screen with its attention bar
        /// and focus word panel.
        /// </summary>
        private void HoldReplay()
        {
            var row = Prefab<GuiSessionDetailsRow>("Instantiate/Table/SessionDetailsRow");
            // The row's Button is added on its own object; its replay button is a separate child.
            Fields.Set(row, "button", row.gameObject.AddComponent<Button>());
            foreach (var label in new[] { "titleLabel", "notesLabel", "chainLabel" })
            {
                Fields.Set(row, label, Part<TextMeshProUGUI>(row, label));
            }
            Fields.Set(row, "replayButton", TextButton(row, "Replay"));

            var replay = Prefab<GuiReplay>("Screen/GuiReplay");
            Fields.Set(replay, "header", Header(replay));
            var highlights = Part<HighlightControl>(replay, "Highlights");
            Fields.Set(highlights, "btnHighlightPrev", TextButton(highlights, "Previous"));
            Fields.Set(highlights, "btnHighlightNext", TextButton(highlights, "Next"));
            var title = Part<TextMeshProUGUI>(highlights, "Title");
            title.gameObject.AddComponent<Button>();
            Fields.Set(highlights, "highlightTitle", title);
            Fields.Set(replay, "highlightControl", highlights);
            foreach (var button in new[] { "buttonPlay", "buttonBackward", "buttonForward" })
            {
                Fields.Set(replay, button, TextButton(replay, button));
            }
            Fields.Set(replay, "labelTime", Part<TextMeshProUGUI>(replay, "Time"));
            Fields.Set(replay, "gazePoint", Part<RectTransform>(replay, "Gaze"));
            var icons = Part<AttentionIconHandler>(replay, "Attentions");
            // The attention icons' progress bar is a child of the replay screen, not of the icon
            // handler.
            Fields.Set(icons, "progressBar", Part<RectTransform>(replay, "Progress"));
            Fields.Set(replay, "attentionIcons", icons);

            var focusWords = Part<GuiSessionFocusWords>(replay, "FocusWords");
            // Three tables, three headers and three print buttons, named in the same 120, 360 and
            // remaining order.
            foreach (var table in new[] { "table120", "table360", "tableRemaining" })
            {
                Fields.Set(focusWords, table, Part<TableLayoutGroup>(focusWords, table));
            }
            foreach (var header in new[] { "headerTable120", "headerTable360", "headerTableRemaining" })
            {
                Fields.Set(focusWords, header, Part<TextMeshProUGUI>(focusWords, header));
            }
            foreach (var button in new[] { "print120", "print360", "printRemaining" })
            {
                Fields.Set(focusWords, button, Part<Button>(focusWords, button));
            }
            var notes = Part<TextMeshProUGUI>(prefabs, "NotesText");
            notes.gameObject.AddComponent<LayoutElement>();
            Fields.Set(focusWords, "attentionNotesTextPrefab", notes);
            var view = Part<TMP_Dropdown>(focusWords, "View");
            // The view dropdown starts with two options.
            view.options.Add(new TMP_Dropdown.OptionData("frequent"));
            view.options.Add(new TMP_Dropdown.OptionData("long"));
            Fields.Set(focusWords, "viewDropdown", view);
            Fields.Set(replay, "focusWords", focusWords);

            // Made as a child of the replay screen with no field pointing at it.
            Part<AttentionUndoStack>(replay, "Undo");
            Attention(Prefab<GuiAttention>("Instantiate/General/Attention"));
            var group = Prefab<GuiAttentionGroup>("Instantiate/General/AttentionGroup");
            // The group's summary is itself a fully wired attention.
            Fields.Set(group, "summary", Attention(Part<GuiAttention>(group, "Summary")));
            Fields.Set(group, "container", Part<RectTransform>(group, "Container"));
        }

        private static GuiAttention Attention(GuiAttention attention)
        {
            attention.gameObject.AddComponent<Button>();
            Fields.Set(attention, "icon", Part<Image>(attention, "Icon"));
            Fields.Set(attention, "hideButton", Part<Button>(attention, "Hide"));
            // The count label sits under a "Number" child.
            Fields.Set(attention, "countLabel", Part<TextMeshProUGUI>(Part<RectTransform>(attention, "Number"), "Count"));
            return attention;
        }

        /// <summary>
        /// The reading screen's parts as its prefab holds them, made while it is inactive; the
        /// help overlay's button prefab goes under prefabs.
        /// </summary>
        internal static void BookParts(GuiBook book, Component prefabs)
        {
            // Internal and static so a test can build a GuiBook on its own. Fields are set on the
            // given book, and only the help button prefab goes under the given prefabs.
            Fields.Set(book, "pageContainer", Part<RectTransform>(book, "Pages"));
            Fields.Set(book, "scaleContainer", Part<RectTransform>(book, "Scale"));
            Fields.Set(book, "pageNumber", Part<TextMeshProUGUI>(book, "PageNumber"));
            Fields.Set(book, "watermark", Part<TextMeshProUGUI>(book, "Watermark"));
            Fields.Set(book, "ownBackground", Part<Image>(book, "Background"));
            Fields.Set(book, "dismissButton", Part<Button>(book, "Dismiss"));
            foreach (var name in new[] { "buttonPrevPage", "buttonNextPage" })
            {
                // Each page button is a text button with GuiPageButtonSimple added and an "Icon"
                // child.
                var button = TextButton(book, name).gameObject.AddComponent<GuiPageButtonSimple>();
                Fields.Set(button, "icon", Part<Image>(button, "Icon"));
                Fields.Set(book, name, button);
            }
            Fields.Set(book, "alarm", Part<GuiBookAlarm>(book, "Alarm"));
            var help = Part<GuiBookHelp>(book, "Help");
            Fields.Set(help, "helpButtonContainer", Part<RectTransform>(help, "HelpButtons"));
            Fields.Set(help, "dismissButton", Part<Button>(help, "HelpDismiss"));
            Fields.Set(help, "helpButtonPrefab", TextButton(prefabs, "HelpButton"));
            var audio = Part<AudioClipController>(help, "Audio");
            // The audio controller plays through an AudioSource on its own object.
            Fields.Set(audio, "player", audio.gameObject.AddComponent<AudioSource>());
            Fields.Set(help, "audioSource", audio);
            Fields.Set(book, "helpOverlay", help);
        }

        /// <summary>
        /// The reading screen and the parts its pages are made of.
        /// </summary>
        private void HoldBook()
        {
            BookParts(Prefab<GuiBook>("Screen/GuiBook"), prefabs);

            Prefab<PageLoader>("Instantiate/General/PageLoader");
            Prefab<PageLoaderBranching>("Instantiate/General/PageLoaderBranching");
            var page = Prefab<PageBranching>("Instantiate/General/PageBranching");
            // The words layout's pageRoot is its own RectTransform, and the page's relayoutArea
            // points at the same object.
            var words = Part<WordReLayoutGroup>(page, "Words");
            Fields.Set(words, "pageRoot", words.GetComponent<RectTransform>());
            Fields.Set(page, "relayoutArea", words);
            var images = Part<RectTransform>(page, "Image");
            Fields.Set(page, "imageContainer", images);
            Fields.Set(page, "image", Part<Image>(images, "Picture"));
            var leftImages = Part<RectTransform>(page, "LeftImage");
            Fields.Set(page, "leftImageContainer", leftImages);
            Fields.Set(page, "leftImage", Part<Image>(leftImages, "Picture"));
            var label = Prefab<TMP_TextMeasured>("Instantiate/General/BookWord");
            // A font asset is created in code and given a name, since no asset is loaded here.
            label.font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            label.font.name = "Quicksand";
            var word = label.gameObject.AddComponent<Word>();
            // wordButton is a public field set directly; the word's own object carries the Button.
            word.wordButton = word.gameObject.AddComponent<Button>();
            Fields.Set(word, "addButton", Part<Button>(word, "Add"));
            var choice = Prefab<ChoiceButton>("Instantiate/General/ChoiceButton");
            choice.targetGraphic = choice.gameObject.AddComponent<Image>();
            // Colours for chosen and disabled choice buttons.
            Fields.Set(choice, "chosenColor", Color.red);
            Fields.Set(choice, "disabledColor", Color.gray);
        }

        #endregion

        /// <summary>
        /// The server on a local HTTP listener: each path answers with what its handler returns
        /// for the request body (JSON); other paths answer 404. The paths asked are kept in order.
        /// </summary>
        internal class LocalServer : IDisposable
        {
            /// <summary>
            /// The key that signs tokens here, also given to the program as its client secret.
            /// </summary>
            public const string Secret = "client-secret";

            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Concurrent because On runs on the test thread while Answer reads the handlers on the
            /// listener's threads.
            /// </summary>
            private readonly ConcurrentDictionary<string, Func<string, object>> handlers = new ConcurrentDictionary<string, Func<string, object>>();

            public string Url { get; }

            /// <summary>
            /// Request paths in the order they arrived, trimmed as Answer trims them.
            /// </summary>
            public ConcurrentQueue<string> Asked { get; } = new ConcurrentQueue<string>();

            public LocalServer()
            {
                // Binding port 0 on loopback lets the OS pick a free port. The probe is stopped
                // and that port is used for the HTTP listener.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://localhost:{port}";
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                // One pending accept; each Answer starts the next one before handling its request,
                // so requests keep being accepted.
                listener.BeginGetContext(Answer, null);
            }

            /// <summary>
            /// Answers the path (without the leading slash) with the handler's result: a string or
            /// bytes as they are, anything else as JSON.
            /// </summary>
            public void On(string path, Func<string, object> handler)
            {
                // A later call for the same path replaces the handler, as the profile test does
                // for api/v1/book.
                handlers[path] = handler;
            }

            /// <summary>
            /// A reply with another status than 200.
            /// </summary>
            public class Status
            {
                public int Code { get; set; }
                public object Body { get; set; }
            }

            /// <summary>
            /// A token for the user id, as the auth server gives it.
            /// </summary>
            public static object Token(long userId)
            {
                // Expires one hour ahead. It is returned as a dictionary, so Answer sends it as
                // JSON in the auth response's shape.
                var claims = new Dictionary<string, object> { { "id", userId }, { "exp", DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds() } };
                var jwt = new JWT.JwtEncoder(new JWT.Algorithms.HMACSHA256Algorithm(), new JWT.Serializers.JsonNetSerializer(), new JWT.JwtBase64UrlEncoder()).Encode(claims, Secret);
                return new Dictionary<string, object> { { "access_token", jwt }, { "expires_in", 3600 }, { "token_type", "Bearer" } };
            }

            private void Answer(IAsyncResult result)
            {
                HttpListenerContext context;
                try
                {
                    // Once Dispose has closed the listener, EndGetContext throws and the exception
                    // ends the accept chain.
                    context = listener.EndGetContext(result);
                    listener.BeginGetContext(Answer, null);
                }
                catch (Exception)
                {
                    return;
                }
                // AbsolutePath holds no query, and both slashes are trimmed: "/api/v1/book/"
                // becomes "api/v1/book".
                var path = context.Request.Url.AbsolutePath.Trim('/');
                Asked.Enqueue(path);
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
                // A path with no handler and a handler returning null both answer 404.
                var reply = handlers.TryGetValue(path, out var handler) ? handler(body) : null;
                // A Status gives its own code; any other non-null reply gives 200.
                context.Response.StatusCode = reply == null ? 404 : (reply as Status)?.Code ?? 200;
                // The Status body is unwrapped and may be null, which serializes as JSON null.
                reply = reply is Status status ? status.Body : reply;
                // Serialized every time, even when the reply is a string or bytes;
                // TypeNameHandling.Auto may add type names where a runtime type differs from its
                // declared type.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(reply, new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto });
                // Bytes go out raw and a string goes out as its UTF-8 text, so "9" arrives as 9
                // rather than as a quoted JSON string. Anything else goes out as its JSON.
                var bytes = reply as byte[] ?? Encoding.UTF8.GetBytes(reply as string ?? json);
                // The content type matches the choice made on the line before.
                context.Response.ContentType = reply is byte[] ? "application/octet-stream" : "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }

            public void Dispose()
            {
                // Closing ends the pending accept, which Answer catches.
                listener.Close();
            }
        }
    }
}

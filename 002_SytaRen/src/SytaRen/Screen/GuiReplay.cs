using System;
using System.Collections.Generic;
using System.Linq;
using Books;
using SytaRen.AttentionPatterns;
using SytaRen.Books;
using SytaRen.Extensions;
using SytaRen.Loading;
using SytaRen.TransferModel.Extensions;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.Session;
using SytaRen.Web;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen
{
    /// <summary>
    /// Plays a recorded reading session back: the book, pushed below as a subscreen in replay
    /// mode, turns its pages as the reader did, and a point shows where the reader looked. The
    /// session is loaded first unless it is given. Play starts at the given attention, else at
    /// the first highlight, else at the start; the highlights can be stepped through. The choices
    /// show as made by then, the session's attentions of the toggled types lie on the progress
    /// bar, and the focus word panel lists the session's focus words. An attention hidden from
    /// the bar, or brought back by undo, is saved.
    /// </summary>
    public class GuiReplay : GuiScreen, IInitializable<GuiReplay.ReplayArguments>, IAsyncInitialization
    {
        private const float SKIP_SECONDS = 5f;
        private const float GAZE_WINDOW = 0.1f;

        /// <summary>
        /// The session to replay and where to look in it.
        /// </summary>
        public class ReplayArguments
        {
            /// <summary>
            /// A moment of the session to go to, under a title.
            /// </summary>
            public class Highlight
            {
                public Func<ISessionData, float> TimeSelector { get; set; }
                public string Title { get; set; }
            }

            public ReplayArguments(long sessionId)
            {
                SessionId = sessionId;
            }

            public long SessionId { get; private set; }

            /// <summary>
            /// The session when already loaded; null loads it by id.
            /// </summary>
            public SessionData Data { get; set; }

            /// <summary>
            /// The attention to start at, or null.
            /// </summary>
            public Attention StartObject { get; set; }

            /// <summary>
            /// The attention types to show.
            /// </summary>
            public List<long> ToggledAttentions { get; } = new List<long>();

            public List<Highlight> Highlights { get; } = new List<Highlight>();

            /// <summary>
            /// A highlight of the word at the time it was read.
            /// </summary>
            public void AddHighlight(string word, float startTime, int wordIndex)
            {
                Highlights.Add(new Highlight { TimeSelector = d => startTime, Title = $"{word} ({wordIndex + 1})" });
            }
        }

        [SerializeField]
        private GuiTeacherHeader header = null;
        [SerializeField]
        private HighlightControl highlightControl = null;
        [SerializeField]
        private Button buttonPlay = null;
        [SerializeField]
        private Button buttonBackward = null;
        [SerializeField]
        private Button buttonForward = null;
        [SerializeField]
        private TMP_Text labelTime = null;
        [SerializeField]
        private RectTransform gazePoint = null;
        [SerializeField]
        private AttentionIconHandler attentionIcons = null;
        [SerializeField]
        private GuiSessionFocusWords focusWords = null;

        [Inject]
        public ServerImageResolver.Factory ImageResolverFactory { private get; set; }
        [Inject]
        public IServerAPI Server { private get; set; }

        private ReplayArguments args = null;
        private GuiBook book = null;
        private ReplayChoiceResolver choiceResolver = null;
        private float time = 0f;
        private bool playing = false;

        private SessionData Data
        {
            get { return args.Data; }
        }

        private void Awake()
        {
            EventManager.SubscribeTo<Attention>(global::EventManager.Event.OnAttentionChanged, OnAttentionChanged);
            EventManager.SubscribeTo(global::EventManager.Event.OnAttentionPatternChange, OnAttentionPatternChange);
            EventManager.SubscribeTo<ResolvedAttention>(global::EventManager.Event.OnAttentionUndoHide, OnAttentionUndoHide);
        }

        private void Start()
        {
            buttonPlay.onClick.AddListener(() => playing = !playing);
            buttonBackward.onClick.AddListener(() => SetTime(time - SKIP_SECONDS));
            buttonForward.onClick.AddListener(() => SetTime(time + SKIP_SECONDS));
        }

        private void Update()
        {
            if (playing)
            {
                SetTime(time + Time.deltaTime);
                if (time >= Data.LengthSeconds)
                {
                    playing = false;
                }
            }
        }

        public void Initialize(ReplayArguments args)
        {
            this.args = args;
        }

        public void AddAsyncJobs(LoadingTask loadAsync, out bool loadBeforeShow)
        {
            if (args.Data == null)
            {
                loadAsync.AddJob("GetSessionData", t => t.Server.GetSessionData(args.SessionId, false,
                    (r, s) => t.MarkJobSuccess("data", r), (e, s) => t.MarkJobFailed()));
            }
            loadBeforeShow = true;
        }

        public void ProcessResult(LoadingCarry carry)
        {
            if (carry.ContainsKey("data"))
            {
                args.Data = carry.GetValue<SessionData>("data");
            }
        }

        public override IEnumerable<Type> RequiredSubscreens()
        {
            return new[] { typeof(GuiBook) };
        }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            base.Show(reset, refresh, subscreens);
            // Given while the screen is still hidden, as the panel builds its lists when it shows.
            focusWords.SetSession(Data, new[] { Data.Info.User });
            gameObject.SetActive(true);
            header.SetTitle(Data.Info?.Book?.Metadata?.Title);
            header.EnableBack(Controller);
            if (reset)
            {
                book = subscreens.OfType<GuiBook>().First();
                // The choices are shown as they were made, at the time played.
                choiceResolver = new ReplayChoiceResolver(Data.Events.Select(MakeChoiceReplayEvent.Create).Where(e => e != null).ToList());
                book.Initialize(new GuiBook.BookStartArgs
                {
                    BookInfo = Data.Info.Book,
                    BookLayout = Data.GetBookLayout(0f),
                    ImageResolver = ImageResolverFactory.Create(Data.Info.Book, Data.GetBookLayout(0f)),
                    ChoiceResolver = choiceResolver,
                    DisplayMode = GuiBook.DisplayMode.Replay,
                    ReadingSettings = Data.Info.ReadingSettings ?? new ReadingSettings(),
                    StartPage = Data.Info.FirstPage
                });

                attentionIcons.RemoveAttentions();
                Data.GetResolvedAttentions().ForEach(a => attentionIcons.AddAttention(a, GoToAttention));
                attentionIcons.ReflectAttentionTypeToggle(args.ToggledAttentions);

                if (args.Highlights.Count > 0)
                {
                    highlightControl.Show(args.Highlights, Data, SetTime);
                }
                else
                {
                    highlightControl.Hide();
                }
                playing = false;
                SetTime(GetStartTime());
            }
            return 0f;
        }

        public override float Hide(bool immediately)
        {
            base.Hide(immediately);
            playing = false;
            gameObject.SetActive(false);
            return 0f;
        }

        public override string GetScreenNameKey()
        {
            return "screen.replay";
        }

        public override GuiMenu.MenuOption[] GetMenuOptions()
        {
            return new[] { GuiMenu.MenuOption.Logout, GuiMenu.MenuOption.Exit };
        }

        public override void CollectCustomData(DataCollector data)
        {
            base.CollectCustomData(data);
            data["SessionId"] = args?.SessionId;
            data["ReplayTime"] = time;
        }

        private float GetStartTime()
        {
            if (args.StartObject != null)
            {
                ResolvedAttention start = Data.GetResolvedAttentions().FirstOrDefault(a => a.Attention.Equals(args.StartObject));
                if (start != null)
                {
                    return start.GetStartTime();
                }
            }
            return args.Highlights.Count > 0 ? args.Highlights[0].TimeSelector(Data) : 0f;
        }

        private void GoToAttention(ResolvedAttention attention)
        {
            SetTime(attention.GetStartTime());
        }

        /// <summary>
        /// A hidden or restored attention is saved with the session.
        /// </summary>
        private void OnAttentionChanged(MonoBehaviour sender, Attention attention)
        {
            Server.SaveAttention(attention, null);
        }

        /// <summary>
        /// The bar is laid out again, grouping only the attentions still shown.
        /// </summary>
        private void OnAttentionPatternChange()
        {
            attentionIcons.ReflectAttentionTypeToggle(args.ToggledAttentions);
        }

        /// <summary>
        /// An attention hidden by mistake comes back on the bar, undoing what hiding it did.
        /// </summary>
        private void OnAttentionUndoHide(MonoBehaviour sender, ResolvedAttention attention)
        {
            attention.Attention.Hidden = false;
            EventManager.TriggerEvent(global::EventManager.Event.OnAttentionChanged, this, attention.Attention);
            attentionIcons.AddAttention(attention, GoToAttention);
            EventManager.TriggerEvent(global::EventManager.Event.OnAttentionPatternChange);
        }

        /// <summary>
        /// Shows the session as it was at the time: the page then read and the gaze then.
        /// </summary>
        private void SetTime(float seconds)
        {
            time = Mathf.Clamp(seconds, 0f, Data.LengthSeconds);
            int total = Mathf.RoundToInt(time);
            labelTime.SetTextSafe($"{total / 60}:{total % 60:00}");
            choiceResolver.SetRelativeTime(time);

            SessionData.SessionEvent pageChange = Data.GetPreviousPageChange(time);
            if (pageChange != null && pageChange.GetValueInt() != book.GetPage())
            {
                book.SetPage(pageChange.GetValueInt());
            }

            SessionData.ScanpathPoint gaze = Data.GetScanpathBetween(time - GAZE_WINDOW, time).LastOrDefault();
            gazePoint.gameObject.SetActive(gaze != null);
            if (gaze != null)
            {
                // Recorded in screen pixels from the bottom left; the session holds no screen size,
                // so the screen of the replay stands for the one it was read on.
                gazePoint.anchoredPosition = new Vector2(gaze.XRaw / UnityEngine.Screen.width * Controller.GuiSize.x, gaze.YRaw / UnityEngine.Screen.height * Controller.GuiSize.y);
            }
        }
    }
}

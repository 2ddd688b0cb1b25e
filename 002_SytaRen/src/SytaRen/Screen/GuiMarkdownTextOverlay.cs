/*
 * Shows markdown text as an overlay screen, either in a centred view or in a floating box placed
 * beside a given rectangle. Initialize receives the Settings but shows nothing until MarkdownText
 * is set. When only a key is given, AddAsyncJobs queues a server fetch, and ProcessResult writes
 * the fetched text back into the settings and calls Initialize again. Show and Hide fade the whole
 * overlay and, when a hide point is set, scale and move the centred view out of and back into that
 * point. A click on the overlay raises the back event once per initialization.
 */
using System.Collections.Generic;
using DG.Tweening;
using SytaRen.DI.Factories;
using SytaRen.Extensions;
using SytaRen.Loading;
using SytaRen.Screen.Transition;
using SytaRen.Services;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen {
    public class GuiMarkdownTextOverlay : GuiScreen, IInitializable<GuiMarkdownTextOverlay.Settings>, IAsyncInitialization {

        private const float FADE_IN_DUR = 0.5f;
        private const float FADE_OUT_DUR = 0.5f;

        [SerializeField]
        private Image background = null;
        [SerializeField]
        private MarkdownView globalView = null;
        [SerializeField]
        private MarkdownView floatingView = null;

        /// <summary>
        /// Options for one display. The defaults are a fully transparent white background, a white
        /// box and no hide point; a negative BoxAnchor component tells SetBoxPosition to choose
        /// that axis's anchor itself.
        /// </summary>
        public class Settings {
            public string MarkdownText { get; set; }
            public string MarkdownTextKey { get; set; }
            public bool IsDynamic { get; set; }
            public Color BackgroundColor { get; set; }
            public Color BoxColor { get; set; }
            /// <summary>
            /// When set, the text goes into the floating view placed next to this rectangle;
            /// otherwise the centred view is used.
            /// </summary>
            public Rect? SetBoxNear { get; set; }
            public Vector2 BoxAnchor { get; set; }
            /// <summary>
            /// Screen point that the centred view grows from and shrinks into; null skips those
            /// tweens.
            /// </summary>
            public Vector2? HidePoint { get; set; }
            public Settings() {
                this.BackgroundColor = Color.white.WithAlpha(0f);
                this.BoxColor = Color.white;
                this.IsDynamic = false;
                this.BoxAnchor = new Vector2(-1f, -1f);
                this.HidePoint = null;
            }
        }

        private Settings settings = null;
        /// <summary>
        /// Blocks further back events after the first click until Initialize resets it.
        /// </summary>
        private bool backClicked = false;

        [Inject]
        public Configuration Configuration { private get; set; }


        #region ------------------- IGuiScreen -------------------
        
        private void Start() {
            this.SecureComponent<Button>().onClick.AddListener(OnBackClicked);
        }
        
        private void OnBackClicked() {
            if (!backClicked) {
                backClicked = true;
                EventManager.TriggerEvent(global::EventManager.Event.OnBack, this, false);
            }
        }

        private void Update() {
        }

        public override string GetScreenNameKey() {
            return "screen.markdown";
        }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens) {
            // Without reset the overlay simply reappears. With reset, Initialize must already have
            // stored settings because HidePoint is read; both paths report the fade-in duration.
            if (!reset) {
                gameObject.SetActive(true);
            } else {
                this.DOFadeIn(FADE_IN_DUR);
                if (settings.HidePoint != null) {
                    // Starts the centred view at zero scale on the hide point and tweens it to
                    // full size at the centre over the fade time.
                    globalView.GetComponent<RectTransform>().localScale = Vector3.zero;
                    globalView.GetComponent<RectTransform>().localPosition = GetHidePointRelativeCoordinates();
                    globalView.GetComponent<RectTransform>().DOScale(1, FADE_IN_DUR)
                        .SetEase(Ease.OutQuart);
                    globalView.GetComponent<RectTransform>().DOAnchorPos(Vector2.zero, FADE_IN_DUR)
                        .SetEase(Ease.OutQuart);
                } else {
                    globalView.GetComponent<RectTransform>().localScale = Vector3.one;
                    globalView.GetComponent<RectTransform>().localPosition = Vector3.zero;
                }
            }
            return FADE_IN_DUR;
        }

        public override float Hide(bool immediately) {
            if (immediately) {
                gameObject.SetActive(false);
                return 0f;
            } else {
                // Shrinks the centred view back onto the hide point while the overlay fades out.
                this.DOFadeOut(FADE_OUT_DUR);
                if (settings.HidePoint != null) {
                    globalView.GetComponent<RectTransform>().DOScale(0, FADE_IN_DUR)
                        .SetEase(Ease.OutQuart);
                    globalView.GetComponent<RectTransform>().DOAnchorPos(GetHidePointRelativeCoordinates(), FADE_IN_DUR)
                        .SetEase(Ease.OutQuart);
                }
                return FADE_OUT_DUR;
            }
        }

        public override bool IsOverlay() {
            return true;
        }

        #endregion ------------------- IGuiScreen -------------------

        #region ------------------- IInitializable<Settings> -------------------
        
        public void Initialize(Settings settings) {
            // Stored even without text, so the async jobs and ProcessResult can read the key and
            // options later.
            this.settings = settings;
            if (settings.MarkdownText == null) {
                return;
            }

            gameObject.SetActive(true);
            backClicked = false;
            // A box rectangle selects the floating view; otherwise the centred view is used.
            var view = settings.SetBoxNear.HasValue ? floatingView : globalView;
            // The setup runs at the start of the next update frame.
            this.StartNextFrame(() => {
                SetText(view, settings.MarkdownText);
                SetColors(view, settings.BackgroundColor, settings.BoxColor);
                DelayedSetup(view);
            });
        }

        public void AddAsyncJobs(LoadingTask loadAsync, out bool loadBeforeShow) {
            // Requests that loading finish before the overlay is shown.
            loadBeforeShow = true;
            // Dynamic assets are requested with the two-letter language code and static ones with
            // the full culture. Both store the text under "md", which ProcessResult reads; a
            // failure logs a warning and marks the job failed.
            if (settings.IsDynamic) {
                var langCode = Configuration.LANGUAGE_CULTURE.TwoLetterISOLanguageName;
                loadAsync.AddJob("GetServerDynamicTextAsset",
                    t => t.Server.GetDynamicTextAsset(settings.MarkdownTextKey, langCode,
                        (r, s) => t.MarkJobComplete<string>("md", r, s),
                        (e, s) => {
                            Debug.LogWarningFormat("Unable to get Server TextAsset dynamic={0} lang={1}", settings.MarkdownTextKey, langCode);
                            t.MarkJobFailed();
                        }));
            } else {
                loadAsync.AddJob("GetServerTextAsset",
                        t => t.Server.GetTextAsset(settings.MarkdownTextKey, Configuration.LANGUAGE_CULTURE,
                            (r, s) => t.MarkJobComplete<string>("md", r, s),
                            (e, s) => {
                                Debug.LogWarningFormat("Unable to get Server TextAsset key={0} lang={1}", settings.MarkdownTextKey, Configuration.LANGUAGE);
                                t.MarkJobFailed();
                            }));
            }
        }

        public void ProcessResult(LoadingCarry carry) {
            string md = carry.GetValue<string>("md");
            // A missing result leaves the text unset, so Initialize is not rerun and nothing is
            // displayed.
            if (md != null) {
                settings.MarkdownText = md;
                this.Initialize(settings);
            }
        }

        private Vector2 GetHidePointRelativeCoordinates()
        {
            // Turns a screen-pixel point into an offset from the screen centre, e.g. on a
            // 1920×1080 screen the point (1700, 100) becomes (740, -440).
            return settings.HidePoint.Value - new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height) / 2;
        }
        #endregion ------------------- IInitializable<Settings> -------------------

        #region ------------------- Private -------------------

        /// <summary>
        /// Activates only the chosen view, then positions it.
        /// </summary>
        private void DelayedSetup(MarkdownView view) {
            floatingView.gameObject.SetActive(view == floatingView);
            globalView.gameObject.SetActive(view == globalView);
            SetBoxPosition(view, settings);
        }

        private void SetBoxPosition(MarkdownView view, Settings settings) {
            // Only floating boxes are moved. The pivot equals the anchor, so the box lines up with
            // the rectangle's left or right edge and its upper or lower edge.
            if (settings.SetBoxNear != null) {
                RectTransform rect = view.GetLayout();
                Rect box = settings.SetBoxNear.Value;
                
                // Height is the layout's preferred height for the current text; width is the
                // rect's size delta.
                float height = LayoutUtility.GetPreferredHeight(rect);
                float width = rect.sizeDelta.x;

                // For an automatic x, 0 is chosen when the box fits within the screen starting at
                // box.xMin, else 1. For y, 1 is chosen when box.yMin exceeds the height, else 0.
                // Example: screen width 1920, rectangle x 1700–1800 and y 300–350, view 400 by
                // 200: 2100 > 1920 gives anchorX 1, so posX is 1800; 300 > 200 gives anchorY 1, so
                // posY is 300.
                float anchorX = settings.BoxAnchor.x >= 0 ? settings.BoxAnchor.x : ((box.xMin + width < UnityEngine.Screen.width) ? 0 : 1);
                float anchorY = settings.BoxAnchor.y >= 0 ? settings.BoxAnchor.y : ((box.yMin > height) ? 1 : 0);

                float posX = Mathf.Lerp(box.xMin, box.xMax, anchorX);
                float posY = Mathf.Lerp(box.yMax, box.yMin, anchorY);

                rect.pivot = new Vector2(anchorX, anchorY);
                rect.position = new Vector2(posX, posY);
            }
        }

        private void SetText(MarkdownView view, string markdown) {
            view.SetText(markdown);
        }

        private void SetColors(MarkdownView view, Color backgroundColor, Color boxColor) {
            // The background colour fills the whole overlay, while the box colour applies only to
            // the chosen view.
            background.color = backgroundColor;
            view.SetBoxColor(boxColor);
        }

        #endregion ------------------- Private -------------------
    }
}

using SytaRen.EyeTracking;
using UnityEngine;
using Zenject;

namespace SytaRen.Screen
{
    /// <summary>
    /// The warning over the book that the eye tracker has lost the reader's eyes. While a book is
    /// read it appears once no eye has been seen for a while, and goes as soon as one is seen
    /// again; page turning waits while it shows.
    /// </summary>
    public class GuiHeadbox : MonoBehaviour
    {
        [SerializeField]
        private GameObject content = null;
        [SerializeField]
        private float secondsWithoutEyes = 2f;

        [Inject]
        public EventManager EventManager { private get; set; }

        [Inject]
        public GazeHandler GazeHandler { private get; set; }

        private bool canAppear = false;
        private bool showing = false;
        private float lastEyesTime = 0f;

        /// <summary>
        /// Whether the warning may appear at all; turning it off hides it.
        /// </summary>
        public bool CanAppear
        {
            get { return canAppear; }
            set
            {
                canAppear = value;
                lastEyesTime = Time.time;
                if (!value)
                {
                    SetShowing(false);
                }
            }
        }

        private void Start()
        {
            EventManager.SubscribeTo(global::EventManager.Event.OnBeginBook, () => CanAppear = true);
            EventManager.SubscribeTo(global::EventManager.Event.OnSessionEndOfBook, () => CanAppear = false);
            EventManager.SubscribeTo(global::EventManager.Event.OnSessionTerminated, () => CanAppear = false);
            GazeHandler.OnEyesReceived += OnEyesReceived;
            SetShowing(false);
        }

        private void OnDestroy()
        {
            if (GazeHandler != null)
            {
                GazeHandler.OnEyesReceived -= OnEyesReceived;
            }
        }

        private void Update()
        {
            if (canAppear && !showing && Time.time - lastEyesTime > secondsWithoutEyes)
            {
                SetShowing(true);
            }
        }

        public bool IsShowing()
        {
            return showing;
        }

        private void OnEyesReceived(Eye? left, Eye? right)
        {
            if (left == null && right == null)
            {
                return;
            }
            lastEyesTime = Time.time;
            SetShowing(false);
        }

        private void SetShowing(bool show)
        {
            showing = show;
            content.SetActive(show);
        }
    }
}

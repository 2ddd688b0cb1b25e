using System;
using System.Collections.Generic;
using DG.Tweening;
using SmartLocalization;
using SytaRen.Extensions;
using SytaRen.EyeTracking;
using SytaRen.Services;
using SytaRen.TransferModel.Session;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen
{
    /// <summary>
    /// Calibrates the eye tracker: the start button hands this screen, as listener, to the
    /// tracker's calibration controller, and the screen draws what the controller reports: a
    /// point that moves to each calibration position and shrinks while it is sampled, then the
    /// result, which the gaze handler keeps for the sessions to come. While the tracker is lost, no
    /// calibration can be started.
    /// </summary>
    public class GuiCalibration : GuiScreen, ICalibrationListener
    {
        private const float SAMPLE_SCALE = 0.3f;
        private const float SAMPLE_TIME = 0.5f;

        [SerializeField]
        private RectTransform point = null;
        [SerializeField]
        private Button buttonStart = null;
        [SerializeField]
        private Button buttonDone = null;
        [SerializeField]
        private TMP_Text labelInfo = null;
        [SerializeField]
        private GameObject resultPanel = null;
        [SerializeField]
        private TMP_Text labelResult = null;
        [SerializeField]
        private Image[] stars = new Image[0];

        [Inject]
        public GazeHandler GazeHandler { private get; set; }

        [Inject]
        public Configuration Configuration { private get; set; }

        private ICalibrationController controller = null;

        private void Awake()
        {
            // Positions are set from the bottom-left corner of the screen.
            point.anchorMin = Vector2.zero;
            point.anchorMax = Vector2.zero;
        }

        private void Start()
        {
            buttonStart.onClick.AddListener(StartCalibration);
            buttonDone.onClick.AddListener(() => EventManager.TriggerEvent(global::EventManager.Event.OnBack));
            EventManager.SubscribeTo(global::EventManager.Event.OnTrackerConnectionLost, () => SetTrackerLost(true));
            EventManager.SubscribeTo(global::EventManager.Event.OnTrackerConnectionRestored, () => SetTrackerLost(false));
        }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            base.Show(reset, refresh, subscreens);
            gameObject.SetActive(true);
            if (reset && (controller == null || !controller.IsCalibrating))
            {
                ShowStart();
            }
            return 0f;
        }

        public override float Hide(bool immediately)
        {
            base.Hide(immediately);
            gameObject.SetActive(false);
            return 0f;
        }

        public override string GetScreenNameKey()
        {
            return "screen.calibration";
        }

        public override Selectable GetFirstSelectable()
        {
            return buttonStart;
        }

        private void StartCalibration()
        {
            controller = GazeHandler.GetEyeTracker()?.GetCalibrationController();
            if (controller == null || !controller.StartCalibration(Configuration.CALIBRATION_POINTS, this))
            {
                labelInfo.SetTextSafe(LanguageManager.Instance.GetTextValue("calibration.failed"));
            }
        }

        private void ShowStart()
        {
            point.gameObject.SetActive(false);
            resultPanel.SetActive(false);
            buttonStart.gameObject.SetActive(true);
            buttonDone.gameObject.SetActive(true);
            labelInfo.gameObject.SetActive(true);
            labelInfo.SetTextSafe(LanguageManager.Instance.GetTextValue("calibration.info"));
        }

        private void SetTrackerLost(bool lost)
        {
            buttonStart.interactable = !lost;
            labelInfo.SetTextSafe(LanguageManager.Instance.GetTextValue(lost ? "calibration.trackerlost" : "calibration.info"));
        }

        /// <summary>
        /// Calibration positions run from 0 to 1 from the top-left corner of the screen.
        /// </summary>
        private Vector2 ToGuiPosition(Vector2 position)
        {
            return new Vector2(position.x * Controller.GuiSize.x, (1f - position.y) * Controller.GuiSize.y);
        }

        public void OnCalibrationStarted()
        {
            buttonStart.gameObject.SetActive(false);
            buttonDone.gameObject.SetActive(false);
            labelInfo.gameObject.SetActive(false);
            resultPanel.SetActive(false);
            point.localScale = Vector3.one;
            point.gameObject.SetActive(true);
        }

        /// <summary>
        /// The point is shown again here, as every round, a retry too, ends hiding it.
        /// </summary>
        public void OnCalibrationPointMoving(Vector2 destination, float movingTime)
        {
            point.gameObject.SetActive(true);
            point.localScale = Vector3.one;
            point.DOAnchorPos(ToGuiPosition(destination), movingTime).SetEase(Ease.InOutCubic);
        }

        public void OnCalibrationSampleStart(Vector2 screenPos, int index, Action onDone)
        {
            point.anchoredPosition = ToGuiPosition(screenPos);
            point.DOScale(SAMPLE_SCALE, SAMPLE_TIME).OnComplete(() => onDone?.Invoke());
        }

        public void OnCalibrationSampleEnd(int index)
        {
            point.localScale = Vector3.one;
        }

        public void OnCalibrationEnd()
        {
            point.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the result with its stars; without a result (a controller that computes none)
        /// the calibration just ends. Either way it can be run again or left.
        /// </summary>
        public void OnCalibrationResult(CalibrationResult result)
        {
            buttonStart.gameObject.SetActive(true);
            buttonDone.gameObject.SetActive(true);
            resultPanel.SetActive(result != null);
            if (result == null)
            {
                return;
            }
            GazeHandler.CalibrationResult = result;
            labelResult.SetTextSafe(LanguageManager.Instance.GetTextValue(result.WasSuccess ? "calibration.success" : "calibration.failed"));
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].gameObject.SetActive(i < result.Stars);
            }
        }
    }
}

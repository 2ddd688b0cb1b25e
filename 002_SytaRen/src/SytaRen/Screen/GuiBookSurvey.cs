/*
 * Shows one generated survey question after a book session, records the answer on the session
 * data, sends it to the server and then moves on to the book result screen. Initialize stores the
 * SessionData, Start builds the question and its icon buttons, and Show marks when the question
 * becomes visible so that the answer time can be measured.
 */
using DG.Tweening;
using TMPro;
using SytaRen.Extensions;
using SytaRen.Screen.Transition;
using SytaRen.TransferModel.Session;
using SytaRen.Web;
using Zenject;
using SytaRen.Screen.Controller;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Screen {

	public class GuiBookSurvey : GuiScreen, IInitializable<SessionData> {

		#region Unity Inspector Exposed Variables

		[SerializeField] private TMP_Text questionLabel = null;
		[SerializeField] private LayoutGroup optionsLayout = null;
		[SerializeField] private Image answerPrefab = null;

		#endregion // Unity Inspector Exposed Variables

		#region Private Fields

		private SessionSurvey chosenSurvey = null;

		private SessionData data = null;
		private DateTime showTime = DateTime.MinValue;

		#endregion  // Private Fields

		public static ScreenTransition TransitionBookResult(SessionData data) {
			// Rebuilds the stack down to book selection, pops that screen as well, then pushes the
			// result screen with the session data.
			return ScreenTransition.CreateCustomTransition<GuiBookResult>(c => {
				c.ResetScreenStackTo<GuiBookSelection>(false, false, false);
				c.PopScreen(false);
				c.PushScreen<GuiBookResult, SessionData>(data);
			});
		}

		#region Injected Dependencies

		[Inject] public IServerAPI Server { private get; set; }

		#endregion // Injected Dependencies
		
		private void Start()
		{
			chosenSurvey = SessionSurvey.GenerateSurvey(2);
			questionLabel.text = LanguageManager.Instance.GetTextValue(chosenSurvey.QuestionKey);
			GenerateAnswerOptions(chosenSurvey.Answer);
		}
		
		private void Update() {}
		
		public override GuiMenu.MenuOption[] GetMenuOptions() {
			return new[] {
				GuiMenu.MenuOption.Logout,
				GuiMenu.MenuOption.Exit,
			};
		}

		public override string GetScreenNameKey() {
			return "screen.bookquestions";
		}
		
		public override float Hide(bool immediately) {
			// A non-immediate hide fades out and reports the one-second fade as its duration.
			if(!immediately) {
				this.DOFadeOut(1f);
				return 1f;
			}
			gameObject.SetActive(false);
			return 0f;
		}

		public override bool IsOverlay() {
			return false;
		}
		
		public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens) {
			gameObject.SetActive(true);
			const float resetFadeDuration = 1f;
			
			if(reset) {
				this.DOFadeIn(resetFadeDuration);
			}
			// Viewing time starts after the fade, even when reset is false: shown at t and
			// answered at t+4 s gives 3 s.
			this.showTime = DateTime.Now.AddSeconds(resetFadeDuration);
			return resetFadeDuration;
		}

		public void Initialize(SessionData data) {
			this.data = data;
		}

		private void GenerateAnswerOptions(SessionSurvey.AnswerType answer) {
			// Existing option buttons are removed before new ones are built.
			optionsLayout.transform.Clear(false);
			int i = 0;
			foreach(string icon in chosenSurvey.GetAnswerIcons()) {
				// Copy so that each button's listener keeps its own option index instead of the
				// shared loop counter.
				int finalI = i;
				Image imageOption = Instantiate(answerPrefab);
				imageOption.name = $"Option {finalI}";
				imageOption.transform.SetParent(optionsLayout.transform, false);
				imageOption.SetSprite($"Sprites/{icon}");
				
				Button test = imageOption.GetComponent<Button>();
				test.onClick.AddListener(() => this.QuestionAnswered(finalI));
				
				i++;
			}
		}

		private void QuestionAnswered(int index) {
			
			var timeViewed = (float) (DateTime.Now - this.showTime).TotalSeconds;

			SurveyAnswer answeredQuestion = data.AddSurveyAnswer(chosenSurvey.Id, questionLabel.text, chosenSurvey.AnswerIndexToObject(index),
				timeViewed);

			// Only a non-null answer is sent, but the transition to the result screen happens
			// either way.
			if(answeredQuestion != null) {
				Server.SetSurveyAnswer(answeredQuestion);
			}
			
			EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, TransitionBookResult(data));
		}

	}

}

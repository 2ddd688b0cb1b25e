/*
 * An answer option in a choice question. Clicks on the option, submit events and clicks on
 * attached words broadcast OnChoiceMade through EventManager, carrying this option's choice id and
 * value. Every option subscribed to that event compares the event's choice id with its own and
 * then marks itself either chosen or inactive, which locks out further input. In this way the
 * options of one choice coordinate without referring to each other. The chosen and disabled states
 * replace the normal Selectable colour transitions with fixed colours. EventManager must already
 * be injected when an initializer runs, and words must be added before InitializeChoiceButton so
 * that their clicks are forwarded.
 */
using System;
using System.Collections.Generic;
using SytaRen.TransferModel.EventValues;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Zenject;

namespace SytaRen
{
	public class ChoiceButton : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[SerializeField]
		private string contentId = "";
		[SerializeField]
		private string contentValue = "";
		[SerializeField]
		private bool isDisabled = false;
		[SerializeField]
		private bool isChosen = false;

		[SerializeField]
		private Color disabledColor;
		[SerializeField]
		private Color chosenColor;

		/// <summary>
		/// Words whose own buttons forward their clicks to this option.
		/// </summary>
		private List<Word> words = new List<Word>();

		/// <summary>
		/// Keeps listeners that were serialized under the name "onClick".
		/// </summary>
		[FormerlySerializedAs("onClick")]
		[SerializeField]
		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		protected ChoiceButton()
		{ }

		[Inject]
		public EventManager EventManager { private get; set; }

		public void Update () {}

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		public void InitializeChoiceButton(string contentId, string contentValue, bool isInteractable)
		{
			Initialize(contentId, contentValue, isInteractable);
			SubscribeWords();
		}

		public void InitializeChoiceButtonSelected(string contentId, string contentValue, bool isInteractable, bool isSelected)
		{
			// This variant fixes the final state straight away and never wires the words.
			Initialize(contentId, contentValue, isInteractable);
			
			if (isSelected) MakeSelected();
			else MakeInactive();
		}

		public void UpdateState(string selectedIndex)
		{
			if (string.IsNullOrWhiteSpace(selectedIndex))
			{
				// A blank index resets both flags, but it does not restore interactable.
				isDisabled = false;
				isChosen = false;
			}
			else
			{
				if (selectedIndex == contentValue) MakeSelected();
				else MakeInactive();
			}
			
			// The transition is instant, so the new colour applies without fading.
			DoStateTransition(currentSelectionState, true);
		}

		private void Initialize(string contentId, string contentValue, bool isInteractable)
		{
			this.contentId = contentId;
			this.contentValue = contentValue;
			interactable = isInteractable;

			// Each call adds the listener and the event subscription again.
			onClick.AddListener(OnChoiceButtonClicked);

			EventManager.SubscribeTo<MakeChoiceEventValue>(global::EventManager.Event.OnChoiceMade, MakeChoice);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Unsubscribing is skipped when no EventManager was injected.
			EventManager?.UnSubscribeToAll(this);
		}

		private void OnChoiceButtonClicked()
		{
			// Word clicks call this method directly, bypassing Press's checks, so this test is
			// what blocks them once the option is locked.
			if (interactable)
			{
				EventManager.TriggerEvent(EventManager.Event.OnChoiceMade, this,
					new MakeChoiceEventValue(contentId, contentValue));
			}
		}

		private void MakeChoice(MonoBehaviour obj, MakeChoiceEventValue data)
		{
			if (data.ChoiceId == contentId)
			{
				string index = data.SelectedIndex;
				// A null or empty index counts as "0". For example, SelectedIndex "" with
				// contentValue "0" selects this option, and its siblings go inactive.
				if ((!string.IsNullOrEmpty(index) ? index : "0") == contentValue)
				{
					MakeSelected();
				}
				else
				{
					MakeInactive();
				}
			}
		}

		public void AddWord(Word word)
		{
			words.Add(word);
		}

		/// <summary>
		/// Both the chosen and the inactive state disable the option; only isChosen differs, and it
		/// picks chosenColor over disabledColor in DoStateTransition.
		/// </summary>
		private void MakeSelected()
		{
			interactable = false;
			isDisabled = true;
			isChosen = true;
			UnsubscribeWords();
		}

		private void MakeInactive()
		{
			interactable = false;
			isDisabled = true;
			UnsubscribeWords();
		}

		private void SubscribeWords()
		{
			foreach (var word in words)
			{
				word.wordButton.onClick.AddListener(OnChoiceButtonClicked);
			}
		}

		private void UnsubscribeWords()
		{
			foreach (var word in words)
			{
				word.wordButton.onClick.RemoveListener(OnChoiceButtonClicked);
			}
		}

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			// Chosen is tested first, so it wins over disabled; both colours are scaled by
			// colorMultiplier and applied with zero duration when instant.
			if (isChosen)
			{
				targetGraphic.CrossFadeColor(chosenColor * colors.colorMultiplier, instant ? 0f : colors.fadeDuration, true, true);
				return;
			}
			if (isDisabled)
			{
				targetGraphic.CrossFadeColor(disabledColor * colors.colorMultiplier, instant ? 0f : colors.fadeDuration, true, true);
				return;
			}
			
			base.DoStateTransition(state, instant);
		}

		private void Press()
		{
			// Inactive or non-interactable options ignore presses.
			if (!IsActive() || !IsInteractable())
				return;

			UISystemProfilerApi.AddMarker("Button.onClick", this);
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			// Only the left mouse button counts.
			if (eventData.button != PointerEventData.InputButton.Left)
				return;

			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			Press();

			// if we get set disabled during the press don't run the coroutine.
			if (!IsActive() || !IsInteractable())
				return;

			DoStateTransition(SelectionState.Pressed, false);
			StartCoroutine(OnFinishSubmit());
		}

		/// <summary>
		/// Waits fadeDuration in unscaled time, so it still finishes when timeScale is 0, then
		/// fades back to the current state's colour.
		/// </summary>
		private System.Collections.IEnumerator OnFinishSubmit()
		{
			var fadeTime = colors.fadeDuration;
			var elapsedTime = 0f;

			while (elapsedTime < fadeTime)
			{
				elapsedTime += Time.unscaledDeltaTime;
				yield return null;
			}

			DoStateTransition(currentSelectionState, false);
		}

		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public class Factory : PlaceholderFactory<string, ChoiceButton>
		{
			public class Custom : IFactory<string, ChoiceButton>
			{
				[Inject]
				public DiContainer Container { get; set; }

				/// <summary>
				/// The style argument is ignored; every call instantiates the same resource prefab
				/// through the container, which performs injection.
				/// </summary>
				public ChoiceButton Create(string style)
				{
					var button = Container.InstantiatePrefabResourceForComponent<ChoiceButton>(
						"Instantiate/General/ChoiceButton");

					return button;
				}
			}
		}
	}
}

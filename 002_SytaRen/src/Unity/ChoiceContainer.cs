/*
 * Builds a vertical list of choice buttons from a prefab and collapses the list to the chosen
 * button once it is clicked. Awake caches the VerticalLayoutGroup that new buttons are parented
 * under, so it must run before any button is added. Font and FontSize are shared state: setting
 * either one restyles every existing button, and each new button takes the current values. Batch
 * adds force layout once at the end, and Clear destroys every button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using UnityEngine;
using LibraryExtensions = SytaRen.Extensions.LibraryExtensions;
using UnityEngine.UI;


namespace Unity
{
	public class ChoiceContainer : MonoBehaviour, SytaRen.ITextSettings
	{
		[SerializeField] private Button buttonPrefab;
		[SerializeField] private int columnCount = 1;

		private VerticalLayoutGroup area;
		private RectTransform areaTransform;

		/// <summary>
		/// Holds every button created since the last Clear, including the ones MakeChoice has
		/// hidden.
		/// </summary>
		private List<Button> _buttons = new List<Button>();


		void Awake()
		{
			area = GetComponent<VerticalLayoutGroup>();
			areaTransform = area.GetComponent<RectTransform>();
		}

		void Start()
		{
		}

		private string _font { get; set; }
		public string Font
		{
			set
			{
				_font = value;
				_buttons.ForEach(ApplyFont);
			}
			get { return _font; }
		}

		private int _fontSize { get; set; }
		public int FontSize
		{
			set
			{
				_fontSize = value;
				_buttons.ForEach(ApplyFontSize);
			}
			get { return _fontSize; }
		}

		public void Init(string font, int fontSize)
		{
			Font = font;
			FontSize = fontSize;
		}

		public void InitTest()
		{
			Init("Quicksand", 24);
			for (int i = 0; i < 3; i++)
			{
				// The loop variable is copied so that each lambda logs its own index (0, 1, 2)
				// rather than the final value.
				int index = i;
				AddButton(
					string.Format("Button {0}", i),
					() => Debug.Log(string.Format("onClick {0}", index))
				);
			}
		}
		
		[ContextMenu("AddTestButton")]
		public void AddTestButton()
		{
			// Calling Awake by hand sets area even when this runs from the editor context menu
			// outside play mode.
			Awake();
			Init("Quicksand", 24);
			
			// The count is taken before adding, so with 2 existing buttons the new one is labelled
			// and logged as "Button 2".
			int count = _buttons.Count;
			AddButton(
				string.Format("Button {0}", count),
				() => Debug.Log(string.Format("onClick {0}", count))
			);
		}

		public void AddButtons(IEnumerable<Tuple<string,Action>> options)
		{
			foreach (Tuple<string,Action> option in options)
			{
				AddButton(option.Item1,option.Item2,false);
			}
			UpdateArea();
		}
		public void AddSelectedButton(string text)
		{
			// The selected button gets a no-op action and starts non-interactable, so it only
			// displays an earlier choice.
			AddButton(text, () => { },true);
			UpdateArea();

		}

		/// <summary>
		/// Do NOT do 'ForceLayout' after every new button is created 'UpdateArea'
		/// </summary>
		private void AddButton(string text, Action onClick, bool isSelected = false)
		{
			var btn = Instantiate(buttonPrefab, area.transform, false);
			btn.gameObject.SetActive(true);
			btn.interactable = !isSelected;

			var btnText = btn.GetComponentInChildren<TMPro.TMP_Text>();
			btnText.text = text;
			btnText.SetFontResource(Font);
			btnText.fontSize = FontSize;

			// A click first collapses the list through MakeChoice, then runs the caller's action.
			btn.onClick.AddListener(() =>
			{
				MakeChoice(btn);
				onClick();
			});
			_buttons.Add(btn);
		}

		public void UpdateArea()
		{
			area.ForceLayout();
		}

		public void Clear()
		{
			foreach (Button b in _buttons)
			{
				Destroy(b.gameObject);
			}
			// Destroy is deferred to the end of the frame, so the list is replaced rather than
			// emptied in place.
			_buttons = new List<Button>();
		}

		private void MakeChoice(Button chosenBtn)
		{
			chosenBtn.interactable = false;
			// Every other button is hidden and the chosen one stays visible but disabled, so a
			// choice can be made only once.
			foreach (Button btn in _buttons.Where(btn => btn != chosenBtn))
			{
				btn.gameObject.SetActive(false);
			}
		}

		private void ApplyFont(Button button)
		{
			ApplyFont(button.GetComponentInChildren<TMPro.TMP_Text>());
		}
		private void ApplyFont(TMPro.TMP_Text tmpText)
		{
			tmpText.SetFontResource(Font);
		}
		private void ApplyFontSize(Button button)
		{
			ApplyFontSize(button.GetComponentInChildren<TMPro.TMP_Text>());
		}
		private void ApplyFontSize(TMPro.TMP_Text tmpText)
		{
			tmpText.fontSize = FontSize;
		}
	}
}

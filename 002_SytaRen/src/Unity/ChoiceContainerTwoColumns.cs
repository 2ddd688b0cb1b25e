/*
 * Lays out choice buttons in a single column under a VerticalLayoutGroup until more than maxRows
 * exist, then moves them into two-button HorizontalLayoutGroup rows. buttonsToRender records the
 * added text/action pairs, _buttons holds the instantiated buttons, rows holds the row objects,
 * and columnCount tracks the current mode. AddButton switches the layout first, then renders the
 * new button at the end, then records it. Clicking a button hides every other button and, in
 * two-column mode, every other row. Clear destroys buttons and rows and returns to one column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen;
using SytaRen.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Unity
{
	
	public class ChoiceContainerTwoColumns : MonoBehaviour, ITextSettings
	{
		/// <summary>
		/// This is the largest count kept in one column. With the default of 4, adding the fifth
		/// button switches to two columns.
		/// </summary>
		[SerializeField] private int maxRows = 4;
		[SerializeField] private ChoiceButton buttonPrefab;
		[SerializeField] private HorizontalLayoutGroup rowPrefab;

		/// <summary>
		/// Only 1 and 2 are handled. Any other value makes AddButtonToEnd throw.
		/// </summary>
		private int columnCount = 1;
		private List<HorizontalLayoutGroup> rows = new List<HorizontalLayoutGroup>();
		
		private VerticalLayoutGroup _area;
		private RectTransform _areaTransform;
		/// <summary>
		/// The layout group is fetched on first use, so no initialization call is needed before
		/// adding buttons.
		/// </summary>
		private VerticalLayoutGroup Area
		{
			get
			{
				if (_area == null)
				{
					_area = GetComponent<VerticalLayoutGroup>();
				}
				return _area;
			}
		}
		private RectTransform AreaTransform
		{
			get
			{
				if (_areaTransform == null)
				{
					_areaTransform = Area.GetComponent<RectTransform>();
				}
				return _areaTransform;
			}
		}


		/// <summary>
		/// Stores only text and action in add order, and its Count is the number of buttons added
		/// since the last Clear.
		/// </summary>
		private List<Tuple<string, Action>> buttonsToRender = new List<Tuple<string, Action>>();


		private List<ChoiceButton> _buttons = new List<ChoiceButton>();

		void Awake()
		{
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

		[ContextMenu("Init Test Buttons")]
		public void InitTest()
		{
			Init("Quicksand", 24);

			AddTestButton(
				"qwewqewqe wqe wqe wqeqwe wqe wqe ");
			for (int i = 0; i < 6; i++)
			{
				AddTestButton();
			}
		}
		
		[ContextMenu("AddTestButton")]
		public void AddTestButton()
		{
			AddTestButton("");
		}
		private void AddTestButton(string text)
		{
			Init("Quicksand", 24);

			// The count is read before adding, so the label and log use the new button's own
			// index.
			int count = _buttons.Count;
			AddButton(
				string.IsNullOrEmpty(text) ?
				string.Format("ChoiceButton {0}", count) :
				text,
				() => Debug.Log(string.Format("onClick {0}", count))
			);
			UpdateArea();
		}

		[ContextMenu("ResetTest")]
		public void ResetTest()
		{
			Awake();
			Init("Quicksand", 24);

			buttonsToRender = new List<Tuple<string, Action>>();
			// With the record emptied, FixRenderedButtons destroys every rendered button. Rows and
			// columnCount are left unchanged.
			FixRenderedButtons();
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
			AddButton(text, () => { },true);
			UpdateArea();
		}

		private void AddButton(string text, Action onClick, bool isSelected = false)
		{
			int currIndex = buttonsToRender.Count;
			// currIndex is the new button's zero-based index. With maxRows 4 and four buttons
			// already added, currIndex + 1 = 5 > 4, so the target becomes 2 columns.
			int newColumnCount = currIndex + 1 > maxRows ? 2 : 1;

			// The switch happens before rendering, so the new button lands in the correct parent.
			UpdateLayoutItems(newColumnCount);
			AddButtonToEnd(text, onClick, isSelected);
			// The pair is recorded after rendering, because AddButtonToLastRow uses the Count as
			// the new button's index.
			buttonsToRender.Add(new Tuple<string, Action>(text, onClick));
		}

		private void FixRenderedButtons()
		{
			int buttonsCount = buttonsToRender.Count;
			int renderedButtonsCount = _buttons.Count;
			if (renderedButtonsCount > buttonsCount)
			{
				// Buttons beyond the recorded count are removed from the last one backwards, so
				// the earlier indices stay valid.
				for (int i = renderedButtonsCount - 1; i >= buttonsCount; i--)
				{
					ChoiceButton b = _buttons[i];
					_buttons.Remove(b);
					Destroy(b.gameObject);
				}
			}
		}

		private void UpdateLayoutItems(int targetColumnCount)
		{
			FixRenderedButtons();

			int buttonsCount = buttonsToRender.Count;
			// Runs only on a mode change. Once columnCount is 2, each later add only calls
			// FixRenderedButtons here.
			if (targetColumnCount != columnCount)
			{
				if (targetColumnCount == 2)
				{
					Area.childControlHeight = true;
					for (int i = 0; i < buttonsCount; i++)
					{
						Tuple<string, Action> cfg = buttonsToRender[i];
						ChoiceButton button = _buttons[i];

						// Button i goes to row i/2: with four existing buttons, indices 0 and 1 go
						// to row 0, and 2 and 3 go to row 1.
						int rowNum = i / 2;
						// An existing row at rowNum is reused. Otherwise AddRow appends a new one,
						// so the rows stay index-aligned.
						HorizontalLayoutGroup row = rows.Count >= rowNum + 1 ? rows[rowNum] : AddRow();

						// A destroyed Unity object compares equal to null, and in that case the
						// button is re-created from its recorded text and action.
						if (button != null)
						{
							button.transform.SetParent(row.transform);
						}
						else
						{
							RenderButton(cfg.Item1, cfg.Item2, row.transform);
						}
					}
				}
				else
				{
					// Switching back to one column is not handled here; Clear resets columnCount
					// directly instead.
					throw new NotImplementedException();
				}

				columnCount = targetColumnCount;
			}
		}

		private void AddButtonToEnd(string text, Action onClick, bool isSelected = false)
		{
			switch (columnCount)
			{
				case 1:
					RenderButton(text, onClick, Area.transform, isSelected);
					break;
				case 2:
					AddButtonToLastRow(text, onClick, isSelected);
					break;
				default:
					throw new NotImplementedException(string.Format("AddButtonToEnd {0}",columnCount));
			}
		}

		private void AddButtonToLastRow(string text, Action onClick, bool isSelected = false)
		{
			// The new button's index divided by 2 picks its row. Index 5 goes to row 2 as that
			// row's second button.
			int rowNum = buttonsToRender.Count / columnCount;
			AddButtonToRow(rowNum, text, onClick, isSelected);
		}
		private void AddButtonToRow(int rowNum, string text, Action onClick, bool isSelected = false)
		{
			HorizontalLayoutGroup row = rows.Count >= rowNum + 1 ? rows[rowNum] : null;
			// A row that already holds columnCount children is full, and adding to it throws.
			if (row != null && row.transform.childCount >= columnCount)
			{
				throw new Exception(string.Format("Too many items in row {0}",rowNum));
			}
			if (row == null)
			{
				row = AddRow();
			}
			RenderButton(text, onClick, row.transform, isSelected);
		}

		private HorizontalLayoutGroup AddRow()
		{
			HorizontalLayoutGroup row = Instantiate(rowPrefab, Area.transform, false);
			rows.Add(row);
			return row;
		}
		
		private void RenderButton(string text, Action onClick, Transform parent, bool isSelected = false)
		{
			ChoiceButton btn = Instantiate(buttonPrefab, parent, false);
			btn.gameObject.SetActive(true);
			btn.interactable = !isSelected;
			
			var btnText = btn.GetComponentInChildren<TMPro.TMP_Text>();
			btnText.text = text;
			btnText.SetFontResource(Font);
			btnText.fontSize = FontSize;
			
			btn.onClick.AddListener(() =>
			{
				MakeChoice(btn);
				onClick();
			});
			_buttons.Add(btn);
		}

		[ContextMenu("UpdateArea")]
		public void UpdateArea()
		{
			Area.ForceLayout();
		}

		public void Clear()
		{
			foreach (ChoiceButton b in _buttons)
			{
				Destroy(b.gameObject);
			}
			_buttons = new List<ChoiceButton>();
			foreach (HorizontalLayoutGroup row in rows)
			{
				Destroy(row.gameObject);
			}
			rows = new List<HorizontalLayoutGroup>();
			buttonsToRender = new List<Tuple<string, Action>>();
			// Resetting to 1 means the next batch switches to two columns again after maxRows
			// buttons.
			columnCount = 1;
		}

		private void MakeChoice(ChoiceButton chosenBtn)
		{
			chosenBtn.interactable = false;
			foreach (ChoiceButton btn in _buttons.Where(btn => btn != chosenBtn))
			{
				btn.gameObject.SetActive(false);
			}

			if (columnCount > 1)
			{
				int btnNum = _buttons.IndexOf(chosenBtn);
				// Uses the same index/columnCount rule as placement, so button 3 maps to row 1 and
				// every other row is hidden.
				int rowNum = btnNum / columnCount;
				
				for (int i = 0; i < rows.Count; i++)
				{
					if (i != rowNum)
					{
						rows[i].gameObject.SetActive(false);
					}
				}
			}
		}

		private void ApplyFont(ChoiceButton button)
		{
			ApplyFont(button.GetComponentInChildren<TMPro.TMP_Text>());
		}
		private void ApplyFont(TMPro.TMP_Text tmpText)
		{
			tmpText.SetFontResource(Font);
		}
		private void ApplyFontSize(ChoiceButton button)
		{
			ApplyFontSize(button.GetComponentInChildren<TMPro.TMP_Text>());
		}
		private void ApplyFontSize(TMPro.TMP_Text tmpText)
		{
			tmpText.fontSize = FontSize;
		}
	}
}

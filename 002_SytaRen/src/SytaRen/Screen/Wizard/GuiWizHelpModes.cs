using SytaRen.Help;
using SytaRen.TransferModel.Planning;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SytaRen.Table;
using SytaRen.Utilities.Extensions;
using SytaRen.Services;
using Zenject;
using SytaRen.DI.Factories;
using SytaRen.Extensions;
using SmartLocalization;

namespace SytaRen.Screen.Wizard
{

	public class GuiWizHelpModes : MonoBehaviour
	{
		public OnSelectionChangedEvent OnSelectionChanged { get; set; } = new OnSelectionChangedEvent();

		[Inject]
		public ReadingHelpFactory HelpFactory { private get; set; }

		[Inject]
		public ILoginManager LoginManager { private get; set; }

		/// <summary>De mulige hjælpe funktioner.</summary>
		private ReadingHelp[] helpOptions;
		/// <summary>Toggles som repræsenterer den valgte hjælpefunktion.</summary>
		private Dictionary<ReadingHelpType, Toggle> helpToggles;
		/// <summary>Table tag.</summary>
		private TableLayoutGroup table = null;
		/// <summary>Er startet?</summary>
		private bool isStarted = false;

		private bool interactable = true;

		public bool Interactable {
			get { return interactable; }
			set {
				// Start runs first so helpToggles exists when the setter is used before Unity's
				// own Start.
				Start();
				interactable = value;

				foreach (Toggle toggle in helpToggles.Values)
				{
					toggle.interactable = value;
				}

				// Disabled state is shown by drawing every child text at half alpha.
				GetComponentsInChildren<TMP_Text>().ForEach(t => t.color = interactable ? DRASATORConstants.COLOR_GRAY_BOOK_WORD : DRASATORConstants.COLOR_GRAY_BOOK_WORD.WithAlpha(0.5f));
			}
		}

		// Use this for initialization
		void Awake()
		{
			table = GetComponent<TableLayoutGroup>();
		}

		/// <summary>Start.</summary>
		private void Start()
		{
			if (!isStarted)
			{
				// Aids not allowed for the current institution are left out here, so they get no
				// toggle and are never returned by GetAvailableHelp.
				helpOptions = HelpFactory.CreateAll().Where(IsHelpAllowed).ToArray();
				helpToggles = new Dictionary<ReadingHelpType, Toggle>();

				// Indsæt alle hjælpefunktionerne på tabellen.
				for (int row = 0; row < helpOptions.Length; row++)
				{
					ReadingHelp readingHelp = helpOptions[row];
					Toggle toggle = this.InstantiatePrefab<Toggle>("Instantiate/Wizard/ComponentToggle");

					TMP_Text text = toggle.GetComponentInChildren<TMP_Text>();
					if (text != null)
					{
						// The toggle's own label is hidden; the name is shown in a separate cell
						// in column 0 that also toggles it when clicked.
						text.enabled = false;
					}

					toggle.onValueChanged.AddListener((b) => TogglesChanged(toggle));

					TableLayoutUtils.PlaceInCell(row, 1, toggle, table);

					// Læs hjælpens navnefelt...
					TMP_Text safeText = this.InstantiatePrefab<TMP_Text>("Instantiate/Table/TableTextMedium");

					safeText.SecureComponent<Button>().onClick.AddListener(() => ToggleTextClicked(toggle));

					// ... og opstil teksten.
					string textVal = LanguageManager.Instance.GetTextValue(readingHelp.GetName());
					if (string.IsNullOrEmpty(textVal))
					{
						Debug.LogWarningFormat("Unable to find language value for ReadingHelp \"{0}\"", readingHelp.GetName());
					}
					safeText.SetTextSafe(textVal);

					TableLayoutUtils.PlaceInCell(row, 0, safeText, table);
					helpToggles.Add(readingHelp.GetHelpType(), toggle);
				}
				isStarted = true;
			}
		}

		private bool IsHelpAllowed(ReadingHelp readingHelp)
		{
			// The Gender aid is offered only when the selected institution's name is on this list;
			// the match is exact and case sensitive.
			if (readingHelp.GetHelpType() == ReadingHelpType.Gender)
			{
				string[] whitelist = new[] {
							"Ixnolio",
							"-SytaRen-",
							"-Ixnolio-",
							"IxbeRen"
						};
				return whitelist.Contains(LoginManager.SelectedInstitution.Name);
			}
			return true;
		}

		/// <summary>
		/// Returnere en liste med alle de mulige reading hjælpemidler, som UI'en skal vise.
		/// </summary>
		/// <returns>De mulige reading hjælpemidler som UI'en skal vise.</returns>
		public IEnumerable<ReadingHelp> GetAvailableHelp()
		{
			Start();
			return helpOptions;
		}

		/// <summary>
		/// Toggle alle de tilgængelige hjælpefunktioner.
		/// </summary>
		/// <param name="helpModeIds">De læsehjælpe funktioner som skal toggles.</param>
		/// <param name="exclusively">Skal de valgte læsehjælpefunktioner være exclusive? </param>
		public void ToggleHelp(IEnumerable<ReadingHelpType> helpModeIds, bool exclusively = false)
		{
			Start();

			if (helpModeIds == null)
			{
				helpModeIds = new ReadingHelpType[] { };
			}

			foreach (KeyValuePair<ReadingHelpType, Toggle> kv in helpToggles)
			{
				// Non-exclusive mode only turns on the listed aids and leaves the others alone;
				// exclusive mode also turns off every aid not listed.
				if (helpModeIds.Contains(kv.Key) | exclusively)
				{
					kv.Value.isOn = helpModeIds.Contains(kv.Key);
				}
			}
		}

		/// <summary>
		/// funktion til at gå alle toggles tilge og returnerer dem der er toggled.
		/// </summary>
		/// <returns>En IEnumerable af ReadingHelp hvor hver værdi repræsenterer en valgt ReadingHelp'er.</returns>
		public IEnumerable<ReadingHelp> GetToggledHelp()
		{
			Start();
			// Aids come back in the order of the dictionary, not in the order of helpOptions.
			return helpToggles.Where(kv => kv.Value.isOn).Select(kv => helpOptions.First(h => h.GetHelpType() == kv.Key));
		}

		/// <summary>
		/// Fyrer når en af togglesene der har interaktion med tableView bliver toggled.
		/// </summary>
		/// <param name="primary">Den toggles der sendtes af i eventing funktionen.</param>
		private void TogglesChanged(Toggle primary)
		{
			// Work through every enabled aid and turn on the aids it needs; each newly enabled aid
			// is queued so its own needs are satisfied too.
			Queue<ReadingHelpType> queue = new Queue<ReadingHelpType>();
			queue.EnqueueAll(GetEnabledIds());
			while (queue.Count > 0)
			{
				ReadingHelpType curId = queue.Dequeue();
				ReadingHelp ch = helpOptions.First(h => h.GetHelpType() == curId);
				foreach (ReadingHelpType hType in ch.ToBeSatisfied(GetEnabledIds()))
				{
					// Setting isOn fires onValueChanged again, so TogglesChanged runs nested; this
					// ends only once ToBeSatisfied returns nothing more to enable.
					helpToggles[hType].isOn = true;
					queue.Enqueue(hType);
				}
			}
			OnSelectionChanged.Invoke(GetToggledHelp());
		}

		/// <summary>Henter alle de toggled ID'er fra de togglede readinghelps.</summary>
		private IEnumerable<ReadingHelpType> GetEnabledIds()
		{
			return helpToggles.Where(kv => kv.Value.isOn).Select(kv => kv.Key);
		}

		/// <summary>
		/// Toggle en Toggle knap uden at fokuserer.
		/// </summary>
		/// <param name="toggle"></param>
		private void ToggleTextClicked(Toggle toggle)
		{
			// A text click is ignored while the toggle is not interactable, matching the toggle
			// itself.
			if (toggle.IsInteractable())
			{
				toggle.isOn = !toggle.isOn;
			}
		}

		public class OnSelectionChangedEvent : UnityEvent<IEnumerable<ReadingHelp>>
		{
		}
	}
}

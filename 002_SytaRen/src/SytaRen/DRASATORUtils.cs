using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using SytaRen.Help;
using SytaRen.Table;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Planning;
using SytaRen.Utilities;
using SytaRen.Utilities.Extensions;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SytaRen
{
	/// <summary>
	/// Helpers shared by the screens: help triggers and hover buttons in tables, reading settings as
	/// text, chain lines in the planned readings table, rich text and sprites.
	/// </summary>
	public static class DRASATORUtils
	{
		private const string CHAIN_LINE_RESOURCE = "Instantiate/General/ChainLine";
		private const int CHAIN_LINE_WIDTH = 2;
		private const int CHAIN_LINE_WIDTH_HOVER = 4;

		/// <summary>
		/// The topmost UI object under the screen position, or null when there is none.
		/// </summary>
		public static GameObject GetTopUI(Vector3 screenPosition)
		{
			if (EventSystem.current == null)
			{
				return null;
			}
			var pointer = new PointerEventData(EventSystem.current) { position = screenPosition };
			var results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(pointer, results);
			return results.Count > 0 ? results[0].gameObject : null;
		}

		/// <summary>
		/// Adds a help trigger for the help text key to the target. The anchor places the help box;
		/// without one the box chooses its side itself.
		/// </summary>
		public static MarkdownTrigger PlaceMarkdownTrigger(MarkdownTrigger.Factory factory, Component target, string textAssetKey, Vector2? boxAnchor = null)
		{
			MarkdownTrigger trigger = factory.Create(target.gameObject);
			trigger.TextAssetKey = textAssetKey;
			if (boxAnchor.HasValue)
			{
				trigger.BoxAnchor = boxAnchor.Value;
			}
			return trigger;
		}

		/// <summary>
		/// Puts an image button into the cell. It shows only while the pointer is over its row.
		/// </summary>
		public static Button PlaceHoverButtonInTable(TableView table, int row, int column, string spritePath, Action onClick)
		{
			Image image = table.AddImageInCell(row, column, 1, 1, spritePath);
			var layout = image.GetComponent<TableLayoutElement>();
			layout.ignoreSizePreferences = true;
			layout.horizontalAlignment = TableLayoutElement.HorizontalAlignment.Center;
			layout.verticalAlignment = TableLayoutElement.VerticalAlignment.Center;
			image.color = Color.white.WithAlpha(0f);

			Button button = image.SecureComponent<Button>();
			button.onClick.AddListener(() => onClick());
			table.OnTableHoverRows(image.gameObject, isOver => image.color = Color.white.WithAlpha(isOver ? 1f : 0f));
			return button;
		}

		/// <summary>
		/// One line each for the start, the end, the helps and the books of the reading.
		/// </summary>
		public static string GetReadingSettingsText(ReadingSettings settings, IEnumerable<BookInfo> books, IEnumerable<ReadingHelp> helps)
		{
			return string.Join("\n",
				$"{LanguageManager.Instance.GetTextValue("wizard.reading.fromrule")} {GetStartText(settings)}",
				$"{LanguageManager.Instance.GetTextValue("wizard.reading.termination")} {GetTerminationText(settings)}",
				$"{LanguageManager.Instance.GetTextValue("wizard.reading.help")} {GetHelpText(settings, helps)}",
				settings.GetBooksTitle(null, books));
		}

		/// <summary>
		/// The books of the reading that can be read in the web client.
		/// </summary>
		public static string GetWebReadingSettingsText(ReadingSettings settings, IEnumerable<BookInfo> books, IEnumerable<ReadingHelp> helps)
		{
			var webBooks = books
				.Where(b => b.IsWebAccessible && settings.WebBookOptions != null && settings.WebBookOptions.Contains(b.Id) && b.Metadata != null)
				.Select(b => b.Metadata.Title);
			return $"{LanguageManager.Instance.GetTextValue("wizard.reading.web")} {string.Join(", ", webBooks)}";
		}

		public static string GetColoredText(string text, Color color)
		{
			return $"<color={color.ToHex()}>{text}</color>";
		}

		public static string GetTextWithSize(string text, int size)
		{
			return $"<size={size}>{text}</size>";
		}

		/// <summary>
		/// For example "2/5" for the second of five readings in the chain.
		/// </summary>
		public static string GetReadingChainTitle(PlannedReadingChain.ChainInfo chain)
		{
			return LanguageManager.Instance.GetTextValueFormatted("reading.chain.title", chain.ChainIndex + 1, chain.ChainLength);
		}

		/// <summary>
		/// Fills one row of the planned readings table from column on: title, books, start, helps
		/// and end. Every text opens the reading through onClick; the row is tagged with the reading
		/// id.
		/// </summary>
		public static void PopulateReadingSettingsTable(TableView table, int row, int column, string readingTitle, ReadingSettings settings, ReadingHelpFactory helpFactory, string booksTitle, Action onClick, long readingId)
		{
			table.SetRowTag(row, readingId);
			var texts = new[]
			{
				readingTitle,
				booksTitle,
				GetStartText(settings),
				GetHelpText(settings, helpFactory.CreateAll()),
				GetTerminationText(settings)
			};
			for (int i = 0; i < texts.Length; i++)
			{
				TMP_Text text = table.WriteInCell(row, column + i, 1, 1, texts[i]);
				text.SecureComponent<Button>().onClick.AddListener(() => onClick());
			}
		}

		/// <summary>
		/// One chain line for each chain in the tags, in column 0 across the rows tagged with its
		/// readings (Item2). The line is tagged with its chain info. Caps mark the chain's first and
		/// last reading when they are shown; ascending says the rows run in chain order.
		/// </summary>
		public static IEnumerable<ChainLine> PutChainsInReadingSettingsTable(TableView table, IEnumerable<Tuple<PlannedReadingChain.ChainInfo, object>> chainTags, bool ascending)
		{
			var lines = new List<ChainLine>();
			foreach (var chain in chainTags.Where(t => t.Item1 != null).GroupBy(t => t.Item1.Id))
			{
				var rows = chain.Select(t => table.GetRowOfTag(t.Item2)).Where(r => r >= 0).ToList();
				if (rows.Count == 0)
				{
					continue;
				}
				var first = chain.MinBy(t => t.Item1.ChainIndex).Item1;
				var last = chain.MaxBy(t => t.Item1.ChainIndex).Item1;

				ChainLine line = table.InstantiatePrefab<ChainLine>(CHAIN_LINE_RESOURCE);
				line.name = line.name + lines.Count;
				line.Initialize(chain.Key);
				bool hasStart = first.ChainIndex == 0;
				bool hasEnd = last.ChainIndex == last.ChainLength - 1;
				line.ToggleTopImage(ascending ? hasStart : hasEnd);
				line.ToggleBottomImage(ascending ? hasEnd : hasStart);
				table.AddInCell(rows.Min(), 0, rows.Max() - rows.Min() + 1, 1, line.gameObject, first);
				lines.Add(line);
			}
			return lines;
		}

		/// <summary>
		/// Widens the line while its readings are hovered.
		/// </summary>
		public static void AnimateChainLine(ChainLine line, bool isHover)
		{
			line.SetLineWidth(isHover ? CHAIN_LINE_WIDTH_HOVER : CHAIN_LINE_WIDTH);
		}

		/// <summary>
		/// Decodes image file bytes (PNG or JPEG) into a sprite of the picture's full size.
		/// </summary>
		public static Sprite SpriteFromBytes(this byte[] bytes, string name)
		{
			var texture = new Texture2D(2, 2);
			texture.LoadImage(bytes);
			texture.name = name;
			var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		/// <summary>
		/// As Utils.SeparateNumber: "notes12" gives ("notes", 12).
		/// </summary>
		public static Tuple<string, int?> SeparateNumber(string name)
		{
			return Utils.SeparateNumber(name);
		}

		public static Sprite GetMissingSprite()
		{
			return Resources.Load<Sprite>("Sprites/missing");
		}

		private static string GetStartText(ReadingSettings settings)
		{
			return LanguageManager.Instance.GetTextValue(TMPExtensions.GetEnumKey(settings.StartRule));
		}

		/// <summary>
		/// The switch texts name the end rules in their order; time ends count minutes, word ends
		/// words.
		/// </summary>
		private static string GetTerminationText(ReadingSettings settings)
		{
			string[] rules = LanguageManager.Instance.GetTextArray("wizard.reading.termination.switch");
			string rule = rules != null && (int)settings.EndRule < rules.Length ? rules[(int)settings.EndRule] : settings.EndRule.ToString();
			return settings.EndValue.HasValue ? $"{rule} {settings.EndValue.Value}" : rule;
		}

		private static string GetHelpText(ReadingSettings settings, IEnumerable<ReadingHelp> helps)
		{
			var allowed = settings.AllowedHelp ?? new List<ReadingHelpType>();
			return string.Join(", ", helps
				.Where(h => allowed.Contains(h.GetHelpType()))
				.Select(h => LanguageManager.Instance.GetTextValue(h.GetName())));
		}
	}
}

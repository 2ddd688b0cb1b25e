using System;
using System.Collections.Generic;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Report;
using Newtonsoft.Json;
using SmartLocalization;
using UnityEngine;
using SytaRen.Extensions;

/// <summary>
/// Describes how components on reports are defined in terms of elements
/// </summary>
public class ComponentType
{
	[JsonProperty(PropertyName = "Id")]
	public long Id { get; set; }

	/// <summary>
	/// Translation ID to the name of the type.
	/// </summary>
	[JsonProperty(PropertyName = "name")]
	public string Name { get; set; }

	[JsonProperty(PropertyName = "elements")]
	public List<PlacedElement> Elements { get; set; }

	public ComponentType()
	{
		Elements = new List<PlacedElement>();
	}

	public class PlacedElement
	{
		[JsonProperty(PropertyName = "type")]
		public ReportElementType ElementType { get; set; }

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "editable")]
		public bool IsEditable { get; set; }

		/// <summary>
		/// The element type determines the structure of the element config
		/// </summary>
		[JsonProperty(PropertyName = "element_config")]
		public object ElementConfig { get; set; }

		[JsonProperty(PropertyName = "relative_to")]
		public string RelativeTo { get; set; }

		[JsonProperty(PropertyName = "anchor_min")]
		public JsonVector2 AnchorMin { get; set; }

		[JsonProperty(PropertyName = "anchor_max")]
		public JsonVector2 AnchorMax { get; set; }

		[JsonProperty(PropertyName = "pivot")]
		public JsonVector2 Pivot { get; set; }

		[JsonProperty(PropertyName = "offset_min")]
		public JsonVector2 OffsetMin { get; set; }

		[JsonProperty(PropertyName = "offset_max")]
		public JsonVector2 OffsetMax { get; set; }

		[JsonProperty(PropertyName = "size")]
		public JsonVector2 Size { get; set; }

		public PlacedElement()
		{
			ElementType = ReportElementType.Text;
			Name = null;
			IsEditable = true;

			RelativeTo = null;
			AnchorMin = null;
			AnchorMax = null;
			// Pivot defaults to (0, 0) while anchors default to null, so an element without
			// anchors is placed by offsets and size alone.
			Pivot = new JsonVector2(0, 0);

			OffsetMin = new JsonVector2(0, 0);
			OffsetMax = new JsonVector2(0, 0);

			Size = new JsonVector2(0, 0);
		}

		/// <summary>
		/// Determines whether the element has an anchor that <b>may</b> change it's size.
		/// </summary>
		/// <remarks>
		/// Note that this does not take into consideration whether the anchor changes the size, since we can't be certain of the parent's size. Call
		/// <see cref="JsonVector2.HasDimension"/> on <see cref="AnchorMax"/> and <see cref="AnchorMin"/> to check whether the anchor may change the size.
		/// </remarks>
		public bool HasAnchor()
		{
			// Both anchors must be set; a single anchor counts as none.
			return AnchorMin != null && AnchorMax != null;
		}
	}

	/// <summary>
	/// Returns all defined components.
	/// </summary>
	public static Dictionary<long, ComponentType> GetAll()
	{
		// The table is built lazily on first access and then reused, so later changes to the
		// returned dictionary affect every caller.
		if(allComps == null)
			InitializeComps();

		return allComps;
	}

	/// <summary>
	/// Returns the component with the given ID.
	/// </summary>
	public static ComponentType Get(long id)
	{
		// Throws KeyNotFoundException for an ID that has no hardcoded definition.
		return GetAll()[id];
	}

	/// <summary>
	/// Returns the component with the given report component type.
	/// </summary>
	public static ComponentType Get(ReportComponentType rct)
	{
		return Get((long)rct);
	}

	[JsonIgnore]
	public ReportComponentType Type
	{
		// The ID is cast to int before mapping to the enum, so IDs outside the int range do not
		// round-trip.
		get { return BasicUtils.GetEnumMember<ReportComponentType>((int)Id);}
	}

	[JsonProperty(PropertyName = "default_data")]
	public Report.ComponentData DefaultData { get; set; }

	#region Hardcoded Types
	//Dictionary containing all predefined report types
	private static Dictionary<long, ComponentType> allComps;

	//This method generates all the definitions of report components.
	private static void InitializeComps()
	{
		// Each type's Id comes from its ReportComponentType value; adding two types with the same
		// value makes Dictionary.Add throw.
		allComps = new Dictionary<long, ComponentType>();

		//TEXT COMPONENT
		ComponentType text = new ComponentType();
		text.Id = (long) ReportComponentType.TextField;
		text.Name = "report.comp.textfield";

		PlacedElement header = new PlacedElement();
		header.ElementType = ReportElementType.Header;
		header.Name = "header";
		header.Size = new JsonVector2(0, 50);
		// For text-like elements the config is a translation key used as the placeholder.
		header.ElementConfig = "report.placeholder.header";

		PlacedElement content = new PlacedElement();
		content.ElementType = ReportElementType.Text;
		content.Name = "text";
		content.Size = new JsonVector2(0, 100);
		content.ElementConfig = "report.placeholder.text";

		text.Elements.Add(header);
		text.Elements.Add(content);

		allComps.Add(text.Id, text);

		//ATTENTION COMPONENT
		ComponentType att = new ComponentType();
		att.Id = (long)ReportComponentType.Attention;
		att.Name = "report.comp.attention";

		PlacedElement header2 = new PlacedElement();
		header2.ElementType = ReportElementType.Header;
		header2.Name = "header";
		header2.IsEditable = false;
		header2.Size = new JsonVector2(0, 50);

		PlacedElement icon = new PlacedElement();
		icon.ElementType = ReportElementType.Image;
		icon.Name = "icon";
		icon.IsEditable = false;
		// Elements refer to each other by Name, so a RelativeTo value must match a Name within the
		// same component.
		icon.RelativeTo = "header";
		// Anchoring at (0, 1) pins the icon to the bottom-left corner of the header; with offset
		// (0, 5) it sits 5 units below that corner.
		icon.AnchorMin = new JsonVector2(0, 1);
		icon.AnchorMax = new JsonVector2(0, 1);
		icon.OffsetMin = new JsonVector2(0, 5);
		icon.Size = new JsonVector2(50, 50);

		//Notes to the right of the image
		PlacedElement notes = new PlacedElement();
		notes.ElementType = ReportElementType.Text;
		notes.Name = "notes";
		notes.IsEditable = false;
		notes.RelativeTo = "icon";
		notes.AnchorMin = new JsonVector2(1, 0);
		notes.AnchorMax = new JsonVector2(1, 0);
		notes.OffsetMin = new JsonVector2(5, 0);
		notes.Size = new JsonVector2(0, 0);

		//Count bubble in front of the image
		PlacedElement bubble = new PlacedElement();
		bubble.ElementType = ReportElementType.Circle;
		bubble.Name = "circle";
		bubble.IsEditable = false;
		bubble.RelativeTo = "icon";
		bubble.AnchorMin = new JsonVector2(1, 0);
		bubble.AnchorMax = new JsonVector2(1, 0);
		bubble.Size = new JsonVector2(20, 20);
		// The -20 offset equals the 20 width, so the bubble's right edge lines up with the icon's
		// right edge.
		bubble.OffsetMin = new JsonVector2(-20, 0);
		bubble.ElementConfig = Color.red.ToHex();

		//Count number in front of the image
		PlacedElement count = new PlacedElement();
		count.ElementType = ReportElementType.TextSized;
		count.Name = "count";
		count.IsEditable = false;
		count.RelativeTo = "icon";
		count.AnchorMin = new JsonVector2(1, 0);
		count.AnchorMax = new JsonVector2(1, 0);
		count.Size = new JsonVector2(20, 20);
		// Same size and offset as the bubble, so the number is drawn on top of it; it must be
		// added after the bubble for that draw order.
		count.OffsetMin = new JsonVector2(-20, 0);
		// The TextSized config is a (font size, hex colour) pair.
		count.ElementConfig = new JsonTuple<double, string>(14f, Color.white.ToHex());

		att.Elements.Add(header2);
		att.Elements.Add(icon);
		att.Elements.Add(notes);
		att.Elements.Add(bubble);
		att.Elements.Add(count);

		Report.ComponentData attData =  new Report.ComponentData();
		attData.Hidden = false;
		// The default data is resolved through LanguageManager when this table is first built, so
		// it keeps the language active at that moment.
		attData.ElementData.Add("header", LanguageManager.Instance.GetTextValue("report.comp.attention"));
		attData.ElementData.Add("icon", "Instantiate/Sprites/missing");
		attData.ElementData.Add("notes", LanguageManager.Instance.GetTextValue("report.comp.attention.nonotes"));
		// ElementData keys must match the element Names above.
		attData.ElementData.Add("count", 0.ToString());

		attData.ElementHidden.Add("header", false);
		attData.ElementHidden.Add("icon", false);
		attData.ElementHidden.Add("notes", false);
		attData.ElementHidden.Add("count", false);

		att.DefaultData = attData;

		allComps.Add(att.Id, att);

		//TITLE COMPONENT
		ComponentType title = new ComponentType();
		title.Id = (long)ReportComponentType.Title;
		title.Name = "report.comp.title";

		PlacedElement titleElement = new PlacedElement();
		titleElement.ElementType = ReportElementType.Title;
		titleElement.Name = "title";
		titleElement.IsEditable = true;
		titleElement.ElementConfig = "report.placeholder.header";
		// A null pivot differs from the (0, 0) default that the other elements keep.
		titleElement.Pivot = null;
		titleElement.Size = new JsonVector2(0, 75);

		title.Elements.Add(titleElement);

		allComps.Add(title.Id, title);

		//GRAPH COMPONENT
		ComponentType graph = new ComponentType();
		graph.Id = (long)ReportComponentType.Graph;
		graph.Name = "report.comp.graph";

		PlacedElement graphElement = new PlacedElement();
		graphElement.ElementType = ReportElementType.Graph;
		graphElement.Name = "graph";
		graphElement.Pivot = null;
		graphElement.Size = new JsonVector2(0, 300);

		graph.Elements.Add(graphElement);

		allComps.Add(graph.Id, graph);


		//NOTES COMPONENT
		ComponentType notesComponent = new ComponentType();
		notesComponent.Id = (long)ReportComponentType.Notes;
		notesComponent.Name = "report.comp.notes";
		
		PlacedElement notesElement = new PlacedElement();
		notesElement.ElementType = ReportElementType.Text;
		notesElement.Name = "notes";
		notesElement.IsEditable = false;
		notesElement.Size = JsonVector2.Zero;

		notesComponent.Elements.Add(notesElement);

		allComps.Add(notesComponent.Id, notesComponent);

		//MISREAD WORDS COMPONENT
		ComponentType mw = new ComponentType();
		mw.Id = (long) ReportComponentType.Misread;
		mw.Name = "report.comp.misread";

		PlacedElement mwelem = new PlacedElement();
		mwelem.ElementType = ReportElementType.TextSized;
		mwelem.Name = "word";
		mwelem.IsEditable = false;
		mwelem.Size = JsonVector2.Zero;
		// The misread-word element stores all words in one string; MisreadRCV joins and splits
		// them with four spaces.
		mwelem.ElementConfig = new JsonTuple<double, string>(24.0, Color.red.ToHex());

		mw.Elements.Add(mwelem);

		allComps.Add(mw.Id, mw);
	}
	#endregion
}

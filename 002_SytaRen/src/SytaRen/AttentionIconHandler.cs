/*
 * Shows one icon per resolved attention along a bar, at x = normalized start time × this object's
 * width. When attention types are toggled, it shows or hides each icon, then rebuilds the groups:
 * visible icons that lie within an icon's width of a group's average x share a GuiAttentionGroup
 * placed at that average. On an OnAttentionHide event it marks the attention hidden and destroys
 * its icon. It also records a neighbouring icon, so that icon's group is reopened after the next
 * regroup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.AttentionPatterns;
using SytaRen.Extensions;
using SytaRen.TransferModel.Session;
using SytaRen.Utilities.Extensions;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace SytaRen {
	/// <summary>
	///		Places the attention icons along the progress bar and groups
	///		the icons that lie too close to each other.
	/// </summary>
	public class AttentionIconHandler : ScreenPosMirrorer {
		[SerializeField]
		private RectTransform progressBar = null;

		[Inject] public IFactory<GuiAttention> AttentionFactory { private get; set; }
		[Inject] public IFactory<GuiAttentionGroup> AttentionGroupFactory { private get; set; }
		[Inject] public EventManager EventManager { private get; set; }

		private List<GuiAttention> allAttentions;
		private bool isAwake = false;
		private GuiAttention ensureShowing = null;

		/// <summary>
		/// The isAwake guard lets AddAttention call this before Unity does, while still creating
		/// the list and subscribing only once per instance.
		/// </summary>
		protected override void Awake() {
			if (!isAwake) {
				allAttentions = new List<GuiAttention>();
				EventManager.SubscribeTo(EventManager.Event.OnAttentionHide, OnHideAttention);
				isAwake = true;
			}
		}
		
		protected override void OnStart() { }

		private void Update() { }
		

		protected override RectTransform GetPositionTarget() { return progressBar; }

		public void AddAttention(ResolvedAttention att, Action<ResolvedAttention> onClick) {
			Awake();
			// Hidden attentions never get an icon, so the lookup methods below return early for
			// them instead of searching.
			if(att.Attention.Hidden) return;
			GuiAttention attGui = AttentionFactory.Create();
			attGui.transform.SetParent(transform, false);
			attGui.SetAttention(att);
			if (onClick != null) {
				// The closure captures att, so the callback receives the attention rather than the
				// icon.
				attGui.onClick.AddListener(() => onClick(att));
			}

			attGui.SetHidable(true);
			PositionAttention(attGui);

			allAttentions.Add(attGui);
		}

		public void RemoveAttentions() {
			if (allAttentions != null) {
				allAttentions.Clear();
				transform.Clear();
			}
		}

		public void ReflectAttentionTypeToggle(List<long> toggled) {
			if(allAttentions == null || allAttentions.Count == 0) return;
			Start();
			foreach (var att in allAttentions) {
				// An icon is shown only if its TypeId appears in toggled; an empty list hides
				// every icon.
				if (toggled.Any(t => t == att.GetAttention().Attention.TypeId)) {
					att.Show();
				}
				else {
					att.Hide();
				}
			}
			// Remove all the attentions from the groups, we'll destry the empty groups later
			allAttentions.ForEach(a => RemoveFromGroup(a));
			
			// destroy all the groups, rebuild on the next line... (this forces re-ordering lol)
			transform.GetChildren<GuiAttentionGroup>().ForEach(g => Destroy(g.gameObject));
			
			// The Where is lazy and is evaluated inside GroupAttentions, after all the Show and
			// Hide calls above.
			var activeAttentions = allAttentions.Where(a => a.IsShowing());
			var groups = GroupAttentions(activeAttentions);

			foreach (var group in groups) {
				if (group.Count == 1) {
					// Place the single attention
					PositionAttention(group[0]);
				}
				else {
					// Each multi-icon group gets a new container from the factory; its members are
					// placed into it, and the container sits at their average x.
					GuiAttentionGroup attGroup = AttentionGroupFactory.Create();
					group.ForEach(a => attGroup.PlaceAttention(a));
					PositionGroup(attGroup.GetComponent<RectTransform>(), attGroup);
				}
			}

			// ensureShowing is set by MakeGroupShown during a hide; the group holding it is
			// reopened after the rebuild, then the field is cleared so this happens only once.
			if (ensureShowing != null) {
				var ensureShowingContainer = GetGroup(ensureShowing);
				if (ensureShowingContainer != null) {
					ensureShowingContainer.ToggleContainer(true);
				}
				ensureShowing = null;
			}
		}

		public bool ShownAndEnabled(ResolvedAttention att) {
			if (att.Attention.Hidden) return false;
			GuiAttention attIcon = GetGuiAttention(att);
			// att must be the same instance that was given to AddAttention, because
			// GetGuiAttention matches by reference; the Id-based lookups below match by attention
			// Id instead.
			return attIcon.IsShowing() && attIcon.IsActive();
		}

		public IEnumerable<ResolvedAttention> GetAttentions() {
			return allAttentions.Select(a => a.GetAttention());
		}

		public GuiAttention GetAttentionIcon(ResolvedAttention att) {
			return allAttentions.FirstOrDefault(i => i.GetAttention().Attention.Id == att.Attention.Id);
		}

		public IEnumerable<GuiAttention> GetAttentionIcons(ResolvedAttention att) {
			return allAttentions.Where(i => i.GetAttention().Attention.Id == att.Attention.Id);
		}

		public void ClickAttention(ResolvedAttention att) {
			if (att.Attention.Hidden) return;
			GuiAttention attIcon = GetGuiAttention(att);
			attIcon.onClick.Invoke();
		}

		public void ToggleAttentionGroup(ResolvedAttention att, bool toShow) {
			if (att.Attention.Hidden) return;
			GuiAttentionGroup group = GetGroup(GetGuiAttention(att));
			if (group != null) {
				group.ToggleContainer(toShow);
			}
		}

		private GuiAttention GetGuiAttention(ResolvedAttention att) {
			return allAttentions.FirstOrDefault(dot => dot.GetAttention() == att);
		}

		private bool ShouldBeGrouped(List<GuiAttention> group, GuiAttention att) {
			// A candidate is compared with the group's mean x, not with its nearest member: for
			// members at 100 and 110 the reference is 105. The candidate icon's width is the
			// tolerance passed to Approx.
			float avgGroupX = group.Average(a => GetXOffset(a.GetAttention()));
			float xOffset = GetXOffset(att.GetAttention());
			return BasicUtils.Approx(avgGroupX, xOffset, att.GetComponent<RectTransform>().Size().x);
		}

		private void PositionAttention(GuiAttention att) {
			PositionAttention(att.GetComponent<RectTransform>(), att.GetAttention());
		}

		private void PositionGroup(RectTransform rt, GuiAttentionGroup group) {
			PositionChild(rt, group.GetAttentions().Average(a => GetXOffset(a.GetAttention())));
		}

		private void PositionAttention(RectTransform rt, ResolvedAttention att) {
			PositionChild(rt, GetXOffset(att));
		}

		private void PositionChild(RectTransform rt, float xOffset) {
			rt.transform.SetParent(transform, false);
			// Local y is 0, so every icon and group lies on one horizontal line.
			rt.localPosition = new Vector2(xOffset, 0);
		}

		private float GetXOffset(ResolvedAttention att) {
			// The width comes from this object's RectTransform, not from progressBar: a normalized
			// start of 0.25 on a 400-wide rect gives an offset of 100.
			Vector2 progressSize = GetComponent<RectTransform>().sizeDelta;
			float xOffset = att.GetNormalizedStartTime();
			return xOffset * progressSize.x;
		}

		private void RemoveFromGroup(GuiAttention att) {
			// A grouped icon is parented under its container, so reparenting it to this transform
			// pulls it out of the group.
			if (att.transform.parent != transform) {
				att.transform.SetParent(transform, false);
			}
		}
		
		private GuiAttentionGroup GetGroup(GuiAttention att) {
			if (att.transform.parent != transform) {
				// GetComponentInParent checks the parent itself first and then its ancestors.
				GuiAttentionGroup group = att.transform.parent.gameObject
					.GetComponentInParent<GuiAttentionGroup>();
				return group;
			}

			return null;
		}

		private List<List<GuiAttention>>
			GroupAttentions(IEnumerable<GuiAttention> activeAttentions) {
			List<List<GuiAttention>> allGroups = new List<List<GuiAttention>>();
			// Grouping is first-fit, in the order of allAttentions. Each icon joins the first
			// group whose current average is close enough, and it then shifts that average for
			// later icons.
			foreach (var att in activeAttentions) {
				// Check to see if this attention is too close to any existing group
				var group = allGroups.FirstOrDefault(l => ShouldBeGrouped(l, att));

				bool shouldAddAsSingleton = group == null;

				if (group != null) {
					// non-null, meaning we found an existing group to add to
					group.Add(att);
				}

				if (shouldAddAsSingleton) {
					var singletonGroup = new List<GuiAttention>();
					singletonGroup.Add(att);
					allGroups.Add(singletonGroup);
				}
			}

			return allGroups;
		}

		private void OnHideAttention(MonoBehaviour source, object payload) {
			ResolvedAttention resolvedAtt = payload as ResolvedAttention;
			GuiAttention att =
				allAttentions.First(d => d.GetAttention().Attention.Id == resolvedAtt.Attention.Id);
			Attention actualAtt = att.GetAttention().Attention;
			actualAtt.Hidden = true;
			EventManager.TriggerEvent(EventManager.Event.OnAttentionChanged, this, att.GetAttention().Attention);
			// The neighbour is recorded before the icon is removed and destroyed, because GetGroup
			// needs the icon still parented inside its group.
			MakeGroupShown(att);
			allAttentions.Remove(att);
			Destroy(att.gameObject);
			EventManager.TriggerEvent(EventManager.Event.OnAttentionPatternChange);
		}

		/**
		 * Given an attention, make sure the group containing it is showing
		 * OK to leave the method call off if that exact attention doesn't need to
		 * immediately be displayed immediately after we make this call
		 */
		private void MakeGroupShown(GuiAttention att) {
			// An icon that is not in a group leaves nothing to reopen.
			var group = GetGroup(att);
			if (group == null) {
				ensureShowing = null;
				return;
			}
			// Any member other than the hidden icon is chosen; the gameObject check uses Unity's
			// null test to skip destroyed objects.
			var firstAttention = group.GetAttentions().FirstOrDefault(a =>
				a.gameObject != null && a != att);
			ensureShowing = firstAttention;
		}
	}
}

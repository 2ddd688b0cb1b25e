/*
 * Keeps a stack of attentions hidden through OnAttentionHide events and displays the top one as a
 * single icon. Clicking that icon pops it and raises OnAttentionUndoHide with it. The icon is
 * created from a prefab when the stack first becomes non-empty and is removed when the stack
 * empties.
 */
using System.Collections.Generic;
using SytaRen.AttentionPatterns;
using SytaRen.Extensions;
using SytaRen.Utilities.Extensions;
using UnityEngine;
using Zenject;

namespace SytaRen {
	public class AttentionUndoStack : MonoBehaviour {
		[Inject] public EventManager EventManager { private get; set; }
		
		private Stack<ResolvedAttention> stack;
		private GuiAttention guiAttention = null;
		private bool isStarted = false;

		private void Awake() {
			EventManager.SubscribeTo(EventManager.Event.OnAttentionHide, OnAttentionHide);
		}

		private void Start() {
			// The guard lets Clear and PushAttentions create the stack before Unity calls Start,
			// without recreating it later.
			if (!isStarted) {
				isStarted = true;
				stack = new Stack<ResolvedAttention>();
				UpdateVisual();
			}
		}

		private void Update() { }

		public void Clear() {
			Start();
			stack.Clear();
			UpdateVisual();
		}

		public void PushAttentions(IEnumerable<ResolvedAttention> atts) {
			Start();
			atts.ForEach(a => stack.Push(a));
			UpdateVisual();	
		}

		public void PushAttention(ResolvedAttention att) {
			// The stack is created by Start, so this requires Start to have run first.
			stack.Push(att);
			UpdateVisual();
		}

		public ResolvedAttention PopAttention() {
			// Pop throws on an empty stack; the click handler can only run while the icon exists,
			// which happens only while the stack is non-empty.
			ResolvedAttention att = stack.Pop();
			UpdateVisual();
			return att;
		}

		private void UpdateVisual() {
			if (stack.Count > 0) {
				if (guiAttention == null) {
					guiAttention = this.InstantiatePrefab<GuiAttention>("Instantiate/General/Attention");
					guiAttention.transform.SetParent(transform, false);
					var attRt = guiAttention.GetComponent<RectTransform>();
					// Setting both anchors to the centre pins the icon to the middle of its
					// parent.
					attRt.anchorMin = new Vector2(.5f, .5f);
					attRt.anchorMax = attRt.anchorMin;
					guiAttention.SetHidable(false);
					guiAttention.onClick.AddListener(OnAttentionClicked);
				}
				guiAttention.SetAttention(stack.Peek());
			}
			else {
				transform.Clear();
				// The reference is dropped along with the destroyed children, so the next push
				// builds a fresh icon.
				guiAttention = null;
			}
		}

		private void OnAttentionClicked() {
			var att = PopAttention();
			EventManager.TriggerEvent(EventManager.Event.OnAttentionUndoHide, this, att);
		}

		private void OnAttentionHide(MonoBehaviour source, object payload) {
			var att = payload as ResolvedAttention;
			PushAttention(att);
		}
	}
}

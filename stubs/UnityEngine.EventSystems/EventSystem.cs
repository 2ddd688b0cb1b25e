// Stand-in for Unity's event system (plain, headless): keeps the selected game object and finds the UI graphics
// under a screen point; no input is read.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		/// <summary>
		/// The last enabled event system.
		/// </summary>
		public static EventSystem current { get; set; }

		public GameObject currentSelectedGameObject { get; private set; }

		protected override void OnEnable()
		{
			current = this;
		}

		protected override void OnDisable()
		{
			if (current == this)
				current = null;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		/// <summary>
		/// Fills raycastResults with the active raycast-target graphics whose rect holds the pointer's position, the
		/// topmost first (later in the hierarchy draws on top). Screen and world units are taken as one, as on an
		/// overlay canvas.
		/// </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			var corners = new Vector3[4];
			var hits = new List<Graphic>();
			foreach (Graphic graphic in FindObjectsOfType<Graphic>())
			{
				if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.rectTransform == null)
					continue;
				graphic.rectTransform.GetWorldCorners(corners);
				Vector2 p = eventData.position;
				if (p.x >= corners[0].x && p.x <= corners[2].x && p.y >= corners[0].y && p.y <= corners[2].y)
					hits.Add(graphic);
			}
			foreach (Graphic graphic in hits.OrderByDescending(g => HierarchyOrder(g.transform), Comparer<List<int>>.Create(CompareOrder)))
				raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
		}

		private static List<int> HierarchyOrder(Transform t)
		{
			var order = new List<int>();
			for (; t != null; t = t.parent)
				order.Insert(0, t.GetSiblingIndex());
			return order;
		}

		private static int CompareOrder(List<int> a, List<int> b)
		{
			for (int i = 0; i < a.Count && i < b.Count; i++)
			{
				if (a[i] != b[i])
					return a[i].CompareTo(b[i]);
			}
			return a.Count.CompareTo(b.Count);
		}
	}
}

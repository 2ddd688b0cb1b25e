using System.Collections.Generic;
using UnityEngine;

namespace SytaRen
{
	/// <summary>
	/// Attention icons that lie too close on the progress bar to be told apart. The group shows one
	/// icon with the count; clicking it opens or closes the container with all of the group's icons.
	/// </summary>
	[ResourcePath("Instantiate/General/AttentionGroup")]
	public class GuiAttentionGroup : MonoBehaviour
	{
		[SerializeField]
		private GuiAttention summary = null;

		[SerializeField]
		private RectTransform container = null;

		private readonly List<GuiAttention> attentions = new List<GuiAttention>();

		private void Start()
		{
			summary.onClick.AddListener(() => ToggleContainer(!container.gameObject.activeSelf));
			ToggleContainer(false);
		}

		public void PlaceAttention(GuiAttention attention)
		{
			attentions.Add(attention);
			attention.transform.SetParent(container, false);
			// The summary stands for the first icon placed, with the group's size as its number.
			summary.SetAttention(attentions[0].GetAttention());
			summary.SetNumber(attentions.Count);
		}

		public IEnumerable<GuiAttention> GetAttentions()
		{
			return attentions;
		}

		public void ToggleContainer(bool isOpen)
		{
			container.gameObject.SetActive(isOpen);
		}
	}
}

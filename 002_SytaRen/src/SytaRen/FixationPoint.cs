/*
 * Holds a circle image and a label, and looks up a MarkdownTrigger on the same object when it is
 * first requested.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen
{
	public class FixationPoint : MonoBehaviour
	{
		[SerializeField]
		private Image circle = null;

		[SerializeField]
		private TMPro.TMP_Text label = null;

		private MarkdownTrigger markdown = null;

		void Awake()
		{
		}

		void Start()
		{
		}

		void Update()
		{
		}

		public MarkdownTrigger GetMarkdownTrigger()
		{
			// A found component is cached, but a missing one is looked up again on the next call.
			if (markdown == null)
			{
				markdown = GetComponent<MarkdownTrigger>();
			}

			return markdown;
		}

		public Image GetCircle()
		{
			return circle;
		}

		public TMPro.TMP_Text GetLabel()
		{
			return label;
		}

	}
}

// Stand-in for Unity's UI (plain, headless): the base of the automatic layouts; it places nothing, the project positions its own rects.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
	}
}

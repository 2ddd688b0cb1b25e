// Stand-in for Unity's UI (plain, headless): a layout that sets its children in a column.
namespace UnityEngine.UI
{
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override bool IsVertical => true;
	}
}

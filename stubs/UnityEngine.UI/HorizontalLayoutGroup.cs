// Stand-in for Unity's UI (plain, headless): a layout that sets its children in a row.
namespace UnityEngine.UI
{
	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override bool IsVertical => false;
	}
}

// Stand-in for Unity's UI (plain, headless): rebuilds the automatic layout of a rect. The layout groups here place
// nothing and the preferred sizes are computed when read, so there is nothing to rebuild.
namespace UnityEngine.UI
{
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}
}

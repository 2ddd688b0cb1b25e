// Stand-in for Unity's UI (plain, headless): a component that tells the layout its preferred size.
namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		float preferredWidth { get; }

		float preferredHeight { get; }
	}
}

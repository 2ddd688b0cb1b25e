// Stand-in for Unity's UI (plain, headless): a graphic that masks may clip; nothing is clipped here.
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
	}
}

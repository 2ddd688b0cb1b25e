// Stand-in for TextMesh Pro, a text renderer (plain): whether a text breaks its lines at the width of its rect.
namespace TMPro
{
	public enum TextWrappingModes
	{
		NoWrap = 0,
		Normal = 1
	}
}

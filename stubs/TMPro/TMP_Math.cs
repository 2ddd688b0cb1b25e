// Stand-in for TextMesh Pro, a text renderer (plain): the bound that stands for an unlimited text area.
namespace TMPro
{
	public static class TMP_Math
	{
		public const int INT_MAX = 2147483647;
	}
}

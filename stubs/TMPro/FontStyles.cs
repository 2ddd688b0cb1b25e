// Stand-in for TextMesh Pro, a text renderer (plain): the style flags of a text.
using System;

namespace TMPro
{
	[Flags]
	public enum FontStyles
	{
		Normal = 0,
		Bold = 1,
		Italic = 2
	}
}

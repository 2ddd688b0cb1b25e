// Stand-in for TextMesh Pro, a text renderer (plain): one character of a text after its rich-text tags are parsed.
namespace TMPro
{
	public struct TextProcessingElement
	{
		public uint unicode;
	}
}

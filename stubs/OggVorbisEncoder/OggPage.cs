// Stand-in for the OggVorbisEncoder library (plain, headless): takes the calls and writes no audio; it emits no Ogg pages.
namespace OggVorbisEncoder
{
	public class OggPage
	{
		public byte[] Header { get; set; } = new byte[0];
		public byte[] Body { get; set; } = new byte[0];
	}
}

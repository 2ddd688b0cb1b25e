// Stand-in for the OggVorbisEncoder library (plain, headless): takes the calls and writes no audio; it emits no Ogg pages.
namespace OggVorbisEncoder
{
	public class OggPacket
	{
		/// <summary>True for the packet that ends the stream.</summary>
		public bool EndOfStream { get; set; }
	}
}

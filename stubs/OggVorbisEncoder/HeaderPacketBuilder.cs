// Stand-in for the OggVorbisEncoder library (plain, headless): takes the calls and writes no audio; it emits no Ogg pages.
namespace OggVorbisEncoder
{
	public class HeaderPacketBuilder
	{
		public OggPacket BuildInfoPacket(VorbisInfo info)
		{
			return new OggPacket();
		}

		public OggPacket BuildCommentsPacket(Comments comments)
		{
			return new OggPacket();
		}

		public OggPacket BuildBooksPacket(VorbisInfo info)
		{
			return new OggPacket();
		}
	}
}

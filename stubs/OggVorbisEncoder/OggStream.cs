// Stand-in for the OggVorbisEncoder library (plain, headless): takes the calls and writes no audio; it emits no Ogg pages.
namespace OggVorbisEncoder
{
	/// <summary>Takes packets and gives no pages; it is finished once the end-of-stream packet is in.</summary>
	public class OggStream
	{
		public bool Finished { get; private set; }

		public OggStream(int serialNumber)
		{
		}

		public void PacketIn(OggPacket packet)
		{
			if(packet.EndOfStream)
				Finished = true;
		}

		public bool PageOut(ref OggPage page, bool force)
		{
			return false;
		}
	}
}

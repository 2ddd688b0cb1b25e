// Stand-in for the OggVorbisEncoder library (plain, headless): takes the calls and writes no audio; it emits no Ogg pages.
namespace OggVorbisEncoder
{
	/// <summary>Takes the samples and encodes none; after WriteEndOfStream it gives one end-of-stream packet.</summary>
	public class ProcessingState
	{
		private bool endOfStreamWritten;
		private bool endOfStreamSent;

		private ProcessingState()
		{
		}

		public static ProcessingState Create(VorbisInfo info)
		{
			return new ProcessingState();
		}

		public void WriteData(float[][] data, int length)
		{
		}

		public void WriteEndOfStream()
		{
			endOfStreamWritten = true;
		}

		public bool PacketOut(ref OggPacket packet)
		{
			if(!endOfStreamWritten || endOfStreamSent)
				return false;
			endOfStreamSent = true;
			packet = new OggPacket { EndOfStream = true };
			return true;
		}
	}
}

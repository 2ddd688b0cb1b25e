// Stand-in for the OggVorbisEncoder library (plain, headless): takes the calls and writes no audio; it emits no Ogg pages.
namespace OggVorbisEncoder
{
	public class VorbisInfo
	{
		public int Channels { get; }

		private VorbisInfo(int channels)
		{
			Channels = channels;
		}

		public static VorbisInfo InitVariableBitRate(int channels, int sampleRate, float baseQuality)
		{
			return new VorbisInfo(channels);
		}
	}
}

// Stand-in for Unity's networking (plain, headless, on HttpClient): receives an audio file and turns it into an
// AudioClip. Only PCM and float WAV are decoded here; any other format (MPEG, Ogg Vorbis) gives an empty clip.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandlerAudioClip : DownloadHandler
	{
		private readonly AudioType audioType;
		private AudioClip clip;

		public DownloadHandlerAudioClip(string url, AudioType audioType)
		{
			this.audioType = audioType;
		}

		/// <summary>
		/// Whether the clip may play before it is fully downloaded; here the clip is always made from the whole body.
		/// </summary>
		public bool streamAudio { get; set; }

		private AudioClip GetClip()
		{
			if (clip == null && data != null)
				clip = Decode(data);
			return clip;
		}

		public static AudioClip GetContent(UnityWebRequest www)
		{
			var handler = www.downloadHandler as DownloadHandlerAudioClip;
			if (handler == null)
				throw new InvalidOperationException("The UnityWebRequest has no DownloadHandlerAudioClip.");
			return handler.GetClip();
		}

		private AudioClip Decode(byte[] bytes)
		{
			if (audioType != AudioType.WAV && !IsWav(bytes))
			{
				Debug.LogWarning("DownloadHandlerAudioClip: " + audioType + " is not decoded headless; the clip is empty.");
				return AudioClip.Create("", 0, 1, 44100, false);
			}
			return DecodeWav(bytes);
		}

		private static bool IsWav(byte[] bytes)
		{
			return bytes.Length >= 12 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF" && Encoding.ASCII.GetString(bytes, 8, 4) == "WAVE";
		}

		/// <summary>
		/// Reads the fmt and data chunks of a RIFF WAVE file: 8, 16, 24 or 32 bit integer PCM, or 32 bit float.
		/// </summary>
		private static AudioClip DecodeWav(byte[] bytes)
		{
			using (var reader = new BinaryReader(new MemoryStream(bytes)))
			{
				reader.ReadBytes(12);
				int format = 1, channels = 1, frequency = 44100, bits = 16;
				while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
				{
					string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
					int size = reader.ReadInt32();
					long next = reader.BaseStream.Position + size + (size & 1);
					if (id == "fmt ")
					{
						format = reader.ReadInt16();
						channels = reader.ReadInt16();
						frequency = reader.ReadInt32();
						reader.ReadInt32();
						reader.ReadInt16();
						bits = reader.ReadInt16();
					}
					else if (id == "data")
					{
						size = (int)Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position);
						int bytesPerSample = bits / 8;
						int count = size / bytesPerSample;
						var samples = new float[count];
						for (int i = 0; i < count; i++)
							samples[i] = ReadSample(reader, format, bits);
						var result = AudioClip.Create("", count / channels, channels, frequency, false);
						result.SetData(samples, 0);
						return result;
					}
					reader.BaseStream.Position = next;
				}
			}
			throw new InvalidDataException("The WAV file has no data chunk.");
		}

		private static float ReadSample(BinaryReader reader, int format, int bits)
		{
			switch (bits)
			{
				case 8:
					return (reader.ReadByte() - 128) / 128f;
				case 16:
					return reader.ReadInt16() / 32768f;
				case 24:
					byte[] b = reader.ReadBytes(3);
					return ((b[0] << 8 | b[1] << 16 | b[2] << 24) >> 8) / 8388608f;
				default:
					return format == 3 ? reader.ReadSingle() : reader.ReadInt32() / 2147483648f;
			}
		}
	}
}

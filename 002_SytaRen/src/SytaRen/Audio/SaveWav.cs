using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace SytaRen.Audio
{
    /// <summary>
    /// Writes audio as a 16-bit PCM WAV file: a RIFF header with a "fmt " and a "data" chunk, then
    /// the interleaved samples.
    /// </summary>
    public static class SaveWav
    {
        private const int HEADER_SIZE = 44;
        private const short BITS_PER_SAMPLE = 16;

        public static byte[] ToWavBytes(AudioClip clip)
        {
            var samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);
            return ToWavBytes(samples, clip.frequency, clip.channels);
        }

        /// <summary>
        /// Samples are interleaved floats in -1..1; values outside are clipped.
        /// </summary>
        public static byte[] ToWavBytes(float[] samples, int sampleRate, int channels)
        {
            int dataSize = samples.Length * 2;
            using (var stream = new MemoryStream(HEADER_SIZE + dataSize))
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(HEADER_SIZE - 8 + dataSize);
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));

                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write((short)1); // PCM
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(sampleRate * channels * BITS_PER_SAMPLE / 8); // bytes per second
                writer.Write((short)(channels * BITS_PER_SAMPLE / 8)); // block align
                writer.Write(BITS_PER_SAMPLE);

                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataSize);
                foreach (float sample in samples)
                {
                    writer.Write((short)Math.Round(Math.Max(-1f, Math.Min(1f, sample)) * short.MaxValue));
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}

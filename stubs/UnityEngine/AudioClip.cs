// Stand-in for the Unity engine (plain, headless): audio samples held in memory (interleaved floats).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_Data;

        AudioClip() { }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                m_Data = new float[lengthSamples * channels]
            };
        }

        /// <summary>Copies samples from offsetSamples on into data, wrapping round the end of the clip.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0) return false;
            int start = ((offsetSamples * channels) % m_Data.Length + m_Data.Length) % m_Data.Length;
            for (int i = 0; i < data.Length; i++) data[i] = m_Data[(start + i) % m_Data.Length];
            return true;
        }

        /// <summary>Copies data into the clip from offsetSamples on, wrapping round the end of the clip.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0) return false;
            int start = ((offsetSamples * channels) % m_Data.Length + m_Data.Length) % m_Data.Length;
            for (int i = 0; i < data.Length && i < m_Data.Length; i++) m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }
    }
}

// Stand-in for the Unity engine (plain, headless): plays a clip silently; isPlaying holds for the clip's length of Time.time.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_StartTime;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool isPlaying => m_Playing && clip != null && Time.time - m_StartTime < clip.length;

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Time.time;
        }

        public void Stop() => m_Playing = false;
    }
}

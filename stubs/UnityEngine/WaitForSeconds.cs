// Stand-in for the Unity engine (plain, headless): waits the given seconds of scaled Time.time.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }
}

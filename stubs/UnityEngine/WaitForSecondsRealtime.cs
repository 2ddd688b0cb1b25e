// Stand-in for the Unity engine (plain, headless): waits the given seconds of Time.realtimeSinceStartup.
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Seconds;
        float m_WaitUntil = -1f;

        public WaitForSecondsRealtime(float time) => m_Seconds = time;

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + m_Seconds;
                if (Time.realtimeSinceStartup < m_WaitUntil) return true;
                m_WaitUntil = -1f;
                return false;
            }
        }
    }
}

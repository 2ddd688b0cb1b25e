// Stand-in for the Unity engine (plain, headless): a running coroutine, stepped by the EngineLoop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Done;
        internal System.Func<bool> m_Ready;
        internal Coroutine m_NestedChild;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }
    }
}

// Stand-in for the Unity engine (plain, headless): an operation a coroutine can wait on until isDone.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;

        public virtual bool isDone => m_IsDone;

        public virtual float progress => m_IsDone ? 1f : 0f;

        /// <summary>Marks the operation done.</summary>
        protected internal void SetDone() => m_IsDone = true;
    }
}

// Stand-in for the Unity engine (plain, headless): a component on a GameObject; the lookups hand on to its GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        GameObject m_GameObject;

        internal void Attach(GameObject owner) => m_GameObject = owner;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set
            {
                if (m_GameObject != null) m_GameObject.name = value;
                else base.name = value;
            }
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        internal virtual void DestroyNow()
        {
            // A Transform is left in place without any message here, whereas Unity refuses to
            // destroy a Transform and logs an error.
            if (m_Destroyed || this is Transform) return;
            m_GameObject?.ComponentList.Remove(this);
            m_Destroyed = true;
        }
    }
}

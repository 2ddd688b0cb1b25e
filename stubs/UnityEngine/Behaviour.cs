// Stand-in for the Unity engine (plain, headless): a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                OnEnabledChanged();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && gameObject != null && gameObject.activeInHierarchy;

        internal virtual void OnEnabledChanged() { }
    }
}

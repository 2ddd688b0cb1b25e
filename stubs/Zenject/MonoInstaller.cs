// Small working replacement for Zenject (dependency injection): an installer that is a component of the
// scene context's GameObject.
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        [Inject]
        private DiContainer container;

        protected DiContainer Container
        {
            get { return container; }
        }

        public virtual void InstallBindings()
        {
        }
    }
}

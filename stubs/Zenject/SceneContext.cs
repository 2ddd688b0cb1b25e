// Small working replacement for Zenject (dependency injection): the scene context runner. It builds
// the container, runs its MonoInstallers, then resolves the NonLazy roots and calls Initialize on the
// IInitializable bindings, the part Unity does when a scene with a SceneContext loads. Here the host
// (or a test) adds it to a GameObject with its installers and calls Run (or Install, then Resolve).
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class SceneContext : MonoBehaviour
    {
        private readonly List<MonoInstaller> installers = new List<MonoInstaller>();

        public DiContainer Container { get; private set; }

        public IEnumerable<MonoInstaller> Installers
        {
            get { return installers; }
            set
            {
                installers.Clear();
                installers.AddRange(value);
            }
        }

        /// <summary>The values of the NonLazy bindings, once Resolve has run.</summary>
        public List<object> Roots { get; private set; }

        /// <summary>The instances whose Initialize was called, once Resolve has run.</summary>
        public List<IInitializable> Initialized { get; private set; }

        public void Run()
        {
            Install();
            Resolve();
        }

        /// <summary>Creates the container and runs InstallBindings of every installer.</summary>
        public void Install()
        {
            Container = new DiContainer();
            Container.ContextGameObject = gameObject;
            foreach (var installer in installers)
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
        }

        /// <summary>Resolves the NonLazy roots, then initializes the IInitializable bindings.</summary>
        public void Resolve()
        {
            Roots = Container.ResolveRoots();
            Initialized = Container.InitializeAll();
        }
    }
}

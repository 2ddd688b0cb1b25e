/*
 * Zenject factory for IMicrophone; Custom builds a UnityMicrophone through the injected container,
 * so its own dependencies are injected.
 */
using Zenject;

namespace SytaRen.Audio
{
    public class MicrophoneFactory : PlaceholderFactory<IMicrophone>
    {

        public class Custom : IFactory<IMicrophone>
        {
            [Inject] public DiContainer Container { private get; set; }

            public IMicrophone Create()
            {
                return Container.Instantiate<UnityMicrophone>();
            }
        }
    }
}

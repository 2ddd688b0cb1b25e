// Stand-in for the Unity engine (plain, headless): the component that hears the scene's audio; nothing is heard headless.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
    }
}

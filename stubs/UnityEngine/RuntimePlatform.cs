// Stand-in for the Unity engine (plain, headless): the desktop platforms a player runs on (Unity's values).
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }
}

// Stand-in for the Unity engine (plain, headless): facts about the graphics device.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static bool graphicsUVStartsAtTop => false;
    }
}

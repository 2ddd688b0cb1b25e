// Stand-in for the Unity engine (plain, headless): Unity's random number source. The code names it in a using alias
// and calls nothing on it.
namespace UnityEngine
{
    public static class Random
    {
    }
}

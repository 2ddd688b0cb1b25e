// Stand-in for the Unity engine (plain, headless): Unity's assertions. The code imports this namespace and calls
// nothing in it.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

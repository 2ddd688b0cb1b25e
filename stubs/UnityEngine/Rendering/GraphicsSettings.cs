// Stand-in for the Unity engine (plain, headless): the render pipeline settings. The code imports this namespace and
// calls nothing in it.
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
    }
}

// Stand-in for the Unity engine (plain, headless): how a cursor image is drawn.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0
    }
}

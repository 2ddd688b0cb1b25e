// Stand-in for the Unity engine (plain, headless): the root of a UI; nothing is drawn. A root Canvas spans the Screen.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }

        public static void ForceUpdateCanvases() { }
    }
}

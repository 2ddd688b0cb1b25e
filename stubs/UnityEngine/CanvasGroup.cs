// Stand-in for the Unity engine (plain, headless): the alpha of a UI subtree.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

// Stand-in for the Unity engine (plain, headless): a camera that draws nothing. Nothing is tagged headless, so main is
// the first camera on an active GameObject (none unless something adds one).
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();

        public int pixelWidth => Screen.width;

        public int pixelHeight => Screen.height;

        public RenderTexture targetTexture { get; set; }

        /// <summary>Nothing is drawn headless.</summary>
        public void Render() { }
    }
}

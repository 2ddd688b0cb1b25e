// Stand-in for the Unity engine (plain, headless): a render target; nothing is rendered into it headless.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height);

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height);

        public static void ReleaseTemporary(RenderTexture temp) { }
    }
}

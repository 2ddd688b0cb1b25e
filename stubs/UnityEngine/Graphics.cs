// Stand-in for the Unity engine (plain, headless): the GPU copy calls; nothing is drawn headless.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }

        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }
    }
}

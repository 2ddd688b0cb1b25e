// Stand-in for the Unity engine (plain, headless): screen captures; there is no screen image headless.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture) { }
    }
}

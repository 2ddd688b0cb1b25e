// Stand-in for the Unity engine (plain, headless): a fixed 1920 x 1080 screen at 96 dpi, that offers that one
// resolution; SetResolution keeps the size.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1920;

        public static int height => 1080;

        public static float dpi => 96f;

        public static bool fullScreen { get; set; } = true;

        public static Resolution currentResolution => new Resolution { width = width, height = height };

        public static Resolution[] resolutions => new[] { currentResolution };

        public static void SetResolution(int width, int height, bool fullscreen) => fullScreen = fullscreen;
    }
}

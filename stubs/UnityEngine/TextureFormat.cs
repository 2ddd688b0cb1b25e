// Stand-in for the Unity engine (plain, headless): texture pixel formats (pixels are kept as RGBA whatever the format is).
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3
    }
}

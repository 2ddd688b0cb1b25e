// Stand-in for the Unity engine (plain, headless): audio file types (Unity's values), the ones the code names.
namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20
    }
}

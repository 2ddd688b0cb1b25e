// Stand-in for the Unity engine (plain, headless): key codes (Unity's values), the ones the code names.
namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        RightArrow = 275,
        LeftArrow = 276
    }
}

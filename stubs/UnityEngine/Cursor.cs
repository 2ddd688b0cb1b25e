// Stand-in for the Unity engine (plain, headless): the mouse cursor, held and never drawn.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}

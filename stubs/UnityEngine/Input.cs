// Stand-in for the Unity engine (plain, headless): no input device: the mouse rests at zero and no key is ever pressed.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;

        public static bool GetKey(KeyCode key) => false;

        public static bool GetKeyUp(KeyCode key) => false;
    }
}

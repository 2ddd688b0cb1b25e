// Stand-in for the Unity engine (plain, headless): the base of the instructions a coroutine yields.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}

// Stand-in for the Unity engine (plain, headless): scene management. Headless there is only the scene the host
// builds; the code imports this namespace and calls nothing in it.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}

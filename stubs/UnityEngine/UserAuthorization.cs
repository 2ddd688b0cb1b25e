// Stand-in for the Unity engine (plain, headless): the permissions a player can ask for.
namespace UnityEngine
{
    public enum UserAuthorization
    {
        Microphone = 2
    }
}

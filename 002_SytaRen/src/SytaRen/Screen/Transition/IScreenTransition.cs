using SytaRen.Screen.Controller;


namespace SytaRen.Screen.Transition
{
    /// <summary>
    /// A deferred change of the screen stack.
    /// </summary>
    public interface IScreenTransition
    {
        void Invoke(IScreenController sc);
    }
}

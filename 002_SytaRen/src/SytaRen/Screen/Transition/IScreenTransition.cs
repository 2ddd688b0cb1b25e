using System;

using SytaRen.Screen.Controller;


namespace SytaRen.Screen.Transition
{
    /// <summary>
    /// A deferred change of the screen stack.
    /// </summary>
    public interface IScreenTransition
    {
        /// <summary>
        /// The screen type the transition leads to.
        /// </summary>
        Type DestinationScreen { get; }

        void Invoke(IScreenController sc);
    }
}

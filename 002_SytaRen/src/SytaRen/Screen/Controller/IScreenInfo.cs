using UnityEngine;

namespace SytaRen.Screen.Controller
{
    /// <summary>
    /// Read access to the screen stack and the fixed-size GUI.
    /// </summary>
    public interface IScreenInfo
    {
        /// <summary>
        /// The width and height of the GUI in pixels.
        /// </summary>
        Vector2 GuiSize { get; }

        /// <summary>
        /// The screen below the current one, or null.
        /// </summary>
        IGuiScreen GetPreviousScreen();

        /// <summary>
        /// The screen on top of the stack, or null.
        /// </summary>
        IGuiScreen GetCurrentScreen();

        /// <summary>
        /// The topmost screen of type T, or null when none is showing.
        /// </summary>
        T GetTopScreen<T>() where T : class, IGuiScreen;
    }
}

/*
 * Contract for screen navigation and GUI placement: push, pop or reset a stack of IGuiScreen
 * types, get typed screens back, and get Rects for UI objects.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Screen.Controller
{
    /// <summary>
    /// Changes the screen stack and places things on the fixed-size GUI.
    /// </summary>
    public interface IScreenController : IScreenInfo
    {
        T PushScreen<T>(bool reset = true, bool refresh = true, Action<T> beforeShow = null) where T : class, IGuiScreen;

        /// <summary>
        /// When exactly two bools are passed, C# overload resolution picks this overload, since it
        /// needs no default arguments. To reach the first overload, name the arguments or pass
        /// beforeShow.
        /// </summary>
        T PushScreen<T>(bool bypassTransition, bool invokeEndEvent) where T : class, IGuiScreen;

        T SecureScreen<T>(bool reset = true, bool refresh = true, Action<T> beforeShow = null) where T : class, IGuiScreen;

        IGuiScreen PopScreen(bool refreshPrevious = true);

        T ResetScreenStackTo<T>(bool popLast = true, bool pushIfNotFound = true, bool refresh = true) where T : class, IGuiScreen;

        Rect GetGUIPosition(MonoBehaviour behaviour);

        Rect GetGUIPosition(RectTransform rect, bool withLossyScale = true);

        Rect GetGUIPosition(Image image);
    }
}

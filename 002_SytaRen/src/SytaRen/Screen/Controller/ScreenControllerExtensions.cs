/*
 * Extension methods on any IScreenController that push or secure a screen while folding extra
 * setup into the beforeShow hook. The argument overloads wrap the caller's hook in one that first
 * calls Initialize with the given arguments and then the caller's hook, if one was given. The tab
 * overloads push through PushScreen and then select a tab on the returned screen.
 */
using System;

using UnityEngine;

using Zenject;


namespace SytaRen.Screen.Controller
{
    public static class ScreenControllerExtensions
    {
        /// <summary>
        /// With ScreenController, beforeShow runs inside PushScreen, so the tab is selected after
        /// that hook, on the instance it returns.
        /// </summary>
        public static T PushTabScreen<T>(this IScreenController controller, bool reset = true, bool refresh = true, Action<T> beforeShow = null, int targetTabIndex = 0) where T : GuiTabScreen
        {
            var screen = controller.PushScreen<T>(reset, refresh, beforeShow);
            // With ScreenController, a screen with async jobs that must finish before showing is
            // not shown yet at this point, so the tab is set before it appears.
            screen.SetSelectedTab(targetTabIndex);

            return screen;
        }

        public static T PushTabScreen<T, Arg>(this IScreenController controller, Arg screenArgument, bool reset = true, bool refresh = true, Action<T> beforeShow = null, int targetTabIndex = 0) where T : GuiTabScreen, IInitializable<Arg>
        {
            // Initialize comes first, so the caller's hook already sees the screen set up with its
            // argument; a null hook is skipped.
            Action<T> before = (t) =>
            {
                t.Initialize(screenArgument);
                beforeShow?.Invoke(t);
            };

            // Goes through the plain tab overload, so the tab is still selected once, after the
            // wrapped hook.
            return controller.PushTabScreen<T>(reset, refresh, before, targetTabIndex);
        }

        /// <summary>
        /// Same as the one-argument form, with both arguments passed to Initialize in order.
        /// </summary>
        public static T PushTabScreen<T, Arg1, Arg2>(this IScreenController controller, Arg1 firstArgument, Arg2 secondArgument, bool reset = true, bool refresh = true, Action<T> beforeShow = null, int targetTabIndex = 0) where T : GuiTabScreen, IInitializable<Arg1, Arg2>
        {
            Action<T> before = (t) =>
            {
                t.Initialize(firstArgument, secondArgument);
                beforeShow?.Invoke(t);
            };

            return controller.PushTabScreen<T>(reset, refresh, before, targetTabIndex);
        }

        /// <summary>
        /// Plain push: the screen gets Initialize(screenArgument) in its hook and no tab is
        /// selected.
        /// </summary>
        public static T PushScreen<T, Arg>(this IScreenController controller, Arg screenArgument, bool reset = true, bool refresh = true, Action<T> beforeShow = null) where T : class, IGuiScreen, IInitializable<Arg>
        {
            Action<T> before = (t) =>
            {
                t.Initialize(screenArgument);
                beforeShow?.Invoke(t);
            };

            return controller.PushScreen<T>(reset, refresh, before);
        }

        public static T PushScreen<T, Arg1, Arg2>(this IScreenController controller, Arg1 firstArgument, Arg2 secondArgument, bool reset = true, bool refresh = true, Action<T> beforeShow = null) where T : class, IGuiScreen, IInitializable<Arg1, Arg2>
        {
            Action<T> before = (t) =>
            {
                t.Initialize(firstArgument, secondArgument);
                beforeShow?.Invoke(t);
            };

            return controller.PushScreen<T>(reset, refresh, before);
        }

        /// <summary>
        /// With ScreenController, if the current screen is already of type T, this hook runs on
        /// that existing instance, so it is initialized again instead of a new one being created.
        /// </summary>
        public static T SecureScreen<T, Arg>(this IScreenController controller, Arg screenArgument, bool reset = true, bool refresh = true, Action<T> beforeShow = null) where T : class, IGuiScreen, IInitializable<Arg>
        {
            Action<T> before = (t) =>
            {
                t.Initialize(screenArgument);
                beforeShow?.Invoke(t);
            };

            return controller.SecureScreen<T>(reset, refresh, before);
        }

        public static T SecureScreen<T, Arg1, Arg2>(this IScreenController controller, Arg1 firstArgument, Arg2 secondArgument, bool reset = true, bool refresh = true, Action<T> beforeShow = null) where T : class, IGuiScreen, IInitializable<Arg1, Arg2>
        {
            Action<T> before = (t) =>
            {
                t.Initialize(firstArgument, secondArgument);
                beforeShow?.Invoke(t);
            };

            return controller.SecureScreen<T>(reset, refresh, before);
        }
    }
}

using System;

using UnityEngine;

using SytaRen.Screen.Controller;


namespace SytaRen.Screen.Transition
{
    /// <summary>
    /// Wraps a deferred action on a screen controller together with the screen type it leads to, so
    /// a transition can be passed around as event data and run later.
    /// </summary>
    public class ScreenTransition : IScreenTransition
    {

        /// <summary>
        /// Deligate for performing the transition
        /// </summary>
        private readonly Action<IScreenController> invoke;

        /// <summary>
        /// The destination screen of the transition
        /// </summary>
        public Type DestinationScreen { get; private set; }




        /// <summary>
        /// Constructor for a screen transition
        /// </summary>
        /// <param name="invoke">Deligate for performing the transition</param>
        /// <param name="destinationScreen">The destination screen of the transition</param>
        private ScreenTransition(Action<IScreenController> invoke, Type destinationScreen)
        {
            // The delegate is stored as given; Invoke calls it without a null check, so a null
            // delegate fails only when the transition runs.
            this.invoke = invoke;
            DestinationScreen = destinationScreen;
        }

        /// <summary>
        /// Invokes the screen transition
        /// </summary>
        /// <param name="sc">The screen controller to use for the transition</param>
        public void Invoke(IScreenController sc)
        {
            invoke(sc);
        }


        /// <summary>
        /// Creates a custom transition for the controller
        /// </summary>
        /// <typeparam name="Screen">The screens destination type</typeparam>
        /// <param name="transition">Callback of the transition</param>
        /// <returns>The screen transition</returns>
        public static ScreenTransition CreateCustomTransition<Screen>(Action<IScreenController> transition) where Screen : class, IGuiScreen
        {
            // The destination type is recorded only as metadata; the callback may push, secure or
            // do anything else, and nothing checks that it reaches this type.
            return new ScreenTransition(transition, typeof(Screen));
        }

        /// <summary>
        /// Creates a push screen transition
        /// </summary>
        /// <typeparam name="Screen">The screens destination type</typeparam>
        /// <returns>The screen transition</returns>
        public static ScreenTransition CreatePushTransition<Screen>() where Screen : class, IGuiScreen
        {
            // Captures no state, so one instance can be reused for any number of pushes.
            return new ScreenTransition((sc) => sc.PushScreen<Screen>(), typeof(Screen));
        }

        /// <summary>
        /// Creates a secure screen transition
        /// </summary>
        /// <typeparam name="Screen">The screens destination type</typeparam>
        /// <returns>The screen transition</returns>
        public static ScreenTransition CreateSecureTransition<Screen>() where Screen : class, IGuiScreen
        {
            // Unlike a push, a secure transition reuses the current screen when it is already of
            // this type instead of creating a new one.
            return new ScreenTransition((sc) => sc.SecureScreen<Screen>(), typeof(Screen));
        }


        /// <summary>
        /// Creates a push screen transition
        /// </summary>
        /// <typeparam name="Screen">The screens destination type</typeparam>
        /// <returns>The screen transition</returns>
        public static ScreenTransition CreatePushTransition<Screen, Arg>(Arg arguments) where Screen : class, IGuiScreen, IInitializable<Arg>
        {
            // The arguments are captured now but applied only when the screen is created, before
            // it is shown, so later changes to a mutable argument are visible.
            return new ScreenTransition((sc) => sc.PushScreen<Screen>(beforeShow: (s) => s.Initialize(arguments)), typeof(Screen));
        }

        /// <summary>
        /// Creates a push screen transition
        /// </summary>
        /// <typeparam name="Screen">The screens destination type</typeparam>
        /// <returns>The screen transition</returns>
        public static ScreenTransition CreatePushTransition<Screen, Arg1, Arg2>(Arg1 argument1, Arg2 argument2) where Screen : class, IGuiScreen, IInitializable<Arg1, Arg2>
        {
            // Both arguments are applied in one Initialize call before the screen is shown.
            return new ScreenTransition((sc) => sc.PushScreen<Screen>(beforeShow: (s) => s.Initialize(argument1, argument2)), typeof(Screen));
        }
    }
}

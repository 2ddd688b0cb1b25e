using System;
using System.Collections.Generic;
using SytaRen.Screen.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Screen
{
    /// <summary>
    /// A screen handled by the screen controller.
    /// </summary>
    public interface IGuiScreen : IShowable
    {
        GameObject gameObject { get; }

        Transform transform { get; }

        string name { get; set; }

        /// <summary>
        /// Called once by the controller right after the screen is created.
        /// </summary>
        void Construct(ScreenController controller);

        /// <summary>
        /// Places the screen last among its siblings, so it is drawn above them.
        /// </summary>
        void MoveToTop();

        /// <summary>
        /// An overlay keeps the screens below it visible.
        /// </summary>
        bool IsOverlay();

        /// <summary>
        /// The menu options while this screen is on top; null hides the menu.
        /// </summary>
        GuiMenu.MenuOption[] GetMenuOptions();

        /// <summary>
        /// The screen types pushed together with this one, directly below it; null for none.
        /// </summary>
        IEnumerable<Type> RequiredSubscreens();

        Selectable GetFirstSelectable();

        string GetScreenNameKey();

        /// <summary>
        /// The screen's name in the current language.
        /// </summary>
        string GetLocalizedName();

        void CollectCustomData(DataCollector data);
    }
}

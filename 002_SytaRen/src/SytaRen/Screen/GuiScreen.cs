/*
 * Gives every screen shared lifecycle timing, localisation and event cleanup. Construct, Show and
 * Hide record UTC timestamps that CollectCustomData reports as seconds elapsed. Subclasses
 * override the virtual members to provide menus, subscreens, navigation and loading images; the
 * base versions return null or do nothing. GuiTabScreen adds access to a tab controller assigned
 * in the editor.
 */
using System;
using System.Collections.Generic;
using SytaRen.Screen.Controller;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen
{
    /// <summary>
    /// Base class for a logical screen
    /// </summary>
    public abstract class GuiScreen : MonoBehaviour, IGuiScreen
    {
        /// <summary>
        /// Each stays null until its event happens, and is then reported as null.
        /// </summary>
        private DateTime? showTime = null;
        private DateTime? constructTime = null;
        private DateTime? hideTime = null;

        [Inject]
        public EventManager EventManager { protected get; set; }

        protected SytaRen.Screen.Controller.IScreenInfo Controller { get; private set; }

        /// <summary>
        /// The controller is kept only through its IScreenInfo view.
        /// </summary>
        public void Construct(ScreenController controller)
        {
            Controller = controller;
            constructTime = DateTime.UtcNow;
        }

        public abstract string GetScreenNameKey();

        public string GetLocalizedName()
        {
            // The screen's name key is looked up in the current language.
            return SmartLocalization.LanguageManager.Instance.GetTextValue(GetScreenNameKey());
        }

        public void MoveToTop()
        {
            // As the last sibling it is drawn after its siblings, so it appears on top of them.
            transform.SetAsLastSibling();
        }

        /// <summary>
        /// The base version only records when the screen was shown and returns 0.
        /// </summary>
        public virtual float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            showTime = DateTime.UtcNow;
            return 0;
        }

        public virtual float Hide(bool immediately)
        {
            // Records when the screen was hidden; overriders should keep this to keep the timing
            // data.
            hideTime = DateTime.UtcNow;
            return 0;
        }

        public virtual void CollectCustomData(DataCollector data)
        {
            DateTime now = DateTime.UtcNow;
            using (data.Prefix("Screen"))
            {
                // Seconds since the event, e.g. shown 5 seconds before collection gives 5.0; null
                // if it never happened.
                data["ShownTime"] = showTime.HasValue ? (double?)(now - showTime.Value).TotalSeconds : null;
                data["CreatedTime"] = constructTime.HasValue ? (double?)(now - constructTime.Value).TotalSeconds : null;
                data["HideTime"] = hideTime.HasValue ? (double?)(now - hideTime.Value).TotalSeconds : null;
            }
        }

        public virtual void OnDestroy()
        {
            // EventManager is injected, so it can be null on a screen destroyed before injection.
            if (EventManager != null)
            {
                // Remove all subscribers registered to this GuiScreen.
                EventManager.UnSubscribeToAll(this);
            }
        }

        public virtual bool IsOverlay()
        {
            return false;
        }

        public virtual GuiMenu.MenuOption[] GetMenuOptions()
        {
            return null;
        }

        public virtual IEnumerable<Type> RequiredSubscreens()
        {
            return null;
        }

        public virtual Selectable GetFirstSelectable()
        {
            return null;
        }

        public virtual void SetNextNavigation(Selectable next)
        {
        }

        public virtual Image GetLoadingImage()
        {
            return null;
        }
    }

    /// <summary>
    /// Base class for a logical screen with tabs beneath the title and above any other content
    /// </summary>
    public abstract class GuiTabScreen : GuiScreen
    {
        /// <summary>
        /// Set in the editor; the tab members below dereference it without a null check.
        /// </summary>
        [SerializeField]
        private TabController _tabs = null;

        protected TabController GetTabs()
        {
            return _tabs;
        }

        public int GetSelectedTab()
        {
            return _tabs.GetSelectedTab();
        }

        public void SetSelectedTab(int index)
        {
            _tabs.SelectTab(index);
        }

        public int TabCount
        {
            get { return _tabs.GetTabCount(); }
        }
    }
}

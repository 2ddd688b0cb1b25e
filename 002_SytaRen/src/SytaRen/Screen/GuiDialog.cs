/*
 * Initialize writes the header and subtitle and builds one item per option in the container that
 * the orientation picks, clearing the container first so a reused dialog shows only the new
 * answers. A click goes through Select, which with AutoHide dismisses first and then runs the
 * option's action. Dismiss keeps a flag so the back event is raised at most once per Initialize.
 * As an overlay, the dialog is shown over the screen below it.
 */
using System;
using System.Collections.Generic;
using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SytaRen.Screen
{
    /// <summary>
    /// A question over the current screen with a button for each answer. Choosing an answer
    /// runs its action; with AutoHide the dialog goes first, otherwise the action calls Dismiss
    /// when it is done.
    /// </summary>
    public class GuiDialog : GuiScreen, IInitializable<GuiDialog.Args>
    {
        public enum Orientation
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// What the dialog asks and the answers it offers, in order.
        /// </summary>
        public class Args
        {
            public class Option
            {
                public string Text { get; set; }
                public Action<GuiDialog> OnSelected { get; set; }
            }

            public string Header { get; set; }
            public string Subtitle { get; set; }
            /// <summary>
            /// Defaults to true, so a dialog closes on any answer unless it is told otherwise.
            /// </summary>
            public bool AutoHide { get; set; } = true;
            public Orientation Orientation { get; set; } = Orientation.Horizontal;
            public List<Option> Options { get; } = new List<Option>();

            public void AddOption(string text, Action<GuiDialog> onSelected)
            {
                Options.Add(new Option { Text = text, OnSelected = onSelected });
            }
        }

        [SerializeField]
        private TMP_Text labelHeader = null;
        [SerializeField]
        private TMP_Text labelSubtitle = null;
        [SerializeField]
        private GuiDialogItem itemPrefab = null;
        [SerializeField]
        private RectTransform optionsHorizontal = null;
        [SerializeField]
        private RectTransform optionsVertical = null;

        private Args args = null;
        private bool dismissed = false;

        public void Initialize(Args args)
        {
            this.args = args;
            // Cleared again here so that a reused dialog can go back once more.
            dismissed = false;
            labelHeader.SetTextSafe(args.Header);
            labelSubtitle.SetTextSafe(args.Subtitle);

            bool vertical = args.Orientation == Orientation.Vertical;
            // Only the container for the chosen orientation stays active; the other one keeps
            // whatever items it had but is hidden.
            optionsHorizontal.gameObject.SetActive(!vertical);
            optionsVertical.gameObject.SetActive(vertical);
            RectTransform container = vertical ? optionsVertical : optionsHorizontal;
            container.Clear();
            foreach (Args.Option option in args.Options)
            {
                GuiDialogItem item = Instantiate(itemPrefab, container, false);
                item.SetLabel(option.Text);
                // Each item's handler captures its own option, because the foreach variable is a
                // new one in each pass.
                item.onClick.AddListener(() => Select(option));
            }
        }

        /// <summary>
        /// Closes the dialog; only the first call goes back.
        /// </summary>
        public void Dismiss()
        {
            // With AutoHide set and an action that also calls Dismiss, this second call stops here
            // instead of raising OnBack twice.
            if (dismissed)
            {
                return;
            }
            dismissed = true;
            // Raises OnBack with the dialog as sender and false as the value.
            EventManager.TriggerEvent(global::EventManager.Event.OnBack, this, false);
        }

        private void Select(Args.Option option)
        {
            // With AutoHide, OnBack is raised before the action runs, so the action already finds
            // the dialog dismissed.
            if (args.AutoHide)
            {
                Dismiss();
            }
            // An option without an action only closes the dialog under AutoHide; without AutoHide,
            // clicking it does nothing.
            option.OnSelected?.Invoke(this);
        }

        public override float Show(bool reset, bool refresh, IEnumerable<IGuiScreen> subscreens)
        {
            base.Show(reset, refresh, subscreens);
            gameObject.SetActive(true);
            return 0f;
        }

        public override float Hide(bool immediately)
        {
            base.Hide(immediately);
            gameObject.SetActive(false);
            return 0f;
        }

        public override bool IsOverlay()
        {
            return true;
        }

        public override string GetScreenNameKey()
        {
            return "screen.dialog";
        }
    }
}

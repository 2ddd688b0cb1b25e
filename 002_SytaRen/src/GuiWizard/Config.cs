using System.Collections.Generic;

namespace GuiWizard
{
    /// <summary>
    /// What a wizard shows: its header, its tabs in order and the text of its complete button.
    /// Sent with the OnShowWizard event.
    /// </summary>
    public class Config
    {
        private readonly List<WizardTab> tabs = new List<WizardTab>();

        public Config(IWizardController controller)
        {
            Controller = controller;
        }

        public IWizardController Controller { get; private set; }

        /// <summary>
        /// Language key of the header text.
        /// </summary>
        public string HeaderTextKey { get; set; }

        /// <summary>
        /// Language key of the complete button's text.
        /// </summary>
        public string CompleteButtonTextKey { get; set; }

        public IList<WizardTab> Tabs
        {
            get { return tabs; }
        }

        public WizardTab AddTab(string title)
        {
            var tab = new WizardTab(title);
            tabs.Add(tab);
            return tab;
        }
    }
}

using System.Collections;

namespace GuiWizard
{
    /// <summary>
    /// The logic behind a wizard: it describes the tabs, fills the built components and turns
    /// them into a result when the wizard is completed.
    /// </summary>
    public interface IWizardController
    {
        Config GetWizardConfig();

        /// <summary>
        /// Called once the components of the config exist.
        /// </summary>
        void OnWizardConfigured(GuiWizard wizard);

        /// <summary>
        /// Run as a coroutine once the wizard is shown.
        /// </summary>
        IEnumerator OnWizardReadyCoroutine(GuiWizard wizard);

        /// <summary>
        /// Called by the complete button. Returning false keeps the wizard open; the controller
        /// leaves the wizard itself when it is done.
        /// </summary>
        bool OnWizardCompleted(GuiWizard wizard);
    }
}

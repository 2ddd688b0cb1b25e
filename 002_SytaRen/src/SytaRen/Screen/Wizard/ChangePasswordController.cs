using System;
using System.Collections;
using System.Linq;
using GuiWizard;
using SmartLocalization;
using SytaRen.Extensions;
using SytaRen.TransferModel.Meta;
using SytaRen.TransferModel.User;
using SytaRen.Web;
using TMPro;

namespace SytaRen.Screen.Wizard
{
    /// <summary>
    /// The wizard a user must pass after logging in when the server asks for a new password: the
    /// new password, written twice. Completing it checks the password with the default
    /// PasswordValidator rules and hands it on; a refused password keeps the wizard open.
    /// </summary>
    public class ChangePasswordController : IWizardController
    {
        private readonly Action<string> onPassword;
        private readonly Action<RequestError.ErrorType> onError;

        /// <summary>
        /// The user is the one whose password is changed; onPassword receives the accepted
        /// password.
        /// </summary>
        public ChangePasswordController(User user, Action<string> onPassword, Action<RequestError.ErrorType> onError)
        {
            this.onPassword = onPassword;
            this.onError = onError;
        }

        public Config GetWizardConfig()
        {
            var config = new Config(this);
            config.CompleteButtonTextKey = "main.save";
            config.HeaderTextKey = "wizard.user.password";

            var tab = config.AddTab(LanguageManager.Instance.GetTextValue("wizard.user.password"));
            tab.AddComponent("labelPassword", WizComponentType.Header);
            tab.AddComponent("inputPassword", WizComponentType.Input);
            tab.AddComponent("inputPasswordRepeat", WizComponentType.Input);
            return config;
        }

        public void OnWizardConfigured(GuiWizard.GuiWizard wizard)
        {
            wizard.SetComponentText("labelPassword", "wizard.user.newpassword");
            SetPasswordInput(wizard, "inputPassword", "wizard.user.newpassword");
            SetPasswordInput(wizard, "inputPasswordRepeat", "wizard.user.repeatpassword");
        }

        public IEnumerator OnWizardReadyCoroutine(GuiWizard.GuiWizard wizard)
        {
            yield break;
        }

        /// <summary>
        /// Refuses a password that breaks a rule of PasswordValidator.GetDefault() or is not
        /// repeated alike.
        /// </summary>
        public bool OnWizardCompleted(GuiWizard.GuiWizard wizard)
        {
            string password = wizard.GetWizardComponent<TMP_InputField>("inputPassword").text;
            string repeat = wizard.GetWizardComponent<TMP_InputField>("inputPasswordRepeat").text;

            var results = PasswordValidator.GetDefault().Validate(password, repeat);
            if (results.Any(r => r != PasswordValidator.ValidationResult.OK))
            {
                onError?.Invoke(RequestError.ErrorType.InvalidPassword);
                return false;
            }

            onPassword?.Invoke(password);
            return true;
        }

        private static void SetPasswordInput(GuiWizard.GuiWizard wizard, string tag, string placeholderKey)
        {
            var input = wizard.GetWizardComponent<TMP_InputField>(tag);
            input.SetPlaceholder(LanguageManager.Instance.GetTextValue(placeholderKey));
            input.text = string.Empty;
            input.contentType = TMP_InputField.ContentType.Password;
        }
    }
}

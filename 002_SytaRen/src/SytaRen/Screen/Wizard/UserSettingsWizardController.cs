/*
 * Builds a two-tab wizard for a user's account and note sharing, fills it from the given user and
 * settings, and checks the entries when the user saves. The components declared by tag in
 * GetWizardConfig are looked up by the same tag strings in OnWizardConfigured and
 * OnWizardCompleted, so a renamed tag must change in all three places. A completion that passes
 * every check writes the chosen sharing level into the settings object given to the constructor
 * and calls onComplete. A refused completion calls onError and leaves the settings as they were.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using GuiWizard;
using SmartLocalization;
using SytaRen.Extensions;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Meta;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.User;
using SytaRen.Web;
using TMPro;

namespace SytaRen.Screen.Wizard
{
    /// <summary>
    /// The wizard of a user's own settings: the account (user name, full name, e-mail and a
    /// new password, written twice) and with whom the user's notes are shared. Completing it
    /// checks the account and hands on the settings and the account as a RegisterModel; an
    /// empty password leaves the password as it is.
    /// </summary>
    public class UserSettingsWizardController : IWizardController
    {
        /// <summary>
        /// Used only in OnWizardCompleted, where the lengths are counted after Trim for the user
        /// name and untrimmed for the password.
        /// </summary>
        private const int MIN_USERNAME_LENGTH = 3;
        private const int MIN_PASSWORD_LENGTH = 5;

        /// <summary>
        /// The user gives the id, the creation date and the teacher flag; the institution gives
        /// only its id.
        /// </summary>
        private readonly User user;
        private readonly Institution institution;
        private readonly UserSettings settings;
        private readonly CultureInfo culture;
        /// <summary>
        /// Receives the same UserSettings instance passed in, not a copy, after its sharing level
        /// has been set.
        /// </summary>
        private readonly Action<UserSettings, RegisterModel> onComplete;
        private readonly Action<RequestError.ErrorType> onError;

        public UserSettingsWizardController(User user, Institution institution, UserSettings settings, CultureInfo culture,
            Action<UserSettings, RegisterModel> onComplete, Action<RequestError.ErrorType> onError)
        {
            this.user = user;
            this.institution = institution;
            this.settings = settings;
            this.culture = culture;
            this.onComplete = onComplete;
            this.onError = onError;
        }

        public Config GetWizardConfig()
        {
            var config = new Config(this);
            config.CompleteButtonTextKey = "main.save";
            config.HeaderTextKey = "student.settings.usersettings";

            // The first tab holds the account fields with the creation date as a side hint; the
            // second tab holds only the sharing dropdown.
            var tab = config.AddTab(LanguageManager.Instance.GetTextValue("wizard.user.steps1"));
            tab.AddComponent("labelUser", WizComponentType.Header);
            tab.AddComponent("inputUsername", WizComponentType.Input);
            tab.AddComponent("inputFullName", WizComponentType.Input);
            tab.AddComponent("inputEmail", WizComponentType.Input);
            tab.AddComponent("labelPassword", WizComponentType.Header);
            tab.AddComponent("inputPassword", WizComponentType.Input);
            tab.AddComponent("inputPasswordRepeat", WizComponentType.Input);
            tab.AddSideComponent(WizardTab.Position.Right, "labelCreated", WizComponentType.Hint);

            tab = config.AddTab(LanguageManager.Instance.GetTextValue("wizard.user.steps2"));
            tab.AddComponent("labelSharing", WizComponentType.Header);
            tab.AddComponent("ddSharing", WizComponentType.Dropdown);
            return config;
        }

        public void OnWizardConfigured(GuiWizard.GuiWizard wizard)
        {
            wizard.SetComponentText("labelUser", "wizard.user.account");
            wizard.SetComponentText("labelPassword", "wizard.user.password");
            wizard.SetComponentText("labelSharing", "wizard.user.sharing");
            // The "d" format gives the short date pattern of the injected culture, not of the
            // device.
            wizard.GetWizardComponent<TMP_Text>("labelCreated").SetTextSafe(
                LanguageManager.Instance.GetTextValueFormatted("wizard.user.created", user.CreationTime.ToString("d", culture)));

            SetInput(wizard, "inputUsername", "wizard.user.username", user.Username);
            SetInput(wizard, "inputFullName", "wizard.user.fullname", user.FullName);
            SetInput(wizard, "inputEmail", "wizard.user.email", user.Email);
            // Both password fields start empty, so saving without typing in them leaves the
            // password as it is.
            SetInput(wizard, "inputPassword", "wizard.user.newpassword", string.Empty);
            SetInput(wizard, "inputPasswordRepeat", "wizard.user.repeatpassword", string.Empty);
            // The Password content type masks the typed characters in both fields.
            wizard.GetWizardComponent<TMP_InputField>("inputPassword").contentType = TMP_InputField.ContentType.Password;
            wizard.GetWizardComponent<TMP_InputField>("inputPasswordRepeat").contentType = TMP_InputField.ContentType.Password;

            var sharing = wizard.GetWizardComponent<TMP_Dropdown>("ddSharing");
            // Offers every value of SharingLevel, each labelled by a key built from its lowercased
            // name under "wizard.user.sharing.".
            sharing.SetOptions(Enum.GetValues(typeof(SharingLevel)).Cast<SharingLevel>(),
                level => LanguageManager.Instance.GetTextValue("wizard.user.sharing." + level.ToString().ToLowerInvariant()), false);
            // Preselects the option tagged with the stored level.
            sharing.SetValueByTag(settings.SharingNotes);
        }

        /// <summary>
        /// There is nothing to wait for before the wizard is ready.
        /// </summary>
        public IEnumerator OnWizardReadyCoroutine(GuiWizard.GuiWizard wizard)
        {
            yield break;
        }

        /// <summary>
        /// Refuses, with the error of the first thing wrong, a user name shorter than 3, an empty
        /// full name, an e-mail without '@', and a new password shorter than 5 or not repeated
        /// alike.
        /// </summary>
        public bool OnWizardCompleted(GuiWizard.GuiWizard wizard)
        {
            string password = wizard.GetWizardComponent<TMP_InputField>("inputPassword").text;
            // The text fields are trimmed but the password is taken as typed, so spaces count
            // toward its length and its match with the repeat.
            var account = new RegisterModel
            {
                UserId = user.Id,
                Username = wizard.GetWizardComponent<TMP_InputField>("inputUsername").text.Trim(),
                FullName = wizard.GetWizardComponent<TMP_InputField>("inputFullName").text.Trim(),
                Email = wizard.GetWizardComponent<TMP_InputField>("inputEmail").text.Trim(),
                Password = string.IsNullOrEmpty(password) ? null : password,
                InstitutionId = institution.Id,
                IsTeacher = user.IsTeacher,
                // A new password answers the server's request for one.
                ChangePassword = string.IsNullOrEmpty(password) && user.ToChangePassword()
            };

            // None means that no check has failed; the else-if chain keeps only the first failure.
            // For example, a user name "ab" together with the password "abc" reports
            // InvalidUserName.
            RequestError.ErrorType error = RequestError.ErrorType.None;
            // An empty e-mail passes the e-mail check. A password is checked only when one was
            // typed: "abcd" is refused for being shorter than 5, even when it is repeated alike.
            if (account.Username.Length < MIN_USERNAME_LENGTH)
                error = RequestError.ErrorType.InvalidUserName;
            else if (account.FullName.Length == 0)
                error = RequestError.ErrorType.InvalidDisplayName;
            else if (account.Email.Length > 0 && !account.Email.Contains("@"))
                error = RequestError.ErrorType.InvalidEmail;
            else if (!string.IsNullOrEmpty(password) && (password.Length < MIN_PASSWORD_LENGTH || password != wizard.GetWizardComponent<TMP_InputField>("inputPasswordRepeat").text))
                error = RequestError.ErrorType.InvalidPassword;

            // On a refusal the wizard stays open and nothing has been written to the settings.
            if (error != RequestError.ErrorType.None)
            {
                onError?.Invoke(error);
                return false;
            }

            // This runs only after every check has passed, so a refused attempt never changes the
            // stored sharing level.
            settings.SharingNotes = wizard.GetWizardComponent<TMP_Dropdown>("ddSharing").GetTag<SharingLevel>();
            onComplete?.Invoke(settings, account);
            return true;
        }

        private static void SetInput(GuiWizard.GuiWizard wizard, string tag, string placeholderKey, string text)
        {
            var input = wizard.GetWizardComponent<TMP_InputField>(tag);
            input.SetPlaceholder(LanguageManager.Instance.GetTextValue(placeholderKey));
            // A null field, as on a newly created User, is shown as an empty input.
            input.text = text ?? string.Empty;
        }
    }
}

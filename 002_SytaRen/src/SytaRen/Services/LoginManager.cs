/*
 * Runs the client's sign-in flow as a Unity component. Each login path builds a LoadingTask whose
 * jobs call IServerAPI, then hands it to the loading system through the StartLoading event. On
 * success, a server callback stores the returned User in the task's carry under "user". On
 * failure, a callback shows a localized toast and raises OnLoginError. When the task completes,
 * OnLoginComplete records the user and a default institution, then routes to a password-change
 * wizard, teacher or student events, or an institution chooser; Logout clears both again.
 */
using System;
using System.Collections;
using System.Net;
using SmartLocalization;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using SytaRen.Loading;
using SytaRen.Screen;
using SytaRen.Screen.Controller;
using SytaRen.Screen.Transition;
using SytaRen.Screen.Wizard;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.Meta;
using SytaRen.TransferModel.User;
using SytaRen.Utilities.Extensions;
using SytaRen.Web;
using Sentry;
using Zenject;

namespace SytaRen.Services
{
    /// <summary>
    /// Holds the session state (current user, access token, chosen institution) and announces every
    /// login outcome through EventManager events rather than return values.
    /// </summary>
    public class LoginManager : MonoBehaviour, ILoginManager
    {
        /// <summary>
        /// The dependencies below are filled by Zenject property injection; their private getters
        /// keep them readable only inside this class.
        /// </summary>
        [Inject]
        public IScreenInfo ScreenInfo { private get; set; }

        [Inject]
        public EventManager EventManager { private get; set; }

        [Inject]
        public IToast Toast { private get; set; }

        [Inject]
        public LoadingTask.Factory TaskFactory { private get; set; }

        [Inject]
        public IServerAPI Server { private get; set; }

        [Inject]
        public ILoginInfo LoginInfo { private get; set; }

        [Inject]
        public Configuration configuration {private get; set;}

        public User CurrentUser { get; private set;}
        
        private Institution inst = null;
        /// <summary>
        /// The setter raises OnActiveInstitutionChanged with the new value every time, null
        /// included; writing the inst field directly, as OnLoginComplete does, raises nothing.
        /// </summary>
        public Institution SelectedInstitution
        {
            get
            {
                return inst;
            }
            set
            {
                this.inst = value;
                this.EventManager.TriggerEvent(EventManager.Event.OnActiveInstitutionChanged, this, this.inst);
            }
        }

        public String AccessToken {get; set;} = null;


        private void OnEnable()
        {
            Console.WriteLine("LoginManager.OnEnable");
        }

        
        private IEnumerator Start()
        {
            System.Console.WriteLine("Login.Start");
            // Registers this instance with ILoginInfo so other code can reach the manager through
            // it.
            this.LoginInfo.LoginManager = this;

            string auth = null;

            // With a token longer than seven characters, only a four-character slice near its end
            // is logged. For a 10-character token that is indexes 4 to 7. The coroutine then waits
            // two frames before logging in with it as a DRASATOR token.
            if(auth != null && auth.Length>7)
            {
                Console.WriteLine("Auth: ..." + auth.SubstringSafe(auth.Length-6, 4));
                yield return null;
                yield return null;
                Login(auth, DataSource.DRASATOR);
                yield return null;
            }
        }

        public void Login(string username, string password)
        {
            // The token is cleared before the username check, so even an empty username, which
            // otherwise starts nothing, drops a previous token.
            this.AccessToken = null;
            if (!string.IsNullOrEmpty(username))
            {
                this.EventManager.TriggerEvent(EventManager.Event.OnLogin);
                var task = this.TaskFactory.Create(nameof(EventManager.Event.OnLogin))
                    .AddJob("Authenticate",
                        task => this.Server
                            .Authenticate(username, password,
                                (r, s) => this.AsyncAcceptLogin(r, s, task),
                                (r, s) => this.AsyncLoginError(r, task, DataSource.None)))
                    .SetOnComplete(this.OnLoginComplete);
                // The logo of the topmost GuiLogin screen is handed to the task as the element to
                // rotate while loading.
                task.ToRotate = this.ScreenInfo.GetTopScreen<GuiLogin>().GetLogo();

                this.EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
            }
        }

        public void Login(string tokenJson, DataSource externalDataSource)
        {
            // Keeps the raw token JSON as the access token before it has been validated or
            // accepted.
            this.AccessToken =  tokenJson;
            // The token is first checked locally and then sent to the server. Both failure paths
            // pass the external source along, so the toast can name it.
            var task = this.TaskFactory.Create("ApplyAuthenticationToken")
                    .AddJob("CheckTokenJson",task => this.CheckTokenJson(tokenJson, externalDataSource, task))
                    .AddJob("Authenticate",
                        task => this.Server.Authenticate(tokenJson,
                                (r, s) => this.AsyncAcceptLogin(r, s, task),
                                (e, s) => this.AsyncLoginError(e, task, externalDataSource)))
                    .SetOnComplete(this.OnLoginComplete);

            this.EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }
        public void AuthFake(string user, string auth, string page, string challenge)
        {
            // Same single-job pattern as the password login, but errors are reported with DRASATOR
            // as the source.
            var task = this.TaskFactory.Create("ApplyAuthenticationToken2")
                    .AddJob("AuthFake",
                        task => this.Server.AuthenticateFake(user, auth, page, challenge, 
                                (r, s) => this.AsyncAcceptLogin(r, s, task),
                                (e, s) => this.AsyncLoginError(e, task, DataSource.DRASATOR)))
                    .SetOnComplete(this.OnLoginComplete);

            this.EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }

        private void CheckTokenJson(string tokenJson, DataSource externalDataSource, LoadingTask task) 
        {
            bool isValid = this.Server.IsTokenJsonValid(tokenJson);
            Debug.Log("IsValid: " + isValid);
            if(isValid) {
                task.MarkJobSuccess();
            } else {
                // An invalid token is not thrown away silently: an error is extracted from the
                // JSON itself and goes through the normal failure handling, which marks this job
                // failed.
                RequestError error = UtilsWeb.GetRequestErrorFromTokenJson(tokenJson);
                this.AsyncLoginError(error, task, externalDataSource);
            }
        }

        private void AsyncLoginError(RequestError error, LoadingTask task, DataSource source)
        {
            Debug.Log("LoginError!");
            // A null error skips the toast but still fails the job and raises OnLoginError, with a
            // null code.
            if (error!=null)
            {
                Debug.LogFormat("RequestError: code={0}, error={1}, desc={2}", error.Code, error.Text, error.Description);
                var language = LanguageManager.Instance;
                string toastMessage;

                // Known server error texts select specific messages; "invalid_external_auth"
                // formats the data source into its text, and any unrecognised text falls back to
                // error.login.
                switch(error.Text)
                {
                    case "invalid_external_auth": toastMessage = language.GetTextValueFormatted("error.external.auth", source); break;
                    case "invalid_external_inst": toastMessage = language.GetTextValue("error.external.inst"); break;
                    case "invalid_external_user": toastMessage = language.GetTextValue("error.external.user"); break;
                    case "no_access_to_webgl_client": toastMessage = language.GetTextValue("error.webgl.access"); break;
                    default: toastMessage = language.GetTextValue("error.login"); break;
                }

                this.Toast.Show(toastMessage, false);
            }

            task.MarkJobFailed();
            // The cursor is made visible again on both the failure and the success paths.
            Cursor.visible = true;
            this.EventManager.TriggerEvent(EventManager.Event.OnLoginError, this, error?.Code);
        }

        private void AsyncAcceptLogin(User user, HttpStatusCode status, LoadingTask task)
        {
            Debug.Log("Accept");
            // nameof(user) yields "user", the key that OnLoginComplete reads back from the carry.
            task.GetCarry().SetValue(nameof(user), user);
            task.MarkJobSuccess();
            Cursor.visible = true;
        }

        private void OnLoginComplete(LoadingCarry carry, bool success)
        {
            // The success flag is ignored; what follows depends only on the user read from the
            // carry.
            this.OnLoginComplete(carry.GetValue<User>("user"));
        }
        
        private void OnLoginComplete(User user)
        {
            this.CurrentUser = user;
            // Defaults the institution to the alphabetically first by Name, or null without a
            // user. It writes the field, so no change event fires here.
            this.inst = this.CurrentUser?.Institutions.OrderBy(i => i.Name).FirstOrDefault();
            
            if (user != null)
            {
                // A user who must change the password gets the wizard and returns early, so
                // neither role events nor OnUserLoggedIn are raised for them.
                if (user.ToChangePassword())
                {
                    var wizard = new ChangePasswordController(user, p => this.ChangeUserPassword(user, p), this.Toast.ShowError);
                    this.EventManager.TriggerEvent(EventManager.Event.OnShowWizard, this, wizard.GetWizardConfig());
                    return;
                }
                
                if (user.IsTeacher)
                {
                    this.EventManager.TriggerEvent(EventManager.Event.OnTeacherLoggedIn, this, user);
                }
                else
                {
                    // A student without the StudentDataAllowedToBeStored consent key is shown a
                    // toast and sent OnLoginError then OnLogout, and returns before
                    // OnUserLoggedIn. CurrentUser stays set here.
                    if (!CurrentUser.ConsentOptionKeys.Contains(ConsentOptionKey.StudentDataAllowedToBeStored.ToString()))
                    {
                        Toast.Show(LanguageManager.Instance.GetTextValue("error.studentnotinformed"));
                        EventManager.TriggerEvent(EventManager.Event.OnLoginError);
                        EventManager.TriggerEvent(EventManager.Event.OnLogout);
                        return;
                    }
                    
                    // With several institutions, OnStudentLoggedIn is deferred until one is
                    // picked; with one, the default chosen above already applies.
                    if(CurrentUser.Institutions.Count > 1)
                    {
                        this.PromptForInstitution(CurrentUser.Institutions);
                    }
                    else
                    {
                        this.EventManager.TriggerEvent(EventManager.Event.OnStudentLoggedIn);
                    }
                }
                
                // Raised right away for teachers and students, even while the institution prompt
                // is still open.
                this.EventManager.TriggerEvent(EventManager.Event.OnUserLoggedIn, this, this.CurrentUser);
            }
        }
        
        private void PromptForInstitution(List<Institution> institutions)
        {
            var args = new GuiDialog.Args
            {
                AutoHide = true,
                Orientation = GuiDialog.Orientation.Vertical,
                Header = LanguageManager.Instance.GetTextValue("prompt.inst.header"),
                Subtitle = LanguageManager.Instance.GetTextValue("prompt.inst.subtitle")
            };

            // The loop variable shadows the inst field, so inside the loop inst means the current
            // list item.
            foreach (var inst in institutions)
            {
                Institution finalInst = inst;
                // Choosing an option goes through the SelectedInstitution setter, so
                // OnActiveInstitutionChanged fires before OnStudentLoggedIn.
                args.AddOption(inst.Name, _ =>
                {
                    this.SelectedInstitution = finalInst;
                    this.EventManager.TriggerEvent(EventManager.Event.OnStudentLoggedIn);
                });
            }

            var transition = ScreenTransition.CreatePushTransition<GuiDialog, GuiDialog.Args>(args);
            this.EventManager.TriggerEvent(EventManager.Event.InvokeTransition, this, transition);
        }

        private void ChangeUserPassword(User user, string password)
        {
            // An empty or null password leaves the wizard open without any request.
            if (string.IsNullOrEmpty(password))
                return;

            // ChangePassword is sent as false so the server clears the forced-change flag on this
            // account.
            var data = new RegisterModel
            {
                UserId = user.Id,
                Username = user.Username,
                Password = password,
                ChangePassword = false
            };
            // On success the updated user is stored under "user". On failure the job is marked
            // failed before OnChangeError leaves the wizard.
            var task = this.TaskFactory.Create("ChangePassword")
                .AddJob("ChangePassword",
                        task =>
                            this.Server.UpdateUser(data, 
                                (user, s) => task.MarkJobSuccess("user", user),
                                (e, s) => { task.MarkJobFailed(); this.OnChangeError(e, s); }))
                .SetOnComplete(this.OnPasswordChanged);
            task.ToRotate = this.ScreenInfo.GetTopScreen<GuiLogin>().GetLogo();
            this.EventManager.TriggerEvent(EventManager.Event.StartLoading, this, task);
        }

        /// <summary>
        /// A failed update has already left the wizard through OnChangeError. The user is not
        /// logged in afterwards; OnBack simply leaves the wizard.
        /// </summary>
        private void OnPasswordChanged(LoadingCarry carry, bool success)
        {
            if (!success) return;
            this.Toast.Show(LanguageManager.Instance.GetTextValue("toast.passwordchanged"), false);
            this.EventManager.TriggerEvent(EventManager.Event.OnBack);
        }

        private void OnChangeError(RequestError error, HttpStatusCode status)
        {
            // Error details and status are not used; any failed update just steps back out of the
            // wizard.
            this.EventManager.TriggerEvent(EventManager.Event.OnBack);
        }
        
        
        public void Logout()
        {
            this.CurrentUser = null;
            // Uses the property rather than the field, so listeners receive
            // OnActiveInstitutionChanged with null.
            this.SelectedInstitution = null;
        }
    }
}

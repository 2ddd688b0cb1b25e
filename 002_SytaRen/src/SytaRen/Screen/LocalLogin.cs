using SytaRen.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen.Screen
{
    /// <summary>
    /// The login mode of the program's own accounts (DataSource.Local): a user name, a password and
    /// a login button that hand on to the login manager. The button is held while a login runs;
    /// a failed login frees it and empties the password for the next try.
    /// </summary>
    public class LocalLogin : MonoBehaviour, ILoginMode
    {
        [SerializeField]
        private TMP_InputField inputUsername = null;

        [SerializeField]
        private TMP_InputField inputPassword = null;

        [SerializeField]
        private Button buttonLogin = null;

        [Inject]
        public ILoginManager LoginManager { private get; set; }

        [Inject]
        public EventManager EventManager { private get; set; }

        GameObject ILoginMode.gameObject => gameObject;

        private void Awake()
        {
            buttonLogin.onClick.AddListener(Login);
            EventManager.SubscribeTo(global::EventManager.Event.OnLogin, OnLogin);
            EventManager.SubscribeTo(global::EventManager.Event.OnLoginError, OnLoginError);
        }

        private void OnDestroy()
        {
            EventManager.UnSubscribeToAll(this);
        }

        private void Login()
        {
            LoginManager.Login(inputUsername.text, inputPassword.text);
        }

        private void OnLogin()
        {
            buttonLogin.interactable = false;
        }

        private void OnLoginError()
        {
            buttonLogin.interactable = true;
            inputPassword.text = string.Empty;
            inputPassword.Select();
        }

        public Selectable GetFirstSelectable()
        {
            return inputUsername;
        }

        public void Clear()
        {
            inputUsername.text = string.Empty;
            inputPassword.text = string.Empty;
            buttonLogin.interactable = true;
        }
    }
}

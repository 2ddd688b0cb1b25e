/*
 * A login mode component that localizes and wires a login button, then hands the raw callback data
 * to the injected login manager, tagged as a UniLogin source. WebCallback passes its string
 * through ProcessData into LoginManager.Login. The result handlers store the user in the shared
 * user field and raise the matching events. Configuration and LoginManager are injected by Zenject
 * and must be set before ProcessData or GetUrl runs.
 */
using System;
using SytaRen.Services;
using SytaRen.TransferModel.Customer;
using JetBrains.Annotations;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using UserModel = SytaRen.TransferModel.User.User;
using LanguageManager = SmartLocalization.LanguageManager;
using Zenject;

namespace UNILogin
{
	public class UniLoginWebGl : MonoBehaviour, ILoginMode
	{
		public event Action        OnNoInternet;
		public event Action        OnLogOut;
		public event Action        OnLoginFailed;
		public event Action<UserModel> OnLoginSuccess;
		public event Action<UserModel> OnPreUploadUser;
		public event Action<UserModel> OnUploadUserComplete;
		
		[SerializeField]
		private Components.Buttons.UIPressHandler buttonLogin = null;
		[Inject]
		public ILoginManager LoginManager { private get; set; }
		[Inject]
		public Configuration Configuration { private get; set; }

		private UserModel user;
		private string UniLogin_Url => Configuration.UNILOGIN_URL;
		private string UniLogin_LogOutUrl => Configuration.UNILOGIN_LOGOUT_URL;

		private static readonly string UNILOGIN_URL_FORMAT = "{0}?id={1}";

		public void Prepare()
		{
		}

		/// <summary>
		/// buttonLogin must be assigned in the inspector and have a TMP_Text child, or the label
		/// lookup fails.
		/// </summary>
		void Start()
		{
			buttonLogin.OnPress.AddListener(ShowLoginWindow);
			buttonLogin.GetComponentInChildren<TMPro.TMP_Text>().text =
				LanguageManager.Instance.GetTextValue("login.login");

			Debug.Log($"Unilogin not supported on platform:{Application.platform}");
		}

		public void ShowLoginWindow()
		{
		}

		private void ShowURL(string url)
		{
		}

		[UsedImplicitly]
		public void WebCallback(string data)
		{
			// The data must not be null, because its Length is read before the data is forwarded.
			// Only the size is logged, never the content.
			Debug.Log($"WebCallback: {data.Length} bytes");
			ProcessData(data);
		}

		public void ProcessData(string data)
		{
			Debug.Log($"ProcessData: {data.Length} bytes");
			// The string is passed on unparsed, so any decoding happens in the login manager.
			LoginManager.Login(data, DataSource.UniLogin);
		}

		private void AuthorizeFail()
		{
			Debug.Log("AuthorizeFail");
			OnLoginFailed?.Invoke();
		}

		private void OnUploadUserDataComplete(UserModel user)
		{
			// A null user changes neither the field nor raises OnUploadUserComplete.
			if (user != null)
			{
				this.user = user;
				OnUploadUserComplete?.Invoke(user);
			}
		}

		private void OnAuthorizeUploadComplete(UserModel user)
		{
			this.user = user;
			OnUploadUserDataComplete(user);
			// The upload event fires first, and OnLoginSuccess is raised even when the user is
			// null.
			OnLoginSuccess?.Invoke(user);
		}

		private void OnAuthorizeUploadFailed(UserModel user)
		{
			AuthorizeFail();
		}

		private string CleanUrl(string url)
		{
			if (url == null)
				return url;
			// Everything from the first '=' onward is cut off, so "a?id=7" gives "a?id". An '=' at
			// index 0 leaves the string unchanged.
			var end = url.IndexOf('=');
			if (end > 0)
			{
				return url.Substring(0, end);
			}

			return url;
		}
		
		public void LogOut()
		{
			Debug.Log("Logging Out!");
			OnLogOut?.Invoke();
		}

		private string GetUrl()
		{
			// A URL that already has a query is returned as is. Otherwise "base" with id 7 becomes
			// "base?id=7".
			if (Configuration.UNILOGIN_URL.Contains("?"))
				return Configuration.UNILOGIN_URL;
			return string.Format(UNILOGIN_URL_FORMAT, Configuration.UNILOGIN_URL, Configuration.UNILOGIN_ID);
		}

		public void Clear()
		{
		}

		/// <summary>
		/// Exposes the component's own GameObject through the ILoginMode interface.
		/// </summary>
		GameObject ILoginMode.gameObject => gameObject;

		public Selectable GetFirstSelectable()
		{
			return null;
		}
	}
}

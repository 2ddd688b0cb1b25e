using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.User;

namespace SytaRen.Services
{
    /// <summary>
    /// Logs a user in and out and holds who is logged in and which institution is chosen.
    /// </summary>
    public interface ILoginManager
    {
        User CurrentUser { get; }

        Institution SelectedInstitution { get; set; }

        string AccessToken { get; set; }

        void Login(string username, string password);

        void Login(string tokenJson, DataSource externalDataSource);

        void AuthFake(string user, string auth, string page, string challenge);

        void Logout();
    }
}

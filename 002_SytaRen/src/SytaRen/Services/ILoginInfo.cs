namespace SytaRen.Services
{
    /// <summary>
    /// Gives the web classes the login manager without a dependency cycle: LoginManager puts
    /// itself here when it starts.
    /// </summary>
    public interface ILoginInfo
    {
        ILoginManager LoginManager { get; set; }
    }
}

namespace SytaRen.Services
{
    public class LoginInfo : ILoginInfo
    {
        /// <summary>
        /// Null until LoginManager has started.
        /// </summary>
        public ILoginManager LoginManager { get; set; }
    }
}

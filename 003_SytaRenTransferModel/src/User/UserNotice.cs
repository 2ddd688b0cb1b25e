namespace SytaRen.TransferModel.User
{
    /// <summary>
    /// Notices the server attaches to a user.
    /// </summary>
    public enum UserNotice
    {
        PasswordResetRequired = 0
    }
}

namespace SytaRen.TransferModel.Customer
{
    /// <summary>
    /// Where a customer's data originates; stored by ordinal, so keep member order.
    /// </summary>
    public enum DataSource
    {
        Local,
        UniLogin,
        Research,
        PWS,
        None = -1,
        // The program's own accounts, as the login screen names them.
        DRASATOR = Local
    }
}

namespace SytaRen.TransferModel.Customer
{
    /// <summary>
    /// Where a customer's data originates; stored by ordinal, so keep member order.
    /// </summary>
    public enum DataSource
    {
        Local,
        UniLogin,
        Research
    }
}

namespace SytaRen.TransferModel.Report
{
    /// <summary>
    /// Kinds of report components; the number is the component type's id.
    /// </summary>
    public enum ReportComponentType
    {
        TextField = 1,
        Attention = 2,
        Title = 3,
        Graph = 4,
        Notes = 5,
        Misread = 6
    }
}

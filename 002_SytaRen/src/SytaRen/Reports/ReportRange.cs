using SytaRen.TransferModel.Session;

namespace SytaRen.Reports
{
    /// <summary>
    /// What a report covers: the statistics of the sessions in its range.
    /// </summary>
    public class ReportRange
    {
        public SessionStats SessionStats { get; set; }
    }
}

namespace SytaRen.Reports
{
    // Exporter of reports, bound as a single instance by DRASATORInstaller beside WordCardExporter's
    // CanvasExporter. No code of the program calls a member of it, so it has none.
    public class ReportExporter
    {
    }
}

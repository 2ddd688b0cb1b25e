using SytaRen.TransferModel.Report;

namespace SytaRen.Reports
{
    public static class GraphDataExtensions
    {
        /// <summary>
        /// Shows the graph data in the graph.
        /// </summary>
        public static void ApplyTo(this GraphData data, MultiGraph graph)
        {
            graph.SetData(data.Points, data.Legends, data.Toggled);
        }
    }
}

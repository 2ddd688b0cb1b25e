/*
 * Report element view that holds one GraphData and draws it in its MultiGraph whenever it is set.
 */
using SytaRen.TransferModel.Report;
using UnityEngine;

namespace SytaRen.Reports
{
    /// <summary>
    /// Report element showing GraphData in its MultiGraph.
    /// </summary>
    public class GraphREV : ReportElementView
    {
        [SerializeField]
        private MultiGraph graph = null;

        private GraphData data = null;

        public MultiGraph GetGraph()
        {
            return graph;
        }

        public override object GetData()
        {
            return data;
        }

        public override void SetData(object obj)
        {
            // An object that is not GraphData leaves data null and the graph unchanged, so GetData
            // then returns null. A null obj clears data without a warning.
            data = obj as GraphData;
            if (data != null)
            {
                data.ApplyTo(graph);
            }
            else if (obj != null)
            {
                Debug.LogWarningFormat("GraphREV unable to set data = {0}", obj);
            }
        }
    }
}

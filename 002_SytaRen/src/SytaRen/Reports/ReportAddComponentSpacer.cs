using UnityEngine;

namespace SytaRen.Reports
{
    /// <summary>
    /// Gap between two components of a report in edit mode, made from its prefab by
    /// ReportAddComponentSpacerFactory. No code of the program uses a member of it besides the
    /// factory binding, so it has none.
    /// </summary>
    public class ReportAddComponentSpacer : MonoBehaviour
    {
    }
}

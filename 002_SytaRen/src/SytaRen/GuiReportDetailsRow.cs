using System.Globalization;
using SytaRen.Extensions;
using SytaRen.TransferModel.Report;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen
{
	/// <summary>
	/// Details row under a report in the reports table: the report's title, basis and range. A click
	/// anywhere on the row raises onClick.
	/// </summary>
	public class GuiReportDetailsRow : MonoBehaviour
	{
		public class Factory : PlaceholderFactory<GuiReportDetailsRow>
		{
			/// <summary>
			/// A new row showing the report.
			/// </summary>
			public GuiReportDetailsRow Create(ReportInfo report)
			{
				GuiReportDetailsRow row = Create();
				row.SetReport(report);
				return row;
			}

			public class Custom : IFactory<GuiReportDetailsRow>
			{
				private const string RESOURCE_PATH = "Instantiate/Table/ReportDetailsRow";

				[Inject]
				public DiContainer Container { private get; set; }

				public GuiReportDetailsRow Create()
				{
					return Container.InstantiatePrefabResourceForComponent<GuiReportDetailsRow>(RESOURCE_PATH);
				}
			}
		}

		[SerializeField]
		private TMP_Text label = null;

		[Inject]
		public CultureInfo Culture { private get; set; }

		public Button.ButtonClickedEvent onClick
		{
			get { return this.SecureComponent<Button>().onClick; }
		}

		public void SetReport(ReportInfo report)
		{
			label.SetTextSafe(string.Join("\n", report.Title, report.GetBasisText(), report.GetRangeText(Culture)));
		}
	}
}

/*
 * Fills a TableView with the visible reports, oldest first, one row per report tagged with its id
 * and carrying a bin button in column 3. Clicking a row toggles a details row inserted directly
 * below it. Only one details row exists at a time, and showingDetails holds its report id, or -1
 * when none is open. The bin button pushes a yes/no dialog through the EventManager; confirming
 * hides the report, saves it to the server and deletes its row.
 */
using System.Linq;
using Zenject;
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using System;
using System.Globalization;
using SytaRen.Extensions;
using SytaRen.Screen;
using SytaRen.Screen.Transition;
using SytaRen.Table;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Report;
using SytaRen.Web;
using Event = EventManager.Event;

namespace SytaRen {
    public class ReportTableController {

        /// <summary>
        /// The custom factory builds the controller through the DI container, passing the table as
        /// an extra argument so the other constructor parameter and the [Inject] properties are
        /// resolved from bindings.
        /// </summary>
        public class Factory : PlaceholderFactory<TableView, ReportTableController> {
            public class Custom : IFactory<TableView, ReportTableController> {
                [Inject]
                public DiContainer Container { private get; set; }

                public ReportTableController Create(TableView table) {
                    return Container.Instantiate<ReportTableController>(new object[] { table });
                }
            }
        }

        TableView table = null;
        /// <summary>
        /// Id of the report whose details are expanded, or -1 for none; the details row always sits
        /// at that report's row index + 1.
        /// </summary>
        long showingDetails = -1;

        [Inject] 
        public EventManager EventManager {
            private get; set;
        }

        [Inject] 
        public System.Globalization.CultureInfo Culture {
            private get; set;
        }

        [Inject]
        public IServerAPI Server {
            private get; set;
        }

        [Inject] public GuiReportDetailsRow.Factory DetailsFactory {
            private get; set;
        }

        /// <summary>
        /// Header texts come from the localized "report.columns" array, and each of the first four
        /// headers gets its own help trigger.
        /// </summary>
        public ReportTableController(TableView table, MarkdownTrigger.Factory markdownFactory) {
            this.table = table;
            table.SetHeaders(SmartLocalization.LanguageManager.Instance.GetTextArray("report.columns"));
            table.SetCustomSortingByTag(0);
            table.SetColumnWeak(0);
            table.SetColumnWeak(1);    

            DRASATORUtils.PlaceMarkdownTrigger(markdownFactory, table.GetHeader(0), "help.reports.title");
            DRASATORUtils.PlaceMarkdownTrigger(markdownFactory, table.GetHeader(1), "help.reports.basis");
            DRASATORUtils.PlaceMarkdownTrigger(markdownFactory, table.GetHeader(2), "help.reports.range");
            DRASATORUtils.PlaceMarkdownTrigger(markdownFactory, table.GetHeader(3), "help.reports.delete", new Vector2(1, 0));
        }

        public void SetReports(IEnumerable<ReportInfo> reports, IEnumerable<ReportTemplate> templates) {
            // Hidden reports are skipped. Each row is tagged with report.Id, which GetRowOfTag
            // later uses to find the row again.
            foreach(ReportInfo report in reports.Where(r => !r.Hidden).OrderBy(r => r.CreationTime)) {
                // The lambdas capture finalReport, so each row's click and bin button act on that
                // row's own report.
                ReportInfo finalReport = report;
                Action showDetails = () => ShowDetails(finalReport);
                int index = table.WriteToNewRow(showDetails, report.Id, true, 
                    report.Title,
                    report.GetBasisText(),
                    report.GetRangeText(Culture)
                 );
                // Column 3 holds the bin button that opens the delete confirmation.
                DRASATORUtils.PlaceHoverButtonInTable(table, index, 3, "Sprites/garbage_bin_default", 
                    () => ShowDeleteDialog(finalReport));
            }

            // Re-expands the previously open report after rows are written. showingDetails is
            // reset to -1 first so that ShowDetails opens the details instead of toggling them
            // closed. If the report is gone or now hidden, the state is simply dropped.
            if(showingDetails >= 0) {
                ReportInfo showing = reports.FirstOrDefault(r => !r.Hidden && r.Id == showingDetails);
                if(showing != null) {
                    showingDetails = -1;
                    ShowDetails(showing);
                }
                else {
                    showingDetails = -1;
                }
            }
        }

        public void ClearTable() {
            table.Clear();
        }

        public void DismissPopup() {
            RemoveDetails();
        }

        private void ShowDeleteDialog(ReportInfo report) {
            GuiDialog.Args args = new GuiDialog.Args();
            args.Header = LanguageManager.Instance.GetTextValue("report.dialog.header");
            args.Subtitle = LanguageManager.Instance.GetTextValue("report.dialog.question");
            args.AddOption(LanguageManager.Instance.GetTextValue("main.no"), d => d.Dismiss());
            // The No option dismisses the dialog immediately; Yes leaves dismissal to
            // RemoveReport's server callback, which is why AutoHide is off.
            args.AddOption(LanguageManager.Instance.GetTextValue("main.yes"), d => RemoveReport(d, report));
            args.AutoHide = false;
            ScreenTransition transition = ScreenTransition.CreatePushTransition<GuiDialog, GuiDialog.Args>(args);
            EventManager.TriggerEvent(Event.InvokeTransition, table, transition);
        }

        /// <summary>
        /// Works as a toggle: clicking the expanded report closes it. Otherwise any open details
        /// are removed first and the index is looked up again, because deleting a details row above
        /// this report shifts it up. Example: details are open at row 3 under row 2, and row 5 is
        /// clicked; after the deletion that report is at row 4, so the new details go into row 5.
        /// </summary>
        private void ShowDetails(ReportInfo report) {
            int index = table.GetRowOfTag(report.Id);
            if(report.Id == showingDetails) {
                RemoveDetails();
            }
            else {
                RemoveDetails();
                index = table.GetRowOfTag(report.Id);
                showingDetails = report.Id;
                table.InsertEmptyRow(index + 1);
                GuiReportDetailsRow details = DetailsFactory.Create(report);
                details.onClick.AddListener(RemoveDetails);
                table.AddInCell(index + 1, 0, 1, -1, details.gameObject);
                // Scrolling is deferred to the next frame, after the new row has been added.
                table.StartNextFrame(
                    () => {
                        table.ScrollToRow(index + 1, DRASATORConstants.TIME_ANIMATE_SCROLL_TABLE);
                    }
                );
            }
        }

        /// <summary>
        /// Deletes the row just below the expanded report's row, so it relies on the details row
        /// sitting at index + 1.
        /// </summary>
        private void RemoveDetails() {
            if(showingDetails >= 0) {
                int index = table.GetRowOfTag(showingDetails);
                table.DeleteRow(index + 1);
                showingDetails = -1;
            }
        }

        private void RemoveReport(GuiDialog dialog, ReportInfo report) {
            // Details must be closed while the report's row still exists, because RemoveDetails
            // finds that row by its tag.
            if(showingDetails == report.Id)
                RemoveDetails();
            report.Hidden = true;
            // The dialog is dismissed once the server answers, whether or not the save succeeded.
            // The table row is deleted right away without waiting.
            Server.SaveReportInfo(report, (success, code) => dialog.Dismiss());
            table.DeleteRow(table.GetRowOfTag(report.Id));
        }
    }
}

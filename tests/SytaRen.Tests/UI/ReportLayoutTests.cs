/*
 * Checks the rectangles the report layout calculator gives each part of a 400-wide attention
 * component. The header runs across the top and the 50 by 50 icon sits 5 below it. The notes sit
 * to the icon's right in the remaining 345, and a 20 by 20 count bubble sits at the icon's
 * top-right corner.
 */
using System.Linq;
using SytaRen.Reports;
using SytaRen.TransferModel.Report;
using UnityEngine;
using Xunit;

namespace SytaRen.Tests.UI
{
    [Collection("EngineLoop")]
    public class ReportLayoutTests
    {
        [Fact]
        public void AttentionIconSitsUnderItsHeaderWithNotesBesideItAndTheCountBubbleOnIt()
        {
            var calc = new ReportLayoutCalculator(ComponentType.Get(ReportComponentType.Attention), 400);

            // The names go in scrambled. Bounds are looked up per name, so the order of the result
            // is not checked.
            var bounds = calc.GetOrderedElements(new[] { "count", "circle", "notes", "icon", "header" })
                .ToDictionary(e => e, e => calc.GetBoundsForElement(e));

            Assert.Equal(new Rect(0, 0, 400, 50), bounds["header"]);
            Assert.Equal(new Rect(0, 55, 50, 50), bounds["icon"]);
            Assert.Equal(new Rect(55, 55, 345, 0), bounds["notes"]);
            Assert.Equal(new Rect(30, 55, 20, 20), bounds["circle"]);
            Assert.Equal(bounds["circle"], bounds["count"]);
        }
    }
}

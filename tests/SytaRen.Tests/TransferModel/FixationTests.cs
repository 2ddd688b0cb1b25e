/*
 * Checks how the cleaned scanpath is grouped into fixations by each point's fixation index. It
 * also checks what each fixation reports: time span, point count, hit type, word and average
 * position. The point without a fixation index is left out, and the grouped list is built once and
 * then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.TransferModel.Basic;
using SytaRen.TransferModel.Extensions;
using SytaRen.TransferModel.Session;
using SytaRen.TransferModel.Utilities.Fixation;
using Xunit;
using static SytaRen.TransferModel.Session.SessionData;
using static SytaRen.Tests.TransferModel.SessionTests;

namespace SytaRen.Tests.TransferModel
{
    public class FixationTests
    {
        [Fact]
        public void ScanpathPointsAreGroupedIntoFixations()
        {
            var data = new SessionData { Info = new SessionInfo { Id = 1 }, BookLayout = BookLayoutTests.MakeLayout() };
            foreach (var p in new[]
            {
                Point(0.0f, 0.1f, 0, 1), Point(0.1f, 0.2f, 0, 1), Point(0.2f, 0.5f, 0, 2),
                Point(0.5f, 0.6f),
                Point(0.6f, 0.7f, 1, null, ScanpathPoint.HitType.Image), Point(0.7f, 1.0f, 1, null, ScanpathPoint.HitType.Image), Point(1.0f, 1.1f, 1, 3),
            })
            {
                p.Parent = data;
                data.CleanedScanpath.AddLast(p);
            }
            // Cluster counts weight the average: x values 0, 10, 20 with weights 3, 1, 1 give (0 +
            // 10 + 20) / 5 = 6, and y stays 50.
            data.CleanedScanpath.First.Value.ClusterCount = 3;

            var fixations = data.GetFixations().ToList();

            Assert.Equal(new[] { 0, 1 }, fixations.Select(f => f.Index));
            Assert.Equal((0f, 0.5f, 3), (fixations[0].StartTime, fixations[0].EndTime, fixations[0].Count));
            Assert.Equal(0.5f, fixations[1].Duration, 5);
            Assert.Equal(ScanpathPoint.HitType.Word, fixations[0].HitType);
            // Two of fixation 0's three points hit word 1, yet the expected word is 2, whose one
            // point lasts 0.3 s against 0.2 s in total for word 1.
            Assert.Equal(2, fixations[0].WordIndex);
            Assert.Equal("engang", fixations[0].Word.Measure.Word);
            Assert.Equal(ScanpathPoint.HitType.Image, fixations[1].HitType);
            Assert.Null(fixations[1].WordIndex);
            Assert.Equal(new JsonVector2(6, 50), fixations[0].GetWeightedAverage());
            // Repeated calls return the very same instance.
            Assert.Same(data.GetFixations(), data.GetFixations());
        }

        [Fact]
        public void FixationNeedsOneSharedIndex()
        {
            // A fixation is expected to throw unless all its points share one non-null fixation
            // index.
            Assert.Throws<InvalidOperationException>(() => new Fixation(new List<ScanpathPoint> { Point(0, 1, 0), Point(1, 2, 1) }));
            Assert.Throws<InvalidOperationException>(() => new Fixation(new List<ScanpathPoint> { Point(0, 1) }));
        }
    }
}

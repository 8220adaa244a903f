/*
 * xUnit tests that run the SectionLabel command through HostRun on a sample drawing held as JSON,
 * then read the drawn labels back by filtering the result's objects by type, XData tag and text
 * position. The helpers pick out label objects, one band row's texts on view 21 and the tick tops,
 * while RunOnView21 edits the sample so that only view 21 is labelled. The tests cover label
 * counts and reruns, staggering, heading sorting, a missing ground surface, difference values and
 * band tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Consulting.C3D.SectionLabel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class SectionLabelTests
    {
        // View 21 of the sample (datum at y -100, view 22 right of x 25): the y of each band row's texts.
        const double Codes = -100.15, Design = -101.65, Existing = -103.15, Difference = -104.65, Subgrade = -106.65, Offsets = -92.45;

        /// <summary>
        /// Keeps objects whose second XData entry carries the road and view tag; objects without
        /// XData fall out through the null-conditional reads instead of throwing.
        /// </summary>
        static JObject[] Labels(HostRun run) => run.Drawing.Cast<JObject>()
            .Where(o => (string)o["XData"]?[1]?["Value"] == "ADSK_SectionLabelXData_Road A|SVG 1").ToArray();

        /// <summary>
        /// Matches DBText within 1e-6 of a band's y, and only left of x 25 so view 22's texts never
        /// mix in; the texts keep drawing order.
        /// </summary>
        static string[] Row(HostRun run, double y) => run.OfType("DBText")
            .Where(t => (double)t["Position"][0] < 25 && Math.Abs((double)t["Position"][1] - y) < 1e-6).Select(t => (string)t["TextString"]).ToArray();

        /// <summary>
        /// Ticks are the three-vertex polylines with XData; rounding each first vertex's y to 6
        /// places and taking distinct values leaves one top per row that draws ticks.
        /// </summary>
        static double[] TickTops(HostRun run) => run.OfType("Polyline")
            .Where(p => p["XData"] != null && p["Vertices"].Count() == 3).Select(p => Math.Round((double)p["Vertices"][0][1], 6)).Distinct().ToArray();

        // The sample with view 22 out of the group and section 17 holding the given label texts.
        static HostRun RunOnView21(params string[] labelTexts)
        {
            JArray drawing = HostRun.Sample();
            // With view 22 out of the group, view 21 is labelled alone.
            HostRun.Find(drawing, "22")["SectionViewGroupId"] = null;
            HostRun.Find(drawing, "17")["LabelTexts"] = new JArray(labelTexts);
            return HostRun.Run("SectionLabel\n21\n", drawing);
        }

        [Fact]
        public void SectionLabelLabelsEachViewOfTheGroupAndReplacesItsLabelsOnARerun()
        {
            HostRun run = HostRun.Run("SectionLabel\n21\n");

            // Per view: 5 top and 2 sub points, each with a text per band row (6); ticks on the 4
            // rows that draw them (not #NOTICK, not subgrade); a datum line per top point; one XYZ text.
            Assert.Equal(2 * (7 * 6 + 7 * 4 + 5 + 1), Labels(run).Length);
            Assert.Equal(new[] { "ETW", "EOS", "CL", "ETW", "EOS" }, Row(run, Codes).Where(t => t != "").ToArray());
            Assert.Equal(new[] { "0.530", "0.500", "0.600", "0.530", "0.500" }, Row(run, Difference).Where(t => t != "").ToArray());
            Assert.Equal(new[] { "X1020\\PY500\\PZ98", "X1060\\PY500\\PZ99" }, run.OfType("MText").Select(m => (string)m["Contents"]));
            // The left axis title's 2.5 mm at 1:100.
            Assert.All(run.OfType("MText"), m => Assert.Equal(0.25, (double)m["TextHeight"], 9));

            // Rerunning from view 22 on the labelled drawing must give the same count, so the old
            // labels are replaced and not added to.
            HostRun again = HostRun.Run("SectionLabel\n22\n", run.Drawing);
            Assert.Equal(Labels(run).Length, Labels(again).Length);
        }

        [Fact]
        public void StaggerKeepsOneSpacingBetweenLabelsOnEachSide()
        {
            C3DSectionViewBase baseObject = new C3DSectionViewBase { TextSize = 1 / 1.2, DwgUnitScale = 1 };
            List<C3DSectionViewPoint> left = new[] { -1, -1.5, -10 }.Select(o => new C3DSectionViewPoint { Offset = o }).ToList();
            List<C3DSectionViewPoint> right = new[] { 1, 1.5, 10 }.Select(o => new C3DSectionViewPoint { Offset = o }).ToList();

            // With these settings one unit is kept between labels: -1.5 sits only 0.5 from -1, so
            // its stagger moves to -2, while -10 is already far enough away and stays.
            FunctionPointLists.StaggerPoints(ref left, baseObject, true);
            FunctionPointLists.StaggerPoints(ref right, baseObject, false);

            Assert.Equal(new[] { -1, -2, -10.0 }, left.Select(p => Math.Round(p.OffsetStagger, 9)));
            Assert.Equal(new[] { 1, 2, 10.0 }, right.Select(p => Math.Round(p.OffsetStagger, 9)));
            // Staggering writes only OffsetStagger; Offset keeps the input values.
            Assert.Equal(new[] { 1, 1.5, 10 }, right.Select(p => p.Offset));
        }

        [Fact]
        public void HeadingsSortTopAndSubPointsAndListedCodesAreUpperCased()
        {
            // Only the TOP headings reach the codes row and only the sub point reaches the
            // subgrade row; SIDE gives no text, and of the codes only etw is expected upper-cased.
            HostRun run = RunOnView21("TOP SUB\\PCODE:etw\\POFF:1\\PEL:101", "top\\PCODE:xyz\\POFF:2\\PEL:101",
                "TOP\\PCODE:sg\\POFF:3\\PEL:101", "sub\\PCODE:sg\\POFF:-2\\PSUB:100.5", "SIDE\\PCODE:cl\\POFF:4\\PEL:101");

            Assert.Equal(new[] { "ETW", "xyz", "sg" }, Row(run, Codes).Where(t => t != "").ToArray());
            Assert.Equal(new[] { "100.500" }, Row(run, Subgrade).Where(t => t != "").ToArray());
            Assert.Equal(new[] { "1.000", "2.000", "3.000" }, Row(run, Offsets).Where(t => t != "").ToArray());
        }

        [Fact]
        public void ADrawingWithoutAGroundSurfaceGetsNoGroundElevations()
        {
            HostRun.Run("SectionLabel\n21\n");
            JArray drawing = HostRun.Sample();
            HostRun.Find(drawing, "22")["SectionViewGroupId"] = null;
            // After object 11 is renamed, each of the 5 top points gets -999.000 as its ground
            // elevation.
            HostRun.Find(drawing, "11")["Name"] = "DESIGN";

            Assert.Equal(Enumerable.Repeat("-999.000", 5), Row(HostRun.Run("SectionLabel\n21\n", drawing), Existing).Where(t => t != ""));
        }

        [Fact]
        public void DifferenceIsSetOnlyWhereBothElevationsArePositive()
        {
            HostRun run = RunOnView21("TOP\\PCODE:cl\\POFF:1\\PEL:101", "TOP\\PCODE:cl\\POFF:2\\PEL:-5", "TOP\\PCODE:cl\\POFF:-70\\PEL:101");

            Assert.Equal(new[] { "-999.000", "100.700", "100.700" }, Row(run, Existing));
            // 0.300 only where both are positive (101 design over 100.7 ground); a design of -5 or
            // a ground of -999 gives 0.000.
            Assert.Equal(new[] { "0.000", "0.300", "0.000" }, Row(run, Difference));
        }

        [Fact]
        public void BandTagsPickTheRowsAndNoTickDropsTicks()
        {
            JArray drawing = HostRun.Sample();
            HostRun.Find(drawing, "22")["SectionViewGroupId"] = null;
            HostRun.Find(drawing, "1B")["Description"] = "#design #NoTick";
            HostRun.Find(drawing, "1C")["Description"] = "no tag";
            HostRun run = HostRun.Run("SectionLabel\n21\n", drawing);

            Assert.Empty(Row(run, Existing));
            // The third text on the row 1.5 above Existing, which is Design's y.
            Assert.Equal("101.300", Row(run, Existing + 1.5)[2]);
            // Each tick top sits 0.15 above its row's texts, on the codes, difference and offsets
            // rows only.
            Assert.Equal(new[] { Codes + 0.15, Difference + 0.15, Offsets + 0.15 }.Select(y => Math.Round(y, 6)), TickTops(run));
        }
    }
}

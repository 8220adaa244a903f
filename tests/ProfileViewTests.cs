/*
 * Checks the two profile view commands against the saved JSON of views 59 and 5A. Copied bands are
 * compared through Items, so only the listed fields count. Ranges are read through Range, which
 * first requires the view to be switched to a user-specified elevation range.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Parts 003 (ProfileViewDataBandCopy) and 005 (ProfileViewDatum) on the sample's views 59 and 5A.
    public class ProfileViewTests
    {
        static readonly string[] Copied = { "BandStyleId", "Gap", "Profile1Id", "Profile2Id", "ShowLabels", "Weeding", "StaggerLabel", "StaggerLineHeight" };

        /// <summary>
        /// One string per band in order, its Copied fields joined with |, with a missing field
        /// giving an empty part.
        /// </summary>
        static string[] Items(JToken bands) => bands.Select(b => string.Join("|", Copied.Select(f => (string)b[f]))).ToArray();

        static double[] Range(JObject view)
        {
            Assert.Equal("UserSpecified", (string)view["ElevationRangeMode"]);
            return new[] { (double)view["ElevationMin"], (double)view["ElevationMax"] };
        }

        [Fact]
        public void ProfileViewDataBandCopyGivesEachSelectedViewTheSourceBands()
        {
            // 10 is refused as no profile view, 59 is the source, and 59 with 5A are the targets.
            HostRun run = HostRun.Run("ProfileViewDataBandCopy\n10\n59\n59 5A\n");
            JToken source = HostRun.Run("").Find("59")["Bands"];

            Assert.Contains("Only a Profile View object is allowed.", run.Output);
            Assert.Equal(Items(source["Bottom"]), Items(run.Find("5A")["Bands"]["Bottom"]));
            Assert.Equal(Items(source["Top"]), Items(run.Find("5A")["Bands"]["Top"]));
            // 59 was among the targets, yet its bands are unchanged.
            Assert.Equal(source.ToString(), run.Find("59")["Bands"].ToString());
        }

        [Fact]
        public void ASideOnWhichTheSourceHasNoBandsStaysAsItWas()
        {
            JArray drawing = HostRun.Sample();
            HostRun.Find(drawing, "59")["Bands"]["Top"] = new JArray();
            HostRun.Find(drawing, "5A")["Bands"] = JObject.Parse("{'Top': [{'BandStyleId': '54', 'Gap': 0.03}]}");
            // The source has no top bands, so 5A keeps its own single top band while its bottom
            // gets the source's two.
            HostRun run = HostRun.Run("ProfileViewDataBandCopy\n59\n5A\n", drawing);

            Assert.Equal(0.03, (double)run.Find("5A")["Bands"]["Top"].Single()["Gap"]);
            Assert.Equal(2, run.Find("5A")["Bands"]["Bottom"].Count());
        }

        [Fact]
        public void ProfileViewDatumSetsEachViewsElevationRange()
        {
            // Answers: both views, then a gap of 10; the range for 59 fits the lowest point less
            // gap over exaggeration, 99.6 - 1 = 98.6, rounded down to 98, and the highest, 102.5,
            // rounded up to 103.
            HostRun run = HostRun.Run("ProfileViewDatum\n59 5A\n10\n");

            // 59: Design Road from station 20 down to 99.6, up to EG Road's 102.5 (gap 10, exaggeration 10).
            Assert.Equal(new double[] { 98, 103 }, Range(run.Find("59")));
            // 5A: a structure's sump of 95 below every profile, EG Sewer up to 99.5.
            Assert.Equal(new double[] { 94, 100 }, Range(run.Find("5A")));
        }

        [Fact]
        public void ProfileViewDatumLeavesTheViewsOnACancelAndAViewWithoutAProfile()
        {
            JArray drawing = HostRun.Sample();
            // Profile 57 moved to alignment 10 leaves view 5A without a profile.
            HostRun.Find(drawing, "57")["AlignmentId"] = "10";
            // Input ends at the gap prompt, which counts as a cancel.
            HostRun cancelled = HostRun.Run("ProfileViewDatum\n59 5A\n");
            HostRun run = HostRun.Run("ProfileViewDatum\n5A\n10\n", drawing);

            Assert.Equal(HostRun.Run("").Drawing.ToString(), cancelled.Drawing.ToString());
            Assert.Equal(HostRun.Run("", drawing).Find("5A").ToString(), run.Find("5A").ToString());
        }

        [Fact]
        public void ProfileViewDatumRefusesZeroAndNegativeGapsAndSamplesOnlyInsideTheView()
        {
            JArray drawing = HostRun.Sample();
            // The view now covers stations 50 to 150, and a profile with no PVIs is added on
            // alignment 10.
            HostRun.Find(drawing, "59")["StationStart"] = 50;
            HostRun.Find(drawing, "59")["StationEnd"] = 150;
            drawing.Add(JObject.Parse("{'$type': 'Autodesk.Civil.DatabaseServices.Profile', 'Handle': '5FF', 'Name': 'No PVIs', 'AlignmentId': '10'}"));
            // 0 and -5 are refused in turn, and the empty line takes the default gap.
            HostRun run = HostRun.Run("ProfileViewDatum\n59\n0\n-5\n\n", drawing);

            Assert.Contains("Value must be nonzero.", run.Output);
            Assert.Contains("Value must be positive.", run.Output);
            // The default gap of 10; Design Road at station 50 is 100.05.
            Assert.Equal(new double[] { 99, 103 }, Range(run.Find("59")));
        }
    }
}

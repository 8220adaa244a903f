/*
 * Tests the part that adds Depth To Invert styles and builds an Invert Level Profile from the
 * pipes in a profile view. Every case goes through HostRun, answering prompts with a view handle
 * and then a profile handle, and reads the saved drawing. The helpers pick objects by type suffix
 * and name, the invert profile by its alignment, and its PVIs as pairs of station and rounded
 * elevation.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class Part002Tests
    {
        /// <summary>
        /// Label text the band style's major, minor and HGP label components are expected to carry.
        /// </summary>
        const string Contents = "<[Profile1 Elevation Minus Profile2 Elevation(Um|P2|RN|AP|GC|UN|Sn|OF)]>";

        static JObject[] Named(JArray drawing, string type, string name) =>
            drawing.Cast<JObject>().Where(o => ((string)o["$type"]).EndsWith("." + type) && (string)o["Name"] == name).ToArray();

        /// <summary>
        /// Single fails if a command left two invert profiles on the alignment, which the reuse
        /// test relies on.
        /// </summary>
        static JObject Invert(HostRun run, string alignment) =>
            Named(run.Drawing, "Profile", "Invert Level Profile").Single(p => (string)p["AlignmentId"] == alignment);

        static double[][] Pvis(JObject profile) =>
            profile["PVIs"].Select(p => new[] { (double)p["Station"], Math.Round((double)p["Elevation"], 6) }).ToArray();

        [Fact]
        public void LoadingAddsTheStylesToEachDrawingOnceAndSetsPercentSlopes()
        {
            string second = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.WriteAllText(second, HostRun.Sample().ToString());
            // The second drawing comes after the plug-ins, so it is opened once Initialize has
            // already run and must still get the styles.
            HostRun run = HostRun.Run("", null, HostRun.Plugins.Concat(new[] { second }).ToArray());
            // Loading again into the first run's saved drawing checks that the styles are not
            // added twice.
            HostRun again = HostRun.Run("", run.Drawing);

            foreach (JArray drawing in new[] { again.Drawing, JArray.Parse(File.ReadAllText(second)) })
            {
                Assert.Single(Named(drawing, "AlignmentStyle", "Depth To Invert"));
                Assert.Single(Named(drawing, "ProfileDataBandStyle", "Depth To Invert"));
            }
            Assert.Equal("Percentage", (string)again.OfType("SettingsDrawing").Single()["AmbientSettings"]["Slope"]["Format"]["Value"]);
        }

        [Fact]
        public void CreateBandRewritesTheBandStylesLabels()
        {
            HostRun run = HostRun.Run("CreateBand\n");
            JObject band = Named(run.Drawing, "ProfileDataBandStyle", "Depth To Invert").Single();
            string[] Texts(string labelStyle) => run.OfType("LabelStyleTextComponent")
                .Where(c => (string)c["OwnerId"] == (string)band[labelStyle]).Select(c => (string)c["Text"]["Contents"]["Value"]).ToArray();

            Assert.Equal(new[] { 0.015, 0.05 }, new[] { (double)band["BandHeight"], (double)band["TextBoxWidth"] });
            Assert.Equal(new[] { "Depth To Invert" }, Texts("TitleTextLabelStyleId"));
            Assert.All(new[] { "MajorIncrementLabelStyleId", "MinorIncrementLabelStyleId", "HGPLabelStyleId" }, s => Assert.Equal(new[] { Contents }, Texts(s)));
            Assert.All(new[] { "StationEquationLabelStyleId", "IncrementalDistanceLabelStyleId", "VGPLabelStyleId" }, s => Assert.Empty(Texts(s)));
        }

        [Fact]
        public void CreateBandAddsNothingWhereTheDrawingHasNoProfileDataBandStyle()
        {
            JArray drawing = HostRun.Sample();
            // With object 54 gone, neither loading nor CreateBand leaves any ProfileDataBandStyle
            // in the drawing.
            HostRun.Find(drawing, "54").Remove();

            Assert.Empty(HostRun.Run("CreateBand\n", drawing).OfType("ProfileDataBandStyle"));
        }

        [Fact]
        public void InsertDepthToInvertBandFollowsThePressurePipesDrawnInTheView()
        {
            // Answers: view 59, then profile 56, which becomes the band's first profile.
            HostRun run = HostRun.Run("InsertDepthToInvertBand\n59\n56\n");
            JObject invert = Invert(run, "10");
            JToken band = run.Find("59")["Bands"]["Bottom"].Last;

            Assert.Equal(new[] { new[] { 10, 98.9 }, new[] { 50, 98.4 }, new[] { 55, 98.3 }, new[] { 90, 97.9 } }, Pvis(invert));
            Assert.Equal(Named(run.Drawing, "ProfileDataBandStyle", "Depth To Invert").Single()["Handle"], band["BandStyleId"]);
            Assert.Equal(new[] { "56", (string)invert["Handle"] }, new[] { (string)band["Profile1Id"], (string)band["Profile2Id"] });
        }

        [Fact]
        public void InsertDepthToInvertBandFollowsTheGravityPipesShownInTheView()
        {
            HostRun run = HostRun.Run("InsertDepthToInvertBand\n5A\n57\n");

            Assert.Equal(new[] { new[] { 10, 96.85 }, new[] { 40, 96.35 }, new[] { 45, 96.25 }, new[] { 80, 95.85 } }, Pvis(Invert(run, "50")));
            Assert.Equal("57", (string)run.Find("5A")["Bands"]["Bottom"].Single()["Profile1Id"]);
        }

        [Fact]
        public void InsertDepthToInvertBandTakesPipesThatShareAStation()
        {
            JArray drawing = HostRun.Sample();
            // Moving 5C and 42 puts two pipe points on one station each, 50 and 40, which then
            // give a single PVI each, 98.3 and 96.25, where separate stations had 98.4 with 98.3
            // and 96.35 with 96.25.
            HostRun.Find(drawing, "5C")["StartPoint"] = new JArray(1050, 500, 98.4);
            HostRun.Find(drawing, "42")["StartPoint"] = new JArray(40, 100, 96.4);
            HostRun run = HostRun.Run("InsertDepthToInvertBand\n59\n56\nInsertDepthToInvertBand\n5A\n57\n", drawing);

            Assert.Equal(new[] { new[] { 10, 98.9 }, new[] { 50, 98.3 }, new[] { 90, 97.9 } }, Pvis(Invert(run, "10")));
            Assert.Equal(new[] { new[] { 10, 96.85 }, new[] { 40, 96.25 }, new[] { 80, 95.85 } }, Pvis(Invert(run, "50")));
        }

        [Fact]
        public void InsertDepthToInvertBandBindsTheBandToTheGravityInvertProfileItFinds()
        {
            JArray drawing = HostRun.Sample();
            // An existing Invert Level Profile on alignment 50 is taken as the band's second
            // profile instead of a new one.
            drawing.Add(JObject.Parse("{'$type': 'Autodesk.Civil.DatabaseServices.Profile', 'Handle': '5FF', 'Name': 'Invert Level Profile', 'AlignmentId': '50', 'PVIs': [{'Station': 10, 'Elevation': 96}, {'Station': 80, 'Elevation': 95}]}"));
            HostRun run = HostRun.Run("InsertDepthToInvertBand\n5A\n57\n", drawing);

            Assert.Equal("5FF", (string)run.Find("5A")["Bands"]["Bottom"].Single()["Profile2Id"]);
        }

        [Fact]
        public void InsertDepthToInvertBandReusesTheInvertProfileAndACancelChangesNothing()
        {
            HostRun run = HostRun.Run("InsertDepthToInvertBand\n59\n56\nInsertDepthToInvertBand\n59\n56\n");
            // An empty line at the first prompt cancels.
            HostRun cancelled = HostRun.Run("InsertDepthToInvertBand\n\n");

            Assert.Equal(4, Pvis(Invert(run, "10")).Length);
            // View 59 has two bottom bands in the sample, so four means each run added a band
            // while the profile was reused.
            Assert.Equal(4, run.Find("59")["Bands"]["Bottom"].Count());
            Assert.Equal(HostRun.Run("").Drawing.ToString(), cancelled.Drawing.ToString());
        }

        [Fact]
        public void UpdateProfileSetsTheInvertElevationsFromThePressurePipesAgain()
        {
            HostRun run = HostRun.Run("InsertDepthToInvertBand\n59\n56\n");
            // Moving 5B and 5C changes the points UpdateProfile reads: 5B at z 99.5 gives 99.4 at
            // station 10, and 5C at x 1060 gives station 60, each invert 0.1 below the pipe point.
            run.Find("5B")["StartPoint"] = new JArray(1010, 500, 99.5);
            run.Find("5C")["StartPoint"] = new JArray(1060, 500, 98.4);

            Assert.Equal(new[] { new[] { 10, 99.4 }, new[] { 50, 98.4 }, new[] { 60, 98.3 }, new[] { 90, 97.9 } }, Pvis(Invert(HostRun.Run("UpdateProfile\n59\n", run.Drawing), "10")));
        }

        [Fact]
        public void UpdateProfileFollowsGravityPipesAndNotAViewWithoutPipes()
        {
            HostRun run = HostRun.Run("InsertDepthToInvertBand\n5A\n57\n");
            // Pipe 41 moved to (15,100,97.5) shows up after the update as 15, 97.35, which is 0.15
            // below it.
            run.Find("41")["StartPoint"] = new JArray(15, 100, 97.5);
            // The clone copies 5A's properties under handle 5FF but shows no pipes, so updating it
            // keeps the first PVI at 10, 96.85.
            JObject bare = (JObject)run.Find("5A").DeepClone();
            bare["Handle"] = "5FF";
            run.Drawing.Add(bare);

            Assert.Equal(new[] { 10, 96.85 }, Pvis(Invert(HostRun.Run("UpdateProfile\n5FF\n", run.Drawing), "50"))[0]);
            Assert.Equal(new[] { 15, 97.35 }, Pvis(Invert(HostRun.Run("UpdateProfile\n5A\n", run.Drawing), "50"))[0]);
        }
    }
}

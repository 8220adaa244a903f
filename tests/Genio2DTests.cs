/*
 * Tests the Genio2D command and the settings rows it reads. WithRows appends tab-separated rows to
 * the part's settings file and writes the shipped text back afterwards, so each test sees only its
 * own rows; this leans on the tests not running in parallel. Most tests run the command through
 * HostRun and read the saved drawing's JSON, one calls Commands.Genio2D directly on the drawing
 * HostRun leaves active, and the last parses single rows with LayerOperationItem.
 */
using System.IO;
using System.Linq;
using Autodesk.Consulting.C3D.Genio2D;
using Newtonsoft.Json.Linq;
using Xunit;
using CoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Tests
{
    public class Genio2DTests
    {
        static readonly string Settings = new SettingsReader().SettingAbsPath;

        // Runs the action with the given rows below the shipped header of the settings file.
        static void WithRows(string rows, System.Action action)
        {
            string shipped = File.ReadAllText(Settings);
            try
            {
                // Appended rows need their own trailing newline; the finally restores the file
                // even when the action throws.
                File.AppendAllText(Settings, rows);
                action();
            }
            finally
            {
                File.WriteAllText(Settings, shipped);
            }
        }

        [Fact]
        public void Genio2DRunsEachSettingsRowOnItsLayer()
        {
            HostRun run = null;
            // Columns per row, as the parsing test shows: code mask, layer, a note column, block,
            // operation letter, comma-separated texts, value.
            WithRows("S1\tGENIO_A\t\tPOINT_TAG\tA\t{ELEVATION},{ID}\t\nS2\tGENIO_B\t\tMARK\tB\t\t\nS3\tGENIO_C\t\tPOINT_TAG\tC\tP{ID}\t2.5\n"
                + "S4\tGENIO_D\t\tMARK\tD\t\t\nS5\tGENIO_E\t\t\tE\tKerb\t0.5\nS6\tGENIO_G\t\tMARK\tG\t\t\n", () => run = HostRun.Run("Genio2D\n"));
            JObject[] Refs(string layer) => run.OfType("BlockReference").Where(b => (string)b["Layer"] == layer).ToArray();
            string Texts(JObject block) => string.Join(",", block["AttributeCollection"].Select(a => (string)a["TextString"]));
            string style = (string)run.OfType("TextStyleTableRecord").Single(s => (string)s["Name"] == "Arial_Narrow")["Handle"];

            // {ELEVATION},{ID} fill the two attributes of each A block in that order, the
            // elevation with three decimals.
            Assert.Equal(new[] { "12.345,7", "12.500,8" }, Refs("GENIO_A").Select(Texts));
            Assert.Equal(new[] { 10.0, 10.0 }, Refs("GENIO_B").Select(b => (double)b["ScaleFactors"][0]));
            // Texts are joined with commas, so "P9," is one filled attribute followed by an empty
            // one.
            Assert.Equal(new[] { "P9," }, Refs("GENIO_C").Select(Texts));
            Assert.Equal(2.5, (double)Refs("GENIO_C").Single()["ScaleFactors"][1]);
            Assert.Equal(3, Refs("GENIO_D").Length);
            // Row E names no block and yields two MText objects with the Kerb text and the
            // Arial_Narrow style.
            Assert.Equal(new[] { "Kerb|" + style, "Kerb|" + style }, run.OfType("MText").Select(t => t["Contents"] + "|" + t["TextStyleId"]));
            Assert.Equal(3, Refs("GENIO_G").Length);
            Assert.Empty(run.OfType("CogoPoint"));
            // Only one polyline, handle 7B, ends on a GENIO layer.
            Assert.Equal(new[] { "7B" }, run.OfType("Polyline").Where(p => ((string)p["Layer"]).StartsWith("GENIO")).Select(p => (string)p["Handle"]));
        }

        [Fact]
        public void Genio2DPassesOverArcSegments()
        {
            JArray drawing = HostRun.Sample();
            // A bulge of 0.5 at index 2 of polyline 78 makes an arc segment; the run then gives
            // one B block and no polyline on GENIO_B.
            HostRun.Find(drawing, "78")["Bulges"] = new JArray(0, 0, 0.5);
            HostRun run = null;
            WithRows("S2\tGENIO_B\t\tMARK\tB\t\t\n", () => run = HostRun.Run("Genio2D\n", drawing));

            Assert.Equal(new[] { 10.0 }, run.OfType("BlockReference").Where(b => (string)b["Layer"] == "GENIO_B").Select(b => (double)b["ScaleFactors"][0]));
            Assert.DoesNotContain(run.OfType("Polyline"), p => (string)p["Layer"] == "GENIO_B");
        }

        [Fact]
        public void Genio2DPutsTheAngleSettingsBack()
        {
            // An empty run opens the sample and leaves it active, so the command can be called
            // in-process without the Host loop.
            HostRun.Run("");
            CoreApp.SetSystemVariable("ANGDIR", 1);
            CoreApp.SetSystemVariable("ANGBASE", 0.5);

            WithRows("S2\tGENIO_B\t\tMARK\tB\t\t\n", () => HostRun.Capture(() => new Commands().Genio2D()));

            Assert.Equal("1", CoreApp.GetSystemVariable("ANGDIR").ToString());
            Assert.Equal(0.5, CoreApp.GetSystemVariable("ANGBASE"));
        }

        [Fact]
        public void ARowIsReadByColumnAndItsTextSplitAtCommas()
        {
            LayerOperationItem item = new LayerOperationItem("S*\tLAYER\tnote\tBLOCK\tC\t{ID},{ELEVATION}\t2.5");

            Assert.Equal(new object[] { "S*", "LAYER", "BLOCK", OperationTypeEnum.C, "2.5" }, new object[] { item.StringCodeMask, item.LayerName, item.BlockName, item.OperationType, item.OperationValue });
            Assert.Equal(new[] { "{ID}", "{ELEVATION}" }, item.GetStringValues());
            Assert.Equal(new[] { "Kerb" }, new LayerOperationItem("S\tL\t\t\tE\t Kerb \t1").GetStringValues());
            Assert.Empty(new LayerOperationItem("S\tL\t\tB\tD\t \t").GetStringValues());
        }
    }
}

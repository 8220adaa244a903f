/*
 * Tests the SectionLabel part in two ways: through typed commands in HostRun, answering prompts
 * with hexadecimal handles such as 30, and by calling its public static helpers after Open has
 * left the sample active in the host application. The handle 0x30 in code is the object written
 * "30" in the drawing and the input. Changes made by direct calls are checked in memory, since the
 * drawing file is only saved when a Host run ends.
 */
using System.Collections;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Consulting.C3D.SectionLabel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class Part001Tests
    {
        // The sample, opened by the Host and left active, for the part's public calls.
        static Database Open(JArray drawing = null)
        {
            // The run ends with the document still active, so Helpers.GetDoc returns it; nothing
            // done afterwards is saved to the file.
            HostRun.Run("", drawing);
            return Helpers.GetDoc().Database;
        }

        /// <summary>
        /// Handle number to ObjectId through the part's helper, then opened for read; a wrong T
        /// throws InvalidCastException.
        /// </summary>
        static T Get<T>(Database db, long handle) where T : DBObject => (T)Helpers.GetObjectIDFromLong(db, handle).GetObject(OpenMode.ForRead);

        [Fact]
        public void AttachedXDataIsShownAndAnEntityWithoutItSaysNone()
        {
            // Each command is followed by its prompt answers: 30 for the attach, then 30 and 31
            // for the view.
            HostRun run = HostRun.Run("AttachXDataToSelectionSetObjects\n30\nViewXData\n30 31\nAddXDataToObject\nEraseObjectsWithXData\n");

            // 1001 carries the application name and 1000 the string, the DXF group codes for
            // xdata.
            Assert.Contains("ADSK_CONSULTING_SECTIONLABEL xdata on Autodesk.AutoCAD.DatabaseServices.Polyline:\n\n1001:ADSK_CONSULTING_SECTIONLABEL\n1000:This is some xdata", run.Output);
            Assert.Contains("ADSK_CONSULTING_SECTIONLABEL xdata on Autodesk.AutoCAD.DatabaseServices.Polyline3d:\nNONE", run.Output);
            Assert.Contains(run.OfType("RegAppTableRecord"), r => (string)r["Name"] == "ADSK_CONSULTING_SECTIONLABEL");
            // The two helpers take arguments, so they are no commands.
            Assert.Contains("Unknown command \"AddXDataToObject\".", run.Output);
            Assert.Contains("Unknown command \"EraseObjectsWithXData\".", run.Output);
        }

        [Fact]
        public void EraseObjectsWithXDataErasesOnlyTheEntitiesWithThatValue()
        {
            Database db = Open();
            // The two values share the prefix Road A, so the erase must match the whole value.
            XData.AddXDataToObject(Get<Entity>(db, 0x30), XData.appName, "Road A|SVG 1");
            XData.AddXDataToObject(Get<Entity>(db, 0x31), XData.appName, "Road A|SVG 2");

            XData.EraseObjectsWithXData(XData.appName, "Road A|SVG 1");

            Assert.False(db.TryGetObjectId(new Handle(0x30), out _));
            Assert.True(db.TryGetObjectId(new Handle(0x31), out _));
        }

        [Fact]
        public void TestIntersection01RejectsOtherObjectsAndPrintsTheCrossingsUnderEachPlane()
        {
            // The first run gets three answers, the refused 10 and then 30 and 31; the other two
            // runs take two each, 31 and 30, then 30 and 7A.
            HostRun run = HostRun.Run("TestIntersection01\n10\n30\n31\nTestIntersection01\n31\n30\nTestIntersection01\n30\n7A\n");

            Assert.Contains("\nSelected object is not a polyline.", run.Output);
            Assert.Contains("\nUsing new Plane()\n(5,5,0)\n(15,5,0)\nUsing thisEntity.GetPlane())\n(5,5,0)\n(15,5,0)\nCommand:", run.Output);
            // With the 3D polyline 31 picked first, the crossings carry its heights, 1.5 and 2.5.
            Assert.Contains("\nUsing new Plane()\n(5,5,1.5)\n(15,5,2.5)\nUsing otherEntity.GetPlane()\n(5,5,1.5)\n(15,5,2.5)\nCommand:", run.Output);
            // Polylines that do not cross print no point and split nothing.
            Assert.EndsWith("\nUsing new Plane()\nUsing thisEntity.GetPlane())\nUsing otherEntity.GetPlane()\nCommand: \n", run.Output);
        }

        [Fact]
        public void XrefCorridorFindsTheCorridorsOfTheXrefs()
        {
            JArray drawing = HostRun.Sample();
            // Corridor B is local to the drawing and section 18 now points at it, while section 17
            // keeps a corridor reached through an xref.
            drawing.Add(JObject.Parse("{'$type': 'Autodesk.Civil.DatabaseServices.Corridor', 'Handle': '37', 'Name': 'Corridor B'}"));
            HostRun.Find(drawing, "18")["CorridorId"] = "37";
            Database db = Open(drawing);

            Assert.Equal("Found Corridor: Corridor A", HostRun.Capture(() => new XrefCorridor(db)));
            Assert.True(XrefCorridor.IsCorridorInXref(db, Get<Section>(db, 0x17)));
            Assert.False(XrefCorridor.IsCorridorInXref(db, Get<Section>(db, 0x18)));
            Assert.True(XrefCorridor.IsCorridorInXrefOLD(db, Get<Section>(db, 0x17)));
            Assert.False(XrefCorridor.IsCorridorInXrefOLD(db, Get<Section>(db, 0x18)));

            // An xref whose drawing is missing is passed over.
            drawing.Add(JObject.Parse("{'$type': 'Autodesk.AutoCAD.DatabaseServices.BlockTableRecord', 'Handle': '2F', 'Name': 'Gone', 'IsFromExternalReference': true, 'PathName': 'missing.json'}"));
            db = Open(drawing);
            Assert.True(XrefCorridor.IsCorridorInXref(db, Get<Section>(db, 0x17)));
        }

        [Fact]
        public void HelpersReadAndWriteTheActiveDrawing()
        {
            Database db = Open();
            Helpers.SetACADCustomPropertyByName("Project", "P1");
            Helpers.SetACADCustomPropertyByName("Client", "C1");
            // Setting Project again replaces its value and keeps its first place in the order
            // checked below.
            Helpers.SetACADCustomPropertyByName("Project", "P2");
            CivilDocument civDoc = Helpers.GetCivilDocument();

            Assert.Equal("P2", Helpers.GetACADCustomPropertyByName("Project"));
            // A missing property reads as an empty string, not null.
            Assert.Equal("", Helpers.GetACADCustomPropertyByName("Missing"));
            Assert.Equal(new object[] { "Project", "Client" }, Keys(db.SummaryInfo.CustomProperties));
            Assert.Equal(2023, Helpers.GetAcadVersion());
            Assert.Equal("Sewer", Helpers.GetNetworkByName(Helpers.GetDoc(), civDoc, "Sewer").Name);
            Assert.Null(Helpers.GetNetworkByName(Helpers.GetDoc(), civDoc, "Water"));
            // Only 41 to 44, ascending, can take property sets in the sample.
            Assert.Equal(new long[] { 0x41, 0x42, 0x43, 0x44 }, Helpers.GetAllObjectIDsTargetableByPropertySets(Helpers.GetDoc(), civDoc).Select(id => id.Handle.Value));
            Assert.Equal("ab\n", HostRun.Capture(() => { Helpers.Print("a"); Helpers.PrintLine("b"); }));
        }

        /// <summary>
        /// Keys come in enumeration order, so the comparison with Project, Client also checks
        /// order.
        /// </summary>
        static object[] Keys(IDictionaryEnumerator e)
        {
            var keys = new System.Collections.Generic.List<object>();
            while (e.MoveNext())
                keys.Add(e.Key);
            return keys.ToArray();
        }

        [Fact]
        public void HelpersTurnHandlesIntoIdsAndPromptsAndThrowOnBadInput()
        {
            Database db = Open();
            ObjectId id = Helpers.GetObjectIDFromLong(db, 0x30);
            ObjectId picked = ObjectId.Null;

            // The long prints in decimal, 48 for handle 30, and GetObjectIDFromString reads it
            // back to the same id.
            Assert.Equal(id, Helpers.GetObjectIDFromString(db, Helpers.GetLongFromObjectID(id).ToString()));
            // Assert.Throws wants exactly System.Exception, so the helpers throw that type itself,
            // not a subclass such as the host's Runtime.Exception.
            Assert.Throws<System.Exception>(() => Helpers.GetObjectIDFromString(db, "thirty"));
            Assert.Throws<System.Exception>(() => Helpers.GetObjectIDFromLong(db, 0xFFFFF));
            HostRun.Capture(() => picked = Helpers.PromptUserForObject(), "30\n");
            Assert.Equal(id, picked);
            // An empty answer at the prompt also throws.
            Assert.Throws<System.Exception>(() => HostRun.Capture(() => Helpers.PromptUserForObject(), "\n"));
        }
    }
}

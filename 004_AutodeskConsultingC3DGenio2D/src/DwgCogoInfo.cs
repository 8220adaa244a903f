/*
 * Extracts a name and an integer point id from a COGO point's full description, along with its
 * easting, northing and elevation, for block placement and attribute text.
 */
using System;
using System.Collections.Generic;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.Consulting.C3D.Genio2D
{
    public class DwgCogoInfo
    {
        public string StringName { get; set; }
        public int StringPointId { get; set; }
        public double Easting { get; set; }
        public double Northing { get; set; }
        public double Elevation { get; set; }

        public DwgCogoInfo(CogoPoint cp)
        {
            // The description is split on single spaces. The first token minus its first 7
            // characters is the name, and the second minus its first 6 is parsed as the id. Fewer
            // than two tokens, tokens too short for those counts, or a non-integer remainder
            // throw.
            string[] fullDesc = cp.FullDescription.Split(' ');
            this.StringName = fullDesc[0].Trim().Remove(0, 7);
            this.StringPointId = int.Parse(fullDesc[1].Trim().Remove(0, 6));
            this.Easting = cp.Easting;
            this.Northing = cp.Northing;
            this.Elevation = cp.Elevation;
        }
    }
}

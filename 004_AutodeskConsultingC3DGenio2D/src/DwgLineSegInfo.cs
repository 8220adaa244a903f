/*
 * Reads one segment of a lightweight polyline and records its end points, midpoint, length and
 * direction. It marks the segment not Applicable when it is an arc or has zero length.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Consulting.C3D.Genio2D
{
    public class DwgLineSegInfo
    {
        public Point2d StartPt { get; set; }
        public Point2d EndPt { get; set; }
        public Point2d MidPoint { get; set; }
        public double Angle { get; set; }
        public double Distance { get; set; }
        public bool Applicable { get; set; }

        public DwgLineSegInfo(Polyline poly, int lineSegIdx)
        {
            Applicable = true;
            // Arc and zero-length segments return early, leaving the other properties at their
            // defaults, so callers must check Applicable first.
            if (poly.GetSegmentType(lineSegIdx) == SegmentType.Arc)
            {
                this.Applicable = false;
                return;
            }
            LineSegment2d lineSeg = poly.GetLineSegment2dAt(lineSegIdx);
            this.StartPt = lineSeg.StartPoint;
            this.EndPt = lineSeg.EndPoint;
            if (this.StartPt == this.EndPt)
            {
                this.Applicable = false;
                return;
            }
            this.Distance = lineSeg.Length;
            // The angle is in radians, counterclockwise from the positive X axis, from 0 up to 2π.
            // A segment from (0,0) to (0,5) gives Distance 5, Angle π/2 and MidPoint (0, 2.5).
            this.Angle = lineSeg.Direction.Angle;
            this.MidPoint = lineSeg.MidPoint;
        }
    }
}

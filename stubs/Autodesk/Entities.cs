// Stand-in for the CAD host's API (not the host's code): curves, texts and block references.
// Polylines are straight segments (bulges are not kept); geometry is worked out in plan.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Intersect { OnBothOperands, ExtendThis, ExtendArgument, ExtendBoth }

    public enum AttachmentPoint { TopLeft = 1, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    public enum SegmentType { Line, Arc }

    public abstract class Curve : Entity
    {
        internal abstract List<Point3d> Points { get; }
        internal abstract Curve WithPoints(List<Point3d> points);

        static Point3d Along(Point3d a, Point3d b, double t) => new Point3d(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);

        // The parameter of the segment point nearest to p in plan: segment index plus fraction.
        double NearestParameter(Point3d p)
        {
            double best = double.MaxValue, param = 0;
            for (int i = 0; i < Points.Count - 1; i++)
            {
                Point3d a = Points[i], b = Points[i + 1];
                double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
                double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
                Point3d q = Along(a, b, t);
                double d = Math.Sqrt((p.X - q.X) * (p.X - q.X) + (p.Y - q.Y) * (p.Y - q.Y));
                if (d < best)
                {
                    best = d;
                    param = i + t;
                }
            }
            return param;
        }

        public Point3d GetPointAtParameter(double value)
        {
            // A parameter past the end is not refused but gives a point beyond the last vertex,
            // where the host throws eInvalidInput.
            int i = Math.Min((int)Math.Floor(value), Points.Count - 2);
            return Along(Points[i], Points[i + 1], value - i);
        }

        /// <summary>
        /// Direction and extend are ignored and the nearest point in plan is taken; the host
        /// projects along the direction and can extend the curve.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d givenPoint, Vector3d direction, bool extend) => GetPointAtParameter(NearestParameter(givenPoint));

        public double GetParameterAtPoint(Point3d point)
        {
            double param = NearestParameter(point);
            Point3d q = GetPointAtParameter(param);
            if (Math.Abs(q.X - point.X) > 1e-6 || Math.Abs(q.Y - point.Y) > 1e-6)
                throw new Runtime.Exception("eInvalidInput: point not on curve");
            return param;
        }

        // The pieces between the given parameters, in order.
        public DBObjectCollection GetSplitCurves(DoubleCollection parameters)
        {
            DBObjectCollection pieces = new DBObjectCollection();
            List<double> cuts = parameters.Where(p => p > 0 && p < Points.Count - 1).Concat(new[] { 0.0, Points.Count - 1.0 }).Distinct().OrderBy(p => p).ToList();
            for (int k = 0; k < cuts.Count - 1; k++)
            {
                List<Point3d> piece = new List<Point3d> { GetPointAtParameter(cuts[k]) };
                for (int i = (int)Math.Floor(cuts[k]) + 1; i < cuts[k + 1]; i++)
                    piece.Add(Points[i]);
                piece.Add(GetPointAtParameter(cuts[k + 1]));
                pieces.Add(WithPoints(piece));
            }
            return pieces;
        }

        // Where the segments of the two curves cross in plan, on this curve.
        internal void IntersectInPlan(Curve other, Point3dCollection points)
        {
            for (int i = 0; i < Points.Count - 1; i++)
                for (int j = 0; j < other.Points.Count - 1; j++)
                {
                    Point3d a = Points[i], b = Points[i + 1], c = other.Points[j], d = other.Points[j + 1];
                    double den = (b.X - a.X) * (d.Y - c.Y) - (b.Y - a.Y) * (d.X - c.X);
                    if (den == 0)
                        continue;
                    double t = ((c.X - a.X) * (d.Y - c.Y) - (c.Y - a.Y) * (d.X - c.X)) / den;
                    double u = ((c.X - a.X) * (b.Y - a.Y) - (c.Y - a.Y) * (b.X - a.X)) / den;
                    Point3d p = Along(a, b, t);
                    if (t >= 0 && t <= 1 && u >= 0 && u <= 1 && !points.Any(q => Math.Abs(q.X - p.X) < 1e-9 && Math.Abs(q.Y - p.Y) < 1e-9))
                        points.Add(p);
                }
        }
    }

    public class Polyline : Curve
    {
        public List<Point2d> Vertices { get; set; } = new List<Point2d>();
        // A vertex's bulge makes the segment from it an arc; vertices past the list have none.
        public List<double> Bulges { get; set; } = new List<double>();
        public double Elevation { get; set; }
        public bool Closed { get; set; }
        public int NumberOfVertices => Vertices.Count;

        /// <summary>
        /// Closed adds no closing segment here, so parameters end at the last vertex; a closed
        /// polyline's parameters in the host run on to the vertex count.
        /// </summary>
        internal override List<Point3d> Points => Vertices.Select(v => new Point3d(v.X, v.Y, Elevation)).ToList();
        /// <summary>
        /// Pieces keep only vertices, elevation and layer; the host's split curves keep the
        /// source's other properties too.
        /// </summary>
        internal override Curve WithPoints(List<Point3d> points) =>
            new Polyline { Vertices = points.Select(p => new Point2d(p.X, p.Y)).ToList(), Elevation = Elevation, Layer = Layer };

        /// <summary>
        /// Bulge and widths are dropped and Bulges is not shifted, whereas the host stores them
        /// with the vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) => Vertices.Insert(index, pt);
        public Point3d GetPoint3dAt(int index) => Points[index];
        public SegmentType GetSegmentType(int index) => index < Bulges.Count && Bulges[index] != 0 ? SegmentType.Arc : SegmentType.Line;
        // The segment from a vertex to the next, or from the last to the first where closed.
        public LineSegment2d GetLineSegment2dAt(int index) => GetSegmentType(index) == SegmentType.Arc
            ? throw new Runtime.Exception("eNotApplicable: segment " + index + " is an arc")
            : new LineSegment2d(Vertices[index], Vertices[Closed ? (index + 1) % Vertices.Count : index + 1]);
        // A polyline lies in a plane parallel to the XY plane, at its elevation.
        public Plane GetPlane() => new Plane();
    }

    public class Polyline3d : Curve
    {
        public List<Point3d> Vertices { get; set; } = new List<Point3d>();

        internal override List<Point3d> Points => Vertices;
        internal override Curve WithPoints(List<Point3d> points) => new Polyline3d { Vertices = points, Layer = Layer };
    }

    public class DBText : Entity
    {
        public string TextString { get; set; }
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public ObjectId TextStyleId { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public AttachmentPoint Justify { get; set; }
    }

    public class MText : Entity
    {
        public string Contents { get; set; }
        public Point3d Location { get; set; }
        public ObjectId TextStyleId { get; set; }
        public double TextHeight { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double Rotation { get; set; }
        public AttachmentPoint Attachment { get; set; }
    }

    public class AttributeDefinition : Entity
    {
        public string Tag { get; set; }
        public string TextString { get; set; }
        public Point3d Position { get; set; }
    }

    public class AttributeReference : Entity
    {
        public string Tag { get; set; }
        public string TextString { get; set; }
        public Point3d Position { get; set; }
    }

    public class AttributeCollection : List<AttributeReference>
    {
        public void AppendAttribute(AttributeReference attribute) => Add(attribute);
    }

    public class BlockReference : Entity
    {
        internal List<Entity> parts = new List<Entity>();

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public double Rotation { get; set; }
        public AttributeCollection AttributeCollection { get; set; } = new AttributeCollection();

        /// <summary>
        /// Parts are given as stored, not moved, scaled or rotated by the reference as the host's
        /// Explode does.
        /// </summary>
        public void Explode(DBObjectCollection entitySet) => entitySet.AddRange(parts);
    }
}

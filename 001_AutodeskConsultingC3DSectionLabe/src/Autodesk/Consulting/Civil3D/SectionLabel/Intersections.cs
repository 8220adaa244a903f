/*
 * Prompts for two polylines, prints where they intersect when the intersection is computed against
 * up to three projection planes, then splits the second curve at the last set of points found. One
 * point collection and one plane variable serve all three passes, so the split step sees whichever
 * pass ran last. That is the other polyline's plane if it is a 2d polyline, otherwise this
 * polyline's plane if it is one, otherwise the new default plane. GetSplitParameters turns those
 * points into sorted curve parameters for the split.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using cadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using AcDatabase = Autodesk.AutoCAD.DatabaseServices.Database;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.Consulting.Civil3D.SectionLabel
{
  public class Intersections
  {
    [CommandMethod("TestIntersection01")]
    public void TestIntersection01()
    {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      AcDatabase db = doc.Database;
      Editor ed = doc.Editor;
      PromptEntityOptions peOptions = new PromptEntityOptions("\nSelect polyline (2d or 3d): ");
      peOptions.SetRejectMessage("\nSelected object is not a polyline.");
      peOptions.AddAllowedClass(typeof(Polyline), true);
      peOptions.AddAllowedClass(typeof(Polyline3d), true);
      PromptEntityResult peThis = ed.GetEntity(peOptions);
      if (peThis.Status != PromptStatus.OK) return;
      ObjectId thisEntityId = peThis.ObjectId;
      PromptEntityResult peThat = ed.GetEntity(peOptions);
      if (peThat.Status != PromptStatus.OK) return;
      ObjectId otherEntityId = peThat.ObjectId;
      using (Transaction trans = db.TransactionManager.StartTransaction())
      {
        Entity thisEntity = (Entity)trans.GetObject(thisEntityId, OpenMode.ForRead);
        Entity otherEntity = (Entity)trans.GetObject(otherEntityId, OpenMode.ForRead);
        // Every pass reuses this collection, and each later pass clears it before refilling, so
        // after the last pass it holds only that pass's points.
        Point3dCollection points = new Point3dCollection();
        Plane plane = new Plane();
        thisEntity.IntersectWith(otherEntity, Intersect.OnBothOperands,
                          plane, points, IntPtr.Zero, IntPtr.Zero);
        ed.WriteMessage("\nUsing new Plane()");
        foreach (Point3d thisPoint in points)
        {
          ed.WriteMessage("\n{0}", thisPoint);
        }
        // These passes run only for 2d polylines, and each one replaces both plane and points for
        // the split step below.
        if (thisEntity is Polyline)
        {
          points.Clear();
          plane = ((Polyline)thisEntity).GetPlane();
          thisEntity.IntersectWith(otherEntity, Intersect.OnBothOperands,
                            plane, points, IntPtr.Zero, IntPtr.Zero);
          ed.WriteMessage("\nUsing thisEntity.GetPlane())");
          foreach (Point3d thisPoint in points)
          {
            ed.WriteMessage("\n{0}", thisPoint);
          }
        }
        if (otherEntity is Polyline)
        {
          points.Clear();
          plane = ((Polyline)otherEntity).GetPlane();
          thisEntity.IntersectWith(otherEntity, Intersect.OnBothOperands,
                            plane, points, IntPtr.Zero, IntPtr.Zero);
          ed.WriteMessage("\nUsing otherEntity.GetPlane()");
          foreach (Point3d otherPoint in points)
          {
            ed.WriteMessage("\n{0}", otherPoint);
          }
        }

        // The cast to Curve holds for both allowed classes; because plane is not null here, every
        // point is projected onto the curve along the plane normal before its parameter is read.
        Double[] doubs = GetSplitParameters((Curve)otherEntity, points, plane);
        if (doubs.Length > 0)
        {
          Curve otherEntityCurve = (Curve)otherEntity;
          // The split pieces are never added to the database, so each one is disposed right away.
          foreach (DBObject splitCurve in otherEntityCurve.GetSplitCurves(new DoubleCollection(doubs)))
            splitCurve.Dispose();
          otherEntityCurve.GetPointAtParameter(doubs[0]);
        }

        trans.Commit();
      }
      // Shows the text window so the printed points can be read.
      Autodesk.AutoCAD.ApplicationServices.Application.DisplayTextScreen = true;
    }
    /// <summary>
    /// Returns curve parameters for the given points in ascending order, or an empty array when
    /// there are none. With a plane, each point is first moved to the closest point on the curve
    /// along the plane normal, so a point off the curve in that direction still yields a parameter;
    /// without a plane the point is used as it is. Example: points at parameters 2.5 and 0.7 come
    /// back as [0.7, 2.5].
    /// </summary>
    public static Double[] GetSplitParameters(Curve curve, Point3dCollection points, Plane plane = null)
    {
      var numPoints = points.Count;
      if (numPoints == 0)
        return new Double[0];

      var res = new Double[numPoints];
      if (plane != null)
      {
        var vec = plane.Normal; // for 2d polylines
        for (var i = 0; i < numPoints; i++)
          res[i] = curve.GetParameterAtPoint(curve.GetClosestPointTo(points[i], vec, false));
      }
      else
      {
        for (var i = 0; i < numPoints; i++)
          res[i] = curve.GetParameterAtPoint(points[i]);
      }

      Array.Sort(res);
      return res;
    }
  }
}

/*
 * SectionLabel labels every section view in the selected view's group. It builds the shared
 * context, erases labels from an earlier run that carry the same alignment|group key, and gathers
 * each view's station, coordinates, data band labels and corridor points. It then draws text,
 * ticks and lines in model space. All of this happens in one transaction committed at the end, so
 * a failure before the commit leaves the drawing unchanged. The baseObject field is set at the
 * start of each run and read by the staggering and drawing helpers, so they depend on it being set
 * first. __GetLabels prints the expressions of the alignment geometry point label styles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.Consulting.C3D.SectionLabel
{
  public class Commands : IExtensionApplication
  {
    C3DSectionViewBase baseObject;
    /// <summary>
    /// Scales text heights and tick lengths; it stays 1, and dwgUnits stays 0, because nothing here
    /// assigns them.
    /// </summary>
    double dwgUnitsScale = 1;
    int dwgUnits;

    public void Initialize()
    {
    }

    public void Terminate()
    {
    }

    [CommandMethod("SectionLabel")]
    public void SectionLabel()
    {
      Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      Editor editor = acDoc.Editor;
      Database db = acDoc.Database;
      CivilDocument civilDoc = CivilApplication.ActiveDocument;

      PromptEntityOptions peo = new PromptEntityOptions("\nSelect a section view: ");
      peo.SetRejectMessage("\nNot a section view.");
      peo.AddAllowedClass(typeof(SectionView), true);
      PromptEntityResult per = editor.GetEntity(peo);
      if (per.Status != PromptStatus.OK)
        return;

      baseObject = new C3DSectionViewBase(per.ObjectId, dwgUnitsScale);
      using (Transaction trans = db.TransactionManager.StartTransaction())
      {
        // A second run replaces the labels of this alignment and group instead of doubling them.
        XData.EraseObjectsWithXData(XData.appName, baseObject.AlignmentObject.Name + "|" + baseObject.SectionViewGroupObject.Name);
        // Both calls run once per command, before any section view in the group is read.
        FunctionSectionViews.GetCodesFromCodeSetStyle(civilDoc, baseObject, trans, editor);
        FunctionSectionViews.GetExistingSurface(civilDoc, baseObject, trans, editor);

        List<C3DSectionView> sectViews = new List<C3DSectionView>();
        // Every view in the group gets labels, not only the one the user picked.
        foreach (ObjectId svId in baseObject.SectionViewGroupObject.GetSectionViewIds())
        {
          C3DSectionView sectView = new C3DSectionView();
          sectView.SectionViewInstance = trans.GetObject(svId, OpenMode.ForRead) as SectionView;
          sectView.AlignmentID = baseObject.AlignmentObject.ObjectId;
          sectView.Alignment = baseObject.AlignmentObject;
          sectView.Station = (trans.GetObject(sectView.SectionViewInstance.ParentEntityId, OpenMode.ForRead) as SampleLine).Station;
          double easting = 0;
          double northing = 0;
          // Offset 0 gives the centre line point at the station; its easting and northing feed the
          // XYZ datum text.
          sectView.Alignment.PointLocation(sectView.Station, 0, ref easting, ref northing);
          sectView.Easting = easting;
          sectView.Northing = northing;
          sectView.Elevation = sectView.SectionViewInstance.ElevationMin;
          // GetDataBandLabels leaves its result in the static dataBandLabels field, so that field
          // has to be read right after each call and before the next view's call.
          FunctionSectionViews.GetDataBandLabels(sectView.SectionViewInstance, baseObject, trans);
          sectView.SectionViewDataBandLabels = FunctionSectionViews.dataBandLabels;

          List<C3DSectionViewPoint> pts = new List<C3DSectionViewPoint>();
          List<C3DSectionViewPoint> ptsSub = new List<C3DSectionViewPoint>();
          // Both lists come back through ref and are split and staggered below; the first is
          // labelled as design points and the second as subgrade points.
          FunctionPointLists.ExtractCorridorPointValues(ref pts, ref ptsSub, sectView, trans, true);
          sectView.SectionViewPoints = StaggerSides(pts, out List<C3DSectionViewPoint> left, out List<C3DSectionViewPoint> right);
          sectView.SectionViewPointsLeft = left;
          sectView.SectionViewPointsRight = right;
          // The out variables are reused, so the left and right lists from the first call must be
          // stored before this call overwrites them.
          sectView.SectionViewPointsSub = StaggerSides(ptsSub, out left, out right);
          sectView.SectionViewPointsSubLeft = left;
          sectView.SectionViewPointsSubRight = right;
          sectViews.Add(sectView);
        }

        ProcessSectionViewLabels(trans, db, sectViews);
        trans.Commit();
      }
    }

    /// <summary>
    /// Splits the points at offset 0, orders each side from the centre line outwards and staggers it.
    /// </summary>
    private List<C3DSectionViewPoint> StaggerSides(List<C3DSectionViewPoint> pts, out List<C3DSectionViewPoint> left, out List<C3DSectionViewPoint> right)
    {
      // An offset of exactly 0 goes to the right side. Example: offsets -7, 2, -1.5 and 0 give
      // left [-1.5, -7] and right [0, 2].
      left = pts.Where(p => p.Offset < 0).OrderByDescending(p => p.Offset).ToList();
      right = pts.Where(p => p.Offset >= 0).OrderBy(p => p.Offset).ToList();
      // Each side is staggered on its own, with true passed for the left side and false for the
      // right.
      FunctionPointLists.StaggerPoints(ref left, baseObject, true);
      FunctionPointLists.StaggerPoints(ref right, baseObject, false);
      return left.Concat(right).ToList();
    }

    /// <summary>
    /// Draws design labels and then subgrade labels for each view; when the style enables XYZ, it
    /// also adds a three-line MText with the view's datum coordinates.
    /// </summary>
    private void ProcessSectionViewLabels(Transaction trans, Database db, List<C3DSectionView> sectViews)
    {
      BlockTable acBlkTbl;
      acBlkTbl = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

      BlockTableRecord acBlkTblRec;
      acBlkTblRec = trans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                      OpenMode.ForWrite) as BlockTableRecord;
      foreach (var sectview in sectViews)
      {
        LabelSectionViewPoints(trans, db, sectview, sectview.SectionViewPoints, false);
        LabelSectionViewPoints(trans, db, sectview, sectview.SectionViewPointsSub, true);
        if (baseObject.isDatumXYZ)
        {
          // X adds the view's OffsetLeft and the title offset divided by Scale to the view
          // location, and Y is twice the title offset above it. Example: an OffsetX of 5 with a
          // Scale of 10 moves the text 0.5 units.
          Point3d datumPoint = new Point3d(sectview.SectionViewInstance.Location.X + sectview.SectionViewInstance.OffsetLeft + baseObject.LeftAxisText.OffsetX / baseObject.Scale, sectview.SectionViewInstance.Location.Y + baseObject.LeftAxisText.OffsetY * 2 / baseObject.Scale, 0);
          // \P breaks the MText into X, Y and Z lines; the #.### format keeps at most three
          // decimals and drops trailing zeros, so 1234.5 prints as 1234.5.
          MText txt = Functions.AddMText("X" + sectview.Easting.ToString("#.###") + "\\PY" + sectview.Northing.ToString("#.###") + "\\PZ" + sectview.Elevation.ToString("#.###"), baseObject.LeftAxisText.TextStyle, datumPoint, baseObject.LeftAxisText.TextHeight / baseObject.Scale, baseObject.LeftAxisText.Rotation, AttachmentPoint.BottomCenter, baseObject.LeftAxisText.TextPoint, baseObject);
          acBlkTblRec.AppendEntity(txt);
          trans.AddNewlyCreatedDBObject(txt, true);
          // The tag lets the next SectionLabel run find and erase this text.
          XData.AddXDataToObject(txt, XData.appName, baseObject.AlignmentObject.Name + "|" + baseObject.SectionViewGroupObject.Name);
        }
      }
    }

    /// <summary>
    /// For each point and each data band label, draws one vertical text and, when ticks are on, a
    /// three-vertex leader from the point's x at the band line down to the label's x. Design points
    /// also get a line from the point to the y of the view location.
    /// </summary>
    private void LabelSectionViewPoints(Transaction trans, Database db, C3DSectionView sectview, List<C3DSectionViewPoint> svPts, Boolean isSubgrade)
    {
      BlockTable acBlkTbl;
      acBlkTbl = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

      BlockTableRecord acBlkTblRec;
      acBlkTblRec = trans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                      OpenMode.ForWrite) as BlockTableRecord;
      foreach (var svPoint in svPts)
      {
        Point3d datum = sectview.SectionViewInstance.Location;
        double xVal = 0;
        double baseElev = 0;
        // Converts the point's offset and elevation into drawing x and y within this view.
        sectview.SectionViewInstance.FindXYAtOffsetAndElevation(svPoint.Offset, svPoint.Elevation, ref xVal, ref baseElev);
        foreach (var dbl in sectview.SectionViewDataBandLabels)
        {
          double newY;
          if (dbl.IsBottomBands)
            newY = datum.Y - (dbl.YOffsetFromDatum * baseObject.ScaleHor * baseObject.DwgUnitScale);
          else
            newY = datum.Y + dbl.YOffsetFromDatum * baseObject.ScaleHor * baseObject.DwgUnitScale;
          string txtString = "";
          string txtStyle = dbl.TextStyle;
          // Text x is the staggered position, not the point's own x, so crowded points get
          // separate labels; the text sits 1.5/Scale under the band line, which is 0.15 units for
          // a Scale of 10.
          Point3d txtPnt3d = new Point3d(datum.X + svPoint.OffsetStagger, newY - ((1.5 / baseObject.Scale) * baseObject.DwgUnitScale), 0);
          double txtHt = dbl.TextHeight * dwgUnitsScale;
          if (dwgUnits == 0)
            txtHt = dbl.TextHeight * dwgUnitsScale;
          // A quarter turn makes the text run vertically, with its middle-right point at the
          // insertion point.
          double txtRot = Math.PI / 2;
          Point2dCollection polyPointsCol = new Point2dCollection();
          // The leader runs from the point's x at the band line to the staggered x 0.4/Scale
          // lower, then straight down to 1/Scale below the line.
          polyPointsCol.Add(new Point2d(xVal, newY));
          polyPointsCol.Add(new Point2d(datum.X + svPoint.OffsetStagger, newY - (0.4 / baseObject.Scale) * dwgUnitsScale));
          polyPointsCol.Add(new Point2d(datum.X + svPoint.OffsetStagger, newY - (1 / baseObject.Scale) * dwgUnitsScale));

          // Design points fill only the design band types and subgrade points only Subgrade bands;
          // any other pairing leaves the string empty, yet a text entity is still created below.
          if (!isSubgrade)
          {
            if (dbl.LabelType == SectionViewLabelType.CodeName)
            {
              txtString = svPoint.CodeName.ToString();
            }
            else if (dbl.LabelType == SectionViewLabelType.Design)
            {
              txtString = svPoint.Elevation.ToString("0.000");
            }
            else if (dbl.LabelType == SectionViewLabelType.Existing)
            {
              txtString = svPoint.ElevationExisting.ToString("0.000");
            }
            else if (dbl.LabelType == SectionViewLabelType.Difference)
            {
              txtString = svPoint.Difference.ToString("0.000");
            }
            else if (dbl.LabelType == SectionViewLabelType.Offset)
            {
              txtString = svPoint.Offset.ToString("0.000");
            }
          }
          else if (dbl.LabelType == SectionViewLabelType.Subgrade)
          {
            txtString = svPoint.Subgrade.ToString("0.000");
          }

          DBText txt = Functions.AddText(txtString, txtStyle, txtPnt3d, txtHt, txtRot, AttachmentPoint.MiddleRight, txtPnt3d, baseObject);
          acBlkTblRec.AppendEntity(txt);
          trans.AddNewlyCreatedDBObject(txt, true);
          XData.AddXDataToObject(txt, XData.appName, baseObject.AlignmentObject.Name + "|" + baseObject.SectionViewGroupObject.Name);
          // Subgrade bands never get a leader.
          if (dbl.LabelType != SectionViewLabelType.Subgrade && dbl.DrawTicks)
          {
            Polyline polyline = Functions.AddPolyLine2D(polyPointsCol);
            acBlkTblRec.AppendEntity(polyline);
            trans.AddNewlyCreatedDBObject(polyline, true);
            XData.AddXDataToObject(polyline, XData.appName, baseObject.AlignmentObject.Name + "|" + baseObject.SectionViewGroupObject.Name);
          }
        }
        // Only design points get the vertical line from the point to the location's y.
        if (!isSubgrade)
        {
          using (Polyline pl = new Polyline())
          {
            pl.AddVertexAt(0, new Point2d(xVal, baseElev), 0, 0, 0);
            pl.AddVertexAt(1, new Point2d(xVal, datum.Y), 0, 0, 0);

            // Add the new object to the block table record and the transaction
            acBlkTblRec.AppendEntity(pl);
            trans.AddNewlyCreatedDBObject(pl, true);
            XData.AddXDataToObject(pl, XData.appName, baseObject.AlignmentObject.Name + "|" + baseObject.SectionViewGroupObject.Name);
          }
        }
      }
    }

    /// <summary>
    /// Lists the name and expression string of each expression defined for alignment geometry point
    /// label styles; an AutoCAD runtime error is printed instead, and the transaction is then not
    /// committed.
    /// </summary>
    [CommandMethod("__GetLabels")]
    public void GetLabels()
    {
      Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      Editor editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
      Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

      CivilDocument civilDoc = CivilApplication.ActiveDocument;

      using (Transaction acTrans = db.TransactionManager.StartTransaction())
      {
        ExpressionCollection labelStyle = civilDoc.Styles.LabelStyles.AlignmentLabelStyles.GeometryPointLabelStyles.Expressions;
        try
        {
          foreach (Expression expression in labelStyle)
          {
            editor.WriteMessage("\n Expression Name : " + expression.Name);
            editor.WriteMessage("\n Expression String : " + expression.ExpressionString);
          }
          acTrans.Commit();
        }
        catch (Autodesk.AutoCAD.Runtime.Exception ex)
        {
          editor.WriteMessage("\n Exception message :" + ex.Message);
        }
      }
    }
  }    
}

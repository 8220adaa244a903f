/*
 * Builds in-memory text and polyline entities for the labels. Each method opens a transaction on
 * the active drawing only to read the text style table or to wrap the work. It then returns the
 * new entity without appending it to any block, so the caller must add it to the drawing.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.AutoCAD.Geometry;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.Consulting.C3D.SectionLabel
{
  public static class Functions
  {
    public static DBText AddText
        (string text,
         string style,
         Point3d position,
         double height,
         double rotation,
         AttachmentPoint justification,
         Point3d alignPoint,
         C3DSectionViewBase baseObject)
    {
      Document doc = Application.DocumentManager.MdiActiveDocument;
      Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
      Database db = Application.DocumentManager.MdiActiveDocument.Database;
      Editor editor = doc.Editor;

      DBText t = new DBText();
      Transaction trans = db.TransactionManager.StartTransaction();

      using (trans)
      {
        // The style name must exist in the text style table, because the indexer is used directly.
        TextStyleTable tst = trans.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;

        t.TextString = text;
        t.Position = position;
        t.TextStyleId = tst[style];
        // When the new text reads a zero height, the height argument is used. If that is zero too,
        // 1.8 / baseObject.Scale is used; for example, Scale 2 gives 0.9.
        if (t.Height == 0)
        {
          if (height == 0)
          {
            t.Height = 1.8 / baseObject.Scale;
          }
          else
          {
            t.Height = height;
          }
        }
        t.Justify = justification;
        // AlignmentPoint is set to the same position, so the text anchors at position whatever the
        // justification; the alignPoint argument plays no part.
        t.AlignmentPoint = position;
        t.Rotation = rotation;
        trans.Commit();

        return t;
      }
    }

    public static MText AddMText
        (string text,
         string style,
         Point3d position,
         double height,
         double rotation,
         AttachmentPoint attachmentPoint,
         Point3d alignPoint,
         C3DSectionViewBase baseObject)
    {
      Document doc = Application.DocumentManager.MdiActiveDocument;
      Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
      Database db = Application.DocumentManager.MdiActiveDocument.Database;
      Editor editor = doc.Editor;
      MText t = new MText();
      Transaction trans = db.TransactionManager.StartTransaction();

      using (trans)
      {
        TextStyleTable tst = trans.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;

        t.Contents = text;
        t.Location = position;
        t.TextStyleId = tst[style];
        // A zero height argument is replaced by 1.8 / baseObject.Scale; otherwise height is used
        // as given.
        if (height == 0)
        {
          t.TextHeight = 1.8 / baseObject.Scale;
        }
        else
        {
          t.TextHeight = height;
        }
        t.Attachment = attachmentPoint;
        t.Rotation = rotation;
        trans.Commit();

        return t;
      }
    }

    public static Polyline AddPolyLine2D(Point2dCollection pts)
    {
      Document doc = Application.DocumentManager.MdiActiveDocument;
      Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
      Database db = Application.DocumentManager.MdiActiveDocument.Database;
      Polyline p = new Polyline();

      using (doc.LockDocument())
      {
        Transaction trans = db.TransactionManager.StartTransaction();

        using (trans)
        {
          // Vertices are added in collection order with zero bulge and zero widths, so every
          // segment is straight. An empty collection gives a polyline with no vertices.
          for (int i = 0; i < pts.Count; i++)
          {
            p.AddVertexAt(i, pts[i], 0, 0, 0);
          }

          trans.Commit();

          return p;
        }
      }
    }

    public static void StaggerText()
    {
    }
  }
}

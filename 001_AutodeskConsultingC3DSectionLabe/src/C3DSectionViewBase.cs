/*
 * Resolves, from a selected section view, the objects and scale values the labelling code needs:
 * its sample line, section view group, sample line group, parent alignment and style. The group is
 * found by searching the sample line group's section view groups for this view. The alignment is
 * found by searching every alignment for the sample line's group. Scale factors come from the
 * style's horizontal scale, and a style whose description contains #XYZ switches on the datum
 * coordinate text.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System;

namespace Autodesk.Consulting.C3D.SectionLabel
{
  public class C3DSectionViewBase
  {
    ObjectId objectId;
    public SectionView SectionViewObject { get; set; }
    public SectionViewGroup SectionViewGroupObject { get; set; }
    public SampleLine SampleLineObject { get; set; }
    public SampleLineGroup SampleLineGroupObject { get; set; }
    public Alignment AlignmentObject { get; set; }
    public SectionViewStyle SectionViewStyleObject { get; set; }

    public double ScaleHor { get; set; }
    public double Scale { get; set; }
    public double TextSize { get; set; }
    public bool isIndividualSection { get; set; }

    public bool isDatumXYZ { get; set; }
    public C3DSectionViewAxisText LeftAxisText { get; set; }

    public double DwgUnitScale { get; set; }

    public C3DSectionViewBase() { }
    /// <summary>
    /// The three reads before the try block let exceptions through. Any exception inside the block
    /// is swallowed, leaving the later properties at their defaults, such as a null AlignmentObject
    /// or a Scale of 0.
    /// </summary>
    public C3DSectionViewBase(ObjectId objectId, double dwgUnitsScale)
    {
      this.objectId = objectId;
      SectionViewObject = (SectionView)objectId.GetObject(OpenMode.ForRead);
      SectionViewGroupObject = GetSectionViewGroup(SectionViewObject);
      SampleLineObject = (SampleLine)SectionViewObject.ParentEntityId.GetObject(OpenMode.ForRead);
      DwgUnitScale = dwgUnitsScale;

      try
      {
        SampleLineGroupObject = (SampleLineGroup)SectionViewGroupObject.SampleLineGroupId.GetObject(OpenMode.ForRead);
        AlignmentObject = (Alignment)(ParentAlignmentId(SampleLineObject)).GetObject(OpenMode.ForRead);
        SectionViewStyleObject = (SectionViewStyle)SectionViewObject.StyleId.GetObject(OpenMode.ForRead);

        ScaleHor = SectionViewStyleObject.GraphStyle.CurrentHorizontalScale;
        // For a horizontal scale of 100, Scale is 10 and TextSize 0.18; for 200, Scale is 5 and
        // TextSize 0.36.
        Scale = 1000 / ScaleHor;
        TextSize = 0.18 * (ScaleHor / 100);

        // Upper-casing lets the tag match in any letter case, such as #xyz.
        if (SectionViewStyleObject.Description.ToUpper().Contains("#XYZ"))
        {
          isDatumXYZ = true;
          LeftAxisText = new C3DSectionViewAxisText(SectionViewObject, SectionViewStyleObject);
        }
        else
        {
          isDatumXYZ = false;
        }
      }
      catch (Exception)
      { }
    }

    /// <summary>
    /// Returns the first section view group of the sample line's group whose ids include this view,
    /// or null when no group lists it.
    /// </summary>
    private SectionViewGroup GetSectionViewGroup(SectionView sv)
    {
      Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
      Database acCurDb = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
      using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
      {
        SampleLine sampleLine = acTrans.GetObject(sv.ParentEntityId, OpenMode.ForRead) as SampleLine;
        SampleLineGroup sampleLineGroup = acTrans.GetObject(sampleLine.GroupId, OpenMode.ForRead) as SampleLineGroup;
        foreach (SectionViewGroup svGroup in sampleLineGroup.SectionViewGroups)
        {
          ObjectIdCollection svIds = svGroup.GetSectionViewIds();
          foreach (ObjectId svId in svIds)
          {
            if (sv.ObjectId == svId)
            {
              return svGroup;
            }
          }
        }
        acTrans.Commit();
      }
      return null;
    }

    /// <summary>
    /// Scans every alignment in the drawing and returns the first one whose sample line groups
    /// include the sample line's group, or ObjectId.Null if none does. The outer break stops the
    /// scan once a match is set.
    /// </summary>
    public ObjectId ParentAlignmentId(SampleLine sl)
    {
      CivilDocument civilDoc = CivilApplication.ActiveDocument;
      ObjectId result = ObjectId.Null;
      ObjectIdCollection alignmentIds = civilDoc.GetAlignmentIds();
      foreach (ObjectId alignment in alignmentIds)
      {
        Alignment align = (Alignment)alignment.GetObject(OpenMode.ForRead);
        ObjectIdCollection sampleLineGroupIds = align.GetSampleLineGroupIds();
        foreach (ObjectId id in sampleLineGroupIds)
        {
          if (id == sl.GroupId)
          {
            result = alignment;
            break;
          }
        }
        if (result != ObjectId.Null)
        {
          break;
        }
      }
      return result;
    }
  }
}

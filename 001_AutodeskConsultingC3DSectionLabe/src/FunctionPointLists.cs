/*
 * Turns corridor section labels into lists of section view points and spaces out where those
 * labels go. ExtractCorridorPointValues walks the sections of the section view's parent sample
 * line. For a corridor section whose code set style flags a code with one of two label style
 * names, it explodes the drawn labels, parses each label text into a point, and files it in a top
 * list or a sub list. Top points also get an existing ground elevation and a difference; this
 * relies on FunctionSectionViews.surf and the point code dictionaries being filled first.
 * StaggerPoints then gives each point a stagger offset so stacked labels keep a fixed spacing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Section = Autodesk.Civil.DatabaseServices.Section;

namespace Autodesk.Consulting.C3D.SectionLabel
{
  public static class FunctionPointLists
  {
    /// <summary>
    /// This function builds the list of offsets and staggers that are going to be labeled.
    /// </summary>
    public static void StaggerPoints
      (ref List<C3DSectionViewPoint> ptList,
         C3DSectionViewBase baseObject,
         bool isLeftSide)
    {
      List<C3DSectionViewPoint> ptListStaggered = new List<C3DSectionViewPoint>();

      // The capping below assumes offsets shrink along the list, so on the right side the offsets
      // are negated first and the loop at the end flips them back.
      if (!isLeftSide)
      {
        foreach (C3DSectionViewPoint pt in ptList)
        {
          pt.Offset *= -1;
        }
      }

      double offset2;
      double tableStagger = 0;

      // Each point's OffsetStagger is its offset capped at one spacing (TextSize * 1.2 *
      // DwgUnitScale) below the previous stagger. With spacing 2 and offsets 10, 9, 5: the first
      // keeps 10, the second is capped to 8, and the third stays 5 because 5 is already below 6.
      // An empty list skips the loop, and a one-item list only takes the first branch.
      for (int i = 0; i < ptList.Count; i++)
      {
        offset2 = ptList[i].Offset;

        //this is the first value in the list.
        if (i == 0)
        {
          //this is a set staggered value that is a little higher.
          tableStagger = offset2 - baseObject.TextSize * 1.2 * baseObject.DwgUnitScale;
        }
        else if (i > 0 && i < ptList.Count - 1)
        {
          if (offset2 > tableStagger)
          {
            offset2 = tableStagger;
          }
        }
        else //This is the last value of the list.
        {
          // The last point is capped the same way as a middle one, so a two-item list goes
          // straight from the first branch to this one.
          if (offset2 > tableStagger)
          {
            offset2 = tableStagger;
          }
        }

        //add the point to the list that has the staggered coordinate.
        ptList[i].OffsetStagger = offset2;

        //set value for the bottom cell.
        tableStagger = offset2 - baseObject.TextSize * 1.2 * baseObject.DwgUnitScale;
      }

      // Undoes the earlier sign flip on the offsets and mirrors the staggers the same way, so
      // right-side points keep their original offsets and get staggers on the negative side.
      if (!isLeftSide)
      {
        foreach (C3DSectionViewPoint pt in ptList)
        {
          pt.Offset *= -1;
          pt.OffsetStagger *= -1;
        }
      }
    }


    /// <summary>
    /// This pulls the data from the corridors for point codes.
    /// </summary>
    /// <param name="ptsAll"></param>
    /// <param name="ptsAllSub"></param>
    /// <param name="sectionView"></param>
    /// <param name="trans"></param>
    /// <param name="isDesignSections"></param>
    internal static void ExtractCorridorPointValues
      (ref List<C3DSectionViewPoint> ptsAll,
       ref List<C3DSectionViewPoint> ptsAllSub,
       C3DSectionView sectionView,
       Transaction trans, bool isDesignSections)
    {
      Document doc = Application.DocumentManager.MdiActiveDocument;
      Editor ed = doc.Editor;
      // The section view's parent entity is cast to a SampleLine, and its section IDs cover every
      // section sampled along that line, not only corridor ones.
      ObjectId sampleLineId = sectionView.SectionViewInstance.ParentEntityId;
      ObjectIdCollection sectionIDs = ((SampleLine)sampleLineId.GetObject
                                       (OpenMode.ForRead)).GetSectionIds();

      foreach (ObjectId o in sectionIDs)
      {
        // The source type check below passes over any section that is not a corridor section.
        Section s = trans.GetObject(o, OpenMode.ForRead) as Section;
        Database db = s.Database;

        //is it a corridor Section or a design section?
        if (s.SourceType == SectionSourceType.Corridor)
        {
          CorridorSection cs = s as CorridorSection;
          ObjectId m = cs.GetCorridor();
          string[] codes = cs.GetPointCodes();
          string csStyleName = cs.StyleName;

          ObjectId csStyleID = cs.StyleId;
          CodeSetStyle csStyle = trans.GetObject
                                 (csStyleID, OpenMode.ForRead) as CodeSetStyle;

          // Only the first code whose code set item uses either flag label style triggers a read.
          // The break after the read ends the code loop, because exploding the section yields the
          // labels of all its codes at once, and a second pass would add every point again.
          foreach (string str in codes)
          {
            // Any exception for a code lands in the empty catch, and the loop moves on to the next
            // code. Examples are a missing style item, a label line without a colon, or a value
            // that double.Parse rejects.
            try
            {
              CodeSetStyleItem v = csStyle.GetItemBy
                                  (CodeSetStyleItemType.Code, str);
              if (v.LabelStyleName.ToUpper() == "ADSK_SECTIONLABEL"
               || v.LabelStyleName.ToUpper() == "ADSK_SECTIONLABEL_SUB")
              {
                DBObjectCollection coll = new DBObjectCollection();
                // Exploding the corridor section gives its drawn graphics. The first object is
                // taken as a block reference, which is exploded again to reach the label MText.
                cs.Explode(coll);
                BlockReference br = coll[0] as BlockReference;
                if (br != null)
                {
                  DBObjectCollection coll2 = new DBObjectCollection();
                  br.Explode(coll2);
                  IEnumerable<MText> collMText = coll2.OfType<MText>();

                  if (collMText != null)
                  {
                    foreach (MText m1 in collMText)
                    {
                      // Label text is split at the MText paragraph code \P. The first paragraph is
                      // the heading that decides top or sub, and each later paragraph is a
                      // name:value pair; for example TOP\POFF:12.5\PEL:101.2 gives Offset 12.5 and
                      // Elevation 101.2.
                      string[] splitter1 = m1.Contents.Split(new string[] { "\\P" }, StringSplitOptions.None);

                      if (splitter1[0].ToUpper().Contains("TOP") ||
                          splitter1[0].ToUpper().Contains("SUB"))
                      {
                        C3DSectionViewPoint pt1 = new C3DSectionViewPoint();
                        for (int j = 1; j < splitter1.Length; j++)
                        {
                          string[] splitter2 = splitter1[j].Split
                            (new string[] { ":" },
                             StringSplitOptions.None);

                          string lblName = splitter2[0];
                          string lblValue = splitter2[1];

                          // Names are matched by substring, so a name containing both OFF and EL
                          // sets both fields from the same value.
                          if (lblName.ToUpper().Contains("OFF"))
                          {
                            pt1.Offset = double.Parse(lblValue);
                          }

                          if (lblName.ToUpper().Contains("EL"))
                          {
                            pt1.Elevation = double.Parse(lblValue);
                          }

                          if (lblName.ToUpper().Contains("CODE"))
                          {
                            // The code goes through GetCodeOverrides, which reads the dictionaries
                            // filled by FunctionSectionViews.GetCodesFromCodeSetStyle.
                            pt1.CodeName = GetCodeOverrides
                             (lblValue, splitter1[0]);
                          }

                          if (lblName.ToUpper().Contains("SUB"))
                          {
                            pt1.Subgrade = double.Parse(lblValue);
                          }
                        }

                        // A heading containing both TOP and SUB is treated as top.
                        if (splitter1[0].ToUpper().Contains("TOP"))
                        {
                          GetSurfaceElevation(ref pt1, sectionView, trans);

                          // Difference is set only when both elevations are positive. A missing
                          // ground elevation (-999) leaves Difference at whatever the point
                          // already held.
                          if (IsDiffValid(pt1, ed))
                          {
                            pt1.Difference = pt1.Elevation - pt1.ElevationExisting;
                          }

                          ptsAll.Add(pt1);
                        }
                        else if (splitter1[0].ToUpper().Contains("SUB"))
                        {
                          // Sub points get no ground elevation or difference.
                          ptsAllSub.Add(pt1);
                        }
                      }
                    }
                  }
                }
                break;
              }
            }
            catch (Exception)
            {
            }
          }
        }
      }
    }

    /// <summary>
    /// This checks to make sure that the nodes will not break the code in this program.
    /// </summary>
    /// <param name="pt1"></param>
    /// <param name="ed"></param>
    /// <returns></returns>
    private static bool IsDiffValid(C3DSectionViewPoint pt1, Editor ed)
    {
      // Rejects a point when either elevation is zero or negative. This also catches the -999 that
      // GetSurfaceElevation writes when no ground elevation is found.
      double elev1 = pt1.Elevation;
      double elev2 = pt1.ElevationExisting;

      if (elev1 <= 0 || elev2 <= 0)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// This will look at the code set style to see what is actually there.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="topDatum"></param>
    /// <returns></returns>
    private static string GetCodeOverrides(string value, string topDatum)
    {
      // Top headings look up pointCodes and sub headings look up pointCodesSub, using the
      // upper-cased value. Both dictionaries map an upper-cased code to itself, so a listed code
      // such as etw comes back as ETW. An unlisted code, or any other heading, comes back
      // unchanged.
      if (topDatum.ToUpper().Contains("TOP"))
      {
        if (FunctionSectionViews.pointCodes.ContainsKey(value.ToUpper()))
        {
          return FunctionSectionViews.pointCodes[value.ToUpper()];
        }
      }
      else if (topDatum.ToUpper().Contains("SUB"))
      {
        if (FunctionSectionViews.pointCodesSub.ContainsKey(value.ToUpper()))
        {
          return FunctionSectionViews.pointCodesSub[value.ToUpper()];
        }
      }
      else
      {
        return value;
      }

      return value;
    }

    /// <summary>
    /// This gets the elevations from the surface.
    /// </summary>
    /// <param name="pt1"></param>
    /// <param name="sectionView"></param>
    /// <param name="trans"></param>
    private static void GetSurfaceElevation(ref C3DSectionViewPoint pt1, C3DSectionView sectionView, Transaction trans)
    {
      double x = 0;
      double y = 0;

      Alignment align = trans.GetObject(sectionView.AlignmentID, OpenMode.ForRead) as Alignment;
      // The point's offset at the section view's station is turned into plan x,y through the
      // alignment, and the ground elevation is read at that spot.
      sectionView.Alignment.PointLocation(sectionView.Station, pt1.Offset, ref x, ref y);

      // surf is set only by FunctionSectionViews.GetExistingSurface. When it is null, or when the
      // lookup throws, -999 is stored, which IsDiffValid rejects.
      if (FunctionSectionViews.surf != null)
      {
        try
        {
          pt1.ElevationExisting = FunctionSectionViews.surf.FindElevationAtXY(x, y);
        }
        catch
        {
          pt1.ElevationExisting = -999;
        }
      }
      else
      {
        pt1.ElevationExisting = -999;
      }
    }
  }
}

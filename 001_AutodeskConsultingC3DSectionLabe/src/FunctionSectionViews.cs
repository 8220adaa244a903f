/*
 * Holds the shared state for section labeling and fills it from the drawing.
 * GetCodesFromCodeSetStyle reads the code set styles of the sample line's corridor sections into
 * two dictionaries of flagged point codes. GetExistingSurface picks the ground surface by name.
 * FunctionPointLists reads both through these static fields, so both must run before corridor
 * points are extracted.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using System;
using Autodesk.Civil.ApplicationServices;
using System.Linq;
using Autodesk.AECC.Interop.UiLand;
using Autodesk.AECC.Interop.Land;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Section = Autodesk.Civil.DatabaseServices.Section;
using Surface = Autodesk.Civil.DatabaseServices.Surface;

namespace Autodesk.Consulting.C3D.SectionLabel
{
  public class FunctionSectionViews
  {
    public static List<C3DSectionViewDataBandLabel> dataBandLabels = new List<C3DSectionViewDataBandLabel>();
    /// <summary>
    /// The TIN surface that GetExistingSurface found on this run, or null; while it is null,
    /// GetSurfaceElevation stores -999 for every point.
    /// </summary>
    public static TinSurface surf = null;
    public static List<C3DSectionViewPoint> ptsCorridor = new List<C3DSectionViewPoint>();
    /// <summary>
    /// Upper-cased codes whose code set item uses ADSK_SECTIONLABEL, each mapped to itself;
    /// GetCodeOverrides reads it for top labels.
    /// </summary>
    public static Dictionary<string, string> pointCodes = new Dictionary<string, string>();
    /// <summary>
    /// Upper-cased codes whose item uses ADSK_SECTIONLABEL_SUB, each mapped to itself, used for sub
    /// labels.
    /// </summary>
    public static Dictionary<string, string> pointCodesSub = new Dictionary<string, string>();
    /// <summary>
    /// Names of code set styles already read during one GetCodesFromCodeSetStyle call, so sections
    /// that share a style are read once.
    /// </summary>
    public static List<string> codeSetStyleListCheck = new List<string>();

    /// <summary>
    /// This gets the point codes from the code set styles.
    /// </summary>
    /// <param name="civDoc"></param>
    /// <param name="baseObject"></param>
    /// <param name="trans"></param>
    /// <param name="ed"></param>
    public static void GetCodesFromCodeSetStyle(CivilDocument civDoc, C3DSectionViewBase baseObject, Transaction trans, Editor ed)
    {
      // All three collections are cleared first, so codes from an earlier sample line do not carry
      // over.
      pointCodes.Clear();
      pointCodesSub.Clear();
      codeSetStyleListCheck.Clear();

      ObjectIdCollection sectionIDs = baseObject.SampleLineObject.GetSectionIds();

      foreach (ObjectId o in sectionIDs)
      {
        Section s = trans.GetObject(o, OpenMode.ForRead) as Section;

        if (s.SourceType == SectionSourceType.Corridor)
        {
          CorridorSection cs = s as CorridorSection;
          ObjectId m = cs.GetCorridor();
          string[] codes = cs.GetPointCodes();
          string csStyleName = cs.StyleName;
          ObjectId csStyleID = cs.StyleId;
          CodeSetStyle csStyle = trans.GetObject(csStyleID, OpenMode.ForRead) as CodeSetStyle;

          //If this is already in the list it can get skipped.
          if (!codeSetStyleListCheck.Contains(csStyle.Name))
          {
            codeSetStyleListCheck.Add(csStyle.Name);
            int i = 0;

            // After upper-casing, the label style name must equal one of the two names exactly, so
            // an item lands in at most one dictionary. A code seen again in a later style keeps
            // its first entry.
            foreach (CodeSetStyleItem item in csStyle)
            {
              string desc = item.Description;

              //convert the codes to uppercase to be all uniform.
              string code = item.Code.ToUpper();

              //if there is a style, it is the project specific one.
              if (item.LabelStyleName.ToUpper() == "ADSK_SECTIONLABEL")
              {
                //if it doesn't contain the key, add it.
                if (!pointCodes.ContainsKey(item.Code.ToUpper()))
                {
                  pointCodes.Add(item.Code.ToUpper(), code);
                }
              }

              //if there is a style, it is the project specific one.
              if (item.LabelStyleName.ToUpper() == "ADSK_SECTIONLABEL_SUB")
              {
                //if it doesn't contain the key, add it.
                if (!pointCodesSub.ContainsKey(item.Code.ToUpper()))
                {
                  pointCodesSub.Add(item.Code.ToUpper(), code);
                }
              }
              i++;
            }
          }
        }
      }
    }

    /// <summary>
    /// This identifies the existing surface using a filtering process.
    /// </summary>
    /// <param name="civDoc"></param>
    /// <param name="baseObject"></param>
    /// <param name="trans"></param>
    /// <param name="ed"></param>
    public static void GetExistingSurface(CivilDocument civDoc, C3DSectionViewBase baseObject, Transaction trans, Editor ed)
    {
      // Takes the first surface, in the order the document lists them, whose upper-cased name
      // contains any of these fragments; for example, a name like EXISTING matches through EX.
      surf = null;
      foreach (ObjectId o in civDoc.GetSurfaceIds())
      {
        Surface s1 = trans.GetObject(o, OpenMode.ForRead) as Surface;
        if (s1.Name.ToUpper().Contains("EX") ||
            s1.Name.ToUpper().Contains("EG") ||
            s1.Name.ToUpper().Contains("GROU") ||
            s1.Name.ToUpper().Contains("TERR") ||
            s1.Name.ToUpper().Contains("NGL") ||
            s1.Name.ToUpper().Contains("TX") ||
            s1.Name.ToUpper().Contains("SURV") ||
            s1.Name.ToUpper().Contains("NATU"))
        {
          // A match that is not a TIN surface sets surf to null and still ends the search.
          surf = s1 as TinSurface;
          break;
        }
      }
    }

    /// <summary>
    /// This fills dataBandLabels from the section view's bands, bottom then top.
    /// </summary>
    /// <param name="sectionView"></param>
    /// <param name="baseObject"></param>
    /// <param name="trans"></param>
    public static void GetDataBandLabels(SectionView sectionView, C3DSectionViewBase baseObject, Transaction trans)
    {
      dataBandLabels = new List<C3DSectionViewDataBandLabel>();
      AddDataBandLabels(sectionView.Bands.GetBottomBandItems(), true, 0, baseObject, trans);

      // A top band is measured from the datum across the view's own plotted height.
      AddDataBandLabels(sectionView.Bands.GetTopBandItems(), false, (sectionView.ElevationMax - sectionView.ElevationMin) / baseObject.ScaleHor, baseObject, trans);
    }

    /// <summary>
    /// Each band whose style description holds #CODENAME, #DESIGN, #EXISTING, #DIFFERENCE, #OFFSET or
    /// #SUBGRADE gives one row, placed at the plotted distance from the datum to the band's top edge.
    /// </summary>
    private static void AddDataBandLabels(List<SectionViewBandItem> bands, bool isBottomBands, double yOffset, C3DSectionViewBase baseObject, Transaction trans)
    {
      foreach (SectionViewBandItem band in bands)
      {
        BandStyle bandStyle = trans.GetObject(band.BandStyleId, OpenMode.ForRead) as BandStyle;
        double topEdge = yOffset + band.Gap + (isBottomBands ? 0 : bandStyle.BandHeight);
        yOffset += band.Gap + bandStyle.BandHeight;

        foreach (SectionViewLabelType labelType in Enum.GetValues(typeof(SectionViewLabelType)))
        {
          if (bandStyle.Description.ToUpper().Contains("#" + labelType.ToString().ToUpper()))
          {
            C3DSectionViewDataBandLabel dbl = new C3DSectionViewDataBandLabel();
            dbl.Name = bandStyle.Name;
            dbl.LabelType = labelType;
            dbl.IsBottomBands = isBottomBands;
            dbl.DrawTicks = DoDrawTicks(bandStyle);
            dbl.TextStyle = bandStyle.TextStyle;
            dbl.TextHeight = bandStyle.TextHeight * baseObject.ScaleHor;
            dbl.YOffsetFromDatum = topEdge;
            dataBandLabels.Add(dbl);
            break;
          }
        }
      }
    }

    /// <summary>
    /// This function gets the distance between 2 points.
    /// </summary>
    /// <param name="pt1"></param>
    /// <param name="pt2"></param>
    /// <returns></returns>
    internal static double DistanceBetweenTwoPoints(Point2d pt1, Point2d pt2)
    {
      return pt1.GetDistanceTo(pt2);
    }

    /// <summary>
    /// This function determines if the ticks need to be drawn or not.
    /// </summary>
    /// <param name="bandStyle"></param>
    /// <returns></returns>
    private static bool DoDrawTicks(BandStyle bandStyle)
    {
      // Any band style whose description contains #NOTICK, in any letter case, turns ticks off.
      if (bandStyle.Description.ToUpper().Contains("#NOTICK"))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// This gets the label sections for the existing ground.
    /// </summary>
    /// <param name="oCivilDoc"></param>
    /// <param name="bandStyleName"></param>
    /// <returns></returns>
    private static AeccBandSectionDataStyle GetBandSectionDataStyleByName(AeccDocument oCivilDoc, string bandStyleName)
    {
      // Walks the section data band styles through the COM interop object model, compares names
      // without regard to case, and returns null when none matches.
      foreach (AeccBandSectionDataStyle aeccBandSectionDataStyle in oCivilDoc.SectionViewBandStyles.SectionDataBandStyles)
      {
        if (aeccBandSectionDataStyle.Name.ToUpper() == bandStyleName.ToUpper())
        {
          return aeccBandSectionDataStyle;
        }
      }
      return null;
    }
  }
}

/*
 * Holds the data gathered for one section view before it is labelled, plus the title text settings
 * read from a section view style's left axis.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using System.Collections.Generic;

namespace Autodesk.Consulting.C3D.SectionLabel
{
  public class C3DSectionView
  {
    public ObjectId AlignmentID { get; set; }
    public Alignment Alignment { get; set; }
    public double Station { get; set; }
    public SectionView SectionViewInstance { get; set; }
    /// <summary>
    /// Left points followed by right points after staggering; the Sub lists hold subgrade points
    /// split and ordered the same way.
    /// </summary>
    public List<C3DSectionViewPoint> SectionViewPoints { get; set; }

    public List<C3DSectionViewPoint> SectionViewPointsLeft { get; set; }
    public List<C3DSectionViewPoint> SectionViewPointsRight { get; set; }
    public List<C3DSectionViewPoint> SectionViewPointsSub { get; set; }
    public List<C3DSectionViewPoint> SectionViewPointsSubLeft { get; set; }
    public List<C3DSectionViewPoint> SectionViewPointsSubRight { get; set; }
    public List<C3DSectionViewDataBandLabel> SectionViewDataBandLabels { get; set; }

    /// <summary>
    /// The SectionLabel command sets Easting and Northing from the alignment point at Station with
    /// zero offset, and Elevation from the view's minimum elevation; together they make the XYZ
    /// datum text.
    /// </summary>
    public double Easting { get; set; }
    public double Northing { get; set; }
    public double Elevation { get; set; }
  }

  public class C3DSectionViewAxisText
  {
    private Autodesk.Civil.DatabaseServices.Styles.SectionViewStyle sectionViewStyleObject;
    public double OffsetX { get; set; }
    public double OffsetY { get; set; }
    public double TextHeight { get; set; }
    public string TextStyle { get; set; }
    public double Rotation { get; set; }
    public Autodesk.AutoCAD.Geometry.Point3d TextPoint { get; set; }
    public C3DSectionViewAxisText() { }
    /// <summary>
    /// Copies the left axis title style; the three lengths are multiplied by 1000, so an offset of
    /// 0.005 becomes 5.
    /// </summary>
    public C3DSectionViewAxisText(SectionView sectionViewObject, Autodesk.Civil.DatabaseServices.Styles.SectionViewStyle sectionViewStyleObject)
    {
      this.sectionViewStyleObject = sectionViewStyleObject;
      var titleStyle = sectionViewStyleObject.LeftAxis.TitleStyle;
      OffsetX = titleStyle.OffsetX * 1000; //FROM METERS TO MILLIMETERS
      OffsetY = titleStyle.OffsetY * 1000; //FROM METERS TO MILLIMETERS
      TextHeight = titleStyle.TextHeight * 1000; //FROM METERS TO MILLIMETERS
      TextStyle = titleStyle.TextStyle;
      Rotation = titleStyle.Rotation;
    }
  }
}

/*
 * Describes one label row of a section view data band: its position, text settings, which value it
 * shows, whether it lies below the datum and whether tick lines are drawn.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Consulting.C3D.SectionLabel
{
  public class C3DSectionViewDataBandLabel
  {
    public double X { get; set; }
    public double Y { get; set; }
    public string Name { get; set; }
    public double YOffsetFromDatum { get; set; }
    public double TextHeight { get; set; }
    public string TextStyle { get; set; }
    public AttachmentPoint TextAttachment { get; set; }
    public SectionViewLabelType LabelType { get; set; }
    public bool IsBottomBands { get; set; }
    public bool DrawTicks { get; set; }
  }
}

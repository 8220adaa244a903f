/*
 * Holds one section point: its code, offset, elevations, and the staggered x distance used to
 * place its label.
 */
namespace Autodesk.Consulting.C3D.SectionLabel
{
  public class C3DSectionViewPoint
  {
    public string CodeName { get; set; }
    public double Offset { get; set; }
    public double Elevation { get; set; }
    public double ElevationExisting { get; set; }
    public double Subgrade { get; set; }
    public double Difference { get; set; }
    public double OffsetStagger { get; set; }
  }
}

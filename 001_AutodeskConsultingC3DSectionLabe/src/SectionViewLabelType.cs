/*
 * Defines six named label kinds, with default values zero through five.
 */
namespace Autodesk.Consulting.C3D.SectionLabel
{
    public enum SectionViewLabelType
    {
        Design,
        Existing,
        Difference,
        Offset,
        CodeName,
        Subgrade
    }
}

// Stand-in for the CAD host's Civil API (not the host's code): alignments, profiles, views,
// sections, surfaces, pipe networks and COGO points. What an object reads from another is derived
// from what the objects store (the profiles of an alignment are those whose AlignmentId is it).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Autodesk.Civil.DatabaseServices
{
    public enum SectionSourceType { TinSurface, Corridor }
    public enum CodeSetStyleItemType { Link, Point, Shape, Code }
    public enum ElevationRangeType { Automatic, UserSpecified }

    // Straight segments through its vertices; station 0 at the first vertex.
    public class Alignment : Entity
    {
        public string Name { get; set; }
        public List<Point2d> Vertices { get; set; } = new List<Point2d>();

        public ObjectIdCollection GetProfileIds() => Database.IdsOf<Profile>(p => p.AlignmentId == ObjectId);
        public ObjectIdCollection GetSampleLineGroupIds() => Database.IdsOf<SampleLineGroup>(g => g.AlignmentId == ObjectId);

        // Offset is positive to the right of the direction of travel.
        public void PointLocation(double station, double offset, ref double easting, ref double northing)
        {
            // Stations count from 0 at the first vertex along straight legs only, while the host's
            // alignments can start at any station and include arcs and spirals.
            double start = 0;
            for (int i = 0; i < Vertices.Count - 1 && station >= -1e-9; i++)
            {
                Point2d a = Vertices[i], b = Vertices[i + 1];
                double length = a.GetDistanceTo(b);
                if (station <= start + length + 1e-9)
                {
                    double ux = (b.X - a.X) / length, uy = (b.Y - a.Y) / length, s = station - start;
                    easting = a.X + ux * s + uy * offset;
                    northing = a.Y + uy * s - ux * offset;
                    return;
                }
                start += length;
            }
            throw new CivilException("Station out of range: " + station);
        }

        // The station of the alignment point nearest to the given point in plan.
        internal double StationAt(Point3d point)
        {
            double start = 0, best = double.MaxValue, station = 0;
            for (int i = 0; i < Vertices.Count - 1; i++)
            {
                Point2d a = Vertices[i], b = Vertices[i + 1];
                double length = a.GetDistanceTo(b);
                double t = Math.Max(0, Math.Min(length, ((point.X - a.X) * (b.X - a.X) + (point.Y - a.Y) * (b.Y - a.Y)) / length));
                double x = a.X + (b.X - a.X) * t / length, y = a.Y + (b.Y - a.Y) * t / length;
                double d = Math.Sqrt((point.X - x) * (point.X - x) + (point.Y - y) * (point.Y - y));
                if (d < best)
                {
                    best = d;
                    station = start + t;
                }
                start += length;
            }
            return station;
        }

        // A pipe's station along its reference alignment; a pipe without one has no stations.
        internal static double StationOf(ObjectId alignmentId, Point3d point)
        {
            if (alignmentId.IsNull)
                throw new CivilException("Retrieve attribute failed");
            return ((Alignment)alignmentId.GetObject(OpenMode.ForRead)).StationAt(point);
        }
    }

    public class ProfilePVI
    {
        public double Station { get; set; }
        public double Elevation { get; set; }
    }

    public class ProfilePVICollection : List<ProfilePVI>
    {
        public ProfilePVI AddPVI(double station, double elevation)
        {
            ProfilePVI pvi = new ProfilePVI { Station = station, Elevation = elevation };
            Insert(FindLastIndex(p => p.Station <= station) + 1, pvi);
            return pvi;
        }
    }

    public class Profile : Entity
    {
        public string Name { get; set; }
        public ObjectId AlignmentId { get; set; }
        public ProfilePVICollection PVIs { get; set; } = new ProfilePVICollection();
        public double StartingStation => PVIs.First().Station;
        public double EndingStation => PVIs.Last().Station;

        // Linear between PVIs; a station outside them throws.
        public double ElevationAt(double station)
        {
            // Ignores vertical curves, which the host's profiles can fit at PVIs, so elevations
            // near a curved PVI differ from the host's.
            if (PVIs.Count == 0 || station < StartingStation || station > EndingStation)
                throw new CivilException("Station outside the profile: " + station);
            int i = Math.Max(1, PVIs.FindIndex(p => p.Station >= station));
            ProfilePVI a = PVIs[i - 1], b = PVIs[Math.Min(i, PVIs.Count - 1)];
            return b.Station == a.Station ? b.Elevation : a.Elevation + (b.Elevation - a.Elevation) * (station - a.Station) / (b.Station - a.Station);
        }

        public static ObjectId CreateByLayout(string profileName, ObjectId alignmentId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
        {
            // styleId and labelSetId are ignored, so the profile gets no style or label set,
            // unlike the host, which applies both.
            Profile profile = new Profile { Name = profileName, AlignmentId = alignmentId, Layer = ((SymbolTableRecord)layerId.GetObject(OpenMode.ForRead)).Name };
            return ((BlockTableRecord)SymbolUtilityServices.GetBlockModelSpaceId(alignmentId.Database).GetObject(OpenMode.ForWrite)).AppendEntity(profile);
        }
    }

    public class ProfileOverride
    {
        internal ProfileOverride(ObjectId profileId) { ProfileId = profileId; }
        public ObjectId ProfileId { get; }
    }

    public class ProfileViewBandItem
    {
        public ObjectId BandStyleId { get; set; }
        public double Gap { get; set; }
        public bool ShowLabels { get; set; }
        public double MajorInterval { get; set; }
        public double MinorInterval { get; set; }
        public ObjectId Profile1Id { get; set; }
        public ObjectId Profile2Id { get; set; }
        public bool Weeding { get; set; }
        public StaggerLabelType StaggerLabel { get; set; }
        public double StaggerLineHeight { get; set; }
        public BandType BandType => ((BandStyle)BandStyleId.GetObject(OpenMode.ForRead)).BandType;
        internal ProfileViewBandItem Copy() => (ProfileViewBandItem)MemberwiseClone();
    }

    public class ProfileViewBandItemCollection : List<ProfileViewBandItem>
    {
        public ProfileViewBandItemCollection(ObjectId profileViewId, BandLocationType location) { }
        internal ProfileViewBandItemCollection(IEnumerable<ProfileViewBandItem> items) : base(items.Select(i => i.Copy())) { }
        public void Add(ObjectId bandStyleId) => Add(new ProfileViewBandItem { BandStyleId = bandStyleId });
    }

    // Get* hands out a copy; Set* replaces the view's bands.
    public class ProfileViewBandSet
    {
        public List<ProfileViewBandItem> Bottom { get; set; } = new List<ProfileViewBandItem>();
        public List<ProfileViewBandItem> Top { get; set; } = new List<ProfileViewBandItem>();
        public ProfileViewBandItemCollection GetBottomBandItems() => new ProfileViewBandItemCollection(Bottom);
        public ProfileViewBandItemCollection GetTopBandItems() => new ProfileViewBandItemCollection(Top);
        public void SetBottomBandItems(ProfileViewBandItemCollection items) { Bottom = new ProfileViewBandItemCollection(items); }
        public void SetTopBandItems(ProfileViewBandItemCollection items) { Top = new ProfileViewBandItemCollection(items); }
    }

    public class ProfileView : Entity
    {
        public ObjectId AlignmentId { get; set; }
        public ObjectId StyleId { get; set; }
        public double StationStart { get; set; }
        public double StationEnd { get; set; }
        public double ElevationMin { get; set; }
        public double ElevationMax { get; set; }
        /// <summary>
        /// Only stored here: setting Automatic leaves ElevationMin and ElevationMax unchanged,
        /// where the host fits them to what the view shows.
        /// </summary>
        public ElevationRangeType ElevationRangeMode { get; set; }
        public ProfileViewBandSet Bands { get; set; } = new ProfileViewBandSet();

        // The profiles of the view's alignment, then the parts drawn in the view.
        public List<ProfileOverride> GraphOverrides =>
            AlignmentId.GetObject(OpenMode.ForRead) is Alignment alignment
                ? alignment.GetProfileIds().Concat(Database.IdsOf<ProfileViewPart>(p => p.ProfileViewId == ObjectId)).Select(id => new ProfileOverride(id)).ToList()
                : new List<ProfileOverride>();

        public ObjectIdCollection GetPressureNetworkPartsInGraph() => Database.IdsOf<ProfileViewPressurePart>(p => p.ProfileViewId == ObjectId);
    }

    public class ProfileViewPart : Entity
    {
        public ObjectId ProfileViewId { get; set; }
        public ObjectId ModelPartId { get; set; }
    }

    public class ProfileViewPressurePart : Entity
    {
        public ObjectId ProfileViewId { get; set; }
        public ObjectId ModelPartId { get; set; }
    }

    public class Network : DBObject
    {
        public string Name { get; set; }
        public ObjectIdCollection GetPipeIds() => Database.IdsOf<Pipe>(p => p.NetworkId == ObjectId);
        public ObjectIdCollection GetStructureIds() => Database.IdsOf<Structure>(s => s.NetworkId == ObjectId);
    }

    // StartPoint and EndPoint are on the pipe's centre line.
    public class Pipe : Entity
    {
        public ObjectId NetworkId { get; set; }
        public ObjectId ReferenceAlignmentId { get; set; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public double InnerDiameterOrWidth { get; set; }
        public double StartStation => Alignment.StationOf(ReferenceAlignmentId, StartPoint);
        public double EndStation => Alignment.StationOf(ReferenceAlignmentId, EndPoint);

        public ObjectIdCollection GetProfileViewsDisplayingMe() =>
            new ObjectIdCollection(Database.ObjectsOf<ProfileViewPart>().Where(p => p.ModelPartId == ObjectId).Select(p => p.ProfileViewId));
    }

    public class PressurePipe : Entity
    {
        public ObjectId ReferenceAlignmentId { get; set; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public double InnerDiameter { get; set; }
        public double StartElevation => StartPoint.Z;
        public double EndElevation => EndPoint.Z;
        public double StartStation => Alignment.StationOf(ReferenceAlignmentId, StartPoint);
        public double EndStation => Alignment.StationOf(ReferenceAlignmentId, EndPoint);
    }

    public class Structure : Entity
    {
        public ObjectId NetworkId { get; set; }
        public double SumpElevation { get; set; }
    }

    public class CogoPoint : Entity
    {
        public double Easting { get; set; }
        public double Northing { get; set; }
        public double Elevation { get; set; }
        public string FullDescription { get; set; } = "";
    }

    public class Corridor : Entity
    {
        public string Name { get; set; }
        public string DisplayName => Name;
    }

    public abstract class Surface : Entity
    {
        public string Name { get; set; }
    }

    // Triangles index into Points.
    public class TinSurface : Surface
    {
        public List<Point3d> Points { get; set; } = new List<Point3d>();
        public List<int[]> Triangles { get; set; } = new List<int[]>();

        public double FindElevationAtXY(double x, double y)
        {
            foreach (int[] t in Triangles)
            {
                Point3d a = Points[t[0]], b = Points[t[1]], c = Points[t[2]];
                double den = (b.Y - c.Y) * (a.X - c.X) + (c.X - b.X) * (a.Y - c.Y);
                double wa = ((b.Y - c.Y) * (x - c.X) + (c.X - b.X) * (y - c.Y)) / den;
                double wb = ((c.Y - a.Y) * (x - c.X) + (a.X - c.X) * (y - c.Y)) / den;
                double wc = 1 - wa - wb;
                if (wa >= -1e-9 && wb >= -1e-9 && wc >= -1e-9)
                    return wa * a.Z + wb * b.Z + wc * c.Z;
            }
            throw new CivilException("Point outside the surface");
        }
    }

    public class SampleLineGroup : DBObject
    {
        public string Name { get; set; }
        public ObjectId AlignmentId { get; set; }
        public List<SectionViewGroup> SectionViewGroups => Database.ObjectsOf<SectionViewGroup>().Where(g => g.SampleLineGroupId == ObjectId).ToList();
    }

    public class SampleLine : Entity
    {
        public ObjectId GroupId { get; set; }
        public double Station { get; set; }
        public ObjectIdCollection GetSectionIds() => Database.IdsOf<Section>(s => s.SampleLineId == ObjectId);
    }

    public class Section : Entity
    {
        public ObjectId SampleLineId { get; set; }
        public virtual SectionSourceType SourceType => SectionSourceType.TinSurface;
    }

    // Explode gives one block reference whose Explode gives an MText for each label text.
    public class CorridorSection : Section
    {
        public ObjectId CorridorId { get; set; }
        public ObjectId StyleId { get; set; }
        public string[] PointCodes { get; set; } = new string[0];
        public List<string> LabelTexts { get; set; } = new List<string>();
        public override SectionSourceType SourceType => SectionSourceType.Corridor;
        public string StyleName => ((StyleBase)StyleId.GetObject(OpenMode.ForRead)).Name;

        public ObjectId GetCorridor() => CorridorId;
        public string[] GetPointCodes() => PointCodes;

        public void Explode(DBObjectCollection entitySet)
        {
            BlockReference block = new BlockReference(new Point3d(0, 0, 0), ObjectId.Null);
            block.parts.AddRange(LabelTexts.Select(text => new MText { Contents = text }));
            entitySet.Add(block);
        }
    }

    public class SectionViewGroup : DBObject
    {
        public string Name { get; set; }
        public ObjectId SampleLineGroupId { get; set; }
        public ObjectIdCollection GetSectionViewIds() => Database.IdsOf<SectionView>(v => v.SectionViewGroupId == ObjectId);
    }

    public class SectionViewBandItem
    {
        public ObjectId BandStyleId { get; set; }
        public double Gap { get; set; }
    }

    public class SectionViewBandSet
    {
        public List<SectionViewBandItem> Bottom { get; set; } = new List<SectionViewBandItem>();
        public List<SectionViewBandItem> Top { get; set; } = new List<SectionViewBandItem>();
        public List<SectionViewBandItem> GetBottomBandItems() => Bottom.ToList();
        public List<SectionViewBandItem> GetTopBandItems() => Top.ToList();
    }

    // Offset 0 is at Location.X and ElevationMin at Location.Y, one drawing unit per unit.
    public class SectionView : Entity
    {
        public ObjectId ParentEntityId { get; set; }
        public ObjectId SectionViewGroupId { get; set; }
        public ObjectId StyleId { get; set; }
        public Point3d Location { get; set; }
        public double OffsetLeft { get; set; }
        public double ElevationMin { get; set; }
        public double ElevationMax { get; set; }
        public SectionViewBandSet Bands { get; set; } = new SectionViewBandSet();

        public void FindXYAtOffsetAndElevation(double offset, double elevation, ref double x, ref double y)
        {
            x = Location.X + offset;
            // Ignores the style's vertical exaggeration, which the host applies to elevations in a
            // section view.
            y = Location.Y + elevation - ElevationMin;
        }
    }
}

namespace Autodesk.AECC.Interop.Land
{
    public interface AeccBandSectionDataStyle
    {
        string Name { get; }
    }

    public interface AeccSectionViewBandStyles
    {
        System.Collections.IEnumerable SectionDataBandStyles { get; }
    }
}

namespace Autodesk.AECC.Interop.UiLand
{
    public interface AeccDocument
    {
        Land.AeccSectionViewBandStyles SectionViewBandStyles { get; }
    }
}

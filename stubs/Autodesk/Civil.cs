// Stand-in for the CAD host's Civil API (not the host's code): the civil document, its lists and
// settings. Each list is the drawing's objects of that kind, found afresh at each call.
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Autodesk.Civil
{
    public class CivilException : System.Exception
    {
        public CivilException(string message) : base(message) { }
    }

    public enum SlopeFormatType { Decimal, Percentage, RunToRise, RiseToRun }
    public enum BandTitleBoxPosition { Top, Middle, Bottom }
    public enum BandTitleTextLocation { Top, Middle, Bottom }
    public enum LabelStyleComponentType { Text, Line, Block, Tick }
    public enum AnchorPointType { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }
    public enum LabelTextAttachmentType { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }
    public enum BandLocationType { Top, Bottom }
    public enum BandType { ProfileData, VerticalGeometry, HorizontalGeometry, PipeNetwork, LongitudinalSectionalOffset, SectionData }
    public enum StaggerLabelType { None, UseHalfForStagger, UseFullForStagger }
}

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument => new CivilDocument(AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database);
    }

    public class CivilDocument
    {
        readonly Database db;
        internal CivilDocument(Database db) { this.db = db; }

        public ObjectIdCollection GetAlignmentIds() => db.IdsOf<Alignment>(a => true);
        public ObjectIdCollection GetSurfaceIds() => db.IdsOf<Surface>(s => true);
        public ObjectIdCollection GetPipeNetworkIds() => db.IdsOf<Network>(n => true);
        /// <summary>
        /// Returns a plain id list, where the host gives a CogoPointCollection that can also add
        /// and remove points.
        /// </summary>
        public ObjectIdCollection CogoPoints => db.IdsOf<CogoPoint>(p => true);
        public StylesRoot Styles => new StylesRoot(db);
        public SettingsRoot Settings => new SettingsRoot(db);
    }

    public class SettingsRoot
    {
        readonly Database db;
        internal SettingsRoot(Database db) { this.db = db; }

        // The drawing's settings object, added on first use.
        public SettingsDrawing DrawingSettings
        {
            get
            {
                SettingsDrawing settings = db.ObjectsOf<SettingsDrawing>().FirstOrDefault();
                if (settings == null)
                    db.Add(settings = new SettingsDrawing());
                return settings;
            }
        }
    }

    public class SettingsDrawing : DBObject
    {
        public SettingsAmbient AmbientSettings { get; set; } = new SettingsAmbient();
    }

    public class SettingsAmbient
    {
        public SettingsSlope Slope { get; set; } = new SettingsSlope();
    }

    public class SettingsSlope
    {
        public Property<SlopeFormatType> Format { get; set; } = new Property<SlopeFormatType>();
    }
}

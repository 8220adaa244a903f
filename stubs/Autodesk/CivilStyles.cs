// Stand-in for the CAD host's Civil API (not the host's code): styles and their collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public class Property<T>
    {
        public T Value { get; set; }
    }

    public abstract class StyleBase : DBObject
    {
        public string Name { get; set; }
        public string Description { get; set; } = "";
        internal virtual void AddParts() { }
    }

    public class AlignmentStyle : StyleBase { }

    public class ProfileStyle : StyleBase { }

    public class ProfileLabelSetStyle : StyleBase { }

    public class GraphStyle
    {
        public double VerticalExaggeration { get; set; } = 1;
        public double CurrentHorizontalScale { get; set; } = 1;
    }

    public class TitleStyle
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double TextHeight { get; set; }
        public string TextStyle { get; set; } = "Standard";
        public double Rotation { get; set; }
    }

    public class AxisStyle
    {
        public TitleStyle TitleStyle { get; set; } = new TitleStyle();
    }

    public class SectionViewStyle : StyleBase
    {
        public GraphStyle GraphStyle { get; set; } = new GraphStyle();
        public AxisStyle LeftAxis { get; set; } = new AxisStyle();
    }

    public class ProfileViewStyle : StyleBase
    {
        public GraphStyle GraphStyle { get; set; } = new GraphStyle();
    }

    // BandHeight, TextHeight are plotted sizes; TextStyle names the band's text style.
    public class BandStyle : StyleBase
    {
        public BandType BandType { get; set; }
        public double BandHeight { get; set; }
        public string TextStyle { get; set; } = "Standard";
        public double TextHeight { get; set; }
    }

    public class ProfileDataBandStyle : BandStyle
    {
        public ProfileDataBandStyle() { BandType = BandType.ProfileData; }

        public double TextBoxWidth { get; set; }
        public double OffsetFromBand { get; set; }
        public BandTitleBoxPosition TextBoxPosition { get; set; }
        public BandTitleTextLocation TextLocation { get; set; }
        public ObjectId TitleTextLabelStyleId { get; set; }
        public ObjectId MajorIncrementLabelStyleId { get; set; }
        public ObjectId MinorIncrementLabelStyleId { get; set; }
        public ObjectId StationEquationLabelStyleId { get; set; }
        public ObjectId IncrementalDistanceLabelStyleId { get; set; }
        public ObjectId HGPLabelStyleId { get; set; }
        public ObjectId VGPLabelStyleId { get; set; }

        // A new band style gets its own label styles, each with one text component.
        internal override void AddParts()
        {
            ObjectId NewLabelStyle(string part)
            {
                LabelStyle style = new LabelStyle { Name = Name + " " + part };
                Database.Add(style);
                style.AddComponent("Label Text", LabelStyleComponentType.Text);
                return style.ObjectId;
            }
            TitleTextLabelStyleId = NewLabelStyle("Title");
            MajorIncrementLabelStyleId = NewLabelStyle("Major");
            MinorIncrementLabelStyleId = NewLabelStyle("Minor");
            StationEquationLabelStyleId = NewLabelStyle("Station Equation");
            IncrementalDistanceLabelStyleId = NewLabelStyle("Incremental Distance");
            HGPLabelStyleId = NewLabelStyle("HGP");
            VGPLabelStyleId = NewLabelStyle("VGP");
        }
    }

    public class LabelStyle : StyleBase
    {
        IEnumerable<LabelStyleTextComponent> Components => Database.ObjectsOf<LabelStyleTextComponent>().Where(c => c.OwnerId == ObjectId);

        /// <summary>
        /// Only text components are stored in this stub, so asking for any other component type
        /// gives an empty collection, whereas a host label style can also hold line, block and
        /// other kinds of component.
        /// </summary>
        public ObjectIdCollection GetComponents(LabelStyleComponentType componentType) =>
            new ObjectIdCollection(componentType == LabelStyleComponentType.Text ? Components.Select(c => c.ObjectId) : new ObjectId[0]);

        public ObjectId AddComponent(string name, LabelStyleComponentType componentType) =>
            Database.Add(new LabelStyleTextComponent { Name = name, OwnerId = ObjectId });

        public void RemoveComponent(string name) =>
            (Components.FirstOrDefault(c => c.Name == name) ?? throw new CivilException("No component named " + name)).Erase();
    }

    public class ComponentGeneral
    {
        public Property<AnchorPointType> AnchorLocation { get; set; } = new Property<AnchorPointType>();
    }

    public class ComponentText
    {
        public Property<string> Contents { get; set; } = new Property<string>();
        public Property<double> Height { get; set; } = new Property<double>();
        public Property<LabelTextAttachmentType> Attachment { get; set; } = new Property<LabelTextAttachmentType>();
        public Property<double> XOffset { get; set; } = new Property<double>();
        public Property<double> Angle { get; set; } = new Property<double>();
    }

    public class LabelStyleTextComponent : DBObject
    {
        public string Name { get; set; }
        public ComponentGeneral General { get; set; } = new ComponentGeneral();
        public ComponentText Text { get; set; } = new ComponentText();
    }

    public class CodeSetStyleItem
    {
        public string Code { get; set; }
        public string Description { get; set; } = "";
        public string LabelStyleName { get; set; } = "";
    }

    public class CodeSetStyle : StyleBase, IEnumerable<CodeSetStyleItem>
    {
        public List<CodeSetStyleItem> Items { get; set; } = new List<CodeSetStyleItem>();

        /// <summary>
        /// The itemType argument is ignored in this stub and the name is matched against each
        /// item's Code, ignoring case, whereas the host uses the item type to choose which kind of
        /// item to look up.
        /// </summary>
        public CodeSetStyleItem GetItemBy(CodeSetStyleItemType itemType, string name) =>
            Items.FirstOrDefault(i => string.Equals(i.Code, name, StringComparison.OrdinalIgnoreCase)) ?? throw new CivilException("No code set item " + name);

        public IEnumerator<CodeSetStyleItem> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Expression : DBObject
    {
        public string Name { get; set; }
        public string ExpressionString { get; set; }
    }

    public class ExpressionCollection : List<Expression>
    {
        internal ExpressionCollection(IEnumerable<Expression> expressions) : base(expressions) { }
    }

    // The styles of one kind that the drawing holds; Add creates one in the drawing.
    public class StyleCollection<T> where T : StyleBase, new()
    {
        readonly Database db;
        internal StyleCollection(Database db) { this.db = db; }

        List<T> Styles => db.ObjectsOf<T>().ToList();
        public int Count => Styles.Count;
        /// <summary>
        /// Styles can be reached here only by position, while the host's collection can also be
        /// indexed by style name.
        /// </summary>
        public ObjectId this[int index] => Styles[index].ObjectId;
        public bool Contains(string name) => Styles.Any(s => s.Name == name);

        public ObjectId Add(string name)
        {
            T style = new T { Name = name };
            db.Add(style);
            style.AddParts();
            return style.ObjectId;
        }
    }

    public class BandStyleCollection : StyleCollection<ProfileDataBandStyle>
    {
        internal BandStyleCollection(Database db) : base(db) { }
    }

    public class LabelStyleCollection
    {
        readonly Database db;
        internal LabelStyleCollection(Database db) { this.db = db; }

        // The stand-in keeps one set of expressions: those of alignment geometry point labels.
        public ExpressionCollection Expressions => new ExpressionCollection(db.ObjectsOf<Expression>());
    }

    public class AlignmentLabelStylesRoot
    {
        internal AlignmentLabelStylesRoot(Database db) { GeometryPointLabelStyles = new LabelStyleCollection(db); }
        public LabelStyleCollection GeometryPointLabelStyles { get; }
    }

    public class LabelStylesRoot
    {
        internal LabelStylesRoot(Database db) { AlignmentLabelStyles = new AlignmentLabelStylesRoot(db); }
        public AlignmentLabelStylesRoot AlignmentLabelStyles { get; }
    }

    public class LabelSetStylesRoot
    {
        internal LabelSetStylesRoot(Database db) { ProfileLabelSetStyles = new StyleCollection<ProfileLabelSetStyle>(db); }
        public StyleCollection<ProfileLabelSetStyle> ProfileLabelSetStyles { get; }
    }

    public class BandStylesRoot
    {
        internal BandStylesRoot(Database db) { ProfileViewProfileDataBandStyles = new BandStyleCollection(db); }
        public BandStyleCollection ProfileViewProfileDataBandStyles { get; }
    }

    public class StylesRoot
    {
        internal StylesRoot(Database db)
        {
            AlignmentStyles = new StyleCollection<AlignmentStyle>(db);
            ProfileStyles = new StyleCollection<ProfileStyle>(db);
            LabelSetStyles = new LabelSetStylesRoot(db);
            BandStyles = new BandStylesRoot(db);
            LabelStyles = new LabelStylesRoot(db);
        }

        public StyleCollection<AlignmentStyle> AlignmentStyles { get; }
        public StyleCollection<ProfileStyle> ProfileStyles { get; }
        public LabelSetStylesRoot LabelSetStyles { get; }
        public BandStylesRoot BandStyles { get; }
        public LabelStylesRoot LabelStyles { get; }
    }
}

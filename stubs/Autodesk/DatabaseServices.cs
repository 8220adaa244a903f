// Stand-in for the CAD host's API (not the host's code): the drawing database, its objects,
// handles, transactions, symbol tables and xdata.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

[assembly: InternalsVisibleTo("Host")]

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite, ForNotify }

    public enum DxfCode { Start = 0, ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001 }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X");
    }

    public class RXClass
    {
        static readonly Dictionary<string, string> names = new Dictionary<string, string>
        {
            { "Polyline", "LWPOLYLINE" }, { "Polyline3d", "POLYLINE" }, { "BlockReference", "INSERT" },
            { "DBText", "TEXT" }, { "AttributeDefinition", "ATTDEF" }, { "BlockTableRecord", "BLOCK_RECORD" },
        };

        internal RXClass(Type type)
        {
            if (names.TryGetValue(type.Name, out string name))
                DxfName = name;
            else if (type.Namespace.StartsWith("Autodesk.Civil"))
                DxfName = "AECC_" + Regex.Replace(type.Name, "(?<=[a-z0-9])([A-Z])", "_$1").ToUpper();
            else
                DxfName = type.Name.ToUpper();
        }

        public string DxfName { get; }
    }

    public struct ObjectId
    {
        internal ObjectId(Database database, long handle) { Database = database; Handle = new Handle(handle); }
        public static ObjectId Null => default(ObjectId);
        public Database Database { get; }
        public Handle Handle { get; }
        public bool IsNull => Database == null;
        public RXClass ObjectClass => new RXClass(GetObject(OpenMode.ForRead).GetType());
        public DBObject GetObject(OpenMode mode)
        {
            // Needs no open transaction here, whereas the host's ObjectId.GetObject works through
            // the top transaction and fails without one.
            if (IsNull || !Database.objects.TryGetValue(Handle.Value, out DBObject obj))
                throw new Runtime.Exception("eInvalidObjectId: " + this);
            if (mode == OpenMode.ForWrite)
                obj.IsWriteEnabled = true;
            return obj;
        }
        public static bool operator ==(ObjectId a, ObjectId b) => a.Database == b.Database && a.Handle.Value == b.Handle.Value;
        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);
        public override bool Equals(object o) => o is ObjectId id && id == this;
        public override int GetHashCode() => Handle.Value.GetHashCode();
        public override string ToString() => "(" + Handle + ")";
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(IEnumerable<ObjectId> ids) : base(ids) { }
    }

    public class DBObjectCollection : List<DBObject> { }

    public class DoubleCollection : List<double>
    {
        public DoubleCollection(double[] values) : base(values) { }
    }

    public abstract class DBObject : IDisposable
    {
        internal long handle;
        public Database Database { get; internal set; }
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(Database, handle);
        public ObjectId Id => ObjectId;
        public ObjectId OwnerId { get; set; }
        public bool IsWriteEnabled { get; internal set; }
        public void UpgradeOpen() { IsWriteEnabled = true; }
        public void Erase() { Erase(true); }
        public void Erase(bool erasing)
        {
            if (erasing)
                Database.objects.Remove(handle);
            else
                Database.objects[handle] = this;
        }
        public void Dispose() { }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        [JsonProperty] public short TypeCode { get; private set; }
        [JsonProperty] public object Value { get; private set; }
    }

    public class ResultBuffer : List<TypedValue>, IDisposable
    {
        public ResultBuffer() { }
        public ResultBuffer(IEnumerable<TypedValue> values) : base(values) { }
        public void Dispose() { }
    }

    public abstract class Entity : DBObject
    {
        List<TypedValue> xdata = new List<TypedValue>();

        public string Layer { get; set; } = "0";
        public ObjectId LayerId => ((LayerTable)Database.LayerTableId.GetObject(OpenMode.ForRead))[Layer];

        // All xdata; setting it replaces the groups of the applications the buffer names.
        public ResultBuffer XData
        {
            get { return xdata.Count == 0 ? null : new ResultBuffer(xdata); }
            set
            {
                // Any application name is accepted, while the host requires it to be registered in
                // the RegAppTable and throws otherwise.
                foreach (TypedValue app in value.Where(v => v.TypeCode == (int)DxfCode.ExtendedDataRegAppName))
                    xdata = xdata.Except(Group(xdata, (string)app.Value)).ToList();
                xdata.AddRange(value);
            }
        }

        public ResultBuffer GetXDataForApplication(string appName)
        {
            List<TypedValue> group = Group(xdata, appName);
            return group.Count == 0 ? null : new ResultBuffer(group);
        }

        static List<TypedValue> Group(List<TypedValue> values, string appName)
        {
            int start = values.FindIndex(v => v.TypeCode == (int)DxfCode.ExtendedDataRegAppName && (string)v.Value == appName);
            if (start < 0)
                return new List<TypedValue>();
            int end = values.FindIndex(start + 1, v => v.TypeCode == (int)DxfCode.ExtendedDataRegAppName);
            return values.GetRange(start, (end < 0 ? values.Count : end) - start);
        }

        /// <summary>
        /// intersectType, projectionPlane and both markers are ignored, and intersections are found
        /// in plan by IntersectInPlan, whereas the host honours the Intersect option, such as
        /// extending either curve.
        /// </summary>
        public void IntersectWith(Entity entity, Intersect intersectType, Geometry.Plane projectionPlane, Geometry.Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            ((Curve)this).IntersectInPlan((Curve)entity, points);
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    // No undo: what a transaction did stays, whether it is committed, aborted or disposed.
    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);
        /// <summary>
        /// openErased is ignored; an erased object has left the database here, so opening it
        /// throws, whereas the host opens erased objects when the flag is true.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => id.GetObject(mode);
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        public void Abort() { }
        public void Dispose() { }
    }

    public class DatabaseSummaryInfo
    {
        readonly OrderedDictionary properties;
        internal DatabaseSummaryInfo(OrderedDictionary properties) { this.properties = properties; }
        public IDictionaryEnumerator CustomProperties => properties.GetEnumerator();
    }

    public class DatabaseSummaryInfoBuilder
    {
        public DatabaseSummaryInfoBuilder(DatabaseSummaryInfo info)
        {
            IDictionaryEnumerator properties = info.CustomProperties;
            while (properties.MoveNext())
                CustomPropertyTable.Add(properties.Key, properties.Value);
        }

        public IDictionary CustomPropertyTable { get; } = new OrderedDictionary();
        public DatabaseSummaryInfo ToDatabaseSummaryInfo() => new DatabaseSummaryInfo((OrderedDictionary)CustomPropertyTable);
    }

    public class XrefGraphNode
    {
        public Database Database { get; internal set; }
    }

    public class XrefGraph
    {
        internal List<XrefGraphNode> nodes = new List<XrefGraphNode>();
        public int NumNodes => nodes.Count;
        public XrefGraphNode GetXrefNode(int index) => nodes[index];
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) => ((BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace];
    }

    public class Database : IDisposable
    {
        internal readonly SortedDictionary<long, DBObject> objects = new SortedDictionary<long, DBObject>();
        long nextHandle = 1;

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            if (buildDefaultDrawing)
                AddDefaults();
        }

        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId TextStyleTableId { get; private set; }
        public ObjectId RegAppTableId { get; private set; }
        /// <summary>
        /// Always the Standard style, where the host returns the drawing's current text style.
        /// </summary>
        public ObjectId Textstyle => ((TextStyleTable)TextStyleTableId.GetObject(OpenMode.ForRead))["Standard"];
        public string Filename { get; private set; } = "";
        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public DatabaseSummaryInfo SummaryInfo { get; set; } = new DatabaseSummaryInfo(new OrderedDictionary());

        internal ObjectId Add(DBObject obj, long handle = 0)
        {
            obj.handle = handle == 0 ? nextHandle : handle;
            nextHandle = Math.Max(nextHandle, obj.handle + 1);
            obj.Database = this;
            objects[obj.handle] = obj;
            return obj.ObjectId;
        }

        internal IEnumerable<T> ObjectsOf<T>() => objects.Values.OfType<T>().ToList();

        internal ObjectIdCollection IdsOf<T>(Func<T, bool> where) where T : DBObject =>
            new ObjectIdCollection(ObjectsOf<T>().Where(where).Select(o => o.ObjectId));

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            id = objects.ContainsKey(handle.Value) ? new ObjectId(this, handle.Value) : ObjectId.Null;
            return !id.IsNull;
        }

        // Reads a drawing file (the stand-in's JSON form), then adds what every drawing has.
        public void ReadDwgFile(string fileName, FileShare mode, bool allowCPConversion, string password)
        {
            Filename = Path.GetFullPath(fileName);
            DrawingFile.Read(this, Filename);
            AddDefaults();
        }

        internal void SaveAs(string fileName) => DrawingFile.Write(this, fileName);

        public void Dispose() { }

        void AddDefaults()
        {
            BlockTableId = Add(new BlockTable());
            LayerTableId = Add(new LayerTable());
            TextStyleTableId = Add(new TextStyleTable());
            RegAppTableId = Add(new RegAppTable());
            AddRecord(BlockTableId, new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            AddRecord(LayerTableId, new LayerTableRecord { Name = "0" });
            AddRecord(TextStyleTableId, new TextStyleTableRecord { Name = "Standard" });
            AddRecord(RegAppTableId, new RegAppTableRecord { Name = "ACAD" });
        }

        void AddRecord(ObjectId tableId, SymbolTableRecord record)
        {
            SymbolTable table = (SymbolTable)tableId.GetObject(OpenMode.ForRead);
            if (!table.Has(record.Name))
                table.Add(record);
        }

        // The xref drawings that model space block references point to; an xref whose file is
        // missing is a node without a database.
        public XrefGraph GetHostDwgXrefGraph(bool includeGhosts)
        {
            // Holds only the xref nodes from index 0, whereas the host's graph puts the host
            // drawing first as its root. includeGhosts is ignored.
            XrefGraph graph = new XrefGraph();
            foreach (BlockTableRecord btr in ObjectsOf<BlockTableRecord>().Where(b => b.IsFromExternalReference))
            {
                string file = Path.Combine(Path.GetDirectoryName(Filename), btr.PathName);
                Database xref = File.Exists(file) ? new Database(false, true) : null;
                xref?.ReadDwgFile(file, FileShare.Read, false, "");
                graph.nodes.Add(new XrefGraphNode { Database = xref });
            }
            return graph;
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    // A table lists the records of its kind that the drawing holds.
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal abstract IEnumerable<SymbolTableRecord> Records { get; }
        public bool Has(string name) => Records.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        public ObjectId this[string name] =>
            (Records.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new Runtime.Exception("eKeyNotFound: " + name)).ObjectId;
        /// <summary>
        /// Needs no write open and allows duplicate names, where the host throws when the table is
        /// not open for write or the name is taken.
        /// </summary>
        public ObjectId Add(SymbolTableRecord record) => Database.Add(record);
        public IEnumerator<ObjectId> GetEnumerator() => Records.Select(r => r.ObjectId).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTable : SymbolTable
    {
        internal override IEnumerable<SymbolTableRecord> Records => Database.ObjectsOf<BlockTableRecord>();
    }

    public class LayerTable : SymbolTable
    {
        internal override IEnumerable<SymbolTableRecord> Records => Database.ObjectsOf<LayerTableRecord>();
    }

    public class TextStyleTable : SymbolTable
    {
        internal override IEnumerable<SymbolTableRecord> Records => Database.ObjectsOf<TextStyleTableRecord>();
    }

    public class RegAppTable : SymbolTable
    {
        internal override IEnumerable<SymbolTableRecord> Records => Database.ObjectsOf<RegAppTableRecord>();
    }

    public class LayerTableRecord : SymbolTableRecord { }

    public class RegAppTableRecord : SymbolTableRecord { }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public GraphicsInterface.FontDescriptor Font { get; set; }
    }

    // A block definition holds the entities whose OwnerId names it; model space also holds those
    // with no owner.
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public bool IsFromExternalReference { get; set; }
        public string PathName { get; set; }

        public ObjectId AppendEntity(Entity entity)
        {
            // Needs no write open on the block record, unlike the host.
            entity.OwnerId = ObjectId;
            return Database.Add(entity);
        }

        public IEnumerator<ObjectId> GetEnumerator() =>
            Database.ObjectsOf<Entity>().Where(e => e.OwnerId == ObjectId || (e.OwnerId.IsNull && Name == ModelSpace))
                .Select(e => e.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

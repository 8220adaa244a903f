// Stand-in for the CAD host's drawing files: a JSON list of the drawing's objects, each with
// "$type" (the stand-in's full type name), "Handle" (hex) and its stored properties. An ObjectId
// is written as its handle, a point or scale as a list of numbers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Autodesk.AutoCAD.DatabaseServices
{
    static class DrawingFile
    {
        // Stored properties are the public ones that can be set; a drawing object is never a list.
        class Contracts : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type type) =>
                typeof(DBObject).IsAssignableFrom(type) ? CreateObjectContract(type) : base.CreateContract(type);

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) =>
                base.CreateProperties(type, memberSerialization).Where(p => p.Writable).ToList();
        }

        class IdConverter : JsonConverter<ObjectId>
        {
            readonly Database db;
            public IdConverter(Database db) { this.db = db; }

            public override void WriteJson(JsonWriter writer, ObjectId value, JsonSerializer serializer) =>
                writer.WriteValue(value.IsNull ? null : value.Handle.ToString());

            public override ObjectId ReadJson(JsonReader reader, Type objectType, ObjectId existingValue, bool hasExistingValue, JsonSerializer serializer) =>
                reader.Value == null ? ObjectId.Null : new ObjectId(db, Hex(reader.Value.ToString()));
        }

        class NumbersConverter : JsonConverter
        {
            public override bool CanConvert(Type type) => type == typeof(Point2d) || type == typeof(Point3d) || type == typeof(Scale3d);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                JArray numbers = value is Point2d p2 ? new JArray(p2.X, p2.Y)
                    : value is Point3d p3 ? new JArray(p3.X, p3.Y, p3.Z)
                    : new JArray(((Scale3d)value).X, ((Scale3d)value).Y, ((Scale3d)value).Z);
                numbers.WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type type, object existingValue, JsonSerializer serializer)
            {
                double[] numbers = JArray.Load(reader).Select(n => (double)n).ToArray();
                return type == typeof(Point2d) ? (object)new Point2d(numbers[0], numbers[1])
                    : type == typeof(Point3d) ? new Point3d(numbers[0], numbers[1], numbers.Length > 2 ? numbers[2] : 0)
                    : new Scale3d(numbers[0], numbers[1], numbers[2]);
            }
        }

        static readonly Contracts contracts = new Contracts();

        static long Hex(string text) => long.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

        static JsonSerializer Serializer(Database db) => JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = contracts,
            Converters = { new IdConverter(db), new NumbersConverter(), new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        });

        internal static void Read(Database db, string fileName)
        {
            JsonSerializer serializer = Serializer(db);
            foreach (JObject item in JArray.Parse(File.ReadAllText(fileName)))
            {
                Type type = typeof(DBObject).Assembly.GetType((string)item["$type"], true);
                long handle = Hex((string)item["Handle"]);
                item.Remove("$type");
                item.Remove("Handle");
                db.Add((DBObject)item.ToObject(type, serializer), handle);
            }
        }

        internal static void Write(Database db, string fileName)
        {
            JsonSerializer serializer = Serializer(db);
            List<string> items = new List<string>();
            // Symbol tables are left out of the written file, unlike a real drawing file, which
            // stores the drawing's symbol tables along with its other objects.
            foreach (DBObject obj in db.objects.Values.Where(o => !(o is SymbolTable)))
            {
                JObject item = JObject.FromObject(obj, serializer);
                item.AddFirst(new JProperty("Handle", obj.ObjectId.Handle.ToString()));
                item.AddFirst(new JProperty("$type", obj.GetType().FullName));
                items.Add("  " + item.ToString(Formatting.None));
            }
            File.WriteAllText(fileName, "[\n" + string.Join(",\n", items) + "\n]\n");
        }
    }
}

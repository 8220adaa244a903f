// Stand-in for the CAD host's API (not the host's code): the editor's prompts, answered by the
// lines of standard input (a handle in hex picks an object).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Cancel, Error, None }

    public class PromptEntityOptions
    {
        internal readonly List<(Type type, bool exact)> allowed = new List<(Type, bool)>();
        internal string rejectMessage = "";
        public PromptEntityOptions(string message) { Message = message; }
        public string Message { get; set; }
        public bool AllowNone { get; set; }
        public void SetRejectMessage(string message) { rejectMessage = message; }
        public void AddAllowedClass(Type type, bool exactMatch) { allowed.Add((type, exactMatch)); }
    }

    public class PromptEntityResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id) { Status = status; ObjectId = id; }
        public PromptStatus Status { get; }
        public ObjectId ObjectId { get; }
    }

    public class PromptDistanceOptions
    {
        public PromptDistanceOptions(string message) { Message = message; }
        public string Message { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public double DefaultValue { get; set; }
    }

    public class PromptDoubleResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public double Value { get; }
    }

    public class SelectionFilter
    {
        internal readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] values) { this.values = values; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        readonly List<SelectedObject> items;
        internal SelectionSet(IEnumerable<ObjectId> ids) { items = ids.Select(id => new SelectedObject(id)).ToList(); }
        public IEnumerator<SelectedObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class Editor
    {
        readonly Database db;
        internal Editor(Database db) { this.db = db; }

        public void WriteMessage(string message) { Console.Out.Write(message); }
        public void WriteMessage(string message, params object[] parameter) { Console.Out.Write(message, parameter); }
        /// <summary>
        /// Regen does nothing here, while the host's Editor.Regen redraws the drawing.
        /// </summary>
        public void Regen() { }

        string Ask(string message)
        {
            WriteMessage(message);
            return Console.In.ReadLine();
        }

        // The entity whose handle the line gives; null when the line names none.
        Entity Pick(string handle)
        {
            long value;
            if (!long.TryParse(handle.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)
                || !db.TryGetObjectId(new Handle(value), out ObjectId id))
                return null;
            return id.GetObject(OpenMode.ForRead) as Entity;
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string line = Ask(options.Message);
                // An empty line always cancels here and AllowNone is never read; the host answers
                // Enter with PromptStatus.None when AllowNone is set.
                if (string.IsNullOrWhiteSpace(line))
                    return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
                Entity entity = Pick(line);
                if (entity == null)
                    WriteMessage("\nNo object found.");
                else if (options.allowed.Count > 0 && !options.allowed.Any(a => a.exact ? a.type == entity.GetType() : a.type.IsInstanceOfType(entity)))
                    WriteMessage(options.rejectMessage);
                else
                    return new PromptEntityResult(PromptStatus.OK, entity.ObjectId);
            }
        }

        public PromptSelectionResult GetSelection() => GetSelection(new SelectionFilter(new TypedValue[0]));

        // One line of handles; those that pass the filter's object type make the selection.
        public PromptSelectionResult GetSelection(SelectionFilter filter)
        {
            string line = Ask("\nSelect objects: ") ?? "";
            // Only the filter's object-type codes are tested; the host applies every code the
            // filter holds, such as layer.
            List<ObjectId> ids = line.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(Pick)
                .Where(e => e != null && filter.values.Where(v => v.TypeCode == (int)DxfCode.Start)
                    .All(v => string.Equals((string)v.Value, e.ObjectId.ObjectClass.DxfName, StringComparison.OrdinalIgnoreCase)))
                .Select(e => e.ObjectId).Distinct().ToList();
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        public PromptDoubleResult GetDistance(PromptDistanceOptions options)
        {
            while (true)
            {
                string line = Ask(options.Message);
                if (line == null)
                    return new PromptDoubleResult(PromptStatus.Cancel, 0);
                // An empty line gives the default value with OK; the host does so only when
                // UseDefaultValue is set.
                if (line.Trim() == "")
                    return new PromptDoubleResult(PromptStatus.OK, options.DefaultValue);
                if (!double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    WriteMessage("\nRequires numeric distance.");
                else if (value == 0 && !options.AllowZero)
                    WriteMessage("\nValue must be nonzero.");
                else if (value < 0 && !options.AllowNegative)
                    WriteMessage("\nValue must be positive.");
                else
                    return new PromptDoubleResult(PromptStatus.OK, value);
            }
        }
    }
}

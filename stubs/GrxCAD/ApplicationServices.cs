// Stand-in for the CAD program's .NET API (GrxCAD.ApplicationServices, GrxCAD.EditorInput): one
// document whose editor talks on the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;

namespace GrxCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>
        /// Only CMDECHO and NOMUTT exist at first. An unknown name gives null here and
        /// SetSystemVariable stores any name or value, where the CAD API throws for a name it does
        /// not know.
        /// </summary>
        public static object GetSystemVariable(string name) =>
            DocumentManager.MdiActiveDocument.variables.TryGetValue(name, out var value) ? value : null;

        public static void SetSystemVariable(string name, object value) =>
            DocumentManager.MdiActiveDocument.variables[name] = value;
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; } = new Document();
    }

    public class Document
    {
        internal readonly Dictionary<string, object> variables =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["CMDECHO"] = 1, ["NOMUTT"] = 0 };

        public Database Database { get; } = new Database();
        public Editor Editor { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;

        public Document() { Editor = new Editor(this); }

        /// <summary>The command line runs no LISP: the queued string is printed.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Console.WriteLine("\n[queued] " + command);
        }
    }
}

namespace GrxCAD.EditorInput
{
    using GrxCAD.ApplicationServices;

    public enum PromptStatus { OK, Cancel, Error }

    public class SelectedObject
    {
        public ObjectId ObjectId { get; }
        internal SelectedObject(ObjectId id) { ObjectId = id; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly List<ObjectId> ids;
        internal SelectionSet(List<ObjectId> ids) { this.ids = ids; }
        public ObjectId[] GetObjectIds() => ids.ToArray();
        public IEnumerator<SelectedObject> GetEnumerator() => ids.Select(id => new SelectedObject(id)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PromptSelectionResult
    {
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
    }

    public class PromptPointOptions
    {
        public string Message { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public PromptPointOptions(string message) { Message = message; }
    }

    public class PromptPointResult
    {
        public PromptStatus Status { get; }
        public Point3d Value { get; }
        internal PromptPointResult(PromptStatus status, Point3d value) { Status = status; Value = value; }
    }

    public class SelectionFilter
    {
        internal TypedValue[] Values { get; }
        public SelectionFilter(TypedValue[] values) { Values = values; }
    }

    /// <summary>The command line: messages go to the console and answers come from it, a line each.</summary>
    public class Editor
    {
        private readonly Document document;
        internal Editor(Document document) { this.document = document; }

        /// <summary>
        /// Always the world system, with no setter, where the real property follows and sets the
        /// current UCS.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem => Matrix3d.Identity;

        public void WriteMessage(string message) => Console.Write(message);

        public void WriteMessage(string format, params object[] args) => Console.Write(format, args);

        public void UpdateScreen() { }

        /// <summary>Reads one answer; the answer is echoed when it comes from a file or a pipe.</summary>
        public static string ReadAnswer(string prompt)
        {
            Console.Write(prompt);
            string line = Console.ReadLine();
            if (line != null && Console.IsInputRedirected) Console.Write(line);
            return line?.Trim() ?? "";
        }

        /// <summary>Takes the ids of model-space entities on one line; none or an unknown one is not OK.</summary>
        public PromptSelectionResult GetSelection()
        {
            var words = ReadAnswer("\nSelect objects: ").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            var ids = new List<ObjectId>();
            foreach (var word in words)
            {
                var entity = long.TryParse(word, out long handle) ? document.Database.FindEntity(handle) : null;
                if (entity == null)
                {
                    Console.Write("\n*Invalid selection: " + word + "*");
                    return new PromptSelectionResult(PromptStatus.Error, null);
                }
                if (!ids.Contains(entity.Id)) ids.Add(entity.Id);
            }
            return ids.Count == 0
                ? new PromptSelectionResult(PromptStatus.Cancel, null)
                : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        /// <summary>Takes a point as x,y; an empty answer cancels.</summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            var parts = ReadAnswer(options.Message).Split(',');
            if (parts.Length < 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
                return new PromptPointResult(PromptStatus.Cancel, new Point3d());
            return new PromptPointResult(PromptStatus.OK, new Point3d(x, y, 0));
        }

        /// <summary>Selects the model-space entities whose type (code 0) and layer (code 8) match the filter.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            bool Matches(Entity e, TypedValue v) =>
                v.TypeCode == 0 ? Like(e.DxfName, v.Value) : v.TypeCode != 8 || Like(e.Layer, v.Value);
            var ids = document.Database.Entities.Where(e => filter.Values.All(v => Matches(e, v))).Select(e => e.Id).ToList();
            return ids.Count == 0
                ? new PromptSelectionResult(PromptStatus.Error, null)
                : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        private static bool Like(string name, object pattern) =>
            (string)pattern == "*" || string.Equals(name, (string)pattern, StringComparison.OrdinalIgnoreCase);
    }
}

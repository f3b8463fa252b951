// Stand-in for the CAD program's command line: it loads NestingApp.dll as the CAD program does
// (creates the ExtensionApplication class, calls Initialize, registers every CommandMethod) and
// offers the drawing commands that stand for what a user draws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using GrxCAD.Runtime;

namespace GcadHost
{
    public static class Program
    {
        /// <summary>The objects instance commands run on: one of each class for the whole session.</summary>
        public static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();

        [STAThread]
        public static void Main(string[] args)
        {
            Run(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NestingApp.dll"));
        }

        /// <summary>Runs a session on a new drawing until QUIT or the end of the input.</summary>
        public static void Run(string pluginPath)
        {
            var doc = new Document();
            Application.DocumentManager.MdiActiveDocument = doc;
            var assembly = Assembly.LoadFrom(pluginPath);
            // Only the type named by ExtensionApplicationAttribute is created. An assembly without
            // that attribute gives null here and the session fails, where the CAD program still
            // loads such an assembly.
            var app = (IExtensionApplication)Activator.CreateInstance(assembly.GetCustomAttribute<ExtensionApplicationAttribute>().Type);
            app.Initialize();

            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var method in assembly.GetTypes().SelectMany(t => t.GetMethods()))
                foreach (var attribute in method.GetCustomAttributes<CommandMethodAttribute>())
                {
                    // Commands are keyed only by GlobalName, and CommandFlags play no part. Of two
                    // methods with one name, the first one found wins.
                    if (commands.TryGetValue(attribute.GlobalName, out var first))
                        Console.WriteLine("Command " + attribute.GlobalName + " of " + method.DeclaringType.Name + " is not registered: " + first.DeclaringType.Name + " has it.");
                    else
                        commands[attribute.GlobalName] = method;
                }
            Instances.Clear();

            while (true)
            {
                Console.Write("\nCommand: ");
                string line = Console.ReadLine();
                if (line == null) break;
                if (Console.IsInputRedirected) Console.Write(line);
                line = line.Trim();
                if (line == "") continue;
                if (line.Equals("QUIT", StringComparison.OrdinalIgnoreCase)) break;
                try
                {
                    if (Drawing.Commands.TryGetValue(line, out var draw))
                        draw(doc);
                    else if (commands.TryGetValue(line, out var method))
                    {
                        object target = null;
                        if (!method.IsStatic && !Instances.TryGetValue(method.DeclaringType, out target))
                            Instances[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
                        method.Invoke(target, null);
                        // Windows Forms messages are pumped only here, once after each command. A
                        // modeless window that a command leaves open responds only between
                        // commands, while the CAD program keeps its message loop running all the
                        // time.
                        System.Windows.Forms.Application.DoEvents();
                    }
                    else
                        Console.Write("\nUnknown command \"" + line + "\".");
                }
                catch (System.Exception e)
                {
                    Console.Write("\n" + ((e as TargetInvocationException)?.InnerException ?? e));
                }
            }
            app.Terminate();
        }
    }

    /// <summary>The drawing commands: each asks for its geometry a line at a time and prints the new id.</summary>
    internal static class Drawing
    {
        internal static readonly Dictionary<string, Action<Document>> Commands =
            new Dictionary<string, Action<Document>>(StringComparer.OrdinalIgnoreCase)
            {
                ["LINE"] = d => Add(d, new Line(Point(d, "\nFirst point: "), Point(d, "\nNext point: "))),
                ["CIRCLE"] = d => Add(d, new Circle(Point(d, "\nCenter: "), Number("\nRadius: "))),
                ["ARC"] = d => Add(d, new Arc(Point(d, "\nCenter: "), Number("\nRadius: "),
                    Number("\nStart angle (degrees): ") * Math.PI / 180, Number("\nEnd angle (degrees): ") * Math.PI / 180)),
                ["ELLIPSE"] = d => Add(d, new Ellipse(Point(d, "\nCenter: "),
                    new Point3d(0, 0, 0).GetVectorTo(Point(d, "\nMajor axis vector (x,y): ")), Number("\nMinor to major ratio: "))),
                ["SPLINE"] = d => Add(d, new Spline(Vertices(d).Select(v => v.Point))),
                ["PLINE"] = d =>
                {
                    var polyline = new Polyline();
                    foreach (var v in Vertices(d))
                        polyline.AddVertexAt(polyline.NumberOfVertices, new Point2d(v.Point.X, v.Point.Y), v.Bulge, 0, 0);
                    polyline.Closed = YesNo("\nClosed? [Y/N]: ");
                    Add(d, polyline);
                },
                ["2DPOLY"] = d =>
                {
                    var type = YesNo("\nFit curve? [Y/N]: ") ? Poly2dType.FitCurvePoly : Poly2dType.SimplePoly;
                    var points = Vertices(d).Select(v => v.Point).ToList();
                    Add(d, new Polyline2d(type, points, YesNo("\nClosed? [Y/N]: ")));
                },
                ["LIST"] = d =>
                {
                    foreach (var e in d.Database.Entities)
                        Console.Write("\n" + e.Id + " " + e.Id.ObjectClass.DxfName + " layer " + e.Layer + ": " + e);
                },
            };

        private static void Add(Document d, Entity entity)
        {
            using (var tr = d.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(d.Database.CurrentSpaceId, OpenMode.ForWrite);
                space.AppendEntity(entity);
                tr.Commit();
            }
            Console.Write("\nCreated " + entity.Id.ObjectClass.DxfName + " " + entity.Id);
        }

        private static Point3d Point(Document d, string prompt)
        {
            var result = d.Editor.GetPoint(new PromptPointOptions(prompt));
            if (result.Status != PromptStatus.OK) throw new ArgumentException("a point x,y was expected");
            return result.Value;
        }

        private static double Number(string prompt) => double.Parse(Editor.ReadAnswer(prompt), CultureInfo.InvariantCulture);

        private static bool YesNo(string prompt) => Editor.ReadAnswer(prompt).StartsWith("Y", StringComparison.OrdinalIgnoreCase);

        /// <summary>Vertices as x,y or x,y,bulge, a line each, until an empty line.</summary>
        private static List<(Point3d Point, double Bulge)> Vertices(Document d)
        {
            var vertices = new List<(Point3d, double)>();
            string line;
            while ((line = Editor.ReadAnswer("\nVertex x,y[,bulge] (empty to end): ")) != "")
            {
                var n = line.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                vertices.Add((new Point3d(n[0], n[1], 0), n.Length > 2 ? n[2] : 0));
            }
            return vertices;
        }
    }
}

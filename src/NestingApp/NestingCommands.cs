/*
 * Registers CAD commands that connect a nesting library to the open drawing. ShowForm opens the
 * nesting dialog and, once it closes, passes each resulting polygon to AddLightweightPolyline,
 * which draws it in model space as a closed polyline, rotated and then moved. Add2 and AddR fill a
 * NestingContext kept in an instance field with one rectangular sheet and random rectangles. Cmd
 * and Cmd2 copy selected entities by a displacement the user picks, and the last two commands
 * unload the nesting menu and then reload it from a file chosen by language.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using GrxCAD.DatabaseServices;
using GrxCAD.Runtime;
using GrxCAD.Geometry;
using GrxCAD.ApplicationServices;
using DeepNestLib;
using GrxCAD.EditorInput;
using GrxCAD.Colors;
using System.Windows.Forms;


namespace NestingApp
{
    [System.Reflection.Obfuscation(Exclude = false, Feature = "rename", ApplyToMembers = false)]
    public class NestingCommands
    {
        [CommandMethod("NestingGroup", "SS", CommandFlags.Modal)]
        [CommandMethod("NestingGroup", "SSS", CommandFlags.Modal)]
        [System.Reflection.Obfuscation(Exclude = false, Feature = "rename")]
        public void ShowForm()
        {
            // ShowDialog is modal, so the polygons below are read only after the user closes the
            // dialog.
            var f = new DeepNestPort.Form1();
            f.ShowDialog();
            var ed = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            // Reports how many polygons the dialog's context holds before drawing them.
            ed.WriteMessage("\n count - " + f.context.Polygons.Count);
            foreach (var p in f.context.Polygons)
            {
                SvgPoint[] ss = p.Points;

                List<GrxCAD.Geometry.Point2d> apt = new List<GrxCAD.Geometry.Point2d>();
                foreach (var item in ss)
                {
                    // SvgPoint coordinates are relative to the polygon, so each point is copied as
                    // is and the placement is applied later as a transform.
                    apt.Add(new Point2d(item.x, item.y));
                }
                // The rotation is converted from degrees to radians: for example, 90 gives
                // 2π·(90/360) = π/2.
                AddLightweightPolyline(apt, p.x, p.y, 2 * Math.PI * (p.rotation / 360));
            }
            // The form is disposed only after its polygons have been drawn, since they are read
            // from its context.
            f.Dispose();
        }

        /// <summary>
        /// Builds a closed polyline from pts, rotates it by rot radians about the origin, then
        /// moves it by (dx, dy), all inside a single transaction that is committed at the end. An
        /// empty pts still produces an entity with no vertices.
        /// </summary>
        public static void AddLightweightPolyline(List<GrxCAD.Geometry.Point2d> pts, double dx, double dy, double rot)
        {
            Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bT = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Model space is opened for write because the new entity is appended to it.
                BlockTableRecord bTR = tr.GetObject(bT[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                // Create the LightweightPolyline object
                using (Polyline lwPolyline = new Polyline())
                {
                    // Add vertices
                    foreach (GrxCAD.Geometry.Point2d p in pts)
                    {
                        // Each vertex is inserted at index 0, so the polyline stores the points in
                        // reverse order. A closed outline still has the same shape.
                        lwPolyline.AddVertexAt(0, p, 0, 0, 0);
                    }

                    // The entity is appended to model space before it is closed and transformed.
                    // Those changes are made on the database-resident object and are saved by the
                    // commit.
                    bTR.AppendEntity(lwPolyline);
                    lwPolyline.Closed = true;
                    Matrix3d matWCS2UCS;
                    matWCS2UCS = doc.Editor.CurrentUserCoordinateSystem;
                    var coordinateSystem3d = matWCS2UCS.CoordinateSystem3d;
                    // The rotation axis is the current UCS Z axis and the pivot is the world
                    // origin, so the shape turns around its own local origin before it is moved.
                    lwPolyline.TransformBy(Matrix3d.Rotation(rot, coordinateSystem3d.Zaxis, new Point3d(0, 0, 0)));
                    Point3d start = new Point3d(0, 0, 0);
                    var vector = start.GetVectorTo(new Point3d(dx, dy, 0));

                    // The move comes after the rotation, so (dx, dy) is the final position of the
                    // local origin. If the order were reversed, the offset would be rotated as
                    // well.
                    lwPolyline.TransformBy(Matrix3d.Displacement(vector));

                    // Add the new object to the transaction
                    tr.AddNewlyCreatedDBObject(lwPolyline, true);
                }

                // Commit changes and dispose of the transaction
                tr.Commit();
            }
        }



        /// <summary>
        /// Add2 and AddRandomRectangles share this context on the same command-class instance,
        /// through the polygons property.
        /// </summary>
        public NestingContext contextT = new NestingContext2();


        [CommandMethod("Test", "AA2", CommandFlags.Modal)]
        [System.Reflection.Obfuscation(Exclude = false, Feature = "rename")]
        public void Add2()
        {
            List<DeepNestLib.Sheet> xlist = new List<Sheet>();
            // The source number is read once, before the sheet list is built, and then assigned to
            // every sheet in the list.
            int nr = contextT.GetNextSheetSource();
            double width = 3000;
            double height = 1200;
            // Adds a single 3000 × 1200 sheet. Rebuild is called only after Width and Height are
            // set.
            var s = new RectangleSheet()
            {
                Name = "rectSheet111",

                Height = height,
                Width = width
            };
            s.Rebuild();
            xlist.Add(s);
            foreach (Sheet sheet1 in xlist)
            {
                sheet1.source = nr;
                contextT.Sheets.Add(sheet1);
            }
            // The sheets are reordered after all new sheets are added.
            contextT.ReorderSheets();
        }
        List<NoFitPolygon> polygons { get { return contextT.Polygons; } }

        /// <summary>
        /// Adds seven axis-aligned rectangles at random positions: x from 100 to 2099, y from 0 to
        /// 1999, width from 10 to 69 and height from 5 to 64.
        /// </summary>
        private void AddRandomRectangles()
        {
            int num = 7;
            Random random = new Random();

            for (int i = 0; i < num; i++)
            {


                int x = random.Next(2000) + 100;
                int y = random.Next(2000);
                int width = random.Next(60) + 10;
                int height = random.Next(60) + 5;

                NoFitPolygon poly = new NoFitPolygon();

                int src = 0;
                // Each source id is one more than the current maximum. For example, existing
                // sources 0 and 3 give 4, and an empty list gives 0. The maximum is taken before
                // poly joins the list, while its source is still unset.
                if (polygons.Any()) src = polygons.Max(z => z.source.Value) + 1;
                polygons.Add(poly);

                poly.source = src;
                // Points is reset to an empty array so that the four AddPoint calls build the
                // rectangle starting from its local origin (0,0).
                poly.x = x; poly.y = y; poly.Points = new SvgPoint[0];

                poly.AddPoint(new SvgPoint(0, 0));
                poly.AddPoint(new SvgPoint(width, 0));
                poly.AddPoint(new SvgPoint(width, height));
                poly.AddPoint(new SvgPoint(0, height));
            }


        }
        [CommandMethod("Test", "AArect", CommandFlags.Modal)]
        [System.Reflection.Obfuscation(Exclude = false, Feature = "rename")]
        public void AddR()
        {

            AddRandomRectangles();
        }






        // This is a Commmand with a user-defined name.
        // Users would type "AddL"

        [CommandMethod("AddL")]
        public static void AddL()
        {
            Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            List<GrxCAD.Geometry.Point2d> apt = new List<GrxCAD.Geometry.Point2d>();
            // The three points form a triangle, because AddLightweightPolyline closes the outline.
            // It is drawn with no offset and no rotation.
            apt.Add(new Point2d(4, 2));
            apt.Add(new Point2d(6, 4));
            apt.Add(new Point2d(12, 7));

            AddLightweightPolyline(apt, 0, 0, 0);
        }

        [CommandMethod("AAA")]
        public void NoOpCommand()
        {

        }

        [CommandMethod("CMD")]
        public static void Cmd()
        {
            Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            Editor ed = doc.Editor;
            // Each prompt returns early on cancel or any other non-OK status, so nothing is
            // changed unless all three inputs are given.
            var psr = ed.GetSelection();
            if (psr.Status != PromptStatus.OK)
                return;

            // Get base point
            PromptPointOptions ppo = new PromptPointOptions("\nSpecify base point: ");
            PromptPointResult ppr = ed.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK)
                return;
            Point3d basePoint = ppr.Value;

            // Get displacement point
            ppo.Message = "\nSpecify destination point: ";
            // With UseBasePoint set, the second pick shows a rubber-band line from the base point.
            ppo.BasePoint = basePoint;
            ppo.UseBasePoint = true;
            ppr = ed.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK)
                return;
            Point3d displacementPoint = ppr.Value;

            // Calculate the transformation matrix
            Matrix3d transformationMatrix = Matrix3d.Displacement(basePoint.GetVectorTo(displacementPoint).TransformBy(ed.CurrentUserCoordinateSystem));


            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                ObjectIdCollection ents = new ObjectIdCollection(psr.Value.GetObjectIds());
                IdMapping acIDMap = new IdMapping();

                // DeepCloneObjects fills the map with pairs for the selected objects and anything
                // they own; only the cloned selected objects are moved, which moves what they own
                // with them, and the originals stay where they were.
                db.DeepCloneObjects(ents, db.CurrentSpaceId, acIDMap, false);
                foreach (IdPair e in acIDMap)
                {
                    // Only primary clones are moved. Owned sub-objects follow their owners, so
                    // transforming them as well would be redundant.
                    if (e.IsCloned == false || e.IsPrimary == false)
                    {
                        continue;
                    }

                    Entity ent = tr.GetObject(e.Value, OpenMode.ForWrite) as Entity;
                    ent.TransformBy(transformationMatrix);
                }
                tr.Commit();
            }
        }

        [CommandMethod("CMD2")]
        public static void Cmd2()
        {
            Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            Editor ed = doc.Editor;
            var psr = ed.GetSelection();
            if (psr.Status != PromptStatus.OK)
                return;

            // Get base point
            PromptPointOptions ppo = new PromptPointOptions("\nSpecify base point: ");
            PromptPointResult ppr = ed.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK)
                return;
            Point3d basePoint = ppr.Value;

            // Get displacement point
            ppo.Message = "\nSpecify destination point: ";
            ppo.BasePoint = basePoint;
            ppo.UseBasePoint = true;
            ppr = ed.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK)
                return;
            Point3d displacementPoint = ppr.Value;

            // Calculate the transformation matrix
            Matrix3d transformationMatrix = Matrix3d.Displacement(basePoint.GetVectorTo(displacementPoint).TransformBy(ed.CurrentUserCoordinateSystem));


            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                BlockTable table = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // The clone is added to the current space, which is opened for write. This may not
                // be model space despite the variable name.
                BlockTableRecord modelSpace = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                ObjectIdCollection ents = new ObjectIdCollection(psr.Value.GetObjectIds());

                // Only the first selected entity is copied, even when several are selected.
                Entity ent = tr.GetObject(ents[0], OpenMode.ForRead) as Entity;


                // Clone makes a copy that is not in the database, so it must be appended and
                // registered with the transaction before the commit saves it.
                Entity newEntity = ent.Clone() as Entity;

                newEntity.TransformBy(transformationMatrix);

                // Add the new entity to the model space and commit the transaction
                modelSpace.AppendEntity(newEntity);
                tr.AddNewlyCreatedDBObject(newEntity, true);
                tr.Commit();
            }
        }

        [CommandMethod("MNU0")]
        public static void UnloadNestingMenu()
        {
            // The unload is queued and runs as a command after the current command ends.
            GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument
        .SendStringToExecute(
        "(command \"_.MENUUNLOAD\" \"GSNesting\") "
              , false, false, false);
        }

        [CommandMethod("GSNESTINGMENU")]
        public static void LoadNestingMenu()
        {
            string nameMenu1 = "gstarGSNesting.cuix";
            string nameMenu2 = "gstarGSNesting pol.cuix";
            // The application-data folder is created if it does not exist, so the copies below
            // have a destination.
            var exportPath = MyPlugin.Config2.appDataFolder;
            if (!System.IO.Directory.Exists(MyPlugin.Config2.appDataFolder))
            {
                System.IO.Directory.CreateDirectory(MyPlugin.Config2.appDataFolder);
            }
            string pathIn = Path.Combine(exportPath, nameMenu1);
            string path2 = Path.Combine(exportPath, nameMenu2);

            if (!System.IO.File.Exists(pathIn))
            {
                // The menu files are copied from the module folder's ".0" templates only when
                // missing, so existing copies in application data are kept as they are.
                System.IO.File.Copy(Path.Combine(MyPlugin._modulepath, nameMenu1 + ".0"), pathIn);
            }
            if (!System.IO.File.Exists(path2))
            {
                System.IO.File.Copy(Path.Combine(MyPlugin._modulepath, nameMenu2 + ".0"), path2);
            }
            // If either copy still does not exist, the command stops before any system variable or
            // menu is changed.
            if (!System.IO.File.Exists(path2) || !System.IO.File.Exists(pathIn))
            {
                return;
            }
            // CMDECHO is saved here and restored by the queued LISP string after the menu loads,
            // so the echo setting ends up as it was before.
            var startCmdEcho = GrxCAD.ApplicationServices.Application.GetSystemVariable("CMDECHO");
            GrxCAD.ApplicationServices.Application.GetSystemVariable("NOMUTT");
            GrxCAD.ApplicationServices.Application.SetSystemVariable("CMDECHO", 0);



            GrxCAD.ApplicationServices.Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Any loaded GSNesting menu is unloaded first. Strings sent to execute run in order,
            // so the unload happens before the load below.
            doc.SendStringToExecute("(command \"_.MENUUNLOAD\" \"GSNesting\") ", false, false, false);


            string path;
            // Only the "pl-PL" language selects the second menu file. Every other value uses the
            // first.
            if (MyPlugin.Config2.ilang == "pl-PL")
            {
                path = Path.Combine(MyPlugin.Config2.appDataFolder, nameMenu2);
            }
            else
            {
                path = Path.Combine(MyPlugin.Config2.appDataFolder, nameMenu1);
            }
            // Backslashes are doubled for LISP string syntax, so C:\a\b.cuix is sent as
            // C:\\a\\b.cuix. The trailing (princ) keeps the last expression's value from echoing.
            doc.SendStringToExecute(
                  "(command \"_.MENULOAD\" \"" + path.Replace("\\", "\\\\") + "\")" +
                 "(setvar \"CMDECHO\" " + startCmdEcho + ")" +
                  "(princ) ", false, false, false);
        }


    }
}

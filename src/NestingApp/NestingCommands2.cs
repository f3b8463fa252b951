/*
 * Registers CAD commands that turn selected drawing entities or DXF and SVG files into nesting
 * sheets and parts, run the nesting dialog and draw its placements back into the drawing.
 * makeDetail converts one entity into closed outlines. collectElements gathers loose edges from a
 * whole selection, which DxfParser.ConnectElements then chains into loops for one combined sheet
 * or part. Every command reads or extends the shared context field, which holds the sheets and
 * parts with the ObjectIds they came from, the expanded polygon lists built by RunNesting, and
 * current_all_oids, the entities drawn from results. ShowNestingResult reuses the polygon lists
 * that RunNesting builds instead of rebuilding them, and placements are drawn either as copies of
 * the source entities or as new closed polylines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using DeepNestLib;
using GrxCAD.DatabaseServices;
using GrxCAD.EditorInput;
using GrxCAD.Geometry;
using GrxCAD.Runtime;
using GrxCAD.ApplicationServices;
using Utils;

using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using NestingApp;


namespace NestingApp
{
    /// <summary>
    /// Holds the nesting state for a series of commands; because every command works on the same
    /// context, sheets and parts added by earlier commands are still present when RunNesting
    /// expands them.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = false, ApplyToMembers = false, Feature = "rename")]
    public class NestingCommands2
    {
        /// <summary>
        /// Shared store for all commands: sh_items and part_items hold the inputs with their source
        /// ids, Sheets, Polygons and PolygonsPar hold the expanded run input, and current_all_oids
        /// lists entities drawn from results so option 3 of the result dialog can erase them.
        /// </summary>
        public NestingContext2 context = new NestingContext2();
        /// <summary>
        /// Passes through to the nester owned by context; it keeps no state of its own.
        /// </summary>
        public SvgNest Nester { get { return context.Nest; } }

        /// <summary>
        /// Filter index of the last open-file dialog; 1 is the first entry of the filter string,
        /// the DXF one, so the first dialog opens on DXF files.
        /// </summary>
        private int lastOpenFilterIndex = 1;
        /// <summary>
        /// Quantity preset for the quantity dialog; it changes only when that dialog returns OK, so
        /// a cancel keeps the previous value for next time.
        /// </summary>
        private int lastQnt = 1;
        public object selected = null;
        /// <summary>
        /// Multiplier from degrees to radians; for example 90 * DegreesToRadians gives 1.5708.
        /// </summary>
        public static double DegreesToRadians = Math.PI / 180;
        /// <summary>
        /// Accuracy passed to the arc length computation when bulge arcs are sampled.
        /// </summary>
        public static double Tolerance = 0.000001;
        /// <summary>
        /// Converts one drawing entity into closed outlines appended to s.Outers; returns false for
        /// an unsupported type, a failed cast or too few points.
        /// </summary>
        private bool makeDetail(Document doc, Transaction acTrans, DBObject entity, ref RawDetail s)
        {
            // Every branch below only produces straight edges here; they are joined into loops
            // after the type switch, by ConnectElements, so the branches need not keep edges in
            // order or closed.
            var elements = new List<LineElement>();
            // Entities are dispatched on their DXF class name and then cast; a failed cast returns
            // false instead of throwing.
            if (entity.Id.ObjectClass.DxfName == "LWPOLYLINE")
            {
                var contour0 = new LocalContour();

                Polyline pl = entity as Polyline;
                if (pl == null) return false;
                int nV = pl.NumberOfVertices;

                // A polyline with bulges is walked segment by segment. A straight segment adds its
                // start vertex, an arc segment adds sampled points including both of its ends, and
                // coincident segments add nothing. The vertex after an arc repeats the arc's end
                // point, and the zero-length edge this makes is removed by the distance filter
                // after the type switch.
                if (pl.HasBulges)
                {
                    for (int i = 0; i < nV; i++)
                        if (pl.GetSegmentType(i) != SegmentType.Coincident)
                            if (pl.GetBulgeAt(i) == 0)
                            {
                                var p = pl.GetPoint2dAt(i);
                                contour0.Points.Add(new System.Drawing.PointF((float)p.X, (float)p.Y));
                            }
                            else
                            {
                                // The arc length divided by the radius is the swept angle in
                                // radians, and dividing that by the step angle gives the sample
                                // count. For example, a quarter arc of radius 10 has length
                                // 15.708, which is 1.5708 rad; with numapprox = 5 the step is
                                // 0.0873 rad, so 18 samples. A short arc still gets its two
                                // end points.
                                var sa = pl.GetArcSegmentAt(i);
                                var dij = sa.GetInterval();
                                var segmentCount = Math.Max(2, (int)Math.Round(sa.GetLength(dij.LowerBound, dij.UpperBound, Tolerance) / sa.Radius / (SvgNest.Config.numapprox * DegreesToRadians)));
                                PointOnCurve3d[] points = sa.GetSamplePoints(segmentCount);
                                for (int j = 0; j < points.Length; j++)
                                {
                                    contour0.Points.Add(new PointF((float)points[j].Point.X, (float)points[j].Point.Y));
                                }
                            }
                    // Fewer than three points cannot enclose an area, so the entity is rejected
                    // before any edges are built.
                    if (contour0.Points.Count < 3) return false;
                }
                else
                {
                    // Without bulges the stored vertices are used as they are; one vertex gives no
                    // outline at all.
                    if (nV < 2) return false;
                    for (int j = 0; j < nV; j++)
                    {
                        var p = pl.GetPoint2dAt(j);
                        contour0.Points.Add(new System.Drawing.PointF((float)p.X, (float)p.Y));
                    }
                }

                // The ring is always closed from the last point back to the first, whether or not
                // the polyline is flagged Closed; collectElements, by contrast, honours the flag.
                for (int j = 0; j < contour0.Points.Count; j++)
                {
                    var p = contour0.Points[j];
                    var next = contour0.Points[(j + 1) % contour0.Points.Count];
                    elements.Add(new LineElement { Start = p, End = next });
                }
            }
            else if (entity.Id.ObjectClass.DxfName == "POLYLINE")
            {
                Polyline2d pl = entity as Polyline2d;
                if (pl == null) return false;

                var contour = new LocalContour();
                // A simple 2D polyline is read vertex by vertex; each vertex is its own database
                // object, so it has to be opened through the same transaction.
                if (pl.PolyType == Poly2dType.SimplePoly)
                {
                    foreach (ObjectId v in pl)
                    {
                        var vert = (Vertex2d)acTrans.GetObject(v, OpenMode.ForRead);
                        contour.Points.Add(new System.Drawing.PointF((float)vert.Position.X, (float)vert.Position.Y));
                    }
                    // A contour whose Len is below 3 is rejected before any edges are built.
                    if (contour.Len < 3) return false;
                    for (int j = 0; j < contour.Points.Count; j++)
                    {
                        var p = contour.Points[j];
                        var next = contour.Points[(j + 1) % contour.Points.Count];
                        elements.Add(new LineElement { Start = p, End = next });
                    }
                }
                else
                {
                    // Fitted 2D polylines are sampled evenly by parameter: the segment count is
                    // the length divided by approxlen, rounded and capped at approxmaxseg. For
                    // example a length of 100 with approxlen 5 gives 20 segments unless the cap is
                    // lower. If the count rounds to 0, step becomes infinite, the loop runs once
                    // and the result is a single chord.
                    int segmentCount = Math.Min((int)Math.Round(pl.Length / SvgNest.Config.approxlen), SvgNest.Config.approxmaxseg);
                    double step = (pl.EndParam - pl.StartParam) / segmentCount;
                    System.Drawing.PointF previous = new System.Drawing.PointF((float)pl.StartPoint.X, (float)pl.StartPoint.Y);
                    // The first pass samples StartParam itself, giving an edge from the start
                    // point to itself that the distance filter drops later. The edge after the
                    // loop ends exactly on EndPoint, because summing step in floating point may
                    // stop short of EndParam.
                    for (double i = pl.StartParam; i < pl.EndParam; i += step)
                    {
                        Point3d pointOnCurve = pl.GetPointAtParameter(i);
                        var vert2D = new System.Drawing.PointF((float)pointOnCurve.X, (float)pointOnCurve.Y);
                        elements.Add(new LineElement { Start = previous, End = vert2D });
                        previous = vert2D;
                    }
                    elements.Add(new LineElement { Start = previous, End = new System.Drawing.PointF((float)pl.EndPoint.X, (float)pl.EndPoint.Y) });
                }
            }
            else if (entity.Id.ObjectClass.DxfName == "CIRCLE")
            {
                Circle circle = entity as Circle;
                if (circle == null) return false;

                // Local contour used only to collect the circle samples before they become edges.
                var contour = new LocalContour();
                // With i running through 360, the last sample repeats the first point when
                // numapprox divides 360. For example, numapprox = 10 gives 37 points and 36 edges.
                for (double i = 0; i <= 360; i += SvgNest.Config.numapprox)
                {
                    var rad = i * Math.PI / 180;
                    var x = circle.Center.X + circle.Radius * Math.Cos(rad);
                    var y = circle.Center.Y + circle.Radius * Math.Sin(rad);
                    contour.Points.Add(new System.Drawing.PointF((float)x, (float)y));
                }

                // Edges are built from consecutive pairs, and the last edge wraps to the first
                // point, so the ring closes even without a 360-degree sample; a wrap onto the
                // repeated point has no length and is dropped below.
                for (int j = 1; j <= contour.Points.Count; j++)
                {
                    var p1 = contour.Points[j - 1];
                    var p2 = contour.Points[j % contour.Points.Count];
                    elements.Add(new LineElement { Start = p1, End = p2 });
                }
            }
            else if (entity.Id.ObjectClass.DxfName == "ELLIPSE")
            {
                Ellipse curve = entity as Ellipse;
                if (curve == null) return false;

                // The parameter span is converted to degrees and divided by numapprox. A full
                // ellipse spans 2π, so with numapprox 10 it gets round(360 / 10) = 36 segments.
                // Math.Abs keeps the count positive.
                int segmentCount = (int)Math.Round(Math.Abs((curve.EndParam - curve.StartParam) * 180 / (SvgNest.Config.numapprox * Math.PI)));
                double step = (curve.EndParam - curve.StartParam) / segmentCount;
                System.Drawing.PointF previous = new System.Drawing.PointF((float)curve.StartPoint.X, (float)curve.StartPoint.Y);
                // Sampling starts one step in because the start point is already in previous; with
                // the closing edge to EndPoint, the full ellipse above gets 35 inner points and 36
                // edges.
                for (double i = curve.StartParam + step; i < curve.EndParam; i += step)
                {
                    Point3d pointOnCurve = curve.GetPointAtParameter(i);
                    var vert2D = new System.Drawing.PointF((float)pointOnCurve.X, (float)pointOnCurve.Y);
                    elements.Add(new LineElement { Start = previous, End = vert2D });
                    previous = vert2D;
                }
                elements.Add(new LineElement { Start = previous, End = new System.Drawing.PointF((float)curve.EndPoint.X, (float)curve.EndPoint.Y) });
            }
            else if (entity.Id.ObjectClass.DxfName == "SPLINE")
            {
                Spline curve = entity as Spline;
                if (curve == null) return false;
                // The spline length is the distance between the start and end parameters, turned
                // into a segment count the same way as for fitted 2D polylines, so a 100-unit
                // spline with approxlen 5 gets 20 segments unless approxmaxseg is lower.
                var minLen = curve.GetDistanceAtParameter(curve.StartParam);
                int segmentCount = Math.Min((int)Math.Round((curve.GetDistanceAtParameter(curve.EndParam) - minLen) / SvgNest.Config.approxlen), SvgNest.Config.approxmaxseg);
                double step = (curve.EndParam - curve.StartParam) / segmentCount;
                System.Drawing.PointF previous = new System.Drawing.PointF((float)curve.StartPoint.X, (float)curve.StartPoint.Y);
                // As with fitted 2D polylines, the first sample is the start point again; its
                // zero-length edge is filtered out below, and the last edge is pinned to EndPoint.
                for (double i = curve.StartParam; i < curve.EndParam; i += step)
                {
                    Point3d pointOnCurve = curve.GetPointAtParameter(i);
                    var vert2D = new System.Drawing.PointF((float)pointOnCurve.X, (float)pointOnCurve.Y);
                    elements.Add(new LineElement { Start = previous, End = vert2D });
                    previous = vert2D;
                }
                elements.Add(new LineElement { Start = previous, End = new System.Drawing.PointF((float)curve.EndPoint.X, (float)curve.EndPoint.Y) });
            }
            else
            {
                // Any other type is reported with its DXF name and rejected, so callers move on to
                // the next entity.
                doc.Editor.WriteMessage(Properties.Resources.unsup_ent, entity.Id.ObjectClass.DxfName);
                return false;
            }

            // Edges no longer than RemoveThreshold are dropped before chaining; this removes the
            // repeated points from arc ends and start samples, which would otherwise give
            // zero-length edges.
            elements = elements.Where(z => z.Start.DistTo(z.End) > DxfParser.RemoveThreshold).ToList();
            // ConnectElements chains edges that meet end to end into loops, so one entity can
            // yield more than one loop.
            var loops = DxfParser.ConnectElements(elements.ToArray());

            // The loops are appended to whatever s already holds; the callers here pass a fresh
            // RawDetail for each entity.
            s.Outers.AddRange(loops);

            // One loop under three points fails the whole entity, even though its loops are
            // already in s.Outers; the callers skip that detail when false comes back.
            if (s.Outers.Any(z => z.Points.Count < 3)) return false;

            return true;
        }
        /// <summary>
        /// Converts every supported entity in the selection into edges appended to elems and
        /// records each accepted entity's ObjectId in oids, without joining anything. The callers
        /// join all edges at once, so separate lines and arcs that touch end to end can form one
        /// outline. Unlike makeDetail, it also accepts LINE and ARC and leaves open polylines open.
        /// The callers in this class ignore the return value.
        /// </summary>
        private bool collectElements(Document doc, Transaction acTrans, SelectionSet acSSet, ref List<ObjectId> oids, ref List<LineElement> elems)
        {
            foreach (SelectedObject acSSObj in acSSet)
            {
                // Each entity is opened read-only through the caller's transaction, which must
                // stay open until this method returns.
                var entity = (DBObject)acTrans.GetObject(acSSObj.ObjectId, OpenMode.ForRead);

                if (entity.Id.ObjectClass.DxfName == "LWPOLYLINE")
                {
                    var contour0 = new LocalContour();
                    Polyline pl = entity as Polyline;
                    // A failed cast or a rejected contour skips only that entity, and its id is
                    // then not added to oids.
                    if (pl == null) continue;
                    int nV = pl.NumberOfVertices;
                    // Same bulge walk as in makeDetail: straight segments add their start vertex,
                    // arcs add samples including both ends.
                    if (pl.HasBulges)
                    {
                        for (int i = 0; i < nV; i++)
                            if (pl.GetSegmentType(i) != SegmentType.Coincident)
                                if (pl.GetBulgeAt(i) == 0)
                                {
                                    var p = pl.GetPoint2dAt(i);
                                    contour0.Points.Add(new System.Drawing.PointF((float)p.X, (float)p.Y));
                                }
                                else
                                {
                                    var sa = pl.GetArcSegmentAt(i);
                                    var dij = sa.GetInterval();
                                    var segmentCount = Math.Max(2, (int)Math.Round(sa.GetLength(dij.LowerBound, dij.UpperBound, Tolerance) / sa.Radius / (SvgNest.Config.numapprox * DegreesToRadians)));
                                    PointOnCurve3d[] points = sa.GetSamplePoints(segmentCount);
                                    for (int j = 0; j < points.Length; j++)
                                    {
                                        contour0.Points.Add(new PointF((float)points[j].Point.X, (float)points[j].Point.Y));
                                    }
                                }
                        if (contour0.Points.Count < 3) continue;
                    }
                    else
                    {
                        if (nV < 2) continue;
                        for (int i = 0; i < nV; i++)
                        {
                            var p = pl.GetPoint2dAt(i);
                            contour0.Points.Add(new System.Drawing.PointF((float)p.X, (float)p.Y));
                        }
                    }
                    // Only a closed polyline gets the edge from its last vertex back to the
                    // first; an open one is a fragment that the other pieces close.
                    for (int j = 0; j < contour0.Points.Count - (pl.Closed ? 0 : 1); j++)
                    {
                        var p = contour0.Points[j];
                        var next = contour0.Points[(j + 1) % contour0.Points.Count];
                        elems.Add(new LineElement { Start = p, End = next });
                    }
                    // The id is added only after the entity's edges, so oids lists exactly the
                    // entities that gave geometry.
                    oids.Add(entity.ObjectId);
                }
                else if (entity.Id.ObjectClass.DxfName == "POLYLINE")
                {
                    Polyline2d pl = entity as Polyline2d;
                    if (pl == null) continue;

                    var contour = new LocalContour();
                    if (pl.PolyType == Poly2dType.SimplePoly)
                    {
                        foreach (ObjectId v in pl)
                        {
                            var vert = (Vertex2d)acTrans.GetObject(v, OpenMode.ForRead);
                            contour.Points.Add(new System.Drawing.PointF((float)vert.Position.X, (float)vert.Position.Y));
                        }
                        if (contour.Len < 3) continue;
                        // Open simple polylines lose their closing edge, as lightweight polylines
                        // do above. For example, vertices A, B, C give A-B and B-C, and C-A only
                        // when Closed is set.
                        for (int j = 0; j < contour.Points.Count - (pl.Closed ? 0 : 1); j++)
                        {
                            var p = contour.Points[j];
                            var next = contour.Points[(j + 1) % contour.Points.Count];
                            elems.Add(new LineElement { Start = p, End = next });
                        }
                    }
                    else
                    {
                        // Fitted 2D polylines are sampled by parameter as in makeDetail and run
                        // from StartPoint to EndPoint; the Closed flag is not consulted in this
                        // branch.
                        int segmentCount = Math.Min((int)Math.Round(pl.Length / SvgNest.Config.approxlen), SvgNest.Config.approxmaxseg);
                        double step = (pl.EndParam - pl.StartParam) / segmentCount;
                        System.Drawing.PointF previous = new System.Drawing.PointF((float)pl.StartPoint.X, (float)pl.StartPoint.Y);
                        for (double i = pl.StartParam; i < pl.EndParam; i += step)
                        {
                            Point3d pointOnCurve = pl.GetPointAtParameter(i);
                            var vert2D = new System.Drawing.PointF((float)pointOnCurve.X, (float)pointOnCurve.Y);
                            elems.Add(new LineElement { Start = previous, End = vert2D });
                            previous = vert2D;
                        }
                        elems.Add(new LineElement { Start = previous, End = new System.Drawing.PointF((float)pl.EndPoint.X, (float)pl.EndPoint.Y) });
                    }
                    oids.Add(entity.ObjectId);
                }
                else if (entity.Id.ObjectClass.DxfName == "CIRCLE")
                {
                    Circle circle = entity as Circle;
                    if (circle == null) continue;

                    var contour = new LocalContour();
                    // Circles are sampled exactly as in makeDetail and always form a closed ring
                    // of edges.
                    for (double i = 0; i <= 360; i += SvgNest.Config.numapprox)
                    {
                        var rad = i * Math.PI / 180;
                        var x = circle.Center.X + circle.Radius * Math.Cos(rad);
                        var y = circle.Center.Y + circle.Radius * Math.Sin(rad);
                        contour.Points.Add(new System.Drawing.PointF((float)x, (float)y));
                    }

                    for (int j = 1; j <= contour.Points.Count; j++)
                    {
                        var p1 = contour.Points[j - 1];
                        var p2 = contour.Points[j % contour.Points.Count];
                        elems.Add(new LineElement { Start = p1, End = p2 });
                    }

                    oids.Add(entity.ObjectId);
                }
                else if (entity.Id.ObjectClass.DxfName == "LINE")
                {
                    // A line contributes one edge; its z coordinates are dropped, as with every
                    // other type here.
                    var line = entity as Line;

                    elems.Add(new LineElement
                    {
                        Start = new System.Drawing.PointF((float)line.StartPoint.X, (float)line.StartPoint.Y),
                        End = new System.Drawing.PointF((float)line.EndPoint.X, (float)line.EndPoint.Y)
                    });
                    oids.Add(entity.ObjectId);
                }
                else if (entity.Id.ObjectClass.DxfName == "ARC")
                {
                    Arc curve = entity as Arc;
                    if (curve == null) continue;

                    // Arc parameters are angles in radians, so a 90-degree arc with numapprox 10
                    // gives round((π/2)·180 / (10π)) = 9 segments: 8 inner samples plus the
                    // closing edge to EndPoint.
                    int segmentCount = (int)Math.Round(Math.Abs((curve.EndParam - curve.StartParam) * 180 / (SvgNest.Config.numapprox * Math.PI)));
                    double step = (curve.EndParam - curve.StartParam) / segmentCount;
                    System.Drawing.PointF previous = new System.Drawing.PointF((float)curve.StartPoint.X, (float)curve.StartPoint.Y);
                    // The start point is already in previous, so sampling begins one step past
                    // StartParam.
                    for (double i = curve.StartParam + step; i < curve.EndParam; i += step)
                    {
                        Point3d pointOnCurve = curve.GetPointAtParameter(i);
                        var vert2D = new System.Drawing.PointF((float)pointOnCurve.X, (float)pointOnCurve.Y);
                        elems.Add(new LineElement { Start = previous, End = vert2D });
                        previous = vert2D;
                    }
                    elems.Add(new LineElement { Start = previous, End = new System.Drawing.PointF((float)curve.EndPoint.X, (float)curve.EndPoint.Y) });

                    oids.Add(entity.ObjectId);
                }
                else if (entity.Id.ObjectClass.DxfName == "ELLIPSE")
                {
                    Ellipse curve = entity as Ellipse;
                    if (curve == null) continue;

                    // Ellipses are sampled as in makeDetail: a full ellipse with numapprox 10
                    // gives 36 edges, ending on EndPoint.
                    int segmentCount = (int)Math.Round(Math.Abs((curve.EndParam - curve.StartParam) * 180 / (SvgNest.Config.numapprox * Math.PI)));
                    double step = (curve.EndParam - curve.StartParam) / segmentCount;
                    System.Drawing.PointF previous = new System.Drawing.PointF((float)curve.StartPoint.X, (float)curve.StartPoint.Y);
                    for (double i = curve.StartParam + step; i < curve.EndParam; i += step)
                    {
                        Point3d pointOnCurve = curve.GetPointAtParameter(i);
                        var vert2D = new System.Drawing.PointF((float)pointOnCurve.X, (float)pointOnCurve.Y);
                        elems.Add(new LineElement { Start = previous, End = vert2D });
                        previous = vert2D;
                    }
                    elems.Add(new LineElement { Start = previous, End = new System.Drawing.PointF((float)curve.EndPoint.X, (float)curve.EndPoint.Y) });

                    oids.Add(entity.ObjectId);
                }
                else if (entity.Id.ObjectClass.DxfName == "SPLINE")
                {
                    Spline curve = entity as Spline;
                    // A failed spline cast ends the whole pass with false instead of skipping like
                    // the other types; edges and ids already gathered stay in the lists.
                    if (curve == null) return false;
                    var minLen = curve.GetDistanceAtParameter(curve.StartParam);
                    // Segment count from the spline length divided by approxlen and capped at
                    // approxmaxseg, as in makeDetail.
                    int segmentCount = Math.Min((int)Math.Round((curve.GetDistanceAtParameter(curve.EndParam) - minLen) / SvgNest.Config.approxlen), SvgNest.Config.approxmaxseg);
                    double step = (curve.EndParam - curve.StartParam) / segmentCount;
                    System.Drawing.PointF previous = new System.Drawing.PointF((float)curve.StartPoint.X, (float)curve.StartPoint.Y);
                    for (double i = curve.StartParam; i < curve.EndParam; i += step)
                    {
                        Point3d pointOnCurve = curve.GetPointAtParameter(i);
                        var vert2D = new System.Drawing.PointF((float)pointOnCurve.X, (float)pointOnCurve.Y);
                        elems.Add(new LineElement { Start = previous, End = vert2D });
                        previous = vert2D;
                    }
                    elems.Add(new LineElement { Start = previous, End = new System.Drawing.PointF((float)curve.EndPoint.X, (float)curve.EndPoint.Y) });

                    oids.Add(entity.ObjectId);
                }
                else
                {
                    // Unsupported types are reported and skipped, and the rest of the selection is
                    // still processed.
                    doc.Editor.WriteMessage(Properties.Resources.unsup_ent, entity.Id.ObjectClass.DxfName);
                    continue;
                }
            }
            // Reached whenever the loop finishes, including when entities were skipped or nothing
            // was added.
            return true;
        }


        /// <summary>
        /// Makes each selected entity its own sheet. The whole selection is refused if any selected
        /// object already belongs to a sheet.
        /// </summary>
        [CommandMethod("GSNestingGroup", "GSNestingSheet", CommandFlags.Modal)]
        [Obfuscation(Exclude = false, Feature = "rename")]
        public void AddSheets()
        {
            try
            {
                Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage(Properties.Resources.add_sheets);
                // The prompt runs before the transaction starts, so cancelling the selection opens
                // no transaction.
                GrxCAD.EditorInput.PromptSelectionResult acSSPrompt = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.GetSelection();

                if (acSSPrompt.Status == GrxCAD.EditorInput.PromptStatus.OK)
                {
                    using (Transaction acTrans = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                    {
                        var acSSet = acSSPrompt.Value;

                        // The duplicate check runs before anything is added, so a refused
                        // selection leaves the sheet list unchanged.
                        if (FindExistsSheetId(acSSet, context.sh_items))
                        {
                            _ = MessageBox.Show(Properties.Resources.warn_sheet_exist, "GSNesting", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        foreach (SelectedObject acSSObj in acSSet)
                        {
                            var seDetail = (DBObject)acTrans.GetObject(acSSObj.ObjectId, OpenMode.ForRead);

                            RawDetail s = new RawDetail();
                            // Entities that cannot be converted are skipped; makeDetail reports
                            // only unsupported types, so other rejects go unmentioned.
                            if (!makeDetail(doc, acTrans, seDetail, ref s)) continue;

                            // The outline is converted to no-fit-polygon form, and its points and
                            // children are copied onto a Sheet whose width and height come from
                            // the computed extents.
                            DeepNestLib.NoFitPolygon nfp = s.ToNfp();
                            s.BoundingBox();
                            DeepNestLib.Sheet sheet = new DeepNestLib.Sheet();

                            sheet.Points = nfp.Points;
                            sheet.children = nfp.children;
                            sheet.Width = sheet.WidthCalculated;
                            sheet.Height = sheet.HeightCalculated;
                            List<ObjectId> oids = new List<ObjectId>();
                            // Each sheet keeps the id of its one source entity, which
                            // FindExistsSheetId checks on later selections.
                            oids.Add(seDetail.ObjectId);
                            context.AddSheet(sheet, oids);                            
                        }
                        // Commit ends the transaction; entities were only opened for reading, so
                        // nothing in the database changes.
                        acTrans.Commit();
                    }
                }
                // Reordering runs even when the selection was cancelled or every entity was
                // skipped.
                context.ReorderSheets();
            }
            catch (System.Exception ES)
            {
                MessageBox.Show(ES.ToString());
            }
        }

        /// <summary>
        /// Returns true as soon as any selected ObjectId appears in any sheet's id list; the work
        /// grows with the selection size times the total number of sheet ids.
        /// </summary>
        private bool FindExistsSheetId(SelectionSet acSSet, List<SheetItem> sh_items)
        {
            foreach (SelectedObject acSSObj in acSSet)
                foreach (var sh_item in sh_items)
                    foreach (ObjectId id in sh_item.objectIds)
                        if (id == acSSObj.ObjectId) return true;
            return false;
        }

        /// <summary>
        /// Combines the whole selection into one sheet: all edges are gathered, filtered and
        /// chained together, so lines and arcs that meet end to end can form a single outline.
        /// </summary>
        [CommandMethod("GSNestingGroup", "GSNestingSheet1", CommandFlags.Modal)]
        [Obfuscation(Exclude = false, Feature = "rename")]
        public void AddJoinedSheet()
        {
            try
            {
                Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage(Properties.Resources.add_sheet);

                int nSelNotPoly = 0;

                GrxCAD.EditorInput.PromptSelectionResult acSSPrompt = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.GetSelection();

                if (acSSPrompt.Status == GrxCAD.EditorInput.PromptStatus.OK)
                {
                    SelectionSet acSSet = acSSPrompt.Value;

                    // Checked before any geometry is read, so a selection that reuses a sheet
                    // entity adds nothing.
                    if (FindExistsSheetId(acSSet, context.sh_items))
                    {
                        _ = MessageBox.Show(Properties.Resources.warn_sheet_exist, "GSNesting", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    List<ObjectId> oids = new List<ObjectId>();
                    List<LineElement> elems = new List<LineElement>();

                    using (Transaction acTrans = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
	                {
                        // The transaction is needed only while entities are read; the edges are
                        // plain values afterwards, so filtering and joining happen after the
                        // commit.
                        collectElements(doc, acTrans, acSSet, ref oids, ref elems);
                        acTrans.Commit();
                    }
                    elems = elems.Where(z => z.Start.DistTo(z.End) > DxfParser.RemoveThreshold).ToList();

                    // ConnectElements receives every edge of the selection together, which is what
                    // allows one outline to span several entities.
                    var s = DxfParser.ConnectElements(elems.ToArray());

                    var detail = new RawDetail();
                    detail.Outers.AddRange(s);

                    // No loop at all means nothing usable was selected; a loop under three points
                    // rejects the whole sheet rather than only that loop.
                    if (s.Length == 0)
                    {
                        doc.Editor.WriteMessage(Properties.Resources.wrong_ent);
                        nSelNotPoly++;
                    } else if (detail.Outers.Any(z => z.Points.Count < 3)) {
                        doc.Editor.WriteMessage(Properties.Resources.few_points);
                        nSelNotPoly++;
                    } else {
                        // Converted and sized the same way as the single-entity sheets in
                        // AddSheets.
                        DeepNestLib.NoFitPolygon nfp = detail.ToNfp();
                        detail.BoundingBox();

                        DeepNestLib.Sheet sheet = new DeepNestLib.Sheet();

                        sheet.Points = nfp.Points;
                        sheet.children = nfp.children;
                        sheet.Width = sheet.WidthCalculated;
                        sheet.Height = sheet.HeightCalculated;

                        // All accepted entity ids are stored with this one sheet, so later
                        // selecting any of them counts as reuse.
                        context.AddSheet(sheet, oids);
                    }
                }
            }
            catch (System.Exception ES)
            {
                MessageBox.Show(ES.ToString());
            }
        }

        /// <summary>
        /// Makes each selected entity its own part with quantity 1 and an empty name; the command
        /// is also registered as AA.
        /// </summary>
        [CommandMethod("NestingGroup", "GSNestingAdd", CommandFlags.Modal)]
        [CommandMethod("NestingGroup", "AA", CommandFlags.Modal)]
        [Obfuscation(Exclude = false, Feature = "rename")]
        public void AddParts()
        {
            try
            {
                Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage(Properties.Resources.add_details);

                GrxCAD.EditorInput.PromptSelectionResult acSSPrompt = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.GetSelection();

                if (acSSPrompt.Status == GrxCAD.EditorInput.PromptStatus.OK)
                {
                    using (Transaction acTrans = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                    {
                        var acSSet = acSSPrompt.Value;
                        foreach (SelectedObject acSSObj in acSSet)
                        {
                            var seDetail = (DBObject)acTrans.GetObject(acSSObj.ObjectId, OpenMode.ForRead);

                            RawDetail s = new RawDetail();
                            // Entities that fail conversion are skipped, and the remaining
                            // entities are still added.
                            if (!makeDetail(doc, acTrans, seDetail, ref s)) continue;

                            var oids = new List<ObjectId> { seDetail.ObjectId };
                            // The part keeps the id of its source entity so copyEnt can later
                            // duplicate it at its placement.
                            context.AddPart(s, oids, 1, "");
                        }
                        acTrans.Commit();
                    }
                }
            }
            catch (System.Exception ES)
            {
                MessageBox.Show(ES.ToString());
            }
        }

        /// <summary>
        /// Builds one part from the whole selection, the same way AddJoinedSheet builds one sheet,
        /// with quantity 1 and an empty name.
        /// </summary>
        [CommandMethod("NestingGroup", "GSNestingAdd1", CommandFlags.Modal)]
        [Obfuscation(Exclude = false, Feature = "rename")]
        public void AddJoinedPart()
        {
            try
            {
                Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage(Properties.Resources.add_detail);

                int nSelNotPoly = 0;

                GrxCAD.EditorInput.PromptSelectionResult acSSPrompt = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.GetSelection();

                if (acSSPrompt.Status == GrxCAD.EditorInput.PromptStatus.OK)
                {
                    var oids = new List<ObjectId>();
                    List<LineElement> elems = new List<LineElement>();
                    using (Transaction acTrans = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                    {
                        var acSSet = acSSPrompt.Value;
                        // Read inside a transaction and committed before the edges are joined, as
                        // in AddJoinedSheet.
                        collectElements(doc, acTrans, acSSet, ref oids, ref elems);
                        acTrans.Commit();
                    }
                    elems = elems.Where(z => z.Start.DistTo(z.End) > DxfParser.RemoveThreshold).ToList();

                    var s = DxfParser.ConnectElements(elems.ToArray());

                    var detail = new RawDetail();
                    detail.Outers.AddRange(s);

                    if (s.Length == 0)
                    {
                        doc.Editor.WriteMessage(Properties.Resources.wrong_ent);
                        nSelNotPoly++;
                    }
                    else if (detail.Outers.Any(z => z.Points.Count < 3))
                    {
                        doc.Editor.WriteMessage(Properties.Resources.few_points);
                        nSelNotPoly++;
                    }
                    else
                    {
                        // Every accepted entity id is stored with the part, so drawing it with
                        // copyOriginals copies all of those entities together.
                        context.AddPart(detail, oids, 1, "");
                    }
                }
            }
            catch (System.Exception ES)
            {
                MessageBox.Show(ES.ToString());
            }
        }

        /// <summary>
        /// Works like AddJoinedPart but asks for a quantity before the part is added; a cancelled
        /// dialog adds nothing.
        /// </summary>
        [CommandMethod("NestingGroup", "GSNestingAdd1N", CommandFlags.Modal)]
        [Obfuscation(Exclude = false, Feature = "rename")]
        public void AddJoinedPartWithQuantity()
        {
            try
            {
                Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage(Properties.Resources.add_detail);

                int nSelNotPoly = 0;

                GrxCAD.EditorInput.PromptSelectionResult acSSPrompt = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.GetSelection();

                if (acSSPrompt.Status == GrxCAD.EditorInput.PromptStatus.OK)
                {
                    var oids = new List<ObjectId>();
                    List<LineElement> elems = new List<LineElement>();
                    using (Transaction acTrans = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                    {
                        var acSSet = acSSPrompt.Value;
                        collectElements(doc, acTrans, acSSet, ref oids, ref elems);
                        acTrans.Commit();
                    }
                    elems = elems.Where(z => z.Start.DistTo(z.End) > DxfParser.RemoveThreshold).ToList();

                    var s = DxfParser.ConnectElements(elems.ToArray());

                    var detail = new RawDetail();
                    detail.Outers.AddRange(s);

                    if (s.Length == 0)
                    {
                        doc.Editor.WriteMessage(Properties.Resources.wrong_ent);
                        nSelNotPoly++;
                    }
                    else if (detail.Outers.Any(z => z.Points.Count < 3))
                    {
                        doc.Editor.WriteMessage(Properties.Resources.few_points);
                        nSelNotPoly++;
                    }
                    else
                    {
                        // The dialog opens with the last accepted quantity and also receives the
                        // detail.
                        Form_Qnt frm = new Form_Qnt(this.lastQnt, detail);
                        var ret = frm.ShowDialog();
                        if (ret == System.Windows.Forms.DialogResult.OK)
                        {
                            // The quantity is remembered only on OK, so the next call offers the
                            // value just used.
                            this.lastQnt = frm.Quantity;
                            context.AddPart(detail, oids, this.lastQnt, "");
                        }
                    }
                }
            }
            catch (System.Exception ES)
            {
                MessageBox.Show(ES.ToString());
            }
        }

        /// <summary>
        /// Loads one part per chosen DXF or SVG file; each part is named after its file and has no
        /// source entities in the drawing.
        /// </summary>
        [CommandMethod("NestingGroup", "GSNestingAddDxf", CommandFlags.Modal)]
        [Obfuscation(Exclude = false, Feature = "rename")]
        public void AddPartFiles()
        {
            try
            {
                GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(Properties.Resources.add_detail);

                int nSelNotPoly = 0;

                System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                ofd.Filter = "Dxf files (*.dxf)|*.dxf|Svg files (*.svg)|*.svg";
                ofd.FilterIndex = this.lastOpenFilterIndex;
                ofd.Multiselect = true;
                // Cancelling the dialog ends the command before any file is read.
                if (ofd.ShowDialog() != DialogResult.OK) return;
                for (int i = 0; i < ofd.FileNames.Length; i++)
                {
                    // The filter index is stored so the next dialog opens on the same file type.
                    this.lastOpenFilterIndex = ofd.FilterIndex;
                    // Each file has its own try block, so a file that fails to load is skipped and
                    // the remaining files are still read.
                    try
                    {
                        var detail = new RawDetail();
                        // The parser is chosen from the file extension, compared in lower case.
                        if (ofd.FileNames[i].ToLower().EndsWith("dxf"))
                        {
                            detail = DxfParser.LoadDxf(ofd.FileNames[i]);
                        } else if (ofd.FileNames[i].ToLower().EndsWith("svg")) {
                            detail = SvgParser.LoadSvg(ofd.FileNames[i]);
                        }

                        // A loaded detail with any loop under three points is counted and not
                        // added.
                        if (detail.Outers.Any(z => z.Points.Count < 3))
                        {
                            nSelNotPoly++;
                        }
                        else
                        {
                            var fName = Path.GetFileName(ofd.FileNames[i]);
                            // The list holds only ObjectId.Null because the part comes from a
                            // file; copyEnt skips null ids, so with copyOriginals on, placements
                            // of file parts add no entities.
                            var oids = new List<ObjectId> { ObjectId.Null };
                            context.AddPart(detail, oids, 1, fName);
                        }
                    }
                    catch {

                    }
                }
            }
            catch (System.Exception ES)
            {
                MessageBox.Show(ES.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the nesting input from the stored sheets and parts, opens the nesting dialog
        /// and acts on how it closed: 1 draws the fitted placements and ends, 2 and 3 erase earlier
        /// output and show the dialog again, any other value ends. Also registered as RR.
        /// </summary>
        [CommandMethod("GSNestingGroup", "GSNesting", CommandFlags.Modal)]
        [CommandMethod("GSNestingGroup", "RR", CommandFlags.Modal)]
        [Obfuscation(Exclude = false, Feature = "rename")]
        public void RunNesting()
        {
            Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // At least one sheet and one part are required before anything is rebuilt.
            if (context.sh_items.Count < 1) { doc.Editor.WriteMessage(Properties.Resources.no_sheets); return; }
            if (context.part_items.Count < 1) { doc.Editor.WriteMessage(Properties.Resources.no_parts); return; }
            // The run lists are cleared so a repeated run does not keep polygons from an earlier
            // one.
            context.Sheets.Clear();
            context.Polygons.Clear();
            context.PolygonsPar.Clear();
            
            int counter = 0;
            // Sheets get source numbers 0, 1, 2 and so on, in the order they are stored.
            foreach (var sheet in context.sh_items)
            {
                sheet.item.source = counter;
                counter++;
                context.Sheets.Add(sheet.item);
            }

            counter = 0;
            // Each part is expanded into qnt clones, and PolygonsPar records the part_items index
            // of each clone so placements can find their source ids. For example, quantities 2 and
            // 1 give three polygons with source 0, 1, 2 and PolygonsPar [0, 0, 1]. A quantity of 0
            // or less adds no polygons.
            for (int i=0;i < context.part_items.Count;i++)
            {
                for (int j = context.part_items[i].qnt; j > 0; j--)
                {
                    // source is set on the stored part just before each clone is made, and the
                    // counter runs on across all parts.
                    context.part_items[i].item.source = counter;
                    counter++;
                    var clone = Background.clone(context.part_items[i].item);
                    context.Polygons.Add(clone);
                    context.PolygonsPar.Add(i);
                }
            }

            // The form gets the context by reference, and the same form object is shown again on
            // every pass of the loop.
            var f1 = new Form1(ref context, true);
            while (true)
            {
                f1.ShowDialog();
                if (f1.ReturnValue1 == 1)
                {
                    doc.Editor.WriteMessage("\n Sheets count - " + context.Sheets.Count);
                    doc.Editor.WriteMessage("\n Polygons count - " + context.Polygons.Count);
                    // The layer id returned here is given to every entity drawn below.
                    ObjectId layerId = LayersHelper.createLayer(MyPlugin.Config2.gsnesting_layer);
                    for (int i = 0; i < context.Polygons.Count; i++)
                    {
                        var p = context.Polygons[i];
                        // Only fitted polygons are drawn; polygons the nester could not place are
                        // ignored.
                        if (p.fitted)
                        {
                            var oids = context.part_items[context.PolygonsPar[i]].objectIds;
                            if (MyPlugin.Config2.copyOriginals)
                            {
                                // The offset is the polygon position measured from its sheet's
                                // position, and the rotation is converted from degrees, so 90
                                // becomes π/2. For a part at x = 150 on a sheet at x = 100, dx is
                                // 50.
                                copyEnt(layerId, oids, -p.sheet.x + p.x, -p.sheet.y + p.y, Math.PI * (p.rotation / 180), ref context.current_all_oids);
                            }
                            else
                            {
                                // Without copyOriginals, the polygon's own points are drawn as a
                                // closed polyline, and each child outline gets its own polyline
                                // with the same offset and rotation.
                                var svgPonts = p.Points;
                                List<Point2d> pts = new List<Point2d>();
                                foreach(var point in svgPonts)
                                {
                                    pts.Add(new Point2d(point.x, point.y));
                                }
                                AddLightweightPolyline(layerId, pts, -p.sheet.x + p.x, -p.sheet.y + p.y, Math.PI * (p.rotation / 180), ref context.current_all_oids);
                                if (p.children != null)
                                {
                                    foreach (var child in p.children)
                                    {
                                        var svgPonts2 = child.Points;
                                        List<Point2d> pts2 = new List<Point2d>();
                                        foreach (var point in svgPonts2)
                                        {
                                            pts2.Add(new Point2d(point.x, point.y));
                                        }
                                        AddLightweightPolyline(layerId, pts2, -p.sheet.x + p.x, -p.sheet.y + p.y, Math.PI * (p.rotation / 180), ref context.current_all_oids);
                                    }
                                }
                            }
                        }
                    }

                    // Option 1 ends the command after drawing; drawn ids stay in current_all_oids
                    // for a later option 3.
                    return;
                }
                else if (f1.ReturnValue1 == 2)
                {
                    // Option 2 erases every entity on the output layer, passing the formatted
                    // warning text, then shows the dialog again.
                    var layerName = MyPlugin.Config2.gsnesting_layer;
                    var msg = String.Format(Properties.Resources.warn_layer_erase, layerName);
                    Utils.DrawsHelper.DeleteAllEntitiesOnLayer(layerName, msg, "GSNesting");
                }
                else if (f1.ReturnValue1 == 3)
                {
                    // Option 3 erases only entities drawn by earlier result output, tracked in
                    // current_all_oids, and clears the list so the same ids are not erased twice.
                    Utils.DrawsHelper.DeleteAllEntities(context.current_all_oids);
                    context.current_all_oids.Clear();
                }
                else
                {
                    return;
                }
            }


        }
        /// <summary>
        /// Copies each source entity into the current space, rotates it by rot about the origin
        /// around the UCS z axis, moves it by (dx, dy), sets its layer and records the new id in
        /// all_oids. Rotating before moving keeps the offset itself from being rotated.
        /// </summary>
        private void copyEnt(ObjectId layerId, List<ObjectId> ids, double dx, double dy, double rot, ref List<ObjectId> all_oids)
        {
            Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                var ms = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                foreach (ObjectId id_s in ids)
                {
                    // Null ids, as stored for parts loaded from files, are skipped.
                    if (id_s.IsNull) continue;
                    // The clone is made from the entity opened read-only; the original stays where
                    // it was.
                    var ent = ((Entity)tr.GetObject(id_s, OpenMode.ForRead)).Clone() as Entity;

                    // Appending gives the clone its ObjectId, which is recorded after the
                    // transforms.
                    ms.AppendEntity(ent);

                    var userMatrix = ed.CurrentUserCoordinateSystem;
                    var localCS = userMatrix.CoordinateSystem3d;
                    ent.TransformBy(Matrix3d.Rotation(rot, localCS.Zaxis, new Point3d(0.0, 0.0, 0.0)));

                    var p1 = new Point3d(0, 0, 0);
                    var displacement = p1.GetVectorTo(new Point3d(dx, dy, 0));
                    ent.TransformBy(Matrix3d.Displacement(displacement));

                    // With a null layer id, the clone's layer is not changed.
                    if (!layerId.IsNull) ent.LayerId = layerId;

                    tr.AddNewlyCreatedDBObject(ent, true);
                    all_oids.Add(ent.ObjectId);
                }

                // All clones of one call are committed together.
                tr.Commit();
            }
        }

        /// <summary>
        /// Reopens the nesting dialog on the last run without rebuilding Sheets, Polygons or
        /// PolygonsPar, and handles its close codes exactly as RunNesting does.
        /// </summary>
        [CommandMethod("GSNestingGroup", "GSNestingResult", CommandFlags.Modal)]
        [Obfuscation(Exclude = false, Feature = "rename")]
        public void ShowNestingResult()
        {
            Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (context.sh_items.Count < 1) { doc.Editor.WriteMessage(Properties.Resources.no_sheets); return; }
            if (context.part_items.Count < 1) { doc.Editor.WriteMessage(Properties.Resources.no_parts); return; }
            // The false argument is the only difference in how the form is created compared with
            // RunNesting.
            var f1 = new Form1(ref context, false);
            while (true)
            {
                f1.ShowDialog();
                if (f1.ReturnValue1 == 1)
                {
                    doc.Editor.WriteMessage("\n count - " + context.Polygons.Count);
                    ObjectId layerId = LayersHelper.createLayer(MyPlugin.Config2.gsnesting_layer);
                    for (int i = 0; i < context.Polygons.Count; i++)
                    {
                        var p = context.Polygons[i];
                        if (p.fitted)
                        {
                            // PolygonsPar from the last RunNesting still maps each polygon to its
                            // part; parts added since then are not in these lists.
                            var oids = context.part_items[context.PolygonsPar[i]].objectIds;
                            if (MyPlugin.Config2.copyOriginals)
                            {
                                // Same offset and rotation as in RunNesting: position measured
                                // from the sheet, rotation converted from degrees to radians.
                                copyEnt(layerId, oids, -p.sheet.x + p.x, -p.sheet.y + p.y, Math.PI * (p.rotation / 180), ref context.current_all_oids);
                            }
                            else
                            {

                                var svgPonts = p.Points;
                                List<Point2d> pts = new List<Point2d>();
                                foreach (var point in svgPonts)
                                {
                                    pts.Add(new Point2d(point.x, point.y));
                                }
                                AddLightweightPolyline(layerId, pts, -p.sheet.x + p.x, -p.sheet.y + p.y, Math.PI * (p.rotation / 180), ref context.current_all_oids);
                                if (p.children != null)
                                {
                                    foreach (var child in p.children)
                                    {
                                        var svgPonts2 = child.Points;
                                        List<Point2d> pts2 = new List<Point2d>();
                                        foreach (var point in svgPonts2)
                                        {
                                            pts2.Add(new Point2d(point.x, point.y));
                                        }
                                        AddLightweightPolyline(layerId, pts2, -p.sheet.x + p.x, -p.sheet.y + p.y, Math.PI * (p.rotation / 180), ref context.current_all_oids);
                                    }
                                }                                
                            }                            
                        }
                    }

                    return;
                }
                else if (f1.ReturnValue1 == 2)
                {
                    var layerName = MyPlugin.Config2.gsnesting_layer;
                    var msg = String.Format(Properties.Resources.warn_layer_erase, layerName);
                    Utils.DrawsHelper.DeleteAllEntitiesOnLayer(layerName, msg, "GSNesting");
                }
                else if (f1.ReturnValue1 == 3)
                {
                    Utils.DrawsHelper.DeleteAllEntities(context.current_all_oids);
                    context.current_all_oids.Clear();
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Creates a closed lightweight polyline from pts in model space, rotates it by rot about
        /// the origin around the UCS z axis, moves it by (dx, dy), sets its layer when layerId is
        /// not null and appends its id to all_oids.
        /// </summary>
        public static void AddLightweightPolyline(ObjectId layerId, List<Point2d> pts, double dx, double dy, double rot, ref List<ObjectId> all_oids)
        {
            Document doc = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                using (Polyline polyline = new Polyline())
                {
                    foreach (Point2d point2d in pts)
                        polyline.AddVertexAt(0, point2d, 0.0, 0.0, 0.0);
                    btr.AppendEntity(polyline);
                    // Closed adds the edge from the last vertex back to the first, so callers pass
                    // each point once.
                    polyline.Closed = true;

                    var userMatrix = doc.Editor.CurrentUserCoordinateSystem;
                    var localCS = userMatrix.CoordinateSystem3d;
                    // Rotation happens before the displacement, so the offset (dx, dy) is applied
                    // unrotated.
                    polyline.TransformBy(Matrix3d.Rotation(rot, localCS.Zaxis, new Point3d(0.0, 0.0, 0.0)));

                    var p1 = new Point3d(0, 0, 0);
                    var displacement = p1.GetVectorTo(new Point3d(dx, dy, 0));
                    polyline.TransformBy(Matrix3d.Displacement(displacement));

                    if (!layerId.IsNull) polyline.LayerId = layerId;

                    tr.AddNewlyCreatedDBObject(polyline, true);
                    // The new id lets option 3 of the result dialog erase this polyline later.
                    all_oids.Add(polyline.ObjectId);
                }

                // Save the new object to the database
                tr.Commit();
            }
        }

        /// <summary>
        /// Keeps the project form open in a loop. Each close code runs one add command and then
        /// asks the form to add rows, passing the count taken before the command so the form can
        /// start at the first new item; any other code ends the loop.
        /// </summary>
        [CommandMethod("GSNestingGroup", "GSNestingProject", CommandFlags.Modal)]
        public void GSNestingProject()
        {
            var frm = new Form_Project(ref this.context);
            while (true)
            {
                frm.ShowDialog();
                if (frm.ReturnValue1 == 1)
                {
                    // Close codes: 1 adds a joined sheet, 2 separate parts, 3 a joined part, 4
                    // parts from files.
                    int count = context.sh_items.Count;
                    this.AddJoinedSheet();
                    frm.AddSheetRow(count);
                }
                else if (frm.ReturnValue1 == 2)
                {
                    int count = context.part_items.Count;
                    this.AddParts();
                    frm.AddPartRow(count);
                }
                else if (frm.ReturnValue1 == 3)
                {
                    int count = context.part_items.Count;
                    this.AddJoinedPart();
                    frm.AddPartRow(count);
                }
                else if (frm.ReturnValue1 == 4)
                {
                    int count = context.part_items.Count;
                    this.AddPartFiles();
                    frm.AddPartRow(count);
                }
                else
                {
                    return;
                }
            }
        }

        [CommandMethod("GSNestingGroup", "GSNestingConfig", CommandFlags.Modal)]
        public void GSNestingConfig()
        {
            // Shows the settings form modally.
            var frm = new Form_Settings();
            frm.ShowDialog();
        }

        [CommandMethod("GSNestingGroup", "GSNestingAbout", CommandFlags.Modal)]
        public void GSNestingAbout()
        {
            // Shows the about form modally.
            var frm = new Form_About();
            frm.ShowDialog();
        }

        /// <summary>
        /// Draws a fixed three-point closed polyline at the origin with no layer, offset or
        /// rotation; the collected id is not kept.
        /// </summary>
        [CommandMethod("AddL")]
        public static void AddL()
        {
            Database db = GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;

            List<Point2d> pts = new List<Point2d>()
            {
                new Point2d(4, 2),
                new Point2d(6, 4),
                new Point2d(12, 7)
            };

            var all_oids = new List<ObjectId>();

            AddLightweightPolyline(ObjectId.Null, pts, 0, 0, 0, ref all_oids);
        }

        /// <summary>
        /// Writes the current plugin settings through SaveSettings.
        /// </summary>
        [CommandMethod("XXX")]
        public void SaveConfig()
        {
            MyPlugin.Config2.SaveSettings();
        }
    }
}

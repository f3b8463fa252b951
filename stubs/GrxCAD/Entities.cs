// Stand-in for the CAD program's .NET API (GrxCAD.DatabaseServices entities): real plane
// geometry for the entity types the plug-in turns into outlines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GrxCAD.Geometry;

namespace GrxCAD.DatabaseServices
{
    /// <summary>
    /// Plane versions of the drawing entities the plug-in reads: each curve maps a parameter range
    /// to points through GetPointAtParameter, and StartPoint, EndPoint and lengths all go through
    /// it, while Clone gives an id-less copy whose lists CopyParts duplicates.
    /// </summary>
    public enum SegmentType { Line, Arc, Coincident, Point }

    public enum Poly2dType { SimplePoly, FitCurvePoly }

    public abstract class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }
        public string Layer => ((SymbolTableRecord)LayerId.Target)?.Name ?? "0";

        public abstract void TransformBy(Matrix3d transform);

        /// <summary>An unsaved copy: it gets an id once it is appended.</summary>
        public object Clone()
        {
            var copy = (Entity)MemberwiseClone();
            copy.Id = ObjectId.Null;
            copy.database = null;
            copy.CopyParts();
            return copy;
        }

        protected virtual void CopyParts() { }
        internal virtual void AddSubObjects(Database database) { }
    }

    public abstract class Curve : Entity
    {
        public abstract double StartParam { get; }
        public abstract double EndParam { get; }
        public abstract Point3d GetPointAtParameter(double value);
        public Point3d StartPoint => GetPointAtParameter(StartParam);
        public Point3d EndPoint => GetPointAtParameter(EndParam);

        /// <summary>The length along the curve from its start, summed over short chords.</summary>
        public virtual double GetDistanceAtParameter(double value)
        {
            const int steps = 1000;
            double length = 0, step = (value - StartParam) / steps;
            var previous = StartPoint;
            for (int i = 1; i <= steps; i++)
            {
                var p = GetPointAtParameter(StartParam + i * step);
                length += previous.DistanceTo(p);
                previous = p;
            }
            return length;
        }

        // A smooth curve through the points (Catmull-Rom); parameter k is at point k.
        internal static Point3d Through(IList<Point3d> pts, bool closed, double t)
        {
            int n = pts.Count, k = Math.Min((int)Math.Floor(t), closed ? n - 1 : n - 2);
            double u = t - k;
            Point3d P(int i) => closed ? pts[((i % n) + n) % n] : pts[Math.Max(0, Math.Min(n - 1, i))];
            Point3d p0 = P(k - 1), p1 = P(k), p2 = P(k + 1), p3 = P(k + 2);
            double C(double a, double b, double c, double d) =>
                0.5 * (2 * b + (c - a) * u + (2 * a - 5 * b + 4 * c - d) * u * u + (3 * b - a - 3 * c + d) * u * u * u);
            return new Point3d(C(p0.X, p1.X, p2.X, p3.X), C(p0.Y, p1.Y, p2.Y, p3.Y), 0);
        }
    }

    public class Line : Curve
    {
        public Point3d Start { get; private set; }
        public Point3d End { get; private set; }
        public Line(Point3d start, Point3d end) { Start = start; End = end; }
        internal override string DxfName => "LINE";
        public override double StartParam => 0;
        public override double EndParam => Start.DistanceTo(End);
        public override Point3d GetPointAtParameter(double value)
        {
            double f = EndParam == 0 ? 0 : value / EndParam;
            return new Point3d(Start.X + (End.X - Start.X) * f, Start.Y + (End.Y - Start.Y) * f, 0);
        }
        public override void TransformBy(Matrix3d m) { Start = Start.TransformBy(m); End = End.TransformBy(m); }
        public override string ToString() => Start + " to " + End;
    }

    public class Circle : Curve
    {
        public Point3d Center { get; private set; }
        public double Radius { get; }
        public Circle(Point3d center, double radius) { Center = center; Radius = radius; }
        internal override string DxfName => "CIRCLE";
        public override double StartParam => 0;
        public override double EndParam => 2 * Math.PI;
        public override Point3d GetPointAtParameter(double value) =>
            new Point3d(Center.X + Radius * Math.Cos(value), Center.Y + Radius * Math.Sin(value), 0);
        /// <summary>
        /// Only the centre moves and the radius is kept, whereas the real Circle scales its radius
        /// under a scaling matrix.
        /// </summary>
        public override void TransformBy(Matrix3d m) { Center = Center.TransformBy(m); }
        public override string ToString() => "center " + Center + " radius " + Format.N(Radius);
    }

    /// <summary>An arc counter-clockwise from StartAngle to EndAngle (radians); the parameter is the angle.</summary>
    public class Arc : Curve
    {
        public Point3d Center { get; private set; }
        public double Radius { get; }
        public double StartAngle { get; private set; }
        public double EndAngle { get; private set; }
        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle;
        }
        internal override string DxfName => "ARC";
        public override double StartParam => StartAngle;
        public override double EndParam => EndAngle > StartAngle ? EndAngle : EndAngle + 2 * Math.PI;
        public override Point3d GetPointAtParameter(double value) =>
            new Point3d(Center.X + Radius * Math.Cos(value), Center.Y + Radius * Math.Sin(value), 0);
        /// <summary>
        /// The angles are only turned by the matrix's rotation, unlike the real Arc, which also
        /// follows scaling and mirroring.
        /// </summary>
        public override void TransformBy(Matrix3d m)
        {
            Center = Center.TransformBy(m);
            StartAngle += m.Angle;
            EndAngle += m.Angle;
        }
        public override string ToString() => "center " + Center + " radius " + Format.N(Radius) + " from " + StartPoint + " to " + EndPoint;
    }

    /// <summary>An ellipse; its parameter is the angle t of centre + major cos t + minor sin t.</summary>
    public class Ellipse : Curve
    {
        public Point3d Center { get; private set; }
        public Vector3d MajorAxis { get; private set; }
        public double RadiusRatio { get; }
        public Ellipse(Point3d center, Vector3d majorAxis, double radiusRatio)
        {
            Center = center; MajorAxis = majorAxis; RadiusRatio = radiusRatio;
        }
        internal override string DxfName => "ELLIPSE";
        public override double StartParam => 0;
        public override double EndParam => 2 * Math.PI;
        public override Point3d GetPointAtParameter(double value)
        {
            double c = Math.Cos(value), s = Math.Sin(value) * RadiusRatio;
            return new Point3d(Center.X + MajorAxis.X * c - MajorAxis.Y * s, Center.Y + MajorAxis.Y * c + MajorAxis.X * s, 0);
        }
        public override void TransformBy(Matrix3d m) { Center = Center.TransformBy(m); MajorAxis = MajorAxis.TransformBy(m); }
        public override string ToString() =>
            "center " + Center + " major axis " + Format.Xy(MajorAxis.X, MajorAxis.Y) + " ratio " + Format.N(RadiusRatio);
    }

    /// <summary>A plain smooth curve through its fit points.</summary>
    public class Spline : Curve
    {
        private List<Point3d> points;
        /// <summary>
        /// The curve is a Catmull-Rom curve through the fit points with parameter k at point k,
        /// unlike the real Spline, a NURBS curve whose parameters come from its knots.
        /// </summary>
        public Spline(IEnumerable<Point3d> fitPoints) { points = fitPoints.ToList(); }
        internal override string DxfName => "SPLINE";
        public override double StartParam => 0;
        public override double EndParam => points.Count - 1;
        public override Point3d GetPointAtParameter(double value) => Through(points, false, value);
        public override void TransformBy(Matrix3d m) { points = points.Select(p => p.TransformBy(m)).ToList(); }
        protected override void CopyParts() { points = points.ToList(); }
        public override string ToString() => "through " + string.Join(" ", points);
    }

    /// <summary>A lightweight polyline: vertices with the bulge of the segment that starts at each.</summary>
    public class Polyline : Curve
    {
        private List<Point2d> vertices = new List<Point2d>();
        private List<double> bulges = new List<double>();

        public bool Closed { get; set; }
        public int NumberOfVertices => vertices.Count;
        public bool HasBulges => bulges.Any(b => b != 0);
        internal override string DxfName => "LWPOLYLINE";

        /// <summary>
        /// startWidth and endWidth are ignored here, while the real Polyline stores them for each
        /// vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            vertices.Insert(index, pt);
            bulges.Insert(index, bulge);
        }

        public Point2d GetPoint2dAt(int index) => vertices[index];
        public double GetBulgeAt(int index) => bulges[index];

        public SegmentType GetSegmentType(int index)
        {
            if (!Closed && index == vertices.Count - 1) return SegmentType.Point;
            var a = vertices[index];
            var b = vertices[(index + 1) % vertices.Count];
            if (a.X == b.X && a.Y == b.Y) return SegmentType.Coincident;
            return bulges[index] == 0 ? SegmentType.Line : SegmentType.Arc;
        }

        /// <summary>The arc from vertex index to the next: its sweep is 4 atan(bulge).</summary>
        public CircularArc3d GetArcSegmentAt(int index)
        {
            var a = vertices[index];
            var b = vertices[(index + 1) % vertices.Count];
            double bulge = bulges[index], dx = b.X - a.X, dy = b.Y - a.Y;
            double chord = Math.Sqrt(dx * dx + dy * dy), sweep = 4 * Math.Atan(bulge);
            double offset = (1 - bulge * bulge) / (4 * bulge);
            var center = new Point3d((a.X + b.X) / 2 - dy * offset, (a.Y + b.Y) / 2 + dx * offset, 0);
            double radius = chord * (1 + bulge * bulge) / (4 * Math.Abs(bulge));
            return new CircularArc3d(center, radius, Math.Atan2(a.Y - center.Y, a.X - center.X), sweep);
        }

        public override double StartParam => 0;
        public override double EndParam => Closed ? vertices.Count : vertices.Count - 1;

        public override Point3d GetPointAtParameter(double value)
        {
            int i = Math.Min((int)Math.Floor(value), (int)EndParam - 1);
            double f = value - i;
            if (bulges[i] != 0) return GetArcSegmentAt(i).PointAt(f);
            var a = vertices[i];
            var b = vertices[(i + 1) % vertices.Count];
            return new Point3d(a.X + (b.X - a.X) * f, a.Y + (b.Y - a.Y) * f, 0);
        }

        public override void TransformBy(Matrix3d m)
        {
            vertices = vertices.Select(v => new Point3d(v.X, v.Y, 0).TransformBy(m)).Select(p => new Point2d(p.X, p.Y)).ToList();
        }

        protected override void CopyParts() { vertices = vertices.ToList(); bulges = bulges.ToList(); }

        public override string ToString() =>
            (Closed ? "closed " : "open ") + string.Join(" ", vertices.Select((v, i) => bulges[i] == 0 ? v.ToString() : v + "," + Format.N(bulges[i])));
    }

    /// <summary>A vertex of an old-style polyline, a database object of its own.</summary>
    public class Vertex2d : Entity
    {
        public Point3d Position { get; private set; }
        public Vertex2d(Point3d position) { Position = position; }
        internal override string DxfName => "VERTEX";
        public override void TransformBy(Matrix3d m) { Position = Position.TransformBy(m); }
    }

    /// <summary>
    /// An old-style polyline; enumerating it gives its vertex ids. A fit-curve one runs smoothly
    /// through its vertices, a simple one straight from vertex to vertex.
    /// </summary>
    public class Polyline2d : Curve, IEnumerable
    {
        private List<Vertex2d> vertices;
        public Poly2dType PolyType { get; }
        public bool Closed { get; }

        public Polyline2d(Poly2dType type, IEnumerable<Point3d> points, bool closed)
        {
            PolyType = type;
            Closed = closed;
            vertices = points.Select(p => new Vertex2d(p)).ToList();
        }

        internal override string DxfName => "POLYLINE";
        private List<Point3d> Points => vertices.Select(v => v.Position).ToList();
        public override double StartParam => 0;
        public override double EndParam => Closed ? vertices.Count : vertices.Count - 1;

        public override Point3d GetPointAtParameter(double value)
        {
            // A fit-curve polyline is drawn here as a Catmull-Rom curve through the stored
            // vertices, unlike the real one, whose fitted curve is built from arcs between
            // vertices.
            if (PolyType != Poly2dType.SimplePoly) return Through(Points, Closed, value);
            int i = Math.Min((int)Math.Floor(value), (int)EndParam - 1);
            Point3d a = vertices[i].Position, b = vertices[(i + 1) % vertices.Count].Position;
            double f = value - i;
            return new Point3d(a.X + (b.X - a.X) * f, a.Y + (b.Y - a.Y) * f, 0);
        }

        public double Length => GetDistanceAtParameter(EndParam);

        public override void TransformBy(Matrix3d m) { vertices.ForEach(v => v.TransformBy(m)); }

        protected override void CopyParts() { vertices = vertices.Select(v => new Vertex2d(v.Position)).ToList(); }

        internal override void AddSubObjects(Database database) { vertices.ForEach(v => database.Add(v)); }

        public IEnumerator GetEnumerator() => vertices.Select(v => v.Id).ToList().GetEnumerator();

        public override string ToString() =>
            PolyType + (Closed ? " closed " : " open ") + string.Join(" ", Points);
    }
}

// Stand-in for the CAD program's .NET API (GrxCAD.Geometry): plane geometry, which is all that
// the plug-in's outlines need.
using System;
using System.Globalization;

namespace GrxCAD.Geometry
{
    /// <summary>
    /// Plane points, vectors and motions: a Matrix3d holds only a 2×3 plane map, so every
    /// TransformBy keeps Z.
    /// </summary>
    public struct Point2d
    {
        public double X { get; }
        public double Y { get; }
        public Point2d(double x, double y) { X = x; Y = y; }
        public override string ToString() => Format.Xy(X, Y);
    }

    public struct Point3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d GetVectorTo(Point3d p) => new Vector3d(p.X - X, p.Y - Y, p.Z - Z);
        public Point3d TransformBy(Matrix3d m) => new Point3d(m.A * X + m.B * Y + m.Tx, m.C * X + m.D * Y + m.Ty, Z);
        /// <summary>
        /// Z is ignored, unlike the real DistanceTo, which measures in space.
        /// </summary>
        public double DistanceTo(Point3d p) => Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y));
        public override string ToString() => Format.Xy(X, Y);
    }

    public struct Vector3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public Vector3d TransformBy(Matrix3d m) => new Vector3d(m.A * X + m.B * Y, m.C * X + m.D * Y, Z);
    }

    public struct CoordinateSystem3d
    {
        /// <summary>
        /// Always the Z axis whatever the matrix, unlike the real API, which gives the matrix's own
        /// transformed axis.
        /// </summary>
        public Vector3d Zaxis => Vector3d.ZAxis;
    }

    /// <summary>
    /// A plane motion: x' = A x + B y + Tx, y' = C x + D y + Ty. Rotations are about an axis
    /// along Z (a negative Z turns the other way).
    /// </summary>
    public struct Matrix3d
    {
        internal double A, B, C, D, Tx, Ty;

        public static Matrix3d Identity => new Matrix3d { A = 1, D = 1 };

        public CoordinateSystem3d CoordinateSystem3d => new CoordinateSystem3d();

        internal double Angle => Math.Atan2(C, A);

        public static Matrix3d Displacement(Vector3d v) => new Matrix3d { A = 1, D = 1, Tx = v.X, Ty = v.Y };

        /// <summary>
        /// Only the sign of the axis's Z is used, so the turn is always about a line parallel to Z,
        /// unlike the real Rotation, which turns about any axis.
        /// </summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            if (axis.Z < 0) angle = -angle;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return new Matrix3d
            {
                A = cos, B = -sin, C = sin, D = cos,
                Tx = center.X - (cos * center.X - sin * center.Y),
                Ty = center.Y - (sin * center.X + cos * center.Y)
            };
        }
    }

    public struct Interval
    {
        public double LowerBound { get; }
        public double UpperBound { get; }
        public Interval(double lower, double upper) { LowerBound = lower; UpperBound = upper; }
    }

    public class PointOnCurve3d
    {
        public Point3d Point { get; }
        public PointOnCurve3d(Point3d point) { Point = point; }
    }

    /// <summary>An arc; its parameter is the angle swept from its start, in radians.</summary>
    public class CircularArc3d
    {
        public Point3d Center { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        // Signed: positive counter-clockwise.
        public double Sweep { get; }

        public CircularArc3d(Point3d center, double radius, double startAngle, double sweep)
        {
            Center = center; Radius = radius; StartAngle = startAngle; Sweep = sweep;
        }

        public Interval GetInterval() => new Interval(0, Math.Abs(Sweep));

        public double GetLength(double fromParameter, double toParameter, double tolerance) => Radius * Math.Abs(toParameter - fromParameter);

        public Point3d PointAt(double fraction)
        {
            double a = StartAngle + Sweep * fraction;
            return new Point3d(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a), 0);
        }

        /// <summary>numSample points spread evenly from the start to the end, both included.</summary>
        public PointOnCurve3d[] GetSamplePoints(int numSample)
        {
            int n = Math.Max(numSample, 2);
            var points = new PointOnCurve3d[n];
            for (int i = 0; i < n; i++)
                points[i] = new PointOnCurve3d(PointAt((double)i / (n - 1)));
            return points;
        }
    }

    internal static class Format
    {
        internal static string N(double v) => (Math.Round(v, 3) + 0.0).ToString("0.###", CultureInfo.InvariantCulture);
        internal static string Xy(double x, double y) => N(x) + "," + N(y);
    }
}

// Stand-in for the outside nesting library (DeepNestLib): polygons, sheets, contours and geometry helpers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DeepNestLib
{
    public class SvgPoint
    {
        public double x, y;

        public SvgPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class NoFitPolygon
    {
        public SvgPoint[] Points = new SvgPoint[0];
        public double x, y;
        public float rotation;
        public int? source;
        public int id;
        public List<NoFitPolygon> children = new List<NoFitPolygon>();
        public bool fitted;
        public NoFitPolygon sheet;
        public int Z;

        public void AddPoint(SvgPoint p)
        {
            Points = (Points ?? new SvgPoint[0]).Concat(new[] { p }).ToArray();
        }
    }

    public class Sheet : NoFitPolygon
    {
        public double Width, Height;
        public double WidthCalculated => GeometryUtil.getPolygonBounds(this).width;
        public double HeightCalculated => GeometryUtil.getPolygonBounds(this).height;
    }

    public class RectangleSheet : Sheet
    {
        public string Name;

        public void Rebuild()
        {
            Points = new[] { new SvgPoint(0, 0), new SvgPoint(Width, 0), new SvgPoint(Width, Height), new SvgPoint(0, Height) };
        }
    }

    public class PolygonBounds
    {
        public double x, y, width, height;
    }

    public static class GeometryUtil
    {
        public static PolygonBounds getPolygonBounds(NoFitPolygon p) => Bounds(p.Points, 0);

        // Extent of the points turned counter-clockwise about the origin by angle degrees.
        internal static PolygonBounds Bounds(SvgPoint[] pts, double angle)
        {
            if (pts == null || pts.Length == 0) return new PolygonBounds();
            double a = angle * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var p in pts)
            {
                double x = p.x * c - p.y * s, y = p.x * s + p.y * c;
                minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
            }
            return new PolygonBounds { x = minX, y = minY, width = maxX - minX, height = maxY - minY };
        }

        // Shoelace formula; positive for counter-clockwise outlines.
        public static double polygonArea(NoFitPolygon p)
        {
            var pts = p.Points;
            if (pts == null) return 0;
            double a = 0;
            for (int i = 0, j = pts.Length - 1; i < pts.Length; j = i++)
                a += pts[j].x * pts[i].y - pts[i].x * pts[j].y;
            return a / 2;
        }
    }

    public static class Background
    {
        public static bool UseExternalDll;
        public static Action<float> displayProgress;

        public static NoFitPolygon clone(NoFitPolygon p)
        {
            return new NoFitPolygon
            {
                Points = p.Points?.Select(q => new SvgPoint(q.x, q.y)).ToArray(),
                children = p.children?.Select(clone).ToList(),
                source = p.source,
                id = p.id
            };
        }
    }

    public class LineElement
    {
        public PointF Start, End;
    }

    public class LocalContour
    {
        public List<PointF> Points = new List<PointF>();

        // Perimeter of the closed outline (the last point joins the first).
        public double Len
        {
            get
            {
                double len = 0;
                for (int i = 0; i < Points.Count; i++)
                    len += Points[i].DistTo(Points[(i + 1) % Points.Count]);
                return len;
            }
        }
    }

    public class RawDetail
    {
        public List<LocalContour> Outers = new List<LocalContour>();
        public string Name;

        // The loop with the largest absolute area is the outline; every other loop becomes a hole.
        public NoFitPolygon ToNfp()
        {
            var loops = Outers.Select(c => new NoFitPolygon { Points = c.Points.Select(q => new SvgPoint(q.X, q.Y)).ToArray() }).ToList();
            var res = new NoFitPolygon();
            if (loops.Count == 0)
                return res;
            var outer = loops.OrderByDescending(l => Math.Abs(GeometryUtil.polygonArea(l))).First();
            res.Points = outer.Points;
            res.children = loops.Where(l => l != outer).ToList();
            return res;
        }

        public RectangleF BoundingBox()
        {
            var pts = Outers.SelectMany(c => c.Points).ToList();
            if (pts.Count == 0)
                return RectangleF.Empty;
            float minX = pts.Min(q => q.X), minY = pts.Min(q => q.Y);
            return new RectangleF(minX, minY, pts.Max(q => q.X) - minX, pts.Max(q => q.Y) - minY);
        }
    }

    public static class PointExtensions
    {
        public static double DistTo(this PointF a, PointF b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}

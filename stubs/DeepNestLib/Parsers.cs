// Stand-in for the outside nesting library (DeepNestLib): DXF and SVG readers and the joining of edges into loops.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static DeepNestLib.DxfParser;

namespace DeepNestLib
{
    public static class DxfParser
    {
        public static double ClosingThreshold = 0.1;
        public static double RemoveThreshold = 0.01;

        // Follows edges end to end from a start edge; keeps only chains that come back to their start.
        public static LocalContour[] ConnectElements(LineElement[] elems)
        {
            var rest = elems.ToList();
            var loops = new List<LocalContour>();
            while (rest.Count > 0)
            {
                var pts = new List<PointF> { rest[0].Start, rest[0].End };
                rest.RemoveAt(0);
                while (true)
                {
                    var end = pts[pts.Count - 1];
                    if (pts.Count > 2 && end.DistTo(pts[0]) <= ClosingThreshold)
                    {
                        pts.RemoveAt(pts.Count - 1);
                        loops.Add(new LocalContour { Points = pts });
                        break;
                    }
                    // Nearest edge end within the threshold; an edge met at its far end is turned round.
                    int best = -1;
                    bool flip = false;
                    double bestD = ClosingThreshold;
                    for (int i = 0; i < rest.Count; i++)
                    {
                        double ds = end.DistTo(rest[i].Start), de = end.DistTo(rest[i].End);
                        if (ds <= bestD) { best = i; flip = false; bestD = ds; }
                        if (de <= bestD) { best = i; flip = true; bestD = de; }
                    }
                    if (best < 0) break;
                    pts.Add(flip ? rest[best].Start : rest[best].End);
                    rest.RemoveAt(best);
                }
            }
            return loops.ToArray();
        }

        /// <summary>
        /// Reads only ASCII DXF, as code and value line pairs, and keeps only LINE, ARC, CIRCLE and
        /// LWPOLYLINE entities. POLYLINE, SPLINE, ELLIPSE and INSERT entities give no edges in this
        /// stub.
        /// </summary>
        public static RawDetail LoadDxf(string path)
        {
            // Group code / value line pairs; each code 0 inside the ENTITIES section starts an entity.
            var lines = File.ReadAllLines(path);
            var ents = new List<List<(int c, string v)>>();
            bool inside = false;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                int code = int.Parse(lines[i].Trim());
                string val = lines[i + 1].Trim();
                if (code == 2 && val == "ENTITIES") inside = true;
                else if (code == 0 && val == "ENDSEC") inside = false;
                else if (inside && code == 0) ents.Add(new List<(int, string)>());
                if (inside && ents.Count > 0) ents[ents.Count - 1].Add((code, val));
            }
            var edges = new List<LineElement>();
            foreach (var e in ents)
            {
                Func<int, double> num = c => e.Where(kv => kv.c == c).Select(kv => Num(kv.v)).FirstOrDefault();
                string type = e[0].v;
                if (type == "LINE")
                    edges.Add(new LineElement { Start = P(num(10), num(20)), End = P(num(11), num(21)) });
                else if (type == "ARC")
                    AddArc(edges, num(10), num(20), num(40), num(50), ((num(51) - num(50)) % 360 + 360) % 360);
                else if (type == "CIRCLE")
                    AddArc(edges, num(10), num(20), num(40), 0, 360);
                else if (type == "LWPOLYLINE")
                    AddLwPolyline(edges, e);
            }
            return Join(edges, path);
        }

        private static void AddLwPolyline(List<LineElement> edges, List<(int c, string v)> e)
        {
            var v = new List<double[]>(); // x, y, bulge of the segment that starts there
            bool closed = false;
            foreach (var kv in e)
            {
                if (kv.c == 70) closed = ((int)Num(kv.v) & 1) == 1;
                else if (kv.c == 10) v.Add(new[] { Num(kv.v), 0, 0 });
                else if (kv.c == 20 && v.Count > 0) v[v.Count - 1][1] = Num(kv.v);
                else if (kv.c == 42 && v.Count > 0) v[v.Count - 1][2] = Num(kv.v);
            }
            for (int i = 0; i < (closed ? v.Count : v.Count - 1); i++)
            {
                double[] p = v[i], q = v[(i + 1) % v.Count];
                double dx = q[0] - p[0], dy = q[1] - p[1], chord = Math.Sqrt(dx * dx + dy * dy);
                if (p[2] == 0 || chord == 0)
                {
                    edges.Add(new LineElement { Start = P(p[0], p[1]), End = P(q[0], q[1]) });
                    continue;
                }
                // Bulge = tan(sweep / 4); the centre lies off the chord's middle along its left normal.
                double sweep = 4 * Math.Atan(p[2]), off = chord / 2 / Math.Tan(sweep / 2);
                double cx = (p[0] + q[0]) / 2 - dy / chord * off, cy = (p[1] + q[1]) / 2 + dx / chord * off;
                double r = Math.Sqrt((p[0] - cx) * (p[0] - cx) + (p[1] - cy) * (p[1] - cy));
                AddArc(edges, cx, cy, r, Math.Atan2(p[1] - cy, p[0] - cx) * 180 / Math.PI, sweep * 180 / Math.PI);
            }
        }

        // Samples an arc from start over sweep degrees (negative = clockwise) every numapprox degrees.
        internal static void AddArc(List<LineElement> edges, double cx, double cy, double r, double start, double sweep)
        {
            if (sweep == 0) sweep = 360;
            int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweep) / SvgNest.Config.numapprox));
            for (int i = 0; i < n; i++)
            {
                double a = (start + sweep * i / n) * Math.PI / 180, b = (start + sweep * (i + 1) / n) * Math.PI / 180;
                edges.Add(new LineElement { Start = P(cx + r * Math.Cos(a), cy + r * Math.Sin(a)), End = P(cx + r * Math.Cos(b), cy + r * Math.Sin(b)) });
            }
        }

        internal static RawDetail Join(List<LineElement> edges, string path)
        {
            var detail = new RawDetail { Name = Path.GetFileName(path) };
            detail.Outers.AddRange(ConnectElements(edges.Where(z => z.Start.DistTo(z.End) > RemoveThreshold).ToArray()));
            return detail;
        }

        internal static PointF P(double x, double y) => new PointF((float)x, (float)y);

        internal static double Num(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static class SvgParser
    {
        /// <summary>
        /// Reads only polygon, polyline, rect, circle and path elements. SVG's transform attribute,
        /// rect corner radii, and ellipse and line elements are not read, so a shape under a
        /// transform comes out untransformed here.
        /// </summary>
        public static RawDetail LoadSvg(string path)
        {
            var edges = new List<LineElement>();
            foreach (var el in XDocument.Load(path).Descendants())
            {
                Func<string, double> attr = n => el.Attributes().Where(a => a.Name.LocalName == n).Select(a => Num(a.Value)).FirstOrDefault();
                string name = el.Name.LocalName;
                var pts = new List<PointF>();
                if (name == "polygon" || name == "polyline")
                {
                    var nums = Tokens((string)el.Attribute("points") ?? "").Select(Num).ToList();
                    for (int i = 0; i + 1 < nums.Count; i += 2)
                        pts.Add(P(nums[i], nums[i + 1]));
                    if (name == "polygon" && pts.Count > 0) pts.Add(pts[0]);
                }
                else if (name == "rect")
                {
                    double x = attr("x"), y = attr("y"), w = attr("width"), h = attr("height");
                    pts.AddRange(new[] { P(x, y), P(x + w, y), P(x + w, y + h), P(x, y + h), P(x, y) });
                }
                else if (name == "circle")
                    AddArc(edges, attr("cx"), attr("cy"), attr("r"), 0, 360);
                else if (name == "path")
                    AddPath(edges, (string)el.Attribute("d") ?? "");
                for (int i = 1; i < pts.Count; i++)
                    edges.Add(new LineElement { Start = pts[i - 1], End = pts[i] });
            }
            return Join(edges, path);
        }

        private static List<string> Tokens(string s)
        {
            return Regex.Matches(s, @"[A-Za-z]|[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?").Cast<Match>().Select(m => m.Value).ToList();
        }

        // M, L, H, V, Z commands; lower case is relative. Extra pairs after M are lines. Stops at any other command.
        private static void AddPath(List<LineElement> edges, string d)
        {
            var tok = Tokens(d);
            char cmd = 'M';
            double cx = 0, cy = 0, sx = 0, sy = 0;
            Func<int, bool> isNum = k => k < tok.Count && !char.IsLetter(tok[k][0]);
            for (int i = 0; i < tok.Count;)
            {
                bool letter = !isNum(i);
                if (letter)
                    cmd = tok[i++][0];
                char up = char.ToUpper(cmd);
                double ox = char.IsLower(cmd) ? cx : 0, oy = char.IsLower(cmd) ? cy : 0, nx = cx, ny = cy;
                if (up == 'Z' && letter)
                    (nx, ny) = (sx, sy);
                else if (up == 'H' && isNum(i))
                    nx = ox + Num(tok[i++]);
                else if (up == 'V' && isNum(i))
                    ny = oy + Num(tok[i++]);
                else if ((up == 'M' || up == 'L') && isNum(i) && isNum(i + 1))
                {
                    nx = ox + Num(tok[i++]);
                    ny = oy + Num(tok[i++]);
                }
                else
                    return;
                if (up == 'M')
                {
                    (sx, sy) = (nx, ny);
                    cmd = char.IsLower(cmd) ? 'l' : 'L';
                }
                else
                    edges.Add(new LineElement { Start = P(cx, cy), End = P(nx, ny) });
                (cx, cy) = (nx, ny);
            }
        }
    }
}

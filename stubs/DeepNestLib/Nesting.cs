// Stand-in for the outside nesting library (DeepNestLib): settings, results and a plain bounding-box packer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeepNestLib
{
    public enum PlacementTypeEnum { GRAVITY, BOX, SQUARE }

    /// <summary>
    /// This stub's packer reads only rotations, mutationRate, populationSize, spacing and
    /// sheetSpacing. Here placementType, useHoles, exploreConcave, curveTolerance and clipperScale
    /// have no effect, whereas DeepNestLib uses them when it computes and places no-fit polygons.
    /// </summary>
    public class SvgNestConfig
    {
        public PlacementTypeEnum placementType = PlacementTypeEnum.BOX;
        public double scale = 1, clipperScale = 10000000, curveTolerance = 0.72, timeRatio = 0.5;
        public int mutationRate = 10, populationSize = 10, rotations = 4;
        public float spacing, sheetSpacing;
        public bool exploreConcave, useHoles, mergeLines, simplify, clipByHull, clipByRects = true;
        // Curve sampling: degrees per step on arcs, length per segment on splines, most segments.
        public double numapprox = 5, approxlen = 5;
        public int approxmaxseg = 100;
    }

    public class SvgNest
    {
        public static SvgNestConfig Config = new SvgNestConfig();
        public List<SheetPlacement> nests = new List<SheetPlacement>();
    }

    public class SheetPlacement
    {
        public double? fitness;
        public List<List<SheetPlacementItem>> placements = new List<List<SheetPlacementItem>>();
    }

    public class SheetPlacementItem
    {
        public int sheetId;
        public List<PlacementItem> sheetplacements = new List<PlacementItem>();
    }

    public class PlacementItem
    {
        public int id;
        public double x, y;
        public double rotation;
    }

    public class NestingContext
    {
        public List<NoFitPolygon> Polygons { get; } = new List<NoFitPolygon>();
        public List<NoFitPolygon> Sheets { get; } = new List<NoFitPolygon>();
        public SvgNest Nest;
        public int PlacedPartsCount { get; set; }
        public double MaterialUtilization { get; set; }

        // Outlines taken by StartNest (ids = indexes), so the packer never reads fields other threads change.
        private SvgPoint[][] parts = new SvgPoint[0][], sheets = new SvgPoint[0][];
        private List<Candidate> population = new List<Candidate>();
        private readonly Random rnd = new Random();

        private class Candidate { public SheetPlacement Result; public int[] Order, Rot; }

        public int GetNextSheetSource()
        {
            return Sheets.Where(s => s.source.HasValue).Select(s => s.source.Value).DefaultIfEmpty(-1).Max() + 1;
        }

        public void ReorderSheets()
        {
            var sorted = Sheets.OrderByDescending(s => Math.Abs(GeometryUtil.polygonArea(s))).ToList();
            Sheets.Clear();
            Sheets.AddRange(sorted);
        }

        public void StartNest()
        {
            for (int i = 0; i < Sheets.Count; i++) Sheets[i].id = i;
            for (int i = 0; i < Polygons.Count; i++) Polygons[i].id = i;
            sheets = Sheets.Select(s => s.Points ?? new SvgPoint[0]).ToArray();
            parts = Polygons.Select(p => p.Points ?? new SvgPoint[0]).ToArray();
            population = new List<Candidate>();
            Nest = new SvgNest();
        }

        // One candidate per call: largest parts first the first time, then a mutation of the best so far.
        public void NestIterate()
        {
            var cfg = SvgNest.Config;
            int n = parts.Length, rots = Math.Max(1, cfg.rotations);
            var c = new Candidate();
            if (population.Count == 0)
            {
                c.Order = Enumerable.Range(0, n).OrderByDescending(i => Math.Abs(GeometryUtil.polygonArea(new NoFitPolygon { Points = parts[i] }))).ToArray();
                c.Rot = new int[n];
            }
            else
            {
                c.Order = (int[])population[0].Order.Clone();
                c.Rot = (int[])population[0].Rot.Clone();
                for (int i = 0; i < n; i++)
                {
                    if (i + 1 < n && rnd.Next(100) < cfg.mutationRate)
                        (c.Order[i], c.Order[i + 1]) = (c.Order[i + 1], c.Order[i]);
                    if (rnd.Next(100) < cfg.mutationRate)
                        c.Rot[i] = rnd.Next(rots);
                }
            }
            c.Result = Pack(c.Order, c.Rot, rots, cfg);
            population = population.Concat(new[] { c }).OrderBy(z => z.Result.fitness.Value).Take(Math.Max(1, cfg.populationSize)).ToList();
            Nest.nests = population.Select(z => z.Result).ToList();
        }

        /// <summary>
        /// Places each part's bounding box, turned to the chosen angle, inside the sheet's bounding
        /// box by a bottom-left search. Holes, concave notches and non-rectangular sheet outlines
        /// are therefore never used. DeepNestLib instead places the outlines themselves against
        /// no-fit polygons.
        /// </summary>
        private SheetPlacement Pack(int[] order, int[] rot, int rots, SvgNestConfig cfg)
        {
            double sp = cfg.spacing, ss = cfg.sheetSpacing;
            var sheetBox = sheets.Select(s => GeometryUtil.Bounds(s, 0)).ToArray();
            var placed = sheets.Select(s => new List<PolygonBounds>()).ToArray();
            var items = sheets.Select((z, i) => new SheetPlacementItem { sheetId = i }).ToArray();
            var progress = Background.displayProgress;
            int unplaced = 0;
            for (int k = 0; k < order.Length; k++)
            {
                int p = order[k];
                bool done = false;
                // First sheet (in list order) where it fits; the part's own angle first, then the others.
                // A part without an outline (an entity that gave no loop) fits nowhere.
                for (int s = 0; s < sheets.Length && !done && parts[p].Length >= 3; s++)
                {
                    var sb = sheetBox[s];
                    for (int r = 0; r < rots && !done; r++)
                    {
                        double angle = (rot[p] + r) % rots * 360.0 / rots;
                        var e = GeometryUtil.Bounds(parts[p], angle);
                        var at = FindSpot(placed[s], e.width, e.height, sb.x + ss, sb.y + ss, sb.x + sb.width - ss, sb.y + sb.height - ss, sp);
                        if (at == null) continue;
                        placed[s].Add(at);
                        items[s].sheetplacements.Add(new PlacementItem { id = p, x = at.x - e.x, y = at.y - e.y, rotation = angle });
                        done = true;
                    }
                }
                if (!done) unplaced++;
                progress?.Invoke((float)(k + 1) / order.Length);
            }
            // Fewer unplaced parts first, then fewer sheets, then less of the last sheet's extent used.
            double fitness = unplaced * 1e6;
            int last = Array.FindLastIndex(items, it => it.sheetplacements.Count > 0);
            if (last >= 0)
            {
                var sb = sheetBox[last];
                double w = placed[last].Max(b => b.x + b.width) - sb.x, h = placed[last].Max(b => b.y + b.height) - sb.y;
                fitness += items.Count(it => it.sheetplacements.Count > 0) + (sb.width * sb.height > 0 ? w * h / (sb.width * sb.height) : 0);
            }
            var res = new SheetPlacement { fitness = fitness };
            res.placements.Add(items.Where(it => it.sheetplacements.Count > 0).ToList());
            return res;
        }

        // Bottom-left search: candidate corners come from the sheet edge and the right/top edges of placed boxes.
        private static PolygonBounds FindSpot(List<PolygonBounds> placed, double w, double h, double x0, double y0, double x1, double y1, double sp)
        {
            const double eps = 1e-9;
            var xs = new[] { x0 }.Concat(placed.Select(b => b.x + b.width + sp)).OrderBy(v => v).ToList();
            var ys = new[] { y0 }.Concat(placed.Select(b => b.y + b.height + sp)).OrderBy(v => v).ToList();
            foreach (var y in ys)
            {
                if (y + h > y1 + eps) break;
                // Only boxes in this row matter; x values inside a box that was hit are skipped.
                var row = placed.Where(b => y < b.y + b.height + sp - eps && b.y < y + h + sp - eps).ToList();
                double skip = double.MinValue;
                foreach (var x in xs)
                {
                    if (x < skip) continue;
                    if (x + w > x1 + eps) break;
                    var hit = row.FirstOrDefault(b => x < b.x + b.width + sp - eps && b.x < x + w + sp - eps);
                    if (hit == null) return new PolygonBounds { x = x, y = y, width = w, height = h };
                    skip = hit.x + hit.width + sp - eps;
                }
            }
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DeepNestLib;
using GrxCAD.DatabaseServices;

namespace NestingApp
{
    /// <summary>
    /// A registered sheet and the drawing entities it came from.
    /// </summary>
    public class SheetItem
    {
        public Sheet item;
        public List<ObjectId> objectIds;
    }

    /// <summary>
    /// A registered part: its outline with holes, the entities it came from (a null id for a part
    /// read from a file), how many copies to nest and its name.
    /// </summary>
    public class PartItem
    {
        public NoFitPolygon item;
        public List<ObjectId> objectIds;
        public int qnt;
        public string name;
    }

    /// <summary>
    /// The plug-in's nesting state: the registered sheets and parts, which part each nested
    /// polygon stands for, and the figures of the candidate last applied.
    /// </summary>
    public class NestingContext2 : NestingContext
    {
        public List<SheetItem> sh_items = new List<SheetItem>();
        public List<PartItem> part_items = new List<PartItem>();
        // For each entry of Polygons, the index of its part item.
        public List<int> PolygonsPar = new List<int>();
        // The ids of what the last Apply drew, for Erase previous.
        public List<ObjectId> current_all_oids = new List<ObjectId>();

        public double totalSheetsArea2;
        public double placedPartsArea;
        public double placedPartsPerimeter;
        public int emptySheetsCount;

        public void AddSheet(Sheet sheet, List<ObjectId> oids)
        {
            sh_items.Add(new SheetItem { item = sheet, objectIds = oids });
        }

        public void AddPart(RawDetail detail, List<ObjectId> oids, int quantity, string name)
        {
            part_items.Add(new PartItem { item = detail.ToNfp(), objectIds = oids, qnt = quantity, name = name });
        }

        /// <summary>
        /// Applies one candidate to Polygons: a placed polygon sits at its sheet's position plus
        /// the placement, the others are marked not fitted. Areas count only sheets that hold a
        /// part.
        /// </summary>
        public void AssignPlacement2(SheetPlacement placement)
        {
            foreach (var p in Polygons)
                p.fitted = false;
            totalSheetsArea2 = 0;
            placedPartsArea = 0;
            placedPartsPerimeter = 0;
            int placed = 0, usedSheets = 0;
            foreach (var sheetItem in placement.placements.First())
            {
                var sheet = Sheets.First(z => z.id == sheetItem.sheetId);
                if (sheetItem.sheetplacements.Count > 0)
                {
                    usedSheets++;
                    totalSheetsArea2 += Math.Abs(GeometryUtil.polygonArea(sheet));
                }
                foreach (var pi in sheetItem.sheetplacements)
                {
                    var p = Polygons.First(z => z.id == pi.id);
                    p.fitted = true;
                    p.sheet = sheet;
                    p.rotation = (float)pi.rotation;
                    p.x = sheet.x + pi.x;
                    p.y = sheet.y + pi.y;
                    placed++;
                    placedPartsArea += Math.Abs(GeometryUtil.polygonArea(p));
                    placedPartsPerimeter += new[] { p }.Concat(p.children ?? new List<NoFitPolygon>())
                        .Sum(c => new LocalContour { Points = c.Points.Select(q => new PointF((float)q.x, (float)q.y)).ToList() }.Len);
                }
            }
            PlacedPartsCount = placed;
            MaterialUtilization = totalSheetsArea2 > 0 ? placedPartsArea / totalSheetsArea2 : 0;
            emptySheetsCount = Sheets.Count - usedSheets;
        }
    }
}

/*
 * Checks how the registration commands turn drawn entities and picked files into sheets and parts.
 * Each test types entities, selects them by handle with a command, and reads sh_items or
 * part_items from the context. Sizes are compared after rounding, so approximated curves still
 * give whole numbers.
 */
using System.IO;
using System.Linq;
using DeepNestLib;
using GrxCAD.DatabaseServices;
using Xunit;

namespace NestingApp.Tests
{
    public class RegisterTests
    {
        private static (double, double) Size(NoFitPolygon p)
        {
            var b = GeometryUtil.getPolygonBounds(p);
            return (System.Math.Round(b.width), System.Math.Round(b.height));
        }

        [Fact]
        public void GSNestingSheet_adds_each_closed_outline_and_refuses_a_registered_one()
        {
            // Exactly one message box must appear and be answered OK, or Run fails on a leftover
            // step or a stuck dialog.
            Session.Answer("OK");
            Session.Run(Session.Rect(0, 0, 1000, 500), "CIRCLE", "2000,0", "100", "LINE", "0,600", "500,600", "GSNestingSheet", "6 7 8", "GSNestingSheet", "7");
            var sheets = Session.Commands2.context.sh_items;
            Assert.Equal(new[] { (1000.0, 500.0), (200.0, 200.0) }, sheets.Select(s => (System.Math.Round(s.item.Width), System.Math.Round(s.item.Height))));
            Assert.Equal(7, sheets[1].objectIds.Single().Handle);
        }

        [Fact]
        public void GSNestingSheet1_joins_the_pieces_into_one_sheet_and_open_pieces_give_wrong_ent()
        {
            var output = Session.Run("LINE", "0,0", "1000,0", "LINE", "1000,500", "1000,0", "ARC", "500,500", "500", "0", "180", "LINE", "0,0", "0,500",
                "LINE", "0,1900", "100,1900", "LINE", "100,1900", "100,1990", "LINE", "100,1990", "0,1990",
                "GSNestingSheet1", "6 7 8 9", "GSNestingSheet1", "10 11 12");
            var sheet = Session.Commands2.context.sh_items.Single();
            Assert.Equal((1000.0, 1000.0), (System.Math.Round(sheet.item.Width), System.Math.Round(sheet.item.Height)));
            Assert.Equal(4, sheet.objectIds.Count);
            Assert.Contains(Properties.Resources.wrong_ent, output);
        }

        [Fact]
        public void GSNestingAdd_makes_a_part_of_each_entity_and_skips_an_unsupported_type()
        {
            // Rectangle 6, circle 7, polyline 8, ellipse 9 (major 60, ratio 0.5, so 120 by 60),
            // spline 10, the 2DPOLY entities at handles 11 and 15, and the LINE at 20.
            var output = Session.Run(Session.Rect(0, 0, 200, 100), "CIRCLE", "500,500", "50", "PLINE", "0,0,1", "100,0", "", "Y",
                "ELLIPSE", "0,0", "60,0", "0.5", "SPLINE", "0,0", "100,0", "50,80", "0,0", "",
                "2DPOLY", "N", "0,0", "50,0", "50,40", "", "Y", "2DPOLY", "Y", "0,0", "100,0", "100,100", "0,100", "", "Y", "LINE", "0,0", "10,10",
                "GSNestingAdd", "6 7 8 9 10 11 15 20");
            var parts = Session.Commands2.context.part_items;
            // Parts keep selection order; the spline and the second 2DPOLY are checked only for a
            // lower bound.
            Assert.Equal(new[] { (200.0, 100.0), (100.0, 100.0), (100.0, 50.0), (120.0, 60.0) }, parts.Take(4).Select(p => Size(p.item)));
            Assert.True(GeometryUtil.getPolygonBounds(parts[4].item).height >= 80);
            Assert.Equal((50.0, 40.0), Size(parts[5].item));
            Assert.True(GeometryUtil.getPolygonBounds(parts[6].item).width >= 100);
            // Eight handles give seven parts, because the LINE is reported and skipped.
            Assert.Equal(7, parts.Count);
            Assert.All(parts, p => Assert.Equal(1, p.qnt));
            Assert.Contains(string.Format(Properties.Resources.unsup_ent, "LINE"), output);
        }

        [Fact]
        public void GSNestingAdd1_joins_the_selection_into_one_part_with_its_hole()
        {
            Session.Run(Session.Rect(0, 0, 300, 200), "CIRCLE", "150,100", "50", "GSNestingAdd1", "6 7");
            var part = Session.Commands2.context.part_items.Single();
            Assert.Equal((300.0, 200.0), Size(part.item));
            Assert.Equal((100.0, 100.0), Size(part.item.children.Single()));
            Assert.Equal(2, part.objectIds.Count);
        }

        [Fact]
        public void GSNestingAdd1_closes_an_open_polyline_with_the_lines_and_a_circle_whose_step_does_not_divide_360()
        {
            // The finally puts back a fresh default config so other tests are unaffected.
            SvgNest.Config.numapprox = 7;
            try
            {
                Session.Run("LINE", "300,200", "0,200", "LINE", "0,200", "0,0", "PLINE", "0,0", "300,0", "300,200", "", "N", "CIRCLE", "1000,0", "50",
                    "GSNestingAdd1", "6 7 8", "GSNestingAdd", "9", "GSNestingAdd1", "9");
                var parts = Session.Commands2.context.part_items;
                Assert.Equal(60000, System.Math.Round(System.Math.Abs(GeometryUtil.polygonArea(parts[0].item))));
                Assert.Equal(new[] { (100.0, 100.0), (100.0, 100.0) }, parts.Skip(1).Select(p => Size(p.item)));
            }
            finally
            {
                SvgNest.Config = new SvgNestConfig();
            }
        }

        [Fact]
        public void GSNestingAdd1N_asks_the_quantity_opens_on_the_last_and_Cancel_adds_nothing()
        {
            decimal opened = 0;
            // The second step records the quantity the dialog opens with and cancels, so only the
            // first call adds a part.
            Session.When<Form_Qnt>(f =>
            {
                f.Find<System.Windows.Forms.NumericUpDown>("numericUpDown1").Value = 3;
                return f.Press("button_ok");
            });
            Session.When<Form_Qnt>(f =>
            {
                opened = f.Find<System.Windows.Forms.NumericUpDown>("numericUpDown1").Value;
                return f.Press("button_cancel");
            });
            Session.Run(Session.Rect(0, 0, 100, 50), "GSNestingAdd1N", "6", "GSNestingAdd1N", "6");
            Assert.Equal(3, Session.Commands2.context.part_items.Single().qnt);
            Assert.Equal(3, opened);
        }

        [Fact]
        public void GSNestingAddDxf_makes_one_part_of_each_file()
        {
            // A closed 100 by 50 LWPOLYLINE, and an SVG rectangle of 40 by 30 whose circle becomes
            // its one hole.
            string dxf = Path.Combine(Session.ConfigHome, "plate.dxf"), svg = Path.Combine(Session.ConfigHome, "ring.svg");
            Directory.CreateDirectory(Session.ConfigHome);
            File.WriteAllText(dxf, string.Join("\n", "0", "SECTION", "2", "ENTITIES", "0", "LWPOLYLINE", "8", "0", "90", "4", "70", "1",
                "10", "0", "20", "0", "10", "100", "20", "0", "10", "100", "20", "50", "10", "0", "20", "50", "0", "ENDSEC", "0", "EOF"));
            File.WriteAllText(svg, "<svg xmlns=\"http://www.w3.org/2000/svg\"><rect x=\"0\" y=\"0\" width=\"40\" height=\"30\"/><circle cx=\"20\" cy=\"15\" r=\"5\"/></svg>");
            Session.OpenFiles(dxf, svg);
            Session.Run("GSNestingAddDxf");
            var parts = Session.Commands2.context.part_items;
            Assert.Equal(new[] { "plate.dxf", "ring.svg" }, parts.Select(p => p.name));
            Assert.Equal(new[] { (100.0, 50.0), (40.0, 30.0) }, parts.Select(p => Size(p.item)));
            Assert.Single(parts[1].item.children);
            // File parts have no drawing entity, so each part holds one null id.
            Assert.All(parts, p => Assert.Equal(ObjectId.Null, p.objectIds.Single()));
        }
    }
}

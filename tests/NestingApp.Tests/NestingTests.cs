/*
 * Drives the nesting commands from start to end through Session. Each test queues its dialog steps
 * first and then calls Run, because Run blocks until the host exits while a timer works through
 * the steps in order. Typed entities take handles from 6 upward, and the selection lines refer to
 * them. Stop and Press answer the nesting dialog, Numbers reads LIST coordinates, and Centred
 * checks how the view frames a sheet.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DeepNestLib;
using Xunit;

namespace NestingApp.Tests
{
    public class NestingTests
    {
        // Stops the nesting a moment after the first candidates show, as a user would: the dialog
        // places the sheets when it first draws them.
        private static void Stop()
        {
            // Null until the list first holds a candidate; the ?? keeps that first moment on later
            // ticks.
            DateTime? shown = null;
            Session.When<Form1>(f =>
            {
                if (f.Find<ListView>("listView1").Items.Count == 0) return false;
                shown = shown ?? DateTime.Now;
                // The && holds back the press until 0.3 s after that moment; a false return leaves
                // the step queued, and the timer retries it on the next tick.
                return (DateTime.Now - shown.Value).TotalSeconds > 0.3 && f.Press("button_stop");
            });
        }

        /// <summary>
        /// Press always returns true, so this step ends on the first visible Form1.
        /// </summary>
        private static void Press(string button) => Session.When<Form1>(f => f.Press(button));

        /// <summary>
        /// Parses every signed decimal after the first colon with invariant culture, so the type
        /// and layer before it (as in "LWPOLYLINE layer Outlines: closed") add no numbers.
        /// </summary>
        private static double[] Numbers(string line) =>
            Regex.Matches(line.Substring(line.IndexOf(':')), @"-?\d+(\.\d+)?").Cast<Match>().Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();

        [Fact]
        public void GSNesting_without_sheets_or_parts_says_so()
        {
            // Nothing is registered for the first GSNesting, so it reports no sheets. Rectangle 6
            // then becomes the sheet, and with no part registered the later commands report no
            // parts, which must be the last message.
            var output = Session.Run("GSNesting", Session.Rect(0, 0, 100, 100), "GSNestingSheet", "6", "GSNesting", "GSNestingResult");
            Assert.Contains(Properties.Resources.no_sheets + "\nCommand", output);
            Assert.Contains(Properties.Resources.no_parts + "\nCommand", output);
            Assert.EndsWith(Properties.Resources.no_parts + "\nCommand: ", output);
        }

        [Fact]
        public void GSNesting_draws_copies_of_the_placed_parts_inside_the_sheet_and_off_each_other()
        {
            // Answers the quantity dialog of GSNestingAdd1N, so part 12 is nested three times.
            Session.When<Form_Qnt>(f =>
            {
                f.Find<NumericUpDown>("numericUpDown1").Value = 3;
                return f.Press("button_ok");
            });
            Stop();
            // Pick a candidate other than the first when there is one.
            Session.When<Form1>(f =>
            {
                var list = f.Find<ListView>("listView1");
                list.Items[list.Items.Count - 1].Selected = true;
                return f.Press("button_apply");
            });
            // Sheets 6 and 7 are 300 by 250, at x 5000 and 8000. Parts 8, circle 9 and the
            // 1200-wide strip 13 are added alone, rectangle 10 with circle 11 as one part with a
            // hole, and rectangle 12 three times.
            var output = Session.Run(Session.Rect(5000, 0, 300, 250), Session.Rect(8000, 0, 300, 250), Session.Rect(0, 1000, 200, 100), "CIRCLE", "300,1100", "60",
                Session.Rect(600, 1000, 150, 150), "CIRCLE", "675,1075", "40", Session.Rect(900, 1000, 100, 80), Session.Rect(0, 2000, 1200, 100),
                "GSNestingSheet", "6 7", "GSNestingAdd", "8 9 13", "GSNestingAdd1", "10 11", "GSNestingAdd1N", "12", "GSNesting", "LIST");

            var context = Session.Commands2.context;
            var placed = context.Polygons.Where(p => p.fitted).ToList();
            // Of 3 + 1 + 3 = 7 copies, only the strip, wider than either sheet, stays unplaced;
            // the next line finds each polygon's part through PolygonsPar.
            Assert.Equal(context.Polygons.Count - 1, placed.Count);
            Assert.DoesNotContain(placed, p => context.part_items[context.PolygonsPar[context.Polygons.IndexOf(p)]].objectIds.Any(id => id.Handle == 13));
            var boxes = placed.Select(p => GeometryUtil.getPolygonBounds(new NoFitPolygon
            {
                Points = p.Points.Select(q =>
                {
                    // Rotation is in degrees; each point is rotated about the part origin, then
                    // shifted by the part position less its sheet's, so the bounds are relative to
                    // the sheet.
                    double a = p.rotation * Math.PI / 180;
                    return new SvgPoint(q.x * Math.Cos(a) - q.y * Math.Sin(a) + p.x - p.sheet.x, q.x * Math.Sin(a) + q.y * Math.Cos(a) + p.y - p.sheet.y);
                }).ToArray()
            })).ToList();
            // Boxes fail only if they overlap by more than 1e-6 on both axes; touching edges pass.
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                    Assert.False(boxes[i].x < boxes[j].x + boxes[j].width - 1e-6 && boxes[j].x < boxes[i].x + boxes[i].width - 1e-6
                        && boxes[i].y < boxes[j].y + boxes[j].height - 1e-6 && boxes[j].y < boxes[i].y + boxes[i].height - 1e-6, "parts overlap");

            // Every copy lies on the layer within one of the drawn sheets, and both sheets are used:
            // 2 + 2 (with the hole) + 3 entities.
            var copies = Session.Listed(output).Where(l => l.Contains("layer GSNesting_Details")).ToList();
            Assert.Equal(7, copies.Count);
            var onSheets = copies.Select(line =>
            {
                var n = Numbers(line);
                // For a circle, n is centre x, centre y and radius, and r widens the extent; for a
                // polyline, even entries are x and odd entries are y.
                double r = line.Contains("CIRCLE") ? n[2] : 0;
                var xs = line.Contains("CIRCLE") ? new[] { n[0] } : n.Where((v, i) => i % 2 == 0).ToArray();
                var ys = line.Contains("CIRCLE") ? new[] { n[1] } : n.Where((v, i) => i % 2 == 1).ToArray();
                Assert.True(ys.Min() - r >= -0.01 && ys.Max() + r <= 250.01, line);
                // Single throws unless exactly one sheet, 300 wide from x 5000 or 8000, holds the
                // whole copy.
                return new[] { 5000, 8000 }.Single(x => xs.Min() - r >= x - 0.01 && xs.Max() + r <= x + 300.01);
            });
            Assert.Equal(2, onSheets.Distinct().Count());
        }

        [Fact]
        public void GSNesting_draws_outlines_when_copies_are_off_and_erases_what_it_drew()
        {
            // copyOriginals off makes the dialog draw outline polylines on layer Outlines in place
            // of copies; the finally deletes the file so later tests get the defaults.
            Directory.CreateDirectory(Session.SettingsFolder);
            File.WriteAllText(Session.SettingsFile, "<root><setting name=\"copyOriginals\" value=\"False\"/><setting name=\"gsnesting_layer\" value=\"Outlines\"/></root>");
            string dxf = Path.Combine(Session.ConfigHome, "small.dxf");
            // One circle of radius 20 at the origin, picked for GSNestingAddDxf by the next step.
            File.WriteAllText(dxf, string.Join("\n", "0", "SECTION", "2", "ENTITIES", "0", "CIRCLE", "8", "0", "10", "0", "20", "0", "40", "20", "0", "ENDSEC", "0", "EOF"));
            Session.OpenFiles(dxf);
            // One dialog per GSNesting: apply; erase previous and cancel; apply; erase all.
            Stop();
            Press("button_apply");
            Stop();
            Press("button_eraseprevious");
            Press("button_cancel");
            Stop();
            Press("button_apply");
            Stop();
            Press("button_eraseall");
            Session.Answer("No");
            // No keeps the layer as it is; the dialog opens again.
            Session.When<Form1>(f => Session.Commands2.context.current_all_oids.Count == 3
                && GrxCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.Entities.Count(e => e.Layer == "Outlines") == 3
                && f.Press("button_eraseall"));
            Session.Answer("Yes");
            Press("button_cancel");
            try
            {
                // Sheet 6, rectangle 7 with hole 8, and the DXF circle give three closed outlines
                // per apply.
                var output = Session.Run(Session.Rect(0, 0, 1000, 500), Session.Rect(0, 1000, 300, 200), "CIRCLE", "150,1100", "50",
                    "GSNestingSheet", "6", "GSNestingAddDxf", "GSNestingAdd1", "7 8", "GSNesting", "LIST", "GSNesting", "LIST", "GSNesting", "LIST", "GSNesting", "LIST");
                // Splits at each LIST and counts outline polylines per listing, re-adding the
                // prefix that Listed searches for.
                var lists = output.Split(new[] { "Command: LIST" }, StringSplitOptions.None).Skip(1)
                    .Select(l => Session.Listed("Command: LIST" + l).Count(e => e.Contains("LWPOLYLINE layer Outlines: closed"))).ToArray();
                // Counts after apply, erase previous, apply, and erase all.
                Assert.Equal(new[] { 3, 0, 3, 0 }, lists);
            }
            finally
            {
                File.Delete(Session.SettingsFile);
            }
        }

        [Fact]
        public void GSNesting_Start_after_Stop_nests_on_until_the_next_Stop()
        {
            Stop();
            // Waits 0.5 s after the dialog is first seen stopped before reading label1, the count
            // that Start must raise.
            DateTime? stopped = null;
            int before = 0;
            Session.When<Form1>(f =>
            {
                stopped = stopped ?? DateTime.Now;
                if ((DateTime.Now - stopped.Value).TotalSeconds < 0.5) return false;
                before = int.Parse(f.Find<Label>("label1").Text);
                return f.Press("button_start");
            });
            // Ends only once label1 passes the count read before Start.
            Session.When<Form1>(f => int.Parse(f.Find<Label>("label1").Text) > before && f.Press("button_stop"));
            Press("button_cancel");
            Session.Run(Session.Rect(0, 0, 1000, 500), Session.Rect(0, 1000, 100, 100), "GSNestingSheet", "6", "GSNestingAdd", "7", "GSNesting");
        }

        [Fact]
        public void GSNestingResult_reopens_the_last_result_and_Apply_draws_it_again()
        {
            string dxf = Path.Combine(Session.ConfigHome, "file.dxf");
            Directory.CreateDirectory(Session.ConfigHome);
            File.WriteAllText(dxf, string.Join("\n", "0", "SECTION", "2", "ENTITIES", "0", "CIRCLE", "8", "0", "10", "0", "20", "0", "40", "20", "0", "ENDSEC", "0", "EOF"));
            Session.OpenFiles(dxf);
            // Two dialogs: the one from GSNesting, stopped and applied, and the one
            // GSNestingResult reopens, applied once it lists candidates.
            Stop();
            Press("button_apply");
            Session.When<Form1>(f => f.Find<ListView>("listView1").Items.Count > 0 && f.Press("button_apply"));
            var output = Session.Run(Session.Rect(0, 0, 1000, 500), "CIRCLE", "2000,0", "50", "GSNestingSheet", "6", "GSNestingAdd", "7",
                "GSNestingAddDxf", "GSNesting", "GSNestingResult", "LIST");
            // The file part has no entity to copy, so only the circle is drawn, each time.
            var copies = Session.Listed(output).Where(l => l.Contains("layer GSNesting_Details")).ToList();
            Assert.Equal(2, copies.Count);
            // Past the first word the two listings must match, so the second apply draws the
            // circle where the first did.
            Assert.Equal(copies[0].Substring(copies[0].IndexOf(' ')), copies[1].Substring(copies[1].IndexOf(' ')));
        }

        // Whether sheet i of the dialog is drawn in the middle of its view.
        private static bool Centred(Form1 f, int i)
        {
            // The sheet centre is its offset plus the middle of its bounds; drawContext maps it to
            // pixels, and within 1 pixel of the box centre counts as centred.
            var sheet = f.contextA.Sheets[i];
            var b = GeometryUtil.getPolygonBounds(sheet);
            var p = f.drawContext.Transform(new System.Drawing.PointF((float)(sheet.x + b.x + b.width / 2), (float)(sheet.y + b.y + b.height / 2)));
            var box = f.Find<PictureBox>("pictureBox1");
            return Math.Abs(p.X - box.Width / 2f) < 1 && Math.Abs(p.Y - box.Height / 2f) < 1;
        }

        [Fact]
        public void GSNesting_figures_count_only_the_sheets_that_hold_parts_and_Fit_frames_one_sheet()
        {
            string[] figures = null;
            Session.When<Form1>(f =>
            {
                if (f.Find<ListView>("listView1").Items.Count == 0) return false;
                figures = Enumerable.Range(1, 7).Select(i => f.Find<TextBox>("textBox" + i).Text).ToArray();
                return f.Press("button_stop") && f.Press("button_fitnext");
            });
            // Fit next must centre sheet index 1; Fit 1 then must centre sheet 0.
            Session.When<Form1>(f => Centred(f, 1) && f.Press("button_fit1"));
            Session.When<Form1>(f => Centred(f, 0) && f.Press("button_cancel"));
            Session.Run(Session.Rect(0, 0, 400, 300), Session.Rect(0, 1000, 1000, 500), Session.Rect(0, 2000, 200, 100),
                "GSNestingSheet", "6 7", "GSNestingAdd", "8", "GSNesting");
            // 500000 is 1000 × 500, the sheet holding the part, without the 400 × 300 sheet's
            // 120000. 20000 is the part's 200 × 100 area, 4% is 20000 / 500000, and 600 is its
            // perimeter, 2 × (200 + 100). The format follows the current culture.
            Assert.Equal(new[] { "2", 500000.0.ToString("#,0.00"), "1/1", 20000.0.ToString("#,0.00"), "4%", 600.0.ToString("#,0.00"), "1" }, figures);
        }
    }
}

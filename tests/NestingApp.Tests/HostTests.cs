/*
 * Tests of the plug-in's commands on the host side: settings load and save, menu loading, drawing
 * commands and the nesting context they fill. Each test runs commands through Session and checks
 * the listed entities or the printed output, and tests that touch settings restore the file and
 * SvgNest.Config in finally so that later tests start from defaults.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DeepNestLib;
using Xunit;

namespace NestingApp.Tests
{
    public class HostTests
    {
        [Fact]
        public void Load_reads_settings_xml_and_knows_the_module_folder()
        {
            Directory.CreateDirectory(Session.SettingsFolder);
            // Spacing uses a comma, PlacementTypeEnum has an empty value and other is a name that
            // matches no setting.
            File.WriteAllText(Session.SettingsFile, "<root><setting name=\"gsnesting_layer\" value=\"Cut\"/><setting name=\"spacing\" value=\"2,5\"/>" +
                "<setting name=\"PlacementTypeEnum\" value=\"\"/><setting name=\"other\" value=\"x\"/></root>");
            // Set away from BOX so that the assertion below shows the empty value gave BOX.
            SvgNest.Config.placementType = PlacementTypeEnum.GRAVITY;
            try
            {
                // QUIT runs no plug-in command, so the settings above can only be read while the
                // plug-in loads.
                Session.Run("QUIT");
                Assert.Equal("Cut", MyPlugin.Config2.gsnesting_layer);
                Assert.Equal(2.5f, SvgNest.Config.spacing);
                Assert.Equal(PlacementTypeEnum.BOX, SvgNest.Config.placementType);
                Assert.Equal(Path.GetDirectoryName(typeof(MyPlugin).Assembly.Location), MyPlugin._modulepath);
            }
            finally
            {
                File.Delete(Session.SettingsFile);
                SvgNest.Config = new SvgNestConfig();
            }
        }

        [Fact]
        public void XXX_writes_the_settings_in_force()
        {
            SvgNest.Config.rotations = 7;
            SvgNest.Config.simplify = true;
            try
            {
                Session.Run("XXX");
                var values = XDocument.Load(Session.SettingsFile).Descendants("setting")
                    .ToDictionary(e => (string)e.Attribute("name"), e => (string)e.Attribute("value"));
                // The file holds one setting element per name, 24 of them, written from the values
                // in force rather than from defaults.
                Assert.Equal(24, values.Count);
                Assert.Equal("7", values["rotations"]);
                Assert.Equal("True", values["simplify"]);
                Assert.Equal("GSNesting_Details", values["gsnesting_layer"]);
            }
            finally
            {
                File.Delete(Session.SettingsFile);
                SvgNest.Config = new SvgNestConfig();
            }
        }

        [Fact]
        public void GSNESTINGMENU_copies_the_templates_and_loads_the_one_for_the_language()
        {
            try
            {
                var output = Session.Run("GSNESTINGMENU");
                Assert.True(File.Exists(Path.Combine(Session.SettingsFolder, "gstarGSNesting.cuix")));
                Assert.True(File.Exists(Path.Combine(Session.SettingsFolder, "gstarGSNesting pol.cuix")));
                // The old menu is unloaded first, then a queued MENULOAD of the default template
                // follows and CMDECHO is set back to 1.
                Assert.Matches("MENUUNLOAD\" \"GSNesting\"\\) [^\\[]*\\[queued\\] \\(command \"_.MENULOAD\" \"[^\"]*/gstarGSNesting.cuix\"\\)\\(setvar \"CMDECHO\" 1\\)", output);

                // With ilang set to pl-PL, the Polish template is the one loaded.
                File.WriteAllText(Session.SettingsFile, "<root><setting name=\"ilang\" value=\"pl-PL\"/></root>");
                Assert.Contains("gstarGSNesting pol.cuix\")", Session.Run("GSNESTINGMENU"));
            }
            finally
            {
                Directory.Delete(Session.SettingsFolder, true);
            }
        }

        [Fact]
        public void MNU0_queues_the_menu_unload()
        {
            Assert.Contains("[queued] (command \"_.MENUUNLOAD\" \"GSNesting\")", Session.Run("MNU0"));
        }

        [Fact]
        public void AddL_draws_its_closed_polyline()
        {
            var listed = Session.Listed(Session.Run("AddL", "LIST"));
            Assert.EndsWith("LWPOLYLINE layer 0: closed 12,7 6,4 4,2", listed.Single());
        }

        [Fact]
        public void CMD_copies_the_selection_by_the_vector_and_an_empty_answer_ends_it()
        {
            // A 10 by 5 rectangle and a circle at 20,20 with radius 3 are drawn; CMD gets 6 7 and
            // copies both, and 1,1 to 101,51 gives a vector of 100,50, which puts the rectangle at
            // 100,50 to 110,55 and the circle's centre at 120,70. The second CMD gets an empty
            // answer and copies nothing.
            var listed = Session.Listed(Session.Run(Session.Rect(0, 0, 10, 5), "CIRCLE", "20,20", "3",
                "CMD", "6 7", "1,1", "101,51", "CMD", "", "LIST"));
            Assert.Equal(4, listed.Length);
            Assert.EndsWith("LWPOLYLINE layer 0: closed 100,50 110,50 110,55 100,55", listed[2]);
            Assert.EndsWith("CIRCLE layer 0: center 120,70 radius 3", listed[3]);
        }

        [Fact]
        public void CMD2_copies_only_the_first_selected_entity()
        {
            // The ids come as 7 6; only the first, the circle, is copied, by 0,0 to 0,10, so its
            // centre goes from 20,20 to 20,30.
            var listed = Session.Listed(Session.Run(Session.Rect(0, 0, 10, 5), "CIRCLE", "20,20", "3",
                "CMD2", "7 6", "0,0", "0,10", "LIST"));
            Assert.Equal(3, listed.Length);
            Assert.EndsWith("CIRCLE layer 0: center 20,30 radius 3", listed[2]);
        }

        [Fact]
        public void AA2_adds_a_3000_by_1200_sheet_with_the_next_source()
        {
            // Two runs give two sheets, with sources 0 and 1.
            Session.Run("AA2", "AA2");
            var sheets = Session.Commands.contextT.Sheets.Cast<Sheet>().ToList();
            Assert.All(sheets, s => Assert.Equal((3000.0, 1200.0), (s.WidthCalculated, s.HeightCalculated)));
            Assert.Equal(new int?[] { 0, 1 }, sheets.Select(s => s.source).OrderBy(z => z));
        }

        [Fact]
        public void AArect_adds_seven_rectangles_with_their_own_sources()
        {
            Session.Run("AArect");
            var polygons = Session.Commands.contextT.Polygons;
            Assert.Equal(Enumerable.Range(0, 7).Cast<int?>(), polygons.Select(p => p.source));
            Assert.All(polygons, p => Assert.InRange(GeometryUtil.getPolygonBounds(p).width, 10, 69));
        }

        [Fact]
        public void AAA_changes_nothing()
        {
            var output = Session.Run("AddL", "AAA", "LIST");
            Assert.Single(Session.Listed(output));
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void SS_opens_the_library_window_then_draws_what_its_context_holds()
        {
            // Form1 gets a triangle placed at x 100 and turned 90 degrees, then closes at once so
            // that SS goes on to draw it.
            Session.When<DeepNestPort.Form1>(f =>
            {
                var p = new NoFitPolygon { x = 100, rotation = 90, Points = new[] { new SvgPoint(0, 0), new SvgPoint(10, 0), new SvgPoint(10, 5) } };
                f.context.Polygons.Add(p);
                f.Close();
                return true;
            });
            var output = Session.Run("SS", "LIST");
            Assert.Contains("count - 1", output);
            // Turning 0,0 10,0 10,5 by 90 degrees gives 0,0 0,10 -5,10, and shifting by 100 gives
            // 100,0 100,10 95,10, which are listed here in reverse order.
            Assert.EndsWith("LWPOLYLINE layer 0: closed 95,10 100,10 100,0", Session.Listed(output).Single());
        }
    }
}

/*
 * UI tests that run plug-in commands in a scripted session and drive the windows they open: each
 * When step pairs a window type with a check that presses a button only once the window is in the
 * expected state, and Session.Run takes the commands and answers to enter in order.
 */
using System.IO;
using System.Windows.Forms;
using DeepNestLib;
using Xunit;

namespace NestingApp.Tests
{
    public class DialogTests
    {
        [Fact]
        public void GSNestingProject_runs_each_add_and_shows_the_new_rows()
        {
            string dxf = Path.Combine(Session.ConfigHome, "disc.dxf");
            Directory.CreateDirectory(Session.ConfigHome);
            // A minimal DXF holding one circle on layer 0, centre 0,0 and radius 20, for the Add
            // files button to load.
            File.WriteAllText(dxf, string.Join("\n", "0", "SECTION", "2", "ENTITIES", "0", "CIRCLE", "8", "0", "10", "0", "20", "0", "40", "20", "0", "ENDSEC", "0", "EOF"));
            int Rows(Form f, string list) => f.Find<ListView>(list).Items.Count;
            // The && short-circuits, so each button is pressed only when the row counts match,
            // which chains the four presses in the order sheet, parts, part, files.
            Session.When<Form_Project>(f => Rows(f, "listView_sheets") + Rows(f, "listView_parts") == 0 && f.Press("button_addsheet"));
            Session.When<Form_Project>(f => Rows(f, "listView_sheets") == 1 && f.Press("button_addparts"));
            Session.When<Form_Project>(f => Rows(f, "listView_parts") == 2 && f.Press("button_addpart"));
            Session.When<Form_Project>(f => Rows(f, "listView_parts") == 3 && f.Press("button_addfiles"));
            Session.OpenFiles(dxf);
            // The fourth part row must name the loaded file in its second column before the dialog
            // is closed.
            Session.When<Form_Project>(f => Rows(f, "listView_parts") == 4 && f.Find<ListView>("listView_parts").Items[3].SubItems[1].Text == "disc.dxf" && f.Press("button_close"));
            var output = Session.Run(Session.Rect(0, 0, 1000, 500), Session.Rect(0, 600, 100, 50), Session.Rect(200, 600, 100, 50),
                Session.Rect(400, 600, 300, 200), "CIRCLE", "550,700", "50", "GSNestingProject", "6", "7 8", "9 10", "LIST");
            Assert.Contains("Command: LIST", output);
        }

        [Fact]
        public void GSNestingConfig_saves_on_OK_for_the_next_start_and_Cancel_keeps_the_old()
        {
            Session.When<Form_Settings>(f =>
            {
                // A comma decimal separator, read as 4.5.
                f.Find<TextBox>("spacing").Text = "4,5";
                f.Find<TextBox>("gsnesting_layer").Text = "Cuts";
                return f.Press("button_ok");
            });
            try
            {
                Session.Run("GSNestingConfig");
                // Resetting the config in memory means the 4.5 checked below can only come back
                // from the settings saved by OK, and the 9 typed before Cancel must not replace
                // it.
                SvgNest.Config = new SvgNestConfig();
                Session.When<Form_Settings>(f =>
                {
                    f.Find<TextBox>("spacing").Text = "9";
                    return f.Press("button_cancel");
                });
                Session.Run("GSNestingConfig");
                Assert.Equal(4.5f, SvgNest.Config.spacing);
                Assert.Equal("Cuts", MyPlugin.Config2.gsnesting_layer);
            }
            finally
            {
                File.Delete(Session.SettingsFile);
                SvgNest.Config = new SvgNestConfig();
            }
        }

        [Fact]
        public void GSNestingAbout_shows_the_version()
        {
            string text = null;
            Session.When<Form_About>(f =>
            {
                text = f.Find<Label>("label1").Text;
                return f.Press("button_ok");
            });
            Session.Run("GSNestingAbout");
            Assert.Contains(typeof(MyPlugin).Assembly.GetName().Version.ToString(), text);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GcadHost;
using NestingApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NestingApp.Tests
{
    /// <summary>
    /// Runs the host's command line on the lines a user would type and returns what it printed.
    /// Dialogs are answered by steps: a timer on the command line's thread finds the open dialog
    /// and runs the first step on it until the step says it is done.
    /// </summary>
    public static class Session
    {
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "gsnesting-tests-" + Guid.NewGuid().ToString("N"));
        public static string SettingsFolder => Path.Combine(ConfigHome, "GSNesting");

        private static readonly Queue<KeyValuePair<string, Func<Form, bool>>> steps = new Queue<KeyValuePair<string, Func<Form, bool>>>();
        private static bool busy;
        private static DateTime waiting = DateTime.Now;
        private static bool stuck;

        static Session()
        {
            // The per-user folder of settings.xml (ApplicationData) lies here under Mono.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        }

        public static string SettingsFile => Path.Combine(SettingsFolder, "settings.xml");

        public static void When<T>(Func<T, bool> step) where T : Form => When(typeof(T).FullName, f => step((T)f));

        /// <summary>A step for the next open form whose type has this name or full name.</summary>
        public static void When(string type, Func<Form, bool> step) =>
            steps.Enqueue(new KeyValuePair<string, Func<Form, bool>>(type, step));

        /// <summary>Answers the next message box with the button that has this text.</summary>
        public static void Answer(string button) =>
            When("MessageBoxForm", f => Click(f.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button)));

        /// <summary>Picks these files in the next open-file dialog.</summary>
        public static void OpenFiles(params string[] paths) => When("DialogForm", f =>
        {
            f.Controls.OfType<ComboBox>().ElementAt(1).Text = string.Join(" ", paths.Select(p => "\"" + p + "\""));
            return Click(f.Controls.OfType<Button>().First(b => b.Text == "Open"));
        });

        /// <summary>The lines a user types for a closed rectangular polyline.</summary>
        public static string[] Rect(int x, int y, int w, int h) =>
            new[] { "PLINE", x + "," + y, (x + w) + "," + y, (x + w) + "," + (y + h), x + "," + (y + h), "", "Y" };

        /// <summary>Each argument is a line or an array of lines.</summary>
        public static string Run(params object[] lines)
        {
            var output = new StringWriter();
            TextWriter stdout = Console.Out;
            TextReader stdin = Console.In;
            Console.SetOut(output);
            Console.SetIn(new StringReader(string.Join("\n", lines.SelectMany(l => l as string[] ?? new[] { (string)l })) + "\n"));
            waiting = DateTime.Now;
            stuck = false;
            var timer = new Timer { Interval = 50 };
            timer.Tick += Tick;
            timer.Start();
            try
            {
                Program.Run(typeof(MyPlugin).Assembly.Location);
            }
            finally
            {
                timer.Dispose();
                Console.SetOut(stdout);
                Console.SetIn(stdin);
            }
            int left = steps.Count;
            steps.Clear();
            Assert.True(left == 0 && !stuck, left + " dialog steps were not run:\n" + output);
            return output.ToString();
        }

        private static void Tick(object sender, EventArgs e)
        {
            if (busy) return;
            if ((DateTime.Now - waiting).TotalSeconds > 30)
            {
                // A dialog no step answers, or a step that never comes true: close the dialogs so
                // the session can end and fail.
                stuck = true;
                foreach (var open in Application.OpenForms.Cast<Form>().ToList()) open.Close();
                return;
            }
            if (steps.Count == 0) return;
            var step = steps.Peek();
            var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible &&
                (f.GetType().FullName == step.Key || f.GetType().Name == step.Key));
            if (form == null) return;
            busy = true;
            try
            {
                if (step.Value(form))
                {
                    steps.Dequeue();
                    waiting = DateTime.Now;
                }
            }
            finally
            {
                busy = false;
            }
        }

        public static T Find<T>(this Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        public static bool Press(this Form form, string name) => Click(form.Find<Button>(name));

        private static bool Click(Button button)
        {
            button.PerformClick();
            return true;
        }

        public static NestingCommands2 Commands2 => (NestingCommands2)Program.Instances[typeof(NestingCommands2)];

        public static NestingCommands Commands => (NestingCommands)Program.Instances[typeof(NestingCommands)];

        /// <summary>The lines LIST printed last, one an entity.</summary>
        public static string[] Listed(string output) =>
            output.Substring(output.LastIndexOf("Command: LIST", StringComparison.Ordinal)).Split('\n')
                .Skip(1).TakeWhile(l => !l.StartsWith("Command:")).Where(l => l.Trim() != "").ToArray();
    }
}

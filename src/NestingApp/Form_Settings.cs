/*
 * Builds a settings dialog from a list of rows. Each row pairs a label with getter and setter
 * delegates over static parser and nesting options or the plug-in's Configs2. The constructor
 * registers the rows before InitializeComponent, which lays them out and picks each control from
 * the runtime type of the current value. On OK every control is parsed first, and only then are
 * all values stored and SaveSettings called, so one bad field changes nothing. Cancel closes
 * without writing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DeepNestLib;

namespace NestingApp
{
	public class Form_Settings : Form
	{
		/// <summary>
		/// One setting: its name in settings.xml (also the control's Name), the label text, and how
		/// to read and store its value. The kind of control follows the value's type.
		/// </summary>
		private class Row
		{
			public string Name;
			public string Text;
			public Func<object> Get;
			public Action<object> Set;
			/// <summary>
			/// Filled in by InitializeComponent and null before it runs. Parse casts it to the
			/// control type that NewBox chose.
			/// </summary>
			public Control Box;
		}

		/// <summary>
		/// The order must match the three combo items in NewBox, because SelectedIndex indexes
		/// straight into this array.
		/// </summary>
		private static readonly PlacementTypeEnum[] placements = { PlacementTypeEnum.GRAVITY, PlacementTypeEnum.BOX, PlacementTypeEnum.SQUARE };

		private List<Row> rows = new List<Row>();

		private Panel panel1;

		private Button button_ok;

		private Button button_cancel;

		public Form_Settings()
		{
			// The Configs2 rows bind to the instance current when the form is built.
			Configs2 c = MyPlugin.Config2;
			R("closingThreshold", "Closing threshold", () => DxfParser.ClosingThreshold, v => DxfParser.ClosingThreshold = v);
			R("removeThreshold", "Remove threshold", () => DxfParser.RemoveThreshold, v => DxfParser.RemoveThreshold = v);
			R("internalMode", "Use external DLL", () => Background.UseExternalDll, v => Background.UseExternalDll = v);
			R("PlacementTypeEnum", "Placement type", () => SvgNest.Config.placementType, v => SvgNest.Config.placementType = v);
			R("scale", "Scale", () => SvgNest.Config.scale, v => SvgNest.Config.scale = v);
			R("clipperScale", "Clipper scale", () => SvgNest.Config.clipperScale, v => SvgNest.Config.clipperScale = v);
			R("exploreConcave", "Explore concave", () => SvgNest.Config.exploreConcave, v => SvgNest.Config.exploreConcave = v);
			R("mutationRate", "Mutation rate", () => SvgNest.Config.mutationRate, v => SvgNest.Config.mutationRate = v);
			R("populationSize", "Population size", () => SvgNest.Config.populationSize, v => SvgNest.Config.populationSize = v);
			R("spacing", "Spacing", () => SvgNest.Config.spacing, v => SvgNest.Config.spacing = v);
			R("sheetSpacing", "Sheet spacing", () => SvgNest.Config.sheetSpacing, v => SvgNest.Config.sheetSpacing = v);
			R("rotations", "Rotations", () => SvgNest.Config.rotations, v => SvgNest.Config.rotations = v);
			R("curveTolerance", "Curve tolerance", () => SvgNest.Config.curveTolerance, v => SvgNest.Config.curveTolerance = v);
			R("useHoles", "Use holes", () => SvgNest.Config.useHoles, v => SvgNest.Config.useHoles = v);
			R("timeRatio", "Time ratio", () => SvgNest.Config.timeRatio, v => SvgNest.Config.timeRatio = v);
			R("mergeLines", "Merge lines", () => SvgNest.Config.mergeLines, v => SvgNest.Config.mergeLines = v);
			R("clipByHull", "Clip by hull", () => SvgNest.Config.clipByHull, v => SvgNest.Config.clipByHull = v);
			R("clipByRects", "Clip by rectangles", () => SvgNest.Config.clipByRects, v => SvgNest.Config.clipByRects = v);
			R("copyOriginals", "Copy original objects", () => c.copyOriginals, v => c.copyOriginals = v);
			R("gsnesting_layer", "Result layer", () => c.gsnesting_layer, v => c.gsnesting_layer = v);
			R("color", "Sheet colour", () => c.color, v => c.color = v);
			R("colorD", "Part colour", () => c.colorD, v => c.colorD = v);
			R("ilang", "Language", () => c.ilang, v => c.ilang = v);
			// Must run after the R calls, since it creates one label and one control per
			// registered row.
			InitializeComponent();
		}

		private void R<T>(string name, string text, Func<T> get, Action<T> set)
		{
			// The value is boxed for the row. Set casts it back to T, which holds because Parse
			// returns a value of the same type the getter gave.
			rows.Add(new Row { Name = name, Text = text, Get = () => get(), Set = v => set((T)v) });
		}

		private static Control NewBox(object v)
		{
			// The checks run in order, so bool, the placement enum and Color get their own
			// controls, and every other type becomes a text box.
			if (v is bool b)
			{
				return new CheckBox { Checked = b };
			}
			if (v is PlacementTypeEnum p)
			{
				ComboBox cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
				cb.Items.AddRange(new object[3] { "gravi", "box", "squ" });
				// Every enum value is in placements, so this never lands on -1, which would mean
				// no selection.
				cb.SelectedIndex = Array.IndexOf(placements, p);
				return cb;
			}
			if (v is Color col)
			{
				// Known colours come out as their names, for example Color.Red gives "Red", and
				// others as "#RRGGBB" without alpha.
				return new TextBox { Text = ColorTranslator.ToHtml(col) };
			}
			// Invariant culture writes a decimal point, so 0.72 shows as "0.72" whatever the
			// system locale.
			return new TextBox { Text = Convert.ToString(v, CultureInfo.InvariantCulture) };
		}

		/// <summary>
		/// Reads the control back as a value of the same type as old; throws if the text does not
		/// parse.
		/// </summary>
		private static object Parse(object old, Control box)
		{
			// A comma becomes a point, so "0,5" reads as 0.5, and "1,000" turns into "1.000".
			string s = box.Text.Trim().Replace(",", ".");
			if (old is bool)
			{
				return ((CheckBox)box).Checked;
			}
			if (old is PlacementTypeEnum)
			{
				int i = ((ComboBox)box).SelectedIndex;
				return i < 0 ? old : placements[i];
			}
			if (old is Color)
			{
				return ColorTranslator.FromHtml(box.Text.Trim());
			}
			if (old is string)
			{
				return box.Text;
			}
			// Converts to the old value's type, so "12.5" typed into an int field throws a
			// FormatException.
			return Convert.ChangeType(s, old.GetType(), CultureInfo.InvariantCulture);
		}

		private void button_ok_Click(object sender, EventArgs e)
		{
			object[] values = new object[rows.Count];
			for (int i = 0; i < rows.Count; i++)
			{
				try
				{
					// The current stored value serves as the type template for reading the
					// control.
					values[i] = Parse(rows[i].Get(), rows[i].Box);
				}
				catch
				{
					// Any exception stops the save before anything is stored and puts the focus on
					// the offending control.
					MessageBox.Show("Wrong value: " + rows[i].Text, "GSNesting", MessageBoxButtons.OK, MessageBoxIcon.Error);
					rows[i].Box.Focus();
					return;
				}
			}
			for (int i = 0; i < rows.Count; i++)
			{
				rows[i].Set(values[i]);
			}
			// Called only after every value has been set.
			MyPlugin.Config2.SaveSettings();
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Rows sit 26 px apart from y=8, so the 23rd row starts at 8+22*26=580. That is below the
		/// 456 px panel, and AutoScroll adds a scroll bar.
		/// </summary>
		private void InitializeComponent()
		{
			panel1 = new Panel();
			button_ok = new Button();
			button_cancel = new Button();
			SuspendLayout();
			ClientSize = new Size(400, 500);
			panel1.Name = "panel1";
			panel1.Location = new Point(0, 0);
			panel1.Size = new Size(400, 456);
			panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			panel1.AutoScroll = true;
			for (int i = 0; i < rows.Count; i++)
			{
				Row r = rows[i];
				int y = 8 + i * 26;
				panel1.Controls.Add(new Label { Name = "label_" + r.Name, Text = r.Text, Location = new Point(12, y + 3), Size = new Size(170, 18) });
				r.Box = NewBox(r.Get());
				r.Box.Name = r.Name;
				r.Box.Location = new Point(186, y);
				r.Box.Size = new Size(180, 21);
				panel1.Controls.Add(r.Box);
			}
			button_ok.Name = "button_ok";
			button_ok.Text = "OK";
			button_ok.Location = new Point(206, 464);
			button_ok.Size = new Size(88, 28);
			button_ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			button_ok.Click += new EventHandler(button_ok_Click);
			button_cancel.Name = "button_cancel";
			button_cancel.Text = "Cancel";
			button_cancel.Location = new Point(300, 464);
			button_cancel.Size = new Size(88, 28);
			button_cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			button_cancel.DialogResult = DialogResult.Cancel;
			Controls.Add(panel1);
			Controls.Add(button_ok);
			Controls.Add(button_cancel);
			AcceptButton = button_ok;
			CancelButton = button_cancel;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowIcon = false;
			StartPosition = FormStartPosition.CenterScreen;
			Name = "Form_Settings";
			Text = "GSNesting settings";
			ResumeLayout(false);
		}
	}
}

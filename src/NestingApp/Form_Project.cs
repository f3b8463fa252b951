/*
 * Shows the sheets and parts of a NestingContext2 in two detail lists and lets the user choose
 * what to add next. Each button stores its code in ReturnValue1 and closes the form. Showing the
 * form again resets the code to 0, so an old choice never carries over. AddSheetRow and AddPartRow
 * append rows from a given index to the end of their list, so calling them with the count from
 * before an add shows only the new items.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DeepNestLib;

namespace NestingApp
{
	public class Form_Project : Form
	{
		/// <summary>
		/// 0 close, 1 add a sheet, 2 add parts, 3 add one joined part, 4 add parts from files.
		/// </summary>
		public int ReturnValue1 { get; set; } = 0;

		private NestingContext2 context;

		private Label label1;

		private Label label2;

		private ListView listView_sheets;

		private ListView listView_parts;

		private Button button_addsheet;

		private Button button_addparts;

		private Button button_addpart;

		private Button button_addfiles;

		private Button button_close;

		/// <summary>
		/// The ref adds nothing here, because only the object reference is copied into the field.
		/// </summary>
		public Form_Project(ref NestingContext2 co)
		{
			InitializeComponent();
			context = co;
			AddSheetRow(0);
			AddPartRow(0);
		}

		/// <summary>
		/// Formats with at most two decimals in the current culture, so 1200.5 by 600 gives "1200.5
		/// x 600".
		/// </summary>
		private static string Dim(double w, double h)
		{
			return w.ToString("0.##") + " x " + h.ToString("0.##");
		}

		public void AddSheetRow(int from)
		{
			for (int i = from; i < context.sh_items.Count; i++)
			{
				Sheet s = context.sh_items[i].item;
				listView_sheets.Items.Add(new ListViewItem(new string[2] { (i + 1).ToString(), Dim(s.WidthCalculated, s.HeightCalculated) }));
			}
		}

		public void AddPartRow(int from)
		{
			for (int i = from; i < context.part_items.Count; i++)
			{
				PartItem p = context.part_items[i];
				// The size is the unrotated extent of the outline's own points.
				PolygonBounds b = GeometryUtil.getPolygonBounds(p.item);
				listView_parts.Items.Add(new ListViewItem(new string[4] { (i + 1).ToString(), p.name, Dim(b.width, b.height), p.qnt.ToString() }));
			}
		}

		/// <summary>
		/// The dialog is shown again after every add, so the previous choice is cleared each time.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			if (Visible)
			{
				ReturnValue1 = 0;
			}
			base.OnVisibleChanged(e);
		}

		private ListView NewList(string name, int x, int w, AnchorStyles a, params string[] cols)
		{
			ListView lv = new ListView();
			lv.Name = name;
			lv.Location = new Point(x, 30);
			lv.Size = new Size(w, 330);
			lv.Anchor = a;
			lv.View = View.Details;
			lv.FullRowSelect = true;
			lv.GridLines = true;
			foreach (string c in cols)
			{
				lv.Columns.Add(c, c == "No." ? 40 : 90);
			}
			Controls.Add(lv);
			return lv;
		}

		private Button NewButton(string name, string text, int x, int ret)
		{
			Button b = new Button();
			b.Name = name;
			b.Text = text;
			b.Location = new Point(x, 372);
			b.Size = new Size(110, 28);
			b.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			// Escape runs button_close through CancelButton, so it also yields 0.
			b.Click += (s, e) => { ReturnValue1 = ret; Close(); };
			Controls.Add(b);
			return b;
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			ClientSize = new Size(700, 412);
			label1 = new Label { Name = "label1", Text = "Sheets", Location = new Point(12, 10), Size = new Size(200, 18) };
			label2 = new Label { Name = "label2", Text = "Parts", Location = new Point(268, 10), Size = new Size(200, 18) };
			Controls.Add(label1);
			Controls.Add(label2);
			listView_sheets = NewList("listView_sheets", 12, 244, AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left, "No.", "Size");
			listView_parts = NewList("listView_parts", 268, 420, AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, "No.", "Name", "Size", "Quantity");
			button_addsheet = NewButton("button_addsheet", "Add sheet", 12, 1);
			button_addparts = NewButton("button_addparts", "Add parts", 128, 2);
			button_addpart = NewButton("button_addpart", "Add one part", 244, 3);
			button_addfiles = NewButton("button_addfiles", "Add from files", 360, 4);
			button_close = NewButton("button_close", "Close", 578, 0);
			button_close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			CancelButton = button_close;
			MinimizeBox = false;
			ShowIcon = false;
			StartPosition = FormStartPosition.CenterScreen;
			Name = "Form_Project";
			Text = "GSNesting project";
			ResumeLayout(false);
		}
	}
}

/*
 * Asks how many copies of a part to nest and shows the part's bounding-box size. Quantity reads
 * the spin box after OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DeepNestLib;

namespace NestingApp
{
	public class Form_Qnt : Form
	{
		private Label label1;

		private Label label2;

		private NumericUpDown numericUpDown1;

		private Button button_ok;

		private Button button_cancel;

		public int Quantity => (int)numericUpDown1.Value;

		public Form_Qnt(int quantity, RawDetail detail)
		{
			InitializeComponent();
			RectangleF r = detail.BoundingBox();
			label1.Text = "Part " + r.Width.ToString("0.##") + " x " + r.Height.ToString("0.##");
			// Clamped into 1..100000, because setting Value outside Minimum and Maximum throws.
			// For example, 0 becomes 1.
			numericUpDown1.Value = Math.Max(1, Math.Min(quantity, (int)numericUpDown1.Maximum));
		}

		private void InitializeComponent()
		{
			label1 = new Label();
			label2 = new Label();
			numericUpDown1 = new NumericUpDown();
			button_ok = new Button();
			button_cancel = new Button();
			SuspendLayout();
			label1.Location = new Point(12, 12);
			label1.Size = new Size(236, 20);
			label1.Name = "label1";
			label2.Location = new Point(12, 44);
			label2.Size = new Size(80, 20);
			label2.Name = "label2";
			label2.Text = "Quantity:";
			numericUpDown1.Location = new Point(96, 42);
			numericUpDown1.Size = new Size(100, 20);
			numericUpDown1.Name = "numericUpDown1";
			numericUpDown1.Minimum = 1;
			numericUpDown1.Maximum = 100000;
			button_ok.Location = new Point(60, 80);
			button_ok.Size = new Size(88, 28);
			button_ok.Name = "button_ok";
			button_ok.Text = "OK";
			button_ok.DialogResult = DialogResult.OK;
			button_cancel.Location = new Point(156, 80);
			button_cancel.Size = new Size(88, 28);
			button_cancel.Name = "button_cancel";
			button_cancel.Text = "Cancel";
			button_cancel.DialogResult = DialogResult.Cancel;
			ClientSize = new Size(260, 120);
			Controls.Add(label1);
			Controls.Add(label2);
			Controls.Add(numericUpDown1);
			Controls.Add(button_ok);
			Controls.Add(button_cancel);
			AcceptButton = button_ok;
			CancelButton = button_cancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			StartPosition = FormStartPosition.CenterScreen;
			Name = "Form_Qnt";
			Text = "Quantity";
			ResumeLayout(false);
		}
	}
}

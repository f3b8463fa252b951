/*
 * About box that shows the program name and this assembly's version. Its one OK button also
 * answers Enter and Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NestingApp
{
	public class Form_About : Form
	{
		private Label label1;

		private Button button_ok;

		public Form_About()
		{
			InitializeComponent();
			label1.Text = "GSNesting\nVersion " + typeof(Form_About).Assembly.GetName().Version;
		}

		private void InitializeComponent()
		{
			label1 = new Label();
			button_ok = new Button();
			SuspendLayout();
			label1.Location = new Point(12, 12);
			label1.Size = new Size(256, 48);
			label1.Name = "label1";
			button_ok.Location = new Point(96, 70);
			button_ok.Size = new Size(88, 28);
			button_ok.Name = "button_ok";
			button_ok.Text = "OK";
			button_ok.DialogResult = DialogResult.OK;
			ClientSize = new Size(280, 110);
			Controls.Add(label1);
			Controls.Add(button_ok);
			AcceptButton = button_ok;
			CancelButton = button_ok;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			StartPosition = FormStartPosition.CenterScreen;
			Name = "Form_About";
			Text = "About GSNesting";
			ResumeLayout(false);
		}
	}
}

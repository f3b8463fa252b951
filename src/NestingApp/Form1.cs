/*
 * Shows a nesting context in a dialog, runs nesting rounds on a worker thread and closes with a
 * result code in ReturnValue1. The UI timer drives the screen: each tick moves the progress bar
 * from progressVal, which the worker writes, and calls Redraw, which restacks the sheets, applies
 * any drag and pending zoom request, and paints parts and sheets. The worker repeats NestIterate
 * until the shared stop flag is set, and after each round it refills the result list through
 * Invoke. Selecting a list row applies that candidate to the context with AssignPlacement2 and
 * refreshes the read-only statistics boxes.
 */
using DeepNestLib;
using DeepNestPort;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace NestingApp
{
	public class Form1 : Form
	{
		/// <summary>
		/// Result code read after the dialog closes: 0 from Cancel and by default, 1 from Apply, 2
		/// from button_eraseall, 3 from button_eraseprevious.
		/// </summary>
		public int ReturnValue1 { get; set; } = 0;
		public NestingContext2 contextA;

		public SvgNest nest => contextA.Nest;

		/// <summary>
		/// True when the constructor asked to start at once; Stop clears it, and while it is false
		/// the timer no longer updates the progress bar.
		/// </summary>
		private bool fstart;

		private IContainer components;

		private Button button_start;

		private Button button_stop;

		private Label label1;

		private Label label2;

		private ListView listView1;

		private Button button_apply;

		private PictureBox pictureBox1;

		private SplitContainer splitContainer1;

		private System.Windows.Forms.Timer timer1;

		private PictureBoxProgressBar progressBar1;

		private Button button_cancel;

		public DrawingContext drawContext;

		private Label toolStripStatusLabel1;

		private Label label3;

		private TextBox textBox1;

		private Label label4;

		private TextBox textBox2;

		private Label label5;

		private TextBox textBox3;

		private Label label6;

		private TextBox textBox4;

		private Label label7;

		private TextBox textBox5;

		private Label label8;

		private TextBox textBox6;

		private Label label9;

		private TextBox textBox7;

		private bool enableEdit;

		private bool drag;

		private double startx;

		private double starty;

		private double startCursorX;

		private double startCursorY;

		private ColumnHeader columnHeader1;

		private ColumnHeader columnHeader2;

		private Button button_eraseprevious;

		private Button button_eraseall;

		private ColumnHeader columnHeader3;

		private object Preview;

		private NoFitPolygon dragNfp;

		private NoFitPolygon hoveredNfp;

		private bool isInfoShow;

		private Button button_fitnext;

		private Button button_fit1;

		private Button button_fitall;

		/// <summary>
		/// Set at construction and by Fit all; the next Redraw zooms to every sheet and clears it.
		/// </summary>
		private bool isFirstRedraw;

		/// <summary>
		/// Set by the fit-one and fit-next buttons; the next Redraw zooms to sheet cur and clears
		/// it, so each request is served once.
		/// </summary>
		private bool isCur = true;

		/// <summary>
		/// Index into contextA.Sheets of the sheet to zoom to; fit-next wraps it back to 0 past the
		/// last sheet.
		/// </summary>
		private int cur;
		/// <summary>
		/// Shared with the worker thread, which reads it only after a whole iteration, so a round
		/// in progress is not interrupted.
		/// </summary>
		public bool stop;


		/// <summary>
		/// Worker thread of the active run; the worker sets it back to null when its loop ends,
		/// which is what lets StartNesting begin another run.
		/// </summary>
		private Thread th;
        /// <summary>
        /// Fraction of progress written by the worker and read by the timer, which scales it by 100
        /// for the bar.
        /// </summary>
        public float progressVal;
		/// <summary>
		/// Last percent shown from progressVal; while it stays the same the timer shows an idle
		/// animation, with tickProgress counting 0 to 90 and wrapping.
		/// </summary>
		private int preProgress;

        private int tickProgress;
        private Panel panel1;

        /// <summary>
        /// Keeps the context object the reference points to at construction. The progress bar is
        /// built here and docked into panel1, since InitializeComponent does not create it.
        /// </summary>
        public Form1(ref NestingContext2 context, bool startAtOnce)
		{
			InitializeComponent();

			//// PictureBoxProgressBar
			this.progressBar1 = new PictureBoxProgressBar();
			this.progressBar1.Dock = DockStyle.Fill;
			this.panel1.Controls.Add(this.progressBar1);


			contextA = context;
			fstart = startAtOnce;
			listView1.DoubleBuffered(true);
			drawContext = new DrawingContext(pictureBox1);
			drawContext.FocusOnMove = false;
			isFirstRedraw = true;
			isCur = false;
			cur = 0;

			ReturnValue1 = 0;
		}

		/// <summary>
		/// On the first redraw or after Fit all, fits the view to every sheet at its x,y offset;
		/// otherwise, only while isCur is set, fits sheet cur alone. The flags are cleared after
		/// fitting, so later redraws leave the view alone.
		/// </summary>
		private void fitFirstSheet()
		{
			if (contextA.Sheets.Count <= 0)
			{
				return;
			}
			if (isFirstRedraw)
			{
				GraphicsPath graphicsPath = new GraphicsPath();
				foreach (NoFitPolygon sheet in contextA.Sheets)
				{
					Matrix matrix = new Matrix();
					PointF[] array = (from z in sheet.Points
									  select new PointF((float)z.x, (float)z.y)).ToArray();
					matrix.Translate((float)sheet.x, (float)sheet.y);
					matrix.TransformPoints(array);
					graphicsPath.AddPolygon(array);
				}
				drawContext.FitToPoints(graphicsPath.PathPoints, 125);
				isFirstRedraw = false;
			}
			else
			{
				if (!isCur)
				{
					return;
				}
				GraphicsPath graphicsPath2 = new GraphicsPath();
				if (contextA.Sheets.Count > 0)
				{
					Matrix matrix2 = new Matrix();
					PointF[] array2 = (from z in contextA.Sheets[cur].Points
									   select new PointF((float)z.x, (float)z.y)).ToArray();
					matrix2.Translate((float)contextA.Sheets[cur].x, (float)contextA.Sheets[cur].y);
					matrix2.TransformPoints(array2);
					graphicsPath2.AddPolygon(array2);
				}
				drawContext.FitToPoints(graphicsPath2.PathPoints, 125);
				isCur = false;
			}
		}
		/// <summary>
		/// Repaints the whole view on each timer tick. Sheets are first restacked: the first at 0,0
		/// and each next one below the one before, aligned on the first's left edge and spaced by
		/// 5% of the first's height. For example, with bounds at y 0, a first sheet of height 100
		/// gives gap 5; a second of height 50 gets offset 55 and spans -55 to -5; a third of height
		/// 80 gets offset 140 and spans -140 to -60.
		/// </summary>
		public void Redraw()
		{
			if (contextA.Sheets.Count > 0)
			{
				PolygonBounds firstBounds = GeometryUtil.getPolygonBounds(contextA.Sheets[0]);
				contextA.Sheets[0].x = 0.0;
				contextA.Sheets[0].y = 0.0;
				double offset = 0.0;
				double gap = firstBounds.height * 0.05;
				for (int i = 1; i < contextA.Sheets.Count; i++)
				{
					NoFitPolygon sheet = contextA.Sheets[i];
					PolygonBounds bounds = GeometryUtil.getPolygonBounds(sheet);
					offset = offset + bounds.height + gap;
					sheet.x = firstBounds.x - bounds.x;
					sheet.y = firstBounds.y - bounds.y - offset;
				}
			}

			// Cursor position in drawing coordinates; a dragged part moves by the cursor's
			// displacement since mouse down.
			Point temp = pictureBox1.PointToClient(Cursor.Position);
			PointF mouseP = drawContext.BackTransform(temp);



			drawContext.Update();
			if (drag && dragNfp != null)
			{
				dragNfp.x = startx + (mouseP.X - startCursorX);
				dragNfp.y = starty + (mouseP.Y - startCursorY);
			}
			drawContext.gr.SmoothingMode = SmoothingMode.AntiAlias;
			drawContext.gr.Clear(Color.White);
			drawContext.gr.ResetTransform();
			drawContext.gr.DrawLine(Pens.Red, drawContext.Transform(new PointF(0f, 0f)), drawContext.Transform(new PointF(1000f, 0f)));
			drawContext.gr.DrawLine(Pens.Blue, drawContext.Transform(new PointF(0f, 0f)), drawContext.Transform(new PointF(0f, 1000f)));
			// Z sets paint order below: every part gets 0 and the dragged part 1, so it is painted
			// last, on top.
			foreach (NoFitPolygon polygon in contextA.Polygons)
			{
				polygon.Z = 0;
			}
			if (dragNfp != null)
			{
				dragNfp.Z = 1;
			}
			fitFirstSheet();
			// Union drops duplicates between parts and sheets; unfitted parts are skipped, while
			// sheets are always drawn.
			foreach (NoFitPolygon item in contextA.Polygons.Union(contextA.Sheets).OrderBy((NoFitPolygon z) => z.Z))
			{
				if (!(item is Sheet) && !item.fitted)
				{
					continue;
				}
				using GraphicsPath graphicsPath = new GraphicsPath();
				if (item.Points != null && item.Points.Any())
				{
					using Matrix matrix = new Matrix();
					matrix.Translate((float)item.x, (float)item.y);
					// With the default prepend order the rotation applies first, so points turn
					// about the part's own origin and then move to x,y.
					matrix.Rotate(item.rotation);
					PointF[] array = item.Points.Select((SvgPoint z) => new PointF((float)z.x, (float)z.y)).ToArray();
					matrix.TransformPoints(array);
					graphicsPath.AddPolygon(array.Select((PointF z) => drawContext.Transform(z)).ToArray());
					// Children go into the same path with the same matrix, so under the path's
					// default alternate fill they show as holes.
					if (item.children != null)
					{
						foreach (NoFitPolygon child in item.children)
						{
							PointF[] array2 = child.Points.Select((SvgPoint z) => new PointF((float)z.x, (float)z.y)).ToArray();
							matrix.TransformPoints(array2);
							graphicsPath.AddPolygon(array2.Select((PointF z) => drawContext.Transform(z)).ToArray());
						}
					}
					// Points are already in screen pixels through drawContext.Transform, so the
					// graphics transform must be identity here.
					drawContext.gr.ResetTransform();
					// Sheets are only outlined; parts are filled, in blue while hovered or
					// dragged.
					if (!contextA.Sheets.Contains(item))
					{
						if (item == hoveredNfp || dragNfp == item)
						{
							drawContext.gr.FillPath(Brushes.Blue, graphicsPath);
						}
						else
						{
							using SolidBrush brush = new SolidBrush(MyPlugin.Config2.colorD);
							drawContext.gr.FillPath(brush, graphicsPath);
						}
					}
					drawContext.gr.DrawPath(Pens.Black, graphicsPath);
					// The utilization label is only for sheets, and only once the nest has
					// produced results.
					if (!(item is Sheet) || nest == null || !nest.nests.Any())
					{
						continue;
					}
					double sheetArea = 0.0;
					double partsArea = 0.0;
					bool sheetFound = false;
					SheetPlacement sheetPlacement = nest.nests.First();
					// Utilization per sheet: the placed part area over the area of this sheet,
					// taken from the first nest's first placement set. For example, parts of 600
					// on a sheet of 1000 give 60%. If no entry matches, sheetArea stays 0 and
					// sheetFound stays false, so the text is not drawn.
					foreach (SheetPlacementItem sheetItem in sheetPlacement.placements.First())
					{
						int sid = sheetItem.sheetId;
						if (sid == item.id)
						{
							NoFitPolygon sheet = contextA.Sheets.FirstOrDefault((NoFitPolygon z) => z.id == sid);
							if (sheet == null)
							{
								continue;
							}
							sheetArea += Math.Abs(GeometryUtil.polygonArea(sheet));
							sheetFound = true;
							foreach (PlacementItem sitem in sheetItem.sheetplacements)
							{
								NoFitPolygon part = contextA.Polygons.FirstOrDefault((NoFitPolygon z) => z.id == sitem.id);
								if (part != null)
								{
									partsArea += Math.Abs(GeometryUtil.polygonArea(part));
								}
							}
						}
					}
					double utilization = Math.Abs(Math.Round(100.0 * (partsArea / sheetArea), 2));
					// The label sits 30 units lower in y than the sheet's first outline point,
					// measured in drawing coordinates before mapping to the screen.
					PointF point = drawContext.Transform(new PointF(array[0].X, array[0].Y - 30f));
					if (sheetFound && isInfoShow)
					{
						drawContext.gr.DrawString("util: " + utilization + "%", Font, Brushes.Black, point);
					}
				}
			}
			drawContext.Setup();
		}
		private void button_start_Click(object sender, EventArgs e)
		{
			StartNesting();
		}

		/// <summary>
		/// Only stores the value, so it is cheap to call from the worker; the timer shows it on the
		/// UI thread.
		/// </summary>
		internal void displayProgress(float progress)
		{
			this.progressVal = progress;
		}

		/// <summary>
		/// ReorderSheets runs on every call, even when a run is active and the method returns at
		/// once.
		/// </summary>
		private void StartNesting()
		{
			contextA.ReorderSheets();
			if (th != null)
			{
				return;
			}
			// A start after Stop clears the flag and lets Stop end this run as well.
			stop = false;
			button_stop.Enabled = true;
			th = new Thread(delegate ()
			{
				try
				{
					contextA.StartNest();
					Background.displayProgress = new Action<float>(displayProgress);
					int iteration = 0;
					// The body runs before stop is checked, so a Stop pressed mid-round ends the
					// run after that round finishes.
					do
					{
						Stopwatch stopwatch = new Stopwatch();
						stopwatch.Start();
						contextA.NestIterate();
						UpdateNestsList();
						// Marks the round as complete, so the next tick shows a full bar.
						displayProgress(1f);
						// The labels are written on the UI thread through Invoke, as the list is;
						// the IsHandleCreated checks skip them while the control has no window
						// handle.
						if (label1.IsHandleCreated)
						{
							label1.Invoke(new Action(delegate { label1.Text = iteration.ToString(); }));
						}
						iteration++;
						stopwatch.Stop();
						if (toolStripStatusLabel1.IsHandleCreated)
						{
							toolStripStatusLabel1.Invoke(new Action(delegate { toolStripStatusLabel1.Text = "Nesting time: " + stopwatch.ElapsedMilliseconds.ToString() + "ms"; }));
						}
					}
					while (!stop);
				}
				catch
				{
				}
				// Reached whether the loop ends through stop or through an exception, so Start can
				// launch a new run afterward.
				th = null;
			});
			// A background thread does not keep the process alive once the UI exits.
			th.IsBackground = true;
			th.Start();
		}

		/// <summary>
		/// Rebuilds the result list on the UI thread. Each candidate is applied to the context to
		/// read its placed part count for its row, numbered from 1; the first candidate is applied
		/// last so the context and statistics show it, and selecting row 1 then fires
		/// listView1_SelectedIndexChanged.
		/// </summary>
		private void UpdateNestsList()
		{
			// Invoke needs a window handle, so without one the list is left unchanged.
			if (nest == null || !listView1.IsHandleCreated)
			{
				return;
			}
			listView1.Invoke(new Action(delegate
			{
				listView1.BeginUpdate();
				listView1.Items.Clear();
				int row = 1;
				foreach (SheetPlacement candidate in nest.nests)
				{
					contextA.AssignPlacement2(candidate);
					listView1.Items.Add(new ListViewItem(new string[3]
					{
						row.ToString(),
						contextA.PlacedPartsCount + "/" + contextA.Polygons.Count,
						(!candidate.fitness.HasValue) ? "(null)" : candidate.fitness.Value.ToString("N5")
					})
					{
						Tag = candidate
					});
					row++;
				}
				contextA.AssignPlacement2(nest.nests[0]);
				textBox1.Text = contextA.Sheets.Count.ToString();
				textBox2.Text = Math.Abs(contextA.totalSheetsArea2).ToString("#,0.00");
				textBox3.Text = contextA.PlacedPartsCount + "/" + contextA.Polygons.Count;
				textBox4.Text = Math.Abs(contextA.placedPartsArea).ToString("#,0.00");
				textBox5.Text = string.Format("{0}%", Math.Round(contextA.MaterialUtilization * 100.0, 2));
				textBox6.Text = Math.Abs(contextA.placedPartsPerimeter).ToString("#,0.00");
				textBox7.Text = contextA.emptySheetsCount.ToString();
				listView1.EndUpdate();
				listView1.Items[0].Selected = true;
			}));
		}

		/// <summary>
		/// Applying the selected candidate changes the context that Redraw paints, so the view
		/// follows the selection on the next tick.
		/// </summary>
		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (listView1.SelectedItems.Count > 0)
			{
				SheetPlacement s = listView1.SelectedItems[0].Tag as SheetPlacement;
				contextA.AssignPlacement2(s);
				textBox1.Text = contextA.Sheets.Count.ToString();
				textBox2.Text = Math.Abs(contextA.totalSheetsArea2).ToString("#,0.00");
				textBox3.Text = contextA.PlacedPartsCount + "/" + contextA.Polygons.Count;
				textBox4.Text = Math.Abs(contextA.placedPartsArea).ToString("#,0.00");
				textBox5.Text = string.Format("{0}%", Math.Round(contextA.MaterialUtilization * 100.0, 2));
				textBox6.Text = Math.Abs(contextA.placedPartsPerimeter).ToString("#,0.00");
				textBox7.Text = contextA.emptySheetsCount.ToString();
			}
		}

		/// <summary>
		/// Re-enables the closing buttons; the worker notices the flag only after its current
		/// round.
		/// </summary>
		private void button_stop_Click(object sender, EventArgs e)
		{
			stop = true;
			fstart = false;
			button_stop.Enabled = false;
			button_apply.Enabled = true;
			button_eraseall.Enabled = true;
			button_eraseprevious.Enabled = true;
		}

		/// <summary>
		/// With fstart, the closing buttons stay disabled until Stop and nesting begins at once;
		/// otherwise any results already in the context are listed, the first row is selected and
		/// Stop is hidden.
		/// </summary>
		private void Form1_Shown(object sender, EventArgs e)
		{
			if (fstart)
			{
				button_apply.Enabled = false;
				button_eraseall.Enabled = false;
				button_eraseprevious.Enabled = false;
				StartNesting();
				return;
			}
			UpdateNestsList();
			if (listView1.Items.Count > 0)
			{
				listView1.Items[0].Selected = true;
				listView1.Select();
				button_apply.Enabled = true;
			}
			button_stop.Visible = false;
			button_eraseall.Enabled = true;
			button_eraseprevious.Enabled = true;
		}

		private void button_apply_Click(object sender, EventArgs e)
		{
			ReturnValue1 = 1;
			Close();
		}

		/// <summary>
		/// The bar updates only during an auto-started run that has not been stopped. For example,
		/// progressVal 0.5 shows 50; if the next tick still reads 50, the bar shows the idle value
		/// from tickProgress instead. Redraw runs on every tick regardless.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			if (!stop && fstart)
			{
				if (preProgress == (int)Math.Round(progressVal * 100f))
				{
					progressBar1.Value = tickProgress;
					tickProgress++;
					if (tickProgress > 90)
					{
						tickProgress = 0;
					}
					progressBar1.UpdateImg0();
				}
				else
				{
					tickProgress = 0;
					preProgress = (int)Math.Round(progressVal * 100f);
					progressBar1.Value = preProgress;
					progressBar1.UpdateImg();
				}
			}
			Redraw();
		}

		/// <summary>
		/// Ends any drag and gives the mouse wheel back to the view.
		/// </summary>
		private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
		{
			drag = false;
			dragNfp = null;
			drawContext.EnableWheel = true;
		}

		/// <summary>
		/// Starting a drag needs the left button, a hovered part and editing enabled; the part's
		/// position and the cursor are recorded in drawing coordinates for Redraw, and the wheel is
		/// turned off meanwhile.
		/// </summary>
		private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
		{
			Point point = pictureBox1.PointToClient(Cursor.Position);
			if (e.Button == MouseButtons.Left && hoveredNfp != null && enableEdit)
			{
				dragNfp = hoveredNfp;
				startx = dragNfp.x;
				starty = dragNfp.y;
				drag = true;
				drawContext.EnableWheel = false;
				PointF pointF = drawContext.BackTransform(point);
				startCursorX = pointF.X;
				startCursorY = pointF.Y;
			}
		}

		/// <summary>
		/// Also sets stop, so a running worker ends after its current round.
		/// </summary>
		private void button_cancel_Click(object sender, EventArgs e)
		{
			stop = true;
			ReturnValue1 = 0;
			Close();
		}

		private void button_eraseall_Click(object sender, EventArgs e)
		{
			ReturnValue1 = 2;
			Close();
		}

		private void button_eraseprevious_Click(object sender, EventArgs e)
		{
			ReturnValue1 = 3;
			Close();
		}

		/// <summary>
		/// Served by fitFirstSheet on the next Redraw.
		/// </summary>
		private void button_fitall_Click(object sender, EventArgs e)
		{
			isFirstRedraw = true;
		}

		private void button_fit1_Click(object sender, EventArgs e)
		{
			cur = 0;
			isCur = true;
		}

		private void button_fitnext_Click(object sender, EventArgs e)
		{
			cur++;
			if (cur >= contextA.Sheets.Count)
			{
				cur = 0;
			}
			isCur = true;
		}

		// A run that Start resumed may still be going when the dialog closes; it ends here.
		private void Form1_FormClosed(object sender, FormClosedEventArgs e)
		{
			stop = true;
		}

		/// <summary>
		/// components holds the timer, so disposing it stops the ticks.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sizes, positions and texts come from the form's resources through ApplyResources. The
		/// timer is enabled here, so ticks and redraws begin once the message loop runs. Apply and
		/// both erase buttons also carry DialogResult.OK and Cancel carries DialogResult.Cancel,
		/// besides the code in ReturnValue1.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(Form1));
			splitContainer1 = new SplitContainer();
			listView1 = new ListView();
			columnHeader1 = new ColumnHeader();
			columnHeader2 = new ColumnHeader();
			columnHeader3 = new ColumnHeader();
			button_fitnext = new Button();
			button_fit1 = new Button();
			button_fitall = new Button();
			pictureBox1 = new PictureBox();
			button_start = new Button();
			button_stop = new Button();
			label1 = new Label();
			label2 = new Label();
			button_apply = new Button();
			timer1 = new System.Windows.Forms.Timer(components);
			button_cancel = new Button();
			toolStripStatusLabel1 = new Label();
			label3 = new Label();
			textBox1 = new TextBox();
			label4 = new Label();
			textBox2 = new TextBox();
			label5 = new Label();
			textBox3 = new TextBox();
			label6 = new Label();
			textBox4 = new TextBox();
			label7 = new Label();
			textBox5 = new TextBox();
			label8 = new Label();
			textBox6 = new TextBox();
			label9 = new Label();
			textBox7 = new TextBox();
			button_eraseprevious = new Button();
			button_eraseall = new Button();
			panel1 = new Panel();
			((ISupportInitialize)splitContainer1).BeginInit();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			((ISupportInitialize)pictureBox1).BeginInit();
			SuspendLayout();
			componentResourceManager.ApplyResources(splitContainer1, "splitContainer1");
			splitContainer1.Name = "splitContainer1";
			splitContainer1.Panel1.Controls.Add(listView1);
			splitContainer1.Panel2.Controls.Add(button_fitnext);
			splitContainer1.Panel2.Controls.Add(button_fit1);
			splitContainer1.Panel2.Controls.Add(button_fitall);
			splitContainer1.Panel2.Controls.Add(pictureBox1);
			listView1.Columns.AddRange(new ColumnHeader[3] { columnHeader1, columnHeader2, columnHeader3 });
			componentResourceManager.ApplyResources(listView1, "listView1");
			listView1.FullRowSelect = true;
			listView1.GridLines = true;
			listView1.HideSelection = false;
			listView1.Name = "listView1";
			listView1.UseCompatibleStateImageBehavior = false;
			listView1.View = View.Details;
			listView1.SelectedIndexChanged += new System.EventHandler(listView1_SelectedIndexChanged);
			componentResourceManager.ApplyResources(columnHeader1, "columnHeader1");
			componentResourceManager.ApplyResources(columnHeader2, "columnHeader2");
			componentResourceManager.ApplyResources(columnHeader3, "columnHeader3");
			componentResourceManager.ApplyResources(button_fitnext, "button_fitnext");
			button_fitnext.Name = "button_fitnext";
			button_fitnext.UseVisualStyleBackColor = true;
			button_fitnext.Click += new System.EventHandler(button_fitnext_Click);
			componentResourceManager.ApplyResources(button_fit1, "button_fit1");
			button_fit1.Name = "button_fit1";
			button_fit1.UseVisualStyleBackColor = true;
			button_fit1.Click += new System.EventHandler(button_fit1_Click);
			componentResourceManager.ApplyResources(button_fitall, "button_fitall");
			button_fitall.Name = "button_fitall";
			button_fitall.UseVisualStyleBackColor = true;
			button_fitall.Click += new System.EventHandler(button_fitall_Click);
			componentResourceManager.ApplyResources(pictureBox1, "pictureBox1");
			pictureBox1.BorderStyle = BorderStyle.FixedSingle;
			pictureBox1.Name = "pictureBox1";
			pictureBox1.TabStop = false;
			pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(pictureBox1_MouseDown);
			pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(pictureBox1_MouseUp);
			componentResourceManager.ApplyResources(button_start, "button_start");
			button_start.Name = "button_start";
			button_start.UseVisualStyleBackColor = true;
			button_start.Click += new System.EventHandler(button_start_Click);
			componentResourceManager.ApplyResources(button_stop, "button_stop");
			button_stop.Name = "button_stop";
			button_stop.UseVisualStyleBackColor = true;
			button_stop.Click += new System.EventHandler(button_stop_Click);
			componentResourceManager.ApplyResources(label1, "label1");
			label1.Name = "label1";
			componentResourceManager.ApplyResources(label2, "label2");
			label2.Name = "label2";
			componentResourceManager.ApplyResources(button_apply, "button_apply");
			button_apply.DialogResult = DialogResult.OK;
			button_apply.Name = "button_apply";
			button_apply.UseVisualStyleBackColor = true;
			button_apply.Click += new System.EventHandler(button_apply_Click);
			timer1.Enabled = true;
			timer1.Tick += new System.EventHandler(timer1_Tick);
			componentResourceManager.ApplyResources(button_cancel, "button_cancel");
			button_cancel.DialogResult = DialogResult.Cancel;
			button_cancel.Name = "button_cancel";
			button_cancel.UseVisualStyleBackColor = true;
			button_cancel.Click += new System.EventHandler(button_cancel_Click);
			componentResourceManager.ApplyResources(toolStripStatusLabel1, "toolStripStatusLabel1");
			toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			componentResourceManager.ApplyResources(label3, "label3");
			label3.Name = "label3";
			componentResourceManager.ApplyResources(textBox1, "textBox1");
			textBox1.Name = "textBox1";
			textBox1.ReadOnly = true;
			componentResourceManager.ApplyResources(label4, "label4");
			label4.Name = "label4";
			componentResourceManager.ApplyResources(textBox2, "textBox2");
			textBox2.Name = "textBox2";
			textBox2.ReadOnly = true;
			componentResourceManager.ApplyResources(label5, "label5");
			label5.Name = "label5";
			componentResourceManager.ApplyResources(textBox3, "textBox3");
			textBox3.Name = "textBox3";
			textBox3.ReadOnly = true;
			componentResourceManager.ApplyResources(label6, "label6");
			label6.Name = "label6";
			componentResourceManager.ApplyResources(textBox4, "textBox4");
			textBox4.Name = "textBox4";
			textBox4.ReadOnly = true;
			componentResourceManager.ApplyResources(label7, "label7");
			label7.Name = "label7";
			componentResourceManager.ApplyResources(textBox5, "textBox5");
			textBox5.Name = "textBox5";
			textBox5.ReadOnly = true;
			componentResourceManager.ApplyResources(label8, "label8");
			label8.Name = "label8";
			componentResourceManager.ApplyResources(textBox6, "textBox6");
			textBox6.Name = "textBox6";
			textBox6.ReadOnly = true;
			componentResourceManager.ApplyResources(label9, "label9");
			label9.Name = "label9";
			componentResourceManager.ApplyResources(textBox7, "textBox7");
			textBox7.Name = "textBox7";
			textBox7.ReadOnly = true;
			componentResourceManager.ApplyResources(button_eraseprevious, "button_eraseprevious");
			button_eraseprevious.DialogResult = DialogResult.OK;
			button_eraseprevious.Name = "button_eraseprevious";
			button_eraseprevious.UseVisualStyleBackColor = true;
			button_eraseprevious.Click += new System.EventHandler(button_eraseprevious_Click);
			componentResourceManager.ApplyResources(button_eraseall, "button_eraseall");
			button_eraseall.DialogResult = DialogResult.OK;
			button_eraseall.Name = "button_eraseall";
			button_eraseall.UseVisualStyleBackColor = true;
			button_eraseall.Click += new System.EventHandler(button_eraseall_Click);
			componentResourceManager.ApplyResources(panel1, "panel1");
			panel1.Name = "panel1";
			componentResourceManager.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(panel1);
			Controls.Add(button_eraseprevious);
			Controls.Add(button_eraseall);
			Controls.Add(textBox6);
			Controls.Add(textBox5);
			Controls.Add(label8);
			Controls.Add(textBox4);
			Controls.Add(label7);
			Controls.Add(textBox2);
			Controls.Add(label6);
			Controls.Add(textBox3);
			Controls.Add(label4);
			Controls.Add(label5);
			Controls.Add(textBox7);
			Controls.Add(label9);
			Controls.Add(textBox1);
			Controls.Add(label3);
			Controls.Add(button_cancel);
			Controls.Add(splitContainer1);
			Controls.Add(toolStripStatusLabel1);
			Controls.Add(button_apply);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(button_stop);
			Controls.Add(button_start);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "Form1";
			ShowIcon = false;
			base.FormClosed += new System.Windows.Forms.FormClosedEventHandler(Form1_FormClosed);
			base.Shown += new System.EventHandler(Form1_Shown);
			splitContainer1.Panel1.ResumeLayout(false);
			splitContainer1.Panel2.ResumeLayout(false);
			((ISupportInitialize)splitContainer1).EndInit();
			splitContainer1.ResumeLayout(false);
			((ISupportInitialize)pictureBox1).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}

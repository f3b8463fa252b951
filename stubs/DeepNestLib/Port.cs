// Stand-in for the outside nesting library (DeepNestPort): drawing view, progress bar and the library's own window.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DeepNestLib;

namespace DeepNestPort
{
    public class DrawingContext
    {
        public PictureBox box;
        public Bitmap bmp;
        public Graphics gr;
        public bool EnableWheel = true;
        public bool FocusOnMove = true;

        // Pixel = (X * zoom + ox, oy - Y * zoom): y grows upwards as in a drawing.
        private float zoom = 1, ox, oy;

        public DrawingContext(PictureBox box)
        {
            this.box = box;
            oy = box.Height;
            Update();
            box.MouseMove += (s, e) => { if (FocusOnMove) box.Focus(); };
            box.MouseWheel += (s, e) =>
            {
                if (!EnableWheel) return;
                // Zoom about the cursor: the drawing point under it stays under it.
                var p = BackTransform(e.Location);
                zoom *= e.Delta > 0 ? 1.2f : 1 / 1.2f;
                ox = e.X - p.X * zoom;
                oy = e.Y + p.Y * zoom;
            };
        }

        public void Update()
        {
            int w = Math.Max(1, box.Width), h = Math.Max(1, box.Height);
            if (bmp != null && bmp.Width == w && bmp.Height == h) return;
            gr?.Dispose();
            bmp = new Bitmap(w, h);
            gr = Graphics.FromImage(bmp);
        }

        public void Setup()
        {
            box.Image = bmp;
            box.Refresh();
        }

        public PointF Transform(PointF p)
        {
            return new PointF(p.X * zoom + ox, oy - p.Y * zoom);
        }

        public PointF BackTransform(PointF p)
        {
            return new PointF((p.X - ox) / zoom, (oy - p.Y) / zoom);
        }

        public void FitToPoints(PointF[] points, int margin)
        {
            if (points == null || points.Length == 0) return;
            float minX = points.Min(p => p.X), maxX = points.Max(p => p.X);
            float minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
            float w = Math.Max(maxX - minX, 1e-3f), h = Math.Max(maxY - minY, 1e-3f);
            float aw = Math.Max(box.Width - 2 * margin, 10), ah = Math.Max(box.Height - 2 * margin, 10);
            zoom = Math.Min(aw / w, ah / h);
            ox = box.Width / 2f - (minX + maxX) / 2 * zoom;
            oy = box.Height / 2f + (minY + maxY) / 2 * zoom;
        }
    }

    public class PictureBoxProgressBar : PictureBox
    {
        public int Value;

        // Bar filled to Value percent.
        public void UpdateImg()
        {
            Draw((g, w, h) => g.FillRectangle(Brushes.LimeGreen, 0, 0, w * Math.Max(0, Math.Min(100, Value)) / 100, h));
        }

        // Idle sweep: a short block starting at Value percent.
        public void UpdateImg0()
        {
            Draw((g, w, h) => g.FillRectangle(Brushes.LimeGreen, w * Math.Max(0, Math.Min(100, Value)) / 100, 0, Math.Max(1, w / 10), h));
        }

        private void Draw(Action<Graphics, int, int> fill)
        {
            int w = Math.Max(1, ClientSize.Width), h = Math.Max(1, ClientSize.Height);
            var bmp = new Bitmap(w, h);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                fill(g, w, h);
                g.DrawRectangle(Pens.Gray, 0, 0, w - 1, h - 1);
            }
            var old = Image;
            Image = bmp;
            old?.Dispose();
        }
    }

    public static class ControlExtensions
    {
        public static void DoubleBuffered(this Control c, bool enabled)
        {
            typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, enabled, null);
        }
    }

    /// <summary>
    /// An empty window titled DeepNest that holds a new NestingContext. None of the library form's
    /// own controls or nesting actions exist here.
    /// </summary>
    public class Form1 : Form
    {
        public NestingContext context = new NestingContext();

        public Form1()
        {
            Text = "DeepNest";
        }
    }
}

// Stand-in for System.Windows.Forms.DataVisualization.Charting, whose Mono copy throws
// NotImplementedException from ChartAreas.Add and Series.Add. It is not the framework's chart
// control: it holds only what SharpLockLibrary and ViewPlotsForm call, and paints each series
// as a line in its colour and width, with the left title and a small legend of series names.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { Line }

    public enum ChartDashStyle { Dot }

    public enum LegendStyle { Column }

    public enum Docking { Left }

    public enum ChartColorPalette { Grayscale }

    public abstract class ChartNamedElement
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A plain list that also finds an element by name. An element may stand in several charts'
    /// collections at once.
    /// </summary>
    public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        public T this[string name]
        {
            get
            {
                T element = this.FirstOrDefault(e => e.Name == name);
                if (element == null)
                    throw new ArgumentException("No chart element is named " + name);
                return element;
            }
        }
    }

    public class DataPointCollection : Collection<double>
    {
        public void AddY(double yValue)
        {
            Add(yValue);
        }
    }

    public class Series : ChartNamedElement
    {
        public Series()
        {
            Points = new DataPointCollection();
            BorderWidth = 1;
        }

        public string ChartArea { get; set; }
        public SeriesChartType ChartType { get; set; }
        public Color Color { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public string Legend { get; set; }
        public ChartDashStyle LabelBorderDashStyle { get; set; }
        public int LabelBorderWidth { get; set; }
        public DataPointCollection Points { get; private set; }
    }

    public class Axis
    {
        public Axis()
        {
            IsStartedFromZero = true;
        }

        public StringAlignment TitleAlignment { get; set; }
        public bool IsStartedFromZero { get; set; }
    }

    public class ChartArea : ChartNamedElement
    {
        public ChartArea()
        {
            AxisX = new Axis();
            AxisY = new Axis();
            AxisY2 = new Axis();
        }

        public Axis AxisX { get; private set; }
        public Axis AxisY { get; private set; }
        public Axis AxisY2 { get; private set; }
    }

    public class Legend : ChartNamedElement
    {
        public LegendStyle LegendStyle { get; set; }
        public StringAlignment Alignment { get; set; }
    }

    public class Title : ChartNamedElement
    {
        public string Text { get; set; }
        public Docking Docking { get; set; }
    }

    public class Chart : Control, ISupportInitialize
    {
        private static readonly Color[] defaultColors = { Color.DimGray, Color.Gray, Color.DarkGray, Color.Silver };

        public Chart()
        {
            Series = new ChartNamedElementCollection<Series>();
            ChartAreas = new ChartNamedElementCollection<ChartArea>();
            Legends = new ChartNamedElementCollection<Legend>();
            Titles = new ChartNamedElementCollection<Title>();
            BackSecondaryColor = Color.White;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public ChartNamedElementCollection<Series> Series { get; private set; }
        public ChartNamedElementCollection<ChartArea> ChartAreas { get; private set; }
        public ChartNamedElementCollection<Legend> Legends { get; private set; }
        public ChartNamedElementCollection<Title> Titles { get; private set; }
        /// <summary>
        /// Stored but never read: a series without its own Color takes grays from defaultColors in
        /// turn, whatever palette is set, while the framework chart colours it from the chosen
        /// palette.
        /// </summary>
        public ChartColorPalette Palette { get; set; }
        public Color BackSecondaryColor { get; set; }

        /// <summary>
        /// Only repaints here, whereas the framework chart also resets its automatically calculated
        /// axis values.
        /// </summary>
        public void ResetAutoValues()
        {
            Invalidate();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Rectangle plot = new Rectangle(Titles.Count > 0 ? 24 : 4, 4, Width - (Legends.Count > 0 ? 110 : 8), Height - 8);
            plot.Width -= plot.X;
            if (plot.Width < 2 || plot.Height < 2)
                return;

            foreach (Title title in Titles.Where(t => t.Docking == Docking.Left))
            {
                var state = g.Save();
                g.TranslateTransform(2, Height / 2f);
                g.RotateTransform(-90);
                using (var format = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString((title.Text ?? "").Replace("\\n", "\n"), Font, Brushes.Black, 0, 0, format);
                g.Restore(state);
            }

            using (var back = new SolidBrush(BackSecondaryColor))
                g.FillRectangle(back, plot);
            g.DrawRectangle(Pens.Gray, plot);

            var drawn = Series.Where(s => s.Points.Count > 0).ToList();
            if (drawn.Count > 0)
            {
                // All series share one plot, scaled only from the first chart area's Y axis; their
                // ChartArea names and AxisY2 are ignored, whereas the framework chart draws each
                // series in its named area.
                bool fromZero = ChartAreas.Count > 0 && ChartAreas[0].AxisY.IsStartedFromZero;
                double min = drawn.Min(s => s.Points.Min()), max = drawn.Max(s => s.Points.Max());
                if (fromZero)
                {
                    min = Math.Min(min, 0);
                    max = Math.Max(max, 0);
                }
                if (max - min < 1e-9)
                {
                    min -= 1;
                    max += 1;
                }
                g.DrawString(max.ToString("0.##"), Font, Brushes.Black, plot.X + 2, plot.Y);
                g.DrawString(min.ToString("0.##"), Font, Brushes.Black, plot.X + 2, plot.Bottom - Font.Height);
                int longest = drawn.Max(s => s.Points.Count);
                for (int index = 0; index < drawn.Count; index++)
                {
                    Series series = drawn[index];
                    var points = series.Points.Select((y, i) => new PointF(
                        plot.X + (longest > 1 ? i * (plot.Width - 1f) / (longest - 1) : 0),
                        plot.Bottom - 1 - (float)((y - min) / (max - min) * (plot.Height - 2)))).ToArray();
                    using (var pen = new Pen(SeriesColor(series, index), series.BorderWidth))
                    {
                        if (points.Length > 1)
                            g.DrawLines(pen, points);
                        else
                            g.DrawEllipse(pen, points[0].X - 1, points[0].Y - 1, 2, 2);
                    }
                }
            }

            if (Legends.Count > 0)
            {
                int y = 6;
                for (int index = 0; index < Series.Count; index++)
                {
                    using (var brush = new SolidBrush(SeriesColor(Series[index], index)))
                        g.FillRectangle(brush, plot.Right + 8, y + 4, 12, 4);
                    g.DrawString(Series[index].Name, Font, Brushes.Black, plot.Right + 24, y);
                    y += Font.Height + 2;
                }
            }
        }

        private static Color SeriesColor(Series series, int index)
        {
            return series.Color.IsEmpty ? defaultColors[index % defaultColors.Length] : series.Color;
        }
    }
}

// Stand-in for the .NET Framework's Chart control (System.Windows.Forms.DataVisualization.Charting),
// handing the drawing to ZedGraph. Mono's copy of that assembly is unfinished: Chart.BeginInit,
// ChartAreas.Add, Series.Add and SaveImage throw NotImplementedException there. Only the types and
// members that AFE_AmplHistoPlot.cs uses are given: the enabled series of the first chart area are
// drawn as lines in their colours, named in the legend, on axes with the set ranges.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Zed = ZedGraph;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        // Every series is drawn as a plain line, whatever its type.
        FastLine
    }

    public enum ChartColorPalette
    {
        None,
        Grayscale
    }

    public enum ChartImageFormat
    {
        /// <summary>
        /// Bmp is the only value defined here, so any other value passed to SaveImage is a cast
        /// number and is refused; the framework's enum also has Png, Jpeg, Gif, Tiff and Emf, among
        /// others.
        /// </summary>
        Bmp
    }

    /// <summary>
    /// Chart element found by name in its collection; any change redraws the chart holding it.
    /// </summary>
    public abstract class ChartNamedElement
    {
        private string m_name = "";

        public string Name
        {
            get { return m_name; }
            set { m_name = value ?? ""; invalidate(); }
        }

        internal Chart Owner { get; set; }

        internal void invalidate()
        {
            if (Owner != null)
                Owner.Invalidate();
        }
    }

    /// <summary>
    /// Collection of named elements; an element added without a name gets "prefix1", "prefix2"...
    /// as in the framework.
    /// </summary>
    public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        private readonly Chart m_chart;
        private readonly string m_prefix;

        internal ChartNamedElementCollection(Chart x_chart, string x_prefix)
        {
            m_chart = x_chart;
            m_prefix = x_prefix;
        }

        public T this[string x_name]
        {
            get
            {
                T element = find(x_name);
                if (element == null)
                    throw new ArgumentException("A chart element with the name '" + x_name + "' could not be found in the '" + GetType().Name + "'.");
                return element;
            }
        }

        internal T find(string x_name)
        {
            foreach (T element in this)
            {
                if (element.Name == x_name)
                    return element;
            }
            return null;
        }

        protected override void InsertItem(int x_index, T x_item)
        {
            if (x_item.Name == "")
            {
                int number = Count + 1;
                while (find(m_prefix + number) != null)
                    number++;
                x_item.Name = m_prefix + number;
            }
            x_item.Owner = m_chart;
            base.InsertItem(x_index, x_item);
            m_chart.Invalidate();
        }
    }

    public class ChartAreaCollection : ChartNamedElementCollection<ChartArea>
    {
        internal ChartAreaCollection(Chart x_chart) : base(x_chart, "ChartArea") { }
    }

    public class SeriesCollection : ChartNamedElementCollection<Series>
    {
        internal SeriesCollection(Chart x_chart) : base(x_chart, "Series") { }
    }

    public class LegendCollection : ChartNamedElementCollection<Legend>
    {
        internal LegendCollection(Chart x_chart) : base(x_chart, "Legend") { }
    }

    /// <summary>
    /// Axis range, NaN (the default) meaning automatic, and log scale.
    /// </summary>
    public class Axis
    {
        private readonly ChartArea m_area;
        private double m_minimum = double.NaN;
        private double m_maximum = double.NaN;
        private bool m_isLogarithmic;

        internal Axis(ChartArea x_area)
        {
            m_area = x_area;
        }

        public double Minimum
        {
            get { return m_minimum; }
            set { m_minimum = value; m_area.invalidate(); }
        }

        public double Maximum
        {
            get { return m_maximum; }
            set { m_maximum = value; m_area.invalidate(); }
        }

        public bool IsLogarithmic
        {
            get { return m_isLogarithmic; }
            set { m_isLogarithmic = value; m_area.invalidate(); }
        }

        internal void applyTo(Zed.Axis x_axis)
        {
            x_axis.Type = m_isLogarithmic ? Zed.AxisType.Log : Zed.AxisType.Linear;
            x_axis.Scale.MinAuto = double.IsNaN(m_minimum);
            if (!x_axis.Scale.MinAuto)
                x_axis.Scale.Min = m_minimum;
            x_axis.Scale.MaxAuto = double.IsNaN(m_maximum);
            if (!x_axis.Scale.MaxAuto)
                x_axis.Scale.Max = m_maximum;
        }
    }

    public class ChartArea : ChartNamedElement
    {
        public ChartArea()
        {
            AxisX = new Axis(this);
            AxisY = new Axis(this);
        }

        public Axis AxisX { get; }

        public Axis AxisY { get; }
    }

    public class Legend : ChartNamedElement
    {
    }

    public class DataPointCollection
    {
        private readonly Series m_series;

        internal DataPointCollection(Series x_series)
        {
            m_series = x_series;
        }

        internal Zed.PointPairList List { get; } = new Zed.PointPairList();

        public void Clear()
        {
            List.Clear();
            m_series.invalidate();
        }

        public int AddXY(double x_x, double x_y)
        {
            List.Add(x_x, x_y);
            m_series.invalidate();
            return List.Count - 1;
        }
    }

    public class Series : ChartNamedElement
    {
        private Color m_color = Color.Empty;
        private SeriesChartType m_chartType = SeriesChartType.FastLine;
        private string m_chartArea = "";
        private string m_legend = "";
        private bool m_enabled = true;

        public Series()
        {
            Points = new DataPointCollection(this);
        }

        public Color Color
        {
            get { return m_color; }
            set { m_color = value; invalidate(); }
        }

        public SeriesChartType ChartType
        {
            get { return m_chartType; }
            set { m_chartType = value; invalidate(); }
        }

        /// <summary>
        /// Name of the chart area the series is drawn in; empty means the first one.
        /// </summary>
        public string ChartArea
        {
            get { return m_chartArea; }
            set { m_chartArea = value ?? ""; invalidate(); }
        }

        /// <summary>
        /// Name of the legend the series is listed in; empty means the first one.
        /// </summary>
        public string Legend
        {
            get { return m_legend; }
            set { m_legend = value ?? ""; invalidate(); }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; invalidate(); }
        }

        public DataPointCollection Points { get; }
    }

    /// <summary>
    /// Control drawing the first chart area with its series through a ZedGraph pane, on every paint
    /// and into SaveImage.
    /// </summary>
    public class Chart : Control, ISupportInitialize
    {
        private readonly Zed.GraphPane m_pane;
        /// <summary>
        /// The palette starts as None here, so a series left without a Color is drawn black. The
        /// framework's chart starts with BrightPastel and colours such series from it.
        /// </summary>
        private ChartColorPalette m_palette = ChartColorPalette.None;

        public Chart()
        {
            ChartAreas = new ChartAreaCollection(this);
            Series = new SeriesCollection(this);
            Legends = new LegendCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;

            // Looks of the framework's chart: no titles, grey grid, legend at the top right.
            m_pane = new Zed.GraphPane(new RectangleF(0, 0, 300, 300), "", "", "");
            m_pane.IsFontsScaled = false;
            m_pane.Title.IsVisible = false;
            m_pane.Border.IsVisible = false;
            m_pane.Chart.Fill = new Zed.Fill(Color.White);
            m_pane.Legend.Position = Zed.LegendPos.Right;
            m_pane.Legend.FontSpec.Size = 11;
            foreach (Zed.Axis axis in new Zed.Axis[] { m_pane.XAxis, m_pane.YAxis })
            {
                axis.Title.IsVisible = false;
                axis.MajorGrid.IsVisible = true;
                axis.MajorGrid.Color = Color.Gray;
                axis.MajorGrid.DashOn = 1;
                axis.MajorGrid.DashOff = 0;
                axis.MajorTic.IsOpposite = false;
                axis.MinorTic.IsOpposite = false;
                axis.Scale.FontSpec.Size = 11;
            }
        }

        public ChartAreaCollection ChartAreas { get; }

        public SeriesCollection Series { get; }

        public LegendCollection Legends { get; }

        /// <summary>
        /// Gives the colours of series whose Color is left empty.
        /// </summary>
        public ChartColorPalette Palette
        {
            get { return m_palette; }
            set { m_palette = value; Invalidate(); }
        }

        public void BeginInit() { }

        public void EndInit()
        {
            Invalidate();
        }

        public void SaveImage(Stream x_stream, ChartImageFormat x_format)
        {
            ImageFormat format;
            switch (x_format)
            {
                case ChartImageFormat.Bmp: format = ImageFormat.Bmp; break;
                default: throw new ArgumentOutOfRangeException(nameof(x_format));
            }

            using (Bitmap image = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            {
                using (Graphics g = Graphics.FromImage(image))
                    draw(g, new Rectangle(0, 0, image.Width, image.Height));
                image.Save(x_stream, format);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            draw(e.Graphics, ClientRectangle);
        }

        private void draw(Graphics x_g, Rectangle x_rect)
        {
            x_g.Clear(BackColor);
            if (ChartAreas.Count == 0 || x_rect.Width <= 0 || x_rect.Height <= 0)
                return;

            // Only ChartAreas[0] is drawn, and a series that names any other area is left out. The
            // framework's chart lays out and draws every chart area it holds.
            ChartArea area = ChartAreas[0];
            m_pane.Rect = x_rect;
            m_pane.Fill = new Zed.Fill(BackColor);
            area.AxisX.applyTo(m_pane.XAxis);
            area.AxisY.applyTo(m_pane.YAxis);
            m_pane.YAxis.Scale.IsUseTenPower = false;
            m_pane.YAxis.Scale.Format = "g";

            m_pane.CurveList.Clear();
            bool listed = false;
            for (int i = 0; i < Series.Count; i++)
            {
                Series series = Series[i];
                if (!series.Enabled || (series.ChartArea != "" && series.ChartArea != area.Name))
                    continue;

                bool inLegend = Legends.Count > 0 && (series.Legend == "" || Legends.find(series.Legend) != null);
                listed |= inLegend;
                Zed.LineItem line = m_pane.AddCurve(inLegend ? series.Name : "", series.Points.List, colorOf(series, i), Zed.SymbolType.None);
                line.Line.IsOptimizedDraw = true;
            }
            m_pane.Legend.IsVisible = listed;

            m_pane.AxisChange(x_g);
            m_pane.Draw(x_g);
        }

        private Color colorOf(Series x_series, int x_index)
        {
            if (!x_series.Color.IsEmpty)
                return x_series.Color;
            if (m_palette == ChartColorPalette.Grayscale)
            {
                // Grayscale is computed here as a cycle of four levels. Series 0 to 3 get 0, 48,
                // 96 and 144, and series 4 is black again. The framework's grey palette is a fixed
                // list of colours instead.
                int level = (x_index * 48) % 192;
                return Color.FromArgb(level, level, level);
            }
            return Color.Black;
        }
    }
}

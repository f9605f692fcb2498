// A stand-in for Steema TeeChart, which no registry here serves: the chart control, the chart and its series list.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart
{
	public delegate void PaintChartEventHandler(object sender, Graphics3D g);

	/// <summary>The series of a chart; adding one ties it to the chart.</summary>
	public class SeriesCollection : List<Series>
	{
		private readonly Chart chart;

		internal SeriesCollection(Chart chart) { this.chart = chart; }

		public new Series Add(Series s)
		{
			if (s.Chart != null && s.Chart != chart) s.Chart.Series.Remove(s);
			if (!Contains(s)) base.Add(s);
			s.Chart = chart;
			return s;
		}

		public new bool Remove(Series s)
		{
			if (s != null && s.Chart == chart) s.Chart = null;
			return base.Remove(s);
		}

		public new void Clear()
		{
			foreach (var s in this) s.Chart = null;
			base.Clear();
		}
	}

	public enum PanelMarginUnits { Percent, Pixels }
	public enum ScrollModes { None, Horizontal, Vertical, Both }

	/// <summary>The margins around the chart area (this stand-in counts them in pixels) and the background.</summary>
	public class Panel
	{
		public int MarginLeft { get; set; }
		public int MarginRight { get; set; }
		public int MarginTop { get; set; }
		public int MarginBottom { get; set; }
		public PanelMarginUnits MarginUnits { get; set; } = PanelMarginUnits.Pixels;
		public ChartBrush Brush { get; } = new ChartBrush(Color.White);
		public Bevel Bevel { get; } = new Bevel();
	}

	/// <summary>3D look settings, kept as set.</summary>
	public class Aspect
	{
		public int ColorPaletteIndex { get; set; }
		public bool Orthogonal { get; set; }
		public bool View3D { get; set; }
	}

	/// <summary>Whether the mouse zooms the chart, kept as set.</summary>
	public class Zoom
	{
		public bool Allow { get; set; }
	}

	/// <summary>Whether the mouse pans the chart, kept as set.</summary>
	public class Scroll
	{
		public ScrollModes Allow { get; set; }
	}

	/// <summary>Paging settings, kept as set.</summary>
	public class Page
	{
		public bool ScaleLastPage { get; set; }
	}

	/// <summary>One wall of the chart box.</summary>
	public class Wall
	{
		public bool Visible { get; set; }
	}

	public class Walls
	{
		public Wall Back { get; } = new Wall();
		public Wall Left { get; } = new Wall();
	}

	/// <summary>Base of the chart's parts: the chart they belong to.</summary>
	public class TeeBase
	{
		public Chart Chart { get; internal set; }
	}

	/// <summary>The chart itself: axes, series, the rectangle the series are drawn in.</summary>
	public class Chart : TeeBase
	{
		public Chart()
		{
			base.Chart = this;
			Axes = new Axes(this);
			Series = new SeriesCollection(this);
		}

		/// <summary>The control showing this chart, if any.</summary>
		public TChart Parent { get; internal set; }

		public Axes Axes { get; }
		public SeriesCollection Series { get; }
		public Panel Panel { get; } = new Panel();
		public Graphics3D Graphics3D { get; } = new Graphics3DGdiPlus();
		public bool AutoRepaint { get; set; } = true;
		public object Tag { get; set; }

		public Aspect Aspect { get; } = new Aspect();
		public Zoom Zoom { get; } = new Zoom();
		public Scroll Panning { get; } = new Scroll();
		public Page Page { get; } = new Page();
		public Walls Walls { get; } = new Walls();
		public TextShape Header { get; } = new TextShape();
		public TextShape Legend { get; } = new TextShape();

		/// <summary>Pixels kept free at the right of the chart area for trade beads.</summary>
		public int PAD_FOR_BEADS;
		/// <summary>Pixels kept free at the right of the chart area besides the beads.</summary>
		public int PAD_ON_THE_RIGHT;

		/// <summary>An X value; when positive, XClipRect is the part of the chart right of it.</summary>
		public double XClipPoint { get; set; }

		public Rectangle XClipRect
		{
			get
			{
				int x = Math.Max(0, Math.Min(Width, Axes.Bottom.CalcXPosValue(XClipPoint)));
				return new Rectangle(x, 0, Width - x, Height);
			}
		}

		/// <summary>The size of the control showing the chart (a chart shown nowhere counts as 400 x 250).</summary>
		public int Width => Parent?.Width ?? 400;
		public int Height => Parent?.Height ?? 250;

		/// <summary>The rectangle the series are drawn in: the chart less the panel margins.</summary>
		public Rectangle ChartRect => Rectangle.FromLTRB(Panel.MarginLeft, Panel.MarginTop,
			Math.Max(Panel.MarginLeft, Width - Panel.MarginRight), Math.Max(Panel.MarginTop, Height - Panel.MarginBottom));

		public Rectangle AdjustedChartRect => ChartRect;

		/// <summary>Draws the chart on gr: background, BeforeDraw, series (background ones first), AfterDraw.</summary>
		internal void Draw(Graphics gr)
		{
			var g = Graphics3D;
			g.GDIplusCanvas = gr;
			try
			{
				var gradient = Panel.Brush.Gradient;
				using (Brush b = gradient.Visible && Width > 0 && Height > 0
					? (Brush)new LinearGradientBrush(new Rectangle(0, 0, Width, Height), gradient.StartColor, gradient.EndColor, LinearGradientMode.Vertical)
					: new SolidBrush(Panel.Brush.Color))
					gr.FillRectangle(b, 0, 0, Width, Height);
				Parent?.OnBeforeDraw(g);
				Axes.CalcRanges();
				Parent?.OnBeforeDrawSeries(g);
				foreach (var s in Series) if (s.BackgroundSeries && s.Visible) lock (s.PointsLock) s.DrawValues(g);
				foreach (var s in Series) if (!s.BackgroundSeries && s.Visible) lock (s.PointsLock) s.DrawValues(g);
				Parent?.OnAfterDraw(g);
			}
			finally
			{
				// the paint's Graphics goes away after painting; measuring then uses a scratch one
				g.GDIplusCanvas = null;
			}
		}
	}

	/// <summary>The chart control.</summary>
	public class TChart : System.Windows.Forms.Control
	{
		public TChart()
		{
			Chart = new Chart { Parent = this };
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
		}

		/// <summary>A new chart's size until it is placed, as the library's (a new pane's chart is drawn once before its panel lays it out).</summary>
		protected override Size DefaultSize => new Size(400, 250);

		public Chart Chart { get; }
		public Axes Axes => Chart.Axes;
		public SeriesCollection Series => Chart.Series;
		public Panel Panel => Chart.Panel;
		public Graphics3D Graphics3D => Chart.Graphics3D;
		public bool AutoRepaint { get => Chart.AutoRepaint; set => Chart.AutoRepaint = value; }
		public Aspect Aspect => Chart.Aspect;
		public Zoom Zoom => Chart.Zoom;
		public Scroll Panning => Chart.Panning;
		public Page Page => Chart.Page;
		public Walls Walls => Chart.Walls;
		public TextShape Header => Chart.Header;
		public TextShape Legend => Chart.Legend;

		public event PaintChartEventHandler BeforeDraw;
		public event PaintChartEventHandler BeforeDrawSeries;
		public event PaintChartEventHandler AfterDraw;

		internal void OnBeforeDraw(Graphics3D g) => BeforeDraw?.Invoke(this, g);
		internal void OnBeforeDrawSeries(Graphics3D g) => BeforeDrawSeries?.Invoke(this, g);
		internal void OnAfterDraw(Graphics3D g) => AfterDraw?.Invoke(this, g);

		/// <summary>The last picture painted: a clipped repaint (XClipPoint) draws only the strip right of it and keeps the rest.</summary>
		private Bitmap frame;

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (Width <= 0 || Height <= 0) return;
			bool fits = frame != null && frame.Width == Width && frame.Height == Height;
			if (!fits) { frame?.Dispose(); frame = new Bitmap(Width, Height); }
			bool clipped = fits && Chart.XClipPoint > 0;
			// one chart paints at a time (see Graphics3D.TextLock)
			lock (Drawing.Graphics3D.TextLock)
				using (var g = Graphics.FromImage(frame))
				{
					if (clipped) g.SetClip(Chart.XClipRect);
					Chart.Draw(g);
				}
			e.Graphics.DrawImageUnscaled(frame, 0, 0);
			// a buffered chart keeps its picture as its back buffer: an overlay renders it under its own drawing
			if (Graphics3D.BufferStyle == Drawing.BufferStyle.None) return;
			lock (Drawing.Graphics3D.TextLock)
			{
				if (!fits || Graphics3D.BackBuffer == null)
				{
					Graphics3D.BackBuffer?.Dispose();
					Graphics3D.BackBuffer = new BufferedGraphicsContext().Allocate(e.Graphics, new Rectangle(0, 0, Width, Height));
				}
				Graphics3D.BackBuffer.Graphics.DrawImageUnscaled(frame, 0, 0);
			}
		}
	}
}

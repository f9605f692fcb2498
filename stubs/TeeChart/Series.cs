// A stand-in for Steema TeeChart, which no registry here serves: series and the value lists they keep.
using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
	public enum ValueListOrder { None, Ascending, Descending }
	public enum VerticalAxis { Left, Right, Both, Custom }
	public enum HorizontalAxis { Top, Bottom, Both, Custom }
	public enum TreatNullsStyle { Skip, Ignore, DoNotPaint, DontPaint = DoNotPaint }
	public enum DrawAllPointsStyle { Left, MinMax }
	public enum MultiBars { None, Side, Stacked, Stacked100, SideAll, SelfStack }
	public enum CandleStyles { CandleStick, CandleBar, OpenClose, Line, Kagi }

	/// <summary>The marks (value labels) of a series.</summary>
	public class SeriesMarks : TextShape
	{
		public SeriesMarks() { Visible = false; }
		public TextShape Symbol { get; } = new TextShape();
	}

	/// <summary>The shape drawn at each point.</summary>
	public class SeriesPointer
	{
		public bool Draw3D { get; set; }
		public ChartPen Pen { get; } = new ChartPen();
		public ChartBrush Brush { get; } = new ChartBrush();
	}

	/// <summary>The values of one dimension of a series (X, Y, Open, High, ...).</summary>
	public class ValueList
	{
		private readonly List<double> values = new List<double>();

		/// <summary>The data field the values come from, kept as set.</summary>
		public string DataMember { get; set; }
		public ValueListOrder Order { get; set; } = ValueListOrder.None;
		public bool DateTime { get; set; }

		public int Count => values.Count;

		public double this[int index]
		{
			get => values[index];
			set => values[index] = value;
		}

		/// <summary>Whether the values count in the vertical range of the series.</summary>
		internal bool InRange = true;

		internal void Insert(int index, double value) => values.Insert(index, value);
		internal void Clear() => values.Clear();
	}

	/// <summary>A chart series: points kept in its value lists, drawn on the chart it belongs to.</summary>
	public class Series
	{
		protected readonly List<ValueList> valueLists = new List<ValueList>();
		private readonly List<Color> colors = new List<Color>();

		public Series()
		{
			XValues = AddList();
			XValues.Order = ValueListOrder.Ascending;
			YValues = AddList();
		}

		/// <summary>A further value list; Add fills the lists in the order they were made.</summary>
		protected ValueList AddList()
		{
			var v = new ValueList();
			valueLists.Add(v);
			return v;
		}

		public ValueList XValues { get; }
		public ValueList YValues { get; }
		public SeriesMarks Marks { get; } = new SeriesMarks();
		/// <summary>The outline pen.</summary>
		public ChartPen Pen { get; } = new ChartPen();
		public List<Color> Colors => colors;

		/// <summary>Held while points are added or cleared and while the series is drawn: the program fills series off the UI thread.</summary>
		internal readonly object PointsLock = new object();

		/// <summary>The chart the series is in (set by SeriesCollection.Add).</summary>
		public Chart Chart { get; internal set; }

		public int Count => XValues.Count;

		public Color Color { get; set; } = Color.Red;
		public string Title { get; set; } = "";
		public bool Visible { get; set; } = true;
		public bool Active { get => Visible; set => Visible = value; }
		public bool ShowInLegend { get; set; } = true;
		public bool ColorEach { get; set; }
		public object Tag { get; set; }

		/// <summary>Hidden by its indicator's own setting (the chart's code reads it when showing series).</summary>
		public bool HiddenByIndividualIndicator { get; set; }
		/// <summary>Drawn behind the other series.</summary>
		public bool BackgroundSeries { get; set; }

		public VerticalAxis VertAxis { get; set; } = VerticalAxis.Left;
		public HorizontalAxis HorizAxis { get; set; } = HorizontalAxis.Bottom;

		private Axis customVertAxis;
		/// <summary>An own vertical axis; setting one makes VertAxis Custom.</summary>
		public Axis CustomVertAxis
		{
			get => customVertAxis;
			set { customVertAxis = value; if (value != null) VertAxis = VerticalAxis.Custom; }
		}

		internal Axis GetVertAxis => VertAxis == VerticalAxis.Custom && customVertAxis != null ? customVertAxis
			: VertAxis == VerticalAxis.Right ? Chart?.Axes.Right : Chart?.Axes.Left;
		internal Axis GetHorizAxis => HorizAxis == HorizontalAxis.Top ? Chart?.Axes.Top : Chart?.Axes.Bottom;

		internal bool UsesAxis(Axis axis)
		{
			if (axis.Horizontal) return GetHorizAxis == axis || HorizAxis == HorizontalAxis.Both && Chart != null && (axis == Chart.Axes.Top || axis == Chart.Axes.Bottom);
			return GetVertAxis == axis || VertAxis == VerticalAxis.Both && Chart != null && (axis == Chart.Axes.Left || axis == Chart.Axes.Right);
		}

		/// <summary>The smallest and largest X (horizontal) or other value (vertical) of the series.</summary>
		internal void ValueRange(bool horizontal, out double min, out double max)
		{
			min = double.MaxValue; max = double.MinValue;
			lock (PointsLock)
			for (int l = horizontal ? 0 : 1; l < (horizontal ? 1 : valueLists.Count); l++)
				for (int i = 0; i < valueLists[l].Count; i++)
				{
					if (!valueLists[l].InRange) break;
					double v = valueLists[l][i];
					if (double.IsNaN(v) || v == FastLine.SkipValue) continue;
					min = Math.Min(min, v); max = Math.Max(max, v);
				}
			if (min > max) { min = 0; max = 0; }
		}

		/// <summary>Pixel of point index's X / Y on the series' axes.</summary>
		public int CalcXPos(int index) => GetHorizAxis.CalcXPosValue(XValues[index]);
		public int CalcYPos(int index) => GetVertAxis.CalcYPosValue(YValues[index]);
		public int CalcYPosValue(double value) => GetVertAxis.CalcYPosValue(value);

		/// <summary>Adds a point; with XValues in ascending order it goes in its place by X. Returns its index.</summary>
		protected int AddPoint(double x, Color color, params double[] values)
		{
			lock (PointsLock)
			{
				int index = XValues.Count;
				if (XValues.Order == ValueListOrder.Ascending)
					while (index > 0 && XValues[index - 1] > x) index--;
				XValues.Insert(index, x);
				for (int i = 1; i < valueLists.Count; i++)
					valueLists[i].Insert(index, i - 1 < values.Length ? values[i - 1] : 0);
				colors.Insert(index, color);
				return index;
			}
		}

		public int Add(double x, double y) => AddPoint(x, Color.Empty, y);
		public int Add(double x, double y, Color color) => AddPoint(x, color, y);

		public void Clear()
		{
			lock (PointsLock)
			{
				foreach (var v in valueLists) v.Clear();
				colors.Clear();
			}
		}

		/// <summary>The colour point index is drawn with: its own colour if it was given one, else the series colour.</summary>
		protected Color PointColor(int index)
		{
			var c = index < colors.Count ? colors[index] : Color.Empty;
			return c.IsEmpty ? Color : c;
		}

		/// <summary>A value not drawn: NaN or FastLine.SkipValue.</summary>
		protected static bool IsNull(double v) => double.IsNaN(v) || v == FastLine.SkipValue;

		/// <summary>Draws the series' points on g (plain GDI+ drawing).</summary>
		internal virtual void DrawValues(Graphics3D g) { }
	}

	/// <summary>A series drawn as a line.</summary>
	public class BaseLine : Series
	{
		public BaseLine() { }

		public ChartPen LinePen { get; } = new ChartPen();
		public TreatNullsStyle TreatNulls { get; set; } = TreatNullsStyle.Skip;

		/// <summary>Whether the line breaks at value y.</summary>
		protected virtual bool IsGap(double y) => IsNull(y);

		/// <summary>The colour of the segment ending at point i.</summary>
		protected virtual Color SegmentColor(int i, double y0, double y1) => ColorEach ? PointColor(i) : LinePen.Color;

		/// <summary>The pixel points of the line, null where it breaks.</summary>
		protected List<Point?> Pixels()
		{
			var h = GetHorizAxis; var v = GetVertAxis;
			var list = new List<Point?>(Count);
			for (int i = 0; i < Count; i++)
				list.Add(IsGap(YValues[i]) ? (Point?)null : new Point(h.CalcXPosValue(XValues[i]), v.CalcYPosValue(YValues[i])));
			return list;
		}

		internal override void DrawValues(Graphics3D g)
		{
			var gr = g.GDIplusCanvas;
			if (gr == null || Chart == null || !LinePen.Visible) return;
			var pts = Pixels();
			using (var pen = (Pen)LinePen.DrawingPen.Clone())
				for (int i = 1; i < pts.Count; i++)
				{
					if (pts[i - 1] == null || pts[i] == null) continue;
					pen.Color = SegmentColor(i, YValues[i - 1], YValues[i]);
					gr.DrawLine(pen, pts[i - 1].Value, pts[i].Value);
				}
		}
	}

	/// <summary>A line drawn fast: one pen, all points.</summary>
	public class FastLine : BaseLine
	{
		/// <summary>A Y value the line is not drawn through.</summary>
		public const double SkipValue = double.MinValue;

		public FastLine() { }

		/// <summary>When false, points with Y = 0 leave a gap in the line.</summary>
		public bool ShowZeros { get; set; } = true;
		public bool AutoRepaint { get; set; } = true;
		public bool DrawAllPoints { get; set; } = true;
		public DrawAllPointsStyle DrawAllPointsStyle { get; set; }
		public Steema.TeeChart.Functions.Function Function { get; set; }
		/// <summary>With ColorEach, the colour of a segment going up / down (Empty: the series colour).</summary>
		public Color UpColor { get; set; } = Color.Empty;
		public Color DownColor { get; set; } = Color.Empty;

		protected override bool IsGap(double y) => IsNull(y) || !ShowZeros && y == 0;

		protected override Color SegmentColor(int i, double y0, double y1)
		{
			if (!ColorEach) return LinePen.Color;
			if (y1 > y0 && !UpColor.IsEmpty) return UpColor;
			if (y1 < y0 && !DownColor.IsEmpty) return DownColor;
			return PointColor(i);
		}
	}

	public class Line : BaseLine
	{
		public Line() { }
	}

	/// <summary>A small square at each point.</summary>
	public class Points : BaseLine
	{
		public Points() { }

		internal override void DrawValues(Graphics3D g)
		{
			var gr = g.GDIplusCanvas;
			if (gr == null || Chart == null) return;
			var pts = Pixels();
			for (int i = 0; i < pts.Count; i++)
				if (pts[i] != null)
					using (var b = new SolidBrush(PointColor(i)))
						gr.FillRectangle(b, pts[i].Value.X - 2, pts[i].Value.Y - 2, 5, 5);
		}
	}

	/// <summary>A line filled down to the bottom of the chart area.</summary>
	public class Area : BaseLine
	{
		public Area() { }

		internal override void DrawValues(Graphics3D g)
		{
			var gr = g.GDIplusCanvas;
			if (gr == null || Chart == null) return;
			int bottom = Chart.ChartRect.Bottom;
			var pts = Pixels();
			using (var b = new SolidBrush(Color))
				for (int i = 1; i < pts.Count; i++)
					if (pts[i - 1] != null && pts[i] != null)
						gr.FillPolygon(b, new[] { pts[i - 1].Value, pts[i].Value, new Point(pts[i].Value.X, bottom), new Point(pts[i - 1].Value.X, bottom) });
			base.DrawValues(g);
		}
	}

	public class CustomBar : Series
	{
		public CustomBar() { }

		public bool AutoMarkPosition { get; set; } = true;
		public bool Dark3D { get; set; } = true;
		public bool SideMargins { get; set; } = true;
		public MultiBars MultiBar { get; set; } = MultiBars.Side;
		/// <summary>Width of a bar as a percent of the room per point.</summary>
		public int BarWidthPercent { get; set; } = 70;
		/// <summary>Width of a bar in pixels (0: from BarWidthPercent).</summary>
		public int CustomBarWidth { get; set; }

		/// <summary>The bar width drawn, set by DoCalcBarWidth.</summary>
		protected int barWidth;

		/// <summary>Works out the width bars are drawn with: CustomBarWidth, else BarWidthPercent of the room per point.</summary>
		public void DoCalcBarWidth()
		{
			if (CustomBarWidth > 0) { barWidth = CustomBarWidth; return; }
			var axis = GetHorizAxis;
			int room = axis == null || Count == 0 ? 0 : Math.Abs(axis.IAxisSize) / Math.Max(1, Count);
			barWidth = Math.Max(1, room * BarWidthPercent / 100);
		}

		/// <summary>The colour bar index is filled with.</summary>
		protected virtual Color BarColor(int index) => PointColor(index);

		/// <summary>Bars from 0 up (or down) to each Y value.</summary>
		internal override void DrawValues(Graphics3D g)
		{
			var gr = g.GDIplusCanvas;
			if (gr == null || Chart == null) return;
			DoCalcBarWidth();
			var h = GetHorizAxis; var v = GetVertAxis;
			int y0 = v.CalcYPosValue(0);
			for (int i = 0; i < Count; i++)
			{
				if (IsNull(YValues[i])) continue;
				int x = h.CalcXPosValue(XValues[i]), y = v.CalcYPosValue(YValues[i]);
				var r = Rectangle.FromLTRB(x - barWidth / 2, Math.Min(y, y0), x - barWidth / 2 + barWidth, Math.Max(y, y0));
				using (var b = new SolidBrush(BarColor(i))) gr.FillRectangle(b, r);
				if (Pen.Visible && barWidth > 2) gr.DrawRectangle(Pen.DrawingPen, r);
			}
		}
	}

	public class Bar : CustomBar
	{
		public Bar() { }

		/// <summary>The bar width the program set before any highlighting.</summary>
		public int CustomBarWidthNormal { get; set; }
		/// <summary>When not Empty, every bar is drawn in this colour.</summary>
		public Color OverrideColor { get; set; } = Color.Empty;
		/// <summary>Bars a pixel wider than candles.</summary>
		public bool WideBars { get; set; }
		/// <summary>Bars touching each other.</summary>
		public bool WidestBars { get; set; }

		protected override Color BarColor(int index) => OverrideColor.IsEmpty ? PointColor(index) : OverrideColor;
	}

	/// <summary>A band between a high and a low value at each X.</summary>
	public class HighLow : Series
	{
		public HighLow()
		{
			HighValues = YValues;
			LowValues = AddList();
		}

		public ValueList HighValues { get; }
		public ValueList LowValues { get; }

		public ChartPen HighPen { get; } = new ChartPen();
		public ChartPen LowPen { get; } = new ChartPen();
		public ChartBrush HighBrush { get; } = new ChartBrush();
		public ChartBrush LowBrush { get; } = new ChartBrush();
		/// <summary>Drawn as a filled band between high and low.</summary>
		public bool IsArea { get; set; }
		/// <summary>Mouse detection covers the band, not only its lines.</summary>
		public bool AreaDetect { get; set; }

		public int Add(double x, double high, double low) => AddPoint(x, Color.Empty, high, low);

		/// <summary>The band filled with HighBrush where high is above low and with LowBrush where it is below, then the high and low lines.</summary>
		internal override void DrawValues(Graphics3D g)
		{
			var gr = g.GDIplusCanvas;
			if (gr == null || Chart == null) return;
			var h = GetHorizAxis; var v = GetVertAxis;
			Point P(int i, ValueList list) => new Point(h.CalcXPosValue(XValues[i]), v.CalcYPosValue(list[i]));
			bool Ok(int i) => !IsNull(HighValues[i]) && !IsNull(LowValues[i]);
			void Fill(double d, params Point[] pts) { var b = d >= 0 ? HighBrush : LowBrush; if (b.Visible) gr.FillPolygon(b.DrawingBrush, pts); }
			for (int i = 1; i < Count; i++)
			{
				if (!Ok(i - 1) || !Ok(i)) continue;
				double d0 = HighValues[i - 1] - LowValues[i - 1], d1 = HighValues[i] - LowValues[i];
				Point h0 = P(i - 1, HighValues), h1 = P(i, HighValues), l0 = P(i - 1, LowValues), l1 = P(i, LowValues);
				if (d0 * d1 < 0)
				{
					// high and low cross: each side of the crossing takes the brush of its own sign
					double t = d0 / (d0 - d1);
					var c = new Point((int)Math.Round(h0.X + t * (h1.X - h0.X)), (int)Math.Round(h0.Y + t * (h1.Y - h0.Y)));
					Fill(d0, h0, c, l0);
					Fill(d1, c, h1, l1);
				}
				else Fill(d0 + d1, h0, h1, l1, l0);
				if (HighPen.Visible) gr.DrawLine(HighPen.DrawingPen, h0, h1);
				if (LowPen.Visible) gr.DrawLine(LowPen.DrawingPen, l0, l1);
			}
		}
	}

	/// <summary>Open/high/low/close candles.</summary>
	public class Candle : Series
	{
		public Candle()
		{
			CloseValues = YValues;
			DateValues = XValues;
			OpenValues = AddList();
			HighValues = AddList();
			LowValues = AddList();
			boxSizes = AddList();
			boxSizes.InRange = false;
		}

		/// <summary>The box size of each candle (point and figure, renko).</summary>
		private readonly ValueList boxSizes;

		public ValueList OpenValues { get; }
		public ValueList HighValues { get; }
		public ValueList LowValues { get; }
		public ValueList CloseValues { get; set; }
		public ValueList DateValues { get; set; }

		public CandleStyles Style { get; set; } = CandleStyles.CandleStick;
		public Color UpCloseColor { get; set; } = Color.White;
		public Color DownCloseColor { get; set; } = Color.Red;
		public Color BackColor { get; set; } = Color.Empty;
		public ChartPen HighLowPen { get; } = new ChartPen();
		public ChartPen LinePen { get; } = new ChartPen();
		public ChartBrush Brush { get; } = new ChartBrush();
		public SeriesPointer Pointer { get; } = new SeriesPointer();

		/// <summary>Candle width in pixels, at most MaxCandleWidth when that is set.</summary>
		public int CandleWidth { get; set; } = 4;
		/// <summary>The candle width before the maximum was applied.</summary>
		public int CandleWidthNoMax { get; set; }
		public int MaxCandleWidth { get; set; }
		public int OHLCMaxWidth { get; set; }
		public int OHLCMinWidth { get; set; }
		/// <summary>Candles at most this wide are drawn without an outline.</summary>
		public int ShowOutlineLimit { get; set; }
		public bool ShowOpen { get; set; } = true;
		public bool Hollow { get; set; }
		public bool SolidAndHollow { get; set; }
		public bool ThickerWicks { get; set; }
		public bool WicksSameColor { get; set; }
		public bool TicksSameColor { get; set; }
		/// <summary>Prices are shown upside down.</summary>
		public bool Inverted { get; set; }
		/// <summary>The bar size (frequency) the candles stand for.</summary>
		public double BoxSize { get; set; }
		/// <summary>Volume-by-price candles, when the program gives them.</summary>
		public object VbPCandles { get; set; }

		/// <summary>Each candle: the high-low wick and the open-close body (or open/close ticks for bars).</summary>
		internal override void DrawValues(Graphics3D g)
		{
			var gr = g.GDIplusCanvas;
			if (gr == null || Chart == null) return;
			var h = GetHorizAxis; var v = GetVertAxis;
			int w = Math.Max(1, MaxCandleWidth > 0 ? Math.Min(CandleWidth, MaxCandleWidth) : CandleWidth);
			for (int i = 0; i < Count; i++)
			{
				if (IsNull(CloseValues[i])) continue;
				int x = h.CalcXPosValue(XValues[i]);
				int yo = v.CalcYPosValue(OpenValues[i]), yh = v.CalcYPosValue(HighValues[i]);
				int yl = v.CalcYPosValue(LowValues[i]), yc = v.CalcYPosValue(CloseValues[i]);
				var c = CloseValues[i] >= OpenValues[i] ? UpCloseColor : DownCloseColor;
				// SolidAndHollow: up candles hollow, down candles filled
				bool hollow = Hollow || (SolidAndHollow && CloseValues[i] > OpenValues[i]);
				if (i < Colors.Count && !Colors[i].IsEmpty) c = Colors[i];
				using (var pen = new Pen(Style == CandleStyles.CandleStick && !WicksSameColor ? HighLowPen.Color : c, ThickerWicks ? 2 : 1))
				{
					gr.DrawLine(pen, x, yh, x, yl);
					if (Style == CandleStyles.CandleStick)
					{
						var body = Rectangle.FromLTRB(x - w / 2, Math.Min(yo, yc), x - w / 2 + w, Math.Max(Math.Max(yo, yc), Math.Min(yo, yc) + 1));
						using (var b = new SolidBrush(c)) if (!hollow) gr.FillRectangle(b, body);
						if (w > ShowOutlineLimit || hollow) gr.DrawRectangle(hollow ? pen : Pen.DrawingPen, body);
					}
					else
					{
						pen.Color = c;
						if (ShowOpen) gr.DrawLine(pen, x - w / 2, yo, x, yo);
						gr.DrawLine(pen, x, yc, x + w / 2, yc);
					}
				}
			}
		}

		public int Add(double x, double open, double high, double low, double close) => AddPoint(x, Color.Empty, close, open, high, low);
		public int Add(double x, double open, double high, double low, double close, double boxSize) => AddPoint(x, Color.Empty, close, open, high, low, boxSize);
	}

	/// <summary>A rectangle between its first two points.</summary>
	public class Shape : Series
	{
		public Shape() { }

		internal override void DrawValues(Graphics3D g)
		{
			var gr = g.GDIplusCanvas;
			if (gr == null || Chart == null || Count < 2) return;
			var h = GetHorizAxis; var v = GetVertAxis;
			int x0 = h.CalcXPosValue(XValues[0]), x1 = h.CalcXPosValue(XValues[1]);
			int y0 = v.CalcYPosValue(YValues[0]), y1 = v.CalcYPosValue(YValues[1]);
			var r = Rectangle.FromLTRB(Math.Min(x0, x1), Math.Min(y0, y1), Math.Max(x0, x1), Math.Max(y0, y1));
			using (var b = new SolidBrush(Color)) gr.FillRectangle(b, r);
			if (Pen.Visible) gr.DrawRectangle(Pen.DrawingPen, r);
		}
	}
}

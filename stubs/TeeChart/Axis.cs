// A stand-in for Steema TeeChart, which no registry here serves: the axes, mapping values to pixels and back linearly.
using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart
{
	/// <summary>The four axes of a chart.</summary>
	public class Axes
	{
		internal Axes(Chart chart)
		{
			Left = new Axis(chart, false);
			Right = new Axis(chart, false);
			Bottom = new Axis(chart, true);
			Top = new Axis(chart, true) { partner = Bottom };
		}

		public Axis Left { get; }
		public Axis Right { get; }
		public Axis Top { get; }
		public Axis Bottom { get; }
		public Axis Depth { get; } = new Axis(null, true);
		public Axis DepthTop { get; } = new Axis(null, true);
		/// <summary>Extra axes added by the program.</summary>
		public List<Axis> Custom { get; } = new List<Axis>();

		/// <summary>Works out the range of every automatic axis.</summary>
		internal void CalcRanges()
		{
			Left.InternalCalcRange(); Right.InternalCalcRange(); Top.InternalCalcRange(); Bottom.InternalCalcRange();
			foreach (var a in Custom) a.InternalCalcRange();
		}
	}

	/// <summary>The labels of an axis.</summary>
	public class AxisLabels : TextShape
	{
		/// <summary>Width kept for the labels, in pixels (0: worked out).</summary>
		public int CustomSize { get; set; }
	}

	/// <summary>Axis ticks.</summary>
	public class TicksPen : ChartPen
	{
		public int Length { get; set; } = 4;
	}

	/// <summary>An axis: its range (set, or worked out from its series) and the value/pixel conversions over the chart rectangle.</summary>
	public class Axis
	{
		private readonly Chart chart;
		private double minimum, maximum;
		/// <summary>The bottom axis, for the top one: while the top axis has no range of its own (a hidden top axis the chart's main series are put on), it converts as the bottom axis does.</summary>
		internal Axis partner;
		private Axis Same => partner != null && iMinimum == iMaximum ? partner : null;

		/// <summary>A custom axis of chart (which side it is drawn on does not matter here).</summary>
		public Axis(bool horizontal, bool otherSide, Chart chart) : this(chart, horizontal) { }

		internal Axis(Chart chart, bool horizontal)
		{
			this.chart = chart;
			Horizontal = horizontal;
		}

		internal bool Horizontal { get; }
		public bool Visible { get; set; } = true;
		public bool Logarithmic { get; set; }
		public bool AutomaticMinimum { get; set; } = true;
		public bool AutomaticMaximum { get; set; } = true;
		public bool Automatic
		{
			get => AutomaticMinimum && AutomaticMaximum;
			set { AutomaticMinimum = value; AutomaticMaximum = value; }
		}

		public ChartPen Grid { get; } = new ChartPen(Color.Gray);
		public AxisLabels Labels { get; } = new AxisLabels();
		public TicksPen Ticks { get; } = new TicksPen();
		public TicksPen MinorTicks { get; } = new TicksPen();
		public int MinorTickCount { get; set; }
		public ChartPen AxisPen { get; } = new ChartPen();
		public TextShape Title { get; } = new TextShape();
		public bool LabelsAsSeriesTitles { get; set; }

		public double Minimum
		{
			get => minimum;
			set { minimum = value; AutomaticMinimum = false; SetInternals(); }
		}

		public double Maximum
		{
			get => maximum;
			set { maximum = value; AutomaticMaximum = false; SetInternals(); }
		}

		/// <summary>The range the conversions use.</summary>
		public double iMinimum { get; private set; }
		public double iMaximum { get; private set; }

		public void SetMinMax(double min, double max)
		{
			minimum = Math.Min(min, max);
			maximum = Math.Max(min, max);
			Automatic = false;
			SetInternals();
		}

		/// <summary>Makes the conversions use Minimum and Maximum.</summary>
		public void SetInternals()
		{
			iMinimum = minimum;
			iMaximum = maximum;
		}

		/// <summary>With Automatic on, works the range out from the visible series drawn on this axis.</summary>
		public void InternalCalcRange()
		{
			if ((AutomaticMinimum || AutomaticMaximum) && chart != null)
			{
				bool any = false;
				double min = 0, max = 0;
				foreach (var s in chart.Series)
				{
					if (!s.Visible || s.Count == 0 || !s.UsesAxis(this)) continue;
					s.ValueRange(Horizontal, out double smin, out double smax);
					if (!any) { min = smin; max = smax; any = true; }
					else { min = Math.Min(min, smin); max = Math.Max(max, smax); }
				}
				if (any)
				{
					if (AutomaticMinimum) minimum = min;
					if (AutomaticMaximum) maximum = max;
				}
			}
			SetInternals();
		}

		private Rectangle Rect => chart?.ChartRect ?? Rectangle.Empty;

		/// <summary>First pixel of the axis: left of the chart rectangle, or its top.</summary>
		internal int IStartPos => Horizontal ? Rect.Left : Rect.Top;
		/// <summary>Last pixel of the axis: right of the chart rectangle, or its bottom.</summary>
		internal int IEndPos => Horizontal ? Rect.Right : Rect.Bottom;
		internal int IAxisSize => IEndPos - IStartPos;

		private double Scaled(double v) => Logarithmic ? (v > 0 ? Math.Log10(v) : 0) : v;
		private double Unscaled(double v) => Logarithmic ? Math.Pow(10, v) : v;

		/// <summary>The pixel of value, as a double.</summary>
		internal double CalcPosValueDouble(double value)
		{
			if (Same != null) return Same.CalcPosValueDouble(value);
			double lo = Scaled(iMinimum), hi = Scaled(iMaximum);
			double range = hi - lo;
			double f = range == 0 ? 0.5 : (Scaled(value) - lo) / range;
			// vertical axes grow upwards
			if (!Horizontal) f = 1 - f;
			return IStartPos + f * IAxisSize;
		}

		public int CalcPosValue(double value) => Round(CalcPosValueDouble(value));
		public int CalcXPosValue(double value) => CalcPosValue(value);
		public int CalcYPosValue(double value) => CalcPosValue(value);

		/// <summary>The number of pixels a span of value covers.</summary>
		public int CalcSizeValue(double value)
		{
			if (Same != null) return Same.CalcSizeValue(value);
			double range = iMaximum - iMinimum;
			return range == 0 ? 0 : Round(value * IAxisSize / range);
		}

		/// <summary>The value at pixel pos.</summary>
		public double DoubleCalcPosPoint(double pos)
		{
			if (Same != null) return Same.DoubleCalcPosPoint(pos);
			if (IAxisSize == 0) return iMinimum;
			double f = (pos - IStartPos) / IAxisSize;
			if (!Horizontal) f = 1 - f;
			double lo = Scaled(iMinimum), hi = Scaled(iMaximum);
			return Unscaled(lo + f * (hi - lo));
		}

		public double CalcPosPoint(int pos) => DoubleCalcPosPoint(pos);

		/// <summary>Largest pixel distance GetXPixelValue/GetYPixelValue return, so GDI+ can still draw to it.</summary>
		private const double PixelLimit = 1 << 22;

		/// <summary>The pixel of value, held within drawable limits.</summary>
		public double GetXPixelValue(double value) => Math.Max(-PixelLimit, Math.Min(PixelLimit, CalcPosValueDouble(value)));
		public double GetYPixelValue(double value) => Math.Max(-PixelLimit, Math.Min(PixelLimit, CalcPosValueDouble(value)));
		/// <summary>The pixel of value, unbounded.</summary>
		public double GetXPixelValueNoLimits(double value) => CalcPosValueDouble(value);

		private static int Round(double d)
		{
			if (double.IsNaN(d)) return 0;
			if (d > int.MaxValue / 2) return int.MaxValue / 2;
			if (d < int.MinValue / 2) return int.MinValue / 2;
			return (int)Math.Round(d);
		}
	}
}

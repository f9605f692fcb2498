/*
 * Draws two weighted-average lines built from recent opens and closes, and marks with arrows the
 * bars where they cross. Each candle passes through DoCalcAndPlaceValue. It pushes the candle's
 * open and close into five-slot queues, derives a green value from the closes and a red value from
 * the opens, and keeps the last five of each. It appends an arrow when the order of the two lines
 * flips and then holds. SaveState and RestoreState snapshot and restore the queues so a candle can
 * be recomputed. Recalculate runs the base calculation only after authorization succeeds, and
 * DrawCustomAfterSeries paints the stored arrows that fall inside the visible x range.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;

using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Functions;
using Steema.TeeChart;

using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR.Charting
{
	[Serializable]
	public class Ind_ClearLines : Indicator
	{
		/// <summary>
		/// Parameter IDs used as keys into ParamValues; the colour IDs are also written into
		/// ColorForValueToShow so each readout value takes its line's colour.
		/// </summary>
		public const int
			ID_ShowArrows = 1,
			ID_ColorRedLine = 100200,
			ID_ColorGreenLine = 100201,
			ID_ColorUp = 100202,
			ID_ColorDown = 100203;
		
		/// <summary>
		/// A new header is built on each access; ValueNames lists Red, Green, Arrow in the order of
		/// the slots that GetTraceValues returns.
		/// </summary>
		static public IndFileHeader CurrentIndFileHeaderREF => new IndFileHeader()
		{
			ID = "ClearLines",
			Name = "ClearLines",
			ShortName = "ClearLines",
			CompiledType = typeof(Ind_ClearLines),
			Version = new Version(1, 0, 0, 2),
			Description = "Clear Lines – developed by Dana Whitfield in 2018. The clear lines follow the basic theory of momentum. <BR><BR>Buying and selling momentum is captured and displayed in an easy-to-follow red and green line. Green over red indicates that there is more buying momentum. Red over green indicates that there is more selling momentum. The higher the angle of the green line when going up indicates a stronger up trend. The lower the angle of the red line when going down indicates a stronger down trend.<BR><BR>The up (green) and down (red) arrows indicate a trend reversal or a trend continuation. ",
			MoreInfoURL = "https://www.trendsignals.example",
			ValueNames = new List<string> { "Red", "Green", "Arrow" },
			AuthAccessID = "DANAW",
			UnauthorizedMessage = "Clear Lines – developed by Dana Whitfield in 2018. The clear lines follow the basic theory of momentum. <BR><BR>Buying and selling momentum is captured and displayed in an easy-to-follow red and green line. Green over red indicates that there is more buying momentum. Red over green indicates that there is more selling momentum. The higher the angle of the green line when going up indicates a stronger up trend. The lower the angle of the red line when going down indicates a stronger down trend.<BR><BR>The up (green) and down (red) arrows indicate a trend reversal or a trend continuation.<BR><BR>To use this indicator go to <A href=https://www.trendsignals.example/join.asp> Trend Signals site</A> and subscribe to Clear Lines for Selmezo Trader."
		};

		static public IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }


		State SavedState;
		State CurrentState;

		private struct State
		{
			public double lastEMA1;
			public double lastEMA2;
		}


		private FastLine RedLineSeries;
		private FastLine GreenLineSeries;

		private double period1;
		private double period2;
		private int basedOn;

		/// <summary>
		/// Crossover arrows in the order they were appended. FindNewFirstPoint binary-searches this
		/// list by xVal, so it relies on the entries being in ascending x order, which holds while
		/// candles arrive with increasing xCoord.
		/// </summary>
		private List<Arr> Arrs = new List<Arr> ();
		private double EmaMult1 =0;		// EMA Multiplier
		private double EmaMult2 = 0;    // EMA2 Multiplier

		/// <summary>
		/// One arrow: its chart x, the price level it is anchored to before any pixel offset, and
		/// whether it points up.
		/// </summary>
		private struct Arr
		{
			public double xVal;
			public double yVal;
			public bool	  Up;			// Direction point is pointing
			public Arr (double _xval, double _yval, bool _up)
			{
				xVal = _xval;
				yVal = _yval;
				Up = _up;
			}
		}

		/// <summary>
		/// Raw closes and opens of recent candles, five slots each, plus the copies that SaveState
		/// fills and RestoreState reads back.
		/// </summary>
		private FIFOQueue Closes = new FIFOQueue(5);
		private FIFOQueue Opens = new FIFOQueue(5);
		private FIFOQueue savedCloses = new FIFOQueue(5);
		private FIFOQueue savedOpens = new FIFOQueue(5);


		/// <summary>
		/// The last five computed red and green values; crossover detection compares two of their
		/// slots with the current values.
		/// </summary>
		private FIFOQueue Reds = new FIFOQueue(5);
		private FIFOQueue Greens = new FIFOQueue(5);
		private FIFOQueue savedReds = new FIFOQueue(5);
		private FIFOQueue savedGreens = new FIFOQueue(5);

		/// <summary>
		/// Registers five parameters and two line series; the series order here is the order
		/// SetValues reads from PassedSeries, red first and green second.
		/// </summary>
		public Ind_ClearLines() : base()
		{
			IndParamCollection pc = new IndParamCollection();

			pc.Add(IndParamDef.NewCheckBoxParam(ID_ShowArrows, "Show Arrows", 1, false));
			pc.Add(IndParamDef.NewColorThicknessParam(ID_ColorRedLine, "Red Line", new MTColor(Color.Red), 3));
			pc.Add(IndParamDef.NewColorThicknessParam(ID_ColorGreenLine, "Green Line", new MTColor(Color.Green), 3));
			pc.Add(IndParamDef.NewColorParam(ID_ColorUp, "Cross Up", new MTColor(Color.Green)));
			pc.Add(IndParamDef.NewColorParam(ID_ColorDown, "Cross Down", new MTColor(Color.Red)));

			ParamDefinitions = pc;

			SeriesTypeList.Add(IndSeriesTypes.Line);
			SeriesTypeList.Add(IndSeriesTypes.Line);
			
			ValueToShow = new double[2];
			ColorForValueToShow = new int[2];

		}

		public override string LongNameWithParams
		{
			get
			{
				return String.Format("ClearLines");
			}
		}

		public override string ShortNameWithParams
		{
			get
			{
				return String.Format("ClearLines");
			}
		}

		public override string ParamsString(CultureInfo culture = null)
		{
			return "";
		}

		/// <summary>
		/// Binds the two passed series in constructor order and applies each line's colour and
		/// thickness parameter.
		/// </summary>
		protected override void SetValues()
		{
			RedLineSeries = (FastLine)PassedSeries[0];
			GreenLineSeries = (FastLine)PassedSeries[1];

			SetColorThicknessStyle(RedLineSeries, ID_ColorRedLine);
			SetColorThicknessStyle(GreenLineSeries, ID_ColorGreenLine);

			// Clears any TeeChart function on the red series so its points come only from
			// SetLinePoint.
			RedLineSeries.Function = null;
		}

		/// <summary>
		/// Empties every queue and the arrow list, so the next candle starts a fresh five-bar
		/// warm-up and no arrows remain from an earlier calculation.
		/// </summary>
		public override void ClearState()
		{
			CurrentState.lastEMA1 = 0;
			CurrentState.lastEMA2 = 0;
			
			Arrs.Clear();

			Closes.Clear();
			Opens.Clear();
			savedCloses.Clear();
			savedOpens.Clear();

			Reds.Clear();
			Greens.Clear();
			savedReds.Clear();
			savedGreens.Clear();
		}

		/// <summary>
		/// Copies the snapshot back, so computing the same candle again starts from the history at
		/// the last SaveState, without that candle's values added twice. Arrs is not snapshotted;
		/// DoCalcAndPlaceValue removes an arrow already stored at the same x instead.
		/// </summary>
		protected override void RestoreState()
		{
			CurrentState = SavedState;
			savedCloses.CopyTo(Closes);
			savedOpens.CopyTo(Opens);
			savedReds.CopyTo(Reds);
			savedGreens.CopyTo(Greens);
		}

		protected override void SaveState()
		{
			SavedState = CurrentState;
			Closes.CopyTo(savedCloses);
			Opens.CopyTo(savedOpens);
			Reds.CopyTo(savedReds);
			Greens.CopyTo(savedGreens);
		}

		/// <summary>
		/// Ten bars: with Count growing by one per Add up to five, Closes fills on the fifth
		/// candle, which adds the first red and green values, and Reds fills on the ninth, the
		/// first candle that can produce an arrow.
		/// </summary>
		public override int BarsNeededForAccurateValue()
		{
			return 10;
		}


		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			//	FullRecalc is false if the indicator is being updated with a new tick. If it is true
			//	this function is being run to compute the entire indicator (because the interval
			//	selectecd has been changed, for instance).

			double val = GetCandleValue(candle,basedOn);

			Closes.Add(candle.Close);
			Opens.Add(candle.Open);

			double Green = 0;
			double Red = 0;
			// Green weights close slots 1 to 4 by 1 to 4 and divides by their sum, 10; red weights
			// open slots 2 to 4 by 1 to 3 and divides by 6. Example: closes 10, 11, 12, 13 in
			// slots 1 to 4 give (10+22+36+52)/10 = 12. Until five closes are stored, both values
			// stay 0 and are plotted as 0.
			if (Closes.Count >= 5)
			{
				Green = (Closes[1] + Closes[2]*2 + Closes[3]*3 + Closes[4]*4)/10;
				Red = (Opens[2] + Opens[3]*2 + Opens[4]*3) / 6;
				Reds.Add(Red);
				Greens.Add(Green);
			}

			// Arrows need five red and green values. An arrow already stored at this x is removed
			// first, so recomputing a candle on a new tick either re-adds it or drops it if the
			// cross no longer holds.
			if (Reds.Count >= 5)
			{
				//	Ensure that the prior point is cleared to allow for proper
				//	calculation when there is a crossovr
				if (Arrs.Count != 0 && Arrs[Arrs.Count-1].xVal == xCoord)
					Arrs.RemoveAt(Arrs.Count - 1);

				// Up arrow: green above red in slot 3, below it in slot 2, and the current green
				// above the current red. Example: slot 3 green 10.2 over red 10.0, slot 2 green
				// 9.9 under red 10.1, and current green 10.3 over red 10.05. The arrow is anchored
				// at the red value, or at the lower of red and the candle low when candles show,
				// so the arrow drawn beneath it clears the bar.
				if (Greens[3] > Reds[3] && Greens[2] < Reds[2] && Green > Red)
				{
					//	Place the arow right below the candle
					if (HidingCandles)
						Arrs.Add(new Arr(xCoord, Red, true));
					else
						Arrs.Add(new Arr(xCoord, Math.Min(candle.Low, Red), true));
				}

				// Mirror case for a down arrow, anchored at the higher of the red value and the
				// candle high so the arrow drawn above it clears the bar.
				if (Greens[3] < Reds[3] && Greens[2] > Reds[2] && Green < Red)
				{
					if (HidingCandles)
						Arrs.Add(new Arr(xCoord, Red, false));
					else
						Arrs.Add(new Arr(xCoord, Math.Max(candle.High, Red), false));
				}
			}


			// Both lines get a point for every candle, including warm-up candles whose values are
			// still 0.
			SetLinePoint(RedLineSeries, xCoord, Red);
			SetLinePoint(GreenLineSeries, xCoord, Green);
		}

		/// Find the new location In our list of points, by x position, 
		/// Parameters: xMin - xCoord of new point.
		/// Returns the index of the new first point in the Arrs container.
		private int FindNewFirstPoint(double xMin, bool ReturnNotFound = false)
		{
			// ArrComparer makes BinarySearch compare xVal only. A negative result is the
			// complement of the insertion point, which is the first arrow with a larger x.
			// Example: xVals 3, 7, 12 and xMin 8 give ~2, turned into index 2, the arrow at 12;
			// xMin 20 gives 3, clamped to 2. With ReturnNotFound only an exact x match returns an
			// index. An empty list yields -1.
			int index = Arrs.BinarySearch(new Arr(xMin, 0, false), new ArrComparer());

			if (index < 0)
			{                  //no match found
				if (ReturnNotFound)
					return -1;
				index = ~index;
			}

			if (index >= Arrs.Count)
				index = Arrs.Count - 1;
			return index;
		}
		/// <summary>
		/// Returns false on every path; arrows are drawn only when Show Arrows is on and the
		/// indicator is not hidden.
		/// </summary>
		public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
		{
			if (!ParamValues[ID_ShowArrows].BooleanValue)
				return false;

			int i = 0;

			// Hit-test rectangles are rebuilt on each paint, one per drawn arrow, on the shape
			// layer.
			DetectRects.Clear();
			DetectRectLayer = Indicator.Layer.Shape;

			try
			{
				// do not draw in these two cases
				if (ParamValues[IndParamDef.ID_HideOnChart].BooleanValue ||
					ParamValues[IndParamDef.ID_HideAll].BooleanValue)
				{
					return false;
				}

				if (Arrs == null)
					return false;

				double xMin = XAxis.Minimum;
				double xMax = XAxis.Maximum;

				// Starts at the first arrow at or after the left edge; the -1 from an empty list
				// is raised to 0, and the loop condition then draws nothing.
				i = Math.Max(FindNewFirstPoint(xMin), 0);

				// Offset size follows candle width, clamped to 3..9 pixels; Width is 7 below 5,
				// otherwise baseWidth + 2. Example: CandleWidth 12 gives baseWidth 6 and Width 8;
				// CandleWidth 4 gives 2, raised to 3, so Width 7.
				int baseWidth = Math.Max(Math.Min(CandleWidth / 2, 9), 3);

				// In highlight mode both directions use the settings selection colour instead of
				// the parameter colours.
				Color ColUp =
					(UseColorHighlightBarsAndShapes) ?
					SettingsSelectedColor : ParamValues[ID_ColorUp].ColorValue.GetColor(Parent.ColorSetID);
				Color ColDown =
					(UseColorHighlightBarsAndShapes) ?
					SettingsSelectedColor : ParamValues[ID_ColorDown].ColorValue.GetColor(Parent.ColorSetID);

				// Stops at the first arrow past the right edge, which relies on ascending x order.
				while (i >= 0 && i < Arrs.Count && Arrs[i].xVal <= xMax)
				{
					int xPos = XAxis.CalcXPosValue(Arrs[i].xVal);
					// On an inverted scale the price is negated before mapping, and each arrow's
					// shape and side are swapped.
					int yPos = YAxis.CalcYPosValue(ShouldInvert ? -Arrs[i].yVal : Arrs[i].yVal);

					int Width = (baseWidth < 5) ? 7 : baseWidth + 2;

					// Up arrows sit baseWidth + 3 pixels below the anchor, since pixel y grows
					// downward; down arrows sit the same distance above it.
					if (Arrs[i].Up)
					{
						if (ShouldInvert)
						{
							DrawArrowDown(g, ColUp, xPos, yPos - baseWidth - 3, Width, Width);
							DetectRects.Add(new Rectangle(xPos - Width / 2, yPos - baseWidth - 3, Width, Width));
						}
						else
						{
							DrawArrowUp(g, ColUp, xPos, yPos + baseWidth + 3, Width, Width);
							DetectRects.Add(new Rectangle(xPos - Width / 2, yPos + baseWidth + 3, Width, Width));
						}
					}
					else
					{
						if (ShouldInvert)
						{
							DrawArrowUp(g, ColDown, xPos, yPos + baseWidth + 3, Width, Width);
							DetectRects.Add(new Rectangle(xPos - Width / 2, yPos + baseWidth + 3, Width, Width));
						}
						else
						{
							DrawArrowDown(g, ColDown, xPos, yPos - baseWidth - 3, Width, Width);
							DetectRects.Add(new Rectangle(xPos - Width / 2, yPos - baseWidth - 3 - Width, Width, Width));
						}
					}

					i++;
				}

				g.Pen.Width = 1;
			}
			catch (Exception ex)
			{
				// A drawing failure is logged with the loop index and the arrow count, and the
				// method still returns false.
				MTError.AddError(new MTErrorObj(
					MTErrorObj.ErrorTypes.Error,
					MTErrorObj.Severities.High,
					MTErrorObj.Actions.Log,
					null,
					null,
					ex,
					$"ClearLines Draw: {ex.Message} | index={i}, Arrs.Count={Arrs.Count}"));
			}

			return false;
		}
		/// <summary>
		/// Only the third slot is set: 1 for an up arrow or -1 for a down arrow stored at exactly
		/// XCoord, and 0 when none is there. The red and green slots keep their default values.
		/// </summary>
		public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
		{
			TraceValue[] v = new TraceValue[3];

			if (Arrs == null || Arrs.Count == 0)
				return v;

			int pointIndex = FindNewFirstPoint(XCoord, true);

			if (pointIndex < 0)
				v[2].value = 0;
			else
			{
				v[2].color = Color.White;
				v[2].value = Arrs[pointIndex].Up ? (1):(-1);
			}

			return v;
		}

		/// <summary>
		/// Holds the first IsAuthorized result, so the check runs once per instance.
		/// </summary>
		private bool? Authorized = null;
		//	There is an assumption here that Authorized will not change. That
		//	will not be true if the ability to check for authorized users is
		//	to be available.

		public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
		{
			if (!Authorized.HasValue)
				Authorized = IsAuthorized(GetType());
			// When not authorized, no candles are processed and the readout shows whatever the
			// series already hold, or 0 when they are empty.
			if (Authorized == true)
				base.BaseRecalculate(candles, interval, series, FullRecalc);

			// The readout shows the last Y of each series, paired with that line's colour
			// parameter ID.
			ValueToShow[0] = series.Count > 0 && series[0].Count > 0 ? series[0].YValues[series[0].Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorRedLine;
			ValueToShow[1] = series.Count > 1 && series[1].Count > 0 ? series[1].YValues[series[1].Count - 1] : 0;
			ColorForValueToShow[1] = ID_ColorGreenLine;
		}
		/// <summary>
		/// Orders arrows by xVal alone, so BinarySearch finds an x whatever the arrow's y or
		/// direction.
		/// </summary>
		private class ArrComparer : Comparer<Arr>
		{
			public override int Compare(Arr left, Arr right) { return left.xVal.CompareTo(right.xVal); }
		}
	}
}

using PRIRONOR.HelpProvider;
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// A general version of the Stochastic. The third parameter is the smoothing parameter. If set to 1, makes the line a Fast Stochastic. If set to 3, it becomes a Slow Stochastic.<para/>
	/// This class is marked as Serializable to be passed to the backtest charting window over the Remoting interface.
	/// </summary>
	[Serializable]
	public class Ind_FullStoch : Indicator
	{
		/// <summary>
		/// Full reads the smoothing of %K from its own parameter, while Fast and Slow fix it at 1
		/// and 3 in SetValues and never register that parameter.
		/// </summary>
		protected enum StochTypeEnum
		{
			Full,
			Fast,
			Slow
		}

		/// <summary>
		/// Subclasses override this to pick Fast or Slow. The constructor reads it through a
		/// virtual call, so an override must return a constant and not depend on fields the
		/// subclass sets itself.
		/// </summary>
		protected virtual StochTypeEnum StochType { get { return StochTypeEnum.Full; } }

		/// <summary>
		/// Returns a new object containing full details about this Indicator.
		/// </summary>
		public static IndFileHeader CurrentIndFileHeaderREF
		{
			get
			{
				IndFileHeader result = new IndFileHeader();
				result.ID = "FULLST";
				result.Name = "Full Stochastic";
				result.ShortName = "FullSt";
				result.CompiledType = typeof(Ind_FullStoch);
				result.Version = new Version(1, 0, 0, 0);
				result.Description = "Full Stochastic - a general version of the Stochastic. The third parameter is the smoothing parameter. If set to 1, makes the line a Fast Stochastic. If set to 3, it becomes a Slow Stochastic.";
				result.ValueNames = new List<String> { "Signal", "Line" };
				return result;
			}
		}

		/// <summary>
		/// Returns the location of this indicator, i.e. on the main chart, underneath it, or in the middle underneath.
		/// </summary>
		public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

		/// <summary>
		/// Construct a new object.
		/// </summary>
		public Ind_FullStoch() :
			base()
		{
			IndParamCollection paramdefs = new IndParamCollection();
			paramdefs.Add(IndParamDef.NewIntegerSpinParam(ID_PeriodK, "K%", 1, 5000, 14, 1, "12345678"));
			// Only Full registers the K% Slow parameter. Fast and Slow still index ParamValues[2]
			// and [3] by position in the name strings and in BarsNeededForAccurateValue, so those
			// ids have to stay stable.
			if (StochType == StochTypeEnum.Full) paramdefs.Add(IndParamDef.NewIntegerSpinParam(ID_PeriodKSlow, "K% Slow", 1, 5000, 3, 1, "12345678"));
			paramdefs.Add(IndParamDef.NewIntegerSpinParam(ID_PeriodD, "D% Slow", 1, 5000, 7, 1, "12345678"));
			paramdefs.Add(IndParamDef.NewCheckBoxParam(ID_UseEMA, "Use EMA", 0));
			paramdefs.Add(IndParamDef.NewCheckBoxParam(ID_ShowBand, "Show Band", 1, false));
			paramdefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", defaultColor: (MTColor)System.Drawing.Color.Empty));
			paramdefs.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", defaultColor: (MTColor)System.Drawing.Color.Empty));
			paramdefs.Add(IndParamDef.NewColorParam(ID_ColorPositive, "Positive", defaultColor: new MTColor(MTColor.ID_Positive)));
			paramdefs.Add(IndParamDef.NewColorParam(ID_ColorNegative, "Negative", defaultColor: new MTColor(MTColor.ID_Negative)));
			ParamDefinitions = paramdefs;
			SeriesTypeList.Add(IndSeriesTypes.Band);
			HighlightFlag_DetectBand = true;
			// Two display slots: slot 0 is the signal (high) line and slot 1 the main (low) line,
			// as filled in Recalculate.
			ValueToShow = new double[2];
			ColorForValueToShow = new int[2];
		}

		/// <summary>
		/// The state of this indicator, i.e. the values that change as it is calculated.
		/// </summary>
		private struct State
		{
			public double lastEMASlowK;
			public double lastEMAD;
		}
        
		/// <summary>
		/// With UseEMA on, the two running EMAs live here so that SaveState and RestoreState can
		/// roll them back together with the queues.
		/// </summary>
		private State SavedState, CurrentState;

		private Steema.TeeChart.Styles.HighLow BandLine;

		/// <summary>
		/// K holds a high and a low for each candle, which is why it is sized at twice KPeriod.
		/// Each queue has a Saved twin used for the moving-window restore.
		/// </summary>
		private FIFOQueue K, SavedK;
		private FIFOQueue SlowK, SavedSlowK;
		private FIFOQueue D, SavedD;
		/// <summary> The period to use to calculate the faster line. </summary>
		protected int KPeriod;
		/// <summary> The period to use to calculate the slower line. </summary>
		protected int KSlowPeriod;
		/// <summary> The period to use to calculate the smoothed slower line. </summary>
		protected int DPeriod;
		private bool UseEMA;
		private bool ShowBand;

		/// <summary>
		/// Intermediate value stored for the calculation of the smoothed line.
		/// </summary>
		public double SmoothSlowK;
		/// <summary>
		/// Intermediate value stored for the calculation of the smoothed slower line.
		/// </summary>
		public double SmoothD;
		
		/// <summary>
		/// Return a description of the settings of this indicator in a string suitable to be displayed to the user.
		/// </summary>
		public override string LongNameWithParams
		{ get { return String.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
		/// <summary>
		/// Return a short description of the settings of this indicator in a string suitable to be displayed to the user.
		/// </summary>
		public override string ShortNameWithParams
		{ get { return String.Format("FullStoch({0})", ParamsStringWithColors()); } }
		/// <summary>
		/// Return a string representation of the values of the parameters of this indicator in, suitable to be displayed on a tooltip or to be saved to a text file.
		/// </summary>
		/// <param name="culture">If null is passed, a string based on the current culture will generated by [ValueToString], otherwise by [ValueToInvariantString].</param>
		/// <returns>A string containing the parameters comma-separated and formatted according to the [culture] parameter.</returns>
		public override string ParamsString(CultureInfo culture = null)
		{
			// Positions 1, 2 and 3 are %K, %K slow and %D. For Fast and Slow, position 2 is not
			// among the registered parameters.
			return String.Format("{0},{1},{2}", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString(), ParamValues[3].IntValue.ToString());
		}
		/// <summary>
		/// Return a string representation of the values of the parameters of this indicator in, suitable to be displayed on a tooltip or to be saved to a text file.
		/// </summary>
		/// <param name="culture">If null is passed, a string based on the current culture will generated by [ValueToString], otherwise by [ValueToInvariantString].</param>
		/// <returns>A string containing the parameters comma-separated and formatted according to the [culture] parameter. Color codes may be included.</returns>
		public string ParamsStringWithColors(CultureInfo culture = null)
		{
			// The ^1, ^2 and ^0 markers are colour codes placed inside the text shown to the user.
			return String.Format("^1{0},{1},^2{2}^0", ParamValues[1].IntValue.ToString(), ParamValues[2].IntValue.ToString(), ParamValues[3].IntValue.ToString());
		}

		/// <summary>
		/// Sets the key variables of this indicator. Can be called by the constructor, by the base indicator when the parameters change or during Recalc, so they can be changed if the user requests so. Make sure they can be called repeatedly.
		/// </summary>
		protected override void SetValues()
		{
			KPeriod = ParamValues[1].IntValue;
			switch (StochType)
			{
				case StochTypeEnum.Full: KSlowPeriod = ParamValues[2].IntValue; break;
				// A smoothing of 1 leaves %K unsmoothed, which gives a Fast stochastic.
				case StochTypeEnum.Fast: KSlowPeriod = 1; break;
				case StochTypeEnum.Slow: KSlowPeriod = 3; break;
			}
			DPeriod = ParamValues[3].IntValue;
			BandLine = (HighLow)PassedSeries[0];
			UseEMA = ParamValues[4].IntValue != 0;
			ShowBand = ParamValues[5].IntValue != 0;
			// Colour precedence is highlight first, then black when the chart is scanned, then the
			// user's parameter colour.
			System.Drawing.Color ColorA = UseColorHighlight ? SettingsSelectedColor : IsForScan ? System.Drawing.Color.Black : ParamValues[ID_ColorThickMain].ColorValue.GetColor(Parent.ColorSetID);
			Int32 ColorAShadowW = ParamValues[ID_ColorThickMain].ExtraIntValue;
			System.Drawing.Color ColorB = UseColorHighlight ? SettingsSelectedColor : IsForScan ? System.Drawing.Color.Black : ParamValues[ID_ColorThickSignal].ColorValue.GetColor(Parent.ColorSetID);
			Int32 ColorBShadowW = ParamValues[ID_ColorThickSignal].ExtraIntValue;
			// The brush under the high line takes the Negative colour and the one under the low
			// line takes Positive, so the fill colour follows which line is on top.
			System.Drawing.Color ColorC = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? System.Drawing.Color.Black : ParamValues[ID_ColorNegative].ColorValue.GetColor(Parent.ColorSetID);
			System.Drawing.Color ColorD = UseColorHighlightBand ? SettingsSelectedColor : IsForScan ? System.Drawing.Color.Black : ParamValues[ID_ColorPositive].ColorValue.GetColor(Parent.ColorSetID);
			System.Drawing.Color ColorE = UseColorHighlight ? SettingsSelectedColor : ChartColors.Text;
			// When the oscillator is drawn over price, every colour is faded halfway toward the
			// background so that it does not hide the candles.
			if (ParamValues.OnChart == IndicatorShowType.OnMain) { ColorA = ColorA.Fade(ChartColors.Back1, 0.5); ColorB = ColorB.Fade(ChartColors.Back1, 0.5); ColorC = ColorC.Fade(ChartColors.Back1, 0.5); ColorD = ColorD.Fade(ChartColors.Back1, 0.5); ColorE = ColorE.Fade(ChartColors.Back1, 0.5); }
			if (BandLine != null && Parent != null)
			{
				// The main (%K) line is drawn with LowPen and the signal (%D) line with HighPen.
				// The plain connecting pen is hidden.
				BandLine.Pen.Visible = false;
				BandLine.LowPen.Color = ColorA;
				BandLine.LowPen.Width = highlightwidth(ColorAShadowW);
				BandLine.LowPen.Visible = true;
				BandLine.HighPen.Color = ColorB;
				BandLine.HighPen.Width = highlightwidth(ColorBShadowW);
				BandLine.HighPen.Visible = true;
				BandLine.HighBrush.Color = ColorC;
				BandLine.HighBrush.Visible = ShowBand;
				BandLine.LowBrush.Color = ColorD;
				BandLine.LowBrush.Visible = ShowBand;
				SetBandStyle(BandLine, ID_ColorThickSignal, ID_ColorThickMain);
			}
		}

		/// <summary>
		/// Called at the beginning and when the chart is reset.
		/// </summary>
		public override void ClearState()
		{
			// Twice KPeriod, because each candle adds two values (its high and its low). With
			// KPeriod 14 the queue holds 28 values.
			K = new FIFOQueue(KPeriod * 2);
			SavedK = new FIFOQueue(KPeriod * 2);
			// Only one storage form is allocated: SMA queues, or EMA factors. UseEMA must not
			// change between ClearState and the calculation, or the other form would be null.
			if (!UseEMA)
			{
				SlowK = new FIFOQueue(KSlowPeriod);
				SavedSlowK = new FIFOQueue(KSlowPeriod);
				D = new FIFOQueue(DPeriod);
				SavedD = new FIFOQueue(DPeriod);
			}
			else
			{
				// Standard EMA factor 2/(n+1). For example, KSlowPeriod 3 gives 0.5 and DPeriod 7
				// gives 0.25.
				SmoothSlowK = 2.0 / ((double)KSlowPeriod + 1.0);
				SmoothD = 2.0 / ((double)DPeriod + 1.0);
			}
		}
		/// <summary>
		/// Used in the process of calculation to restore the state of the indicator to be able to calculate a moving window of values.
		/// </summary>
		protected override void RestoreState()
		{
			CurrentState = SavedState;
			SavedK.CopyTo(K);
			if (!UseEMA)
			{
				SavedSlowK.CopyTo(SlowK);
				SavedD.CopyTo(D);
			}
		}
		/// <summary>
		/// Used in the process of calculation to back up the state of the indicator to be able to calculate a moving window of values.
		/// </summary>
		protected override void SaveState()
		{
			SavedState = CurrentState;
			K.CopyTo(SavedK);
			if (!UseEMA)
			{
				SlowK.CopyTo(SavedSlowK);
				D.CopyTo(SavedD);
			}
		}

		/// <summary>
		/// Returns the number of candles/the time needed before this indicator can recalculate accurately within a new moving window.
		/// </summary>
		public override int BarsNeededForAccurateValue()
		{
			// Twice each period is taken as warm-up, and only the slow-K term goes through
			// AdjustForEMA. A null parameter adds nothing to the total.
			Int32 A = ParamValues[1] != null ? ParamValues[1].IntValue * 2 : 0;
			Int32 B = ParamValues[3] != null ? ParamValues[3].IntValue * 2 : 0;
			Int32 C = ParamValues[2] != null ? ParamValues[2].IntValue * 2 : 0;
			return Math.Max(Math.Max(A, B), AdjustForEMA(C));
		}
		/// <summary>
		/// Does the actual calculation of the indicator and places the point in the indicator's chart series. To be able to accept a moving window of values, its saved state must be restored before doing the calculation (if necessary) and backed up afterwards (also if necessary). The calculation and placing must be only for one candle.
		/// </summary>
		/// <param name="xCoord">The horizontal value for this point.</param>
		/// <param name="candle">The candle at this point, used to retrieve date, high, low, etc. if necessary.</param>
		/// <param name="interval">The interval at this point, used to calculate the offset if necessary.</param>
		/// <param name="onCandle">If the indicator is calculated at the same time as candles, they can use this value to do a bulk update at the end of recalculation (if necessary).</param>
		/// <param name="FullRecalc">If true, some ammount might have been added at the beginning of the values list to pad for past values necessary for the calculation. It might be necessary in some cases to use different algorithms depending on the nature of the call: padding, real update, partial recalculation or a full recalculation where the values series were cleared.</param>
		protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
		{
			double CloseValue;
			double maxValue, minValue;
			double val;

			// High and low are both pushed so that GetHighLow covers the full range of the last
			// KPeriod candles, not just their closes.
			K.Add(candle.High);
			K.Add(candle.Low);
			K.GetHighLow(out maxValue, out minValue);
			CloseValue = candle.Close;
			// A flat range would divide by zero, so it is reported as 0. Otherwise the close is
			// placed at 0 to 100 within the range. Example: high 110, low 100, close 105 gives 50.
			val = (maxValue == minValue) ? 0 : (CloseValue - minValue) * 100.0 / (maxValue - minValue);

			if (!UseEMA)
			{
				SlowK.Add(val);
				// %D is the average of the smoothed %K values, which makes it a second-stage SMA.
				D.Add(SlowK.Average);
				// %D goes on the high side of the band and smoothed %K on the low side, matching
				// the HighPen and LowPen colours.
				SetBandPoint(BandLine, xCoord, D.Average, SlowK.Average);
			}
			else
			{
				// The very first point of a fresh full recalculation seeds both EMAs with the raw
				// value so they do not start from zero.
				if (FullRecalc && BandLine.XValues.Count == 0)
				{
					CurrentState.lastEMASlowK = val;
					CurrentState.lastEMAD = val;
				}
				else
				{
					CurrentState.lastEMASlowK += SmoothSlowK * (val - CurrentState.lastEMASlowK);
					// %D is smoothed from the %K EMA just updated, so this line must stay after
					// the previous one.
					CurrentState.lastEMAD += SmoothD * (CurrentState.lastEMASlowK - CurrentState.lastEMAD);
				}
				SetBandPoint(BandLine, xCoord, CurrentState.lastEMAD, CurrentState.lastEMASlowK);
			}
		}

		/// <summary>
		/// Called to determine if a non-standard min/max Y value for scaling should be used, which may be the case for oscillators in window 2 and 3.
		/// </summary>
		/// <param name="series">The series that are the points to be plotted.</param>
		/// <param name="min">The range of present min/max values.</param>
		/// <param name="max">The range of present min/max values.</param>
		/// <param name="xmin">The range of present min/max values.</param>
		/// <param name="xmax">The range of present min/max values.</param>
		public override void GetMinMaxY(List<Steema.TeeChart.Styles.Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
		{
			// The range is fixed a little past 0 to 100 so that lines at the extremes are not
			// clipped.
			min = -1;
			max = 101;
		}
		/// <summary>
		/// Called to determine if a non-standard grid values are needed for this Y temporarily, which may be the case for oscillators in window 2 and 3.
		/// </summary>
		/// <param name="xmin">The range of present min/max values.</param>
		/// <param name="xmax">The range of present min/max values.</param>
		/// <param name="SpecialFormat">The format to use for the grid labels, e.g. "0.0".</param>
		/// <returns>An array of all the grid positions. Returns null of the standard Y grid should be used.</returns>
		public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
		{
			double[] result = new double[] { 20, 50, 80 };
			SpecialFormat = "0";
			return result;
		}

		/// <summary>
		/// Determines what the passed parameter represents and if-so sets the state of this indicator to display values for a given point, e.g. the crosshair position or its last calculated bar. It passes back the values and if they refer to date and time to display and the colors to use for displaying them by passing back custom variables.
		/// </summary>
		/// <param name="candles">The candles plotted in the window.</param>
		/// <param name="interval">The interval of this chart.</param>
		/// <param name="series">The passed Series that must be the current window's Series.</param>
		/// <param name="FullRecalc">If true, the params of the indicator changed and a full recalculation from scratch is happening.</param>
		public override void Recalculate(List<ChartCandle> candles, long interval, List<Steema.TeeChart.Styles.Series> series, bool FullRecalc)
		{
			BaseRecalculate(candles, interval, series, FullRecalc);
			// The last band point is shown, or 0 when nothing has been calculated yet.
			ValueToShow[0] = BandLine != null && BandLine.Count > 0 ? BandLine.HighValues[BandLine.Count - 1] : 0;
			ColorForValueToShow[0] = ID_ColorThickSignal;
			ValueToShow[1] = BandLine != null && BandLine.Count > 0 ? BandLine.LowValues[BandLine.Count - 1] : 0;
			ColorForValueToShow[1] = ID_ColorThickMain;
		}

		/// <summary> Parameter ids. </summary>
		public const int ID_PeriodK = 1, ID_PeriodKSlow = 2, ID_PeriodD = 3, ID_UseEMA = 4, ID_ShowBand = 5;
		/// <summary> Color, style and thickness of the main line. </summary>
		public const int ID_ColorThickMain = 100200;
		/// <summary> Color, style and thickness of the signal line. </summary>
		public const int ID_ColorThickSignal = 100201;
		/// <summary> Positive fill color of the band. </summary>
		public const int ID_ColorPositive = 100202;
		/// <summary> Negative fill color of the band. </summary>
		public const int ID_ColorNegative = 100203;
	}
}

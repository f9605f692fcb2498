/*
 * Computes Williams %R, where the close's position in the highest-high and lowest-low range of the
 * last period candles is scaled to between -100 and 0, and smooths it with an exponential signal
 * line. The %R value is drawn through two band series, Upper paired with the overbought level and
 * Lower with the oversold level, and these carry the positive and negative shading parameters. The
 * signal is drawn through a FastLine. SetValues fixes the levels, series and periods, and
 * ClearState then builds the high and low windows and the EMA factor. SaveState and RestoreState
 * snapshot the windows and the running values together. The y axis is pinned to -100..0.
 */
using System;
using System.Collections.Generic;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System.Drawing;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System.Globalization;
using System.Drawing.Drawing2D;

namespace PRIRONOR.Charting
{
   [Serializable]
   public class Ind_WilliamsR : Indicator
   {
      public const int ID_Period = 1;
      public const int ID_Signal = 2;
      public const int ID_Levels = 3;

      public const int ID_ColorThickMain = 100200;
      public const int ID_ColorThickSignal = 100201;
      public const int ID_ColorPositive = 100202;
      public const int ID_ColorNegative = 100203;


      private State SavedState;
      private State CurrentState;

      /// <summary>
      /// PrevVal is the last %R value, reused when the range is flat. PrevSig is the running EMA of
      /// %R. Both reset to 0 in ClearState.
      /// </summary>
      private struct State
      {
         public double PrevVal;
         public double PrevSig;
      }

      /// <summary>
      /// Rolling windows of the last period highs and lows, plus copies of them kept for
      /// RestoreState.
      /// </summary>
      private FIFOQueue BuffHigh;
      private FIFOQueue BuffLow;
      private FIFOQueue SavedBuffHigh;
      private FIFOQueue SavedBuffLow;


      private HighLow Upper;
      private HighLow Lower;
      private FastLine Signal;

      private int period;
      private int signal;
      /// <summary>
      /// EMA weight for the signal line, computed in ClearState from signal.
      /// </summary>
      private double fSig;
      private double HighLevel;
      private double LowLevel;

      public Ind_WilliamsR()
      {
         IndParamCollection pd = new IndParamCollection();
         pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1, "12345678"));
         pd.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 5, 1, "12345678"));
         // The combo index selects the level pair in SetValues, and index 0 ("None") turns the
         // levels off.
         IndComboItem[] plist = {new IndComboItem(0, "None"), new IndComboItem(1, "-50"), new IndComboItem(2, "-10/-90"), 
                         new IndComboItem(3, "-20/-80"), new IndComboItem(4, "-30/-70"), new IndComboItem(5, "-40/-60")};
         pd.Add(IndParamDef.NewComboBoxParam(ID_Levels, "Overbought/Oversold", 3, plist, false));

         pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty,0, DashStyle.Solid, false));
         pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSignal, "Signal", Color.Empty, 0, DashStyle.Solid, false));

         pd.Add(IndParamDef.NewColorShadingParam(ID_ColorPositive, "Positive", new MTColor(Color.Green), 100, true, false));
         pd.Add(IndParamDef.NewColorShadingParam(ID_ColorNegative, "Negative", new MTColor(Color.Red), 100, true, false));

         ParamDefinitions = pd;
         SeriesTypeList.Add(IndSeriesTypes.Band);
         SeriesTypeList.Add(IndSeriesTypes.Band);
         SeriesTypeList.Add(IndSeriesTypes.Line);
         SeriesNotToTrace = new List<int>();
         SeriesNotToTrace.Add(1);
         ValueToShow = new double[2];
         ColorForValueToShow = new int[2];
      }

      public static IndFileHeader CurrentIndFileHeaderREF
      {
         get
         {
            IndFileHeader head = new IndFileHeader();

            head.ID = "WR";
            head.Name = "Williams %R";
            head.ShortName = "W%R";
            head.CompiledType = typeof(Ind_WilliamsR);

            head.Version = new Version(1, 0, 0, 0);

            head.Description = "Williams %R - developed by Larry Williams.\r\n\r\nSee http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:williams_r";
            head.ValueNames = new List<string>() { "Line", "Signal" };
            head.ValueSeries = new List<int>() { 0, 2 };

            return head;
         }
      }

      public static IndicatorShowType ShowTypeREF
      {
         get
         {
            return IndicatorShowType.OnMainLowerThird;
         }
      }

      public override string LongNameWithParams
      {
         get
         {
            return string.Format("{1}({0})", ParamsString(),CurrentIndFileHeaderREF.Name);
         }
      }

      public override string ShortNameWithParams
      {
         get
         {
            return string.Format("W%R(^1{0},^2{1}^0)",ParamValues[ID_Period].IntValue.ToString(),ParamValues[ID_Signal].IntValue.ToString());
         }
      }

      public override string ParamsString(CultureInfo culture = null)
      {
         return String.Format("{0},{1}",ParamValues[ID_Period].IntValue.ToString(),ParamValues[ID_Signal].IntValue.ToString());
      }

      protected override void SetValues()
      {
         // The parameter indexes both arrays in parallel. Index 3 gives HighLevel -20 and LowLevel
         // -80. Index 0 gives 10000 for both, which marks "no levels" in DoCalcAndPlaceValue and
         // GetYAxisGrid.
         int[] UpperLevels = {10000, -50, -10, -20, -30, -40 };
         HighLevel = UpperLevels[ParamValues[ID_Levels].IntValue];

         int[] UpperLevels2 = { 10000, -50, -90, -80, -70, -60 };
         LowLevel = UpperLevels2[ParamValues[ID_Levels].IntValue];

         Upper = (HighLow)PassedSeries[0];
         Lower = (HighLow)PassedSeries[1];
         HighlightFlag_DetectBand = true;
         Signal = (FastLine)PassedSeries[2];
         period = ParamValues[ID_Period].IntValue;
         signal = ParamValues[ID_Signal].IntValue;

         bool OnMain = ParamValues.OnChart == IndicatorShowType.OnMain;
         SetHighLowColors(Upper, ParamValues[ID_ColorPositive].Values[2].Boolean, ID_ColorThickMain, -1, ID_ColorPositive, -1, OnMain);
         SetHighLowColors(Lower, ParamValues[ID_ColorNegative].Values[2].Boolean, ID_ColorThickMain, -1, -1,ID_ColorNegative, OnMain);

         SetColorThicknessStyle(Signal, ID_ColorThickSignal, OnMain);

         // A signal period of 1 makes fSig 1, so the signal just repeats %R. The signal line is
         // therefore drawn fully transparent.
         if (signal == 1)
         {
            Signal.LinePen.Color = Color.FromArgb(0, Color.White);
         }

         // The signal line is hidden whenever the main Upper band is not visible.
         Signal.HiddenByIndividualIndicator = !Upper.Visible;
      }

      public override void ClearState()
      {
         CurrentState.PrevVal = 0;
         CurrentState.PrevSig = 0;
         BuffHigh = new FIFOQueue(period);
         SavedBuffHigh = new FIFOQueue(period);
         BuffLow = new FIFOQueue(period);
         SavedBuffLow = new FIFOQueue(period);
         // For example, signal 5 gives 2 / 6 = 1/3.
         fSig = 2.0 / (signal + 1.0);
      }

      protected override void RestoreState()
      {
         CurrentState = SavedState;
         SavedBuffHigh.CopyTo(BuffHigh);
         SavedBuffLow.CopyTo(BuffLow);
      }


      protected override void SaveState()
      {
         SavedState = CurrentState;
         BuffHigh.CopyTo(SavedBuffHigh);
         BuffLow.CopyTo(SavedBuffLow);
      }

      public override int BarsNeededForAccurateValue()
      {
         // Takes the larger of the EMA-adjusted signal length and the %R period, both read
         // directly from the parameters.
         return Math.Max(AdjustForEMA(ParamValues[ID_Signal].IntValue), ParamValues[ID_Period].IntValue);
      }

      protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
      {
         double maxh;
         double maxl;
         double minl;

         BuffHigh.Add(candle.High);
         BuffLow.Add(candle.Low);

         // Only the lowest low (minl, from BuffLow) and the highest high (maxh, from BuffHigh)
         // feed the formula below.
         BuffLow.GetHighLow(out maxl, out minl);
         BuffHigh.GetHighLow(out maxh, out maxl);

         double r;
         // A zero range would divide by zero, so the previous value is repeated instead, which is
         // 0 before any value exists. Otherwise, maxh 110, minl 100 and close 104 give -100 * 6 /
         // 10 = -60.
         if (maxh == minl) r = CurrentState.PrevVal;
         else r  = -100.0 * (maxh - candle.Close) / (maxh - minl);

         CurrentState.PrevVal = r;

          // The EMA starts from PrevSig = 0 rather than the first %R value, so early signal points
          // are pulled toward 0.
          CurrentState.PrevSig += fSig * (r - CurrentState.PrevSig);

         // With levels off, both bands pair r with itself instead of with a level.
         if (LowLevel != 10000)
         {
            SetBandPoint(Upper, xCoord, r, HighLevel);
            SetBandPoint(Lower, xCoord, r, LowLevel);
         }
         else
         {
            SetBandPoint(Upper, xCoord, r, r);
            SetBandPoint(Lower, xCoord, r, r);
         }
         SetLinePoint(Signal, xCoord, CurrentState.PrevSig);
      }

      public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
      {
         SpecialFormat = "0";
         // With levels off, only -50 gets a grid line. Otherwise, index 3, for example, gives
         // lines at -80, -50 and -20.
         if (LowLevel == 10000) return new double[] {(double)-50};
         return new double[] {(double)LowLevel, (double)-50,(double)HighLevel};
      }

      public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
      {
         // The y range is always -100..0, whatever the data, which matches the possible range of
         // %R.
         min = -100;
         max = 0;
      }

      public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
      {
         BaseRecalculate(candles, interval, series, FullRecalc);
         // Upper is still null until SetValues has assigned the series, so nothing is recorded
         // before that.
         if (Upper == null) return;
         ValueToShow[0] = Upper.Count > 0 ? Upper.HighValues[Upper.Count - 1] : 0;
         ColorForValueToShow[0] = ID_ColorThickMain;
         // The signal value needs more than one point; with a single point it shows 0.
         ValueToShow[1] = Signal.Count > 1 ? Signal.YValues[Signal.Count - 1] : 0;
         ColorForValueToShow[1] = ID_ColorThickSignal;
      }
   }
}

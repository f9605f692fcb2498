/*
 * Computes the Williams VIX Fix, which measures how far each candle's low sits below the highest
 * close of the last period candles, as a percentage of that highest close. It also computes an EMA
 * signal of that value. SetValues fixes the periods and the EMA multiplier, ClearState creates the
 * close window and resets the EMA, and DoCalcAndPlaceValue plots both lines per candle. SaveState
 * and RestoreState snapshot the window and the EMA together. Recalculate then records the last
 * value of each line.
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
   public class Ind_WilliamsVixFix : Indicator
   {
      public const int ID_Period = 1;
      public const int ID_SigPeriod = 2;

      public const int ID_ColorThickMain = 100200;
      public const int ID_ColorThickSig = 100201;

      /// <summary>
      /// Rolling window of the last period closes, from which the highest close is taken.
      /// </summary>
      private FIFOQueue HHBuff;
      private FIFOQueue SavedHHBuff;

      private State SavedState;
      private State CurrentState;

      private struct State
      {
         /// <summary>
         /// Running EMA of the VIX Fix value, which is seeded from the first value after a reset.
         /// </summary>
         public double lastEMASig;
      }

      Steema.TeeChart.Styles.FastLine MainSeries;
      Steema.TeeChart.Styles.FastLine SigSeries;

      private int period;
      private int sigperiod;

      public Ind_WilliamsVixFix()
      {
         IndParamCollection pd = new IndParamCollection();
         pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1, "12345678"));
         pd.Add(IndParamDef.NewIntegerSpinParam(ID_SigPeriod, "Signal", 1, 5000, 7, 1, "12345678"));

         pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Line", Color.Empty, 0, DashStyle.Solid, false));
         pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSig, "Signal", Color.Empty, 0, DashStyle.Solid, false));


         ParamDefinitions = pd;
         SeriesTypeList.Add(IndSeriesTypes.Line);
         SeriesTypeList.Add(IndSeriesTypes.Line);
         ValueToShow = new double[2];
         ColorForValueToShow = new int[2];
      }

      public static IndFileHeader CurrentIndFileHeaderREF
      {
         get
         {
            IndFileHeader head = new IndFileHeader();

            head.ID = "WVF";
            head.Name = "Williams VIX Fix";
            head.ShortName = "WVF";
            head.CompiledType = typeof(Ind_WilliamsVixFix);

            head.Version = new Version(1, 0, 0, 0);

            head.ValueNames = new List<string>() { "Line", "Signal" };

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
            return string.Format("WVF({0})",ColorParamsString());
         }
      }

      public override string ParamsString(CultureInfo culture = null)
      {
         return String.Format("{0},{1}",ParamValues[ID_Period].LongValue.ToString(),ParamValues[ID_SigPeriod].LongValue.ToString());
      }

      public string ColorParamsString()
      {
         return String.Format("^1{0},^2{1}^0", ParamValues[ID_Period].LongValue.ToString(), ParamValues[ID_SigPeriod].LongValue.ToString());
      }

      protected override void SetValues()
      {
         period = ParamValues[ID_Period].IntValue;
         sigperiod = ParamValues[ID_SigPeriod].IntValue;
         // For example, a signal of 7 gives 2 / 8 = 0.25, and a signal of 1 gives 1, so the signal
         // then equals the line.
         EmaMultSig = 2.0 / (sigperiod + 1.0);

         MainSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
         SigSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

         SetColorThicknessStyle(MainSeries, ID_ColorThickMain, ParamValues.OnChart == IndicatorShowType.OnMain);
         SetColorThicknessStyle(SigSeries, ID_ColorThickSig, ParamValues.OnChart == IndicatorShowType.OnMain);

         // With a signal of 1 the two lines coincide, so the signal line is made fully
         // transparent.
         if (sigperiod == 1)
         {
            SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
         }

      }

      public override void ClearState()
      {
         HHBuff = new FIFOQueue(period);
         SavedHHBuff = new FIFOQueue(period);
        

         CurrentState.lastEMASig = 0;
      }

      protected override void RestoreState()
      {
         CurrentState = SavedState;
         SavedHHBuff.CopyTo(HHBuff);
      }


      protected override void SaveState()
      {
         SavedState = CurrentState;
         HHBuff.CopyTo(SavedHHBuff);
      }

      public override int BarsNeededForAccurateValue()
      {
         // Takes the larger of the EMA-adjusted signal length and the main period, both read from
         // the parameters.
         return Math.Max(AdjustForEMA(ParamValues[ID_SigPeriod].IntValue), ParamValues[ID_Period].IntValue);
      }

      /// <summary>
      /// Set in SetValues rather than ClearState. It stays 0 until SetValues has run.
      /// </summary>
      private double EmaMultSig = 0;
      protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
      {
         double cSource = candle.Close;
         // The check has to run before Add, because an empty window only occurs on the first
         // candle after ClearState.
         bool firstitem = HHBuff.Count==0;
         HHBuff.Add(cSource);
         double maxQueue;
         double minQueue;
         HHBuff.GetHighLow(out maxQueue, out minQueue);
         // A highest close of 50 and a low of 45 give (50 - 45) * 100 / 50 = 10. A highest close
         // of 0 yields 0 instead of dividing by zero.
         double wVF = (maxQueue == 0) ? 0: ((maxQueue - candle.Low) * 100 / maxQueue);
         // Seeding with the first value makes the EMA start at the line itself instead of climbing
         // from 0.
         if (firstitem) CurrentState.lastEMASig = wVF;
            else CurrentState.lastEMASig += EmaMultSig * (wVF - CurrentState.lastEMASig);

         SetLinePoint(MainSeries, xCoord, wVF);
         SetLinePoint(SigSeries, xCoord, CurrentState.lastEMASig);
      }

      public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
      {
         // A new one-element array holds 0, so the axis gets one grid line at zero.
         double[] list = new double[1];
         SpecialFormat = "0";
         return list;
      }

      public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
      {
         BaseRecalculate(candles, interval, series, FullRecalc);

         // Each displayed value is the last y of its series, or 0 when that series has no points.
         if (series.Count <= 0 || series[0].Count<=0) ValueToShow[0] = 0; else ValueToShow[0] = series[0].YValues[series[0].Count - 1];
         ColorForValueToShow[0] = ID_ColorThickMain;
         if (series.Count <= 0 || series[1].Count <= 0) ValueToShow[1] = 0; else ValueToShow[1] = series[1].YValues[series[1].Count - 1];
         ColorForValueToShow[1] = ID_ColorThickSig;
      }
   }
}

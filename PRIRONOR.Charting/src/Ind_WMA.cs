/*
 * Computes a weighted moving average of one chosen candle value and plots it as a single line,
 * optionally moved along the x axis by a whole or fractional number of bar intervals. SetValues
 * reads the parameters and the passed FastLine, and ClearState then sizes the rolling window from
 * the period. DoCalcAndPlaceValue pushes each candle's value into that window and plots the
 * window's WeightedAverage. SaveState and RestoreState copy the window to and from a second queue
 * so the calculation can be rewound to a saved point. Recalculate finishes by storing the line's
 * last y value for display.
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
   public class Ind_WMA : Indicator
   {
      public const int ID_Period = 1;
      public const int ID_Shift = 2;
      public const int ID_BasedOn = 3;
      public const int ID_ColorThick = 100200;

      /// <summary>
      /// Holds the copy of Buffer made by SaveState, which RestoreState copies back so the window
      /// can restart from the saved point.
      /// </summary>
      private FIFOQueue SavedBuffer;
      private FIFOQueue Buffer;

      FastLine theSeries;

      /// <summary>
      /// These fields are cached by SetValues, and ClearState and DoCalcAndPlaceValue read them
      /// afterwards.
      /// </summary>
      private int period;
      private double shift;
      private int basedOn;

      public Ind_WMA()
      {
         IndParamCollection pd = new IndParamCollection();
         pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1, "12345678"));
         pd.Add(IndParamDef.NewFloatSpinParam(ID_Shift, "Shift", -100, 100, 0, 1, "12345678"));
         pd.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
         pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty, 0, DashStyle.Solid, false));

         ParamDefinitions = pd;
         SeriesTypeList.Add(IndSeriesTypes.Line);
         ValueToShow = new double[1];
         ColorForValueToShow = new int[1];
      }

      public static IndFileHeader CurrentIndFileHeaderREF
      {
         get
         {
            IndFileHeader head = new IndFileHeader();

            head.ID = "WMA";
            head.Name = "WMA";
            head.ShortName = "WMA";
            head.CompiledType = typeof(Ind_WMA);
            head.Version = new Version(1, 0, 0, 0);
            head.Description = "Weighted Moving Average - the data is weighted in favor of the most recent observations.";
            head.ValueNames = new List<string>() { "Line" };

            return head;
         }
      }

      public static IndicatorShowType ShowTypeREF
      {
         get
         {
            return IndicatorShowType.OnMain;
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
            return string.Format("^1WMA({0})",ParamsString());
         }
      }

      /// <summary>
      /// Produces "20" when the shift is 0, "20+1.5" for a shift of 1.5, and "20-2" for -2, because
      /// only positive shifts get an explicit plus sign. A null culture makes ToString format with
      /// the current culture.
      /// </summary>
      public override string ParamsString(CultureInfo culture = null)
      {
         double d = ParamValues[ID_Shift].FloatValue;
         if (d==0) return String.Format("{0}", ParamValues[ID_Period].LongValue.ToString());
              else return String.Format("{0}{1}{2}", ParamValues[ID_Period].LongValue.ToString(),d > 0 ? "+" : "",d.ToString("##0.###",culture));
      }

      protected override void SetValues()
      {
         period = ParamValues[ID_Period].IntValue;
         shift = ParamValues[ID_Shift].FloatValue;
         basedOn = ParamValues[ID_BasedOn].IntValue;
         // The cast needs series 0 to be a FastLine, which matches the single Line series type the
         // constructor registers.
         theSeries = (FastLine)PassedSeries[0];
         SetColorThicknessStyle(theSeries, ID_ColorThick, false);
         
      }

      /// <summary>
      /// The queues are sized from period, so SetValues must have run first or they would get a
      /// period of 0.
      /// </summary>
      public override void ClearState()
      {
         Buffer = new FIFOQueue(period);
         SavedBuffer = new FIFOQueue(period);
      }

      protected override void RestoreState()
      {
         SavedBuffer.CopyTo(Buffer);
      }


      protected override void SaveState()
      {
         Buffer.CopyTo(SavedBuffer);
      }

      /// <summary>
      /// Reads the parameter directly instead of the cached field, so the result is correct even
      /// before SetValues has run.
      /// </summary>
      public override int BarsNeededForAccurateValue()
      {
         return ParamValues[ID_Period].IntValue;
      }

      protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
      {
         double x = GetCandleValue(candle, basedOn);
         Buffer.Add(x);
         // With a shift of 2 and an interval of 60, the point lands at xCoord + 120, two bars to
         // the right of its candle.
         SetLinePoint(theSeries, xCoord + shift * interval, Buffer.WeightedAverage);
      }

      public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
      {
         BaseRecalculate(candles, interval, series, FullRecalc);
         // If there is no series or no points, the displayed value is 0. Otherwise it is the y
         // value of the most recent point.
         if (series.Count <= 0 || series[0].Count<=0) ValueToShow[0] = 0; else ValueToShow[0] = series[0].YValues[series[0].Count - 1];
         ColorForValueToShow[0] = ID_ColorThick;
      }
   }
}

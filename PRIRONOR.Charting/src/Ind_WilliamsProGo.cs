/*
 * Plots two rolling averages over the same period. The "Public" line (MainSeries) averages the gap
 * between each candle's open and the previous candle's close. The "Professional" line (SigSeries)
 * averages each candle's close minus its open. The previous close is kept in a small State struct,
 * and SaveState and RestoreState snapshot it together with both queues so a rewound calculation
 * resumes with matching values. ClearState must run after SetValues because the queue sizes come
 * from period. Recalculate then records the last value of each line for display.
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
   public class Ind_WilliamsProGo : Indicator
   {
      public const int ID_Period = 1;

      public const int ID_ColorThickMain = 100200;
      public const int ID_ColorThickSig = 100201;

      /// <summary>
      /// Rolling window of close minus open per candle, which feeds the Professional line.
      /// </summary>
      private FIFOQueue ProfBuff;
      private FIFOQueue SavedProfBuff;

      /// <summary>
      /// Rolling window of open minus the previous close, which feeds the Public line.
      /// </summary>
      private FIFOQueue PubBuff;
      private FIFOQueue SavedPubBuff;

      private State SavedState;
      private State CurrentState;

      /// <summary>
      /// State is a struct, so assigning it between SavedState and CurrentState copies prevclose
      /// rather than sharing it.
      /// </summary>
      private struct State
      {
         public double prevclose;
      }

      Steema.TeeChart.Styles.FastLine MainSeries;
      Steema.TeeChart.Styles.FastLine SigSeries;

      private int period;

      public Ind_WilliamsProGo()
      {
         IndParamCollection pd = new IndParamCollection();
         pd.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 14, 1, "12345678"));
         pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickMain, "Public", Color.Empty, 0, DashStyle.Solid, false));
         pd.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThickSig, "Professional", Color.Empty, 0, DashStyle.Solid, false));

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

            head.ID = "ProGo";
            head.Name = "Williams PRO-Go";
            head.ShortName = "ProGo";
            head.CompiledType = typeof(Ind_WilliamsProGo);

            head.Version = new Version(1, 0, 0, 0);

            head.ValueNames = new List<string>() { "Public", "Professional" };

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
            return string.Format("^^ProGo({0})",ParamsString());
         }
      }

      public override string ParamsString(CultureInfo culture = null)
      {
         return String.Format("{0}", ParamValues[ID_Period].LongValue.ToString());
      }

      protected override void SetValues()
      {
         period = ParamValues[ID_Period].IntValue;

         MainSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[0];
         SigSeries = (Steema.TeeChart.Styles.FastLine)PassedSeries[1];

         SetColorThicknessStyle(MainSeries, ID_ColorThickMain, ParamValues.OnChart == IndicatorShowType.OnMain);
         SetColorThicknessStyle(SigSeries, ID_ColorThickSig, ParamValues.OnChart == IndicatorShowType.OnMain);

      }

      public override void ClearState()
      {
         ProfBuff = new FIFOQueue(period);
         SavedProfBuff = new FIFOQueue(period);
         PubBuff = new FIFOQueue(period);
         SavedPubBuff = new FIFOQueue(period);
       

         // Setting prevclose back to 0 makes the next candle record a gap of 0, because the
         // calculation treats a previous close of 0 as "no previous candle".
         CurrentState.prevclose = 0;
        
      }

      protected override void RestoreState()
      {
         CurrentState = SavedState;
         SavedProfBuff.CopyTo(ProfBuff);
         SavedPubBuff.CopyTo(PubBuff);
      }


      protected override void SaveState()
      {
         SavedState = CurrentState;
         ProfBuff.CopyTo(SavedProfBuff);
         PubBuff.CopyTo(SavedPubBuff);
      }

      public override int BarsNeededForAccurateValue()
      {
         return ParamValues[ID_Period].IntValue;
      }

      protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
      {
         // For example, an open of 10 and a close of 12 add 2 to the Professional window.
         double p = candle.Close - candle.Open;
         ProfBuff.Add(p);

         double r;
         // Any previous close of exactly 0 counts as missing, so the gap is 0. Otherwise, an open
         // of 10 after a close of 9.5 adds 0.5.
         if (CurrentState.prevclose == 0) r = 0;
         else r = candle.Open - CurrentState.prevclose;
         PubBuff.Add(r);
         // prevclose is updated only after the gap has been computed, so the next candle compares
         // against this candle's close.
         CurrentState.prevclose = candle.Close;

         SetLinePoint(MainSeries, xCoord, PubBuff.Average);
         SetLinePoint(SigSeries, xCoord, ProfBuff.Average);
      }

      /// <summary>
      /// Draws each legend swatch as a filled bar 2 units high with the pen hidden. The Public
      /// colour sits 3 units below the top of R and the Professional colour sits 3 units above the
      /// bottom. Colours are resolved for the parent's colour set.
      /// </summary>
      public override void DrawLegendLines(Graphics3D g, Rectangle R)
      {
         g.Pen.Visible = false;
         ParVal colparvalue;

         int offs = 3;
         colparvalue = ParamValues[ID_ColorThickMain];
         g.Brush.Color = colparvalue.ColorValue.GetColor(Parent.ColorSetID);
         g.Rectangle(R.Left,R.Top + offs,R.Right,R.Top+2+offs);
         colparvalue = ParamValues[ID_ColorThickSig];
         g.Brush.Color = colparvalue.ColorValue.GetColor(Parent.ColorSetID);
         g.Rectangle(R.Left, R.Bottom-2-offs, R.Right, R.Bottom-offs);
      }

      public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
      {
         // A new one-element double array holds 0, so the axis gets a single grid line at zero,
         // labelled with no decimals.
         double[] list = new double[1];
         SpecialFormat = "0";
         return list;
      }

      public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
      {
         BaseRecalculate(candles, interval, series, FullRecalc);

         if (series.Count <= 0 || series[0].Count<=0) ValueToShow[0] = 0; else ValueToShow[0] = series[0].YValues[series[0].Count - 1];
         ColorForValueToShow[0] = ID_ColorThickMain;
         // The second value needs at least two series; otherwise, or when that series is empty, it
         // shows 0.
         if (series.Count <= 1 || series[1].Count <= 0) ValueToShow[1] = 0; else ValueToShow[1] = series[1].YValues[series[1].Count - 1];
         ColorForValueToShow[1] = ID_ColorThickSig;
      }
   }
}

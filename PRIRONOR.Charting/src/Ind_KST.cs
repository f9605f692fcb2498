/*
 * Computes a four-component momentum oscillator bar by bar from one selected candle value and
 * plots it with a signal line on two line series. Each component is the percentage change of the
 * value against the First entry of a rate queue, smoothed by a simple-average queue; the four
 * averages are summed with weights 1 to 4, and a further average of that sum is the signal.
 * SetValues must run first, because ClearState sizes every queue from the periods it reads.
 * DoCalcAndPlaceValue then pushes each bar through the queues. SaveState and RestoreState copy all
 * nine queues and CurrentState to and from their saved twins, and Recalculate reports the last
 * point of each line.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PRIRONOR.Charting
{
  [Serializable]
  public class Ind_KST : Indicator
  {
    /// <summary>
    /// ValueNames lists Line then Signal, the same order as the two series and the two ValueToShow
    /// slots that Recalculate fills.
    /// </summary>
    public static IndFileHeader CurrentIndFileHeaderREF
    {
      get
      {
        IndFileHeader ifh = new IndFileHeader();
        ifh.ID = "KST";
        ifh.Name = "Know Sure Thing";
        ifh.ShortName = "KST";
        ifh.CompiledType = typeof(Ind_KST);
        ifh.Version = new Version(1, 0, 0, 0);
        ifh.ValueNames = new List<string>() { "Line", "Signal" };
        ifh.Description = "Know Sure Thing - developed by Martin Pring. An oscillator that swings above and below zero.";
        ifh.MoreInfoURL = "https://www.investopedia.com/terms/k/know-sure-thing-kst.asp";

        return ifh;
      }      
    }

    public static IndicatorShowType ShowTypeREF
    {
      get { return IndicatorShowType.OnMainLowerThird; }
    }

    //##  Param list
    public const int ID_Period1 = 1;   // ParamDefinitions index starts at 1
    /// <summary>
    /// IDs 1 to 4 are the smoothing periods and 5 to 8 the rate windows of the same four
    /// components; the constructor adds them in pairs so each smoothing period sits beside its rate
    /// window.
    /// </summary>
    public const int ID_Period2 = 2;
    public const int ID_Period3 = 3;
    public const int ID_Period4 = 4;
    public const int ID_ROC1 = 5;
    public const int ID_ROC2 = 6;
    public const int ID_ROC3 = 7;
    public const int ID_ROC4 = 8;
    public const int ID_Signal = 9;
    public const int ID_BasedOn = 10;
    public const int ID_ColorMain = 100200;
    public const int ID_ColorSig = 100201;
    /// <summary>
    /// State is a struct, so SaveState and RestoreState copy it by plain assignment.
    /// </summary>
    private State SavedState, CurrentState;

    /// <summary>
    /// The rate queues hold recent input values. The percentage change against each queue's First
    /// entry is pushed into the matching SMA queue, and the averages of those SMA queues are the
    /// four components.
    /// </summary>
    private FIFOQueue ROC1, ROC2, ROC3, ROC4;
    /// <summary>
    /// Snapshot twins of the live queues, filled by SaveState and copied back by RestoreState.
    /// </summary>
    private FIFOQueue SavedROC1, SavedROC2, SavedROC3, SavedROC4;
    private FIFOQueue SMA1, SMA2, SMA3, SMA4;
    private FIFOQueue SavedSMA1, SavedSMA2, SavedSMA3, SavedSMA4;
    /// <summary>
    /// SignalSMA holds recent KST values; its average is the signal line.
    /// </summary>
    private FIFOQueue SignalSMA, SavedSignalSMA;

    private FastLine MainSeries;
    private FastLine SigSeries;
    private int signal;
    private int basedOn;

    /// <summary>
    /// Slot 0 is left unused so that indexes 1 to 4 line up with components 1 to 4.
    /// </summary>
    private int[] rocperiod = new int[5];
    private int[] SMAperiod = new int[5];
        
    /// <summary>
    /// The spins are given 1 and 5000 as bounds. Their values are 10/10, 10/15, 10/20 and 15/30 for
    /// the four smoothing/rate pairs, and 9 for the signal.
    /// </summary>
    public Ind_KST()
    {
      // Add paramDefinitions, i.e., ways to build user interface for this indicator's parameters.
      IndParamCollection newParameters = new IndParamCollection();
      //
      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_Period1, "1. SMA Period", 1, 5000, 10, 1, "12345678", null));
      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_ROC1, "of ROC Period", 1, 5000, 10, 1, "12345678", null));
      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_Period2, "2. SMA Period", 1, 5000, 10, 1, "12345678", null));
      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_ROC2, "of ROC Period", 1, 5000, 15, 1, "12345678", null));
      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_Period3, "3. SMA Period", 1, 5000, 10, 1, "12345678", null));
      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_ROC3, "of ROC Period", 1, 5000, 20, 1, "12345678", null));
      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_Period4, "4. SMA Period", 1, 5000, 15, 1, "12345678", null));
      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_ROC4, "of ROC Period", 1, 5000, 30, 1, "12345678", null));
      newParameters.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
      //
      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_Signal, "Signal", 1, 5000, 9, 1, "12345678", null));
      //
      newParameters.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorMain, "Line", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
      newParameters.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorSig, "Signal", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));
      //
      ParamDefinitions = newParameters;

      //##################################
      // Define the series types: one line for the KST, one for the signal
      SeriesTypeList.Add(IndSeriesTypes.Line);
      // Series 0 receives the KST and series 1 the signal, matching the PassedSeries casts in
      // SetValues.
      SeriesTypeList.Add(IndSeriesTypes.Line);
      //                
      ValueToShow = new double[2];
      ColorForValueToShow = new int[2];
    }
    public override string LongNameWithParams { get { return $"{CurrentIndFileHeaderREF.Name}({ParamsString()})";  } }
    public override string ShortNameWithParams { get { return $"KST(^1{ParamValues[ID_Period1].IntValue} {ParamValues[ID_ROC1].IntValue},{ParamValues[ID_Period2].IntValue} {ParamValues[ID_ROC2].IntValue},{ParamValues[ID_Period3].IntValue} {ParamValues[ID_ROC3].IntValue},{ParamValues[ID_Period4].IntValue} {ParamValues[ID_ROC4].IntValue},^2{ParamValues[ID_Signal].IntValue}^0)"; } }
    public override string ParamsString(System.Globalization.CultureInfo culture = null) { return $"{ParamValues[ID_Period1].IntValue} {ParamValues[ID_ROC1].IntValue},{ParamValues[ID_Period2].IntValue} {ParamValues[ID_ROC2].IntValue},{ParamValues[ID_Period3].IntValue} {ParamValues[ID_ROC3].IntValue},{ParamValues[ID_Period4].IntValue} {ParamValues[ID_ROC4].IntValue},{ParamValues[ID_Signal].IntValue}"; }
    /// <summary>
    /// Copies the parameters into fields and binds the two output series. This must happen before
    /// ClearState, which builds every queue from rocperiod, SMAperiod and signal.
    /// </summary>
    protected override void SetValues()
    {
      rocperiod[1] = ParamValues[ID_ROC1].IntValue;
      rocperiod[2] = ParamValues[ID_ROC2].IntValue;
      rocperiod[3] = ParamValues[ID_ROC3].IntValue;
      rocperiod[4] = ParamValues[ID_ROC4].IntValue;
      SMAperiod[1] = ParamValues[ID_Period1].IntValue;
      SMAperiod[2] = ParamValues[ID_Period2].IntValue;
      SMAperiod[3] = ParamValues[ID_Period3].IntValue;
      SMAperiod[4] = ParamValues[ID_Period4].IntValue;
      basedOn = ParamValues[ID_BasedOn].IntValue;
      signal = ParamValues[ID_Signal].IntValue;
      // ##  Establish reference to series
      MainSeries = (FastLine)PassedSeries[0];
      SigSeries = (FastLine)PassedSeries[1];
      //
      SetColorThicknessStyle(MainSeries, ID_ColorMain, ParamValues.OnChart == IndicatorShowType.OnMain);
      SetColorThicknessStyle(SigSeries, ID_ColorSig, ParamValues.OnChart == IndicatorShowType.OnMain);
      // With a signal period of 1, the signal pen gets zero alpha, which hides that line.
      if (signal == 1) SigSeries.LinePen.Color = Color.FromArgb(0, Color.White);
    }

    /// <summary>
    /// Rebuilds every live queue and its saved twin at the current period sizes, which discards all
    /// history. Each twin gets the same capacity as its live queue, which the CopyTo calls in
    /// SaveState and RestoreState pair up.
    /// </summary>
    public override void ClearState() 
    {
      CurrentState.lastEMA = 0;
      ROC1 = new FIFOQueue(rocperiod[1]);
      ROC2 = new FIFOQueue(rocperiod[2]);
      ROC3 = new FIFOQueue(rocperiod[3]);
      ROC4 = new FIFOQueue(rocperiod[4]);
      SavedROC1 = new FIFOQueue(rocperiod[1]);
      SavedROC2 = new FIFOQueue(rocperiod[2]);
      SavedROC3 = new FIFOQueue(rocperiod[3]);
      SavedROC4 = new FIFOQueue(rocperiod[4]);
      SMA1 = new FIFOQueue(SMAperiod[1]);
      SMA2 = new FIFOQueue(SMAperiod[2]);
      SMA3 = new FIFOQueue(SMAperiod[3]);
      SMA4 = new FIFOQueue(SMAperiod[4]);
      SavedSMA1 = new FIFOQueue(SMAperiod[1]);
      SavedSMA2 = new FIFOQueue(SMAperiod[2]);
      SavedSMA3 = new FIFOQueue(SMAperiod[3]);
      SavedSMA4 = new FIFOQueue(SMAperiod[4]);
      SignalSMA = new FIFOQueue(signal);
      SavedSignalSMA = new FIFOQueue(signal);
    }

    /// <summary>
    /// Copies each saved queue back into its live queue and restores CurrentState, so that the next
    /// DoCalcAndPlaceValue continues from the point of the last SaveState.
    /// </summary>
    protected override void RestoreState() 
    { 
      CurrentState = SavedState; 
      SavedROC1.CopyTo(ROC1);
      SavedROC2.CopyTo(ROC2);
      SavedROC3.CopyTo(ROC3);
      SavedROC4.CopyTo(ROC4);
      SavedSMA1.CopyTo(SMA1);
      SavedSMA2.CopyTo(SMA2);
      SavedSMA3.CopyTo(SMA3);
      SavedSMA4.CopyTo(SMA4);
      SavedSignalSMA.CopyTo(SignalSMA);
    }


    /// <summary>
    /// The mirror of RestoreState. It copies every live queue and CurrentState into the saved set.
    /// </summary>
    protected override void SaveState() 
    { 
      SavedState = CurrentState; 
      ROC1.CopyTo(SavedROC1);
      ROC2.CopyTo(SavedROC2);
      ROC3.CopyTo(SavedROC3);
      ROC4.CopyTo(SavedROC4);
      SMA1.CopyTo(SavedSMA1);
      SMA2.CopyTo(SavedSMA2);
      SMA3.CopyTo(SavedSMA3);
      SMA4.CopyTo(SavedSMA4);
      SignalSMA.CopyTo(SavedSignalSMA);
    }

    /// <summary>
    /// Takes the largest rate-period times smoothing-period product, or the signal period if that
    /// is larger. With the defaults the products are 100, 150, 200 and 450 and the signal is 9, so
    /// the result is 450.
    /// </summary>
    public override int BarsNeededForAccurateValue() 
    { 
      int result = 0;
      for (int i = 1; i <= 4; i++)
        result = Math.Max(result, rocperiod[i] * SMAperiod[i]);
      result = Math.Max(result, signal);
      return result;
    }

    protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
    {
      // A value of 0 is replaced by 0.001 because this value later becomes some queue's First
      // entry and the divisor of a rate.
      double RCO = GetCandleValue(candle, basedOn);
      if (RCO == 0) RCO = 0.001;

      // The current value goes into all four rate queues before any rate is computed, so each
      // window includes the current bar.
      ROC1.Add(RCO);
      ROC2.Add(RCO);
      ROC3.Add(RCO);
      ROC4.Add(RCO);

      // Calculate Value here
      SMA1.Add((RCO - ROC1.First) * 100 / ROC1.First);
      SMA2.Add((RCO - ROC2.First) * 100 / ROC2.First);
      SMA3.Add((RCO - ROC3.First) * 100 / ROC3.First);
      SMA4.Add((RCO - ROC4.First) * 100 / ROC4.First);
      // Weights 1 to 4 go to components 1 to 4. Averages of 1, 2, 3 and 4 give 1 + 4 + 9 + 16 =
      // 30.
      double kst = SMA1.Average + SMA2.Average * 2 + SMA3.Average * 3 + SMA4.Average * 4;

      // Put the value on the passed series (commonly PassedSeries[0])
      SetLinePoint(MainSeries, xCoord, kst);
      // Keep a running average as the SignalLine
      SignalSMA.Add(kst);

      // The signal is the average of the KST values in SignalSMA, which is sized by the Signal
      // parameter.
      SetLinePoint(SigSeries, xCoord, SignalSMA.Average);

    }

    /// <summary>
    /// Returns one grid line at the default value 0.0, which is the level the oscillator swings
    /// around. The "0" format shows Y labels without decimals.
    /// </summary>
    public override double[] GetYAxisGrid(double xmin, double xmax, out string SpecialFormat)
    {
      // Retrieve Y-Values for Grid.
      // output SpecialFormat : optional format such as "0" to have Y-values shown as 100000 instead of 0.1M or 110000 instead of 0.11M
      double[] result = new double[1];
      SpecialFormat = "0";
      return result;
    }

    /// <summary>
    /// After the base pass, each displayed value is the last Y of its series. It is 0 when that
    /// series is missing or empty.
    /// </summary>
    public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
    {
      BaseRecalculate(candles, interval, series, FullRecalc);

      if (series.Count <= 0)
        ValueToShow[0] = 0;
      else if (series[0].Count <= 0)
        ValueToShow[0] = 0;
      else
        ValueToShow[0] = series[0].YValues[series[0].Count - 1];
      //
      ColorForValueToShow[0] = ID_ColorMain;       // The actual color will be taken from Param ID_ColorMain    

      // The same rule is applied to the signal series at index 1.
      if (series.Count <= 1)
        ValueToShow[1] = 0;
      else if (series[1].Count <= 0)
        ValueToShow[1] = 0;
      else
        ValueToShow[1] = series[1].YValues[series[1].Count - 1];
      //
      ColorForValueToShow[1] = ID_ColorSig;
    }

    /// <summary>
    /// Saved and restored together with the queues.
    /// </summary>
    private struct State
    {
      public double lastEMA;
    }
  }
}

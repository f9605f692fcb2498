/*
 * Triangular moving average of the chosen candle value, drawn as one line on the main chart.
 * Buffer holds the last `period` inputs, newest first. Ave[k] keeps a running sum of the last k+1
 * inputs, so each candle updates every SMA length in O(period) with no rescan. The output is the
 * mean of the SMAs of length 1 to N. SetValues must run before ClearState, which sizes the arrays
 * from `period`. SaveState and RestoreState copy those arrays so that a candle can be recomputed
 * from the state before it.
 */
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Drawing.Drawing2D;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
  [Serializable]
  public class Ind_TrMA : Indicator
  {
    #region Param IDs
    public const int ID_Period = 1;
    public const int ID_BasedOn = 3;
    public const int ID_ColorThick = 100200;
    #endregion

    #region Properties
    public static IndFileHeader CurrentIndFileHeaderREF
    {
      get
      {
        IndFileHeader header = new IndFileHeader();
        header.ID = "TRMA";
        header.Name = "Triangular MA";
        header.ShortName = "TrMA";
        header.CompiledType = typeof(Ind_TrMA);
        header.Version = new System.Version(1, 0, 0, 0);
        header.Description = "Triangular Moving Average - an average of SMA averages from 1 to N (where N is the period).";
        header.MoreInfoURL = "https://www.thebalancemoney.com/triangular-moving-average-tma-description-and-uses-1031203";
        header.ValueNames = new List<string>() { "Line" };
        return header;
      }
    }
    public static new IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }
    #endregion

    #region constructor
    public Ind_TrMA()
    {
      IndParamCollection parms = new IndParamCollection();
      parms.Add(IndParamDef.NewIntegerSpinParam(ID_Period, "Period", 1, 20000, 20, 1));
      parms.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, "Based On", 0, StandardBasedOnItems));
      parms.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, "Line", Color.Empty, 0, DashStyle.Solid, false));
      ParamDefinitions = parms;
      SeriesTypeList.Add(IndSeriesTypes.Line);
      ValueToShow = new double[1];
      ColorForValueToShow = new int[1];
    }

    #endregion constructor

    #region Name With Params
    public override string LongNameWithParams
    {
      get
      {
        return string.Format("{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name);
      }
    }

    public override string ShortNameWithParams
    {
      get
      {
        return string.Format("^1TrMA({0})", ParamsString());
      }
    }

    //For sharing details
    public override string ParamsString(CultureInfo culture = null)
    {
      return string.Format("{0}", ParamValues[ID_Period].LongValue.ToString());
    }

    #endregion

    #region Variables
    double[] SavedBuffer;
    double[] Buffer;
    double[] SavedAve;
    double[] Ave;
    FastLine theSeries;
    #endregion

    /// <summary>
    /// Reads period and input choice from the parameters and binds the first passed series as the
    /// output line.
    /// </summary>
    protected override void SetValues()
    {
      period = ParamValues[ID_Period].IntValue;
      basedOn = ParamValues[ID_BasedOn].IntValue;
      //Which series used for drawing the calculation
      theSeries = (FastLine)PassedSeries[0];
      SetColorThicknessStyle(theSeries, ID_ColorThick);
    }

    #region ClearState, SaveState and RestoreState
    public override void ClearState()
    {
      Buffer = new double[period];
      SavedBuffer = new double[period];
      Ave = new double[period];
      SavedAve = new double[period];
    }

    protected override void RestoreState()
    {
      Array.Copy(SavedBuffer, Buffer, period);
      Array.Copy(SavedAve, Ave, period);
    }

    protected override void SaveState()
    {
      Array.Copy(Buffer, SavedBuffer, period);
      Array.Copy(Ave, SavedAve, period);
    }
    #endregion

    public override int BarsNeededForAccurateValue()
    {
      return ParamValues[ID_Period].IntValue;
    }

    int period;
    double shift;
    int basedOn;

    /// <summary>
    /// Each running sum adds the new value and drops the one that leaves its window; Buffer[k] is
    /// the value k+1 candles back. Example: period 3 with inputs 1, 2, 3 gives SMAs 3, 2.5 and 2,
    /// so the output is 2.5.
    /// </summary>
    protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
    {
      #region Moving Average Calculations
      double value = GetCandleValue(candle, basedOn);
      for (int i = 0; i < period; i++)
        Ave[i] = Ave[i] - Buffer[i] + value;
      // Shifts the history right by one so the new value can go into slot 0.
      Array.Copy(Buffer, 0, Buffer, 1, period - 1);
      Buffer[0] = value;
      
      double ave = 0;
      for (int j = 0; j < period; j++)
        ave += Ave[j] / (j+1);
      ave /= period;

      SetLinePoint(theSeries, xCoord, ave);
      #endregion
    }
    /// <summary>
    /// After the base recalc, the paint-bar value is the last y of the first series, or 0 if it has
    /// no points.
    /// </summary>
    public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
    {
      BaseRecalculate(candles, interval, series, FullRecalc);

      #region Place the current value (for Paintbar)
      ValueToShow[0] = 0;
      if (series.Count > 0 && series[0].Count > 0)
      {
        ValueToShow[0] = series[0].YValues[series[0].Count - 1];
      }
      // Holds the color parameter's ID, not a color.
      ColorForValueToShow[0] = ID_ColorThick;
      #endregion
    }

  }
}

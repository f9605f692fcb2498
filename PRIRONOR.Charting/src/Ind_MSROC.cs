/*
 * Plots the slope of a least-squares line fitted over the last period candles, divided by a value
 * taken from the price window, as one line below the main chart. Each candle adds its bar index,
 * price, index squared and index times price to four queues created with capacity period, and the
 * slope is computed from their counts and sums. SetValues must run before ClearState, because the
 * queue sizes come from period. SaveState and RestoreState copy the four queues to and from a
 * second set, so a candle can be computed again from the saved point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;
using System.Collections.Concurrent;
using System.Globalization;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;

using Newtonsoft.Json;

namespace PRIRONOR.Charting
{
  [Serializable]
  public class Ind_MSROC : Indicator
  {
    public const Int32 ID_Period = 1, ID_BasedOn = 2;
    public const Int32 ID_ColorThick = 100200;

    /// <summary>
    /// Rolling windows of x, price, x squared and x times price; their Count and Sum give every
    /// term of the least-squares slope.
    /// </summary>
    protected FIFOQueue BufX, BufY, BufX2, BufXY;
    protected FIFOQueue SavedBufX, SavedBufY, SavedBufX2, SavedBufXY;
    protected FastLine theSeries;
    protected int period;
    protected int basedOn;

    /*********************************************************** STANDARD INTERFACE */

    public static IndFileHeader CurrentIndFileHeaderREF
    {
      get { 
        IndFileHeader h = new IndFileHeader();
        h.ID = "MSROC";
        h.Name = "MSROC";
        h.ShortName = "MSROC";
        h.CompiledType = typeof(Ind_MSROC);
        h.Version = new Version(1, 0, 0, 0);
        h.Description = @"Moving Slope Rate of Change - uses the slope of a least-squares line to calculate rate of change, instead of the price.";
        h.MoreInfoURL = @"http://www.indicator-notes.example/msroc.htm";
        h.ValueNames = new List<string> { "Line" };
        return h;
      }
    }
    public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

    /// <summary>
    /// Origin of x in xCoord units; 0.0 means not yet set, so the first candle after a full
    /// recalculation becomes x = 0.
    /// </summary>
    protected double initx = 0.0;

    public Ind_MSROC()
      : base()
    {
      // default parameters
      IndParamCollection dps = new IndParamCollection();
      dps.Add(IndParamDef.NewIntegerSpinParam(ID_Period, @"Period", 1, 20000, 20, 1, @"12345678"));
      dps.Add(IndParamDef.NewComboBoxParam(ID_BasedOn, @"Based On", 0, StandardBasedOnItems));
      dps.Add(IndParamDef.NewColorStyleThicknessParam(ID_ColorThick, @"Line", Color.Empty, 0, DashStyle.Solid, false));
      this.ParamDefinitions = dps;
      SeriesTypeList.Add(IndSeriesTypes.Line);
      ValueToShow = new double[1];
      ColorForValueToShow = new Int32[1];
    }

    public override string LongNameWithParams
    {
      get { return string.Format(@"{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); }
    }
    public override string ShortNameWithParams
    {
      get { return string.Format(@"^1MSROC({0})", ParamsString()); }
    }
    public override string ParamsString(CultureInfo culture = null)
    {
      return string.Format(@"{0}", ParamValues[ID_Period].LongValue.ToString());
    }

    protected override void SetValues()
    {
      period = ParamValues[ID_Period].IntValue;
      basedOn = ParamValues[ID_BasedOn].IntValue;
      theSeries = ((FastLine)PassedSeries[0]);
      SetColorThicknessStyle(theSeries, ID_ColorThick, ParamValues.OnChart == IndicatorShowType.OnMain);
    }

    /// <summary>
    /// Queue sizes use period, which SetValues reads from the parameters, so SetValues must have
    /// run first.
    /// </summary>
    public override void ClearState()
    {
      BufX = new FIFOQueue(period);
      BufY = new FIFOQueue(period);
      BufX2 = new FIFOQueue(period);
      BufXY = new FIFOQueue(period);
      SavedBufX = new FIFOQueue(period);
      SavedBufY = new FIFOQueue(period);
      SavedBufX2 = new FIFOQueue(period);
      SavedBufXY = new FIFOQueue(period);
    }
    protected override void RestoreState()
    {
      SavedBufX.CopyTo(BufX);
      SavedBufY.CopyTo(BufY);
      SavedBufX2.CopyTo(BufX2);
      SavedBufXY.CopyTo(BufXY);
    }
    protected override void SaveState()
    {
      BufX.CopyTo(SavedBufX);
      BufY.CopyTo(SavedBufY);
      BufX2.CopyTo(SavedBufX2);
      BufXY.CopyTo(SavedBufXY);
    }
    public override int BarsNeededForAccurateValue()
    {
      return ParamValues[ID_Period].IntValue;
    }

    // xCoord is in seconds, so convert it.
    protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, Boolean onCandle, Boolean FullRecalc)
    {
      double close = GetCandleValue(candle, basedOn);
      if (initx == 0.0) initx = xCoord;
      // Turns xCoord into a bar index relative to the first candle, so consecutive candles one
      // interval apart get x = 0, 1, 2 and so on.
      double x = (xCoord - initx) / interval;
      BufX.Add(x);
      BufY.Add(close);
      BufX2.Add(x * x);
      BufXY.Add(x * close);

      // Least-squares slope = (n·Σxy − Σx·Σy) / (n·Σx² − (Σx)²). With a single point the
      // denominator is 0 and the slope stays 0. Example: x = 0, 1, 2 and prices 10, 11, 12 give
      // denom 3·5 − 9 = 6, numerator 3·35 − 3·33 = 6, slope 1.
      double denom = BufX.Count * BufX2.Sum - BufX.Sum * BufX.Sum;
      double slope = 0.0;
      if (denom != 0.0) slope = (BufX.Count * BufXY.Sum - BufX.Sum * BufY.Sum) / denom;

      // The plotted value is the slope divided by BufY.First; in the example above, a First of 10
      // would give 0.1.
      SetLinePoint(theSeries, xCoord, slope / BufY.First);
    }

    public override void Recalculate(List<ChartCandle> candles, Int64 interval, List<Series> series, Boolean FullRecalc)
    {
      // A full recalculation restarts the x origin at the first candle processed.
      if (FullRecalc)
        initx = 0;
      base.BaseRecalculate(candles, interval, series, FullRecalc);
      // store last Y value for possible Look & Feel use
      ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
      ColorForValueToShow[0] = ID_ColorThick;
    }
  }
}

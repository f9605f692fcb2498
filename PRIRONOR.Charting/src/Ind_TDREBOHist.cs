/*
 * Builds price levels for each historical period (month, quarter, week, half-year, year or
 * expiration cycle) and draws them on the chart. Recalculate runs first: on a full recalc it walks
 * the daily quotes from newest to oldest and folds them into `periods` with their OHLC. It maps
 * each period's time span onto fractional candle x coordinates and fills the shared `lines` grid
 * by calling CalcPivot for every period and line. Each line is the period's open plus or minus
 * 0.382 or 0.618 of the previous period's true range. GetTraceValues, GetMinMaxY and
 * DrawCustomAfterSeries only read `periods` and `lines`, and return early while `lines` is null.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace PRIRONOR.Charting
{
  /// <summary>
  /// Variant of Ind_TDREBO that takes its periods from passed historical quotes and not from
  /// candles.
  /// </summary>
  [Serializable]
  public class Ind_TDREBOHist : Ind_TDREBO
  {
    #region Constructor&Serialization
    #region Constructor
    public Ind_TDREBOHist()
      : base()
    {

    }
    #endregion Constructor

    #endregion Constructor&Serialization

    #region CurrentIndFileHeaderREF
    /// <summary>
    /// Builds a fresh header on each access; ValueNames follow the same order as the labels
    /// CalcPivot gives pivot numbers 0 to 3.
    /// </summary>
    public new static IndFileHeader CurrentIndFileHeaderREF
    {
      get
      {
        IndFileHeader header = new IndFileHeader();
        header.ID = "TDREBOHist";
        header.Name = "TD REBO";
        header.ShortName = "TDREBO";
        header.CompiledType = typeof(Ind_TDREBOHist);
        header.Version = new Version(1, 0, 0, 0);
        header.ValueNames = new List<string>() { "L1P", "L2P", "L1N", "L2N" };
        header.Description = "Tom Demark Range Expansion Breakout - adds/subs fractions of previous period's true range to current open.";
        return header;
      }
    }
    #endregion

    #region HistOrIntraREF
    /// <summary>
    /// Hidden from designers and serialization; the indicator only works with historical data.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public new static IndicatorHistOrIntraday HistOrIntraREF
    {
      get
      {
        return IndicatorHistOrIntraday.HistOnly;
      }
    }
    #endregion

    #region GetTraceValues
    /// <summary>
    /// Cache key and result of the last GetTraceValues call. -1 means nothing is cached, and a full
    /// Recalculate resets it.
    /// </summary>
    double CacheXCoord = -1;
    int CachedIndex = 0;
    Indicator.TraceValue[] CachedResult = null;
    int CachedDay = 0;
    /// <summary>
    /// Pivot number of each cached trace value, so a cache hit can reread the same lines from
    /// `lines`.
    /// </summary>
    int[] CachedPivotNums = null;
    private object CacheLock = new object();

    /// <summary>
    /// Returns the line values whose period covers XCoord. AddIndex shifts back that many periods,
    /// so with 1 the previous period's levels are returned for the same x position.
    /// </summary>
    public override Indicator.TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
    {
      #region No Result
      // Trace values are produced only for paint bars, so every other caller gets null.
      if (!ForPaintbar)
        return null;
      if (lines == null)
        return null;
      if (!ForPaintbar && (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue))    // If calculated on previous day or only on the last day, don't try to show traces
        return null;
      #endregion

      lock (CacheLock)
      {
        #region Cache Hit
        // On a hit the stored values are reread from `lines` at the cached day, so a partial
        // Recalculate that moved the levels shows up without a rescan.
        if (CacheXCoord == XCoord && CachedIndex == AddIndex && CachedResult != null && CachedDay > -1)
        {
          for (int i = 0; i < CachedResult.Length; i++)
            CachedResult[i].value = lines[CachedDay, CachedPivotNums[i]].y;
          return CachedResult;
        }
        #endregion
      }

      #region Get Values
      List<Indicator.TraceValue> tvlist = new List<Indicator.TraceValue>();
      List<int> pnlist = new List<int>();
      bool ShowLastDay = (ParamValues[ID_ShowLastDayOnly].IntValue != 0);
      Color Color = Color.Black;
      int dayres = -1;
      try
      {
        // With only the last day shown, the scan starts at the trailing projection period.
        int starti = ShowLastDay ? periods.Count - 1 : 0;
        for (int pivotday = starti; pivotday < periods.Count; pivotday++)
        {
          for (int pivotnum = 0; pivotnum < NumberOfPivotLines; pivotnum++)
          {
            if (ForPaintbar || ParamValues[10 + pivotnum].IntValue != 0)
            {
              if (!IsForScan)
              { 
                ParVal pvColor = ParamValues[ID_PivotLineColorThick + pivotnum];
                Color = IsForScan ? Color.Black : pvColor.ColorValue.GetColor(Parent.ColorSetID);
              }
              PivotLine pline = lines[pivotday, pivotnum];
              // Levels beyond ±1e10 count as invalid and are skipped.
              if (pline.y < -1e10 || pline.y > 1e10)
                continue;
              // All lines of one period share xLeft/xRight, so once XCoord is past this line's
              // right edge no other line of this period can match.
              if (XCoord >= pline.xRight)
                break;        // No more lines for this pivotday
              if (XCoord >= pline.xLeft && XCoord < pline.xRight)
                if (pivotday - AddIndex >= 0)  //Don't try to show the candles "yesterday" on the first day
                {
                  tvlist.Add(new TraceValue(lines[pivotday - AddIndex, pivotnum].y, Color));
                  pnlist.Add(pivotnum);
                  dayres = pivotday - AddIndex;
                }
            }
          }
          // Stops at the first period that produced values, because periods do not overlap in x.
          if (tvlist.Count > 0)
            break;
        }
      }
      catch { }
      #endregion

      #region Return Result
      // Any exception in the scan was swallowed, so whatever was collected is cached and returned
      // here.
      lock (CacheLock) {
        CacheXCoord = XCoord;
        CachedIndex = AddIndex;
        if (tvlist.Count == 0)
        {
          CachedResult = null;
          return null;
        }
        CacheXCoord = XCoord;
        CachedIndex = AddIndex;
        CachedResult = tvlist.ToArray();
        CachedPivotNums = pnlist.ToArray();
        CachedDay = dayres;
        // Callers get a copy of the array, while the cache keeps its own for the next hit.
        return CachedResult.ToArray();
      }
      #endregion
    }
    #endregion GetTraceValues

    #region GetMinMaxY
    /// <summary>
    /// Widens min/max to take in the enabled lines that overlap the visible x range [xmin, xmax].
    /// </summary>
    public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
    {
      if (lines == null)
        return;
      if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)    // If calculated on previous day or only on the last day, don't try to set scales
        return;

      int starti2 = ParamValues[ID_ShowLastDayOnly].IntValue != 0 ? periods.Count - 1 : 0;
      for (int pivotnum = 0; pivotnum < NumberOfPivotLines; pivotnum++)
      {
        if (ParamValues[10 + pivotnum].IntValue != 0)
        {
          // Only lines whose parameter 40 + pivotnum is nonzero affect the axis scale.
          if (ParamValues[40 + pivotnum].IntValue == 0)
            continue;
          // Walks from the newest period back toward starti2.
          for (int pivotday = periods.Count - 1; pivotday >= starti2; pivotday--)
          {
            PivotLine pline = lines[pivotday, pivotnum];
            if (pline.y < -1e10 || pline.y > 1e10)
              continue;
            if (pline.xLeft >= xmax)
              break;
            // The 0.51 margin skips lines that end within about half a bar to the right of xmin.
            if (pline.xRight < xmin + 0.51)
              continue;
            // The value is negated under ShouldInvert, the same way DrawCustomAfterSeries negates
            // it for the price text.
            min = Math.Min(min, ShouldInvert ? -pline.y : pline.y);
            max = Math.Max(max, ShouldInvert ? -pline.y : pline.y);
          }
        }
      }
    }
    #endregion

    #region DrawCustomAfterSeries
    /// <summary>
    /// Draws each enabled line as a horizontal segment, with an optional label and price, and
    /// records hit-test rectangles in DetectRects. Always returns false.
    /// </summary>
    public override bool DrawCustomAfterSeries(Graphics3D g, List<Series> series, Rectangle CRect, bool align)
    {

      if (lines == null) return false;
      if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue)    // If calculated on previous day or only on the last day, don't try to draw
        return false;

      bool ShowLastDay = (ParamValues[ID_ShowLastDayOnly].IntValue != 0);
      bool DrawLabels = (ParamValues[ID_ShowLineLabels].IntValue != 0);
      bool DrawPrice = (ParamValues[ID_ShowLinePrices].IntValue != 0);

      // Hit rectangles are rebuilt on every draw, so they always match the segments just painted.
      DetectRects.Clear();
      DetectRectLayer = Layer.Line;
      int pivotnum2 = 0;
      int pivotday2 = 0;
      try
      {
        // Showing only the last day still draws the last two periods: the current real period and
        // the trailing projection.
        int starti2 = ShowLastDay ? periods.Count - 2 : 0;
        double MinXCoord = XAxis.Minimum;
        double MaxXCoord = XAxis.Maximum;
        for (pivotnum2 = 0; pivotnum2 < NumberOfPivotLines; pivotnum2++)
        {
          if (ParamValues[10 + pivotnum2].IntValue != 0)
          {
            ParVal pvColor = ParamValues[ID_PivotLineColorThick + pivotnum2];
            // A highlighted indicator draws all its lines in the selection color, not their own.
            Color PenColor = UseColorHighlight ? this.SettingsSelectedColor : pvColor.ColorValue.GetColor(Parent.ColorSetID);

            int thick = pvColor.ExtraIntValue;
            DashStyle dashstyle = (DashStyle)pvColor.Values[2].Int;
            g.Pen.Width = highlightwidth(thick);
            // A temporary GDI+ pen is used only to turn the stored dash style into Style and
            // DashPattern for the chart pen.
            using (var dashpen = new Pen(Color.White))
            {
              MTUtil.SetLineStyle(dashpen, dashstyle);
              g.Pen.Style = dashpen.DashStyle;
              if (dashpen.DashStyle != DashStyle.Solid)
                g.Pen.DashPattern = dashpen.DashPattern;
            }
            g.Pen.Color = PenColor;
            g.Font.Color = PenColor;

            int starti = starti2;
            for (pivotday2 = starti; pivotday2 < periods.Count; pivotday2++)
            {
              PivotLine pline = lines[pivotday2, pivotnum2];
              if (pline.y < -1e10 || pline.y > 1e10)
                continue;
              // Periods rise in x, so the first one starting at or past the axis maximum ends the
              // loop.
              if (pline.xLeft >= MaxXCoord)
                break;
              if (pline.xRight < MinXCoord)
                continue;

              // Segment ends are clipped to the visible axis range before they become pixels.
              int x1 = XAxis.CalcXPosValue(Math.Max(pline.xLeft, MinXCoord));
              int x2 = XAxis.CalcXPosValue(Math.Min(pline.xRight, MaxXCoord));
              // The trailing projection period always reaches the right edge of the chart
              // rectangle.
              if (pivotday2 == periods.Count - 1)
                x2 = CRect.Right;
              int y = YAxis.CalcYPosValue(pline.y);

              g.Line(x1, y, x2, y);
              // Hit area is 7 pixels tall, centered on the line.
              DetectRects.Add(new Rectangle(x1, y - 3, x2 - x1, 7));
              if (DrawLabels)
              {
                // The label sits above the line's left end, with the period letter (ShowPeriod) in
                // front of it.
                SizeF sf = g.MeasureString(g.Font, ShowPeriod + pline.label);
                int y2 = Convert.ToInt32(y - sf.Height);
                g.TextOut(x1 + 1, Convert.ToInt32(y - sf.Height), ShowPeriod + pline.label);
                DetectRects.Add(new Rectangle(x1, y2, Convert.ToInt32(sf.Width), y - y2));
              }
              if (DrawPrice)
              {
                double val = ShouldInvert ? -pline.y : pline.y;
                string sval = MTUtil.GetPriceValueString(val, ShowSatoshi, true, MTUtil.NumericFormat(val));
                SizeF sf = g.MeasureString(g.Font, sval);
                // The price text is right-aligned so that it ends at the segment's right end.
                int x3 = Convert.ToInt32(x2 - sf.Width);
                int y2 = Convert.ToInt32(y - sf.Height);
                g.TextOut(x3, y2, sval);
                DetectRects.Add(new Rectangle(x3, y2, Convert.ToInt32(sf.Width), y - y2));
              }
            }
            // Resets to solid so that later drawing with the shared pen is not dashed.
            g.Pen.Style = System.Drawing.Drawing2D.DashStyle.Solid;
          }
        }
      }
      catch (Exception ex)
      {
        // The log records the line and period indices that were being drawn when the error
        // happened.
        MTErrorObj Error = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, String.Format("Pivot Points Draw: lineNum={0}, day={1}, ", pivotnum2, pivotday2));
        MTError.AddError(Error);
      }
      return false;
    }
    #endregion

    #region DoCalcAndPlaceValue
    /// <summary>
    /// Values come from the historical periods in Recalculate, so there is nothing to do per
    /// candle.
    /// </summary>
    protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
    {
      // Do Nothing
    }
    #endregion

    #region CalcPivot
    /// <summary>
    /// Example: previous period H=110, L=100 and close before it 98 give true range max(10, 12, -2)
    /// = 12. With open 105, L1P=109.584, L2P=112.416, L1N=100.416 and L2N=97.584.
    /// </summary>
    protected override void CalcPivot(ref PivotLine pline, int pivnum, int per)
    {
      // The first period has no previous range, so its line is left as it is.
      if (per == 0)
        return;
      int p = Math.Max(per - 1, 0);
      // True range of the previous period, widened by the gap from the close of the period before
      // it when that period exists.
      double truerange = periods[p].H - periods[p].L;
      if (p > 0)
      {
        truerange = Math.Max(truerange, periods[p].H - periods[p - 1].C);
        truerange = Math.Max(truerange, periods[p - 1].C - periods[p].L);
      }

      switch (pivnum)
      {
        case 0:
          pline.y = periods[per].O + 0.382 * truerange;
          pline.label = "L1P";
          break;
        case 1:
          pline.y = periods[per].O + 0.618 * truerange;
          pline.label = "L2P";
          break;
        case 2:
          pline.y = periods[per].O - 0.382 * truerange;
          pline.label = "L1N";
          break;
        case 3:
          pline.y = periods[per].O - 0.618 * truerange;
          pline.label = "L2N";
          break;
      }
      // Under ShouldInvert the level is stored negated.
      if (ShouldInvert)
        pline.y = -pline.y;
    }
    #endregion

    #region BarsNeededForAccurateValue
    public override int BarsNeededForAccurateValue()
    {
      return -1;
    }
    #endregion BarsNeededForAccurateValue

    #region Recalculate -  v8 version
    /// <summary>
    /// Periods in ascending time order. The last entry is an extra projection period whose start
    /// and end are 0 and whose open is the last real period's close.
    /// </summary>
    protected List<HistPeriod> periods = new List<HistPeriod>();
    bool ShowPeriodLabel = false;
    /// <summary>
    /// start/end are in milliseconds since DateTime's zero and are compared directly with candle
    /// Timestamp. startX/endX are fractional candle indices.
    /// </summary>
    protected struct HistPeriod
    {
      public long start;
      public long end;
      public double startX;
      public double endX;
      public double O, H, L, C;
    }

    /// <summary>
    /// A full recalc rebuilds periods, x coordinates and lines. A partial one only refreshes the
    /// newest real period from the latest quote and recomputes the last two periods' levels.
    /// </summary>
    public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
    {
      #region No data
      // Without candles the lines are cleared, so drawing, scaling and traces all do nothing.
      if (candles == null)
      {
        lines = null;
        return;
      }
      #endregion

      ShowPeriodLabel = ParamValues[100011] != null && ParamValues[100011].IntValue != 0;
      PivotPeriodType chosenType = (PivotPeriodType)ParamValues[100010].IntValue;
      #region No Historical data
      // Without historical quotes, the previous periods and lines are kept as they were.
      if (PassedHistQuotes.Length == 0)
        return;
      #endregion

      int startper, i;

      #region Create Period endpoints from Historical quotes - only at full recalc
      if (FullRecalc)
      {
        CacheXCoord = -1;
        ShowPeriod = "";
        startper = 0;
        periods.Clear();
        // The outer loop starts a new period at the newest quote not yet used. The inner loop
        // below uses up the quotes that belong to it, so i only ever moves backward.
        for (i = PassedHistQuotes.Length - 1; i >= 0; )
        {
          // go back in time over all previous days, create bounds
          DateTime dt = PassedHistQuotes[i].QuoteDateTime;
          long Start = 0;
          // Default is resolved once: chosenType is overwritten, so later iterations skip this
          // block. Daily charts with fewer than 5 days per bar, or Time charts with value 1, use
          // monthly periods; all others use yearly ones.
          if (chosenType == PivotPeriodType.Default)      // Legacy mode - was hard-coded
          {
            chosenType = PivotPeriodType.Yearly;
            if (ShowPeriodLabel) ShowPeriod = "Y";
            switch (PassedHistChartFreq.FreqType)
            {
              case MTChartFreqType.Days:
                if (PassedHistChartFreq.Value == 1)
                {
                  chosenType = PivotPeriodType.Monthly;
                  if (ShowPeriodLabel) ShowPeriod = "M";
                }
                else if (PassedHistChartFreq.Value < 5)
                {
                  chosenType = PivotPeriodType.Monthly;
                  if (ShowPeriodLabel) ShowPeriod = "M";
                }
                break;
              case MTChartFreqType.Time:
                if (PassedHistChartFreq.Value == 1)
                {
                  chosenType = PivotPeriodType.Monthly;
                  if (ShowPeriodLabel) ShowPeriod = "M";
                }
                break;
            }
          }
          switch (chosenType)
          {
            case PivotPeriodType.Expiration:
              {
                // Each expiration period runs from the day after one FindDay(..., Friday, 3)
                // result to the day after the next one.
                DateTime nextExpiration = DateTimeHelper.FindDay(dt, DayOfWeek.Friday, 3);
                if (dt > nextExpiration)
                {
                  Start = nextExpiration.AddDays(1).Ticks / TimeSpan.TicksPerDay;
                  dt = DateTimeHelper.FindDay(nextExpiration.AddMonths(1), DayOfWeek.Friday, 3).AddDays(1);
                }
                else
                {
                  dt = nextExpiration.AddDays(1);
                  nextExpiration = DateTimeHelper.FindDay(nextExpiration.AddMonths(-1), DayOfWeek.Friday, 3);
                  Start = nextExpiration.AddDays(1).Ticks / TimeSpan.TicksPerDay;
                }
                if (ShowPeriodLabel) ShowPeriod = "E";
              }
              break;
            case PivotPeriodType.Monthly:
              {
                // Start is a day count (ticks / TicksPerDay), and dt becomes the exclusive end of
                // the period.
                Start = new DateTime(dt.Year, dt.Month, 1).Ticks / TimeSpan.TicksPerDay;
                dt = new DateTime(Start * TimeSpan.TicksPerDay).AddMonths(1);
                if (ShowPeriodLabel) ShowPeriod = "M";
              }
              break;
            case PivotPeriodType.Quarterly:
              {
                // Example: month 5 gives (4/3*3)+1 = 4, so the quarter starts in April.
                Start = new DateTime(dt.Year, ((dt.Month - 1) / 3 * 3) + 1, 1).Ticks / TimeSpan.TicksPerDay;
                dt = new DateTime(Start * TimeSpan.TicksPerDay).AddMonths(3);
                if (ShowPeriodLabel) ShowPeriod = "Q";
              }
              break;
            case PivotPeriodType.Weekly:
              {
                Start = DateTimeHelper.FindLastDay(dt, StartOfWeekFromSettings).Ticks / TimeSpan.TicksPerDay;
                dt = new DateTime(Start * TimeSpan.TicksPerDay).AddDays(7);
                if (ShowPeriodLabel) ShowPeriod = "W";
              }
              break;
            case PivotPeriodType.SemiYearly:
              {
                // Example: month 8 gives (7/6*6)+1 = 7, so the half-year starts in July.
                Start = new DateTime(dt.Year, ((dt.Month - 1) / 6 * 6) + 1, 1).Ticks / TimeSpan.TicksPerDay;
                dt = new DateTime(Start * TimeSpan.TicksPerDay).AddMonths(6);
                if (ShowPeriodLabel) ShowPeriod = "Y/2";
              }
              break;
            case PivotPeriodType.Yearly:
              {
                Start = new DateTime(dt.Year, 1, 1).Ticks / TimeSpan.TicksPerDay;
                dt = new DateTime(Start * TimeSpan.TicksPerDay).AddYears(1);
                if (ShowPeriodLabel) ShowPeriod = "Y";
              }
              break;
          }
          var newper = new HistPeriod();
          // Day count converted to milliseconds to match candle timestamps.
          newper.start = Start * TimeSpan.TicksPerDay / TimeSpan.TicksPerMillisecond;
          newper.end = dt.Ticks / TimeSpan.TicksPerMillisecond;
          // The newest quote of the period sets the close and starts H/L. O is overwritten by each
          // older quote, so it ends as the open of the oldest quote.
          newper.O = PassedHistQuotes[i].Open;
          newper.H = PassedHistQuotes[i].High;
          newper.L = PassedHistQuotes[i].Low;
          newper.C = PassedHistQuotes[i].Close;
          i--;
          // Takes in older quotes until one falls before Start; the quote that breaks the loop
          // starts the next period.
          for (; i >= 0; i--)
          {
            if (PassedHistQuotes[i].QuoteDate < Start)
              break;
            newper.O = PassedHistQuotes[i].Open;
            newper.H = Math.Max(newper.H, PassedHistQuotes[i].High);
            newper.L = Math.Min(newper.L, PassedHistQuotes[i].Low);
          }
          // Inserted at the front so that periods stay in ascending order while the quotes are
          // read newest first.
          periods.Insert(0, newper);
        }
        // The projection period opens at the last close, so its lines project the next period from
        // the current period's range.
        var lastper = new HistPeriod();
        lastper.O = periods[periods.Count - 1].C;
        periods.Add(lastper);
        // One row of lines per period, including the projection.
        lines = new PivotLine[periods.Count, NumberOfPivotLines];
      }
      else
      {
        //update only O/H/L/C
        var last = periods[periods.Count - 2];
        // Partial update: folds the latest quote into the newest real period, which is the second
        // to last entry.
        last.C = PassedHistQuotes[PassedHistQuotes.Length - 1].Close;
        last.H = Math.Max(last.H, PassedHistQuotes[PassedHistQuotes.Length - 1].High);
        last.L = Math.Min(last.L, PassedHistQuotes[PassedHistQuotes.Length - 1].Low);
        periods[periods.Count - 2] = last;
        // Only the last two periods get new levels; their x coordinates are kept.
        startper = periods.Count - 2;
      }
      #endregion

      #region Calculate start and end X coordinates
      // j is not reset between periods: periods are ascending, so each search picks up where the
      // previous one stopped.
      int j = 0;
      for (i = startper; i < periods.Count; i++)   // periods - saved OHLC,start and end (as long) 
      {
        var per = periods[i];
        if (FullRecalc)
        {
          //chart period start
          if (per.start != 0)
            while (j < candles.Count)
            {
              // Finds the first candle at or after the period start.
              if (per.start <= candles[j].Timestamp && (j == 0 || per.start > candles[j - 1].Timestamp))
                break;
              j++;
            }
          else j = candles.Count;

          // For an exact match, a chart edge, or the projection period, the start is placed just
          // left of candle j, or at the previous period's end for the projection.
          if (j == candles.Count || candles[j].Timestamp == per.start || j == 0)
          {
            if (i == periods.Count - 1)   //Right side of latest quote candle
              per.startX = periods[i - 1].endX;
            else
              //Middle of candle before first candle
              per.startX = j - 0.499;
          }
          else
          {
            double ticks1 = candles[j - 1].Timestamp;//pretty accurate xcoordinate calculation based on time difference between candles
            double ticks2 = candles[j].Timestamp;
            // Interpolates by time between the neighboring candles. Example: candles 4 and 5 at
            // 1000 and 2000 with start 1250 give startX = 4.25.
            per.startX = j - 1 + (per.start - ticks1) / (ticks2 - ticks1);
          }

          //chart period end
          while (j < candles.Count)
          {
            if (per.end <= candles[j].Timestamp && (j == 0 || per.end > candles[j - 1].Timestamp))
              break;
            j++;
          }
          // The projection period has no end, so it reaches 6000 bars to the right.
          if (per.end == 0)
            per.endX = j - 0.499 + 1000 * 6;
          else if (j == candles.Count || candles[j].Timestamp == per.end || j == 0)
          {
            // The current real period ends past the last candle, so its full width is estimated.
            // The estimate is the largest of its own and the two previous widths, plus, for
            // yearly, quarterly or half-yearly periods, an extrapolation from elapsed time.
            if (i == periods.Count - 2)
            {
              per.endX = j - 0.499;
              double coord = per.endX - per.startX;       //current day
              if (i > 0) coord = Math.Max(coord, periods[i - 1].endX - periods[i - 1].startX);    //prev day
              if (i > 1) coord = Math.Max(coord, periods[i - 2].endX - periods[i - 2].startX);    //prev prev day
              if (chosenType == PivotPeriodType.Yearly || chosenType == PivotPeriodType.Quarterly || chosenType == PivotPeriodType.SemiYearly)   // for these, we need to make an estimate of correct length
              {
                long len1 = (per.end - per.start) * TimeSpan.TicksPerMillisecond;            // difference in expected times in ticks
                long len2 = per.start * TimeSpan.TicksPerMillisecond;
                var lastdt = PassedHistQuotes[PassedHistQuotes.Length - 1].QuoteDateTime.Ticks;
                double onebarlength = ((per.endX - per.startX) * len1) / (lastdt - len2);   // estimate of number of bars representing the full pivot period
                if (onebarlength > coord)
                  coord = onebarlength;
              }
              // Example: 10 bars used against an estimate of 20 is under 75%, so the line reaches
              // 6000 bars out rather than stopping short of the right side.
              if (per.endX - per.startX < coord * 0.75)    //Don't get too close to right side
                per.endX = per.startX + 6000;
              else
                per.endX = per.startX + coord;
            }
            else
              per.endX = j - 0.499;    //right before candle
          }
          else
          {
            double ticks1 = candles[j - 1].Timestamp;
            double ticks2 = candles[j].Timestamp;
            per.endX = j - 1 + (per.end - ticks1) / (ticks2 - ticks1);  //left side of candle
          }
          periods[i] = per;
        }

        //Fill in the values
        for (int pivnum = 0; pivnum < NumberOfPivotLines; pivnum++)
        {
          // Every line of a period shares the period's x span.
          lines[i, pivnum].xLeft = per.startX;
          lines[i, pivnum].xRight = per.endX;
        }
        // Runs after the x spans are set, so CalcPivot fills only y and label.
        for (int pivnum = 0; pivnum < NumberOfPivotLines; pivnum++)
        {
          CalcPivot(ref lines[i, pivnum], pivnum, i);
        }
      }
      #endregion Calculate start and end X coordinates
    }
    #endregion Recalculate

  }
}

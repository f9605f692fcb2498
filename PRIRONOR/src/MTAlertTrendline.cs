/*
 * Holds an alert tied to a drawn chart object: two anchor points, an optional third price,
 * Fibonacci flags, and the chart settings it was drawn on. Its kind is read from bits of
 * AlertType. Copy and IsEqualCore extend the base class's copy and comparison with these fields.
 * GenerateChartLineID builds a drawing symbol from them, while ShowChart and FindFirstChart use
 * the stored window ID to open or locate a matching chart window.
 */
using System;
using System.Text;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR
{
  public class MTAlertTrendline : MTAlertBase
  {
    private int _lineid;
    /// <summary>
    /// Each kind test checks its own bits of AlertType, so more than one of these can be true if
    /// several bits are set.
    /// </summary>
    public bool IsLine { get => (AlertType & MTAlertType.TrendlineUpDown) != 0; }
    public bool IsRetracement { get => (AlertType & MTAlertType.FibRetracementUpDown) != 0; }
    public bool IsExpansion { get => (AlertType & MTAlertType.FibExpansionUpDown) != 0; }
    public DrawItemFlags FibFlags { get; set; }
    /// <summary>
    /// X values are treated as milliseconds from DateTime's year-1 origin, as GetDebugDesc converts
    /// them with TicksPerMillisecond.
    /// </summary>
    public Double LeftX { get; set; }
    public Double LeftXOffset { get; set; }
    public Double LeftY { get; set; }
    public Double RightX { get; set; }
    public Double RightXOffset { get; set; }
    public Double RightY { get; set; }
    public Double ThirdY { get; set; }
    public int LineID
    {
      get => _lineid;
      set { _lineid = value; }
    }
    public string TimeframeID { get; set; }
    public ChartExtendedHoursDisplay ExtendedHours { get; set; }
    public string ChartWindowStoredID { get; set; }
    public bool ExtendRight { get; set; }
    private MTChartType _chartType = MTChartType.HistoricalLine;
    public MTChartType ChartType
    {
      get => _chartType;
      set { _chartType = value; }
    }

    public override String GetDebugDesc()
    {
      StringBuilder sb = new StringBuilder(base.GetDebugDesc());
      sb.AppendLine();
      sb.AppendFormat("ALERT TRENDLINE DETAILS: LineID={0}, TimeframeID={1}, ChartType={2}, ExtendedHours={3}, ExtendRight={4}", this.LineID, this.TimeframeID, this.ChartType, this.ExtendedHours, this.ExtendRight);
      sb.AppendLine();
      // Example: LeftX = 1000 gives 10,000,000 ticks, printed as 0001-01-01 00:00:01; the Int64
      // cast drops any fractional tick.
      sb.AppendFormat("LeftX={0} ({1}), LeftXOffset={2}, LeftY={3}, RightX={4} ({5}), RightXOffset={6}, RightY={7}"
        , new DateTime((Int64)(this.LeftX * TimeSpan.TicksPerMillisecond)).ToString("yyyy-MM-dd HH:mm:ss")
        , this.LeftX
        , this.LeftXOffset
        , this.LeftY
        , new DateTime((Int64)(this.RightX * TimeSpan.TicksPerMillisecond)).ToString("yyyy-MM-dd HH:mm:ss")
        , this.RightX
        , this.RightXOffset
        , this.RightY);
      sb.AppendLine();
      return sb.ToString();
    }

    public String GenerateChartLineID()
    {
      // Equal left and right prices mean a flat line, so Horizontal is passed instead of
      // ChartType; only Item1 of the returned tuple is used.
      if (this.RightY == this.LeftY)
        return ChartWindow.GetDrawingSymbolForAlert(this.GetSymbols(), true, MTChartType.Horizontal, (int)this.ExtendedHours, this.TimeframeID, false).Item1;

      return ChartWindow.GetDrawingSymbolForAlert(this.GetSymbols(), true, this.ChartType, (int)this.ExtendedHours, this.TimeframeID, false).Item1;
    }

    public override MTAlertBase Copy()
    {
      MTAlertTrendline al = new MTAlertTrendline();
      return CopyTo(al);
    }
    public override MTAlertBase CopyToCore(MTAlertBase passedTarget)
    {
      // A target of another alert type gets only the base fields copied.
      if (passedTarget is MTAlertTrendline)
      {
        MTAlertTrendline mtalert = passedTarget as MTAlertTrendline;
        mtalert.LeftX = this.LeftX;
        mtalert.LeftXOffset = this.LeftXOffset;
        mtalert.LeftY = this.LeftY;
        mtalert.RightX = this.RightX;
        mtalert.RightXOffset = this.RightXOffset;
        mtalert.RightY = this.RightY;
        mtalert.LineID = this.LineID;
        mtalert.TimeframeID = this.TimeframeID;
        mtalert.ExtendedHours = this.ExtendedHours;
        mtalert.ExtendRight = this.ExtendRight;
        mtalert.ChartWindowStoredID = this.ChartWindowStoredID;
        mtalert.ChartType = this.ChartType;
        mtalert.FibFlags = this.FibFlags;
        mtalert.ThirdY = this.ThirdY;
      }
      return base.CopyToCore(passedTarget);
    }
    public override bool IsEqualCore(MTAlertBase compareAlert)
    {
      // Doubles are compared with exact ==, so tiny rounding differences make alerts unequal.
      // ChartWindowStoredID and ChartType are not compared, so alerts differing only in those
      // count as equal.
      if (base.IsEqualCore(compareAlert) && compareAlert is MTAlertTrendline)
      {
        MTAlertTrendline mtalert = compareAlert as MTAlertTrendline;
        if (mtalert.LeftX == this.LeftX &&
          mtalert.LeftXOffset == this.LeftXOffset &&
          mtalert.LeftY == this.LeftY &&
          mtalert.RightX == this.RightX &&
          mtalert.RightXOffset == this.RightXOffset &&
          mtalert.RightY == this.RightY &&
          mtalert.LineID == this.LineID &&
          mtalert.TimeframeID == this.TimeframeID &&
          mtalert.ExtendedHours == this.ExtendedHours &&
          mtalert.ExtendRight == this.ExtendRight &&
          mtalert.IsLine == this.IsLine &&
          mtalert.IsRetracement == this.IsRetracement &&
          mtalert.IsExpansion == this.IsExpansion &&
          mtalert.FibFlags == this.FibFlags &&
          mtalert.ThirdY == this.ThirdY
          )
          return true;
      }
      return false;
    }

    public bool ShowChart()
    {
      Type windowType = typeof(ChartWindowIntraday);
      // The window type is picked by substring: a stored ID containing the ChartWindowHist type
      // name opens a historical window, anything else an intraday one. ChartWindowStoredID must be
      // non-null because Contains is called on it.
      if (this.ChartWindowStoredID.Contains(typeof(ChartWindowHist).Name))
        windowType = typeof(ChartWindowHist);
      return ChartWindow.ShowWindow(windowType, this.ChartWindowStoredID, this.GetSymbols(),
        this.ChartType, MTChartUtil.GetFreqType(this.ChartType), this.TimeframeID, this.ExtendedHours);
    }

    public ChartWindow FindFirstChart()
    {
      Type passedType = typeof(ChartWindowIntraday);
      if (this.ChartWindowStoredID.Contains(typeof(ChartWindowHist).Name))
        passedType = typeof(ChartWindowHist);
      string strType = passedType.ToString();
      String storedID = this.ChartWindowStoredID;
      // When the alert's ExtendedHours equals the global setting, a window whose ShowExtendedHours
      // is 0 is also accepted below.
      bool useGlobalExtendedHourSetting = this.ExtendedHours == MTSettings.CHART_ShowExtendedHours;
      string Symbol = this.GetSymbols();

      // Find window based on storedID
      RegWin.RegWindowRec regWindow = MTSettings.CurrentApp.RWinManager.GetRegWindow(X => X.Type == strType && X.Win is MTContentWindow && (X.Win as MTContentWindow).StoredID == storedID);
      // The symbol-only fallback search runs only when the stored-ID lookup fails and the ID
      // contains "SymbolLink".
      if (regWindow == null && storedID.Contains("SymbolLink"))
      {
        regWindow = MTSettings.CurrentApp.RWinManager.GetRegWindow(X => X.Type == strType && X.Win is MTContentWindow && X.Symbol == Symbol);
      }

      if (regWindow != null)
      {
        // A found window must still match timeframe, extended hours, symbol and frequency type.
        // Only the frequency type derived from ChartType is compared, not ChartType itself. Win is
        // cast with as, so it is expected to be a ChartWindow here.
        if ((regWindow.Win as ChartWindow).ChartTimeframeID == this.TimeframeID &&
          ((regWindow.Win as ChartWindow).ShowExtendedHours == this.ExtendedHours || useGlobalExtendedHourSetting && (regWindow.Win as ChartWindow).ShowExtendedHours == 0) &&
        (regWindow.Win as ChartWindow).StrSymbol == Symbol &&
        MTChartUtil.GetFreqType((regWindow.Win as ChartWindow).ChartType) == MTChartUtil.GetFreqType(this.ChartType))
        {
          return (regWindow?.Win) as ChartWindow;
        }
      }

      // Null means no window was found or the found one did not match these settings.
      return null;
    }
  }
}

/*
 * Plots each candle's volume as a colored bar series and a moving average of volume as a second,
 * area-style series, with an optional hatched bar projecting the unfinished last candle's volume.
 * SetValues turns parameter values into fields, colors and series styling, and must run before
 * DoCalcAndPlaceValue, which is called per candle to color the bar by direction and update either
 * an EMA or a queue-based SMA. The running average lives in CurrentState and Buff, which SaveState
 * and RestoreState snapshot and restore as a pair. GetMinMaxY anchors the vertical scale at zero,
 * and Recalculate publishes the last bar and average values for display.
 */
using PRIRONOR.Shared;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PRIRONOR.Charting {
  [Serializable]
  public class Ind_Volume : Indicator {
    /// <summary>
    /// Keys into ParamValues and ParamDefinitions; each must match the ID passed to Params.Add in
    /// the constructor.
    /// </summary>
    private const int ID_ColorUsing = 1;
    private const int ID_ShowProjected = 2;
    private const int ID_ShowEMA = 3;
    private const int ID_Period = 4;
    private const int ID_ScaleMax = 5;
    private const int ID_MAType = 6;
    private const int ID_WideBars = 7;
    private const int ID_ShowArea = 8;
    private const int ID_ColorUp = 100200;
    private const int ID_ColorDown = 100201;
    private const int ID_ColorNeutral = 100202;
    private const int ID_ColorEMA = 100203;

    /// <summary>
    /// theSeries is PassedSeries[0] and EMASeries is PassedSeries[1], matching the Bar-then-Area
    /// order added to SeriesTypeList in the constructor.
    /// </summary>
    private Bar theSeries;
    private HighLow EMASeries;
    /// <summary>
    /// Set to 2/(period+1) in SetValues; for period 20 it is 2/21 ≈ 0.0952.
    /// </summary>
    private double EmaMult = 0;
    private bool UsePrevClose;
    private bool ShowEMA;
    private bool ShowArea;
    private bool ScaleMax;
    private bool ShowProjected;
    private bool Faded;
    /// <summary>
    /// Both record the latest candle seen by DoCalcAndPlaceValue so the overlay drawing can
    /// estimate how far into that candle the current time is.
    /// </summary>
    private double CandleInterval = 0;
    private ChartCandle LastCandle;
    private Color ColorUp;
    private Color ColorDown;
    private Color ColorNeutral;
    /// <summary>
    /// A struct, so SaveState and RestoreState copy the running average by value.
    /// </summary>
    private struct State { public double lastEMA; }
    private State SavedState;
    private State CurrentState;

    /// <summary>
    /// Buff holds the volumes averaged in SMA mode; SavedBuff is its snapshot.
    /// </summary>
    private FIFOQueue Buff = null;
    private FIFOQueue SavedBuff = null;
    /// <summary>
    /// 0 selects EMA and 1 selects SMA, as listed in MATypeItems.
    /// </summary>
    private int MAType = 0;

    public Ind_Volume () {
      OnlyIntegers = true;
      IndComboItem[] UsingItems = new IndComboItem[] {
        new IndComboItem (0, "Open/Close"),
        new IndComboItem (1, "Prev. Close")
      };
      IndParamCollection Params = new IndParamCollection();
      Params.Add (IndParamDef.NewComboBoxParam  (ID_ColorUsing,   "Color Using", 0, UsingItems));
      Params.Add (IndParamDef.NewCheckBoxParam  (ID_ShowProjected,"Show Projected",   1, false));
      Params.Add (IndParamDef.NewCheckBoxParam  (ID_ShowEMA,      "Show MA",     0, false));
      Params.Add (IndParamDef.NewIntegerSpinParam  (ID_Period,      "MA Period",   1, 10000, 20, 1));
      Params.Add (IndParamDef.NewCheckBoxParam  (ID_ShowArea,      "Show MA as Area",  0, false));
      IndComboItem[] MATypeItems = new IndComboItem[] {
        new IndComboItem (0, "EMA"),
        new IndComboItem (1, "SMA")
      };
      Params.Add (IndParamDef.NewComboBoxParam    (ID_MAType,         "MA Type",    0, MATypeItems));
      Params.Add (IndParamDef.NewCheckBoxParam    (ID_ScaleMax,       "Scale by Max", 0, false));
      Params.Add (IndParamDef.NewCheckBoxParam    (ID_WideBars,       "Wider Bars", 0, false));
      Params.Add (IndParamDef.NewColorParam       (ID_ColorUp,        "Positive",   new MTColor (3), false));
      Params.Add (IndParamDef.NewColorParam       (ID_ColorDown,      "Negative",   new MTColor (4), false));
      Params.Add (IndParamDef.NewColorParam       (ID_ColorNeutral,   "Neutral",    new MTColor (7), false));
      Params.Add (IndParamDef.NewColorStyleThicknessParam (ID_ColorEMA,"MA", Color.Empty, 0, DashStyle.Solid));
      ParamDefinitions = Params;
      SeriesTypeList.Add (IndSeriesTypes.Bar);
      SeriesTypeList.Add (IndSeriesTypes.Area);
      // One display slot per ValueNames entry ("Bar", "EMA"), filled by Recalculate.
      ValueToShow = new double[2];
      ColorForValueToShow = new int[2];
      ParamDefinitions[100002].DefaultValue.IntValue = 1;
      ParamDefinitions[100002].HideParam = true;
    }

    public static IndFileHeader CurrentIndFileHeaderREF { get {
      IndFileHeader InfHeader = new IndFileHeader();
      InfHeader.ID = "Volume";
      InfHeader.Name = "Volume";
      InfHeader.ShortName = "Volume";
      InfHeader.CompiledType = typeof (Ind_Volume);
      InfHeader.Version = new Version (1, 0, 0, 0);
      InfHeader.ValueNames = new List<String> {"Bar", "EMA" };
      return InfHeader;
    }}

    public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMainLowerThird; } }

    public override string LongNameWithParams { get { return "Volume"; } }
    public override string ShortNameWithParams { get {
      // Formats PassedVolume with group separators and no decimals; with this all-# pattern a
      // volume of 0 prints as empty parentheses.
      if (ParamValues.OnChart == IndicatorShowType.OnMain) return "Vol";
      else return string.Format ("Vol ({0})", PassedVolume.ToString ("###,###,###,###", System.Globalization.CultureInfo.CurrentCulture));
    }}
    public override string ParamsString (CultureInfo culture = null) { return ""; }

    public override void DrawCustomOnOverlay (Graphics g, Rectangle rect) {
      // Nothing to draw without series or when the projection option is off.
      if (PassedSeries == null) return;
      if (!ShowProjected) return;

      // obtain data
      Bar s = (Bar)PassedSeries[0];
      if (s.Count == 0) return;
      int LastAppIndex = s.Count - 1;
      int xp = XAxis.CalcXPosValue (s.XValues[LastAppIndex]);
      int yp = YAxis.CalcYPosValue (s.YValues[LastAppIndex]);

      // calculate height of projected volume bar, incl. partial volume of current candle, if applicable
      int yp2 = yp;
      if ((ChartType == MTChartType.Candlestick) || (ChartType == MTChartType.OHLC) || (ChartType == MTChartType.Line)) {
        double Offsets = 0;
        if (PassedOffsets != null && PassedOffsets.Length != 0) {
          // Searches from the newest offset back for one containing the current time; if none
          // matches, the loop stops at index 0 and that offset is used.
          int OffsetIndex = PassedOffsets.Length - 1;
          DateTime UtcNow = MTUtil.GetUtcNowSynced();
          while (OffsetIndex != 0 && PassedOffsets[OffsetIndex].IsTimeInsideOffset (UtcNow) == -1) OffsetIndex--;
          Offsets = PassedOffsets[OffsetIndex].Offset / 10000d;
        }
        // Current time in milliseconds (.NET ticks / 10000), capped at the last bar's x value plus
        // one interval, adjusted by the offset, so a finished candle is not extrapolated further.
        double Now = Math.Min (MTUtil.GetUtcNowSynced().Ticks / 10000, s.XValues[LastAppIndex] - Offsets + CandleInterval);
        double CandleTimePassed = Now - (LastCandle.Timestamp - Offsets);
        // Scales the bar's volume up by CandleSize / 10000 divided by the elapsed time; if no time
        // has passed, yp2 stays equal to yp and nothing is drawn.
        if (CandleTimePassed > 0) yp2 = YAxis.CalcYPosValue (s.YValues[LastAppIndex] * CandleSize / 10000d / CandleTimePassed);
      } else if ((ChartType == MTChartType.PandF) || (ChartType == MTChartType.Renko)) {
        // Point & figure and Renko bars are scaled by the last candle's tick count instead of
        // elapsed time.
        yp2 = YAxis.CalcYPosValue (s.YValues[LastAppIndex] * CandleSize / LastCandle.NumTicks);    // always full candle heigth
      }
      // An unchanged height, which also covers every other chart type, leaves nothing to project.
      if (yp2 == yp) return;

      Color BarColor = UseColorHighlight ? SettingsSelectedColor : s.Colors[LastAppIndex];
      using (Pen p = new Pen (BarColor))
      using (Brush b = new HatchBrush (HatchStyle.DiagonalCross, BarColor, Color.Empty)) {
        // Half width is at least 2 px; the rectangle spans from the projected top down to the real
        // bar's top.
        double br = Math.Max (s.CustomBarWidth / 2, 2);
        Rectangle rectangle = new Rectangle (Convert.ToInt32 (xp - br), yp2, Convert.ToInt32 (br * 2 - 1), yp - yp2);
        g.FillRectangle (b, rectangle);
        g.DrawRectangle (p, rectangle);
      }
    }

    /// <summary>
    /// Reads the same slot number as ID_ShowProjected, so time updates are requested only when that
    /// value is nonzero.
    /// </summary>
    public override bool NeedsToBeTimeUpdated { get { return ParamValues[2].IntValue != 0; } }

    protected override void SetValues () {
      MAType = ParamValues[ID_MAType].IntValue;
      // The spin range keeps the period at 1 or more, so the divisor is never below 2.
      EmaMult = 2.0 / ((double)ParamValues[ID_Period].IntValue + 1);
      UsePrevClose = ParamValues[ID_ColorUsing].IntValue == 1;
      ScaleMax = ParamValues[ID_ScaleMax].IntValue == 1;
      ShowEMA = ParamValues[ID_ShowEMA].IntValue == 1;
      ShowArea = ParamValues[ID_ShowArea].IntValue == 1;
      ShowProjected = ParamValues[ID_ShowProjected].IntValue == 1;
      // Colors are resolved only when Parent is set; otherwise the three candle colors are left
      // unchanged.
      String ColorSetID = "DEFAULT";
      if (Parent != null) {
        ColorSetID = Parent.ColorSetID;
        ColorUp = ParamValues[ID_ColorUp].ColorValue.GetColor (ColorSetID);
        ColorDown = ParamValues[ID_ColorDown].ColorValue.GetColor (ColorSetID);
        ColorNeutral = ParamValues[ID_ColorNeutral].ColorValue.GetColor (ColorSetID);
      }
      Faded = false;
      // On the main price chart the colors are blended halfway toward the background; Faded
      // records that this was done.
      if (ParamValues.OnChart == IndicatorShowType.OnMain) {
        ColorUp = ColorUp.Fade(ChartColors.Back1, 0.5);
        ColorDown = ColorDown.Fade (ChartColors.Back1, 0.5);
        ColorNeutral = ColorNeutral.Fade(ChartColors.Back1, 0.5);
        Faded = true;
      }
      theSeries = (Bar)PassedSeries[0];
      theSeries.BackgroundSeries = true;
      theSeries.WideBars = ParamValues[ID_WideBars].IntValue != 0;
      
      Highlight (ref theSeries);

      EMASeries = (HighLow)PassedSeries[1];
      EMASeries.HiddenByIndividualIndicator = !ShowEMA;

      // Recreated with the current period so a changed period starts an empty SMA window.
      Buff = new FIFOQueue (ParamValues[ID_Period].IntValue);
      SavedBuff = new FIFOQueue (ParamValues[ID_Period].IntValue);

      if ((EMASeries != null) && (Parent != null)) {
        EMASeries.Pen.Visible = false;
        EMASeries.HighBrush.Visible = true;
        ParVal EMAColor = ParamValues[ID_ColorEMA];
        EMASeries.HighPen.Color = EMAColor.ColorValue.GetColor (ColorSetID);
        EMASeries.HighPen.Width = EMAColor.ExtraIntValue;
        // A temporary Pen only translates the stored dash-style value into a DashStyle and
        // pattern, which are copied onto the series pen.
        using (Pen P = new Pen(Color.White)) {
          MTUtil.SetLineStyle (P, (DashStyle)EMAColor.Values[2].Int);
          EMASeries.HighPen.Style = P.DashStyle;
          if (P.DashStyle != DashStyle.Solid) EMASeries.HighPen.DashPattern = P.DashPattern;
        }
        if (EMASeries.HighPen.Width >= 2) EMASeries.HighPen.EndCap = LineCap.Round; else EMASeries.HighPen.EndCap = LineCap.Flat;

        // The area option fills with the line color at half transparency; otherwise the fill gets
        // an alpha of 1 while staying visible.
        if (ShowArea) {
          Color TransparColor = EMASeries.HighPen.Color.Transpare(0.5);
          EMASeries.HighBrush.Color = TransparColor;
          EMASeries.HighBrush.Visible = true;
        } else {
          EMASeries.HighBrush.Visible = false;
          EMASeries.HighBrush.Color = Color.FromArgb (1, 0, 0, 0);      // nearly invisible color
          EMASeries.HighBrush.Visible = true;
        }
      }
    }

    /// <summary>
    /// Resets the average to zero and both queues to empty before a new run.
    /// </summary>
    public override void ClearState () {
      Buff = new FIFOQueue (ParamValues[ID_Period].IntValue);
      SavedBuff = new FIFOQueue (ParamValues[ID_Period].IntValue);
      CurrentState.lastEMA = 0;
      if (Buff != null) Buff.Clear();
      if (SavedBuff != null) SavedBuff.Clear();
    }
    /// <summary>
    /// Restores the average and the SMA window from the last SaveState together, overwriting Buff
    /// with SavedBuff's contents.
    /// </summary>
    protected override void RestoreState () {
      CurrentState = SavedState;
      SavedBuff.CopyTo (Buff);
    }
    protected override void SaveState () {
      SavedState = CurrentState;
      Buff.CopyTo (SavedBuff);
    }

    /// <summary>
    /// Passes the period to AdjustForEMA to get the number of bars needed before the average is
    /// accurate.
    /// </summary>
    public override int BarsNeededForAccurateValue () {
      return AdjustForEMA (ParamValues[ID_Period].IntValue);
    }

    
    protected override void DoCalcAndPlaceValue (double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc) {
      // Off-candle points plot zero volume in the neutral color; negative volumes are clamped to
      // 0.
      double theVolume = onCandle ? Math.Max(candle.Volume, 0) : 0;
      LastCandle = candle;
      CandleInterval = interval;
      Color theColor;
      if (!onCandle) theColor = ColorNeutral;
      else {
        // candleIndex - 1 is the candle being placed; it is compared with its own open, or, with
        // the previous-close option, with the prior candle's close, e.g. close 10.5 against prior
        // close 10.2 gives ColorUp; candleIndex 1 has no prior candle, so it falls back to
        // open/close.
        if (!UsePrevClose || candleIndex == 1) {
          if (PassedCandles[candleIndex - 1].Close > PassedCandles[candleIndex - 1].Open) theColor = ColorUp;
          else if (PassedCandles[candleIndex - 1].Close < PassedCandles[candleIndex - 1].Open) theColor = ColorDown;
          else theColor = ColorNeutral;
        } else {
          if (PassedCandles[candleIndex - 1].Close > PassedCandles[candleIndex - 2].Close) theColor = ColorUp;
          else if (PassedCandles[candleIndex - 1].Close < PassedCandles[candleIndex - 2].Close) theColor = ColorDown;
          else theColor = ColorNeutral;
        }
      }
      SetBarPoint (theSeries, xCoord, theVolume, theColor);

      if (MAType == 0) {
        // In a full recalculation with theSeries holding no x values, the EMA is seeded with this
        // volume; otherwise it moves by EmaMult of the gap, e.g. lastEMA 100, volume 200, period
        // 20: 100 + 0.0952 × 100 ≈ 109.5.
        if (FullRecalc && theSeries.XValues.Count == 0) CurrentState.lastEMA = theVolume;
        else CurrentState.lastEMA += EmaMult * (theVolume - CurrentState.lastEMA);
      } else {
        // In SMA mode lastEMA holds the average of the volumes in Buff.
        Buff.Add (theVolume);
        CurrentState.lastEMA = Buff.Average;
      }
      SetAreaPoint (EMASeries, xCoord, CurrentState.lastEMA);
    }

    public override void GetMinMaxY (List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1) {
      // The scale always starts at zero, whatever GetSeriesMinMaxY reports.
      min = 0;
      double MaxOfBars = GetSeriesMinMaxY (series[0], ref min, ref max, xmin, xmax);
      if (ScaleMax) {
        max *= 1.02;                                // only scale max
      } else {
        // ignore1 starts at double.MaxValue so the average's lookup cannot lower min; MaxOfEMA
        // stays 0 when the average is hidden.
        double ignore1 = double.MaxValue;
        double MaxOfEMA = 0;
        if (series[1].Visible) GetSeriesMinMaxY (series[1], ref ignore1, ref MaxOfEMA, xmin, xmax);
        // E.g. returned bar value 100, max 1000, average peak 700: Min(600, 1020) = 600, then
        // Max(700, 600) = 700.
        max = Math.Max (MaxOfEMA, Math.Min (MaxOfBars * 6, max * 1.02));    // limit adjustment a little to prevent bar become too small
      }
    }

    public override void Recalculate (List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc) {
      BaseRecalculate (candles, interval, series, FullRecalc);
      // Slot 0 takes the last bar's volume, or 0 when there is none; slot 1 takes the last
      // average, or double.MinValue when it is hidden or empty, and is colored by the ID_ColorEMA
      // parameter.
      ValueToShow[0] = (series.Count > 0 && series[0].Count > 0) ? series[0].YValues[series[0].Count - 1] : 0;
      ColorForValueToShow[0] = -1;
      ValueToShow[1] = (series.Count > 1 && series[1].Visible && series[1].Count > 0) ? series[1].YValues[series[1].Count - 1] : double.MinValue;
      ColorForValueToShow[1] = ID_ColorEMA;
    }
  }
}

/*
 * Draws regression-smoothed candles over the price chart. Each bar's open, high, low and close are
 * each replaced by the value, at that bar, of a least-squares line fitted over the last period
 * bars. DoCalcAndPlaceValue keeps the running sums in StateFIFOQueue arrays, stores one LRCandle
 * per seriesIndex with a reversal arrow flag, and advances an exponential average of the
 * regression close that is plotted on the only series. DrawCustomAfterSeries paints the stored
 * candles and arrows for the visible X range. GetMinMaxY widens the Y range to fit them, and
 * GetTraceValues reads them back by X. The List.BinarySearch lookups rely on LRCandles staying
 * ordered by xVal.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PRIRONOR.Charting
{
  [Serializable]
  public class Ind_LinearRegressionCandles : Indicator
  {
    /// <summary>
    /// LRCandle is a value type, so an entry taken from LRCandles is a copy and must be written
    /// back into the list for a change to stick.
    /// </summary>
    private struct LRCandle
    {
      public double xVal;
      public double Open;
      public double High;
      public double Low;
      public double Close;
      public int arrow;

      /// <summary>
      /// Used to build search keys. Only _x matters to LRCandleComparer.
      /// </summary>
      public LRCandle(double _x, double _open, double _high, double _low, double _close)
      {
        xVal = _x;
        Open = _open;
        High = _high;
        Low = _low;
        Close = _close;
        arrow = 0;
      }
    }

    /// <summary>
    /// Each array holds one queue per component: index 0 open, 1 high, 2 low, 3 close. Buffer keeps
    /// x, Buffer2 y, Buffer3 x squared and Buffer4 x times y, all limited to period entries.
    /// </summary>
    private StateFIFOQueue[] Buffer;
    private StateFIFOQueue[] Buffer2;
    private StateFIFOQueue[] Buffer3;
    private StateFIFOQueue[] Buffer4;

    /// <summary>
    /// Smoothing factor of the signal average, set in SetValues as 2 / (signalperiod + 1).
    /// </summary>
    private double EmaMult = 0;

    public static IndFileHeader CurrentIndFileHeaderREF
    {
      get
      {
        IndFileHeader ifh = new IndFileHeader();
        ifh.ID = "LRCdl";
        ifh.Name = "Linear Regression Candles";
        ifh.ShortName = "LRCdl";
        ifh.CompiledType = typeof(Ind_LinearRegressionCandles);
        ifh.Version = new Version(1, 0, 0, 0);
        ifh.Description = "A linear regression MA on regular candles.";
        ifh.ValueNames = new List<string>() { "Open", "High", "Low", "Close", "Arrow" };

        return ifh;
      }
    }

    public static IndicatorShowType ShowTypeREF
    {
      get { return IndicatorShowType.OnMain; }
    }

    //##  Param list
    public const int ID_LRPeriod = 1;   // ParamDefinitions index starts at 1
    /// <summary>
    /// IDs 1 to 3 are ordinary inputs. The 1002xx IDs are the color parameters that
    /// DrawCustomAfterSeries reads.
    /// </summary>
    public const int ID_SignalPeriod = 2;
    public const int ID_ShowArrows = 3;
    public const int ID_Positive = 100200;
    public const int ID_Negative = 100201;
    public const int ID_DnArrow = 100202;
    public const int ID_UpArrow = 100203;
    public const int ID_Signal = 100204;

    private int period;
    private int signalperiod;
    private bool ShowArrows;

    private State SavedState, CurrentState;
    private FastLine signalSeries;

    /// <summary>
    /// The values passed are a period of 20 and a signal of 5, both between 1 and 5000. Both
    /// shadings are given 40, which DrawCustomAfterSeries turns into alpha.
    /// </summary>
    public Ind_LinearRegressionCandles()
    {
      // Add paramDefinitions, i.e., ways to build user interface for this indicator's parameters.
      IndParamCollection newParameters = new IndParamCollection();

      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_LRPeriod, "MA Period", 1, 5000, 20, 1, "12345678", null));
      newParameters.Add(IndParamDef.NewIntegerSpinParam(ID_SignalPeriod, "Signal Period", 1, 5000, 5, 1, "12345678", null));
      newParameters.Add(IndParamDef.NewCheckBoxParam(ID_ShowArrows, "Show Arrows", 1, false));

      newParameters.Add(IndParamDef.NewColorShadingParamNoCB(ID_Positive, "Positive", new MTColor(1), 40, true, false));
      newParameters.Add(IndParamDef.NewColorShadingParamNoCB(ID_Negative, "Negative", new MTColor(2), 40, true, false));
      newParameters.Add(IndParamDef.NewColorParam(ID_UpArrow, "Up Arrow", new MTColor(1), false));
      newParameters.Add(IndParamDef.NewColorParam(ID_DnArrow, "Dn Arrow", new MTColor(2), false));
      newParameters.Add(IndParamDef.NewColorStyleThicknessParam(ID_Signal, "Signal", (MTColor)Color.Empty, 0, System.Drawing.Drawing2D.DashStyle.Solid, false));


      // Enter the above ParamDefinitions 
      ParamDefinitions = newParameters;

      // The only series is the signal line. The candles are painted by DrawCustomAfterSeries
      // rather than held in a series.
      SeriesTypeList.Add(IndSeriesTypes.Line);    // Signal line
      HighlightFlag_ColorBarsAndShapes = true;


      // ValueToShow: no values are shown next to the indicator on the chart
      ValueToShow = new double[0];
      ColorForValueToShow = new int[0];
    }
  






    public override string LongNameWithParams { get { return $"{CurrentIndFileHeaderREF.Name}({ParamsString()})"; } }
    public override string ShortNameWithParams { get { return $"SmHA({ParamsString()})"; } }
    public override string ParamsString(System.Globalization.CultureInfo culture = null)
    {
      if (culture == null)
        culture = System.Globalization.CultureInfo.CurrentCulture;
      return $"{ParamValues[ID_LRPeriod].FloatValue.ToString("#0", culture)}{ParamValues[ID_SignalPeriod].FloatValue.ToString("#0", culture)}";
    }




    /// <summary>
    /// This must run before ClearState, since the queues are sized from period.
    /// </summary>
    protected override void SetValues()
    {
      period = ParamValues[ID_LRPeriod].IntValue;
      signalperiod = ParamValues[ID_SignalPeriod].IntValue;
      ShowArrows = ParamValues[ID_ShowArrows].IntValue != 0;

      // With the signal value of 5, EmaMult = 2 / 6 = 1/3.
      EmaMult = 2.0 / (signalperiod + 1);

      signalSeries = (FastLine)PassedSeries[0]; // Retrieve the output series


      // Thickness, color and style
      SetColorThicknessStyle(signalSeries, ID_Signal, false);
    }

    //----------------------------------------------------------------------------------------------
    // ClearState is called before doing a full recalc, so all internal variables must be reset.
    public override void ClearState()
    {
      // LRCandles is emptied here together with the sums, so that stored candles and queue
      // contents start from the same point.
      CurrentState = new State();
      LRCandles.Clear();
      Buffer = new StateFIFOQueue[4];
      Buffer2 = new StateFIFOQueue[4];
      Buffer3 = new StateFIFOQueue[4];
      Buffer4 = new StateFIFOQueue[4];
      for (var i = 0; i < 4; i++)
      {
        Buffer[i] = new StateFIFOQueue(period);
        Buffer2[i] = new StateFIFOQueue(period);
        Buffer3[i] = new StateFIFOQueue(period);
        Buffer4[i] = new StateFIFOQueue(period);
      }
    }


    /// <summary>
    /// Each StateFIFOQueue rolls back through its own RestoreState, unlike the separate saved
    /// copies kept in the KST indicator. CurrentState is restored by assignment.
    /// </summary>
    protected override void RestoreState()
    {
      CurrentState = SavedState;
      for (var i = 0; i < 4; i++)
      {
        Buffer[i].RestoreState();
        Buffer2[i].RestoreState();
        Buffer3[i].RestoreState();
        Buffer4[i].RestoreState();
      }
    }


    /// <summary>
    /// Asks each of the 16 queues to snapshot itself and copies CurrentState.
    /// </summary>
    protected override void SaveState()
    {
      SavedState = CurrentState;
      for (var i = 0; i < 4; i++)
      {
        Buffer[i].SaveState();
        Buffer2[i].SaveState();
        Buffer3[i].SaveState();
        Buffer4[i].SaveState();
      }
    }

    /// <summary>
    /// ParamValues[1] is the regression period and ParamValues[2] the signal period. The period is
    /// added to AdjustForEMA of the signal period.
    /// </summary>
    public override int BarsNeededForAccurateValue()
    {
      return AdjustForEMA(ParamValues[2].IntValue) + ParamValues[1].IntValue;
    }

    /// <summary>
    /// The X of the first bar seen. Bar positions are counted in intervals from it. Shifting every
    /// x by the same amount leaves the fitted value at each bar unchanged, so the anchor keeps the
    /// numbers small without changing the result.
    /// </summary>
    double initx = 0;
    List<LRCandle> LRCandles = new List<LRCandle>();
    protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, bool onCandle, bool FullRecalc)
    {
      if (initx == 0)
        initx = xCoord;

      // On a full recalculation that has not yet stored a candle, the sums are rebuilt so that old
      // queue contents do not mix into the new pass.
      if (FullRecalc && LRCandles.Count == 0)
      {
        ClearState();
      }

      double[] lrs = new double[4];
      // The same fit runs once for each component, each with its own four queues.
      for (var j = 0; j < 4; j++)
      {
        double y = 0;
        switch (j)
        {
          case 0:
            y = candle.Open;
            break;
          case 1:
            y = candle.High;
            break;
          case 2:
            y = candle.Low;
            break;
          case 3:
            y = candle.Close;
            break;
        }
        // One interval between bars is one unit of x, so consecutive bars sit at 0, 1, 2 and so
        // on.
        double xx = (xCoord - initx) / interval;

        var xy = Buffer[j];
        var yi = Buffer2[j];
        var x2 = Buffer3[j];
        var xyi = Buffer4[j];

        xy.Add(xx);
        yi.Add(y);
        x2.Add(xx * xx);
        xyi.Add(xx * y);

        // This is n·Σx² − (Σx)², the denominator of the least-squares slope.
        double t = xy.Count * x2.Sum - xy.Sum * xy.Sum;
        double slope = 0;
        // The denominator is 0 when only one point is held: 1·x² − x² = 0. The slope then stays 0
        // and the result is the mean of y. For x = 0, 1, 2 and y = 10, 12, 14 the sums are Σx = 3,
        // Σx² = 5, Σy = 36 and Σxy = 40. That gives t = 6 and slope = (120 − 108) / 6 = 2.
        if (t != 0) slope = (xy.Count * xyi.Sum - xy.Sum * yi.Sum) / t;
        double intercept = (yi.Sum - slope * xy.Sum) / xy.Count;

        // The fitted line is evaluated at the newest x. In the example above, intercept = (36 − 6)
        // / 3 = 10, so the value at x = 2 is 14.
        double lr = xx * slope + intercept;
        lrs[j] = lr;
      }

      double lro = lrs[0];
      double lrh = lrs[1];
      double lrl = lrs[2];
      double lrc = lrs[3];

      // A seriesIndex that already has an entry is recomputed in place. Otherwise a new entry is
      // appended.
      if (seriesIndex < LRCandles.Count)
      {
        LRCandle lr = LRCandles[seriesIndex];
        lr.Open = lro;
        lr.High = lrh;
        lr.Low = lrl;
        lr.Close = lrc;
        lr.arrow = 0;
        // arrow is 1 when this candle closes above its open and the previous one closed below its
        // open, and −1 for the opposite change. It stays 0 otherwise, including when open equals
        // close.
        if (seriesIndex > 0)
          if ((lr.Open < lr.Close) && LRCandles[seriesIndex - 1].Open > LRCandles[seriesIndex - 1].Close)
            lr.arrow = 1;
          else if ((lr.Open > lr.Close) && LRCandles[seriesIndex - 1].Open < LRCandles[seriesIndex - 1].Close)
            lr.arrow = -1;
        lr.xVal = xCoord;
        // The struct copy is written back; without this the list would keep the old values.
        LRCandles[seriesIndex] = lr;
      }
      else
      {
        // This path assumes seriesIndex equals LRCandles.Count, so that the previous entry read
        // for the arrow exists.
        LRCandle lr = new LRCandle();
        lr.Open = lro;
        lr.High = lrh;
        lr.Low = lrl;
        lr.Close = lrc;
        lr.arrow = 0;
        if (seriesIndex > 0)
          if ((lr.Open < lr.Close) && LRCandles[seriesIndex - 1].Open > LRCandles[seriesIndex - 1].Close)
            lr.arrow = 1;
          else if ((lr.Open > lr.Close) && LRCandles[seriesIndex - 1].Open < LRCandles[seriesIndex - 1].Close)
            lr.arrow = -1;
        lr.xVal = xCoord;
        LRCandles.Add(lr);
      }

      // The average is seeded with the first regression close of a full pass. After that each bar
      // moves it by EmaMult of the gap: with lastEMA 10, close 13 and EmaMult 1/3, the result is
      // 11.
      if (FullRecalc && signalSeries.XValues.Count == 0) CurrentState.lastEMA = lrc;
      else CurrentState.lastEMA = CurrentState.lastEMA + EmaMult * (lrc - CurrentState.lastEMA);
      SetLinePoint(signalSeries, xCoord, CurrentState.lastEMA);

    }



    /// <summary>
    /// Returns the values in the header's ValueNames order: open, high, low, close and arrow of the
    /// candle matching XCoord.
    /// </summary>
    public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, bool ForPaintbar = false)
    {
      // Retrieve values in indicator for display in trace dialog. 

      // exit conditions
      if (LRCandles == null || LRCandles.Count == 0) return null;

      TraceValue[] result = new TraceValue[5];


      // The search key carries only XCoord, since the comparer looks at xVal alone.
      var b = LRCandles.BinarySearch(new LRCandle(XCoord, 0, 0, 0, 0), new LRCandleComparer());
      // The value returned is the index of the match, or the bitwise compliment
      // of the index of the first item bigger than the searchKey parameter.
      if (b < 0)
      {
        // The 2nd best fit is ~retVal.
        b = Math.Min(~b, LRCandles.Count - 1);  // Make sure i is not out of range
        // If no neighbor lies within 0.001 of XCoord, b stays at the clamped insertion point. That
        // is the first candle after XCoord, or the last candle.
        if (Math.Abs(LRCandles[b].xVal - XCoord) < 0.001)
        {
          //The candle at i is a better fit than i or i-1.
        }
        else if (b < LRCandles.Count - 1 && Math.Abs(LRCandles[b + 1].xVal - XCoord) < 0.001)
          b++;    //The candle at i+1 is a better fit than i or i-1.
        else if (b > 0 && Math.Abs(LRCandles[b - 1].xVal - XCoord) < 0.001)
          b--;    //The candle at i-1 is a better fit than i or i+1.
      }

      result[0].value = LRCandles[b].Open;
      result[1].value = LRCandles[b].High;
      result[2].value = LRCandles[b].Low;
      result[3].value = LRCandles[b].Close;
      result[4].value = LRCandles[b].arrow;
      return result;
    }

    /// <summary>
    /// Returns the index of the first candle at or after xMin, clamped to the last one. For an
    /// empty list the clamp gives −1, which the callers' i &gt;= 0 loop guards reject.
    /// </summary>
    private int FindNewFirstPoint(double xMin)
    {
      // Use binary search to quickly find the correct bar.
      var i = LRCandles.BinarySearch(new LRCandle(xMin, 0, 0, 0, 0), new LRCandleComparer());
      // The value returned is the index of the match, or the bitwise compliment
      // of the index of the first item bigger than the searchKey parameter.
      if (i < 0) i = ~i;

      // Make sure i is not out of range
      if (i >= LRCandles.Count) i = LRCandles.Count - 1;

      return i;
    }





    /// <summary>
    /// The last visible range, start index and candle count. When none of them changed, the binary
    /// search is skipped.
    /// </summary>
    private int prevFirst = 0;
    double prevxMin = 0, prevxMax = 0;
    int prevNumCandles = 0;

    public override bool DrawCustomAfterSeries(Steema.TeeChart.Drawing.Graphics3D g, List<Series> series, Rectangle CRect, bool align)
    {
      int first = 0, i = 0, x;
      int halfBodyWidth, shadowWidth, arrowSize;
      Color posBrushColor, negBrushColor, posCBrushColor, negCBrushColor;

      DetectRects.Clear();
      DetectRectLayer = Indicator.Layer.Shape;

      try
      {
        // Nothing is drawn when either of these two boolean parameters is set.
        if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return false;

        //--------------------------------------
        if (LRCandles == null) return false;

        double dotRangeMin, dotRangeMax;
        dotRangeMin = XAxis.Minimum;
        dotRangeMax = XAxis.Maximum;

        if (dotRangeMin != prevxMin || dotRangeMax != prevxMax || LRCandles.Count != prevNumCandles)
          first = FindNewFirstPoint(dotRangeMin);
        else
          first = prevFirst;
        prevxMax = dotRangeMax;
        prevxMin = dotRangeMin;
        prevFirst = first;
        prevNumCandles = LRCandles.Count;



        // The shadow width is CandleWidth / 4 kept within 1 to 4, and the arrow size is
        // CandleWidth kept within 3 to 12. A CandleWidth of 10 gives 2 and 10.
        shadowWidth = Math.Max(Math.Min(CandleWidth / 4, 4), 1);
        arrowSize = Math.Max(Math.Min(CandleWidth, 12), 3);
        // usebodywidth
        halfBodyWidth = 0;
        if (shadowWidth > 5) halfBodyWidth = 1;
        //
        if (Highlighted && Chart_IndSelectThickness) shadowWidth++;

        //
        negBrushColor = Color.Empty;
        posBrushColor = Color.Empty;
        if (UseColorHighlightBarsAndShapes)
        {
          // i.e., even though Highlighted, we want to apply select color
          negBrushColor = SettingsSelectedColor;
        }
        else
        {
          negBrushColor = ParamValues[ID_Negative].ColorValue.GetColor(Parent.ColorSetID);
          // The shading's second value is a percentage turned into alpha: 40 gives 40 * 255 / 100
          // = 102.
          negBrushColor = Color.FromArgb(ParamValues[ID_Negative].Values[1].Int * 255 / 100, negBrushColor.R, negBrushColor.G, negBrushColor.B);
        }
        //
        if (UseColorHighlightBarsAndShapes)
        {
          // i.e., even though Highlighted, we want to apply select color
          posBrushColor = SettingsSelectedColor;
        }
        else
        {
          posBrushColor = ParamValues[ID_Positive].ColorValue.GetColor(Parent.ColorSetID);
          posBrushColor = Color.FromArgb(ParamValues[ID_Positive].Values[1].Int * 255 / 100, posBrushColor.R, posBrushColor.G, posBrushColor.B);
        }
        //
        posCBrushColor = UseColorHighlightBarsAndShapes ? SettingsSelectedColor : ParamValues[ID_UpArrow].ColorValue.GetColor(Parent.ColorSetID);
        negCBrushColor = UseColorHighlightBarsAndShapes ? SettingsSelectedColor : ParamValues[ID_DnArrow].ColorValue.GetColor(Parent.ColorSetID);

        i = Math.Max(first, 0);
        x = -10;
        int BeforeLoop = LRCandles.Count;
        // Walks from the first visible candle and stops at the first one beyond the right edge of
        // the axis.
        while (i >= 0 && i < LRCandles.Count && LRCandles[i].xVal <= dotRangeMax)
        {
          try
          {
            //--------------
            int xpos = XAxis.CalcXPosValue(LRCandles[i].xVal);
            //
            int Y1 = YAxis.CalcYPosValue(ShouldInvert ? -LRCandles[i].High : LRCandles[i].High);
            int Y2 = YAxis.CalcYPosValue(ShouldInvert ? -LRCandles[i].Low : LRCandles[i].Low);

            // Don't repeat a position
            if (xpos != x)
            {
              int Y4 = YAxis.CalcYPosValue(ShouldInvert ? -LRCandles[i].Open : LRCandles[i].Open);
              int Y3 = YAxis.CalcYPosValue(ShouldInvert ? -LRCandles[i].Close : LRCandles[i].Close);
              // The open-close body spans shadowWidth on each side of xpos, colored by whether the
              // close is above the open.
              DrawRectangle(g, (LRCandles[i].Open < LRCandles[i].Close) ? posBrushColor : negBrushColor,
                                  xpos - shadowWidth, Math.Min(Y4, Y3), xpos + shadowWidth + 1, Math.Max(Y4, Y3));
              int bary = Math.Max(Y4, Y3);
              // The wicks below and above the body are drawn at halfBodyWidth, and only where they
              // have a length.
              if (bary != Y2)
              {
                DrawRectangle(g, (LRCandles[i].Open < LRCandles[i].Close) ? posBrushColor : negBrushColor,
                                  xpos - halfBodyWidth, Y2, xpos + halfBodyWidth + 1, bary);
                DrawRectangle(g, (LRCandles[i].Open < LRCandles[i].Close) ? posBrushColor : negBrushColor,
                                  xpos - halfBodyWidth, Y2, xpos + halfBodyWidth + 1, bary);
              }
              int topy = Math.Min(Y4, Y3);
              if (topy != Y1)
              {
                DrawRectangle(g, (LRCandles[i].Open < LRCandles[i].Close) ? posBrushColor : negBrushColor,
                                  xpos - halfBodyWidth, Y1, xpos + halfBodyWidth + 1, topy);
                DrawRectangle(g, (LRCandles[i].Open < LRCandles[i].Close) ? posBrushColor : negBrushColor,
                                  xpos - halfBodyWidth, Y1, xpos + halfBodyWidth + 1, topy);
              }

              // Hit-test area covering the candle from high to low.
              DetectRects.Add(new Rectangle(xpos - shadowWidth, Y1, shadowWidth * 2, Y2 - Y1));
            }
            x = xpos;

            if (ShowArrows)
            {
              if (LRCandles[i].arrow == 1)
              {
                // Up arrows sit 4 pixels below the low, and down arrows 4 pixels above the high.
                // The hit rectangle of a down arrow extends upward from its anchor.
                DrawArrowUp(g, posCBrushColor, xpos, Y2 + 4, arrowSize, arrowSize);
                DetectRects.Add(new Rectangle(xpos - (arrowSize / 2), Y2 + 4, arrowSize, arrowSize));
              }
              else if (LRCandles[i].arrow == -1)
              {
                DrawArrowDown(g, negCBrushColor, xpos, Y1 - 4, arrowSize, arrowSize);
                DetectRects.Add(new Rectangle(xpos - (arrowSize / 2), Y1 - 4 - arrowSize, arrowSize, arrowSize));
              }
            }


            i++;
          }
          catch (Exception ex)
          {
            // A failure on one candle is logged and the loop moves on. The i++ in this handler is
            // what keeps the loop from retrying the same index forever.
            MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
              null, null, ex, $"LOOP ERROR LRC: {ex.Message} | index={i}, dots.Count={LRCandles.Count}, BeforeLoop={BeforeLoop}");
            MTError.AddError(err);
            i++;
          }
        }

        g.Pen.Width = 1;
      }
      catch (Exception ex)
      {
        // A failure outside the loop is logged and drawing ends for this pass.
        MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
          null, null, ex, $"PSAR Draw: {ex.Message} | index={i}, dots.Count={LRCandles.Count}");
        MTError.AddError(err);
      }
      // Always returns false.
      return false;       // Return false if you do not wish this to be drawn on bitmaps in Job dialog etc. as conditional format
    }

    /// <summary>
    /// Widens min and max by the regression lows and highs of the candles from xmin to xmax.
    /// </summary>
    public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
    {
      int i = 0;
      try
      {
        i = FindNewFirstPoint(xmin);
        while (i >= 0 && i < LRCandles.Count && LRCandles[i].xVal <= xmax)
        {
          // With ShouldInvert set, the negated high becomes the lower bound and the negated low
          // the upper bound.
          double ye = ShouldInvert ? -LRCandles[i].High : LRCandles[i].Low;
          min = Math.Min(min, ye);
          ye = ShouldInvert ? -LRCandles[i].Low : LRCandles[i].High;
          max = Math.Max(max, ye);
          i++;
        }
      }
      catch (Exception ex)
      {
        // The error is logged and rethrown only while i still points inside the list.
        // ExceptionDispatchInfo keeps the original stack trace on the rethrow.
        if (i < LRCandles.Count)
        {
          MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
          null, null, ex, $"SmHA: {ex.Message} | index={i}, dots.Count={LRCandles.Count}");
          MTError.AddError(err);
          System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
        }
      }

    }





    /// <summary>
    /// There is no displayed value to update after the base pass, since ValueToShow is empty.
    /// </summary>
    public override void Recalculate(List<ChartCandle> candles, long interval, List<Series> series, bool FullRecalc)
    {
      BaseRecalculate(candles, interval, series, FullRecalc);
    }

    // ####################################




    private class LRCandleComparer : IComparer<LRCandle>
    {
      /// <summary>
      /// Orders candles by X alone, as the binary searches require.
      /// </summary>
      public int Compare(LRCandle left, LRCandle right)
      {
        return (left.xVal.CompareTo(right.xVal));
      }
    }

    /// <summary>
    /// lastEMA holds the running average of the regression close that is plotted as the signal
    /// line.
    /// </summary>
    private struct State
    {
      public double lastEMA;
    }
  }
}

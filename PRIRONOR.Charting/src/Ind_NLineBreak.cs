/*
 * Builds line-break boxes from candle closes and paints them as filled rectangles behind the price
 * series. DoCalcAndPlaceValue appends a box whenever a close goes past the current box in its
 * direction, or reverses past the extreme of the last BreakSize boxes, whose tops and bottoms are
 * kept in Buff; otherwise it stretches the current box to the new candle. Boxes stays ordered by
 * start x, which the binary search in FindNewFirstPoint relies on when drawing, looking up trace
 * values and computing the y range. MakeColor turns the rising and falling parameters into colors
 * blended over the chart background.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using System.Collections.Concurrent;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;

using C1.Win.C1Input;
using Newtonsoft.Json;

namespace PRIRONOR.Charting
{
  [Serializable]
  public class Ind_NLineBreak : Indicator
  {
    public const Int32 ID_BreakSize = 1;
    public const Int32 ID_BoxColorUp = 100200, ID_BoxColorDn = 100201;

    // state data
    private State SavedState, CurrentState;
    /// <summary>
    /// Buff holds top and bottom of the most recent BreakSize boxes, two entries per box; PrevBuff
    /// is its snapshot taken just before the latest box was pushed, used to undo that push when the
    /// same candle is evaluated again.
    /// </summary>
    private FIFOQueue Buff, PrevBuff;

    /*********************************************************** STANDARD INTERFACE */

    public static IndFileHeader CurrentIndFileHeaderREF
    {
      get
      {
        IndFileHeader h = new IndFileHeader();
        h.ID = "NLineBreak";
        h.Name = "N-Line Break";
        h.ShortName = "NLB";
        h.CompiledType = typeof(Ind_NLineBreak);
        h.Version = new Version(1, 0, 0, 0);
        h.Description = @"N-Line Break - invented in Japan and usually used as 2-line or 3-line break. MT displays it not as a chart type but as an indicator, with ""lines"" represented by the colored boxes.";
        h.MoreInfoURL = @"http://stockcharts.com/school/doku.php?id=chart_school:chart_analysis:three_line_break";
        h.CanBeUsedInPaintbar = true;
        h.ValueNames = new List<string> { "BoxTop", "BoxBottom", "BoxRiseFall" };
        return h;
      }
    }
    public static IndicatorShowType ShowTypeREF { get { return IndicatorShowType.OnMain; } }

    // constants
    Int32 BreakSize = 0;

    // permanent data
    List<NLB> Boxes = new List<NLB>();

    public Ind_NLineBreak()
      : base()
    {
      // default parameters
      IndParamCollection dps = new IndParamCollection();
      dps.Add(IndParamDef.NewIntegerSpinParam(ID_BreakSize, @"Break", 2, 10, 3, 1, @"00.000"));
      dps.Add(IndParamDef.NewColorShadingParamNoCB(Ind_NLineBreak.ID_BoxColorUp, @"Rising", new MTColor(1), 45.0, true, false));
      dps.Add(IndParamDef.NewColorShadingParamNoCB(Ind_NLineBreak.ID_BoxColorDn, @"Falling", new MTColor(2), 45.0, true, false));
      this.ParamDefinitions = dps;
      ValueToShow = new double[2];
      ColorForValueToShow = new Int32[2];
    }

    public override string LongNameWithParams { get { return string.Format(@"{1}({0})", ParamsString(), CurrentIndFileHeaderREF.Name); } }
    public override string ShortNameWithParams { get { return string.Format(@"^^{0}-LB", ParamsString()); } }
    public override string ParamsString(CultureInfo culture = null)
    {
      return ParamValues[ID_BreakSize].IntValue.ToString();
    }

    protected override void SetValues()
    {
      BreakSize = ParamValues[ID_BreakSize].IntValue;
    }


    /// <summary>
    /// Buff needs BreakSize*2 slots, two per box; BreakSize comes from SetValues, so that must have
    /// run first.
    /// </summary>
    public override void ClearState()
    {
      CurrentState = new State();
      Boxes.Clear();
      Buff = new FIFOQueue(BreakSize * 2);
      PrevBuff = new FIFOQueue(BreakSize * 2);
    }
    /// <summary>
    /// Only the current-box copy is rolled back here; Boxes and the buffers are corrected inside
    /// DoCalcAndPlaceValue when a candle repeats.
    /// </summary>
    protected override void RestoreState()
    {
      CurrentState = SavedState;
    }
    protected override void SaveState()
    {
      SavedState = CurrentState;
    }

    protected override void DoCalcAndPlaceValue(double xCoord, ChartCandle candle, double interval, Boolean onCandle, Boolean FullRecalc)
    {
      // First candle: its high-low range becomes the first box, which counts as rising because the
      // NLB constructor sets Up.
      if (Boxes.Count == 0)
      {
        NLB box = new NLB(0);
        box.BoxStart = candle.candlenum;
        box.BoxEnd = candle.candlenum;
        box.BoxStartX = xCoord;
        box.BoxEndX = xCoord;
        box.BoxTop = candle.High;
        box.BoxBot = candle.Low;
        Boxes.Add(box);
        CurrentState.CurrentBox = box;

        Buff.CopyTo(PrevBuff);
        Buff.Add(box.BoxTop);
        Buff.Add(box.BoxBot);
      }
      else
      {
        NLB box;
        // The newest box was opened by this same candle, so the candle is being evaluated again.
        if (Boxes[Boxes.Count - 1].BoxStart == candle.candlenum)
        {
          // A lone first box is just resized to the candle's current range and the buffer is reset
          // to its snapshot.
          if (Boxes.Count == 1)
          {
            box = Boxes[Boxes.Count - 1];
            box.BoxTop = candle.High;
            box.BoxBot = candle.Low;
            Boxes[Boxes.Count - 1] = box;
            CurrentState.CurrentBox = box;
            PrevBuff.CopyTo(Buff);
            return;
          }
          else
          {
            // Otherwise the box is dropped and Buff rolled back, so the candle is tested again
            // against the box before it.
            Boxes.RemoveAt(Boxes.Count - 1);
            PrevBuff.CopyTo(Buff);
          }
        }
        box = Boxes[Boxes.Count - 1];
        double min, max;
        // max and min are the extremes over all tops and bottoms in Buff, that is, across the last
        // BreakSize boxes.
        Buff.GetHighLow(out max, out min);
        if (box.Up)
        {
          // Continuation: a close above a rising box's top opens a new rising box from that top up
          // to the close.
          if (candle.Close > box.BoxTop)
          {
            NLB newb = new NLB(0);
            newb.BoxStart = candle.candlenum;
            newb.BoxEnd = candle.candlenum;
            newb.BoxStartX = xCoord;
            newb.BoxEndX = xCoord;
            newb.BoxTop = candle.Close;
            newb.BoxBot = box.BoxTop;
            newb.Up = true;
            if (Boxes.Count > 0)
            {
              // NLB and State are structs, so this writes back the copy held in
              // CurrentState.CurrentBox; after RestoreState that is the saved value, which drops
              // any stretching of the last box made since SaveState.
              Boxes[Boxes.Count - 1] = CurrentState.CurrentBox;
            }
            Boxes.Add(newb);
            Buff.CopyTo(PrevBuff);
            Buff.Add(newb.BoxTop);
            Buff.Add(newb.BoxBot);
          }
          else if (candle.Close < min)
          {
            // Reversal: the close fell below every top and bottom of the last BreakSize boxes.
            // Example with BreakSize 3 and rising boxes 10–11, 11–12, 12–13: min is 10, so a close
            // of 12.5 only stretches the box, while 9.5 opens a falling box from 12 down to 9.5.
            NLB newb = new NLB(0);
            newb.BoxStart = candle.candlenum;
            newb.BoxEnd = candle.candlenum;
            newb.BoxStartX = xCoord;
            newb.BoxEndX = xCoord;
            newb.BoxTop = box.BoxBot;
            newb.BoxBot = candle.Close;
            newb.Up = false;
            if (Boxes.Count > 0)
            {
              Boxes[Boxes.Count - 1] = CurrentState.CurrentBox;
            }
            Boxes.Add(newb);
            Buff.CopyTo(PrevBuff);
            Buff.Add(newb.BoxTop);
            Buff.Add(newb.BoxBot);
          }
          else
          {
            // No new box: the current box is stretched to end at this candle.
            box.BoxEnd = candle.candlenum;
            box.BoxEndX = xCoord;
            Boxes[Boxes.Count - 1] = box;
          }
        }
        else
        {
          // Mirror for a falling box: a close below its bottom continues down, and a close above
          // max reverses upward starting from the box's top.
          if (candle.Close < box.BoxBot)
          {
            NLB newb = new NLB(0);
            newb.BoxStart = candle.candlenum;
            newb.BoxEnd = candle.candlenum;
            newb.BoxStartX = xCoord;
            newb.BoxEndX = xCoord;
            newb.BoxTop = box.BoxBot;
            newb.BoxBot = candle.Close;
            newb.Up = false;
            if (Boxes.Count > 0)
            {
              Boxes[Boxes.Count - 1] = CurrentState.CurrentBox;
            }
            Boxes.Add(newb);
            Buff.CopyTo(PrevBuff);
            Buff.Add(newb.BoxTop);
            Buff.Add(newb.BoxBot);
          }
          else if (candle.Close > max)
          {
            NLB newb = new NLB(0);
            newb.BoxStart = candle.candlenum;
            newb.BoxEnd = candle.candlenum;
            newb.BoxStartX = xCoord;
            newb.BoxEndX = xCoord;
            newb.BoxTop = candle.Close;
            newb.BoxBot = box.BoxTop;
            newb.Up = true;
            if (Boxes.Count > 0)
            {
              Boxes[Boxes.Count - 1] = CurrentState.CurrentBox;
            }
            Boxes.Add(newb);
            Buff.CopyTo(PrevBuff);
            Buff.Add(newb.BoxTop);
            Buff.Add(newb.BoxBot);
          }
          else
          {
            box.BoxEnd = candle.candlenum;
            box.BoxEndX = xCoord;
            Boxes[Boxes.Count - 1] = box;
          }
        }
        // Keeps the state copy in step with the newest box.
        CurrentState.CurrentBox = Boxes[Boxes.Count - 1];
      }
    }

    private Int32 FindNewFirstPoint(double xMin)
    {
      // Binary search by BoxStartX using a probe box; a miss yields the insertion index through
      // the complement, clamped to the last box. Returns -1 when Boxes is empty. Example: starts
      // 100, 200, 300 and xMin 250 give 2.
      Int32 i = Boxes.BinarySearch(new NLB(xMin), new BoxComparer());
      if (i < 0) i = ~i;
      if (!(i < Boxes.Count)) i = Boxes.Count - 1;
      return i;
    }

    public Color MakeColor(Int32 ID)
    {
      ParVal val = ParamValues[ID];
      // Scans always get black; otherwise the highlight color or the parameter's color for the
      // current color set.
      Color c = (IsForScan) ? Color.Black : (UseColorHighlight) ? SettingsSelectedColor : val.Values[0].Color.GetColor(Parent.ColorSetID);
      Double transp = val.Values[1].Double;
      // Values[1] is a percentage mapped to 0–255 before blending over the background; 45 gives
      // 45·255/100 = 114.75, rounded to 115.
      c = (IsForScan) ? Color.Black : Parent.ChartBackgroundColor.Overlay(c, Convert.ToInt32(transp * 255.0 / 100.0));
      return c;
    }

    public override void DrawLegendLines(Graphics3D g, Rectangle R)
    {
      Color cup = this.MakeColor(ID_BoxColorUp), cdn = this.MakeColor(ID_BoxColorDn);
      g.Brush.Color = cup;
      g.Pen.Color = cup;
      // Top-left quarter in the rising color, bottom-right quarter in the falling color.
      g.Rectangle(R.Left, R.Top, R.Left + (R.Width / 2), R.Top + (R.Height / 2));
      g.Brush.Color = cdn;
      g.Pen.Color = cdn;
      g.Rectangle(R.Left + (R.Width / 2), R.Top + (R.Height / 2), R.Right, R.Bottom);
    }

    public override TraceValue[] GetTraceValues(double XCoord, int AddIndex, Boolean ForPaintbar = false)
    {
      TraceValue[] values = new TraceValue[3];
      values[0].value = 0; values[1].value = 0; values[2].value = 0;
      Int32 Segment = FindNewFirstPoint(XCoord);
      // FindNewFirstPoint may return the box after XCoord; stepping back one tests the box that
      // starts at or before it. All three values stay 0 unless XCoord lies in [BoxStartX, BoxEndX)
      // of that box.
      if (Segment > 0 && Boxes[Segment].BoxStartX > XCoord) Segment--;
      if (Segment == -1) return values;
      if (!(Segment < Boxes.Count)) return values;
      if (XCoord < Boxes[Segment].BoxStartX || XCoord >= Boxes[Segment].BoxEndX) return values;
      Color c = (Boxes[Segment].Up) ? this.MakeColor(ID_BoxColorUp) : this.MakeColor(ID_BoxColorDn);
      values[0].value = Boxes[Segment].BoxTop;
      values[0].color = c;
      values[1].value = Boxes[Segment].BoxBot;
      values[1].color = c;
      // Third value is +1 for a rising box and -1 for a falling one.
      values[2].value = (Boxes[Segment].Up) ? 1 : -1;
      values[2].color = Color.Empty;
      return values;
    }


    public override void DrawCustomBeforeSeries(Graphics3D g, List<Series> series, Rectangle CRect, Boolean align)
    {
      DetectRects.Clear();
      DetectRectLayer = Layer.Background;
      Int32 i = 0, j = 0;
      try
      {
        // Nothing is drawn when either of these parameter flags is set.
        if (ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue) return;
        if (Boxes == null) return;
        if (Boxes.Count == 0) return;
        Double minX = XAxis.Minimum, maxX = XAxis.Maximum;
        // Starts one box before the one found, so a box that began left of the visible range but
        // reaches into it is still painted.
        i = Math.Max(FindNewFirstPoint(minX) - 1, 0);
        Int32 halfwidth = CandleWidth / 2;
        Brush bup = Paintbox.Brush(UseColorHighlightBarsAndShapes ? SettingsSelectedColor : MakeColor(ID_BoxColorUp));
        Brush bdn = Paintbox.Brush(UseColorHighlightBarsAndShapes ? SettingsSelectedColor : MakeColor(ID_BoxColorDn));
        for (j = i; j < Boxes.Count; j++)
        {
          // Boxes are ordered by start, so the first one past the right edge ends the loop.
          if (Boxes[j].BoxStartX > maxX) break;
          Brush b = (Boxes[j].Up) ? bup : bdn;
          // Each box is widened by half a candle on both sides so it covers the candles at its
          // ends.
          Int32 left = XAxis.CalcXPosValue(Boxes[j].BoxStartX) - halfwidth;
          // With ShouldInvert the price is negated before being mapped to pixels.
          Int32 top = YAxis.CalcYPosValue((ShouldInvert) ? (-Boxes[j].BoxTop) : (Boxes[j].BoxTop));
          Int32 right = XAxis.CalcXPosValue(Boxes[j].BoxEndX) + halfwidth;
          Int32 bot = YAxis.CalcYPosValue((ShouldInvert) ? (-Boxes[j].BoxBot) : (Boxes[j].BoxBot));
          if (Highlighted && Chart_IndSelectThickness)
          {
            left--;
            top--;
            right++;
            bot++;
          }
          g.FillRectangle(b, left, top, right - left, bot - top);
          // The hit rectangle is normalized so its height is positive whichever way the y axis
          // runs.
          DetectRects.Add(new Rectangle(left, Math.Min(top, bot), (right - left), Math.Abs(bot - top)));
        }
        g.Pen.Width = 1;
      }
      catch (Exception e)
      {
        // Drawing errors are logged instead of being thrown.
        MTErrorObj se = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log,
          string.Format(@"{0}", e.Message),
          null, e, @"NLB BOX Draw");
        MTError.AddError(se);
      }
    }

    public override void GetMinMaxY(List<Series> series, ref double min, ref double max, double xmin = -1, double xmax = -1)
    {
      // Boxes only widen the y range when this parameter is non-zero.
      if (ParamValues[100002].IntValue == 0) return;
      Int32 i = Math.Max(FindNewFirstPoint(xmin) - 1, 0);
      while (i >= 0 && i < Boxes.Count)
      {
        if (Boxes[i].BoxStartX > xmax) break;
        // A box counts if it overlaps the range from xmin to xmax.
        if (Boxes[i].BoxEndX > xmin)
        {
          min = Math.Min(min, Boxes[i].BoxBot);
          max = Math.Max(max, Boxes[i].BoxTop);
        }
        i++;
      }
    }

    public override void Recalculate(List<ChartCandle> candles, Int64 interval, List<Series> series, Boolean FullRecalc)
    {
      if (FullRecalc) ClearState();
      // The clip point is set one interval before the newest box's start; with interval 60 and a
      // start at 6000 it becomes 5940.
      if (Boxes.Count > 0) SetXClipPoint = Boxes[Boxes.Count - 1].BoxStartX - interval;

      base.BaseRecalculate(candles, interval, series, FullRecalc);

      // After recalculation, if a newer box began past a non-zero clip point, the clip point moves
      // to one interval before that box.
      if (Boxes.Count > 0)
        if (SetXClipPoint != 0 && Boxes[Boxes.Count - 1].BoxStartX > SetXClipPoint) SetXClipPoint = Boxes[Boxes.Count - 1].BoxStartX - interval;
    }

    /// <summary>
    /// BoxStart and BoxEnd are candle numbers, BoxStartX and BoxEndX x coordinates; every branch
    /// that builds a box puts the higher edge in BoxTop.
    /// </summary>
    private struct NLB
    {
      public Int32 BoxStart, BoxEnd;
      public double BoxStartX, BoxEndX;
      public double BoxTop, BoxBot;
      public Boolean Up;
      /// <summary>
      /// Also used as a search probe that carries only BoxStartX; Up defaults to true.
      /// </summary>
      public NLB(double xmin)
        : this()
      {
        BoxStartX = xmin;
        BoxStart = 0;
        BoxEnd = 0;
        BoxEndX = 0.0;
        BoxTop = 0.0;
        BoxBot = 0.0;
        Up = true;
      }
    };

    private class BoxComparer : IComparer<NLB>
    {
      public int Compare(NLB left, NLB right)
      {
        return left.BoxStartX.CompareTo(right.BoxStartX);
      }
    }

    /// <summary>
    /// Wraps the current box so SaveState and RestoreState copy it by value.
    /// </summary>
    private struct State
    {
      public NLB CurrentBox;
    }
  }
}

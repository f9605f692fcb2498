/*
 * Draws a trade-planning tool from three coordinates (entry, target and stop) as a profit band
 * between entry and target and a loss band between entry and stop. It can draw on a TeeChart
 * Graphics3D surface or on a GDI+ Graphics. Draw works out the shared horizontal span and the
 * three pixel heights, then paints the bands. On the GDI+ path it also turns those heights into
 * prices and fills three labelled boxes with quantity, profit/loss and reward/risk figures. While
 * drawing it stores handle positions in Anchors, label boxes in TextRect and, on the TeeChart
 * path, the outer bounds in Whole, which Detect reads back to hit-test the mouse.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using System.Linq;
using Steema.TeeChart.Drawing;

namespace PRIRONOR
{
  /// <summary>
  /// Draws a risk/reward tool from an entry, a target and a stop coordinate
  /// </summary>
  public class ChartDrawItem_RiskReward : ChartDrawItem
  {
    /// <summary>
    /// Handle positions written by Draw in Selected mode (and Drawing mode on the GDI+ path): 0–2
    /// are entry, target and stop at the left edge, 6–8 the same at the right edge, and 3–5 hold
    /// (-10,-10), so they are never drawn.
    /// </summary>
    private Point[] Anchors = new Point[9];
    /// <summary>
    /// Per-instance number taken from the static IDCounter in each constructor.
    /// </summary>
    public long UniqueID;
    /// <summary>
    /// Outer bounds of both bands with 5 px of slack above and below; set on the TeeChart path and
    /// tested last in Detect, where a hit returns 99.
    /// </summary>
    private Rectangle Whole;

    public double LastInternalRecalcHash = 0;

    /// <summary>
    /// Profit and loss areas read by the GDI+ border code; each is filled and crossed with an arrow
    /// only when its height is non-zero.
    /// </summary>
    public Rectangle ProfitR;
    public Rectangle LossR;

    /// <summary>
    /// Label boxes for entry, target and stop, in that order; Detect returns 5 for a point inside
    /// any of them.
    /// </summary>
    private Rectangle[] TextRect = new Rectangle[3];
    private Pen LinePen = null;
    private SolidBrush LineBrush = null;
    private SolidBrush FillBrush = null;
    
    /// <summary>
    /// Font for the label text, cached between draws; the TeeChart path rebuilds it when the chart
    /// font size changes.
    /// </summary>
    public Font SavedFont = null;

    /// <summary>
    /// Source for UniqueID; each constructor call advances it.
    /// </summary>
    private static long IDCounter = 1;

    /// <summary>
    /// The quantity the profit and loss figures are worked for: the chart's trade quantity, or 1 when
    /// the tool is on no chart.
    /// </summary>
    public double RRQty
    {
      // Quantities below 1, including zero, are raised to 1, which also keeps the percentage
      // figures in Draw, that divide by RRQty, from dividing by zero.
      get { return Parent == null || Parent.ribTradeQty == null ? 1 : Math.Max(1, (double)Parent.ribTradeQty.GetValue(1M)); }
    }

    /// <summary>
    /// Sets the defaults: three defining coordinates, a white solid 1 px line, a green profit fill,
    /// a red loss colour (held in TextColor) and 40% fill opacity.
    /// </summary>
    public ChartDrawItem_RiskReward()
    {
      DrawType = DrawType.RiskReward;
      RelevantCoords = 3;
      DefiningCoords = 3;
      LineColor = Color.White;
      LineStyle = DashStyle.Solid;
      LineWidth = 1;
      FillColor = Color.Green;
      TextColor = Color.Red;
      RotateAngle = 100;
      DoFill = 1;
      FillOpacity = 40;
      UniqueID = IDCounter++;
    }

    /// <summary>
    /// Builds the tool from a stored DrawItem. The chained constructor already takes one ID and
    /// this one takes another after CopyTo, so the final UniqueID comes from the counter whatever
    /// CopyTo sets, and the counter advances twice.
    /// </summary>
    public ChartDrawItem_RiskReward(DrawItem item) : this()
    {
      item.CopyTo(this);
      UniqueID = IDCounter++;
    }

    /// <summary>
    /// Acts only with three coordinates: puts CenterPoint at the triangle centre of the three pixel
    /// points and refreshes RotatedPixelCoord from PixelCoord through RotatePoint; the anchor
    /// argument is not used.
    /// </summary>
    public override void ResetPixelCoords(int anchor)
    {
      if (RelevantCoords == 3)
      {
        CalcCenter(PixelCoord[0].X, PixelCoord[0].Y, PixelCoord[1].X, PixelCoord[1].Y, PixelCoord[2].X, PixelCoord[2].Y, out double XX, out double YY);
        CenterPoint = new PointF((float)XX, (float)YY);
        for (int a = 0; a < RelevantCoords; a++)
          RotatedPixelCoord[a] = RotatePoint(PixelCoord[a]);
      }
    }

    // https://stackoverflow.com/questions/1984013/find-the-center-of-a-triangle
    public void CalcCenter(double AX, double AY, double BX, double BY, double CX, double CY, out double XX, out double YY)
    {
      // Each point is weighted by the length of the side opposite it, which gives the incircle
      // centre. Example: A=(0,0), B=(4,0), C=(0,3) gives a=5, b=3, c=4, sum 12, so
      // XX=(0+12+0)/12=1 and YY=(0+0+12)/12=1. If all three points coincide the sum is 0 and both
      // results are NaN.
      double a = Math.Sqrt((BX - CX) * (BX - CX) + (BY - CY) * (BY - CY));
      double b = Math.Sqrt((AX - CX) * (AX - CX) + (AY - CY) * (AY - CY));
      double c = Math.Sqrt((BX - AX) * (BX - AX) + (BY - AY) * (BY - AY));
      double pSum = a + b + c;
      XX = (a * AX + b * BX + c * CX) / pSum;
      YY = (a * AY + b * BY + c * CY) / pSum;

    }

    /// <summary>
    /// Empty override: this tool does no horizontal clipping of its pixel coordinates.
    /// </summary>
    public override void ClipPixels(int minX, int maxX)
    {
    }

    /// <summary>
    /// Gives the pixel Y lying percent (0–100) of the way from Y1 to Y2. On a linear axis this is
    /// plain interpolation: Y1=100, Y2=200 and percent=25 give 125.
    /// </summary>
    private int GetYCoord(bool Drawing, int Y1, int Y2, double YY1, double YY2, double percent)
    {
      if (!VAxis.Logarithmic)
      {
        return (Convert.ToInt32(Y1 + (Y2 - Y1) * percent / 100.0));
      }
      else
      {
        // On a logarithmic axis the step is taken in price space and converted back to pixels.
        // When not drawing, the given prices YY1 and YY2 are used; when drawing, they are replaced
        // by the prices at pixels Y1 and Y2.
        if (!Drawing)
        {
          return (VAxis.CalcPosValue(YY1 + (YY2 - YY1) * percent / 100.0));
        }
        else
        {
          YY1 = VAxis.CalcPosPoint(Y1);
          YY2 = VAxis.CalcPosPoint(Y2);
          return (VAxis.CalcPosValue(YY1 + (YY2 - YY1) * percent / 100.0));
        }
      }
    }

    /// <summary>
    /// Paints on a TeeChart Graphics3D or a GDI+ Graphics; any other object draws nothing. Both
    /// paths share the pixel setup in the try block and the colours computed after it.
    /// </summary>
    public override void Draw(object graphicsobject, Rectangle ClipRect, string ColorSetID, DrawMode mode)
    {
      Point[] p = new Point[3];
      int XL1, XL2, X1, Y1, X2, Y2, X3, Y3, x, y;
      bool IsBuyOrder = true;
      try
      {
        // PixelCoord 0, 1 and 2 are entry, target and stop. A failing conversion, such as from a
        // NaN or out-of-range pixel, is logged in the catch and the whole draw is skipped.
        X1 = Convert.ToInt32(PixelCoord[0].X);
        Y1 = Convert.ToInt32(PixelCoord[0].Y);
        X2 = Convert.ToInt32(PixelCoord[1].X);
        Y2 = Convert.ToInt32(PixelCoord[1].Y);
        X3 = Convert.ToInt32(PixelCoord[2].X);
        Y3 = Convert.ToInt32(PixelCoord[2].Y);

        // While only two points exist, the stop is mirrored through the entry: entry Y 100 and
        // target Y 60 give stop Y 140. The result is written back into PixelCoord[2] with the
        // entry's X.
        if (RelevantCoords == 2) // Based on 2 Coordinates we update the 3rd one
        {
          XL1 = Math.Min(X1, X2);
          XL2 = Math.Max(X1, X2);
          X3 = X2;
          Y3 = Y1 - (Y2 - Y1);
          PixelCoord[2].X = PixelCoord[0].X;
          PixelCoord[2].Y = Y3;

        }
        else
        {
          // XL1..XL2 is the horizontal span shared by both bands, the labels and the handles.
          XL1 = Math.Min(Math.Min(X1, X2), X3);
          XL2 = Math.Max(X3, Math.Max(X1, X2));
        }

        // Pixel Y grows downward, so a target drawn above the entry marks a buy; this flips the
        // arrow directions, the P/L sign and the handle cursors.
        IsBuyOrder = PixelCoord[0].Y > PixelCoord[1].Y;

        // y is the target's pixel Y and x is the stop's pixel Y; both are used as vertical
        // positions throughout.
        y = Convert.ToInt32(PixelCoord[1].Y);
        x = Convert.ToInt32(PixelCoord[2].Y);
      }
      catch (Exception ex)
      {
        MTErrorObj errobj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "should not be a big deal");
        MTError.AddError(errobj);
        return;
      }

      Color cLine = LineColor.GetColor(ColorSetID);
      Color cFill = FillColor.GetColor(ColorSetID);
      // Integer alpha from the opacity percent: the default 40 gives 255*40/100 = 102. The loss
      // colour is built from TextColor with the same alpha.
      cFill = Color.FromArgb(255 * FillOpacity / 100, cFill.R, cFill.G, cFill.B);
      Color cText = TextColor.GetColor(ColorSetID);
      Color cText2 = Color.FromArgb(255 * FillOpacity / 100, cText.R, cText.G, cText.B);

      if (graphicsobject is Graphics3D)
      {
        #region Draw Chart.Close

        Graphics3D graphics = graphicsobject as Graphics3D;
        #region Create Pens
        try
        {
          // The cached font follows the TeeChart font size and is rebuilt only when the size
          // differs.
          if (SavedFont == null || SavedFont.Size != graphics.Font.Size)
            SavedFont = new Font(graphics.Font.DrawingFont.FontFamily, (float)graphics.Font.Size);

          graphics.Pen.Width = LineWidth;
          graphics.Pen.Color = cLine;
          // A throwaway GDI+ pen lets MTUtil.SetLineStyle turn LineStyle into a DashStyle and dash
          // pattern, which are then copied onto the TeeChart pen.
          using (Pen LinePen = new Pen(Color.White))
          {
            MTUtil.SetLineStyle(LinePen, LineStyle);
            graphics.Pen.Style = LinePen.DashStyle;
            if (LinePen.DashStyle != DashStyle.Solid)
              graphics.Pen.DashPattern = LinePen.DashPattern;
          }
        }
        finally
        {
        }

        #endregion

        #region Main drawings
        // Only DoFill == 1 fills on this path; the GDI+ path fills for any non-zero DoFill.
        if (DoFill == 1)
        {
          // The user's line width is saved so the bands can be outlined at 1 px and the width
          // restored afterwards.
          int pw = graphics.Pen.Width;

          // Drawing the Profit -------------------------------------------------------------------
          graphics.Pen.Width = 1;
          graphics.Brush.Color = cFill;
          // TeeChart transparency runs opposite to opacity: 40% opacity becomes transparency 60.
          graphics.Brush.Transparency = 100 - FillOpacity;

          graphics.Pen.Color = cFill;

          // Profit band from the entry line to the target, taking whichever is higher on screen as
          // the top.
          graphics.Rectangle(new Rectangle(XL1, Math.Min(Y1,y), XL2 - XL1, Math.Abs(y - Y1)));

          // Drawing the Loss -------------------------------------------------------------------
          if (RelevantCoords == 3)
          {
            graphics.Brush.Color = cText2;
            graphics.Pen.Color = cText2;
            graphics.Brush.Transparency = 100 - FillOpacity;

            // Loss band from the entry line to the stop.
            graphics.Rectangle(new Rectangle(XL1, Math.Min(Y1,x), XL2 - XL1, Math.Abs(x - Y1)));
            graphics.Brush.Transparency = 0;

            // Redraw the line because of transparency and show fill
            graphics.Pen.Color = (Color)LineColor;
            graphics.Pen.Width = pw;
            graphics.Line(XL1, Y1, XL2, Y1);
          }
          graphics.Pen.Width = pw;
        }

        // Store Whole rect for detection logic (used in Detect below)
        int wholeY1 = Math.Min(y, Math.Min(Y1, x));
        // Spans the highest and lowest of entry, target and stop, widened by 5 px each way so
        // clicks right on a band edge still count.
        int wholeY2 = Math.Max(y, Math.Max(Y1, x));
        Whole = new Rectangle(XL1, wholeY1 - 5, XL2 - XL1, wholeY2 - wholeY1 + 10);

        if (mode == DrawMode.Selected)
        {
          graphics.Brush.Color = (Color)LineColor;
          graphics.Pen.Color = (Color)LineColor;
          graphics.Pen.Width = 1;
          // Positions are stored in Anchors for Detect and drawn only when X is non-negative,
          // which skips the (-10,-10) placeholders at 3–5.
          for (int a = 0; a < 9; a++)
          {
            const int radius4 = 4;
            // With two coordinates the loop stops at index 4, so the right-edge handles 6–8 are
            // neither drawn nor refreshed in Anchors.
            if (a == 4 && RelevantCoords == 2) break;
            Point pos;
            switch (a)
            {
              case 0: pos = new Point(XL1, Y1); break;
              case 1: pos = new Point(XL1, y); break;
              case 2: pos = new Point(XL1, x); break;
              case 6: pos = new Point(XL2, Y1); break;
              case 7: pos = new Point(XL2, y); break;
              case 8: pos = new Point(XL2, x); break;
              default: pos = new Point(-10, -10); break;
            }
            Anchors[a] = pos;
            if (pos.X >= 0)
              graphics.Rectangle(pos.X - radius4, pos.Y - radius4, pos.X + radius4, pos.Y + radius4);
          }
        }
        #endregion

        #endregion

      }
      else if (graphicsobject is Graphics)
      {
        #region Draw Chart

        // Created once from chartfontfamily and chartfontsize; unlike on the TeeChart path it is
        // not rebuilt when those change.
        if (SavedFont == null)
          SavedFont = new Font(chartfontfamily, chartfontsize);

        Graphics graphics = graphicsobject as Graphics;

        #region Create Pens
        // The brush for arrowheads and handles is cached and replaced only when the line colour
        // changes.
        if (LineBrush == null || LineBrush.Color != cLine)
          LineBrush = Paintbox.SolidBrush(cLine);
        #endregion

        #region Main drawings

        #region Draw the whole
        // Band fills are left out in TextOnly and Selected modes.
        if (mode != DrawMode.TextOnly && mode != DrawMode.Selected)
        {
          if (DoFill != 0)
          {
            using (SolidBrush sbr = new SolidBrush(cFill))
            {
              graphics.FillRectangle(sbr, XL1, Math.Min(Y1, y), XL2 - XL1, Math.Abs(y - Y1));
            }


            using (SolidBrush sbr = new SolidBrush(cText2))
            {
              graphics.FillRectangle(sbr, XL1, Math.Min(Y1, x), XL2 - XL1, Math.Abs(x - Y1));
            }
          }
        }
        #endregion

        #region Main border

        if (DoFill != 0)
        {
          // High-quality smoothing is switched on for the lines and arrows, and the previous mode
          // is restored afterwards.
          SmoothingMode oldSm = graphics.SmoothingMode;
          graphics.SmoothingMode = SmoothingMode.HighQuality;
          #region Main Line
          using (Pen LinePen = new Pen((Color)LineColor, (float)LineWidth))
          {
            MTUtil.SetLineStyle(LinePen, LineStyle);
            graphics.DrawLine(LinePen, XL1, Y1, XL2, Y1);

            #region Profit
            // The profit area gets a second fill and a corner-to-corner arrow pointing toward the
            // target: upward for a buy (bottom-left to top-right), downward for a sell.
            if (ProfitR.Height != 0)
            {
              using (SolidBrush sbr = new SolidBrush(cFill))
              {
                graphics.FillRectangle(sbr, ProfitR);
                int x1 = ProfitR.X;
                int y1 = IsBuyOrder ? ProfitR.Bottom : ProfitR.Top;
                int x2 = ProfitR.Right;
                int y2 = IsBuyOrder ? ProfitR.Top : ProfitR.Bottom;
                graphics.DrawLine(LinePen, (float)x1, (float)y1, (float)x2, (float)y2);
                // The arrowhead grows with the line width: width 1 gives size 6.
                Point[] arrowhead = MTUtil.GetArrowHead(x1, y1, x2, y2, 5 + LineWidth);
                graphics.FillPolygon(LineBrush, arrowhead);
              }
            }

            #endregion

            #region Loss
            // The loss arrow points the other way, toward the stop: downward for a buy, upward for
            // a sell.
            if (LossR.Height != 0)
            {
              using (SolidBrush sbr = new SolidBrush(cText2))
              {
                graphics.FillRectangle(sbr, LossR);

                int x1 = LossR.X;
                int y1 = IsBuyOrder ? LossR.Top : LossR.Bottom;
                int x2 = LossR.Right;
                int y2 = IsBuyOrder ? LossR.Bottom : LossR.Top;
                graphics.DrawLine(LinePen, (float)x1, (float)y1, (float)x2, (float)y2);
                Point[] arrowhead = MTUtil.GetArrowHead(x1, y1, x2, y2, 5 + LineWidth);
                graphics.FillPolygon(LineBrush, arrowhead);
              }
            }
            #endregion
          }
          graphics.SmoothingMode = oldSm;
          #endregion
        }
        #endregion

        #region Text
        // Labels and price markers use fully opaque versions of the profit and loss colours.
        cFill = Color.FromArgb(255, cFill.R, cFill.G, cFill.B);
        cText2 = Color.FromArgb(255, cText2.R, cText2.G, cText2.B);

        // With this flag bit set, the tick-adjusted entry, target and stop prices and their
        // colours are published through ValueToShow and ValueToShowColor. The entry gets the
        // profit colour when ChartLast is at or above it, otherwise the loss colour.
        if (((ulong)Flags & 0x0200000000) != 0)
        {
          // Convert from pixel to real values
          double ENP = Coords[0].Y != 0 ? Coords[0].Y : VAxis.CalcPosPoint(Y1);
          // As for ENP, a stored price of exactly 0 counts as unset and is replaced by the axis
          // price at that pixel.
          double TPP = Coords[1].Y != 0 ? Coords[1].Y : VAxis.CalcPosPoint(y);
          double SLP = Coords[2].Y != 0 ? Coords[2].Y : VAxis.CalcPosPoint(x);

          // Apply numeric value manipulation and adjustment
          ENP = Parent.GetAdjustedPrice(ENP, 0, Parent.PlacingOrderTickSize);
          TPP = Parent.GetAdjustedPrice(TPP, 0, Parent.PlacingOrderTickSize);
          SLP = Parent.GetAdjustedPrice(SLP, 0, Parent.PlacingOrderTickSize);

          double PLENP = RRQty * (ChartLast - ENP);
          HasValuesToShow = true;
          var valnenpcol = PLENP >= 0 ? cFill : cText2;
          if (ValueToShow == null)
            ValueToShow = new double[3];
          if (ValueToShowColor == null)
            ValueToShowColor = new Color[3];
          ValueToShow[0] = ENP;
          ValueToShowColor[0] = valnenpcol;
          ValueToShow[1] = TPP;
          ValueToShowColor[1] = cFill;
          ValueToShow[2] = SLP;
          ValueToShowColor[2] = cText2;
        }
        else
          HasValuesToShow = false;

        // Flag bit 16 hides the label boxes; their rectangles are still computed so Detect can hit
        // them.
        bool fulldraw = ((ulong)Flags & 16) == 0; // OFF ShowRRText

        // Upper box with info
        if (mode == DrawMode.Selected || mode == DrawMode.Drawing || mode == DrawMode.TextOnly)
        {
          // We need to use real prices (possibly adjusting the result)
          double price1 = Coords[0].Y != 0 ? Coords[0].Y : VAxis.CalcPosPoint(Y1);
          // A stored price of exactly 0 counts as unset, and the axis price at the pixel is used
          // instead.
          double price2 = Coords[1].Y != 0 ? Coords[1].Y : VAxis.CalcPosPoint(y);
          double price3 = Coords[2].Y != 0 ? Coords[2].Y : VAxis.CalcPosPoint(x);
          // Prices are snapped to the order tick size. Outside Drawing mode the snapped values are
          // saved back into Coords, so a finished tool keeps tick-aligned prices while one being
          // drawn follows the mouse.
          if (Parent != null)
          {
            price1 = Parent.GetAdjustedPrice(price1, 0, Parent.PlacingOrderTickSize);
            price2 = Parent.GetAdjustedPrice(price2, 0, Parent.PlacingOrderTickSize);
            price3 = Parent.GetAdjustedPrice(price3, 0, Parent.PlacingOrderTickSize);
            if (mode != DrawMode.Drawing)
            {
              Coords[0].Y = price1;
              Coords[1].Y = price2;
              Coords[2].Y = price3;
            }
          }
          // Open profit at the last chart price, negated for a sell: quantity 2, entry 100 and
          // last 103 give 6 for a buy and -6 for a sell.
          double PL = RRQty * (ChartLast - price1); // PnL
          if (!IsBuyOrder) PL = -PL;
          
          string s, s2 = null, s3 = null;
          // Reward/risk is target distance over stop distance, rounded to 2 places: entry 100,
          // target 110 and stop 95 give 10/5 = 2. A stop equal to the entry gives 0 instead of
          // dividing by zero.
          var RR = Math.Round(price3.AlmostEqualTo(price1) ? 0 : Math.Abs(price2 - price1) / Math.Abs(price3 - price1), 2);
          // Flag bit 4 picks the compact label form. The percentage is PL per unit over the entry
          // price: PL 6, quantity 2 and entry 100 give 6*100/2/100 = 3%.
          if (((ulong)Flags & 4) != 0)
            s = RRQty.NiceFormat() + "@" + MTUtil.GetPriceValueString(price1, ShowSatoshi, true, "") + " PL:" + Math.Round(PL).NiceFormat() + " (" + Math.Round(PL * 100 / RRQty / price1, 2).NiceFormat(null, false) + "%) R/R:" + Math.Round(RR, 2).NiceFormat(null, false);
          else
            s = "Entry: " + MTUtil.GetPriceValueString(price1, ShowSatoshi, true, "") + " Qty: " + RRQty.NiceFormat() + " PL: " + Math.Round(PL).NiceFormat() + " (" + Math.Round(PL * 100 / RRQty / price1, 2).NiceFormat(null, false) + "%) Ratio: " + Math.Round(RR, 2).NiceFormat(null, false);
          // Box size is the measured text plus 6 px on each side and 1 px in height.
          var tr1 = Rectangle.Round(new RectangleF(new PointF(0, 0), s.Measure(graphics, SavedFont)));
          tr1.Inflate(6, 0);
          tr1.Height++;
          SizeF sz1 = new SizeF(), sz2 = new SizeF();
          // When the one-line label is wider than the tool, it is split into two lines and the box
          // is sized to the wider line and two line heights.
          if (tr1.Width > XL2 - XL1)
          {
            if (((ulong)Flags & 4) != 0)
            {
              s2 = RRQty.NiceFormat() + "@" + MTUtil.GetPriceValueString(price1, ShowSatoshi, true, "");
              s3 = Math.Round(PL).NiceFormat() + " (" + Math.Round(PL * 100 / RRQty / price1, 2).NiceFormat(null, false) + "%) R/R:" + Math.Round(RR, 2).NiceFormat(null, false);
            }
            else
            {
              s2 = "Entry: " + MTUtil.GetPriceValueString(price1, ShowSatoshi, true, "") + " Qty: " + RRQty.NiceFormat(null, false);
              s3 = "PL: " + Math.Round(PL).NiceFormat() + " (" + Math.Round(PL * 100 / RRQty / price1, 2).NiceFormat(null, false) + "%) Ratio: " + Math.Round(RR, 2).NiceFormat(null, false);
            }
            sz1 = s2.Measure(graphics, SavedFont);
            sz2 = s3.Measure(graphics, SavedFont);
            var sz = new SizeF(Math.Max(sz1.Width, sz2.Width), sz1.Height * 2);
            tr1 = Rectangle.Round(new RectangleF(new PointF(0, 0), sz));
            tr1.Inflate(6, 0);
            tr1.Height++;
          }
          // The info box is centred horizontally on the span and vertically on the entry line.
          tr1.X = (XL1 + XL2) / 2 - tr1.Width / 2;
          tr1.Y = Y1 - tr1.Height / 2;

          TextRect[0] = tr1;
          Color cInfo;
          // The info box takes the profit colour while PL is zero or more, otherwise the loss
          // colour; text uses the contrast of that colour.
          if (PL >= 0) cInfo = cFill;
          else cInfo = cText2;

          if (fulldraw)
          {
            using (GraphicsPath path = ChartDrawItem_Text.RoundedRectangle(tr1, 8.0F, 0, ChartDrawItem_Text.Corners.All, ChartDrawItem_Text.Corners.None))
            using (Region clip = new Region(path))
            using (SolidBrush sbr = new SolidBrush(cInfo))
            using (Pen pen = new Pen((Color)LineColor))
            using (SolidBrush sbf = new SolidBrush(cInfo.GetContrastColor()))
            {
              graphics.FillRegion(sbr, clip);
              graphics.DrawPath(pen, path);
              // Two-line labels are centred in the box; a single line starts at the 6 px inset.
              if (!string.IsNullOrEmpty(s2))
              {
                graphics.DrawString(s2, SavedFont, sbf, tr1.Center().X - sz1.Width/2, tr1.Top);
                graphics.DrawString(s3, SavedFont, sbf, tr1.Center().X - sz2.Width/2, tr1.Top + sz1.Height);
              }
              else
              {
                graphics.DrawString(s, SavedFont, sbf, tr1.Left + 6, tr1.Top);
              }
            }
          }

          // Middle box with target info
          if (((ulong)Flags & 4) != 0)
            s = MTUtil.GetPriceValueString(price2, ShowSatoshi, true, "") + " (" + Math.Round(Math.Abs(price1 - price2) * 100 / price1, 2).NiceFormat(null, false) + "%) = " + Math.Round(Math.Abs(price1 - price2) * RRQty).NiceFormat();
          else
            s = "Target: " + MTUtil.GetPriceValueString(price2, ShowSatoshi, true, "") + " (" + Math.Round(Math.Abs(price1 - price2) * 100 / price1, 2).NiceFormat(null, false) + "%) Amt: " + Math.Round(Math.Abs(price1 - price2) * RRQty).NiceFormat();
          var tr2 = Rectangle.Round(new RectangleF(new PointF(0, 0), s.Measure(graphics, SavedFont)));
          tr2.Inflate(6, 0);
          tr2.Height++;
          tr2.X = (XL1 + XL2) / 2 - tr2.Width / 2;
          tr2.Y = y - tr2.Height / 2;
          // When boxes are shown, the target box moves half its height plus 4 px away from its own
          // price line: up when the target is above the entry, down otherwise.
          if (fulldraw) if (Y1 > y) tr2.Y -= tr2.Height / 2 + 4; else tr2.Y += tr2.Height / 2 + 4;
          TextRect[1] = tr2;

          if (fulldraw)
          {
            using (GraphicsPath path = ChartDrawItem_Text.RoundedRectangle(tr2, 8.0F, 0, ChartDrawItem_Text.Corners.All, ChartDrawItem_Text.Corners.None))
            using (Region clip = new Region(path))
            using (SolidBrush sbr = new SolidBrush(cFill))
            using (Pen pen = new Pen((Color)LineColor))
            using (SolidBrush sbf = new SolidBrush(cFill.GetContrastColor()))
            {
              graphics.FillRegion(sbr, clip);
              graphics.DrawPath(pen, path);
              graphics.DrawString(s, SavedFont, sbf, tr2.Left + 6, tr2.Top);
            }
          }

          // Lower box with stop info
          if (((ulong)Flags & 4) != 0)
            s = MTUtil.GetPriceValueString(price3, ShowSatoshi, true, "") + " (" + Math.Round(Math.Abs(price1 - price3) * 100 / price1, 2).NiceFormat(null, false) + "%) = " + Math.Round(Math.Abs(price1 - price3) * RRQty).NiceFormat();
          else
            s = "Stop: " + MTUtil.GetPriceValueString(price3, ShowSatoshi, true, "") + " (" + Math.Round(Math.Abs(price1 - price3) * 100 / price1, 2).NiceFormat(null, false) + "%) Amt: " + Math.Round(Math.Abs(price1 - price3) * RRQty).NiceFormat();
          var tr3 = Rectangle.Round(new RectangleF(new PointF(0, 0), s.Measure(graphics, SavedFont)));
          tr3.Inflate(6, 0);
          tr3.Height++;
          tr3.X = (XL1 + XL2) / 2 - tr3.Width / 2;
          tr3.Y = x - tr3.Height / 2;
          // The stop box moves the opposite way to the target box, so with the stop across the
          // entry from the target both boxes move away from the entry line.
          if (fulldraw) if (Y1 > y) tr3.Y += tr3.Height / 2 + 4; else tr3.Y -= tr3.Height / 2 + 4;
          TextRect[2] = tr3;

          if (fulldraw)
          {
            using (GraphicsPath path = ChartDrawItem_Text.RoundedRectangle(tr3, 8.0F, 0, ChartDrawItem_Text.Corners.All, ChartDrawItem_Text.Corners.None))
            using (Region clip = new Region(path))
            using (SolidBrush sbr = new SolidBrush(cText2))
            using (Pen pen = new Pen((Color)LineColor))
            using (SolidBrush sbf = new SolidBrush(cText2.GetContrastColor()))
            {
              graphics.FillRegion(sbr, clip);
              graphics.DrawPath(pen, path);
              graphics.DrawString(s, SavedFont, sbf, tr3.Left + 6, tr3.Top);
            }
          }

          // Simulate the box size for detection
          if (!fulldraw)
          {
            // Each box becomes a 10 px band centred on its label's vertical centre and spanning
            // the target and stop X positions, so hidden labels still leave a clickable strip.
            for (int a = 0; a < 3; a++)
            {
              int cy = TextRect[a].Center().Y;
              TextRect[a].Y = cy - 5;
              TextRect[a].Height = 10;
              TextRect[a].X = Math.Min(X2, X3);
              TextRect[a].Width = Math.Abs(X3 - X2);
            }
          }
        }
        #endregion

        #region Highlight

        // Handles are shown while selected or being drawn, as 7x7 squares filled with the line
        // colour and outlined in the background colour.
        if (mode == DrawMode.Selected || mode == DrawMode.Drawing)
        {
          using (Pen LinePen = new Pen(BackColor, LineWidth) { Color = BackColor, Width = 1, DashStyle = DashStyle.Solid })
          {
            for (int a = 0; a < 9; a++)
            {
              const int radius4 = 4;
              // With two coordinates the loop stops at index 4, so handles 6–8 keep their earlier
              // Anchors values.
              if (a == 4 && RelevantCoords == 2) break;
              Point pos;
              switch (a)
              {
                case 0: pos = new Point(XL1, Y1); break;
                case 1: pos = new Point(XL1, y); break;
                case 2: pos = new Point(XL1, x); break;
                case 6: pos = new Point(XL2, Y1); break;
                case 7: pos = new Point(XL2, y); break;
                case 8: pos = new Point(XL2, x); break;
                default: pos = new Point(-10, -10); break;
              }
              Anchors[a] = pos;
              if (pos.X >= 0)
              {
                graphics.FillRectangle(LineBrush, pos.X - radius4, pos.Y - radius4, (radius4 * 2) - 1, (radius4 * 2) - 1);
                graphics.DrawRectangle(LinePen, pos.X - radius4, pos.Y - radius4, (radius4 * 2) - 1, (radius4 * 2) - 1);
              }
            }
          }
        }
        #endregion

        #endregion

        #endregion

      }

    }

    /// <summary>
    /// The copy is built through the parameterless constructor, so it takes a new UniqueID before
    /// CopyTo fills in the drawing data.
    /// </summary>
    public override ChartDrawItem Copy()
    {
      ChartDrawItem_RiskReward copy = new ChartDrawItem_RiskReward();
      CopyTo(copy);
      return copy;
    }

    /// <summary>
    /// Hit test against the geometry stored by the last Draw. It returns a handle index 0–8 first,
    /// then 5 for any label box, then 99 inside Whole, otherwise -1 with the No cursor.
    /// </summary>
    public override int Detect(Rectangle ClipRect, int X, int Y, out Cursor cursor)
    {
      ClipRect.Inflate(100, 100);
      cursor = Cursors.No;
      bool IsBuyOrder = PixelCoord[0].Y > PixelCoord[1].Y;
      for (int a = 0; a < 9; a++)
      {
        // Tolerance is 6 px plus half the line width by integer division: width 1 gives 6, width 2
        // gives 7.
        if (Math.Abs(X - Anchors[a].X) <= (6 + LineWidth / 2))
          if (Math.Abs(Y - Anchors[a].Y) <= (6 + LineWidth / 2))
          {
            // Target and stop handles get diagonal resize cursors whose slant swaps between buy
            // and sell; entry handles and any other index get the plain arrow.
            if (IsBuyOrder)
              switch (a)
              {
                case 1: cursor = Cursors.SizeNWSE; break;
                case 2: cursor = Cursors.SizeNESW; break;
                case 7: cursor = Cursors.SizeNESW; break;
                case 8: cursor = Cursors.SizeNWSE; break;
                default: cursor = Cursors.Arrow; break;
              }
            else
              switch (a)
              {
                case 1: cursor = Cursors.SizeNESW; break;
                case 2: cursor = Cursors.SizeNWSE; break;
                case 7: cursor = Cursors.SizeNWSE; break;
                case 8: cursor = Cursors.SizeNESW; break;
                default: cursor = Cursors.Arrow; break;
              }
            return a;
          }
      }

      for (int a = 0; a < 3; a++)
      {
        if (TextRect[a].Contains(new Point(X, Y)))
        {
          cursor = Cursors.Hand;
          return 5;
        }
      }

      if (Whole.Contains(new Point(X, Y)))
      {
        // Moving or clicked
        return 99;
      }

      cursor = Cursors.No;
      return -1;

    }

  }
}

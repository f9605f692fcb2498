/*
 * Paints each cell of the DOM price ladder from the grid's OwnerDrawCell event, where every data
 * row stands for one price band that starts at PriceFromRow(row) and spans dblPriceInc. The column
 * name picks the renderer: the price column with day high/low, LULD and fill markers; the bid and
 * ask size columns with histograms; traded volume; open P&L; and the bid/ask order columns that
 * draw order pills. Book items are read under localDataLock, and position and order capsules under
 * locks on their VTR lists, so painting can overlap feed updates. While painting, the handler also
 * stores screen state in window fields: the visible top and bottom prices, marker and arrow
 * rectangles, the average position price and which orders are shown. Failures are logged rather
 * than thrown, and are ignored once the window is closed or disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;

using C1.Win.C1FlexGrid;

using RegWin;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public partial class DOMWindow : PRIRONOR.Trading.TradeWindowBase, IMessageFilter, ISharableObject
    {
        /// <summary>
        /// Runs for both the measuring pass and the painting pass. When measuring, it only adjusts
        /// header text. When painting, it does one of three things: leaves the cell to the grid,
        /// draws parts of the cell itself with e.DrawCell flags, or paints the whole cell and sets
        /// e.Handled.
        /// </summary>
        private void Grid_OwnerDrawCell(System.Object sender, OwnerDrawCellEventArgs e)
        {
            int i, j;
            double x;
            Rectangle rcOrig, rc;
            // Score is declared outside both try blocks so the inner catch can put the partly
            // built cell text into its log message.
            string Score = null;

            try
            {
                if ((scheme == null)) return; // security if called from within ctor (e.g.: DynamicHelp)

                // During auto-size measuring, a header cell whose column carries a
                // QuoteColumnManager is measured with its ShortestName, so the column is fitted to
                // the short header; every other measured cell keeps its own text.
                if (e.Measuring)
                {
                    if ((e.Row == 0) && (Grid.Cols[e.Col].UserData is QuoteColumnManager))
                    {
                        e.Text = (Grid.Cols[e.Col].UserData as QuoteColumnManager).MTCol.ShortestName;
                    }
                    e.DrawCell();
                    return;
                }

                // Exit for header rows
                if (e.Row == 0)
                {
                    e.DrawCell();
                    return;
                }

                i = e.Row;
                j = e.Col;
                int r = i - Grid.Rows.Fixed;
                Row row = Grid.Rows[i];
                // rcOrig keeps the untouched cell bounds for the off-screen arrows, while rc is
                // resized and moved by the bars and histograms below.
                rcOrig = e.Bounds;
                rc = e.Bounds;
                try // log only when (Measuring == false)
                {
                    {
                        // x is the lower edge of this row's price band. Throughout the handler, a
                        // price p belongs to the row when x*.999999 < p < (x+dblPriceInc)*.999999,
                        // so a price equal to the next row's start is not counted here. Example:
                        // x=10.00 and dblPriceInc=0.01 give 9.99999 < p < 10.00998999, so 10.00
                        // matches this row and 10.01 does not.
                        x = PriceFromRow(i);

                        switch (Grid.Cols[e.Col].Name)
                        {
                            case "PRICES":
                                // The visible price range is refreshed on every price cell paint;
                                // the off-screen position arrows below compare against it.
                                PriceAtTop = PriceFromRow(Grid.TopRow);
                                PriceAtBot = PriceFromRow(Grid.BottomRow);
                                bool isCurrentPrice = ((lastSymData.Last > x * .999999) && (lastSymData.Last < (x + dblPriceInc) * .999999));
                                double positionPrice = double.MinValue;
                                int positionQTY = 0;
                                // Only the first PosCapsule is read, under the list's lock, giving
                                // the paid price and the quantity. With an empty list,
                                // positionPrice stays double.MinValue and positionQTY stays 0.
                                lock (VTR.PosCapsuleList)
                                {
                                    if (VTR.PosCapsuleList.Count > 0)
                                    {
                                        PosCapsule posCap = VTR.PosCapsuleList[0];
                                        positionPrice = posCap.Position.Paid;
                                        positionQTY = Convert.ToInt32(posCap.Position.QTY);
                                    }
                                }

                                bool isPositionPrice = false;
                                // A zero quantity never marks a row as the position price, even
                                // when a capsule exists.
                                if (positionQTY != 0) isPositionPrice = (positionPrice > x * .999999) && (positionPrice < (x + dblPriceInc) * .999999);

                                // The position row wins over the last-traded row, which wins over
                                // a plain price row. The position label is "[QTY] price", for
                                // example "[200] " followed by the paid price in PosFormat.
                                if (isPositionPrice)
                                {
                                    Score = string.Format("[{0}] {1}", positionQTY, positionPrice.ToString(PosFormat, MiscUtil.AppCulture));
                                    e.Style = scheme.StyleCurrentPosPrice;
                                }
                                else if (isCurrentPrice)
                                {
                                    // With a positive last volume the label is "(volume) last".
                                    // Volumes below .00001 show as "(...)", because the volume
                                    // format keeps at most five decimals and would otherwise print
                                    // them as zero.
                                    if (lastSymData.LastVol > 0)
                                    {
                                        if (lastSymData.LastVol < .00001) Score = "(...) " + lastSymData.Last.ToString(PosFormat, MiscUtil.AppCulture);
                                        else Score = "(" + lastSymData.LastVol.ToString("#,###,###,##0.#####", MiscUtil.AppCulture) + ") " + lastSymData.Last.ToString(PosFormat, MiscUtil.AppCulture);
                                    }
                                    else
                                        Score = lastSymData.Last.ToString(PosFormat, MiscUtil.AppCulture) ?? "";
                                    e.Style = scheme.StyleCurrentPrice;

                                }
                                else
                                {
                                    // Rows holding neither the position nor the last price show
                                    // their own band price in PriceFormat.
                                    Score = x.ToString(PriceFormat, MiscUtil.AppCulture); ;
                                    e.Style = scheme.StyleGenPrice;
                                }
                                e.Text = Score;
                                // Only background and border are painted here. The marker bars
                                // below land on top of the background, and the text, drawn last
                                // with DrawCellFlags.Content, lands on top of the bars.
                                e.DrawCell(DrawCellFlags.Background | DrawCellFlags.Border);  // need to draw original border color

                                // draw DayHi,DayLo: mark before placement of CURRENT STYLES so they do not interfere
                                if ((lastSymData.High > x * .999999) && (lastSymData.High < (x + dblPriceInc) * .999999))
                                {
                                    // Day high is a 2-pixel bar along the cell's top edge in
                                    // DayHighColor.
                                    rc.Height = 2;
                                    e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.DayHighColor), rc);
                                }

                                // LULD high is a pair of 2-pixel bars, each a quarter of the
                                // width, at the left and right ends of the top edge. For a width
                                // of 100, they cover pixels 0–24 and 75–99. rc is restored
                                // afterwards so later steps see the full width again.
                                if ((luldSymData.LULDHigh > x * .999999) && (luldSymData.LULDHigh < (x + dblPriceInc) * .999999))
                                {
                                    rc.Height = 2;
                                    Rectangle savedrc = rc;
                                    rc.Width /= 4;
                                    e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.LULDColor), rc);
                                    rc.X = rc.Left + rc.Width * 3;
                                    e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.LULDColor), rc);
                                    rc = savedrc;
                                }

                                if ((lastSymData.Low > x * .999999) && (lastSymData.Low < (x + dblPriceInc) * .999999))
                                {
                                    // Background and border are painted again before the day low
                                    // bar. rc is then moved to the bottom two pixel rows, and it
                                    // keeps that Y for the LULD low bars that follow.
                                    e.DrawCell(DrawCellFlags.Background | DrawCellFlags.Border);  // need to draw original border color
                                    rc.Y = rc.Bottom - 2;
                                    rc.Height = 2;
                                    e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.DayLowColor), rc);
                                }

                                // LULD low uses the same quarter-width pair as LULD high, drawn at
                                // whatever Y rc holds at this point.
                                if ((luldSymData.LULDLow > x * .999999) && (luldSymData.LULDLow < (x + dblPriceInc) * .999999))
                                {
                                    rc.Height = 2;
                                    Rectangle savedrc = rc;
                                    rc.Width /= 4;
                                    e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.LULDColor), rc);
                                    rc.X = rc.Left + rc.Width * 3;
                                    e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.LULDColor), rc);
                                    rc = savedrc;
                                }

                                // The last-traded row gets a 4-pixel-wide strip at rc's left in
                                // the current-price back color, and the text is then drawn over
                                // it.
                                if (isCurrentPrice)
                                {
                                    rc.Width = 4;
                                    e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.StyleCurrentPrice.BackColor), rc);
                                }
                                e.DrawCell(DrawCellFlags.Content);

                                // With no fill image set, the case ends here, so the fill markers,
                                // the off-screen position arrows and the moving-order marker below
                                // are not drawn either.
                                if (FillImage == ChartFillImage.None) 
                                    break;

                                // ff tells whether buy fills, sell fills or both fall in this
                                // row's band. Buy markers go near the left edge in DayHighColor
                                // and sell markers near the right edge in DayLowColor.
                                FoundFill ff = FindFill(x, dblPriceInc, false, false);

                                if (FillImage == ChartFillImage.Circle)
                                {
                                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                                    // The radius is two thirds of the distance from Top to one
                                    // pixel above Center().Y, plus one, capped at 5. If Center().Y
                                    // is 10 below Top, then 9*2/3+1 = 7, which is capped to 5.
                                    int vmid = e.Bounds.Center().Y - 1, pixRadius;
                                    pixRadius = vmid - e.Bounds.Top; pixRadius = pixRadius * 2 / 3 + 1; pixRadius = Math.Min(pixRadius, 5);
                                    int hmid = e.Bounds.Left + pixRadius + 1;
                                    if (ff.GotBuy)
                                    {
                                        using (SolidBrush bb = new SolidBrush(scheme.DayHighColor))
                                        {
                                            e.Graphics.FillEllipse(bb, hmid - pixRadius, vmid - pixRadius, pixRadius * 2, pixRadius * 2);
                                        }
                                        // BuyRect records only the marker's horizontal span; its Y
                                        // is fixed at 0 and its height at 10.
                                        BuyRect = new Rectangle(hmid - pixRadius, 0, pixRadius * 2, 10);
                                    }

                                    // The sell marker sits on Center().Y, one pixel lower than the
                                    // buy marker, and two pixels in from the right edge.
                                    vmid = e.Bounds.Center().Y;
                                    hmid = e.Bounds.Right - pixRadius - 2;
                                    if (ff.GotSell)
                                    {
                                        using (SolidBrush bb = new SolidBrush(scheme.DayLowColor))
                                        {
                                            e.Graphics.FillEllipse(bb, hmid - pixRadius, vmid - pixRadius, pixRadius * 2, pixRadius * 2);
                                        }
                                        SellRect = new Rectangle(hmid - pixRadius, 0, pixRadius * 2, 10);
                                    }
                                    // Anti-aliasing is returned to Default so the drawing after
                                    // this uses the normal mode.
                                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                                }

                                // Diamond uses the same radius rule as the circle and draws a
                                // four-point polygon with its top, left, bottom and right vertices
                                // around the marker center.
                                if (FillImage == ChartFillImage.Diamond)
                                {
                                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                                    int ctrV = e.Bounds.Center().Y - 1, pixRadius;
                                    pixRadius = ctrV - e.Bounds.Top; pixRadius = pixRadius * 2 / 3 + 1; pixRadius = Math.Min(pixRadius, 5);
                                    int ctrH = e.Bounds.Left + pixRadius + 1;
                                    if (ff.GotBuy)
                                    {
                                        using (SolidBrush bb = new SolidBrush(scheme.DayHighColor))
                                        {
                                            Point[] apt = new Point[4] { new Point(ctrH, ctrV - pixRadius),
                                                                         new Point(ctrH - pixRadius, ctrV),
                                                                         new Point(ctrH, ctrV + pixRadius),
                                                                         new Point(ctrH + pixRadius, ctrV) };
                                            e.Graphics.FillPolygon(bb, apt);
                                        }
                                        BuyRect = new Rectangle(ctrH - pixRadius, 0, pixRadius * 2, 10);
                                    }
                                    // END OF BUY --- BEGIN OF SELL

                                    ctrV = e.Bounds.Center().Y;
                                    ctrH = e.Bounds.Right - pixRadius - 2;
                                    if (ff.GotSell)
                                    {
                                        using (SolidBrush bb = new SolidBrush(scheme.DayLowColor))
                                        {
                                            Point[] apt = new Point[4] { new Point(ctrH, ctrV - pixRadius),
                                                                         new Point(ctrH - pixRadius, ctrV),
                                                                         new Point(ctrH, ctrV + pixRadius),
                                                                         new Point(ctrH + pixRadius, ctrV) };
                                            e.Graphics.FillPolygon(bb, apt);
                                        }
                                        
                                        SellRect = new Rectangle(ctrH - pixRadius, 0, pixRadius * 2, 10);
                                    }
                                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                                }
                                else if (FillImage == ChartFillImage.Arrow)
                                {
                                    // BUY SIDE => GOES UP TO NEXT PRICE
                                    int ctrV = e.Bounds.Center().Y, pixRadius;
                                    // Arrow markers use half the distance from Top to center, plus
                                    // one, as the radius. A center 10 below Top gives 6, and a
                                    // single arrow is widened to 6*3/2 = 9.
                                    pixRadius = (ctrV - e.Bounds.Top)/2 + 1;
                                    int ctrH = e.Bounds.Left + pixRadius + 1;
                                    // Buy with both open and close fills draws two triangles whose
                                    // tips point at the center: a downward one above and an upward
                                    // one below, with a two-pixel gap between the tips. Close-only
                                    // draws one downward triangle, and open-only draws one upward
                                    // triangle.
                                    if (ff.BuyToOpen && ff.BuyToClose)
                                    {
                                        using (var br = new SolidBrush(scheme.DayHighColor))
                                        {
                                            e.Graphics.FillPolygon(br, new Point[3] { new Point(ctrH, ctrV - 1),
                                                                         new Point(ctrH - pixRadius, ctrV - pixRadius - 1),
                                                                         new Point(ctrH + pixRadius, ctrV - pixRadius - 1) });
                                        }
                                        using (var br = new SolidBrush(scheme.DayHighColor))
                                        {
                                            e.Graphics.FillPolygon(br, new Point[3] { new Point(ctrH, ctrV + 1),
                                                                         new Point(ctrH - pixRadius, ctrV + pixRadius + 1),
                                                                         new Point(ctrH + pixRadius, ctrV + pixRadius + 1) });
                                        }

                                        BuyRect = new Rectangle(ctrH - pixRadius, 0, pixRadius * 2, 10);
                                    }
                                    else if (ff.BuyToClose)
                                    {
                                        // The single triangle is widened by half and its center
                                        // line is moved down by half the new radius. With the apex
                                        // on that line and the base pixRadius above it, the
                                        // triangle spans ctrV ± r/2 of the original center.
                                        pixRadius = pixRadius * 3 / 2;
                                        ctrH = e.Bounds.Left + pixRadius + 1;
                                        using (var br = new SolidBrush(scheme.DayHighColor))
                                        {
                                            ctrV = ctrV + (pixRadius / 2);
                                            e.Graphics.FillPolygon(br, new Point[3] { new Point(ctrH, ctrV),
                                                                         new Point(ctrH - pixRadius, ctrV - pixRadius),
                                                                         new Point(ctrH + pixRadius, ctrV - pixRadius) });
                                        }
                                        BuyRect = new Rectangle(ctrH - pixRadius, 0, pixRadius * 2, 10);
                                    }
                                    else if (ff.BuyToOpen)
                                    {
                                        // For open-only fills the base lies on the shifted line
                                        // and the apex is pixRadius above it, giving an upward
                                        // triangle over the same vertical span.
                                        pixRadius = pixRadius * 3 / 2;
                                        ctrH = e.Bounds.Left + pixRadius + 1;
                                        using (var br = new SolidBrush(scheme.DayHighColor))
                                        {
                                            ctrV = ctrV + (pixRadius / 2);
                                            e.Graphics.FillPolygon(br, new Point[3] { new Point(ctrH, ctrV - pixRadius),
                                                                         new Point(ctrH - pixRadius, ctrV),
                                                                         new Point(ctrH + pixRadius, ctrV) });
                                        }
                                        BuyRect = new Rectangle(ctrH - pixRadius, 0, pixRadius * 2, 10);
                                    }


                                    // SELL SIDE NEEDS ONLY PRICES FROM THE CURRENT ONE AND DOWN
                                    ctrV = e.Bounds.Center().Y;
                                    // The sell side repeats the buy rules one pixel in from the
                                    // right edge. The radius and center are recomputed because the
                                    // buy branches may have widened or shifted them.
                                    pixRadius = (ctrV - e.Bounds.Top) / 2 + 1;
                                    ctrH = e.Bounds.Right - pixRadius - 1;
                                    if (ff.SellToOpen && ff.SellToClose)
                                    {
                                        using (SolidBrush bb = new SolidBrush(scheme.DayLowColor))
                                        {
                                            // ctrV is nudged up for the downward triangle and down
                                            // for the upward one, and restored after each. This
                                            // leaves a two-pixel gap between the tips, as on the
                                            // buy side.
                                            ctrV--;
                                            e.Graphics.FillPolygon(bb, new Point[3] { new Point(ctrH, ctrV),
                                                                         new Point(ctrH - pixRadius, ctrV - pixRadius),
                                                                         new Point(ctrH + pixRadius, ctrV - pixRadius) });
                                            ctrV++;
                                        }
                                        using (SolidBrush bb = new SolidBrush(scheme.DayLowColor))
                                        {
                                            ctrV++;
                                            e.Graphics.FillPolygon(bb, new Point[3] { new Point(ctrH, ctrV),
                                                                         new Point(ctrH - pixRadius, ctrV + pixRadius),
                                                                         new Point(ctrH + pixRadius, ctrV + pixRadius) });
                                            ctrV--; 
                                        }
                                        SellRect = new Rectangle(ctrH - pixRadius, 0, pixRadius * 2, 10);
                                    }
                                    else if (ff.SellToClose)
                                    {
                                        pixRadius = pixRadius * 3 / 2;
                                        ctrH = e.Bounds.Right - pixRadius - 1;
                                        using (SolidBrush bb = new SolidBrush(scheme.DayLowColor))
                                        {
                                            ctrV = ctrV + (pixRadius / 2);
                                            e.Graphics.FillPolygon(bb, new Point[3] { new Point(ctrH, ctrV),
                                                                         new Point(ctrH - pixRadius, ctrV - pixRadius),
                                                                         new Point(ctrH + pixRadius, ctrV - pixRadius) });
                                        }
                                        SellRect = new Rectangle(ctrH - pixRadius, 0, pixRadius * 2, 10);
                                    }
                                    else if (ff.SellToOpen)
                                    {
                                        pixRadius = pixRadius * 3 / 2;
                                        ctrH = e.Bounds.Right - pixRadius - 1;
                                        using (SolidBrush bb = new SolidBrush(scheme.DayLowColor))
                                        {
                                            ctrV = ctrV + (pixRadius / 2);
                                            e.Graphics.FillPolygon(bb, new Point[3] { new Point(ctrH, ctrV - pixRadius),
                                                                         new Point(ctrH - pixRadius, ctrV),
                                                                         new Point(ctrH + pixRadius, ctrV) });
                                        }
                                        SellRect = new Rectangle(ctrH - pixRadius, 0, pixRadius * 2, 10);
                                    }

                                }

                                // PositionAveragePrice is stored on every price cell paint; it is
                                // double.MinValue when there is no position capsule.
                                PositionAveragePrice = positionPrice;
                                // A position price above the top visible row's price draws an up
                                // arrow, and one below the bottom row's price draws a down arrow.
                                // The returned rectangle is kept in PriceUpArrow or PriceDnArrow.
                                if (positionPrice != double.MinValue)
                                {
                                    bool ArrUp = false, ArrDn = false;
                                    if (positionPrice > PriceAtTop) ArrUp = true;
                                    else if (positionPrice < PriceAtBot) ArrDn = true;

                                    if (ArrUp)
                                    {
                                        Rectangle rbtn = rcOrig;
                                        Rectangle rclip = rbtn;
                                        // The clip band is 15 pixels tall and starts one pixel
                                        // below the first row height, just under the header. The
                                        // down arrow's band starts one row height above the grid's
                                        // bottom edge, plus one.
                                        rclip.Y = Grid.RowHeight + 1;
                                        rclip.Height = 15;

                                        RectangleF place = DrawUpArrow(e.Graphics, rbtn, rclip, scheme.MoreArrow, 0);
                                        PriceUpArrow = place;
                                    }
                                    if (ArrDn)
                                    {
                                        Rectangle rbtn = rcOrig;
                                        Rectangle rclip = rbtn;
                                        rclip.Y = Grid.Height - Grid.RowHeight + 1;
                                        rclip.Height = 15;

                                        RectangleF place = DrawDownArrow(e.Graphics, rcOrig, rclip, scheme.MoreArrow, 0);
                                        PriceDnArrow = place;
                                    }
                                }

                                // When MovingCap is set and MovingCapPrice falls in this row, an
                                // 8-point arrow, 10 pixels long with its tip at the vertical
                                // middle, is drawn. It is green and points left from the left edge
                                // for the buy side, and red and points right from the right edge
                                // otherwise.
                                if ((MovingCap != null) && (IsPriceInCell(MovingCapPrice, x)))
                                {
                                    if (MovingCap.BuySide)
                                    {
                                        int xc = rcOrig.Left;
                                        int yc = rcOrig.Top + rcOrig.Height / 2;
                                        e.Graphics.FillPolygon(Brushes.Green, new Point[] {new Point(xc, yc), new Point(xc+6, yc-6), new Point(xc+6, yc-2),
                                        new Point(xc+10, yc-2), new Point(xc+10, yc+3), new Point(xc+6, yc+3), new Point(xc+6, yc+6), new Point(xc, yc)});
                                    }
                                    else
                                    {
                                        int xc = rcOrig.Right - 1;
                                        int yc = rcOrig.Top + rcOrig.Height / 2;
                                        e.Graphics.FillPolygon(Brushes.Red, new Point[] {new Point(xc, yc), new Point(xc-6, yc-6), new Point(xc-6, yc-2),
                                        new Point(xc-10, yc-2), new Point(xc-10, yc+3), new Point(xc-6, yc+3), new Point(xc-6, yc+6), new Point(xc, yc)});
                                    }
                                }
                                break;

                            case "BIDS":
                                // Bid rows priced above MaxBidPrice, with a 1.000001 tolerance,
                                // get empty text and the out-of-money style, and are left for the
                                // grid to draw.
                                if (x > MaxBidPrice * 1.000001)
                                {
                                    e.Text = ""; // for DrawCell
                                    e.Style = styleBidOutOfMoney;
                                    break;
                                }
                                Score = ""; double Size = 0; int got;
                                lock (localDataLock)
                                {
                                    // A linear scan finds the first BidItems entry in this row's
                                    // band. After the loop, got is that index, or BidItems.Length
                                    // when nothing matched, in which case Score stays empty. A
                                    // zero size shows as "-".
                                    for (got = 0; got < BidItems.Length; got++)
                                    {
                                        if ((BidItems[got].Price > x * .999999) && (BidItems[got].Price < (x + dblPriceInc) * .999999))
                                        {
                                            Size = BidItems[got].Size;
                                            if (Size == 0) Score = "-"; else Score = QuoteColumnManager.MTCDecimalFormat(Size,SizeFormat,IsCryptoCurrency);
                                            break;
                                        }
                                    }
                                }
                                e.Text = Score;
                                // Rows without a book entry use the empty-bid style and are
                                // painted by the grid. The entry at index 0 gets the bold style.
                                if (string.IsNullOrEmpty(Score)) e.Style = scheme.StyleEmptyBid;
                                else
                                {
                                    e.Style = (got == 0) ? scheme.StyleHasBidBold : scheme.StyleHasBid;
                                    // BID SIDE CAN HAVE HISTOGRAM
                                    if (MaxBid > 0)
                                    {
                                        // The bid histogram grows from the right edge. With a
                                        // width of 100, Size 50 and MaxBid 200, histSize is
                                        // 90*50/200 = 22.5, so the background covers (int)77.5+1 =
                                        // 78 pixels from the left and the bar covers the right 22.
                                        // rc.Width*9/10 is integer arithmetic, so when Size is at
                                        // most MaxBid the bar stays within 90% of the width.
                                        double histSize = rc.Width * 9 / 10 * Size / MaxBid;
                                        rc.X = e.Bounds.X;
                                        rc.Width = (int)(e.Bounds.Width - histSize) + 1;
                                        e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.BackColorBid), rc);
                                        rc.Width = (int)histSize;
                                        rc.X = e.Bounds.Right - rc.Width;
                                        e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.HistColorBid), rc);
                                    }
                                    else
                                        e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.BackColorBid), rc);
                                    // Content and border are drawn last, over the hand-painted
                                    // background and bar.
                                    e.DrawCell(DrawCellFlags.Content | DrawCellFlags.Border);
                                }
                                break;

                            case "ASKS":
                                // Ask rows priced below MinAskPrice, with a .999999 tolerance, are
                                // blanked with the out-of-money style in the same way as bids
                                // above the best bid.
                                if (x < (MinAskPrice * .999999))
                                {
                                    e.Text = ""; // for DrawCell
                                    e.Style = styleAskOutOfMoney;
                                    break;
                                }
                                // got and Size are reused from the bid case; the scan over
                                // AskItems follows the same rules.
                                Score = ""; Size = 0; got = 0;
                                lock (localDataLock)
                                {
                                    for (got = 0; got < AskItems.Length; got++)
                                    {
                                        if ((AskItems[got].Price > x * .999999) && (AskItems[got].Price < (x + dblPriceInc) * .999999))
                                        {
                                            Size = AskItems[got].Size;
                                            if (Size == 0) Score = "-"; else Score = QuoteColumnManager.MTCDecimalFormat(Size,SizeFormat,IsCryptoCurrency);
                                            break;
                                        }
                                    }
                                }
                                e.Text = Score;
                                if (string.IsNullOrEmpty(Score)) e.Style = scheme.StyleEmptyAsk;
                                else
                                {
                                    e.Style = (got == 0) ? scheme.StyleHasAskBold : scheme.StyleHasAsk;
                                    // ASK SIDE CAN HAVE HISTOGRAM
                                    if (MaxAsk > 0)
                                    {
                                        // The ask histogram grows from the left edge instead. With
                                        // the same numbers, the bar is (int)22.5+1 = 23 pixels and
                                        // the background starts at X+23 with a width of 77. When
                                        // MaxAsk is not positive, the full rc gets the ask
                                        // background.
                                        double histSize = rc.Width * 9 / 10 * Size / MaxAsk;
                                        rc.Width = (int)histSize + 1;
                                        e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.HistColorAsk), rc);
                                        rc.X = e.Bounds.X + rc.Width;
                                        rc.Width = (int)(e.Bounds.Width - histSize);
                                    }
                                    e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.BackColorAsk), rc);
                                    e.DrawCell(DrawCellFlags.Content | DrawCellFlags.Border);
                                }
                                break;

                            case "VOLUME":
                                Score = ""; Size = 0;
                                // The volume history's tick increment is set lazily from
                                // dblPriceInc on the first paint, followed by one FromRawToTick
                                // call. Later paints skip this while TickInc stays non-zero.
                                if (_domhist != null)
                                {
                                    if (_domhist.TickInc == 0)
                                    {
                                        _domhist.TickInc = dblPriceInc;
                                        _domhist.FromRawToTick(); // apply tick increment and get TickMinPrice/TickMaxPrice
                                    }

                                    // A zero volume leaves Score empty, so the cell gets only the
                                    // volume style and no bar.
                                    Size = _domhist.GetPriceVolume(x);
                                    if (Size != 0d)
                                        Score = string.Format(volumeFormatter, "{0:K#,##0.0}", Size);
                                }
                                e.Style = scheme.StyleVolume;
                                e.Text = Score;
                                if (!string.IsNullOrEmpty(Score))
                                {
                                    // Score can be non-empty only when _domhist was non-null, so
                                    // _domhist is set whenever this block runs. A zero MaxVolume
                                    // yields a zero-width bar. The bar grows from the right edge,
                                    // as in the bid column.
                                    double histSize = (_domhist.MaxVolume == 0d) ? 0 : rc.Width * 9 / 10 * Size / _domhist.MaxVolume;
                                    rc.Width = (int)histSize;
                                    rc.X = e.Bounds.X + e.Bounds.Width - rc.Width;
                                    e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.HistColorVol), rc);
                                    rc.X = e.Bounds.X;
                                    rc.Width = (int)(e.Bounds.Width - histSize);
                                    e.Graphics.FillRectangle(Paintbox.SolidBrush(scheme.BackColorVol), rc);
                                    e.DrawCell(DrawCellFlags.Content | DrawCellFlags.Border);
                                    
                                }
                                break;

                            case "OPENPL":
                                // Without a position capsule, nothing is set here and the cell
                                // keeps the grid's own text and style.
                                if ((VTR.PosCapsuleList != null) && (VTR.PosCapsuleList.Count > 0))
                                {
                                    double posentry = VTR.PosCapsuleList[0].Price;
                                    // mult is CostMultiplier times +1 for a short and -1 for a
                                    // long, so pl = mult*qty*(entry - x). A long entered at 10
                                    // with multiplier 100 and qty 5 shows 500 at x = 11, and the
                                    // same short shows -500. The format rounds to whole units.
                                    double mult = VTR.PosCapsuleList[0].Position.CostMultiplier * (VTR.PosCapsuleList[0].IsShort ? 1 : -1); // SHORT = 1
                                    double qty = GetQTYforPL(VTR.PosCapsuleList[0].IsShort);

                                    double pl = mult * qty * (posentry - x);
                                    string result = pl.ToString("###,###,###,##0", MiscUtil.AppCulture);

                                    e.Style = scheme.StyleVolume;
                                    e.Text = result;
                                }
                                break;



                            case "BIDORDERS":
                            case "ASKORDERS":
                                // Both order columns share this case; the visible top and bottom
                                // prices are refreshed first for the off-screen arrows.
                                int topRow = Grid.TopRow;
                                int botRow = Grid.BottomRow;
                                PriceAtTop = PriceFromRow(topRow);
                                PriceAtBot = PriceFromRow(botRow);

                                // to fix the issue of right-click on chart pills in DOM
                                if (FillImage != ChartFillImage.None)
                                {
                                    // A fill in this band paints the whole cell in the side's
                                    // color, with the fill quantity right-aligned two pixels from
                                    // the right edge in a contrasting color. A zero quantity
                                    // formats as an empty string under "###,###".
                                    FoundFill fillpos = FindFill(x, dblPriceInc, false, false);

                                    if (fillpos.GotBuy && (Grid.Cols[e.Col].Name == "BIDORDERS"))
                                    {
                                        string t1 = fillpos.BuyQty.ToString("###,###");
                                        using (SolidBrush br1 = new SolidBrush(scheme.DayHighColor))
                                        {
                                            using (SolidBrush br = new SolidBrush(scheme.DayHighColor.GetContrastColor()))
                                            {
                                                SizeF t1Size = t1.Measure(Font);
                                                e.Graphics.FillRectangle(br1, e.Bounds);
                                                e.Graphics.DrawString(t1, Grid.Font, br, e.Bounds.Right - t1Size.Width - 2, e.Bounds.Top + 1);
                                            }
                                        }
                                    }
                                    else if (fillpos.GotSell && (Grid.Cols[e.Col].Name == "ASKORDERS"))
                                    {
                                        string t1 = fillpos.SellQty.ToString("###,###");
                                        using (SolidBrush br1 = new SolidBrush(scheme.DayLowColor))
                                        {
                                            using (SolidBrush br = new SolidBrush(scheme.DayLowColor.GetContrastColor()))
                                            {
                                                SizeF t1Size = t1.Measure(Font);
                                                e.Graphics.FillRectangle(br1, e.Bounds);
                                                e.Graphics.DrawString(t1, Grid.Font, br, e.Bounds.Right - t1Size.Width - 2, e.Bounds.Top + 1);
                                            }
                                        }
                                    }
                                }

                                // The sort, the scan and the drawing all run under the
                                // TradeCapsuleList lock, so the list cannot change between them.
                                lock (VTR.TradeCapsuleList)
                                {
                                    VTR.SortTradeCapsuleList(false);  // sorts trade capsule list .. needed for drawing stack highest to lowest

                                    bool gotUpArrow = false;
                                    bool gotDnArrow = false;
                                    bool gotOrders = false;
                                    bool isBidRow = (Grid.Cols[e.Col].Name == "BIDORDERS");
                                    List<TradeCapsule> stacked = null;
                                    TradeCapsule Cap = null; 
                                    gotDnArrow = false;
                                    gotUpArrow = false;

                                    // _BIDORDERS vs _ASKORDERS uses the same code => based on order/position
                                    foreach (TradeCapsule cap in VTR.TradeCapsuleList)
                                    {
                                        CalcPositionPrice(VTR.TradeCapsuleList, cap);
                                        // The bid column takes Buy, Cover and Position actions,
                                        // and the ask column takes Sell, Short and Position, so a
                                        // Position capsule matches on both. Any shared flag counts
                                        // as a match.
                                        OrderAction oa = (OrderAction)(isBidRow ? (OrderAction.Buy | OrderAction.Cover | OrderAction.Position) : (OrderAction.Sell | OrderAction.Short | OrderAction.Position));
                                        if ((cap.Action & oa) > 0)
                                        {
                                            // Cap and stacked are exclusive. The first match goes
                                            // to Cap; the second moves Cap into a new stacked list
                                            // along with itself and clears Cap; later matches are
                                            // appended. Once created, stacked therefore holds at
                                            // least two capsules.
                                            if (IsPriceInCell(cap.PositionPrice, x))
                                            {
                                                if ((Cap == null) && (stacked == null))
                                                    Cap = cap;
                                                else
                                                {
                                                    if (Cap != null)
                                                    {
                                                        stacked = new List<TradeCapsule>();
                                                        stacked.Add(Cap);
                                                    }
                                                    stacked.Add(cap);
                                                    Cap = null;
                                                }
                                            }

                                            // Every capsule of this side feeds the off-screen
                                            // flags, whether or not it is in this cell. A price
                                            // above the top visible price sets the up arrow, and a
                                            // non-zero price below the bottom visible price sets
                                            // the down arrow.
                                            if (cap.PositionPrice > PriceAtTop) { gotUpArrow = true; }
                                            else if ((cap.PositionPrice != 0) && (cap.PositionPrice < PriceAtBot)) gotDnArrow = true;
                                        }
                                    }

                                    if ((Cap != null) || (stacked != null))
                                    {
                                        if (stacked == null)
                                        {
                                            // A single capsule is drawn with a stack count of 1,
                                            // unless it is StickyCap and this cell's top differs
                                            // from StickyCapOldRPill.Top. Either way it is marked
                                            // as top in the DOM and its price key is removed from
                                            // ShownOrders.
                                            if ((Cap != StickyCap) || (e.Bounds.Top == StickyCapOldRPill.Top)) // don't redraw
                                            {
                                                DrawOrder(isBidRow, e.Graphics, e.Bounds, Cap, decimal.Zero, 0, 1, false, false);
                                                // An errored capsule gets its tooltip only once: the
                                                // returned ID is stored, and a non-zero
                                                // InfoHintShownID blocks repeats.
                                                if (Cap.IsErrored && (Cap.InfoHintShownID == 0)) Cap.InfoHintShownID = DOMTooltipShow(Cap, true);
                                            }
                                            Cap.TopInDOM = true;
                                            Cap.MaxOTypeX = 0;
                                            // ShownOrders keys are the price for bids and the
                                            // negated price for asks, so one price on both sides
                                            // gives two distinct keys. GetShownCap receives keys
                                            // built the same way for stacks.
                                            ShownOrders.Remove(isBidRow ? (decimal)x : -(decimal)x);
                                            gotOrders = true;
                                        }
                                        else if (stacked.Count> 1)
                                        {
                                            // do not redraw batches of stacked orders (after mouse moves)
                                            TradeCapsule topCapsule = GetShownCap(isBidRow ? (decimal)x : -(decimal)x, stacked);
                                            // If the grid already put text into this cell, the
                                            // handler returns here, skipping the stacked drawing,
                                            // e.Handled and the arrows below.
                                            if (!string.IsNullOrEmpty(e.Text))  // not fresh => no need to combine buffer
                                                return;

                                            if ((topCapsule != StickyCap) || (e.Bounds.Top == StickyCapOldRPill.Top)) // don't redraw
                                            {
                                                // The stack is drawn through its shown capsule, with
                                                // that capsule's DOMQty and the number of stacked
                                                // capsules.
                                                DrawOrder(isBidRow, e.Graphics, e.Bounds, topCapsule, decimal.Zero, topCapsule.DOMQty, stacked.Count, false, false);
                                                if (topCapsule.IsErrored && (topCapsule.InfoHintShownID == 0)) topCapsule.InfoHintShownID = DOMTooltipShow(topCapsule, true);
                                            }
                                            gotOrders = true;
                                        }
                                    }

                                    // When no order was drawn, the grid paints the whole cell from
                                    // its style and text.
                                    if (!gotOrders)
                                        e.DrawCell(DrawCellFlags.All);
                                    else
                                        e.Handled = true; // the order drawn is the cell: the grid paints nothing over it

                                    if (gotUpArrow)
                                    {
                                        Rectangle rbtn = rcOrig;
                                        Rectangle rclip = rbtn;
                                        // The order columns use the same clip bands as the price
                                        // column. The returned rectangles are stored per column in
                                        // BidUpArrow/AskUpArrow and BidDnArrow/AskDnArrow.
                                        rclip.Y = Grid.RowHeight + 1;
                                        rclip.Height = 15;

                                        RectangleF place = DrawUpArrow(e.Graphics, rbtn, rclip, scheme.MoreArrow, 1);
                                        if (isBidRow) BidUpArrow = place;
                                        else AskUpArrow = place;
                                    }

                                    if (gotDnArrow)
                                    {
                                        Rectangle rbtn = rcOrig;
                                        Rectangle rclip = rbtn;
                                        rclip.Y = Grid.Height - Grid.RowHeight + 1;
                                        rclip.Height = 15;

                                        RectangleF place = DrawDownArrow(e.Graphics, rbtn, rclip, scheme.MoreArrow, 1);
                                        if (isBidRow) BidDnArrow = place;
                                        else AskDnArrow = place;
                                    }
                                }
                                break;

                            default:
                                // Any other column is painted completely with its normal style and
                                // text.
                                e.DrawCell(DrawCellFlags.All);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Painting errors are logged at high severity with the cell bounds, the
                    // working rectangle and the cell text, except when the window is already
                    // closed or disposed.
                    if (IsClosed || IsDisposed) return; MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log,
                        "DOMWindow.Grid_OwnerDrawCell e.Bounds="+e.Bounds+" rc="+rc+" S="+Score + " ERROR: " + ex.Message, null, ex, "DOMUpdate");
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-cell block, including any thrown by the inner error
                // logging, are logged at low severity, again only while the window is open and not
                // disposed.
                if (IsClosed || IsDisposed) return; MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
            }
        }
    }
}

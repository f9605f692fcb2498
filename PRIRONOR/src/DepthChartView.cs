/*
 * Draws an order-book depth chart into a PictureBox: cumulative bid and ask sizes appear as filled
 * staircase curves against price, in one of four orientations, with price and size axes, a
 * mid-price label with zoom buttons, and a mouse-following trace box. RefreshData reads the bid
 * and ask levels from L2Rec, works out the visible price range and calls Paint. Paint renders the
 * static picture into Bmp on top of a cached BackBmp and fills PixVal, a per-pixel table of
 * cumulative size and value along the price axis. Main_Paint copies Bmp to the screen and overlays
 * the trace boxes from PixVal at the mouse position, so it depends on ChartR, PixVal, TopBidPix,
 * BotAskPix and the mid-price fields that the last Paint left behind. Mouse, wheel and menu
 * handlers change PercentWide or ShowFlags and then call RefreshData, Paint or Invalidate.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.RScriptBase;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// Owns one PictureBox and keeps all drawing state in fields, so its methods must run on the
    /// thread that owns that control. Paint is the producer of the cached geometry, and Main_Paint
    /// and the mouse handlers are its consumers.
    /// </summary>
    internal class DepthChartView
    {

        /// <summary>
        /// Maps a price linearly onto the price axis inside ChartR. The axis is horizontal for
        /// Standard and UpsideDown and vertical, rising from the bottom, for the two rotated modes.
        /// For example, with ChartR.Left 0, width 400 and a range of 90 to 110, price 100 maps to
        /// 200. A rotated chart with Bottom 300 and Height 300 maps the same price to 150.
        /// </summary>
        public float PriceToPixel(double price)
        {
            switch (Orientation)
            {
                case DepthChartOrientationType.Standard:
                case DepthChartOrientationType.UpsideDown:
                    // (MaxPrice - MinPrice) must not be zero. RefreshData and the fixed
                    // PriceMin/PriceMax setting are what keep it positive.
                    return (float)(ChartR.Left + (price - MinPrice) * ChartR.Width / (MaxPrice - MinPrice));
                case DepthChartOrientationType.Right90:
                case DepthChartOrientationType.Left90:
                    return (float)(ChartR.Bottom - (price - MinPrice) * ChartR.Height / (MaxPrice - MinPrice));
            }
            // Reached only for an orientation value outside the four handled cases.
            return 0;
        }
        /// <summary>
        /// Inverse of PriceToPixel for the same orientation, used by the trace box to turn the
        /// hovered pixel back into a price. Because the result passes through a float cast, the
        /// returned double carries only single precision.
        /// </summary>
        public double PixelToPrice(float X)
        {
            switch (Orientation)
            {
                case DepthChartOrientationType.Standard:
                case DepthChartOrientationType.UpsideDown:
                    return (float)(MinPrice + (X - ChartR.Left) * (MaxPrice - MinPrice) / ChartR.Width);
                case DepthChartOrientationType.Right90:
                case DepthChartOrientationType.Left90:
                    return (float)(MinPrice + (ChartR.Bottom - X) * (MaxPrice - MinPrice) / ChartR.Height);
            }
            return 0;
        }
        
        /// <summary>
        /// Backing field for Orientation. It is public, so writing it directly skips the repaint
        /// that the property setter performs.
        /// </summary>
        public DepthChartOrientationType _orientation = DepthChartOrientationType.Standard;
        /// <summary>
        /// Setting the orientation repaints at once, because ChartR, PixVal and every coordinate
        /// depend on which axis carries price.
        /// </summary>
        public DepthChartOrientationType Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                _orientation = value;
                Paint();
            }
        }
        private bool _showMidPrice = true;
        /// <summary>
        /// Turns the mid-price line, label and zoom buttons on or off. Paint also sets BotMidPrice
        /// from this, and the trace box uses that value for its vertical placement.
        /// </summary>
        public bool ShowMidPrice
        {
            get
            {
                return _showMidPrice;
            }
            set
            {
                _showMidPrice = value;
                Paint();
            }
        }
        /// <summary>
        /// Widest mid-price label drawn so far, in pixels. It only grows, so the zoom circles on
        /// either side keep still as the digits change. FontSizeChange resets it to zero.
        /// </summary>
        int MidPriceWidth = 0;

        private MTManagedWindow Parent;
        public PictureBox Main;

        /// <summary>
        /// Order-book record the chart draws. RefreshData can replace it, and Symbol reads its
        /// symbol.
        /// </summary>
        public L2FullRecord L2Rec;
        /// <summary>
        /// Half-width of the automatic price range as a percentage of the mid point: 10 means mid ±
        /// 10%. Zooming divides or multiplies it by 1.1, and Paint raises it back to 0.1 whenever
        /// it falls to 0.1 or below.
        /// </summary>
        public double PercentWide = 10;
        /// <summary>
        /// When both are zero the chart chooses its range automatically from PercentWide. Any other
        /// pair fixes the visible range to PriceMin..PriceMax, and the mouse wheel is then ignored.
        /// </summary>
        public double PriceMin = 0, PriceMax = 0;
        /// <summary>
        /// Symbol seen by the last RefreshData. A change triggers a new currency parse and forces a
        /// rebuild of the background bitmap, whose watermark shows the symbol.
        /// </summary>
        private string OldSymbol;
        /// <summary>
        /// Set by RefreshData when the symbol changes and cleared by Paint once BackBmp has been
        /// redrawn.
        /// </summary>
        private bool ClearBackBMP;
        /// <summary>
        /// Short label for the value currency, shown in the trace box's total-value row. A null
        /// value also stops Main_Paint from drawing until RefreshData has run once.
        /// </summary>
        private string BaseCurrency;
        private string Currency;
        private ColorScheme _colorscheme;
        private ChartColorSet _chartcolors;
        /// <summary>
        /// Recomputed on every Paint. ChartR is the client area minus the band reserved for price
        /// labels, and all coordinate mapping uses it.
        /// </summary>
        private Rectangle FullR;
        private Rectangle ChartR;
        /// <summary>
        /// Trace box drawn in each of the up to two passes during the previous Main_Paint. It is
        /// read back so a box that already fits is not moved again.
        /// </summary>
        private Rectangle[] PrevBox = new Rectangle[2];
        /// <summary>
        /// Mouse X position for tracing. Int32.MinValue means no trace should be drawn.
        /// </summary>
        private int TraceMouseX = Int32.MinValue;
        private Rectangle TraceBoxRect;
        /// <summary>
        /// TraceBoxRect widened by 4 pixels toward the gear side, so a click in that strip also
        /// opens the tracing menu.
        /// </summary>
        private Rectangle TraceBoxRectDetect;
        private Rectangle GearRect;
        private Rectangle ZoomOutRect;
        private Rectangle ZoomInRect;
        /// <summary>
        /// Bmp holds the fully rendered static chart. BackBmp caches the background fill and
        /// watermark, and is rebuilt only when its size, the colours or the symbol change.
        /// </summary>
        private Bitmap Bmp;
        private Bitmap BackBmp;
        /// <summary>
        /// Visible price range used by every coordinate mapping. RefreshData sets it, and it falls
        /// back to 0..100 when the book is empty.
        /// </summary>
        public double MinPrice, MaxPrice;
        /// <summary>
        /// Average of the first non-zero best bid and best ask, taken in RefreshData to centre the
        /// automatic range.
        /// </summary>
        private double MidPoint;
        private L2Element[] Bids, Asks;
        /// <summary>
        /// Whether the mouse is currently over the zoom-in or zoom-out circle. Paint uses these to
        /// draw the hovered button with a stronger pen.
        /// </summary>
        private bool InZoomIn = false;
        private bool InZoomOut = false;
        /// <summary>
        /// Widest useful percentage, computed by RefreshData when the whole book fits inside the
        /// range. ZoomIn first clamps PercentWide down to it, so zooming in begins from the range
        /// actually shown.
        /// </summary>
        double PWide = 9999D;

        /// <summary>
        /// A resize rebuilds both bitmaps and ChartR at the new client size.
        /// </summary>
        private void Main_Resize(object sender, EventArgs e)
        {
            Paint();
        }

        /// <summary>
        /// Click targets come from the last Paint (zoom circles) and the last Main_Paint (gear and
        /// trace box). Each zoom click is a single step of 1.1×.
        /// </summary>
        private void Main_MouseClick(object sender, MouseEventArgs e)
        {
            if (ZoomInRect.Contains(e.Location))
            {
                ZoomIn(1);
            }
            else if (ZoomOutRect.Contains(e.Location))
            {
                ZoomOut(1);
            }
            else if (GearRect.Contains(e.Location) || TraceBoxRectDetect.Contains(e.Location))
            {
                // Opens the menu just below the gear's left edge, in PictureBox client
                // coordinates.
                TracingMenu.Show(Main, new Point(GearRect.Left, GearRect.Bottom));
            }
        }

        /// <summary>
        /// While the tracing menu is open the trace box stays put, so the gear keeps its place
        /// under the menu. Otherwise the trace is cleared and the grow-only box width is reset.
        /// </summary>
        private void Main_MouseLeave(object sender, EventArgs e)
        {
            if (!TraceMenuUp)
            {
                TraceMouseX = Int32.MinValue;
                MaxBoxWidth = 0;
            }
            Main.Invalidate();
        }

        /// <summary>
        /// Widest trace box seen since the mouse entered. The box only grows, so it does not change
        /// width as values change under the cursor.
        /// </summary>
        int MaxBoxWidth = 0;
        /// <summary>
        /// One entry per pixel along the price axis, filled by Paint, with cumulative size and
        /// value for the side at that pixel. It is null when the book is empty.
        /// </summary>
        PixelValue[] PixVal = null;
        /// <summary>
        /// A full Paint happens only when the hover state of a zoom button changes. Otherwise the
        /// cheap overlay repaint in Main_Paint is enough to move the trace.
        /// </summary>
        private void Main_MouseMove(object sender, MouseEventArgs e)
        {
            TraceMouseX = e.X;
            if(InZoomIn != ZoomInRect.Contains(e.Location) || InZoomOut != ZoomOutRect.Contains(e.Location))
            {
                InZoomIn = ZoomInRect.Contains(e.Location);
                InZoomOut = ZoomOutRect.Contains(e.Location);
                Paint();
            }
            Main.Invalidate();
        }

        /// <summary>
        /// Each step divides PercentWide by 1.1 while it is above 0.1. For example, 10 with num 2
        /// gives 10/1.1/1.1 ≈ 8.26, and 0.105 steps once to about 0.0955, which Paint then raises
        /// back to 0.1.
        /// </summary>
        public void ZoomIn(int num)
        {
            for(int a = 0; a < num; a++)
                if(PercentWide > PWide) PercentWide = PWide;
            for (int a=0; a<num; a++) if (PercentWide > 0.1) PercentWide /= 1.1;
            RefreshData();
        }
        /// <summary>
        /// Each step multiplies by 1.1 while PercentWide is below 90, so the result can slightly
        /// exceed 90: 85 becomes 93.5.
        /// </summary>
        public void ZoomOut(int num)
        {
            for (int a = 0; a < num; a++) if (PercentWide < 90) PercentWide *= 1.1;
            RefreshData();
        }

        /// <summary>
        /// Converts wheel movement into zoom steps. With the usual scroll delta of 120, an e.Delta
        /// of 240 gives two ZoomIn steps. A partial notch rounds through Convert.ToInt32 and can
        /// yield zero steps, which still refreshes the data.
        /// </summary>
        private void Main_MouseWheel(object sender, MouseEventArgs e)
        {
            // A fixed PriceMin/PriceMax range is not zoomable.
            if (PriceMin + PriceMax != 0) return;
            double Delta = (double)e.Delta/(double)SystemInformation.MouseWheelScrollDelta;
            int Count = Math.Abs( Convert.ToInt32(Delta) );
            if (e.Delta>0)
            {                
                ZoomIn(Count);
            }
            else
            {
                ZoomOut(Count);
            }

            Paint();
        }
        private Font LabelFont = new Font("Arial", 8);
        private Font LargeFont = new Font("Arial", 13, FontStyle.Bold);
        private Font TinyFont = new Font("Arial", 7);
        /// <summary>
        /// Picks a number format whose decimal places grow as the value shrinks: 1500 gets up to 4
        /// decimals and 0.5 up to 8. Callers that pass Size*10 shift these thresholds, so a size of
        /// 150 is formatted like 1500 with 4 decimals.
        /// </summary>
        private string CryptoFormat(double Val)
        {
            if (Val > 1000)
                return "###,###,###,###,##0.####";
            else if (Val > 100)
                return "###,###,###,###,##0.#####";
            else if (Val > 10)
                return "###,###,###,###,##0.######";
            else if (Val > 1)
                return "###,###,###,###,##0.#######";
            else return "###,###,###,###,##0.########";
        }
        /// <summary>
        /// Overlays the mouse trace on top of the prebuilt Bmp. In single-trace mode there is one
        /// box at the mouse. With a double-trace flag a second box is added: it mirrors the mouse
        /// about ChartR width (by delta) or sits at the opposite-side pixel with the same total
        /// size (by size). Pass 0 must run first because pass 1 reads BidScan and TraceBoxRect from
        /// it.
        /// </summary>
        private void Main_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // BaseCurrency is null until RefreshData has parsed a symbol, and the currency
                // labels below need it.
                if (Bmp != null && BaseCurrency!=null)
                {
                    Graphics G = e.Graphics;
                    G.DrawImage(Bmp, new Point(0, 0));

                    if(ShowTracing)
                    {
                        // Either double-track flag makes two passes. SetShowFlag lets at most one
                        // trace mode be set at a time.
                        int Passes = GetShowFlag(DepthChartShowFlags.DoubleTrackSize) || GetShowFlag(DepthChartShowFlags.DoubleTrackDelta) ? 2 : 1;
                        // Pixel positions of the dashed size lines for each side in double mode,
                        // used after the loop to join both dots at the mid-price line.
                        int BidLine = 0, AskLine = 0;
                        // Pixel on the opposite side whose cumulative size matches the hovered
                        // one. Pass 0 fills it for DoubleTrackSize, and pass 1 then uses it as its
                        // mouse position.
                        int BidScan = 0;
                        for (int Pass=0; Pass < Passes;Pass++)
                        {
                            int Mouse = TraceMouseX;
                            if (Mouse != Int32.MinValue && PixVal != null)
                            {
                                if (Pass == 1 && GetShowFlag(DepthChartShowFlags.DoubleTrackDelta))
                                {
                                    // Mirror position across the chart width. With a width of 400
                                    // and the mouse at 120, the second box traces pixel 280.
                                    Mouse = ChartR.Width - TraceMouseX;
                                }
                                else if (Pass == 1 && GetShowFlag(DepthChartShowFlags.DoubleTrackSize))
                                {
                                    Mouse = BidScan;
                                    // When no matching pixel is found (a negative result), the
                                    // second trace goes to the far edge of the side opposite the
                                    // mouse: pixel 0 if the mouse is at or left of centre,
                                    // otherwise the last pixel.
                                    if(Mouse < 0) Mouse = TraceMouseX <= ChartR.Center().X ? 0 : ChartR.Width-1;
                                }
                                if (Mouse >= 0 && Mouse < PixVal.Length)
                                {
                                    PixelValue Val = PixVal[Mouse];
                                    // A zero size marks a pixel with no book data, so nothing is
                                    // drawn there.
                                    if (Val.Size != 0)
                                    {
                                        // Vertical position of the curve at this pixel, on the
                                        // same size scale (maxbidask) that Paint used for the
                                        // curves.
                                        float ValCoord = SizeCoord(Val.Size, maxbidask);
                                        double ValPrice = PixelToPrice(Mouse);
                                        bool BidSide = Val.BidAsk;
                                        if(Pass==0 && GetShowFlag(DepthChartShowFlags.DoubleTrackSize))
                                        {
                                            BidScan = FindPixelForSize(BidSide, Val.Size);
                                        }


                                        // Up to four rows (price, price delta, total size, total
                                        // value), each a label column plus a right-hand value
                                        // column. The order follows the flag checks below.
                                        int RowCount = 0;
                                        string[] Column2 = new string[4];
                                        string[] Column1 = new string[4];
                                        if (GetShowFlag(DepthChartShowFlags.ShowPrice))
                                        {
                                            // Label style depends on the currency label: an empty
                                            // one gives a plain label, a one-character symbol is
                                            // placed in front, and a longer code is spelled out
                                            // with "in".
                                            switch (Currency.Length)
                                            {
                                                case 0:
                                                    Column1[RowCount] = "Price: ";
                                                    break;
                                                case 1:
                                                    Column1[RowCount] = Currency + " Price: ";
                                                    break;
                                                default:
                                                    Column1[RowCount] = "Price in " + Currency + ": ";
                                                    break;
                                            }
                                            Column2[RowCount] = ValPrice.ToString(CryptoFormat(ValPrice), MiscUtil.AppCulture);
                                            RowCount++;
                                        }
                                        if (GetShowFlag(DepthChartShowFlags.ShowPriceDelta))
                                        {
                                            Column1[RowCount] = "Price Δ: ";
                                            // Distance from the mid price computed in the last
                                            // Paint, formatted with the precision chosen for the
                                            // mid price.
                                            Column2[RowCount] = Math.Abs(ValPrice - MidPrice).ToString(CryptoFormat(MidPrice), MiscUtil.AppCulture);
                                            RowCount++;
                                        }
                                        if (GetShowFlag(DepthChartShowFlags.ShowTotSize))
                                        {
                                            switch (Currency.Length)
                                            {
                                                case 0:
                                                    Column1[RowCount] = "Tot. Size: ";
                                                    break;
                                                case 1:
                                                    Column1[RowCount] = "Tot. Size in " + Currency + ": ";
                                                    break;
                                                default:
                                                    Column1[RowCount] = "Tot. Size in " + Currency + ": ";
                                                    break;
                                            }
                                            Column2[RowCount] = Val.Size.ToString(CryptoFormat(Val.Size*10), MiscUtil.AppCulture);
                                            RowCount++;
                                        }
                                        if (GetShowFlag(DepthChartShowFlags.ShowTotValue))
                                        {
                                            switch (BaseCurrency.Length)
                                            {
                                                case 0:
                                                    Column1[RowCount] = "Tot. Val: ";
                                                    break;
                                                case 1:
                                                    Column1[RowCount] = BaseCurrency + " Tot. Val: ";
                                                    break;
                                                default:
                                                    Column1[RowCount] = "Tot. Val in " + BaseCurrency + ": ";
                                                    break;
                                            }
                                            Column2[RowCount] = Val.BaseValue.ToString(CryptoFormat(Val.BaseValue*10), MiscUtil.AppCulture);
                                            RowCount++;
                                        }

                                        int[] WidthColumn1 = new int[RowCount];
                                        int[] WidthColumn2 = new int[RowCount];
                                        // Height of one text row in LabelFont, measured from a
                                        // single digit, so all rows share the same spacing.
                                        int RowHeight = Convert.ToInt32("0".Measure(G, LabelFont).Height);
                                        TraceRowHeight = RowHeight;

                                        for (int a = 0; a < RowCount; a++)
                                        {
                                            WidthColumn1[a] = Convert.ToInt32(Column1[a].Measure(G, LabelFont).Width);
                                            WidthColumn2[a] = Convert.ToInt32(Column2[a].Measure(G, LabelFont).Width);
                                        }

                                        if (Pass == 0)
                                        {
                                            TraceBoxRect = new Rectangle();
                                            GearRect = new Rectangle();
                                        }
                                        int BoxHeight = RowHeight * RowCount + 2;
                                        // Value column starts one pixel past the widest label.
                                        int WidthColumn2X = WidthColumn1.Max() + 1;
                                        if (WidthColumn1.Max() + WidthColumn2.Max() + 3 > MaxBoxWidth) MaxBoxWidth = WidthColumn1.Max() + WidthColumn2.Max() + 3;
                                        int BoxWidth = MaxBoxWidth;
                                        Rectangle TextBox1 = new Rectangle(0, 0, BoxWidth, BoxHeight);
                                        // The box sits on the outer side of the mouse: left of it
                                        // for bids and right of it for asks, clamped to the
                                        // control edge.
                                        if (BidSide)
                                            TextBox1.X = Mouse - BoxWidth - 2 > 0 ? Mouse - BoxWidth - 2 : 0;
                                        else
                                            TextBox1.X = Mouse + BoxWidth + 2 < Main.Width ? Mouse + 2 : Main.Width-BoxWidth;

                                        // Default position is just below the curve point. The
                                        // check below keeps a box that already fitted last time,
                                        // so the box does not jump about.
                                        TextBox1.Y = Convert.ToInt32(ValCoord) + 6;
                                        int BubbleY = Convert.ToInt32(BotMidPrice);

                                        if(PrevBox[Pass].Y >= TextBox1.Bottom + 6 && PrevBox[Pass].Y <= TextBox1.Bottom + 10 && BubbleY >= TextBox1.Bottom + 6 && BubbleY <= TextBox1.Bottom + 12)
                                        {
                            //Fits already in space
                        } else { 
                                            
                            // Otherwise the box goes just under the mid-price caption. If the
                            // curve point would be above the box's lower edge plus 6, it moves to
                            // just below the point, and if that runs past the chart bottom it
                            // flips to just above the point.
                            TextBox1.Y = Convert.ToInt32(BotMidPrice);
                            if (ValCoord < TextBox1.Bottom + 6)
                            {
                                TextBox1.Y = Convert.ToInt32(ValCoord) + 6;
                            }
                            if (TextBox1.Bottom > ChartR.Bottom)
                            {
                                TextBox1.Y = Convert.ToInt32(ValCoord) - 6 - TextBox1.Height;
                            }
                         
                        }
                                        // The gear icon is loaded once, on first trace, and kept
                                        // in the gear field.
                                        if (gear == null)
                                        {
                                            gear = MTUtil.GetSmallGear(ColorScheme.DepthText,true);
                                        }

                                        // The second box moves sideways out of the first box's
                                        // area, which is widened by the gear width, so the two
                                        // never overlap.
                                        if (Pass > 0)
                                        {
                                            Rectangle TraceBoxExtend = TraceBoxRect;
                                            TraceBoxExtend.Inflate(gear.Width, 0);
                                            if (TextBox1.IntersectsWith(TraceBoxExtend))
                                            {
                                                if (BidSide)
                                                    TextBox1.X = TraceBoxExtend.Left - TextBox1.Width - 2;
                                                else
                                                    TextBox1.X = TraceBoxExtend.Right + 2;
                                            }
                                        }




                                        // The bid side uses the DepthAsk colours and the ask side
                                        // the DepthBid colours, matching the colour Paint uses to
                                        // fill each side's curve.
                                        using (Brush FillBrush = new SolidBrush(ColorScheme.DepthBack.Fade(BidSide ? ColorScheme.DepthAsk : ColorScheme.DepthBid, 0.1)))
                                        {
                                            using (SolidBrush LineBrush = new SolidBrush(BidSide ? ColorScheme.DepthAsk : ColorScheme.DepthBid))
                                            {
                                                using (Brush FontBrush = new SolidBrush(ColorScheme.DepthText))
                                                {
                                                    using (Pen TextPen = new Pen(LineBrush.Color.Fade(ColorScheme.DepthBack, 0.4)))
                                                    {
                                                        using (Pen CirclePen2 = new Pen(ColorScheme.DepthBack, 2))
                                                        {
                                                            using (Pen TickPen2 = new Pen(BidSide ? ColorScheme.DepthAsk : ColorScheme.DepthBid))
                                                            {
                                                                TickPen2.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;


                                                                // In double mode each side's dashed size line runs
                                                                // only from its own edge to the chart centre.
                                                                // BidLine and AskLine record their heights for the
                                                                // joining marker after the loop.
                                                                if (Passes == 2)
                                                                {
                                                                    int evenline = ChartR.Center().X;
                                                                    if (BidSide)
                                                                        G.DrawLine(TickPen2, ChartR.Left, ValCoord, evenline, ValCoord);
                                                                    else
                                                                        G.DrawLine(TickPen2, evenline, ValCoord, ChartR.Right, ValCoord);
                                                                    if (BidSide) BidLine = Convert.ToInt32(ValCoord);
                                                                    else AskLine = Convert.ToInt32(ValCoord);
                                                                }
                                                                else
                                                                    G.DrawLine(TickPen2, ChartR.Left, ValCoord, ChartR.Right, ValCoord);
                                                                // Vertical dashed line from the box down to the
                                                                // chart bottom marks the hovered price.
                                                                G.DrawLine(TickPen2, Mouse, TextBox1.Top, Mouse, ChartR.Bottom);

                                                                G.FillRectangle(FillBrush, TextBox1);
                                                                G.DrawRectangle(TextPen, TextBox1.X, TextBox1.Y, TextBox1.Width, TextBox1.Height);


                                                                G.FillEllipse(LineBrush, Mouse - 3, ValCoord - 3, 7, 7);
                                                                G.DrawEllipse(CirclePen2, Mouse - 4, ValCoord - 4, 9, 9);

                                                                int row = 1;
                                                                for (int a = 0; a < RowCount; a++)
                                                                {
                                                                    G.DrawString(Column1[a], LabelFont, FontBrush, TextBox1.X + 1, TextBox1.Y + row);
                                                                    G.DrawString(Column2[a], LabelFont, FontBrush, TextBox1.X + WidthColumn2X, TextBox1.Y + row);
                                                                    row += RowHeight;
                                                                }
                                                                // Stored per pass so the next Main_Paint can tell
                                                                // whether this placement still fits.
                                                                PrevBox[Pass] = TextBox1;

                                                                // Only the first box gets the gear tab and defines
                                                                // the click areas that open the tracing menu.
                                                                if (Pass == 0)
                                                                {
                                                                    TraceBoxRect = TextBox1;
                                                                    TraceBoxRectDetect = TextBox1;
                                                                    TraceBoxRectDetect.Width += 4;
                                                                    if (!BidSide) TraceBoxRectDetect.X -= 4;
                                                                    // The gear tab is attached to the box side facing
                                                                    // away from the mouse: right for bids, left for
                                                                    // asks. It is aligned to the box bottom and extended
                                                                    // by 5 pixels for padding.
                                                                    if (BidSide)
                                                                        GearRect = new Rectangle(TextBox1.Right, TextBox1.Bottom - gear.Height - 5, gear.Width + 5, gear.Height + 5);
                                                                    else
                                                                        GearRect = new Rectangle(TextBox1.Left - gear.Width + 1, TextBox1.Bottom - gear.Height - 5, gear.Width + 3, gear.Height + 5);
                                                                    G.FillRectangle(FillBrush, GearRect);
                                                                    if (BidSide)
                                                                    {
                                                                        // Outlines the tab on three sides so it reads as
                                                                        // joined to the box border.
                                                                        G.DrawLines(TextPen, new PointF[] { new PointF(TraceBoxRect.Right, GearRect.Top), new PointF(GearRect.Right, GearRect.Top), new PointF(GearRect.Right, GearRect.Top), new PointF(GearRect.Right, GearRect.Bottom), new PointF(TraceBoxRect.Right, GearRect.Bottom) });
                                                                        G.DrawImage(gear, GearRect.Left + 1, GearRect.Top + 3);
                                                                    }
                                                                    else
                                                                    {
                                                                        G.DrawLines(TextPen, new PointF[] { new PointF(TraceBoxRect.Left, GearRect.Top), new PointF(GearRect.Left, GearRect.Top), new PointF(GearRect.Left, GearRect.Bottom), new PointF(GearRect.Right, GearRect.Bottom), new PointF(TraceBoxRect.Left, GearRect.Bottom) });
                                                                        G.DrawImage(gear, GearRect.Left + 3, GearRect.Top + 3);
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                }



                                            }

                                        }
                                    }
                                }
                            }
                        }


                        // Double mode only: joins the two traced heights at the mid-price line
                        // with a dashed line and one dot per side. The sum check skips this when
                        // neither pass drew a line.
                        if (Passes==2)
                        {
                            if (BidLine + AskLine > 0)
                            {
                                using (Pen DashedPen = new Pen(ColorScheme.DepthText.Fade(ColorScheme.DepthBack, 0.5)))
                                {
                                    using (Brush Spot1 = new SolidBrush(ColorScheme.DepthAsk))
                                    {
                                        using (Brush Spot2 = new SolidBrush(ColorScheme.DepthBid))
                                        {
                                            G.DrawLine(DashedPen, MidPriceX, MidPriceTopY, MidPriceX, Math.Min(BidLine, AskLine));
                                            G.FillEllipse(Spot1, MidPriceX - 3, BidLine - 3, 7, 7);
                                            G.FillEllipse(Spot2, MidPriceX - 3, AskLine - 3, 7, 7);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } catch(Exception UnsaveEx)
            {
                // Only the first 30 overlay failures are logged. After that they are swallowed
                // quietly, so a failure that repeats on every repaint cannot flood the error log.
                if(paintExceptionCount < 30)
                {
                    paintExceptionCount++;
                    MTErrorObj EObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, exception: UnsaveEx, mess:string.Format("Depth Chart Main_Paint ERROR ({0})", paintExceptionCount));
                    MTError.AddError(EObj);
                }
            }
        }
        int paintExceptionCount = 0;
        /// <summary>
        /// Mid price taken from the first bid and ask entries during Paint. The overlay uses it for
        /// the delta row, and MidPriceX and MidPriceTopY place the mid-price line.
        /// </summary>
        private double MidPrice = 0;
        private int MidPriceTopY = 0;
        private int MidPriceX = 0;
        /// <summary>
        /// First pixel written for each side in Paint, which is the pixel nearest the mid price. It
        /// is -1 when a side has no level inside PixVal. FindPixelForSize uses them as the bounds
        /// of each side's search range.
        /// </summary>
        private int TopBidPix, BotAskPix;
        /// <summary>
        /// Scales the three fonts from their base sizes. With an increase of 2, LabelFont becomes
        /// 10, LargeFont 13×10/8 = 16.25 and TinyFont 8.75. The cached widths are reset so they can
        /// shrink to the new sizes.
        /// </summary>
        public void FontSizeChange(float fontsizeincrease)
        {
            LabelFont = new Font("Arial", fontsizeincrease + 8);
            LargeFont = new Font("Arial", 13.0f * (8.0f + fontsizeincrease) / 8.0f, FontStyle.Bold);
            TinyFont = new Font("Arial", 7.0f * (8.0f + fontsizeincrease) / 8.0f);
            MidPriceWidth = 0;
            MaxBoxWidth = 0;
        }
        /// <summary>
        /// Null until an order-book record has been assigned.
        /// </summary>
        public string Symbol
        {
            get
            {
                if (L2Rec == null) return null;
                else return L2Rec.Symbol;
            }
        }
        /// <summary>
        /// Changing the colour scheme drops BackBmp, since its fill and watermark use scheme
        /// colours, and redraws.
        /// </summary>
        public ColorScheme ColorScheme
        {
            get
            {
                return _colorscheme;
            }
            set
            {
                _colorscheme = value;
                BackBmp = null;
                Paint();
            }
        }
        public ChartColorSet ChartColors
        {
            get
            {
                return _chartcolors;
            }
            set
            {
                _chartcolors = value;
                BackBmp = null;
                Paint();
            }
        }

        /// <summary>
        /// Optionally swaps in a new record, reads the bid and ask levels and sets
        /// MinPrice/MaxPrice before painting. On a new symbol it also parses the currency labels
        /// and forces a background rebuild for the watermark.
        /// </summary>
        public void RefreshData(L2FullRecord _passedInL2Rec = null)
        {
            if (_passedInL2Rec != null) L2Rec = _passedInL2Rec;
            if (L2Rec != null)
            {
                if (BaseCurrency == null || OldSymbol != L2Rec.Symbol)
                {
                    OldSymbol = L2Rec.Symbol;
                    ClearBackBMP = true;
                    // Symbols of the form "#AAA.BBB" yield Currency "AAA" and BaseCurrency "BBB",
                    // and a few codes are replaced by their symbol. For example "#ETH.USD" gives
                    // "Ξ" and "$". Any other symbol falls back to "$" and an empty label.
                    int pair = L2Rec.Symbol.IndexOf(".");
                    if (L2Rec.Symbol.StartsWith("#") && pair > 0)
                    {
                        Currency = L2Rec.Symbol.Substring(1, pair - 1);
                        BaseCurrency = L2Rec.Symbol.Substring(pair + 1);
                        switch (Currency)
                        {
                            case "USD":
                                Currency = "$";
                                break;
                            case "EUR":
                                Currency = "€";
                                break;
                            case "GBP":
                                Currency = "£";
                                break;
                            case "JPY":
                                Currency = "¥";
                                break;
                            case "CNY":
                                Currency = "￥";
                                break;
                            case "ETH":
                                Currency = "Ξ";
                                break;
                        }
                        switch (BaseCurrency)
                        {
                            case "USD":
                                BaseCurrency = "$";
                                break;
                            case "EUR":
                                BaseCurrency = "€";
                                break;
                            case "GBP":
                                BaseCurrency = "£";
                                break;
                            case "JPY":
                                BaseCurrency = "¥";
                                break;
                            case "CNY":
                                BaseCurrency = "￥";
                                break;
                            case "ETH":
                                BaseCurrency = "Ξ";
                                break;
                        }
                    }
                    else
                    {
                        BaseCurrency = "$";
                        Currency = "";
                    }
                }

                Bids = L2Rec.GetBidItems(IncludesSortedDesc: false, TakesMaximumUniquePrices: true, AggregatesSameSizes: false);
                Asks = L2Rec.GetAskItems(IncludesSortedDesc: false, TakesMaximumUniquePrices: true, AggregatesSameSizes: false);
                // Without both sides there is nothing to scale, so a placeholder range of 0..100
                // is used and Paint exits early.
                if (Bids == null || Asks == null || Bids.Length == 0 || Asks.Length == 0)
                {
                    MidPoint = 50;
                    MinPrice = 0;
                    MaxPrice = 100;
                }
                else
                {
                    double BestBid = 0, BestAsk = 0;

                    // Skips zero-priced entries at the top of each side. If either side has no
                    // non-zero price, the method returns without repainting and keeps the previous
                    // range.
                    for (int a = 0; a < Bids.Length; a++) if (Bids[a].Price != 0) { BestBid = Bids[a].Price; break; }
                    for (int a = 0; a < Asks.Length; a++) if (Asks[a].Price != 0) { BestAsk = Asks[a].Price; break; }

                    if (BestBid == 0 || BestAsk == 0) return;
                    MidPoint = (BestBid + BestAsk) / 2;

                    if (PriceMin + PriceMax == 0)
                    {
                        
                        // Automatic range is mid ± PercentWide%. For example, mid 100 at 10% gives
                        // 90..110.
                        MinPrice = MidPoint - MidPoint * PercentWide / 100;
                        MaxPrice = MidPoint + MidPoint * PercentWide / 100;

                        if (MinPrice < Bids.Last().Price && MaxPrice > Asks.Last().Price)
                        {
                            if (Math.Abs(Bids.Last().Price - MidPoint) > Math.Abs(Asks.Last().Price - MidPoint))
                            {
                                MaxPrice = MidPoint + Math.Abs(Bids.Last().Price - MidPoint) * 1.2;
                                MinPrice = MidPoint - Math.Abs(Bids.Last().Price - MidPoint) * 1.2;
                            }
                            else
                            {
                                MaxPrice = MidPoint - Math.Abs(Asks.Last().Price - MidPoint) * 1.2;
                                MinPrice = MidPoint - Math.Abs(Asks.Last().Price - MidPoint) * 1.2;
                            }
                            PWide = Math.Max(Math.Abs(MinPrice - MidPoint), Math.Abs(MaxPrice - MidPoint))*100 / MidPoint;
                            MinPrice = MidPoint - MidPoint * PWide / 100;
                            MaxPrice = MidPoint + MidPoint * PWide / 100;
                        }
                        else
                            PWide = PercentWide;
                    }
                    else
                    {
                        MinPrice = PriceMin;
                        MaxPrice = PriceMax;
                    }
                }
            }
            else
            {
                MidPoint = 50;
                MinPrice = 0;
                MaxPrice = 100;
            }


            // Redraws even on the empty-book and no-record paths, so the placeholder state is
            // shown.
            Paint();
        }

        /// <summary>
        /// Default is all four trace rows and no trace-mode flag, which gives single-box tracing.
        /// </summary>
        public DepthChartShowFlags ShowFlags = DepthChartShowFlags.ShowPrice | DepthChartShowFlags.ShowPriceDelta | DepthChartShowFlags.ShowTotSize | DepthChartShowFlags.ShowTotValue;
        public bool ShowTracing = true;
        /// <summary>
        /// True only when every bit of flag is set, so passing a combination asks whether all of
        /// them are on.
        /// </summary>
        public bool GetShowFlag(DepthChartShowFlags flag)
        {
            return (ShowFlags & flag) == flag;
        }
        /// <summary>
        /// Returns the flag's resulting state for use as a menu check mark. The three trace modes
        /// exclude one another: enabling one clears all three first. Turning off a row flag that
        /// would leave no row showing is undone, so at least one row always stays visible.
        /// </summary>
        public bool SetShowFlag(DepthChartShowFlags flag, bool value)
        {
            if (value == GetShowFlag(flag)) return value;
            if (value)
            {
                if ((flag & (DepthChartShowFlags.DoubleTrackSize | DepthChartShowFlags.DoubleTrackDelta | DepthChartShowFlags.Trace)) != 0)
                {
                    ShowFlags = ShowFlags & ~(DepthChartShowFlags.DoubleTrackSize | DepthChartShowFlags.DoubleTrackDelta | DepthChartShowFlags.Trace);
                }
                ShowFlags = ShowFlags | flag;
            }
            else
            {
                ShowFlags = ShowFlags & (~flag);
                // For example, turning off ShowPrice while it is the only row flag left removes it
                // and then immediately sets it again, and the method returns true.
                if((ShowFlags & (DepthChartShowFlags.ShowPrice | DepthChartShowFlags.ShowPriceDelta | DepthChartShowFlags.ShowTotSize | DepthChartShowFlags.ShowTotValue))==0)
                    ShowFlags = ShowFlags | flag;

            }
            return (ShowFlags & flag) == flag;
        }


        /// <summary>
        /// Largest cumulative size on either side plus 10% headroom, set by Paint. SizeCoord scales
        /// against it, so the curves never reach the top edge.
        /// </summary>
        private float maxbidask = 1f;
        /// <summary>
        /// Bottom of the "Mid Market Price" caption, or 5 when the mid price is hidden. The trace
        /// box is placed from here.
        /// </summary>
        private float BotMidPrice = 0f;
        /// <summary>
        /// Rotates text about its own origin and then moves it to (x, y), so the rotated string
        /// starts at that point. The saved graphics state is restored afterwards, leaving the
        /// caller's transform unchanged.
        /// </summary>
        private void DrawRotatedTextAt(Graphics gr, float angle,
    string txt, int x, int y, Font the_font, Brush the_brush)
        {
            GraphicsState state = gr.Save();
            gr.ResetTransform();
            gr.RotateTransform(angle);
            // Appending the translation applies it after the rotation. Prepending it would rotate
            // the offset as well.
            gr.TranslateTransform(x, y, MatrixOrder.Append);
            gr.DrawString(txt, the_font, the_brush, 0, 0);
            gr.Restore(state);
        }
        /// <summary>
        /// Draws price labels and ticks along the price axis. The number of labels comes from how
        /// many widths of the widest label (MaxPrice) fit, plus a 5-pixel gap. For example, a
        /// 400-pixel axis with 45-pixel labels gives 8 labels and a raw step of range/7, before
        /// ChartInfo.AdjustIncrement turns it into the step actually used, given MinInc.
        /// </summary>
        private void DrawHorizontalAxis(Graphics G, string sFormat, double MinInc)
        {
            double PriceRange = MaxPrice - MinPrice;

            string FirstString = MaxPrice.ToString(sFormat, MiscUtil.AppCulture);
            SizeF Measured = FirstString.Measure(G, LabelFont);

            switch (Orientation)
            {
                case DepthChartOrientationType.Standard:
                case DepthChartOrientationType.UpsideDown:
                    int LabelCount = Math.Max(Convert.ToInt32(ChartR.Width / (Measured.Width + 5)),1);
                    double UseMinInc = LabelCount == 1 ? PriceRange : PriceRange / (LabelCount - 1);

                    UseMinInc = ChartInfo.AdjustIncrement(UseMinInc, MinInc);
                    // The first tick is the largest multiple of the step at or below MinPrice, so
                    // it can sit slightly left of the chart. Later ticks follow while they stay
                    // below MaxPrice.
                    double interval = Math.Floor(MinPrice / UseMinInc) * UseMinInc;
                    using (SolidBrush LineBrush = new SolidBrush(ColorScheme.DepthText))
                    {
                        using (Pen LinePen = new Pen(ColorScheme.DepthText))
                        {
                            while (interval < MaxPrice)
                            {
                                string IntervalString = interval.ToString(sFormat, MiscUtil.AppCulture);
                                int Coord = Convert.ToInt32(ChartR.Left + (interval - MinPrice) * ChartR.Width / PriceRange);
                                Measured = IntervalString.Measure(G, LabelFont);
                                // Standard puts labels under the chart in the band Paint reserved
                                // at the bottom. UpsideDown puts them in the band at the top and
                                // ticks on the chart's top edge.
                                if (Orientation == DepthChartOrientationType.Standard)
                                {
                                    G.DrawString(IntervalString, LabelFont, LineBrush, Coord - Measured.Width / 2, ChartR.Bottom + 1);
                                    G.DrawLine(LinePen, Coord, ChartR.Bottom - 4, Coord, ChartR.Bottom);
                                }
                                else
                                {
                                    G.DrawString(IntervalString, LabelFont, LineBrush, Coord - Measured.Width / 2, FullR.Top);
                                    G.DrawLine(LinePen, Coord, ChartR.Top, Coord, ChartR.Top + 4);
                                }
                                interval += UseMinInc;
                            }
                        }
                    }
                    break;
                case DepthChartOrientationType.Right90:
                case DepthChartOrientationType.Left90:

                    LabelCount = Math.Max(Convert.ToInt32(ChartR.Height / (Measured.Width + 5)),1);
                    UseMinInc = LabelCount == 1 ? PriceRange : PriceRange / (LabelCount - 1);
                    UseMinInc = ChartInfo.AdjustIncrement(UseMinInc, MinInc);
                    interval = Math.Floor(MinPrice / UseMinInc) * UseMinInc;
                    using (SolidBrush LineBrush = new SolidBrush(ColorScheme.DepthText))
                    {
                        using (Pen LinePen = new Pen(ColorScheme.DepthText))
                        {
                            while (interval < MaxPrice)
                            {
                                string IntervalString = interval.ToString(sFormat, MiscUtil.AppCulture);
                                int Coord = Convert.ToInt32(ChartR.Bottom - (interval - MinPrice) * ChartR.Height / PriceRange);

                                Measured = IntervalString.Measure(G, LabelFont);

                                // Right90 writes rotated labels along the left band and Left90
                                // along the right, matching the band each mode reserves in Paint.
                                if (Orientation == DepthChartOrientationType.Right90)
                                {
                                    DrawRotatedTextAt(G, 90, IntervalString, ChartR.Left, Convert.ToInt32(Coord - Measured.Width / 2), LabelFont, LineBrush);
                                    G.DrawLine(LinePen, ChartR.Left, Coord, ChartR.Left + 4, Coord);
                                }
                                else
                                {
                                    DrawRotatedTextAt(G, -90, IntervalString, ChartR.Right + 2, Convert.ToInt32(Coord + Measured.Width / 2), LabelFont, LineBrush);
                                    G.DrawLine(LinePen, ChartR.Right, Coord, ChartR.Right - 4, Coord);

                                }                             
                                interval = interval + UseMinInc;
                            }
                        }
                    }
                    break;

            }
        }
        /// <summary>
        /// Draws the cumulative-size scale from 0 to max, with a label every two text heights. Each
        /// tick is labelled on both edges of the chart. Ticks start at one step, so 0 is never
        /// labelled.
        /// </summary>
        private void DrawVerticalAxis(Graphics G, double max)
        {
            string FirstString = "0";
            SizeF Measured = FirstString.Measure(G, LabelFont);

            switch (Orientation)
            {
                case DepthChartOrientationType.Standard:
                case DepthChartOrientationType.UpsideDown:
                    int LabelCount = Math.Max(Convert.ToInt32(ChartR.Height / (Measured.Height*2)),1);
                    double UseMinInc = LabelCount == 1 ? max : max / (LabelCount - 1);


                    UseMinInc = ChartInfo.AdjustIncrement(UseMinInc, 0.001);
                    using (SolidBrush LineBrush = new SolidBrush(ColorScheme.DepthText))
                    {
                        using (Pen LinePen = new Pen(ColorScheme.DepthText))
                        {
                            for (double interval = UseMinInc; interval < max; interval += UseMinInc)
                            {

                                // Values above 1000 are shown in thousands: 2500 becomes "2.5k".
                                string IntervalString = interval > 1000 ? (interval / 1000).ToString("#0.###k", MiscUtil.AppCulture) : (interval).ToString("#0.###", MiscUtil.AppCulture);
                                // Standard grows upward from the bottom edge and UpsideDown grows
                                // downward from the top, matching SizeCoord.
                                int Coord = Orientation==DepthChartOrientationType.Standard ? Convert.ToInt32(ChartR.Bottom - interval * ChartR.Height / max) :Convert.ToInt32(ChartR.Top + interval * ChartR.Height / max);
                                
                                Measured = IntervalString.Measure(G, LabelFont);

                                G.DrawString(IntervalString, LabelFont, LineBrush, ChartR.Left + 4, Coord - Measured.Height / 2);
                                G.DrawLine(LinePen, ChartR.Left, Coord, ChartR.Left + 3, Coord);

                                G.DrawString(IntervalString, LabelFont, LineBrush, ChartR.Right - 4 - Measured.Width, Coord - Measured.Height / 2);
                                G.DrawLine(LinePen, ChartR.Right, Coord, ChartR.Right - 3, Coord);
                            }
                        }
                    }
                    break;
                case DepthChartOrientationType.Right90:
                case DepthChartOrientationType.Left90:


                    LabelCount = Math.Max(Convert.ToInt32(ChartR.Width / (Measured.Height*2)),1);
                    UseMinInc = LabelCount == 1 ? max : max / (LabelCount - 1);
                    UseMinInc = ChartInfo.AdjustIncrement(UseMinInc, 0.001);
                    using (SolidBrush LineBrush = new SolidBrush(ColorScheme.DepthText))
                    {
                        using (Pen LinePen = new Pen(ColorScheme.DepthText))
                        {
                            for (double interval = UseMinInc; interval < max; interval += UseMinInc)
                            {
                                string IntervalString = interval > 1000 ? (interval / 1000).ToString("#0.###k", MiscUtil.AppCulture) : (interval).ToString("#0.###", MiscUtil.AppCulture);
                                // Left90 grows leftward from the right edge and Right90 rightward
                                // from the left edge, again matching SizeCoord.
                                int Coord = Orientation == DepthChartOrientationType.Left90 ? Convert.ToInt32(ChartR.Right - interval * ChartR.Width / max) : Convert.ToInt32(ChartR.Left + interval * ChartR.Width / max);
                                Measured = IntervalString.Measure(G, LabelFont);

                                if (Orientation == DepthChartOrientationType.Left90)
                                {
                                    DrawRotatedTextAt(G, -90, IntervalString, Convert.ToInt32(Coord - Measured.Height / 2), Convert.ToInt32(ChartR.Top+ Measured.Width + 4), LabelFont, LineBrush);
                                    G.DrawLine(LinePen, Coord, ChartR.Top, Coord, ChartR.Top + 3);

                                    DrawRotatedTextAt(G, -90, IntervalString, Convert.ToInt32(Coord - Measured.Height / 2), ChartR.Bottom - 4, LabelFont, LineBrush);
                                    G.DrawLine(LinePen, Coord, ChartR.Bottom, Coord, ChartR.Bottom - 3);
                                }
                                else
                                {

                                    DrawRotatedTextAt(G, 90, IntervalString, Convert.ToInt32(Coord + Measured.Height / 2), Convert.ToInt32(ChartR.Bottom - Measured.Width - 4), LabelFont, LineBrush);
                                    G.DrawLine(LinePen, Coord, ChartR.Top, Coord, ChartR.Top + 3);

                                    DrawRotatedTextAt(G, 90, IntervalString, Convert.ToInt32(Coord + Measured.Height / 2), ChartR.Top + 4, LabelFont, LineBrush);

                                    G.DrawLine(LinePen, Coord, ChartR.Bottom, Coord, ChartR.Bottom - 3);
                                }
                            }

                        }
                    }
                    break;

            }

        }

        /// <summary>
        /// Orders PixVal entries by size, largest first. It matches the bid run of PixVal, where
        /// cumulative size grows toward pixel 0.
        /// </summary>
        private class PixValElementDescending : IComparer<PixelValue>
        {
            public int Compare(PixelValue a, PixelValue b)
            {
                return -a.Size.CompareTo(b.Size);
            }
        }
        /// <summary>
        /// Orders by size, smallest first. It matches the ask run, where cumulative size grows
        /// toward the last pixel.
        /// </summary>
        private class PixValElementAscending : IComparer<PixelValue>
        {
            public int Compare(PixelValue a, PixelValue b)
            {
                return a.Size.CompareTo(b.Size);
            }
        }
        Image gear = null;

        /// <summary>
        /// Finds the pixel on the side opposite IsBid whose cumulative size matches Size, for the
        /// size-matched second trace. Hovering a bid searches the ask run from BotAskPix to the
        /// end, and hovering an ask searches the bid run from 0 to TopBidPix. Binary search works
        /// here because each run is ordered by size.
        /// </summary>
        private int FindPixelForSize(bool IsBid, double Size)
        {
            if (PixVal.Length==0) return 0;
            PixelValue FindVal = new PixelValue();
            FindVal.Size = Size;
            int Index = -1;
            if (!IsBid)
            {
                Index = Array.BinarySearch(PixVal, 0, TopBidPix+1, FindVal, new PixValElementDescending());
                if(Index<0)
                {
                    // When there is no exact match, the index taken is one past the complement of
                    // BinarySearch's result (its insertion point). It is then capped at the run's
                    // outer bound. With TopBidPix at -1 the cap gives -1, which Main_Paint treats
                    // as not found.
                    Index = ~Index+1;
                    if (Index > TopBidPix) Index = TopBidPix;
                }                    
            }
            else
            {
                Index = Array.BinarySearch(PixVal, BotAskPix, PixVal.Length-BotAskPix,  FindVal, new PixValElementAscending());
                if (Index < 0)
                {
                    Index = ~Index+1;
                    if (Index > PixVal.Length - 1) Index = PixVal.Length - 1;
                }                    
            }
            return Index;
        }

        /// <summary>
        /// One price-axis pixel: which side it belongs to, the cumulative size from the best level
        /// out to this pixel, and the matching sum of size × price.
        /// </summary>
        private struct PixelValue
        {
            public bool BidAsk;
            public double Size;

            public double BaseValue;
        }

        /// <summary>
        /// Rebuilds Bmp from BackBmp: it reserves the axis band in ChartR, builds the staircase
        /// polygons for both sides, fills PixVal and the per-side pixel bounds, then draws the
        /// mid-price block, the curves and the axes. It ends with Invalidate so Main_Paint shows
        /// the result and draws the trace on top.
        /// </summary>
        public void Paint()
        {
            Graphics G = null;
            try
            {
                if (ColorScheme == null) return;

                // Floor for zooming. ZoomIn can step slightly below 0.1.
                if (PercentWide <= 0.1) PercentWide = 0.1;
                if (ChartColors == null)
                {
                    ChartColors = MTSettings.CurrentApp.GetChartColorSet("DEFAULT");
                    Main.BackColor = ColorScheme.DepthBack;
                }
                Rectangle Full = Main.ClientRectangle;
                if (Full.Height == 0 || Full.Width == 0) return;

                // Bmp is reused while the client size is unchanged, and otherwise disposed and
                // recreated.
                if (Bmp == null || Bmp.Width != Full.Width || Bmp.Height != Full.Height) { if (Bmp != null) Bmp.Dispose(); Bmp = new Bitmap(Full.Width, Full.Height); }
                G = Graphics.FromImage(Bmp);
                if (BackBmp == null || (BackBmp.Width != Full.Width || BackBmp.Height != Full.Height) || ClearBackBMP)
                {
                    ClearBackBMP = false;
                    if (BackBmp != null) BackBmp.Dispose();
                    BackBmp = new Bitmap(Full.Width, Full.Height);
                    Graphics BG = Graphics.FromImage(BackBmp);

                    using (SolidBrush BackBrush = new SolidBrush(ColorScheme.DepthBack))
                    {
                        BG.FillRectangle(BackBrush, Full);
                    }

                    if (MTSettings.CHART_ShowWatermark && !String.IsNullOrEmpty(Symbol))
                    {
                        Color TextColor = ColorScheme.DepthWatermark;
                        string ToDraw = Symbol;
                        float FontSize = 100;
                        SizeF Sz = new SizeF();
                        // Starts at 99 points and shrinks by one until the symbol fits in the
                        // width less 20 pixels and in a third of the height. It stops at 7 points
                        // at the smallest.
                        do
                        {
                            FontSize--;
                            using (Font UseFont = new Font("Arial", FontSize, FontStyle.Bold))
                                Sz = ToDraw.Measure(BG, UseFont);
                        } while (FontSize >= 8 && (Sz.Width > Full.Width - 20 || Sz.Height > Full.Height / 3));
                        using (Font UseFont = new Font("Arial", FontSize, FontStyle.Bold))
                        {
                            using (SolidBrush TextBrush = new SolidBrush(TextColor))
                            {
                                BG.DrawString(ToDraw, UseFont, TextBrush, Full.Width / 2 - Sz.Width / 2, Math.Min(Full.Top + 50, Full.Top + Full.Height / 3));
                            }
                        }
                    }
                    BG.Dispose();
                }
                G.DrawImage(BackBmp, new Point(0, 0));

                // With no book data only the background is shown. PixVal is cleared so the overlay
                // draws no trace.
                if (Bids == null || Asks == null || Bids.Length == 0 || Asks.Length == 0)
                {
                    PixVal = null;
                    return;
                }

                // Chooses the price label precision. Above a range of 100 it uses whole numbers
                // with a step of 1. Otherwise it adds one decimal place for each factor of ten
                // until the range exceeds MinRange. For example, a range of 5 gives two decimals
                // and a MinInc of 0.01. sFormat itself is only a sample string for measuring label
                // height.
                double PriceRange = MaxPrice - MinPrice;

                double UseMinInc = 1;
                string sFormat = "0";
                string sFormat2 = "###,###,###,##0.";
                double MinRange = 100;
                if (PriceRange > 100)
                {
                    sFormat = MaxPrice.ToString("###,###,###,##0", MiscUtil.AppCulture);
                }
                else
                {
                    while (true)
                    {
                        MinRange /= 10;
                        UseMinInc /= 10;
                        sFormat2 += "0";
                        if (PriceRange > MinRange)
                        {
                            sFormat = MaxPrice.ToString(sFormat2, MiscUtil.AppCulture);
                            break;
                        }
                    }
                }
                SizeF Measured = sFormat.Measure(G, LabelFont);

                int Offset = 0;
                ChartR = Full;
                int Length = 0;
                // Reserves one label height for the price axis: bottom for Standard, top for
                // UpsideDown, left for Right90, right for Left90. Offset is the small sideways
                // step used to close each polygon. Length is the pixel count along the price axis.
                switch (Orientation)
                {
                    case DepthChartOrientationType.Standard:
                        ChartR.Height -= Convert.ToInt32(Measured.Height);
                        Offset = 5;
                        Length = ChartR.Width;
                        break;
                    case DepthChartOrientationType.UpsideDown:
                        ChartR.Height -= Convert.ToInt32(Measured.Height);
                        ChartR.Y += Convert.ToInt32(Measured.Height);
                        Offset = 5;
                        Length = ChartR.Width;
                        break;
                    case DepthChartOrientationType.Right90:
                        ChartR.Width -= Convert.ToInt32(Measured.Height);
                        ChartR.X += Convert.ToInt32(Measured.Height);
                        Offset = -5;
                        Length = ChartR.Height;
                        break;
                    case DepthChartOrientationType.Left90:
                        ChartR.Width -= Convert.ToInt32(Measured.Height);
                        Offset = -5;
                        Length = ChartR.Height;
                        break;
                }

                // PixVal gets one slot for each pixel plus one, so an index equal to Length is
                // valid. It is reallocated only on a size change and cleared otherwise.
                if (PixVal==null || PixVal.Length != Length+1)
                    PixVal = new PixelValue[Length+1];
                else Array.Clear(PixVal, 0, PixVal.Length);
                L2Element SearchEl = new L2Element();
                SearchEl.Price = MinPrice;
                // Bids are in descending price order, so this finds the first level at or below
                // MinPrice. Including that one level lets the curve run to the chart edge. ind is
                // capped at the last bid.
                int ind = Array.BinarySearch(Bids, SearchEl, new L2ElementDescending());
                if (ind < 0) ind = ~ind;
                if (ind > Bids.Length - 1) ind = Bids.Length - 1;
                // Polygon layout: a start point on the zero line at the best bid, two points per
                // level forming a vertical step, and two closing points back to zero. That makes
                // ind*2 + 5 points. Y holds cumulative size here and is changed to pixels later.
                PointF[] Points = new PointF[ind * 2 + 5];

                float Prev, Pt;
                Pt = PriceToPixel(Bids[0].Price);
                Points[0] = new PointF(Pt, 0);
                Prev = 0;
                double TotalBaseValue = 0;
                int PrevInd = 0;
                int ToIndex = 0;
                TopBidPix = -1;
                for (int a = 0; a <= ind; a++)
                {
                    Pt = PriceToPixel(Bids[a].Price);
                    // Each level draws a vertical riser from the previous total to the new total
                    // at its price. Joining consecutive risers gives the horizontal treads of the
                    // staircase.
                    Points[a * 2 + 1] = new PointF(Pt, Prev);
                    Prev += (float)Bids[a].Size;
                    TotalBaseValue += Bids[a].Size * Bids[a].Price;

                    Points[a * 2 + 2] = new PointF(Pt, Prev);
                    ToIndex = Convert.ToInt32(Math.Floor(Pt));
                    if (ToIndex >= 0 && ToIndex < PixVal.Length)
                    {
                        if (TopBidPix == -1) TopBidPix = ToIndex;
                        // Records the running totals at the level's pixel. TopBidPix keeps the
                        // first pixel inside range, which is the one nearest the mid price.
                        PixVal[ToIndex] = new PixelValue() { BidAsk = true, Size = Prev, BaseValue = TotalBaseValue };
                        // Bids move toward lower pixels. The pixels skipped between this level and
                        // the previous one take the previous level's totals, so the trace reads
                        // the depth accumulated up to the nearer level.
                        if (ToIndex < PrevInd)
                        {
                            if (PrevInd != 0)
                                for (int fillind = PrevInd - 1; fillind > ToIndex; fillind--)
                                {
                                    PixVal[fillind] = PixVal[fillind + 1];
                                }
                        }
                        PrevInd = ToIndex;
                    }
                }
                // Fills from the last bid level out to pixel 1 with that level's totals, so the
                // bid run reaches the low edge.
                ToIndex = 0;
                if (ToIndex < PrevInd)
                {
                    if (PrevInd != 0)
                        for (int fillind = PrevInd - 1; fillind > ToIndex; fillind--)
                        {
                            PixVal[fillind] = PixVal[fillind + 1];
                        }
                }
                PrevInd = ToIndex;

                // Closes the bid polygon with a short step past the last riser and a drop back to
                // the zero line. In Standard and UpsideDown these closing X values are later moved
                // to just outside the chart's left edge.
                Points[ind * 2 + 3] = new PointF(Points[ind * 2 + 2].X - Offset, Points[ind * 2 + 2].Y);
                Points[ind * 2 + 4] = new PointF(Points[ind * 2 + 2].X - Offset/1, 0);

                SearchEl.Price = MaxPrice;
                // Asks are in ascending order, so this finds the first level at or above MaxPrice.
                // The rest mirrors the bid side, moving toward higher pixels.
                ind = Array.BinarySearch(Asks, SearchEl, new L2ElementAscending());
                if (ind < 0) ind = ~ind;
                if (ind > Asks.Length - 1) ind = Asks.Length - 1;

                PointF[] Points2 = new PointF[ind * 2 + 5];
                Points2[0] = new PointF(PriceToPixel(Asks[0].Price), 0);

                float Prev2 = 0;
                TotalBaseValue = 0;
                PrevInd = 0;
                ToIndex = 0;
                BotAskPix = -1;
                for (int a = 0; a <= ind; a++)
                {
                    float tmp = PriceToPixel(Asks[a].Price);
                    Points2[a * 2 + 1] = new PointF(tmp, Prev2);
                    Prev2 += (float)Asks[a].Size;
                    TotalBaseValue += Asks[a].Size * Asks[a].Price;
                    Points2[a * 2 + 2] = new PointF(tmp, Prev2);
                    ToIndex = Convert.ToInt32(Math.Floor(tmp));
                    if (ToIndex >= 0 && ToIndex < PixVal.Length)
                    {
                        if (BotAskPix == -1) BotAskPix = ToIndex;
                        PixVal[ToIndex] = new PixelValue() { BidAsk = false, Size = Prev2, BaseValue = TotalBaseValue };
                        // Pixels between ask levels take the previous, nearer level's totals,
                        // filling upward.
                        if (ToIndex > PrevInd)
                        {
                            if (PrevInd != 0)
                                for (int fillind = PrevInd + 1; fillind < ToIndex; fillind++)
                                {
                                    PixVal[fillind] = PixVal[fillind - 1];
                                }
                        }
                        PrevInd = ToIndex;
                    }
                }
                // Extends the last ask level's totals out to the second-to-last pixel.
                ToIndex = PixVal.Length - 1;
                if (ToIndex > PrevInd)
                {
                    if (PrevInd != 0)
                        for (int fillind = PrevInd + 1; fillind < ToIndex; fillind++)
                        {
                            PixVal[fillind] = PixVal[fillind - 1];
                        }
                }

                Points2[ind * 2 + 3] = new PointF(Points2[ind * 2 + 2].X + Offset, Points2[ind * 2 + 2].Y);
                Points2[ind * 2 + 4] = new PointF(Points2[ind * 2 + 2].X + Offset, 0);

                // Mid price from the first entries of each side. It places the mid-price line and
                // label and feeds the trace's delta row.
                MidPrice = (Asks[0].Price + Bids[0].Price) / 2;
                MidPriceX = Convert.ToInt32(PriceToPixel(MidPrice));
                MidPriceTopY = ChartR.Bottom - ChartR.Height / 5;

                // For example, totals of 500 for bids and 800 for asks give a scale maximum of
                // 880.
                maxbidask = (Prev2 > Prev ? Prev2 : Prev) * 1.1f;


                switch (Orientation)
                {
                    case DepthChartOrientationType.Standard:
                    case DepthChartOrientationType.UpsideDown:
                        for (int a = 0; a < Points.Length; a++)
                        {
                            // Converts cumulative sizes into pixel positions along the size axis.
                            // X already holds the price pixel.
                            Points[a].Y = SizeCoord(Points[a].Y, maxbidask);
                        }
                        for (int a = 0; a < Points2.Length; a++)
                        {
                            Points2[a].Y = SizeCoord(Points2[a].Y, maxbidask);
                        }
                        // Pushes the closing points one pixel past the chart edges, so each filled
                        // area reaches its side without an outline along the edge.
                        Points[Points.Length - 2].X = ChartR.Left - 1;
                        Points[Points.Length - 1].X = ChartR.Left - 1;
                        Points2[Points2.Length - 2].X = ChartR.Right+1;
                        Points2[Points2.Length - 1].X = ChartR.Right + 1;
                        break;
                    case DepthChartOrientationType.Right90:
                    case DepthChartOrientationType.Left90:
                        for (int a = 0; a < Points.Length; a++)
                        {
                            // In the rotated modes price runs vertically. X and Y are swapped so
                            // that X holds the size coordinate and Y the price pixel.
                            float temp = SizeCoord(Points[a].Y, maxbidask);
                            Points[a].Y = Points[a].X;
                            Points[a].X = temp;
                        }
                        for (int a = 0; a < Points2.Length; a++)
                        {
                            float temp = SizeCoord(Points2[a].Y, maxbidask);
                            Points2[a].Y = Points2[a].X;
                            Points2[a].X = temp;

                        }

                        break;
                }
                // Compares the first riser's X with MidPriceX.
                if (Points2.Length>0 && Math.Abs(Points2[1].X - MidPriceX)<0.5) MidPriceTopY = Math.Min(MidPriceTopY, Convert.ToInt32(Points2[1].Y));
                if (Points.Length > 0 && Math.Abs(Points[1].X - MidPriceX) < 0.5) MidPriceTopY = Math.Min(MidPriceTopY, Convert.ToInt32(Points[1].Y));

                if (ShowMidPrice)
                {
                    using (Pen DashedPen = new Pen(ColorScheme.DepthText.Fade(ColorScheme.DepthBack, 0.5)))
                    {
                        using (Pen DashedPen2 = new Pen(ColorScheme.DepthText.Fade(ColorScheme.DepthBack, 0.5), 2))
                        {
                            using (Pen DashedPen3 = new Pen(ColorScheme.DepthText.Fade(ColorScheme.DepthBack, 0.0), 2))
                            {
                                using (SolidBrush Text = new SolidBrush(ColorScheme.DepthText))
                                {
                                    using (SolidBrush Text2 = new SolidBrush(ColorScheme.DepthText.Fade(ColorScheme.DepthBack, 0.5)))
                                    {
                                        // Dashed vertical line at the mid price, from the chart
                                        // bottom to MidPriceTopY.
                                        G.DrawLine(DashedPen, MidPriceX, ChartR.Bottom, MidPriceX, MidPriceTopY);

                                        string MidMarket1 = MidPrice.ToString(CryptoFormat(MidPrice), MiscUtil.AppCulture);
                                        Measured = MidMarket1.Measure(LargeFont);
                                        if (MidPriceWidth < Convert.ToInt32(Measured.Width)) MidPriceWidth = Convert.ToInt32(Measured.Width);
                                        {
                                            float Top = (float)ChartR.Top+10;
                                            // Radius of each zoom button: at least 9 pixels, or
                                            // 40% of the large label's height. The circles are
                                            // centred 1.5 radii beyond each end of the widest
                                            // mid-price label, zoom-out on the left and zoom-in on
                                            // the right.
                                            int Size = Convert.ToInt32(Math.Max(9, Measured.Height / 2 * 0.8f));
                                            int LeftCirc = Convert.ToInt32(ChartR.Center().X - MidPriceWidth / 2f - Size*1.5);
                                            int RightCirc = Convert.ToInt32(ChartR.Center().X + MidPriceWidth / 2f + Size*1.5);
                                            int YCirc = Convert.ToInt32(Top + Measured.Height / 2);
                                            G.DrawString(MidMarket1, LargeFont, Text, ChartR.Center().X - Measured.Width / 2, Top);
                                            Top += Measured.Height + 1;
                                            MidMarket1 = MidPrice.ToString("Mid Market Price");
                                            Measured = MidMarket1.Measure(TinyFont);
                                            G.DrawString(MidMarket1, TinyFont, Text2, ChartR.Center().X - Measured.Width / 2, Top);
                                            // Stored for the overlay, which uses it as the default
                                            // top of the trace box so the box starts below the
                                            // mid-price caption.
                                            BotMidPrice = Top + Measured.Height;
                                            // ZoomInRect and ZoomOutRect are the click areas that
                                            // Main_MouseClick and Main_MouseMove test. They are
                                            // recomputed on each Paint while the mid price is
                                            // shown.
                                            ZoomOutRect = new Rectangle(Convert.ToInt32(LeftCirc - Size), Convert.ToInt32(YCirc - Size), Convert.ToInt32(Size*2+1), Convert.ToInt32(Size*2 + 1));
                                            ZoomInRect = ZoomOutRect;
                                            ZoomInRect.X = Convert.ToInt32(RightCirc - Size);
                                            G.SmoothingMode = SmoothingMode.AntiAlias;
                                            // A hovered button is drawn in the unfaded text
                                            // colour. Otherwise it is drawn half faded into the
                                            // background.
                                            Pen DrawPen = InZoomIn ? DashedPen3 : DashedPen2;
                                            G.DrawEllipse(DrawPen, ZoomInRect);
                                            G.DrawLine(DrawPen, ZoomInRect.Center().X + 0.5f - Size + 4, ZoomInRect.Center().Y + 0.5f, ZoomInRect.Center().X + 0.5f + Size - 4, ZoomInRect.Center().Y + 0.5f);                                            
                                            G.DrawLine(DrawPen, ZoomInRect.Center().X + 0.5f, ZoomInRect.Center().Y - Size + 4 + 0.5f, ZoomInRect.Center().X + 0.5f, ZoomInRect.Center().Y + Size - 4 + 0.5f);
                                            DrawPen = InZoomOut ? DashedPen3 : DashedPen2;
                                            G.DrawEllipse(DrawPen, ZoomOutRect);
                                            G.DrawLine(DrawPen, ZoomOutRect.Center().X - Size + 4 + 0.5f, ZoomOutRect.Center().Y + 0.5f, ZoomOutRect.Center().X + Size - 4 + 0.5f, ZoomOutRect.Center().Y + 0.5f);
                                            G.SmoothingMode = MTSettings.NoAntialiasing;
                                        }
                                    }
                                }
                            }
                        }
                    }
                } 
                else
                {
                    // With no mid-price block, the trace box may start near the top of the chart.
                    BotMidPrice = 5;
                }

                using (Pen AskPen = new Pen(ColorScheme.DepthAsk, 2))
                {
                    // When the watermark is shown the fill is made half transparent so the
                    // watermark shows through. Otherwise it is an opaque blend of the side colour
                    // and the background.
                    using (SolidBrush Back2 = MTSettings.CHART_ShowWatermark ? new SolidBrush(ColorScheme.DepthAsk.Fade(ColorScheme.DepthBack,0.5).Transpare(.5)) : new SolidBrush(ColorScheme.DepthAsk.Fade(ColorScheme.DepthBack, 0.75)))
                    {
                        G.FillPolygon(Back2, Points);
                        G.DrawLines(AskPen, Points);
                    }
                }
                using (Pen BidPen = new Pen(ColorScheme.DepthBid, 2))
                {
                    using (SolidBrush Back2 = MTSettings.CHART_ShowWatermark ? new SolidBrush(ColorScheme.DepthBid.Fade(ColorScheme.DepthBack, 0.5).Transpare(.5)) : new SolidBrush(ColorScheme.DepthBid.Fade(ColorScheme.DepthBack, 0.75)))
                    {
                        G.FillPolygon(Back2, Points2);

                        G.DrawLines(BidPen, Points2);
                    }
                }
                // Axes are drawn last, so labels and ticks sit on top of the filled curves.
                DrawHorizontalAxis(G, sFormat2, UseMinInc);
                DrawVerticalAxis(G, maxbidask);

                // Only marks the control for repaint. Main_Paint then copies Bmp and adds the
                // trace.
                Main.Invalidate();
            }
            catch (Exception myex)
            {
                MTErrorObj EObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, exception: myex, mess:string.Format("Depth Chart Paint") );

                MTError.AddError(EObj);
                // Dropping Bmp makes Main_Paint draw nothing until a later Paint succeeds, so a
                // half-drawn bitmap is never shown.
                Bmp = null;
            }
            finally
            {
                if (G != null) G.Dispose();
            }
        }
        /// <summary>
        /// Maps a cumulative size onto the size axis, scaled so that max fills the chart's extent
        /// in that direction. For example, in Standard with Bottom 300, Height 280 and max 880, a
        /// size of 440 maps to Y 160.
        /// </summary>
        public float SizeCoord(double size, double max)
        {
            switch (Orientation)
            {
                case DepthChartOrientationType.Standard:
                    return (float)(ChartR.Bottom - size * ChartR.Height / max);
                case DepthChartOrientationType.UpsideDown:
                    return (float)(ChartR.Top + size * ChartR.Height / max);
                case DepthChartOrientationType.Right90:
                    return (float)(ChartR.Left + size * ChartR.Width / max);
                case DepthChartOrientationType.Left90:
                    return (float)(ChartR.Right - size * ChartR.Width / max);
            }
            return 0;
        }

        /// <summary>
        /// Created on first use. Each time it opens it rebuilds its items from the current flags
        /// and sets TraceMenuUp, which stops Main_MouseLeave clearing the trace while the menu is
        /// open.
        /// </summary>
        public MTThemedContextMenu TracingMenu
        {
            get
            {
                if (_tracingMenu == null)
                {
                    _tracingMenu = new MTThemedContextMenu();
                    _tracingMenu.Opening += (object sender, System.ComponentModel.CancelEventArgs e) =>
                    {
                        PopulateTracingMenu(TracingMenu);
                        TracingMenu.Tag = 1;
                        TraceMenuOpenLoc = Cursor.Position;
                        TraceMenuUp = true;
                    };
                    _tracingMenu.Closing += (object sender, ToolStripDropDownClosingEventArgs e) =>
                    {
                        TraceMenuUp = false;
                    };
                    // Starts with one placeholder item so the menu has something to open with. The
                    // Opening handler replaces it with the real items.
                    _tracingMenu.Items.Add(new ToolStripMenuItem());
                }

                return _tracingMenu.SkinIt();
            }
        }
        private bool TraceMenuUp = false;
        /// <summary>
        /// Rebuilds the items in two groups: four row toggles and, after a separator, the three
        /// mutually exclusive trace modes. Each item's Tag holds the key that TraceMenuClick
        /// switches on.
        /// </summary>
        private void PopulateTracingMenu(ContextMenuStrip menu)
        {
            menu.Items.Clear();
            menu.Tag = 1;
            ToolStripMenuItem menuitem = new ToolStripMenuItem("Show Price", null, TraceMenuClick);
            menuitem.Tag = "price";
            menuitem.Checked = GetShowFlag(DepthChartShowFlags.ShowPrice);
            menu.Items.Add(menuitem);
            menuitem = new ToolStripMenuItem("Show Price Delta", null, TraceMenuClick);
            menuitem.Tag = "delta";
            menuitem.Checked = GetShowFlag(DepthChartShowFlags.ShowPriceDelta);
            menu.Items.Add(menuitem);
            menuitem = new ToolStripMenuItem("Show Total Size", null, TraceMenuClick);
            menuitem.Tag = "totsize";
            menuitem.Checked = GetShowFlag(DepthChartShowFlags.ShowTotSize);
            menu.Items.Add(menuitem);
            menuitem = new ToolStripMenuItem("Show Total Value", null, TraceMenuClick);
            menuitem.Tag = "totval";
            menuitem.Checked = GetShowFlag(DepthChartShowFlags.ShowTotValue);
            menu.Items.Add(menuitem);
            menu.Items.Add(new ToolStripSeparator());
            menuitem = new ToolStripMenuItem("Trace", null, TraceMenuClick);
            menuitem.Tag = "trace";
            menuitem.Checked = GetShowFlag(DepthChartShowFlags.Trace);
            menu.Items.Add(menuitem);
            menuitem = new ToolStripMenuItem("Double Trace - by Total Size", null, TraceMenuClick);
            menuitem.Tag = "dbltracesize";
            menuitem.Checked = GetShowFlag(DepthChartShowFlags.DoubleTrackSize);
            menu.Items.Add(menuitem);
            menuitem = new ToolStripMenuItem("Double Trace - by Price Delta", null, TraceMenuClick);
            menuitem.Tag = "dbltracedelta";
            menuitem.Checked = GetShowFlag(DepthChartShowFlags.DoubleTrackDelta);
            menu.Items.Add(menuitem);

        }
        private Point TraceMenuOpenLoc;
        /// <summary>
        /// Row toggles flip their flag and then reopen the menu after closing it, through a posted
        /// UI call, so several rows can be toggled in turn. Trace-mode items only switch on, since
        /// SetShowFlag clears the other modes, and the menu stays closed.
        /// </summary>
        private void TraceMenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem drop = sender as ToolStripMenuItem;
            string key = (string)drop.Tag;
            switch (key)
            {
                case "price":
                    // Shows the flag's actual state in the check mark, which can differ from the
                    // request when this is the last remaining row.
                    drop.Checked = SetShowFlag(DepthChartShowFlags.ShowPrice, !GetShowFlag(DepthChartShowFlags.ShowPrice));
                    TracingMenu.Close();
                    Main.Invalidate();
                    // Reopening is posted so it runs after the close has finished. It opens at the
                    // gear position from the latest overlay.
                    Parent.UIPost(delegate (object a) {
                        TracingMenu.Show(Main, new Point(GearRect.Left, GearRect.Bottom));
                    }, null);
                    break;
                case "delta":
                    drop.Checked = SetShowFlag(DepthChartShowFlags.ShowPriceDelta, !GetShowFlag(DepthChartShowFlags.ShowPriceDelta));
                    TracingMenu.Close();
                    Main.Invalidate();
                    Parent.UIPost(delegate (object a) {
                        TracingMenu.Show(Main, new Point(GearRect.Left, GearRect.Bottom));
                    }, null);
                    break;
                case "totsize":
                    drop.Checked = SetShowFlag(DepthChartShowFlags.ShowTotSize, !GetShowFlag(DepthChartShowFlags.ShowTotSize));
                    TracingMenu.Close();
                    Main.Invalidate();
                    Parent.UIPost(delegate (object a) {
                        TracingMenu.Show(Main, new Point(GearRect.Left, GearRect.Bottom));
                    }, null);
                    break;
                case "totval":
                    drop.Checked = SetShowFlag(DepthChartShowFlags.ShowTotValue, !GetShowFlag(DepthChartShowFlags.ShowTotValue));
                    TracingMenu.Close();
                    Main.Invalidate();
                    Parent.UIPost(delegate (object a) {
                        TracingMenu.Show(Main, new Point(GearRect.Left, GearRect.Bottom));
                    }, null);
                    break;
                case "dbltracesize":
                    drop.Checked = SetShowFlag(DepthChartShowFlags.DoubleTrackSize, true);
                    TracingMenu.Close();
                    Main.Invalidate();
                    
                    break;
                case "dbltracedelta":
                    drop.Checked = SetShowFlag(DepthChartShowFlags.DoubleTrackDelta, true);
                    TracingMenu.Close();
                    Main.Invalidate();
                    break;
                case "trace":
                    drop.Checked = SetShowFlag(DepthChartShowFlags.Trace, true);
                    TracingMenu.Close();
                    Main.Invalidate();
                    break;
            }
        }

        private MTThemedContextMenu _tracingMenu = null;
        private int TraceRowHeight = 0;

        /// <summary>
        /// Only wires the PictureBox events and draws nothing. ColorScheme must be set before Paint
        /// renders anything, and RefreshData supplies the data and range.
        /// </summary>
        public DepthChartView(MTManagedWindow _parent, PictureBox pan)
        {
            Main = pan;
            Parent = _parent;
            Main.Paint += Main_Paint;
            Main.MouseMove += Main_MouseMove;
            Main.MouseWheel += Main_MouseWheel;
            Main.MouseLeave += Main_MouseLeave;
            Main.MouseClick += Main_MouseClick;
            Main.Resize += Main_Resize;
        }
    }
}

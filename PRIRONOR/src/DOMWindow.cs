/*
 * Builds the custom mouse cursors that a price-ladder grid with bid and ask columns shows while an
 * order is being placed or a capsule is dragged, and draws the dotted arrows that link the legs of
 * a conditional order. CreateTradeCursor paints each leg of an order onto a reusable bitmap around
 * a fixed middle row, spacing the legs vertically by their price offset from the first leg. It
 * links them with DrawModifyArrow according to the order's conditional type, crops to the painted
 * area and turns the result into an icon-backed cursor. DrawModifyArrow reads the grid's visible
 * rows to place capsules that are off screen. The CursorImage bitmap and the PrevHIcon handle
 * carry over between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.MTLookup;
using C1.Win.C1FlexGrid;
using C1.Win.C1SuperTooltip;
using PRIRONOR.Shared;
using PRIRONOR.Config;
using C1.Win.C1Ribbon;
using PRIRONOR.Util;
using PRIRONOR.Config;
using System.Windows.Forms.Design;
using PRIRONOR.Trading;
using PRIRONOR.Streamer;
using PRIRONOR.Properties;
using Newtonsoft.Json;
using PRIRONOR.StoredData;
using C1.Win.C1Themes;

namespace PRIRONOR
{
    public partial class DOMWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        private MTTradeTransactions _currentTransactions;
        private MTTradePositions _currentPositions;
        private OrderTypePanel _orderTypePanel;
        private MTDelayedAction _delayedActionPopulateAccountData;
        private Font TradeFontBold;
        private Font TradeFontReg;
        private Font TradeFontSmall;
        private int QuantityWidth;
        private Font Wingdings;
        private TradeRoundButton btCancel;
        private TradeRoundButton btConfirm;
        private TradeRoundButton btQty;
        private TradeRoundButton btModify;
        private TradeRoundButton btInfo;
        private TradeRoundButton btPeg;
        private TradeCapsule CurrentCap;
        private Link DragRight;
        private Link DragLeft;
        private Order _savedOrder;
        private MTNumericEdit _numQty;
        private ColumnView _currentView;
        private Font fixedFont;
        private const int SEPARATOR_WIDTH = 9;
        private Tuple<int, int> MinOrderCol;
        private SymbolData PriceVolumeSymbolData;
        private decimal _priceInc;
        private DateTime LastLineRecalc;
        private RectangleF BidUpArrow;
        private RectangleF BidDnArrow;
        private RectangleF AskUpArrow;
        private RectangleF AskDnArrow;
        private RectangleF PriceUpArrow;
        private RectangleF PriceDnArrow;
        private Rectangle BuyRect;
        private Rectangle SellRect;
        private SymbolData LastUpdatedL1SymbolData;
        private double TopBid;
        private double TopAsk;
        private C1SuperTooltip _domToolTip;
        private Streamer.Streamer CurrentStreamer;
        private double MaxBid;
        private int TotBid;
        private double MaxAsk;
        private int TotAsk;
        private double TotalBidSize;
        private double TotalAskSize;
        private double TotalVolSize;
        private Point MouseDownPoint;
        private System.Timers.Timer MouseTimer;
        private Panel panSource;
        private BaseGrid Grid;
        private Label SourceName;
        private RibbonTab ribTabData;
        private Label labelLast;
        private Label label1;
        private SplitContainer splitLevel1;
        private Label label3;
        private Label labelTime;
        private Label label2;
        private Label labelChange;
        private Label label6;
        private Label labelLow;
        private Label label5;
        private Label labelHigh;
        private Label label4;
        private Label labelVolume;
        private RibbonTab ribTabView;
        private RibbonGroup ribbonGroupDisplay;
        private RibbonToolBar ribToolbarFontSize;
        private RibbonButton ribBtFontGrow;
        private RibbonButton ribBtFontShrink;
        private RibbonGroup ribbonGroup3;
        private RibbonToggleButton ribToggleStart;
        private MTSymbolRibbonTextBox ribTxtSymbol;
        private RibbonComboBox ribCmbSource;
        private RibbonGroup ribbonGroup1;
        private RibbonSeparator ribbonSeparator1;
        private RibbonMenu ribMenuPanels;
        private RibbonMenu ribColors;
        private RibbonButton ribSetDefault;
        private RibbonToolBar ribbonToolBar1;
        private RibbonButton ribBtAddOption;
        private RibbonTopToolBar ribbonTopToolBar1;
        private RibbonBottomToolBar ribbonBottomToolBar1;
        private RibbonTopToolBar ribbonTopToolBar2;
        private RibbonBottomToolBar ribbonBottomToolBar2;
        private RibbonToolBar ribbonToolBar2;
        private RibbonToolBar ribbonToolBar3;
        private System.Windows.Forms.Timer ScrollTimer;
        private RibbonGroup ribGroupTradeCONFIGURE;
        private RibbonButton ribBTTradeCONFIGURE;
        private Panel AboveGrid;
        private MTC1Button btCenter;
        private Panel volumePanel;
        private Panel BelowGrid;
        private Panel GridPanel;
        private PictureBox panRight;
        private PictureBox panLeft;
        private RibbonToolBar ribToolbarTrading1;
        private RibbonCheckBox ribCBTradingModifyOnClick;
        private RibbonCheckBox ribCBTradingArm;
        private RibbonTab ribTabOrder;
        private RibbonGroup ribGroupTradeDefaults;
        private MTRibNumericEdit ribTradeQty;
        private RibbonComboBox ribTradeTIF;
        private RibbonComboBox ribTradeSpInst;
        private MTC1Button btSell;
        private MTC1Button btBuy;
        private MTC1Button btCancelAll;
        private Panel panPL;
        private Label labDisplay;
        private MTC1Button btCancelSell;
        private MTC1Button btCancelBuy;
        private Label labWhich;
        private MTC1Button btReverse;
        private MTC1Button btFlatten;
        private ToolTip GeneralToolTip;
        private TradeQTYTabs qtyPanel;
        private BalancesPanel balancesPanel;
        private MTRibNumericEdit ribNumPriceInc;
        private C1SuperTooltip WindowToolTip;
        private Label labPl;
        private Label labTotAsk;
        private Label labTotBid;
        private Label labTotVol;
        private RibbonToolBar ribbonToolBar4;
        private RibbonButton ribBtQtyHalf;
        private RibbonCheckBox ribCBShowVolume;
        private RibbonSeparator ribbonSeparator2;
        private RibbonCheckBox ribCBCursorPL;
        private RibbonCheckBox ribCBColumnPL;
        private MTLocateReserveC1RibbonButton ribBtLocateReserve;
        private RibbonButton ribBtHotkeys;
        private RibbonButton ribBtSavedOrders;
        private RibbonComboBox rbCmbFills;
        private RibbonButton rbFillsNone;
        private RibbonButton rbFillsArrow;
        private RibbonButton rbFillsCircle;
        private RibbonButton rbFillDiamond;
        private MTLocateReservePictureBox btLocateReserve;
        private MTHaltButton btHalted;
        private RibbonComboBox ribTradeRoute;
        private RibbonCheckBox ribCBShowRouting;

        #region cursor

        /// <summary>
        /// Frees a native icon handle; CreateTradeCursor calls it on PrevHIcon before it creates a
        /// new handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "DestroyIcon")]
        private static extern bool DestroyIcon(IntPtr handle);
        private OrderType CurrentTradeCursorType = OrderType.None;
        private bool CurrentTradeCursorBuy = false;
        /// <summary>
        /// Set by GetTradeCursor to the order whose cursor was built last.
        /// </summary>
        private Order CurrentTradeCursorOrder = null;
        /// <summary>
        /// GetTradeCursor's parameter of the same name hides this field inside that method.
        /// </summary>
        private Order PlacingOrder;

        /// <summary>
        /// Rebuilds the cursor through CreateTradeCursor on every call rather than reusing
        /// CurrentTradeCursor, so Changed always comes back true. The new cursor and its order are
        /// stored in CurrentTradeCursor and CurrentTradeCursorOrder, and the result can be null
        /// when CreateTradeCursor returns null.
        /// </summary>
        public Cursor GetTradeCursor(Order PlacingOrder, int curx, int cury, out bool Changed)
        {
            Changed = false;
            Changed = true;
            CurrentTradeCursor = CreateTradeCursor(PlacingOrder, curx, cury);
            CurrentTradeCursorOrder = PlacingOrder;
            return CurrentTradeCursor;
        }

        /// <summary>
        /// Draws the quantity as white text in a blue gradient box centred across the top of the
        /// surface, and returns the box height. Width is the text width plus 10 and height the text
        /// height plus 6. Text measuring 20 by 13 gives a 30 by 19 box, which starts at x = 35 on a
        /// 100-pixel-wide surface.
        /// </summary>
        private int DrawItemCount(int Qty, Graphics g, System.Drawing.Size size)
        {
            string txt = Qty.ToString();
            SizeF textSize = txt.Measure(SystemFonts.DefaultFont);
            int w = Convert.ToInt32(textSize.Width + 10);
            int h = Convert.ToInt32(textSize.Height + 6);
            Rectangle srect = new Rectangle((size.Width - w) / 2, 0, w, h);
            using (LinearGradientBrush brush = new LinearGradientBrush(srect, Color.FromArgb(64, 64, 140), Color.FromArgb(0, 147, 249), 90f))
            {
                g.FillRectangle(brush, srect);
            }
            g.DrawRectangle(Paintbox.Pen(Color.White), srect);
            g.DrawString(txt, SystemFonts.DefaultFont, Brushes.White, srect.X + 5, srect.Y + 3);
            return h;
        }

        /// <summary>
        /// Paints the order's first capsule at a fixed row, draws each further leg above or below
        /// it by price, adds the arrow pointer and the links between legs, then crops to the
        /// painted bounds. The crop becomes a cursor whose hot spot is the arrow tip.
        /// </summary>
        public Cursor CreateTradeCursor(Order ord, int curx, int cury)
        {
            // A leg quantity of -1 yields no cursor, so callers must handle a null result.
            TradeLeg leg = ord.GetLeg(-1);
            if (leg.Quantity == -1)
                return null;
            int left = 0;
            // Horizontal positions are measured from the left edge of the BIDS column, so x = 0 in
            // the bitmap is that edge, ColWidth is where ASKS starts and RightSide where it ends.
            int BidsWidth = Grid.Cols["BIDS"].Width;
            int LeftSide = 0;
            int ColWidth = Grid.Cols["ASKS"].Left - Grid.Cols["BIDS"].Left;
            int RightSide = Grid.Cols["ASKS"].Right - Grid.Cols["BIDS"].Left;
            int imgwidth = RightSide - left;
            int RowHeight = Grid.RowHeight;

            // The bitmap is cached in CursorImage and replaced only when it is too narrow. Its
            // 4000-pixel height, with the first capsule at BidY = 2000, leaves room above and
            // below for legs priced away from it.
            if (CursorImage == null || CursorImage.Width < imgwidth)
                CursorImage = new Bitmap(imgwidth, 4000);
            Bitmap bm = CursorImage;

            // Buy legs are drawn in the bid column at x = 0 and sell legs in the ask column at x =
            // ColWidth.
            int defaultColumn = leg.IsBuy ? LeftSide : ColWidth;
            int BidY = 2000;
            myrectangle TotalrectSize = new myrectangle();
            using (Graphics g = Graphics.FromImage(bm))
            {
                // Clearing to fully transparent stops the previous cursor's pixels from showing
                // through the reused bitmap.
                g.Clear(Color.FromArgb(0, 0, 0, 0));
                TradeCapsule cap = CreateNewTradeCapsule(0, leg.IsBuy, leg.OrderType, false, false, PricePegMode.None);
                double PriceInc = dblPriceInc;
                // Rounds the last price down to a multiple of the price increment. The small
                // epsilon keeps a quotient that floating point leaves as 1004.99999999 instead of
                // 1005 from flooring to 1004, so with increment 0.01 a last price of 10.05 stays
                // 10.05.
                double p = Math.Floor((this.lastSymData.Last + 1e-08) / PriceInc) * PriceInc;
                DrawCapsuleForCursor(leg.IsBuy, g, new Point(defaultColumn, BidY), cap, 0, null);
                cap.PositionPrice = p;
                // TotalrectSize grows to enclose each item drawn and later sets the crop.
                TotalrectSize.update(cap.RPill);
                Point HotSpot = System.Windows.Forms.Cursors.Arrow.HotSpot;
                {
                    // The standard arrow goes 2 px right of the first capsule, shifted down by
                    // cury % RowHeight so it sits at the pointer's offset within its row. With
                    // cury 75 and rows 20 px high, it is 15 px below the capsule top.
                    Rectangle CursorRect = new Rectangle(cap.RPill.Right + 2, cap.RPill.Top + cury % RowHeight, System.Windows.Forms.Cursors.Arrow.Size.Width, System.Windows.Forms.Cursors.Arrow.Size.Height);
                    // Moves the arrow's own hot spot into bitmap coordinates.
                    HotSpot.X += CursorRect.X;
                    HotSpot.Y += CursorRect.Y;
                    System.Windows.Forms.Cursors.Arrow.Draw(g, CursorRect);
                    TotalrectSize.update(CursorRect);
                }

                // Holds capsules by leg index for the arrow step below, with three slots.
                TradeCapsule[] cap2 = new TradeCapsule[3];
                cap2[0] = cap;
                for (int i = 1; i < ord.Count; i++)
                {
                    leg = ord.GetLeg(i);
                    TradeCapsule cap1 = CreateNewTradeCapsule(0, leg.IsBuy, leg.OrderType, false, false, PricePegMode.None);
                    // A leg's offset comes from its limit price when that is nonzero, otherwise
                    // from its stop price, and the price type is taken from the same field.
                    double orderPrice = System.Convert.ToDouble(leg.LimitPrice != decimal.Zero ? leg.LimitPrice : leg.StopPrice);
                    OrderPriceType orderType = (leg.LimitPrice != decimal.Zero ? leg.LimitPriceType : leg.StopPriceType);
                    // Buy legs are offset upward in price and sell legs downward.
                    int signOfPrice = leg.IsBuy ? 1 : -1;
                    switch (orderType)
                    {
                        case OrderPriceType.OffsetPercent:
                            // With a first-leg price of 100 and an offset of 2, a buy leg lands at
                            // 102 and a sell leg at 98.
                            cap1.PositionPrice = cap.PositionPrice * (100 + signOfPrice * System.Convert.ToDouble(orderPrice)) / 100.0;
                            break;
                        case OrderPriceType.Price:
                            cap1.PositionPrice = cap.PositionPrice + signOfPrice * System.Convert.ToDouble(orderPrice);
                            break;
                        case OrderPriceType.OffsetTicks:
                            // Four ticks on a buy leg with a 0.25 tick size add 1.00 to the first
                            // leg's price.
                            cap1.PositionPrice = cap.PositionPrice + signOfPrice * orderPrice * MinTickSize;
                            break;
                        default:
                            cap1.PositionPrice = cap.PositionPrice;
                            break;
                    }
                    // Snaps the leg price to the increment, with the same epsilon guard as the
                    // first leg.
                    cap1.PositionPrice = Math.Floor((cap1.PositionPrice + 0.000001) / PriceInc) * PriceInc;
                    int Column = leg.IsBuy ? LeftSide : ColWidth;
                    // Higher prices are drawn higher. A leg 0.05 above the first, at increment
                    // 0.01 with 20 px rows, is 100 px up at y = 1900.
                    int y = BidY - Convert.ToInt32((cap1.PositionPrice - cap.PositionPrice) * RowHeight / PriceInc);
                    DrawCapsuleForCursor(leg.IsBuy, g, new Point(Column, y), cap1, 0, null);
                    TotalrectSize.update(cap1.RPill);
                    cap2[i] = cap1;
                }
                // OTA links leg 0 to 1; OCA links 0 to 1 and 0 to 2; OUO adds a two-way link
                // between 1 and 2; OSO chains 0 to 1 to 2; OTOCA draws a two-way link between 0
                // and 1.
                switch (ord.ConditionalType)
                {
                    case OrderConditionalType.OTA:
                        DrawModifyArrow(g, cap2[0], cap2[1], Color.White, Color.Black);
                        break;
                    case OrderConditionalType.OCA:
                        DrawModifyArrow(g, cap2[0], cap2[1], Color.White, Color.Black);
                        DrawModifyArrow(g, cap2[0], cap2[2], Color.White, Color.Black);
                        break;
                    case OrderConditionalType.OUO:
                        DrawModifyArrow(g, cap2[0], cap2[1], Color.White, Color.Black);
                        DrawModifyArrow(g, cap2[0], cap2[2], Color.White, Color.Black);
                        DrawModifyArrow(g, cap2[1], cap2[2], Color.White, Color.Black, true);
                        break;
                    case OrderConditionalType.OSO:
                        DrawModifyArrow(g, cap2[0], cap2[1], Color.White, Color.Black);
                        DrawModifyArrow(g, cap2[1], cap2[2], Color.White, Color.Black);
                        break;
                    case OrderConditionalType.OTOCA:
                        DrawModifyArrow(g, cap2[0], cap2[1], Color.White, Color.Black, true);
                        break;
                    case OrderConditionalType.None:
                    default:
                        break;
                }

                // Copies only the painted region out of the large bitmap so the cursor is no
                // bigger than its content.
                using (Bitmap croppedBitmap = new Bitmap(TotalrectSize.Width, TotalrectSize.Height))
                {
                    using (Graphics g2 = Graphics.FromImage(croppedBitmap))
                    {
                        g2.DrawImage(bm, new Rectangle(0, 0, TotalrectSize.Width, TotalrectSize.Height),
                            TotalrectSize.X1, TotalrectSize.Y1, TotalrectSize.Width, TotalrectSize.Height, GraphicsUnit.Pixel);

                        // The hot spot is made relative to the crop's top-left corner.
                        HotSpot.X -= TotalrectSize.X1;
                        HotSpot.Y -= TotalrectSize.Y1;

                        // On a scaled display the bitmap and hot spot are both multiplied by the
                        // factor.
                        float scale = GetScalingFactor();
                        if (scale != 1.0)
                        {
                            using (Bitmap resizedBitmap = (Bitmap)croppedBitmap.Resize((int)(croppedBitmap.Width * scale), (int)(croppedBitmap.Height * scale)))
                            {
                                if (PrevHIcon != IntPtr.Zero)
                                    DestroyIcon(PrevHIcon);
                                // With scale 1.5 a hot spot at (10, 8) becomes (15, 12).
                                IntPtr ptr = WinAPI.GetHicon(resizedBitmap, new Point((int)(HotSpot.X * scale), (int)(HotSpot.Y * scale)));
                                System.Windows.Forms.Cursor c = new System.Windows.Forms.Cursor(ptr);
                                PrevHIcon = ptr;
                                return c;
                            }
                        }
                        else
                        {
                            // The icon handle from the previous cursor, scaled or not, is released
                            // before a new one is created, so only one such handle is held at a time.
                            if (PrevHIcon != IntPtr.Zero)
                                DestroyIcon(PrevHIcon);
                            IntPtr ptr = WinAPI.GetHicon(croppedBitmap, HotSpot);
                            System.Windows.Forms.Cursor c = new System.Windows.Forms.Cursor(ptr);
                            PrevHIcon = ptr;
                            return c;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a dotted arrow with a shadow 1 px lower from one capsule to another, optionally
        /// with heads at both ends. Capsules that are close get a short routed line or an arc;
        /// others get a straight connector between their edges.
        /// </summary>
        private void DrawModifyArrow(Graphics g, TradeCapsule Pre, TradeCapsule After, Color ArrowColor, Color ShadowColor, bool BothWays = false)
        {
            float lineX1 = 0;
            float lineY1 = 0;
            float lineX2 = 0;
            float lineY2 = 0;

            // The visible price range is recomputed from the grid's top and bottom rows on each
            // call.
            PriceAtTop = PriceFromRow(Grid.TopRow);
            PriceAtBot = PriceFromRow(Grid.BottomRow);
            if (Pre.RPill.Width == 0 || ((Pre.TheTransaction != null) && (Pre.PositionPrice > PriceAtTop || Pre.PositionPrice < PriceAtBot)))
            {
                Rectangle cell = Grid.GetCellRect(Grid.TopRow + 1, 0);
                // Each increment above the top price moves y up one row. With cell.Top 40, 20 px
                // rows and a price 3 increments above the top, y = 40 - 20 - 60 = -40.
                int y = cell.Top - Grid.RowHeight - Convert.ToInt32((Pre.PositionPrice - PriceAtTop) / dblPriceInc) * Grid.RowHeight;
                if (Pre.TheTransaction.IsBuy)
                    Pre.RPill = new Rectangle(Grid.Cols["BIDORDERS"].Left, y, Grid.Cols["BIDORDERS"].Width, Grid.RowHeight);
                else
                    Pre.RPill = new Rectangle(Grid.Cols["ASKORDERS"].Left, y, Grid.Cols["ASKORDERS"].Width, Grid.RowHeight);
            }
            if (After.RPill.Width == 0 || ((After.TheTransaction != null) && (After.PositionPrice > PriceAtTop || After.PositionPrice < PriceAtBot)))
            {
                Rectangle cell = Grid.GetCellRect(Grid.TopRow + 1, 0);
                int y = 0;
                // Convert.ToInt32 throws OverflowException when the row distance is too large or
                // not a number; y then stays 0.
                try
                {
                    y = cell.Top - Grid.RowHeight - Convert.ToInt32((After.PositionPrice - PriceAtTop) / dblPriceInc) * Grid.RowHeight;
                }
                catch (Exception)
                {
                }
                if (After.TheTransaction.IsBuy)
                    After.RPill = new Rectangle(Grid.Cols["BIDORDERS"].Left, y, Grid.Cols["BIDORDERS"].Width, Grid.RowHeight);
                else
                    After.RPill = new Rectangle(Grid.Cols["ASKORDERS"].Left, y, Grid.Cols["ASKORDERS"].Width, Grid.RowHeight);
            }
            Rectangle rect1 = Pre.RPill;
            Rectangle rect2 = After.RPill;
            // Inflating both rectangles by 6 makes capsules within about 12 px of each other count
            // as close, which sends them to the routed paths below.
            rect1.Inflate(6, 6);
            rect2.Inflate(6, 6);
            using (Pen ArrowPen = new Pen(ArrowColor, 2))
            using (Pen ShadowPen = new Pen(ShadowColor, 2))
            using (SolidBrush ArrowBrush = new SolidBrush(ArrowColor))
            using (SolidBrush ShadowBrush = new SolidBrush(ShadowColor))
            {
                ArrowPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                ShadowPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                if (rect1.IntersectsWith(rect2))
                {
                    // The original rectangles are restored, and rect2 is grown by 2 so the line
                    // ends just outside the target capsule.
                    rect1 = Pre.RPill;
                    rect2 = After.RPill;


                    rect2.Inflate(2, 2);
                    bool arcForm = false;
                    // Right edges more than 2 px apart mean the two capsules sit in different
                    // columns.
                    if (Math.Abs(rect1.Right - rect2.Right) > 2)
                    {
                        if (rect1.Right < rect2.Right)
                        {
                            // Tops within 14 px mean nearly the same row, so a curved arc is used
                            // instead of a line.
                            if (Math.Abs(rect1.Top - rect2.Top) < 14)
                            {
                                lineX1 = rect1.Left + rect1.Width / 2;
                                lineY1 = rect1.Top;
                                lineX2 = rect2.Right - 25;
                                lineY2 = rect2.Top;
                                arcForm = true;
                            }
                            else if (rect1.Top < rect2.Top)
                            {
                                lineX1 = rect1.Right;
                                lineY1 = rect1.Top + 10;
                                lineX2 = Math.Min(rect2.Right - 10, lineX1 + 30);
                                lineY2 = rect2.Top;
                            }
                            else
                            {
                                lineX1 = rect1.Right;
                                lineY1 = rect1.Bottom - 10;
                                lineX2 = Math.Min(rect2.Right - 10, lineX1 + 30);
                                lineY2 = rect2.Bottom;
                            }
                        }
                        else
                        {
                            if (Math.Abs(rect1.Top - rect2.Top) < 14)
                            {
                                lineX1 = rect1.Right - rect1.Width / 2;
                                lineY1 = rect1.Top;
                                lineX2 = rect2.Left + 25;
                                lineY2 = rect2.Top;
                                arcForm = true;
                            }
                            else if (rect1.Top < rect2.Top)
                            {
                                lineX1 = rect1.Left;
                                lineY1 = rect1.Top + 10;
                                lineX2 = Math.Max(rect2.Left + 10, lineX1 - 30);
                                lineY2 = rect2.Top;
                            }
                            else
                            {
                                lineX1 = rect1.Left;
                                lineY1 = rect1.Bottom - 10;
                                lineX2 = Math.Max(rect2.Left + 10, lineX1 - 30);
                                lineY2 = rect2.Bottom;
                            }
                        }
                    }

                    if (lineX1 == -1000) return;
                    // Y values are clamped to plus or minus 10000 so extrapolated off-screen
                    // positions stay within drawable coordinates.
                    lineY1 = Math.Max(-10000, Math.Min(10000, lineY1));
                    lineY2 = Math.Max(-10000, Math.Min(10000, lineY2));
                    if (arcForm)
                    {
                        PointF Pt1 = new PointF(lineX1, lineY1);
                        PointF Pt2 = new PointF(lineX2, lineY2);
                        // Identical end points are skipped because a zero distance would divide by
                        // zero below.
                        if (Pt1.X != Pt2.X || Pt1.Y != Pt2.Y)
                        {
                            PointF pt = new PointF((Pt1.X + Pt2.X) / 2, (Pt1.Y + Pt2.Y) / 2);
                            float dist = (float)Math.Sqrt((Pt1.X - Pt2.X) * (Pt1.X - Pt2.X) + (Pt1.Y - Pt2.Y) * (Pt1.Y - Pt2.Y));
                            // Keeping the radius larger than half the chord keeps the square root
                            // non-negative. For a 60 px chord, r = 50 and the centre lies 40 px
                            // from the chord's midpoint.
                            float r = dist / 1.2f;
                            float X, Y;
                            // j puts the circle's centre on one side of the chord or the other,
                            // depending on whether the arc runs right or left.
                            float j = Pt2.X - Pt1.X > 0 ? 1 : -1;
                            X = pt.X + j * (float)(Math.Sqrt(r * r - dist / 2f * (dist / 2)) * (Pt1.Y - Pt2.Y) / dist);
                            Y = pt.Y + j * (float)(Math.Sqrt(r * r - dist / 2f * (dist / 2)) * (Pt2.X - Pt1.X) / dist);
                            PointF ptN = new PointF(X, Y);
                            // Angles are negated because screen y grows downward while Atan2
                            // assumes it grows upward.
                            float StartAngle = -(float)(Math.Atan2(ptN.Y - Pt1.Y, Pt1.X - ptN.X) * 180 / Math.PI);
                            float SweepAngle = -(float)(Math.Atan2(ptN.Y - Pt2.Y, Pt2.X - ptN.X) * 180 / Math.PI);
                            // The shadow arc is drawn 1 px lower and first, so the dotted arrow
                            // arc lies on top of it.
                            g.DrawArc(ShadowPen, Rectangle.Round(new RectangleF(ptN.X - r, ptN.Y - r + 1f, r * 2f, r * 2f)), StartAngle, SweepAngle - StartAngle);
                            g.DrawArc(ArrowPen, Rectangle.Round(new RectangleF(ptN.X - r, ptN.Y - r, r * 2f, r * 2f)), StartAngle, SweepAngle - StartAngle);
                            // The head is built from a point 10 px back along the arc's direction
                            // to Pt2, with size 7; a null head is skipped.
                            Point[] ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(Pt2.X - 10f * (float)Math.Cos((j * 90f + SweepAngle) * Math.PI / 180f),
                                                        Pt2.Y - 10f * (float)Math.Sin((j * 90f + SweepAngle) * Math.PI / 180f) + 1, Pt2.X, Pt2.Y + 1, 7);
                            if (ArrowHead != null)
                                g.FillPolygon(ShadowBrush, ArrowHead);
                            ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(Pt2.X - 10f * (float)Math.Cos((j * 90f + SweepAngle) * Math.PI / 180f),
                                                        Pt2.Y - 10f * (float)Math.Sin((j * 90f + SweepAngle) * Math.PI / 180f), Pt2.X, Pt2.Y, 7);
                            if (ArrowHead != null)
                                g.FillPolygon(ArrowBrush, ArrowHead);
                            // The second head at Pt1 reuses the angle computed at the end of the
                            // arc.
                            if (BothWays)
                            {
                                ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(Pt1.X - 10f * (float)Math.Cos((j * 90f + SweepAngle) * Math.PI / 180f),
                                                        Pt1.Y - 10f * (float)Math.Sin((j * 90f + SweepAngle) * Math.PI / 180f) + 1, Pt1.X, Pt1.Y + 1, 7);
                                if (ArrowHead != null)
                                    g.FillPolygon(ShadowBrush, ArrowHead);
                                ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(Pt1.X - 10f * (float)Math.Cos((j * 90f + SweepAngle) * Math.PI / 180f),
                                                        Pt1.Y - 10f * (float)Math.Sin((j * 90f + SweepAngle) * Math.PI / 180f), Pt1.X, Pt1.Y, 7);
                                if (ArrowHead != null)
                                    g.FillPolygon(ArrowBrush, ArrowHead);
                            }
                        }
                    }
                    else
                    {
                        // Straight routed path: the shadow line, then the arrow line, then heads
                        // at the end point.
                        g.DrawLine(ShadowPen, lineX1, lineY1 + 1, lineX2, lineY2 + 1);
                        g.DrawLine(ArrowPen, lineX1, lineY1, lineX2, lineY2);
                        Point[] ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(lineX1, lineY1 + 1, lineX2, lineY2 + 1, 7);
                        if (ArrowHead != null)
                            g.FillPolygon(ShadowBrush, ArrowHead);
                        ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(lineX1, lineY1, lineX2, lineY2, 7);
                        if (ArrowHead != null)
                            g.FillPolygon(ArrowBrush, ArrowHead);
                        if (BothWays)
                        {
                            // Swapping the end points puts the extra head at the start of the
                            // line.
                            ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(lineX2, lineY2 + 1, lineX1, lineY1 + 1, 7);
                            if (ArrowHead != null)
                                g.FillPolygon(ShadowBrush, ArrowHead);
                            ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(lineX2, lineY2, lineX1, lineY1, 7);
                            if (ArrowHead != null)
                                g.FillPolygon(ArrowBrush, ArrowHead);
                        }
                    }
                }
                else
                {
                    rect1 = Pre.RPill;
                    rect2 = After.RPill;
                    // For capsules that are far apart, FindLineConnectingTwoRectangles supplies
                    // the end points on the two rectangles.
                    PRIRONOR.Shared.MTUtil.FindLineConnectingTwoRectangles(rect1, rect2, out lineX1, out lineY1, out lineX2, out lineY2);
                    lineY1 = Math.Max(-10000, Math.Min(10000, lineY1));
                    lineY2 = Math.Max(-10000, Math.Min(10000, lineY2));
                    g.DrawLine(ShadowPen, lineX1, lineY1 + 1, lineX2, lineY2 + 1);
                    g.DrawLine(ArrowPen, lineX1, lineY1, lineX2, lineY2);
                    Point[] ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(lineX1, lineY1 + 1, lineX2, lineY2 + 1, 7);
                    if (ArrowHead != null)
                        g.FillPolygon(ShadowBrush, ArrowHead);
                    ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(lineX1, lineY1, lineX2, lineY2, 7);
                    if (ArrowHead != null)
                        g.FillPolygon(ArrowBrush, ArrowHead);
                    if (BothWays)
                    {
                        ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(lineX2, lineY2 + 1, lineX1, lineY1 + 1, 7);
                        if (ArrowHead != null)
                            g.FillPolygon(ShadowBrush, ArrowHead);
                        ArrowHead = PRIRONOR.Shared.MTUtil.GetArrowHead(lineX2, lineY2, lineX1, lineY1, 7);
                        if (ArrowHead != null)
                            g.FillPolygon(ArrowBrush, ArrowHead);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a drag cursor from the capsule drawn at the given price, with the arrow pointer
        /// at the capsule's centre and the DragEffect_Modify image beside it. The hot spot is the
        /// capsule centre.
        /// </summary>
        public Cursor CreateDragCursor(TradeCapsule cap, decimal ShowPrice)
        {
            Bitmap bm = new Bitmap(220, 170);
            using (Graphics g = Graphics.FromImage(bm))
            {
                int Left = 0;
                int Top = 0;
                Rectangle imgRect = DrawCapsuleForCursor(cap.BuySide, g, new Point(Left, Top), cap, ShowPrice, null);

                // The arrow and the hot spot both sit at the centre of the drawn capsule.
                Point rectCenter = new Point(imgRect.Width / 2, imgRect.Height / 2);
                System.Windows.Forms.Cursors.Arrow.Draw(g, new Rectangle(rectCenter.X, rectCenter.Y, System.Windows.Forms.Cursors.Arrow.Size.Width, System.Windows.Forms.Cursors.Arrow.Size.Height));
                // The overlay starts half an arrow width right of centre and 14 px above the
                // arrow's bottom.
                Left = rectCenter.X + System.Windows.Forms.Cursors.Arrow.Size.Width / 2;
                Top = rectCenter.Y + System.Windows.Forms.Cursors.Arrow.Size.Height - 14;
                Bitmap b = Resources.DragEffect_Modify;
                g.DrawImage(b, Left, Top);
                float scale = GetScalingFactor();
                if (scale != 1.0)
                {
                    // On a scaled display the bitmap is resized and the hot spot scaled to match
                    // before the icon is made.
                    Bitmap resizedBitmap = (Bitmap)bm.Resize((int)(bm.Width * scale), (int)(bm.Height * scale));
                    rectCenter.X = Convert.ToInt32(rectCenter.X * scale);
                    rectCenter.Y = Convert.ToInt32(rectCenter.Y * scale);
                    bm.Dispose();
                    IntPtr ptr = WinAPI.GetHicon(resizedBitmap, rectCenter);
                    resizedBitmap.Dispose();
                    Cursor c = new Cursor(ptr);
                    return c;
                }
                else
                {
                    IntPtr ptr = WinAPI.GetHicon(bm, rectCenter);
                    // The bitmap is disposed once the icon handle has been created from it.
                    bm.Dispose();
                    Cursor c = new Cursor(ptr);
                    return c;

                }
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Steema.TeeChart;

namespace PRIRONOR
{
    /// <summary>
    /// Chart window helpers the window's other parts call: open-chart bookkeeping, painting suspension,
    /// capsule placement and painting, pegged capsules, trendline alert refresh, the max pain, X and Y axis
    /// menus, the on-chart box menus and the ribbon trade actions.
    /// </summary>
    public partial class ChartWindow
    {
        /// <summary>The chart windows open now (for charts of one symbol, timeframe and hours sharing drawings).</summary>
        private static readonly List<ChartWindow> ChartsShown = new List<ChartWindow>();

        /// <summary>The chart the on-chart boxes are laid out on.</summary>
        internal TChart BoxChart
        {
            get { return Charts != null && Charts.Count > 0 && Charts[0] != null ? Charts[0].TheChart : mainChart; }
        }

        /// <summary>Each chart's DrawingID at the last drawings load, in chart order.</summary>
        internal List<long> DrawingIDs = new List<long>();
        /// <summary>The symbol whose historical trendlines were last fixed up.</summary>
        internal string HistTrendlinesFixed;
        internal MTThemedContextMenu ResetSeparatorsMenu;

        public ShareFlags SupportedSharing
        {
            get { return ShareFlags.Image; }
        }

        private void AddToChartsShown()
        {
            lock (ChartsShown)
                if (!ChartsShown.Contains(this)) ChartsShown.Add(this);
        }

        private void RemoveFromChartsShown()
        {
            lock (ChartsShown)
                ChartsShown.Remove(this);
        }

        /// <summary>True when another open chart shows this symbol with the same timeframe and extended hours.</summary>
        private bool IsAnotherChartShowingForThisTimeframeIDExtendedHours()
        {
            lock (ChartsShown)
                return ChartsShown.Any(c => c != this && !c.IsClosed && c.StrSymbol == StrSymbol && c.Historical == Historical &&
                    c.ChartTimeframeID == ChartTimeframeID && c.ShowExtendedHours == ShowExtendedHours);
        }

        private int _paintSuspendCount = 0;

        /// <summary>Stops the charts redrawing while many changes are made; ResumePainting redraws once.</summary>
        private void SuspendPainting()
        {
            if (_paintSuspendCount++ > 0) return;
            SuspendLayout();
            if (Charts != null)
                foreach (ChartInfo ci in Charts)
                    if (ci?.TheChart != null) ci.TheChart.AutoRepaint = false;
        }

        private void ResumePainting()
        {
            if (_paintSuspendCount == 0 || --_paintSuspendCount > 0) return;
            if (Charts != null)
                foreach (ChartInfo ci in Charts)
                    if (ci?.TheChart != null) ci.TheChart.AutoRepaint = true;
            ResumeLayout(true);
            Charts?.RefreshAll(true);
        }

        /// <summary>The boxes work out their widths again at the next paint.</summary>
        private void ResetDragBoxMaxWidths()
        {
            if (DragBoxes == null) return;
            foreach (ChartBoxBase box in DragBoxes)
                if (box != null) box.MaxBoxWidth = 0;
        }

        private bool DragBoxesMenuIsShowing()
        {
            return DragBoxes != null && DragBoxes.Any(b => b != null && b.HasGear && b.Menu.Visible);
        }

        /// <summary>A click on a box's gear opens its menu; true when a box took the click.</summary>
        private bool DragBoxGearBoxClick(Point location)
        {
            if (DragBoxes == null) return false;
            foreach (ChartBoxBase box in DragBoxes)
                if (box != null && box.Visible && box.GearBoxClick(location)) return true;
            return false;
        }

        /// <summary>A cursor showing the drag effect (copy, move) for dragging drawings.</summary>
        private Cursor MakeDragCursor(DragDropEffects effect)
        {
            return (effect & DragDropEffects.Copy) != 0 ? Cursors.UpArrow : Cursors.SizeAll;
        }

        /// <summary>
        /// A stop or limit given as an offset from a price (per its price type) as a price: percent is
        /// taken of the price, points are added to it, ticks count in pennies; with no offset type the
        /// value is the price itself.
        /// </summary>
        public static double CalcOffsetPrice(double price, double offset, OrderPriceType type)
        {
            if ((type & OrderPriceType.OffsetPercent) != 0)
                return price + price * offset / 100.0;
            if ((type & OrderPriceType.OffsetPoints) != 0)
                return price + offset;
            if ((type & OrderPriceType.OffsetTicks) != 0)
                return price + offset * 0.01;
            return offset;
        }

        public static double CalcOffsetPrice(double price, decimal offset, OrderPriceType type)
        {
            return CalcOffsetPrice(price, (double)offset, type);
        }

        /// <summary>
        /// Remembers where the position capsule stands, so it is drawn there again after a reload, and
        /// where each order's capsule stands (gCapPosition, by order ID, shared by all chart windows),
        /// so a capsule made again for that order goes back there (GetgCapPosition).
        /// </summary>
        private void PreserveCapPositions()
        {
            if (VTR.PosCapsuleList.Count > 0)
            {
                PositionXPixPos = VTR.PosCapsuleList[0].XPixPos;
                PositionWasSet = true;
            }
            lock (VTR.TradeCapsuleList)
            {
                lock (gCapPositionLock)
                {
                    foreach (TradeCapsule cap in VTR.TradeCapsuleList)
                    {
                        string key = cap.TheTransaction?.OrderID;
                        if (string.IsNullOrEmpty(key) || cap.XPos == 0) continue;
                        gCapPosition[key] = new CapPositionRecord(cap.XPos, DateTime.Now);
                    }
                }
            }
        }

        /// <summary>Where a new order capsule goes: where its order's capsule stood before, else by the right edge when capsules are fixed, else just right of the last candle.</summary>
        private int GetgCapPosition(TradeCapsule cap)
        {
            Rectangle r = mainChart.Chart.AdjustedChartRect;
            // an order whose capsule stood somewhere before goes back there while that is on screen
            string key = cap?.TheTransaction?.OrderID;
            if (!string.IsNullOrEmpty(key) && ChartData != null)
            {
                CapPositionRecord rec;
                bool found;
                lock (gCapPositionLock)
                    found = gCapPosition.TryGetValue(key, out rec);
                if (found)
                {
                    int px = mainChart.Axes.Bottom.CalcXPosValue(ChartData.ChartOrigToX((long)rec.X));
                    if (px > r.Left && px < r.Right) return px;
                }
            }
            int x = r.Right - 80;
            if (!TradeCapsuleFixedPosition && ChartData != null && ChartData.ChartCandles.Count > 0)
            {
                var last = ChartData.ChartCandles[ChartData.ChartCandles.Count - 1];
                x = mainChart.Axes.Bottom.CalcXPosValue(ChartData.ChartOrigToX(last.OrigTimestamp)) + 40;
            }
            return Math.Max(r.Left + 40, Math.Min(x, r.Right - 40));
        }

        /// <summary>Pegged capsules not yet sent follow the quote they are pegged to, plus their offset in ticks.</summary>
        private void UpdatePeggedCapsules()
        {
            if (ChartData?.Symbol == null) return;
            double tick = (double)UpdatePlaceOrderTickSize();
            SymbolData s = ChartData.Symbol;
            lock (VTR.TradeCapsuleList)
            {
                foreach (TradeCapsule cap in VTR.TradeCapsuleList)
                {
                    if (cap.Peg == PricePegMode.None || !cap.IsClientOnly) continue;
                    double basePrice;
                    switch (cap.Peg)
                    {
                        case PricePegMode.Bid: basePrice = s.Bid; break;
                        case PricePegMode.Ask: basePrice = s.Ask; break;
                        case PricePegMode.Last: basePrice = s.Last; break;
                        default: basePrice = s.Bid > 0 && s.Ask > 0 ? (s.Bid + s.Ask) / 2 : s.Last; break;
                    }
                    if (basePrice <= 0) continue;
                    double price = basePrice + cap.PegOffsetAmount * (tick > 0 ? tick : 0.01);
                    if (tick > 0) price = Math.Round(Math.Round(price / tick) * tick, 10);
                    cap.Price = price;
                    cap.PositionPrice = price;
                }
            }
        }

        /// <summary>Every trendline alert drawn on the charts takes its line's present place.</summary>
        private void UpdateAllExistingTrendlineAlerts()
        {
            if (Charts == null) return;
            foreach (ChartInfo ci in Charts)
            {
                if (ci == null) continue;
                List<ChartDrawItem> lines = new List<ChartDrawItem>();
                ci.ChartDrawItems.CallLocked(() => lines.AddRange(ci.ChartDrawItems.Where(d => !string.IsNullOrEmpty(d.AlertID))), false);
                foreach (ChartDrawItem item in lines)
                    UpdateTrendlineAlert(item, false);
            }
        }

        /// <summary>The max pain menu: Refresh, then the option expiry dates, the chosen one checked.</summary>
        private void PopulateMaxPainMenu(ContextMenuStrip menu)
        {
            menu.Items.Clear();
            menu.Tag = 1;
            ToolStripMenuItem refresh = new ToolStripMenuItem { Text = "Refresh", Tag = "Ref" };
            refresh.Click += MaxPainDate_Click;
            menu.Items.Add(refresh);
            List<OptionsForDate> dates = streamerBase.GetAllOptionsInterest(Symbol.Symbol);
            if (dates == null || dates.Count == 0)
            {
                menu.Items.Add(new ToolStripMenuItem("No Expiration Dates Available") { Tag = "sep", Enabled = false });
                return;
            }
            menu.Items.Add(new ToolStripLabel("--- Expiration Dates ---") { Tag = "sep" });
            foreach (OptionsForDate d in dates.OrderBy(x => x.Date))
            {
                ToolStripMenuItem item = new ToolStripMenuItem { Text = d.Date.ToShortDateString(), Tag = d.Date, Checked = d.Date.Date == MaxPainDate.Date };
                item.Click += MaxPainDate_Click;
                menu.Items.Add(item);
            }
        }

        /// <summary>Refresh reloads the max pain and interest figures; a date makes it the max pain expiry.</summary>
        private void MaxPainDate_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item == null) return;
            if (item.Tag is DateTime)
            {
                MaxPainDate = (DateTime)item.Tag;
                UpdateMaxPainitnerestTree(true, false, true);
            }
            else
                UpdateMaxPainitnerestTree(ShowMaxPain, ShowInterestTree, true);
            Charts?.RefreshOverlays();
        }

        /// <summary>The X axis menu: clear the padding at the right, or edit the axis.</summary>
        private void PopulateXAxisMenu(ContextMenuStrip menu)
        {
            menu.Items.Clear();
            ToolStripMenuItem reset = new ToolStripMenuItem("Reset Right Padding");
            reset.Click += (s, e) =>
            {
                AxisParams.XTimePadding = 0;
                AxisParams.XBarPadding = 0;
                ChartDataUpdated(false, false);
            };
            menu.Items.Add(reset);
            ToolStripMenuItem edit = new ToolStripMenuItem("Axis Settings...");
            edit.Click += (s, e) => ShowAxisParams();
            menu.Items.Add(edit);
        }

        /// <summary>The price axis menu, made like the X axis one; its item is the same at every showing, so it is filled once,
        /// before Show places it by its size.</summary>
        public MTThemedContextMenu YAxisMenu
        {
            get
            {
                if (_YAxisMenu == null)
                {
                    _YAxisMenu = new MTThemedContextMenu();
                    PopulateYAxisMenu(_YAxisMenu);
                }
                _YAxisMenu.SkinIt();
                return _YAxisMenu;
            }
        }

        /// <summary>The price axis menu: edit the axis (its type and range).</summary>
        private void PopulateYAxisMenu(ContextMenuStrip menu)
        {
            menu.Items.Clear();
            ToolStripMenuItem edit = new ToolStripMenuItem("Axis Settings...");
            edit.Click += (s, e) => ShowAxisParams();
            menu.Items.Add(edit);
        }

        /// <summary>
        /// The trade buttons and hotkeys: Chart_Buy/Chart_Sell (and a dropped capsule) start a capsule to
        /// place with the mouse; the at-bid, at-ask and at-market actions, and a pasted order that says Send,
        /// put a capsule at that price and send it (the first ones when auto-transmit is on).
        /// </summary>
        private void TradeAction(MTShortcuts.Action action, int x = 0, double price = 0)
        {
            if (ChartData?.Symbol == null || !TradingEnabled) return;
            SymbolData s = ChartData.Symbol;
            string name = action.ToString();
            bool buy = name.Contains("Buy");
            Cursor buySell = buy ? BuyCursor : SellCursor;
            Rectangle r = mainChart.Chart.AdjustedChartRect;
            Point mouse = mainChart.PointToClient(Cursor.Position);
            if (x == 0) x = r.Contains(mouse) ? mouse.X : GetgCapPosition(null);

            bool atQuote = name.EndsWith("AtAsk") || name.EndsWith("AtBid") || name.EndsWith("AtMarket");
            if (price == 0)
            {
                if (name.EndsWith("AtAsk")) price = s.Ask;
                else if (name.EndsWith("AtBid")) price = s.Bid;
                else if (name.EndsWith("AtMarket")) price = s.Last;
                else price = r.Contains(mouse) ? PriceAtY(0, mouse.Y) : s.Last;
            }
            if (price <= 0) price = s.Last;
            if (price <= 0) return;

            // A pasted order (a hotkey's, a saved order's) that says Send is staged only while this runs:
            // it is placed at its own price at once, its capsule carrying the paste's command ("|xmit|").
            Order pasted = JSONPasteTempSavedOrder?.CommandFromJSONPaste?.Contains("|xmit|") == true ? JSONPasteTempSavedOrder : null;
            if (!atQuote && pasted == null)
            {
                StartPlacementCapsule(buySell, RoundToPlacingTick(price), 0, x, new Point(x, mouse.Y));
                IsDraggingCapsulePlacement = true;
                // a dropped order's capsule (a fake order) is made without a price: it starts at the order's
                lock (VTR.TradeCapsuleList) { TradeCapsule placing = GetPlacingOrderCapsule(); if (placing != null && placing.Price == 0) placing.Price = PlacingOrderPrice; }
                return;
            }

            PlacingBuySell = buySell;
            PlacingOrderPrice = RoundToPlacingTick(price);
            long xPos = ChartData.ChartXToOrig(mainChart.Axes.Bottom.CalcPosPoint(x));
            string id = CreateNewTradeCapsule(x, xPos, true, true);
            TradeCapsule cap;
            lock (VTR.TradeCapsuleList) cap = pasted == null ? null : VTR.TradeCapsuleList.Find(c => c.OrderID == id);
            if (cap != null)
            {
                if (cap.Price == 0) cap.Price = PlacingOrderPrice;   // what placing it with the mouse gives it
                cap.CommandFromPaste = pasted.CommandFromJSONPaste;
                TradeCapAutoTransmit(cap);
            }
            Charts[0].RefreshOverlay(false);
        }

        /// <summary>The position capsule's chosen figure; it is the trading setting, so every chart shows the same.</summary>
        internal ChartPosValueShown CapPosValueShown
        {
            get { return MTSettings.TRADE_ChartPosValueShown; }
            set { MTSettings.TRADE_ChartPosValueShown = value; }
        }

        /// <summary>The label (X1) and value (X2) of one figure of a position for its capsule.</summary>
        private void GetUpperCapStrings(PosCapsule capsule, SymbolData symbol, out string X1, out string X2, ChartPosValueShown which)
        {
            X1 = which.GetEnumLongDescription();
            X2 = "";
            MTTradePosition pos = capsule?.Position;
            if (pos == null) return;
            double qty = pos.QTY;
            double last = symbol != null && symbol.Last > 0 ? symbol.Last : capsule.Price;
            double multiplier = PositionMultiplier == 0 ? 1 : PositionMultiplier;
            double cost = Math.Abs(qty) * capsule.Price * multiplier;
            double value = Math.Abs(qty) * last * multiplier;
            double upl = (pos.IsShort ? cost - value : value - cost);
            switch (which)
            {
                case ChartPosValueShown.UnrealizedPL: X2 = upl.NiceFormat(); break;
                case ChartPosValueShown.UnrealizedPLPerShare: X2 = (qty == 0 ? 0 : upl / Math.Abs(qty)).NiceFormat(); break;
                case ChartPosValueShown.UnrealizedPLPercent: X2 = (cost == 0 ? 0 : upl * 100 / cost).NiceFormat() + "%"; break;
                case ChartPosValueShown.RealizedPL: X2 = pos.CalcRealizedPL.NiceFormat(); break;
                case ChartPosValueShown.MarketValue: X2 = value.NiceFormat(); break;
                case ChartPosValueShown.CostBasis: X2 = cost.NiceFormat(); break;
            }
        }

        /// <summary>The saved order's description on the saved orders button.</summary>
        private void UpdateSavedOrderDesc()
        {
            string desc = savedOrder == null || savedOrder.Count == 0 ? "Saved Orders" : savedOrder.GetDescription();
            ribBtSavedOrders.Text = string.IsNullOrEmpty(desc) ? "Saved Orders" : desc;
            ribBtSavedOrders.ToolTip = desc;
        }

        /// <summary>
        /// Draws the order capsules (a line across the chart at the order's price with a pill holding its
        /// description, a transmit box on unsent ones and a cancel box) and the position capsules, and
        /// records the hit areas the mouse code reads.
        /// </summary>
        private void Overlay_PaintTradeCapsules(Graphics g)
        {
            if (ChartData == null || Charts == null) return;
            Rectangle CRect = mainChart.Chart.AdjustedChartRect;
            Axis axis = mainChart.Axes.Left.Visible ? mainChart.Axes.Left : mainChart.Axes.Right;
            Font font = TradeFontNormal ?? Font;
            int h = font.Height + 4;

            lock (VTR.TradeCapsuleList)
            {
                VTR.SortTradeCapsuleList();
                foreach (TradeCapsule cap in VTR.TradeCapsuleList)
                {
                    if (cap.IsOldCopy || cap.Price == 0) continue;
                    double p = cap.PositionPrice != 0 ? cap.PositionPrice : cap.Price;
                    int y = axis.CalcPosValue(IsInverted ? -p : p);
                    if (y < CRect.Top - h || y > CRect.Bottom + h) { cap.RPill = Rectangle.Empty; continue; }
                    Color col = cap.BuySide ? ChartColors.Positive : ChartColors.Negative;
                    if (cap.IsFilled) col = cap.BuySide ? ChartColors.FilledOrderBuy : ChartColors.FilledOrderSell;
                    string text = cap.GetCapsuleDescription();
                    int w = (int)g.MeasureString(text, font).Width + 2 * h + 8;
                    int x = cap.XPixPos == 0 ? GetgCapPosition(cap) : cap.XPixPos;
                    x = Math.Max(CRect.Left + w / 2, Math.Min(x, CRect.Right - w / 2));

                    cap.RLine = new Rectangle(CRect.Left, y - 2, CRect.Width, 5);
                    cap.RPill = new Rectangle(x - w / 2, y - h / 2, w, h);
                    cap.RPillInflated = Rectangle.Inflate(cap.RPill, 3, 3);
                    cap.RMove = new Rectangle(cap.RPill.Left, cap.RPill.Top, 6, h);
                    cap.RTransmit = cap.IsClientOnly ? new Rectangle(cap.RPill.Left + 6, cap.RPill.Top, h, h) : Rectangle.Empty;
                    cap.RCancel = new Rectangle(cap.RPill.Right - h, cap.RPill.Top, h, h);
                    cap.RInfo = Rectangle.FromLTRB(cap.RPill.Left + 6 + (cap.IsClientOnly ? h : 0), cap.RPill.Top, cap.RCancel.Left, cap.RPill.Bottom);
                    cap.RLine2 = Rectangle.Empty;

                    using (Pen linePen = new Pen(col, 1) { DashStyle = cap.IsClientOnly || cap.IsUnsentModify ? DashStyle.Dash : DashStyle.Solid })
                    using (Brush back = new SolidBrush(Color.FromArgb(220, col.Fade(Color.Black, 0.5))))
                    using (Brush fore = new SolidBrush(col.Fade(Color.White, 0.7)))
                    {
                        g.DrawLine(linePen, CRect.Left, y, CRect.Right, y);
                        if (cap.Price2 != 0 && cap.Price2 != double.MinValue && !cap.IsFilled)
                        {
                            double p2 = cap.OrderType == OrderType.Conditional ? p + cap.Price2 : cap.Price2;
                            int y2 = axis.CalcPosValue(IsInverted ? -p2 : p2);
                            cap.RLine2 = new Rectangle(CRect.Left, y2 - 2, CRect.Width, 5);
                            g.DrawLine(linePen, CRect.Left, y2, CRect.Right, y2);
                        }
                        g.FillRectangle(back, cap.RPill);
                        g.DrawRectangle(linePen, cap.RPill);
                        g.DrawString(text, font, fore, cap.RInfo.Left + 2, cap.RPill.Top + 2);
                        if (!cap.RTransmit.IsEmpty) g.DrawString(">", font, fore, cap.RTransmit.Left + 2, cap.RTransmit.Top + 2);
                        if (!cap.IsFilled) g.DrawString("x", font, fore, cap.RCancel.Left + 3, cap.RCancel.Top + 2);
                    }
                    cap.BeenDrawn = true;
                }
            }

            if (!TradeShowPos) return;
            foreach (PosCapsule pos in VTR.PosCapsuleList)
            {
                if (pos.Position == null || pos.Price == 0) continue;
                int y = axis.CalcPosValue(IsInverted ? -pos.Price : pos.Price);
                if (y < CRect.Top || y > CRect.Bottom) { pos.RPill = Rectangle.Empty; continue; }
                string text = string.Format("{0} @ {1}", pos.Position.QTY.NiceFormat(), MTUtil.GetPriceValueString(pos.Price, ChartData.IsBTC, true));
                Color col = pos.IsShort ? ChartColors.Negative : ChartColors.Positive;
                int w = (int)g.MeasureString(text, font).Width + h + 8;
                int x = pos.XPixPos == 0 ? (PositionWasSet ? (int)PositionXPixPos : CRect.Left + w) : pos.XPixPos;
                x = Math.Max(CRect.Left + w / 2, Math.Min(x, CRect.Right - w / 2));
                pos.RPill = new Rectangle(x - w / 2, y - h / 2, w, h);
                pos.RPillInflated = Rectangle.Inflate(pos.RPill, 3, 3);
                pos.RClose = new Rectangle(pos.RPill.Right - h, pos.RPill.Top, h, h);
                using (Pen linePen = new Pen(col, 2))
                using (Brush back = new SolidBrush(Color.FromArgb(220, col.Fade(Color.Black, 0.6))))
                using (Brush fore = new SolidBrush(col.Fade(Color.White, 0.7)))
                {
                    g.DrawLine(linePen, CRect.Left, y, CRect.Right, y);
                    g.FillRectangle(back, pos.RPill);
                    g.DrawRectangle(linePen, pos.RPill);
                    g.DrawString(text, font, fore, pos.RPill.Left + 4, pos.RPill.Top + 2);
                    g.DrawString("x", font, fore, pos.RClose.Left + 3, pos.RClose.Top + 2);
                }
                // the position's figure picked in its menu, worked out by CheckPositionCalcs, above it
                if (TradeShowPosPL)
                {
                    GetUpperCapStrings(pos, ChartData.Symbol, out string X1, out string X2, CapPosValueShown);
                    DrawBoxOnTopOfPosition(g, pos, col, X1 + ": " + X2);
                }
                pos.BeenDrawn = true;
            }
        }

        /// <summary>
        /// While an order capsule's price is dragged (a new order being placed or a capsule on the
        /// chart), the price it is dragged to stays on the main chart's scale, so a drag past the top
        /// or bottom edge moves the scale with it (ChartInfo, after TradeCapAdjustScaleMinMax).
        /// </summary>
        internal void DraggedTradeCapAdjustScaleMinMax(ref double Min, ref double Max)
        {
            if (!TradingEnabled) return;
            if (!IsDraggingCapsulePlacement && Dragging != ChartDragItemType.TradeCapsulePrice) return;
            double p = PlacingOrderPrice;
            if (p == 0 || double.IsNaN(p) || double.IsInfinity(p)) return;
            if (IsInverted) p = -p;
            if (p < Min) Min = p;
            if (p > Max) Max = p;
        }

        /// <summary>
        /// Drops the capsule positions (gCapPosition, shared by all chart windows) recorded more than
        /// keepDays days ago; called at shutdown.
        /// </summary>
        public static void CleanCapPositions(int keepDays)
        {
            lock (gCapPositionLock)
            {
                DateTime cutoff = DateTime.Now.AddDays(-keepDays);
                foreach (string key in gCapPosition.Keys.ToList())
                {
                    if (gCapPosition[key].DT < cutoff)
                        gCapPosition.Remove(key);
                }
            }
        }
    }
}

/*
 * Draws the chart's trade overlays and runs the ribbon's trade strip. DrawModifyArrow links two
 * trade capsules with a straight arrow, or with a short arc or connector when they sit close
 * together, and it uses the label boxes that DrawBoxOnTop and DrawBoxOnTopOfPosition record in
 * RFilled. The rounded-rectangle helpers build the shapes for those boxes. The four owner-drawn
 * ribbon buttons carry a ChartStripTradeButton in Tag, which the setup, measure, draw and click
 * handlers all read. Other members keep the trading ribbon groups and the trade notice in step
 * with the current configuration.
 */
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using PRIRONOR.RegWin;

namespace PRIRONOR
{
    public partial class ChartWindow 
    {
        #region Transactions

        /// <summary>
        /// Draws an arrow from Pre to After in ArrowColor, dotted when Relationship is set.
        /// HeadOnly suppresses the shaft only in the close-together branch, and BothWays adds a
        /// second head at the start point. Each capsule's area is its pill extended upward by the
        /// height of its label box (RFilled), so the arrow clears the label.
        /// </summary>
        private void DrawModifyArrow(Graphics g, TradeCapsule Pre, TradeCapsule After, Color ArrowColor, bool Relationship = false, bool HeadOnly = false, bool ForceDraw = false, bool BothWays = false)
        {
            float x1 = 0, y1 = 0, x2 = 0, y2 = 0;
            Rectangle r1 = Pre.RPill;
            if (Pre.RFilled.Height > 0)
                r1 = new Rectangle(Pre.RPill.Left, Pre.RPill.Top - Pre.RFilled.Height, Pre.RPill.Width, Pre.RPill.Height + Pre.RFilled.Height);
            Rectangle r2 = After.RPill;
            if (After.RFilled.Height > 0)
                r2 = new Rectangle(After.RPill.Left, After.RPill.Top - After.RFilled.Height, After.RPill.Width, After.RPill.Height + After.RFilled.Height);
            // Padding both areas by 6 px makes capsules that nearly touch count as overlapping, so
            // they get the arc or connector path instead of a line squeezed into the gap.
            r1.Inflate(6, 6);
            r2.Inflate(6, 6);
            using (Pen p = new Pen(ArrowColor, 2))
            using (SolidBrush sb = new SolidBrush(ArrowColor))
            {
                if (Relationship)
                    p.DashStyle = DashStyle.Dot;
                // In this branch the areas are rebuilt without the 6 px padding, and only the
                // target is grown by 2 px, so the endpoints sit close to the real pill edges.
                if (r1.IntersectsWith(r2))
                {
                    //Draw an arc instead of an arrow
                    r1 = Pre.RPill;
                    if (Pre.RFilled.Height > 0)
                        r1 = new Rectangle(Pre.RPill.Left, Pre.RPill.Top - Pre.RFilled.Height, Pre.RPill.Width, Pre.RPill.Height + Pre.RFilled.Height);
                    r2 = After.RPill;
                    if (After.RFilled.Height > 0)
                        r2 = new Rectangle(After.RPill.Left, After.RPill.Top - After.RFilled.Height, After.RPill.Width, After.RPill.Height + After.RFilled.Height);
                    r2.Inflate(2, 2);
                    // -1000 marks that no layout was chosen. It stays set when the right edges are
                    // within 2 px of each other, and then nothing is drawn.
                    x1 = -1000; bool SAP = false;
                    if (Math.Abs(r1.Right - r2.Right) > 2)
                    {
                        if (r1.Right < r2.Right)
                        {
                            // Tops less than 14 px apart mean the capsules sit side by side at
                            // nearly the same height. The arc then runs from the top centre of Pre
                            // to 25 px inside the near end of After's top edge.
                            if (Math.Abs(r1.Top - r2.Top) < 14)
                            {
                                x1 = r1.Left + r1.Width / 2;
                                y1 = r1.Top;
                                x2 = r2.Right - 25;
                                y2 = r2.Top;
                                SAP = true;
                            }
                            else if (r1.Top < r2.Top)
                            {
                                x1 = r1.Right; y1 = r1.Top + 10;
                                // Otherwise a short connector leaves Pre's right side 10 px from
                                // its top or bottom. Its length is capped at 30 px across, or it
                                // stops 10 px short of After's right edge, whichever comes first.
                                x2 = Math.Min(r2.Right - 10, x1 + 30);
                                y2 = r2.Top;
                            }
                            else
                            {
                                x1 = r1.Right; y1 = r1.Bottom - 10;
                                x2 = Math.Min(r2.Right - 10, x1 + 30);
                                y2 = r2.Bottom;
                            }
                        }
                        else
                        {
                            if (Math.Abs(r1.Top - r2.Top) < 14)
                            {
                                x1 = r1.Right - r1.Width / 2;
                                y1 = r1.Top;
                                x2 = r2.Left + 25;
                                y2 = r2.Top;
                                SAP = true;
                            }
                            else if (r1.Top < r2.Top)
                            {
                                x1 = r1.Left; y1 = r1.Top + 10;
                                // This mirrors the case above when Pre lies to the right, leaving
                                // from its left side and moving at most 30 px to the left.
                                x2 = Math.Max(r2.Left + 10, x1 - 30);
                                y2 = r2.Top;
                            }
                            else
                            {
                                x1 = r1.Left; y1 = r1.Bottom - 10;
                                x2 = Math.Max(r2.Left + 10, x1 - 30);
                                y2 = r2.Bottom;
                            }
                        }
                    }
                    if (x1 != -1000)
                    {
                        if (SAP)
                        {
                            PointF p1 = new PointF(x1, y1);
                            PointF p2 = new PointF(x2, y2);
                            if (p1.X != p2.X || p1.Y != p2.Y)
                            {
                                // The arc is the part of a circle of radius chord/1.2 that passes
                                // through both endpoints, with its centre offset perpendicular to
                                // the chord. For example, p1=(0,0) and p2=(60,0) give chord 60,
                                // radius 50 and offset sqrt(2500-900)=40, so the centre is
                                // (30,40). The arc then starts at -126.87° and sweeps 73.74°
                                // clockwise, bulging above the pill tops.
                                PointF midPoint = new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                                float chord = (float)Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
                                float Radius = chord / 1.2f;
                                float cx1, cy1;
                                // Sign flips the centre to the other side of the chord when the
                                // arc runs leftward, so the arc still bows upward.
                                float Sign = p2.X - p1.X > 0 ? 1 : -1;
                                cx1 = midPoint.X + Sign * (float)Math.Sqrt(Radius * Radius - (chord / 2 * (chord / 2))) * (p1.Y - p2.Y) / chord;
                                cy1 = midPoint.Y + Sign * (float)Math.Sqrt(Radius * Radius - (chord / 2 * (chord / 2))) * (p2.X - p1.X) / chord;
                                PointF cenPoint = new PointF(cx1, cy1);
                                // Y is negated because screen Y grows downward. The angles come
                                // out in GDI+ terms, measured clockwise from +X, which DrawArc
                                // expects.
                                float startAngle = (float)-(Math.Atan2(cenPoint.Y - p1.Y, p1.X - cenPoint.X) * 180 / Math.PI);
                                float endAngle = (float)-(Math.Atan2(cenPoint.Y - p2.Y, p2.X - cenPoint.X) * 180 / Math.PI);
                                if (!HeadOnly)
                                    g.DrawArc(p, Rectangle.Round(new RectangleF(cenPoint.X - Radius, cenPoint.Y - Radius, Radius * 2, Radius * 2)), startAngle, endAngle - startAngle);
                                // The tangent at the arc's end is endAngle plus or minus 90°. A
                                // point 10 px back along that tangent gives GetArrowHead a
                                // direction, so the head lines up with the curve.
                                Point[] pts = MTUtil.GetArrowHead(p2.X - 10 * (float)Math.Cos((Sign * 90 + endAngle) * (Math.PI / 180)), p2.Y - 10 * (float)Math.Sin((Sign * 90 + endAngle) * (Math.PI / 180)), p2.X, p2.Y, 7);
                                if (pts != null)
                                    g.FillPolygon(sb, pts);
                                if (BothWays)
                                {
                                    pts = MTUtil.GetArrowHead(p1.X - 10 * (float)Math.Cos((Sign * 90 + endAngle) * (Math.PI / 180)), p1.Y - 10 * (float)Math.Sin((Sign * 90 + endAngle) * (Math.PI / 180)), p1.X, p1.Y, 7);
                                    if (pts != null)
                                        g.FillPolygon(sb, pts);
                                }
                            }
                        }
                        else
                        {
                            if (!HeadOnly)
                                g.DrawLine(p, x1, y1, x2, y2);
                            Point[] pts = MTUtil.GetArrowHead(x1, y1, x2, y2, 7);
                            if (pts != null)
                                g.FillPolygon(sb, pts);
                            if (BothWays)
                            {
                                pts = MTUtil.GetArrowHead(x2, y2, x1, y1, 7);
                                if (pts != null)
                                    g.FillPolygon(sb, pts);
                            }
                        }
                    }

                }
                else
                {
                    r1 = Pre.RPill;
                    if (Pre.RFilled.Height > 0)
                        r1 = new Rectangle(Pre.RPill.Left, Pre.RPill.Top - Pre.RFilled.Height, Pre.RPill.Width, Pre.RPill.Height + Pre.RFilled.Height);
                    r2 = After.RPill;
                    if (After.RFilled.Height > 0)
                        r2 = new Rectangle(After.RPill.Left, After.RPill.Top - After.RFilled.Height, After.RPill.Width, After.RPill.Height + After.RFilled.Height);
                    // For capsules that are well apart, FindLineConnectingTwoRectangles picks the
                    // endpoints on the two unpadded areas, and the straight shaft is drawn
                    // whatever HeadOnly is set to.
                    MTUtil.FindLineConnectingTwoRectangles(r1, r2, out x1, out y1, out x2, out y2);
                    g.DrawLine(p, x1, y1, x2, y2);
                    Point[] pts = MTUtil.GetArrowHead(x1, y1, x2, y2, 7);
                    if (pts != null)
                        g.FillPolygon(sb, pts);
                    if (BothWays)
                    {
                        pts = MTUtil.GetArrowHead(x2, y2, x1, y1, 7);
                        if (pts != null)
                            g.FillPolygon(sb, pts);
                    }
                }

            }

        }

        /// <summary>
        /// Builds a pill shape that is rounded only on the left. The two quarter arcs, each with a
        /// diameter equal to the height, form a half circle, and the right edge stays square.
        /// </summary>
        private static GraphicsPath RoundedRectLeft(Rectangle bounds)
        {
            int radius = bounds.Height;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(bounds.Left, bounds.Bottom - radius, radius, radius, 90, 90);
            path.AddArc(bounds.Left, bounds.Top, radius, radius, 180, 90);
            path.AddLine(bounds.Left + radius, bounds.Top, bounds.Right, bounds.Top);
            path.AddLine(bounds.Right, bounds.Top, bounds.Right, bounds.Bottom);
            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Mirror of RoundedRectLeft: a half circle on the right end, square on the left.
        /// </summary>
        private static GraphicsPath RoundedRectRight(Rectangle bounds)
        {
            int radius = bounds.Height;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(bounds.Right - radius, bounds.Top, radius, radius, 270, 90);
            path.AddArc(bounds.Right - radius, bounds.Bottom - radius, radius, radius, 0, 90);
            path.AddLine(bounds.Right - radius, bounds.Bottom, bounds.Left, bounds.Bottom);
            path.AddLine(bounds.Left, bounds.Bottom, bounds.Left, bounds.Top);
            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Rounds both ends. When rad is -1 the arc diameter is height minus 2, which gives a near
        /// full half circle at each end. The figure is closed after the last arc, so the bottom
        /// edge is the closing segment.
        /// </summary>
        private static GraphicsPath RoundedRect(RectangleF bounds, float rad = -1)
        {
            float radius = rad == -1 ? bounds.Height - 2 : rad;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(bounds.Left, bounds.Bottom - radius, radius, radius, 90, 90);
            path.AddArc(bounds.Left, bounds.Top, radius, radius, 180, 90);
            path.AddLine(bounds.Left + radius, bounds.Top, bounds.Right - radius, bounds.Top);
            path.AddArc(bounds.Right - radius, bounds.Top, radius, radius, 270, 90);
            path.AddArc(bounds.Right - radius, bounds.Bottom - radius, radius, radius, 0, 90);
            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Shows the trade streamer's mandatory notice only when chart trading is enabled, an
        /// account is set, and orders go out without a confirm step (confirm-submit off or
        /// auto-transmit on). In every other case, including a missing streamer or blank text, the
        /// label is hidden. Errors are logged, not thrown.
        /// </summary>
        private void UpdateTradeNotice()
        {
            try
            {
                if (IsClosed || IsDisposed) return;
                bool s = false;
                if (ChartTradingEnabled && Account != null)
                {
                    if (!PRIRONOR.MTSettings.TRADE_ConfirmSubmit || TradeAutoTransmit)
                    {
                        IBaseStreamer sm = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
                        if (sm != null && !string.IsNullOrWhiteSpace(sm.TradeMandetoryNotice))
                        {
                            labelTradeNotice.Text = sm.TradeMandetoryNotice;
                            labelTradeNotice.ParseLinks();
                            s = true;
                        }
                    }
                }
                labelTradeNotice.Visible = s;
                if (s)
                {
                    labelTradeNotice.BackColor = MTThemes.GetColor(Theme_Color.RedPastel);
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, exception: ex);
            }
        }
        /// <summary>
        /// Draws a text label centred above a trade capsule, with its bottom overlapping the pill
        /// by 2 px and 3 px of padding on each side. It stores the label bounds in RFilled, which
        /// DrawModifyArrow later uses to extend the capsule area upward.
        /// </summary>
        private void DrawBoxOnTop(Graphics g, TradeCapsule O, Color Border, string S)
        {
            SizeF size = S.Measure(TradeFontSmall);
            RectangleF rect = new RectangleF(O.RPill.Left + O.RPill.Width / 2 - size.Width / 2 - 3, O.RPill.Top + 2 - size.Height, size.Width + 6, size.Height);
            O.RFilled = Rectangle.Round(rect);
            using (GraphicsPath gp = RoundedRect(rect, -1))
            using (SolidBrush bb = new SolidBrush(Color.White))
            using (SolidBrush sb = new SolidBrush(Color.Black))
            using (Pen p = new Pen(Border, 2))
            {
                g.FillPath(bb, gp);
                g.DrawPath(p, gp);
                g.DrawString(S, TradeFontSmall, sb, rect.X + 3, rect.Y);
            }
        }
        /// <summary>
        /// Same label layout as DrawBoxOnTop, for a position capsule, again recording the bounds in
        /// RFilled.
        /// </summary>
        private void DrawBoxOnTopOfPosition(Graphics g, PosCapsule O, Color Border, string S)
        {
            SizeF size = S.Measure(TradeFontSmall);
            RectangleF rect = new RectangleF(O.RPill.Left + O.RPill.Width / 2 - size.Width / 2 - 3, O.RPill.Top + 2 - size.Height, size.Width + 6, size.Height);
            O.RFilled = Rectangle.Round(rect);
            using (GraphicsPath gp = RoundedRect(rect, -1))
            using (SolidBrush bb = new SolidBrush(Color.White))
            using (SolidBrush sb = new SolidBrush(Color.Black))
            using (Pen p = new Pen(Border, 2))
            {
                g.FillPath(bb, gp);
                g.DrawPath(p, gp);
                g.DrawString(S, TradeFontSmall, sb, rect.X + 3, rect.Y);
            }
        }


        #endregion Transactions
        /// <summary>
        /// Syncs ChartTradingEnabled with the global setting and toggles the trading tab. When
        /// trading is configured, only the CONFIGURE group is hidden; when it is not, only that
        /// group shows.
        /// </summary>
        private void UpdateTradingConfigured()
        {
            if (IsClosed || IsDisposed) return;
            ChartTradingEnabled = MTSettings.TradingIsConfigured;
            bool configEnabled = MTSettings.TradingIsConfigured;
            // Groups are touched only when the CONFIGURE group is visible or trading is
            // unconfigured. If trading is configured and the groups were already switched, nothing
            // changes.
            if (ribGroupTradeCONFIGURE.Visible || !configEnabled)
            {
                //Hide all groups, except the CONFIGURE group //Show all groups, but the CONFIGURE group
                foreach (C1.Win.C1Ribbon.RibbonGroup rg in ribTabTrading.Groups)
                {
                    if (rg == ribGroupTradeCONFIGURE)
                        rg.Visible = !configEnabled;
                    else
                        rg.Visible = configEnabled;
                }
            }
        }
        /// <summary>
        /// Ignores changes until the accounts are populated. Otherwise it passes the change to the
        /// base handler, then posts the ribbon refresh through UIPost.
        /// </summary>
        protected override void TradeSites_ValueChanged(object sender, ValueChangedEventArgs<string> e)
        {
            if (!accountsPopulated) return;
            base.TradeSites_ValueChanged(sender, e);
            UIPost(delegate
            {
                // The posted delegate checks again that the window is open, because the ribbon is
                // updated only from inside it.
                if (IsClosed || IsDisposed) return;
                UpdateTradingConfigured();
            }, null);
        }

        #region Charting Strategy Trade Strip

        /// <summary>
        /// Always true, with no further conditions.
        /// </summary>
        public bool AllowOrderTypeChangeOnDrop
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Marks the four strip buttons owner-drawn and attaches a ChartStripTradeButton to each
        /// Tag. The tag holds the shortcut action, two shades made from lime (buy) or red (sell)
        /// via Fade, white text, a bold font and the label. The measure, draw and click handlers
        /// all depend on these tags.
        /// </summary>
        private void SetupRibbonTradeButtons()
        {
            ribBTTradeBuy.OwnerDraw = true;
            ribBTTradeBuyAsk.OwnerDraw = true;
            ribBTTradeSell.OwnerDraw = true;
            ribBTTradeSellBid.OwnerDraw = true;
            var fontBold = new Font(Font, FontStyle.Bold);
            string txt;
            txt = "BUY"; ribBTTradeBuy.Text = txt; ribBTTradeBuy.Tag = new ChartStripTradeButton(MTShortcuts.Action.Chart_Buy, Color.Lime.Fade(Color.Black, 0.4), Color.Lime.Fade(Color.Black, 0.3), Color.White, fontBold, txt);
            txt = "BUY ASK"; ribBTTradeBuyAsk.Text = txt; ribBTTradeBuyAsk.Tag = new ChartStripTradeButton(MTShortcuts.Action.Chart_BuyAtAsk, Color.Lime.Fade(Color.Black, 0.4), Color.Lime.Fade(Color.Black, 0.3), Color.White, fontBold, txt);
            txt = "SELL"; ribBTTradeSell.Text = txt; ribBTTradeSell.Tag = new ChartStripTradeButton(MTShortcuts.Action.Chart_Sell, Color.Red.Fade(Color.Black, 0.4), Color.Red.Fade(Color.Black, 0.3), Color.White, fontBold, txt);
            txt = "SELL BID"; ribBTTradeSellBid.Text = txt; ribBTTradeSellBid.Tag = new ChartStripTradeButton(MTShortcuts.Action.Chart_SellAtBid, Color.Red.Fade(Color.Black, 0.4), Color.Red.Fade(Color.Black, 0.3), Color.White, fontBold, txt);
        }
        /// <summary>
        /// Copies the ribbon's draw state into the tag and lets it paint itself. A button counts as
        /// disabled when the state has the Grayed or Disabled flag, or when its whole ribbon group
        /// is disabled.
        /// </summary>
        private void ribBTTradeButton_DrawItem(object sender, C1.Win.C1Ribbon.DrawItemEventArgs e)
        {
            try
            {
                ChartStripTradeButton tb = (sender as C1.Win.C1Ribbon.RibbonButton).Tag as ChartStripTradeButton;
                if (tb == null) return;
                tb.Pressed = e.State == DrawItemState.Selected;
                tb.Highlighted = e.State == DrawItemState.HotLight;
                tb.Disabled = ((e.State & (DrawItemState.Grayed | DrawItemState.Disabled)) != 0) || !(sender as C1.Win.C1Ribbon.RibbonButton).Group.Enabled;
                tb.DisabledTextColor = e.ForeColor;
                tb.Draw(e.Graphics, e.Bounds);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, exception: ex);
            }
        }
        /// <summary>
        /// Sizes all four trade buttons together on the first call, when the tag's Rect is still
        /// empty, by measuring the labels in a regular-weight font. Later calls only report the
        /// stored size. The Graphics smoothing mode is restored in finally, even after an error.
        /// </summary>
        private void ribBTTradeButton_MeasureItem(object sender, C1.Win.C1Ribbon.MeasureItemEventArgs e)
        {
            Graphics g = e.Graphics;
            SmoothingMode sm = g.SmoothingMode;
            try
            {
                ChartStripTradeButton tb = (sender as C1.Win.C1Ribbon.RibbonButton).Tag as ChartStripTradeButton;
                if (tb == null) return;
                if (tb.Rect.IsEmpty)
                {
                    //Runs only once
                    g.SmoothingMode = SETTINGS_AntiAliasLines ? MTSettings.DoAntialiasing : MTSettings.NoAntialiasing;  // Antialias text rendering is bad for thin lines.
                    using (Font f = new Font(Font, FontStyle.Regular))
                    {
                        int w = 0, h = 0; SizeF textSize; ChartStripTradeButton ti; Rectangle out1, out2; SizeF outSize1, outSize2; string txt;
                        out1 = Rectangle.Empty;
                        textSize = SizeF.Empty;
                        out2 = Rectangle.Empty;
                        outSize2 = SizeF.Empty;
                        var bttnBUY = ribBTTradeBuy.Tag as ChartStripTradeButton;
                        var bttnSELL = ribBTTradeSell.Tag as ChartStripTradeButton;
                        var bttnBAM = ribBTTradeBuyAsk.Tag as ChartStripTradeButton;
                        var bttnSBM = ribBTTradeSellBid.Tag as ChartStripTradeButton;
                        ti = bttnBUY;
                        txt = ti.Text;
                        outSize2 = txt.Measure(f);
                        w = Convert.ToInt32(textSize.Width) + 10;
                        h = Convert.ToInt32(textSize.Height) + 4;
                        out2 = new Rectangle(0, 0, w, h);
                        ti = bttnSELL;
                        txt = ti.Text;
                        textSize = txt.Measure(f);
                        // Each size is the text size plus 10 px wide and 4 px tall, rounded by
                        // Convert.ToInt32. A label measuring 40×15 gives a 50×19 button.
                        w = Convert.ToInt32(textSize.Width) + 10;
                        h = Convert.ToInt32(textSize.Height) + 4;
                        out1 = new Rectangle(0, 0, w, h);
                        if (textSize.Width > outSize2.Width)
                        {
                            outSize2 = textSize;
                            out2 = out1;
                        }
                        // BUY and SELL receive the same rectangle and text size, taken from SELL's
                        // measurement, so the pair renders at one width.
                        bttnBUY.Rect = out1;
                        bttnBUY.TextSize = textSize;
                        bttnSELL.Rect = out1;
                        bttnSELL.TextSize = textSize;
                        ti = bttnBAM;
                        txt = ti.Text;
                        outSize2 = txt.Measure(f);
                        w = Convert.ToInt32(textSize.Width) + 10;
                        h = Convert.ToInt32(textSize.Height) + 4;
                        out2 = new Rectangle(0, 0, w, h);
                        ti = bttnSBM;
                        txt = ti.Text;
                        textSize = txt.Measure(f);
                        w = Convert.ToInt32(textSize.Width) + 10;
                        h = Convert.ToInt32(textSize.Height) + 4;
                        out1 = new Rectangle(0, 0, w, h);
                        if (textSize.Width > outSize2.Width)
                        {
                            outSize2 = textSize;
                            out2 = out1;
                        }
                        // BUY ASK and SELL BID likewise share the rectangle and text size measured
                        // from SELL BID.
                        bttnBAM.Rect = out1;
                        bttnBAM.TextSize = textSize;
                        bttnSBM.Rect = out1;
                        bttnSBM.TextSize = textSize;
                    }
                }
                //Updates with each redraw (ex. Expand/Contract Ribbon)
                e.ItemWidth = tb.Rect.Width;
                e.ItemHeight = tb.Rect.Height;
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, exception: ex);
            }
            finally
            {
                g.SmoothingMode = sm;
            }
        }
        /// <summary>
        /// Sends the action stored in the clicked button's tag to TradeAction. Buttons without a
        /// tag are ignored and errors are logged.
        /// </summary>
        private void ribBTTradeButton_Click(object sender, EventArgs e)
        {
            try
            {
                ChartStripTradeButton tb = (sender as C1.Win.C1Ribbon.RibbonButton).Tag as ChartStripTradeButton;
                if (tb == null) return;
                TradeAction(tb.ButtonType);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, exception: ex);
            }
        }
        #endregion Charting Strategy Trade Strip
        /// <summary>
        /// Creates the capsule context menu the first time it is requested. It is re-skinned on
        /// every access so it follows theme changes.
        /// </summary>
        public MTThemedContextMenu TradeCapsuleMenu
        {
            get
            {
                if (_tradeCapsuleMenu == null)
                {
                    _tradeCapsuleMenu = new MTThemedContextMenu();
                    // A placeholder item keeps the menu from being empty when it is first built.
                    _tradeCapsuleMenu.Items.Add(new ToolStripMenuItem());// disallow empty
                }
                _tradeCapsuleMenu.SkinIt();//in case of theme change
                return _tradeCapsuleMenu;
            }
        }
    }
}

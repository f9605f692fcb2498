/*
 * Draws DOM-window order capsules and their overlays with GDI+, and maps mouse points back to grid
 * prices and columns. GenerateFonts builds the shared fonts and button-radius limits once, and
 * both capsule routines stop early while it returns false. DrawCapsuleForCursor sets the capsule's
 * ForCursor and ForDrag preview state and sizes a rectangle from the order-type and quantity text.
 * It then hands off to DrawOrder, resets those flags and returns the line rectangle DrawOrder
 * recorded. DrawOrder paints a two-part pill, writes hit-test rectangles back onto the capsule and
 * places the numQty/btQty editors when they belong to that capsule.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using C1.Win.C1FlexGrid;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System.Drawing.Drawing2D;
using C1.Framework;
using System.Linq;
using Microsoft.Web.WebView2.Core;
using C1.Win.C1InputPanel;
using C1.Win.C1Command;
using C1.Win.C1Themes;
using C1.Win.C1Ribbon;
using Newtonsoft.Json;
using Microsoft.Web.WebView2.WinForms;

namespace PRIRONOR
{
    public partial class DOMWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        /// <summary>
        /// The whole block runs only while TradeFontBold is null, so the fonts are built once and
        /// later changes to fixedFont don't rebuild them. It returns false only when fixedFont is
        /// null, and callers then draw nothing.
        /// </summary>
        private bool GenerateFonts(Graphics G)
        {
            if (TradeFontBold == null)
            {
                if (fixedFont == null) return false;// For In Design Mode
                // Arial Narrow is used when installed; otherwise the small font falls back to
                // fixedFont's family, bold, at the same size.
                if (FontExists("Arial Narrow")) TradeFontSmall = Paintbox.Font("Arial Narrow", fixedFont.Size, FontStyle.Bold);
                else TradeFontSmall = Paintbox.Font(fixedFont.Name, fixedFont.Size, FontStyle.Bold);
                // The width of five digits in numQty's font plus 18 pixels of padding, rounded to
                // an int.
                QuantityWidth = Convert.ToInt32("12345".Measure(numQty.Font).Width + 18);
                TradeFontBold = Paintbox.Font(fixedFont.Name, fixedFont.Size, FontStyle.Bold);
                TradeFontReg = Paintbox.Font(fixedFont.Name, fixedFont.Size, FontStyle.Regular);
                // The size is 1.3 times fixedFont's size, rounded and clamped to 11..15: size 9
                // gives 11.7, then 12; size 14 gives 18.2, then 18, then 15.
                Wingdings = Paintbox.Font("Wingdings", Math.Min(15, Convert.ToInt32(Math.Max(11, Math.Round(fixedFont.Size * 1.3)))));
                // -1 marks the radii as not yet computed. They measure "A" at fixed sizes of 8.4
                // and 12 points, so they don't depend on fixedFont's size.
                if (MinButtonRad == -1)
                {
                    using (Font f = new Font(TradeFontBold.FontFamily, 8 * 1.05f, FontStyle.Bold))
                    {
                        Size sz = Size.Round("A".Measure(f));
                        // Half of the text height plus 2, less 2, using integer division: a height
                        // of 14 gives 16/2-2 = 6.
                        MinButtonRad = ((sz.Height + 2) / 2) - 2;
                    }
                    using (Font f = new Font(TradeFontBold.FontFamily, 12, FontStyle.Bold))
                    {
                        Size sz = Size.Round("A".Measure(f));
                        // Same as above but less 3: a height of 19 gives 21/2 = 10, then 7.
                        MaxButtonRad = ((sz.Height + 2) / 2) - 3;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Draws the P&L of the position at the capsule price, and at one, two and three ticks above and below it.
        /// </summary>
        private void DrawPandLforCapsule(Graphics G, Rectangle caprect, int left, int right, bool OnLeft, double dblPrice, double PosPrice, double Qty)
        {
            // The sign flips for the left side, so the same move shows opposite P&L on each side.
            // The multiplier comes from the first entry of VTR.PosCapsuleList, so that list must
            // not be empty. Example: multiplier 50, Qty 2, price 101 against PosPrice 100 gives
            // +100 on the right and -100 on the left.
            double CostMulti = VTR.PosCapsuleList[0].Position.CostMultiplier * (OnLeft ? -1.0 : +1.0);
            double v = CostMulti * Qty * (dblPrice - PosPrice);
            // Rounds to a whole number with group separators; the final 0 placeholder keeps at
            // least one digit.
            string volstring = v.ToString("###,###,###,##0", MiscUtil.AppCulture);
            SizeF sz = G.MeasureString(volstring, TradeFontSmall, 10000, new StringFormat(StringFormatFlags.NoWrap));
            // Centres the label on the capsule's vertical middle. Labels centred beyond ±10000
            // pixels are skipped entirely.
            float top = caprect.Center().Y - (sz.Height / 2);
            if (top < -10000 || top > 10000) return;
            // On the left, the label ends 2 pixels before left. On the right, it starts 2 pixels
            // past whichever is further, right or the capsule's right edge. The stacked rows below
            // use only right.
            float len = OnLeft ? left - 2 - sz.Width : Math.Max(right, caprect.Right) + 2;
            Color clr = scheme.ConditionalArrow;
            Color clrb = scheme.BackColorVol;
            // Alpha 200 lets the grid show slightly through the label background.
            clrb = Color.FromArgb(200, clrb.R, clrb.G, clrb.B);
            Brush clrbr = Paintbox.Brush(clrb);
            // th is the row pitch. Backgrounds are th-1 tall, leaving a 1-pixel gap between
            // stacked labels.
            int th = caprect.Height + 1;
            G.FillRectangle(clrbr, len, caprect.Top, sz.Width + 4, th - 1);
            G.DrawString(volstring, TradeFontSmall, Paintbox.Brush(clr), len, top);
            // Each step puts a label move rows above the capsule with the P&L plus move ticks, and
            // one below with the P&L minus move ticks. Example: v = 100, CostMulti*Qty = 100,
            // dblPriceInc = 0.25 gives 125, 150, 175 above and 75, 50, 25 below.
            for (int move = 1; move <= 3; move++)
            {
                // Rows further from the capsule fade more toward the volume background: 0.3, 0.6,
                // then 0.8.
                double detune = move == 1 ? 0.3 : move == 2 ? 0.6 : 0.8;
                Color usecol = clr.Fade(scheme.BackColorVol, detune);
                volstring = (v + (CostMulti * Qty * dblPriceInc * move)).ToString("###,###,###,##0", MiscUtil.AppCulture);
                sz = G.MeasureString(volstring, TradeFontSmall, 10000, new StringFormat(StringFormatFlags.NoWrap));
                len = OnLeft ? left - 2 - sz.Width : right + 2;
                G.FillRectangle(clrbr, len, caprect.Top - (th * move), sz.Width + 4, th - 1);
                G.DrawString(volstring, TradeFontSmall, Paintbox.Brush(usecol), len, top - (th * move));
                volstring = (v - (CostMulti * Qty * dblPriceInc * move)).ToString("###,###,###,##0", MiscUtil.AppCulture);
                sz = G.MeasureString(volstring, TradeFontSmall, 10000, new StringFormat(StringFormatFlags.NoWrap));
                len = OnLeft ? left - 2 - sz.Width : right + 2;
                G.FillRectangle(clrbr, len, caprect.Top + (th * move), sz.Width + 4, th - 1);
                G.DrawString(volstring, TradeFontSmall, Paintbox.Brush(usecol), len, top + (th * move));
            }
        }

        /// <summary>
        /// Draws a capsule (in DOM mode) to follow the mouse as it's on the grid
        /// </summary>
        /// <returns>The bottom of the returned rectangle should be aligning with the bottom of the current price cell</returns>
        private Rectangle DrawCapsuleForCursor(bool Buy, Graphics G, Point TopLeft, TradeCapsule cap, decimal Price = 0, Rectangle? ForModify = null)
        {
            // Callers get Rectangle.Empty before fonts exist and must handle it.
            if (!GenerateFonts(G)) return Rectangle.Empty;

            cap.ForDOM = true;

            string otstring = cap.OrderTypeDesc;
            SizeF szot = G.MeasureString(otstring, TradeFontSmall, 10000, new StringFormat(StringFormatFlags.NoWrap));

            // With only # placeholders, a zero quantity formats as an empty string; the space
            // below keeps a measurable text height. A price is appended only when non-zero, e.g.
            // "2 @ 101.25".
            string str = cap.ShowQty.ToString("###,###,###.##########", MTSettings.AppCulture);
            if (Price != 0)
                str += " @ " + Price.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture);

            if (string.IsNullOrEmpty(str))
                str = " ";

            SizeF szq = str.Measure(TradeFontBold);
            
            // The width is the small-font order-type text plus the bold quantity text plus 10
            // pixels.
            Rectangle rect = new Rectangle(0, 0, Convert.ToInt32(szot.Width + szq.Width + 10), Convert.ToInt32(szq.Height) + 3);
            rect.Y = TopLeft.Y;
            rect.X = TopLeft.X;
            // 0.5 is a hover preview and 0.75 a drag with a price. DrawOrder uses these as fill
            // alpha, and below 0.7 it switches to shadowed black/white text.
            cap.ForCursor = Price == 0 ? 0.5 : 0.75;
            cap.ForDrag = Price != 0;

            // Modify mode needs both a ForModify rectangle and exactly one existing capsule on the
            // side being drawn.
            bool DoingDOMModify = ForModify != null && ((ExactlyOneCapOnBuy != null && Buy) || (!Buy && ExactlyOneCapOnSell != null));

            // Both links are reset on every call, so a link from an earlier modify preview doesn't
            // survive once the cursor leaves modify mode.
            ModifyLinkOnLeft = new Link();
            ModifyLinkOnRight = new Link();
            if (DoingDOMModify)
            {
                // In modify mode the pill shrinks to the arrow label's width. It snaps to
                // ForModify's right edge for buys and its left edge for sells.
                szq = "Modify →".Measure(TradeFontBold);
                rect = new Rectangle(0, 0, Convert.ToInt32(szq.Width - 3), Convert.ToInt32(szq.Height) + 3);
                rect.Y = TopLeft.Y;
                if (Buy) rect.X = ForModify.Value.Right - rect.Width;
                else rect.X = ForModify.Value.Left;
                // The link runs from the existing order's price to the previewed price, and only
                // the active side's link is set.
                if (Buy) ModifyLinkOnLeft = new Link(ExactlyOneCapOnBuy.Price, cap.Price, false, -1, false);
                else ModifyLinkOnRight = new Link(ExactlyOneCapOnSell.Price, cap.Price, false, -1, false);
            }
            DrawOrder(Buy, G, rect, cap, Price, 0, 1, true, DoingDOMModify);
            if (DoingDOMModify) UIPost((a) =>
            {
                panLeft.Refresh();
                panRight.Refresh();
            }, null, MTErrorObj.Actions.None);

            // After drawing, the preview flags return to normal (1, false), so a later DrawOrder
            // call on this capsule records hit rectangles as usual. The returned RLine is the rect
            // DrawOrder received, one pixel shorter.
            cap.RPill = rect;
            cap.ForCursor = 1;
            cap.ForDrag = false;

            return cap.RLine;
        }

        /// <summary>
        /// Paints a left order-type part and a right quantity part into rect and records the
        /// capsule's hit rectangles. It also draws peg icons, a count badge when |TotOrders| &gt;
        /// 1, and a Price2 arrow while placing stops.
        /// </summary>
        private void DrawOrder(bool Buy, Graphics G, Rectangle rect, TradeCapsule cap, decimal ForcePrice = 0, double ForceQty = 0, int TotOrders = 1, bool PlacingCap = false, bool DOMModify = false)
        {
            int numords = Math.Abs(TotOrders);
            // rect is a copy; the one-pixel trim affects only the local rect and RLine.
            rect.Height--;
            cap.RLine = rect;
            // Pill hit rectangles are stored only for normal capsules, so previews don't overwrite
            // them. The inflated copy is 40 pixels wider on each side.
            if (cap.ForCursor == 1)
            {
                cap.RPill = rect;
                cap.RPillInflated = cap.RPill;
                cap.RPillInflated.Inflate(40, 0);
            }

            if (!GenerateFonts(G))
                return;

            // Example: a height of 20 gives 8, then clamped between MinButtonRad and MaxButtonRad.
            ButtonRad = Math.Min(Math.Max((rect.Height / 2) - 2, MinButtonRad), MaxButtonRad);

            // The caller's smoothing mode is saved here and restored at the end, so the caller's
            // Graphics state is unchanged afterwards.
            SmoothingMode smstore = G.SmoothingMode;
            G.SmoothingMode = SETTINGS_AntiAliasLines ? MTSettings.DoAntialiasing : MTSettings.NoAntialiasing;

            // forcur scales the fill alpha and fordrag the text alpha. Priority: the preview's own
            // ForCursor, then 0.45 for old copies, then 0.5 for pending conditional transactions,
            // else opaque.
            double forcur = 1;
            double fordrag = 1;
            if (cap.ForCursor != 1)
            {
                forcur = cap.ForCursor;
                fordrag = 1;
            }
            else if (cap.IsOldCopy)
            {
                forcur = 0.45;
                fordrag = 1;
            }
            else
            {
                if (cap.TheTransaction != null && cap.TheTransaction.IsPendingConditional)
                    forcur = 0.5;
            }

            // The shadow path needs these brushes. It runs only when ForCursor < 0.7, which means
            // forcur = ForCursor and so these are created.
            Brush blackbr = null, whitebr = null;
            if (forcur != 1)
            {
                blackbr = Paintbox.Brush(Color.Black);
                whitebr = Paintbox.Brush(Color.White);
            }
            Color fade1, fade2, fade3, fade4, fade5, fade6;

            // Colour precedence: errored, then yellow for a normal client-only or modify capsule
            // or any drag, then blue for partial or full fills, then red or lime by the Buy
            // argument. Errored colours ignore forcur.
            if (cap.IsErrored)
            {
                fade1 = Color.Black;
                fade2 = Color.Black;
                fade3 = Color.Red.Fade(Color.Black, 0.2);
                fade4 = fade3;
                fade6 = fade2;
                fade5 = Color.White.Transpare(fordrag);
            }
            else if (cap.ForCursor == 1 && (cap.IsClientOnly || cap.IsModify) || cap.ForDrag)
            {
                fade1 = Color.Yellow.Transpare(forcur);
                fade2 = Color.Yellow.Fade(Color.White, 0.4).Transpare(forcur);
                fade3 = Color.Yellow.Fade(Color.Black, 0.5).Transpare(forcur);
                fade4 = cap.Action == OrderAction.Sell ? Color.Red.Fade(Color.Black, 0.5).Transpare(forcur) : Color.Lime.Fade(Color.Black, 0.5).Transpare(forcur);
                fade6 = cap.Action == OrderAction.Sell ? Color.Red.Fade(Color.White, 0.4).Transpare(forcur) : Color.Lime.Fade(Color.White, 0.4).Transpare(forcur);
                fade5 = Color.Black.Transpare(fordrag);
            }
            else if (cap.IsPartialFilled)
            {
                fade1 = Color.Blue.Transpare(forcur);
                fade2 = Color.Blue.Fade(Color.White, 0.4).Transpare(forcur);
                fade3 = Color.Blue.Fade(Color.Black, 0.5).Transpare(forcur);
                fade4 = fade3;
                fade6 = fade2;
                fade5 = Color.White.Transpare(fordrag);
            }
            else if (cap.IsFilled)
            {
                fade1 = Color.Blue.Transpare(forcur);
                fade2 = Color.Blue.Fade(Color.White, 0.4).Transpare(forcur);
                fade3 = Color.Blue.Fade(Color.Black, 0.5).Transpare(forcur);
                fade4 = fade3;
                fade6 = fade2;
                fade5 = Color.White.Transpare(fordrag);
            }
            else if (!Buy)
            {
                fade1 = Color.Red.Transpare(forcur);
                fade2 = Color.Red.Fade(Color.White, 0.4).Transpare(forcur);
                fade3 = Color.Red.Fade(Color.Black, 0.5).Transpare(forcur);
                fade4 = fade3;
                fade6 = fade2;
                fade5 = Color.White.Transpare(fordrag);
            }
            else
            {
                fade1 = Color.Lime.Transpare(forcur);
                fade2 = Color.Lime.Fade(Color.White, 0.4).Transpare(forcur);
                fade3 = Color.Lime.Fade(Color.Black, 0.5).Transpare(forcur);
                fade4 = fade3;
                fade6 = fade2;
                fade5 = Color.Black.Transpare(fordrag);
            }
            // The badge text is measured once; its size widens the left part and places the badge.
            var sz = numordersstring.Measure(Wingdings);

            Rectangle rectm = rect;
            // The left part starts at half the width but is resized to its text below.
            rectm.Width = rect.Width / 2;

            // Far-offscreen pills skip painting, but their rectangles are still recorded.
            bool offscr = rectm.Y > 10000 || rectm.Y < -10000;

            using (LinearGradientBrush br = new LinearGradientBrush(rectm, fade1, fade3, LinearGradientMode.Horizontal))
            using (Pen penoutline = new Pen(fade4))
            using (SolidBrush textbr = new SolidBrush(fade5))
            using (SolidBrush textbrh = new SolidBrush(cap.HoverTransmit ? Color.Black.Transpare(forcur) : Color.White.Transpare(forcur)))
            {
                // Three stops: fade1 at the left edge, fade2 a third across, fade3 at the right.
                ColorBlend cb = new ColorBlend();
                cb.Positions = new[] { 0, 1 / 3f, 1f };
                cb.Colors = new[] { fade1, fade2, fade3 };
                br.InterpolationColors = cb;

                int left = rectm.X + 2;

                cap.ForDOM = true;
                int top;
                string otstring = cap.OrderTypeDesc;
                // Modify mode shows an arrow label pointing toward the link's side; a partial fill
                // shows the filled quantity instead of the order type.
                if (DOMModify) otstring = !Buy ? "← Modify" : "Modify →";
                else if (cap.IsPartialFilled) otstring = cap.FilledQty.ToString("###,###,###.#########", MTSettings.AppCulture);
                SizeF szot = G.MeasureString(otstring, TradeFontSmall, 10000, new StringFormat(StringFormatFlags.NoWrap));
                // A positive MaxOTypeX forces a common text width, so stacked capsules line up.
                if (cap.MaxOTypeX > 0) szot.Width = cap.MaxOTypeX;
                // ROrderType is taken before the width changes below, so it spans half of rect.
                if (cap.ForCursor == 1) cap.ROrderType = rectm;
                top = rectm.Top + ((rectm.Height - Convert.ToInt32(szot.Height)) / 2);
                if (DOMModify) top--;
                // Text width plus 4, plus 20% of the badge width when there are several orders:
                // text 30 and badge 20 give 38.
                rectm.Width = Convert.ToInt32(szot.Width + 4 + (numords > 1 ? (sz.Width * 0.4) / 2 : 0));

                using (GraphicsPath gp = RoundedRectLeft(rectm))
                {
                    if (!offscr)
                    {
                        G.FillPath(br, gp);
                        G.DrawPath(penoutline, gp);

                        // At 0.7 or above, or in modify mode, plain text is drawn; otherwise a
                        // black copy offset by one pixel is drawn under white text.
                        if (cap.ForCursor >= 0.7 || DOMModify)
                            G.DrawString(otstring, TradeFontSmall, textbr, new PointF(left, top));
                        else
                        {
                            G.DrawString(otstring, TradeFontSmall, blackbr, new PointF(left + 1, top + 1));
                            G.DrawString(otstring, TradeFontSmall, whitebr, new PointF(left, top));
                        }
                    }
                    // RLeft keeps the final left-part rectangle; the peg icon is placed from it.
                    if (cap != null) cap.RLeft = rectm;
                }
            }

            // The quantity part takes the width the left part didn't use.
            Rectangle rectq = rect;
            rectq.Width = rect.Width - rectm.Width;
            rectq.X = rect.X + rectm.Width;

            // The quantity part has its own precedence: dragged, errored, filled, then sell or
            // buy. Partial fills take their side's colour here.
            if (cap.IsDragged)
            {
                fade1 = Color.Yellow.Transpare(forcur);
                fade2 = Color.Yellow.Fade(Color.White, 0.4).Transpare(forcur);
                fade3 = Color.Yellow.Fade(Color.Black, 0.5).Transpare(forcur);
                fade5 = Color.Black.Transpare(fordrag);
            }
            else if (cap.IsErrored)
            {
                fade1 = Color.Black;
                fade2 = Color.Black;
                fade3 = Color.Red.Fade(Color.Black, 0.2);
                fade5 = Color.White.Transpare(fordrag);
            }
            else if (cap.IsFilled)
            {
                fade1 = Color.Blue.Fade(Color.Black, 0.4).Transpare(forcur);
                fade2 = fade1.Fade(Color.White, 0.4).Transpare(forcur);
                fade3 = fade1.Fade(Color.Black, 0.4).Transpare(forcur);
                fade5 = Color.White.Transpare(fordrag);
            }
            else if (!Buy)
            {
                fade1 = Color.Red.Fade(Color.Black, 0.4).Transpare(forcur);
                fade2 = fade1.Fade(Color.White, 0.4).Transpare(forcur);
                fade3 = fade1.Fade(Color.Black, 0.4).Transpare(forcur);
                fade5 = Color.White.Transpare(fordrag);
            }
            else
            {
                fade1 = Color.Green.Transpare(forcur);
                fade2 = Color.Green.Fade(Color.White, 0.3).Transpare(forcur);
                fade3 = Color.Green.Fade(Color.Black, 0.5).Transpare(forcur);
                fade5 = Color.White.Transpare(fordrag);
            }
            fade4 = fade2;
            fade6 = fade5;

            using (LinearGradientBrush br = new LinearGradientBrush(rectm, fade1, fade3, LinearGradientMode.Horizontal))
            using (GraphicsPath gp = RoundedRectRight(rectq))
            using (Pen penoutline = new Pen(fade3))
            using (SolidBrush textbr = new SolidBrush(fade5))
            using (SolidBrush textbrh = new SolidBrush(cap.HoverCancel ? Color.Black.Transpare(forcur) : Color.White.Transpare(forcur)))
            {
                // Unlike the left part, the middle colour stop sits halfway across.
                ColorBlend cb = new ColorBlend();
                cb.Positions = new[] { 0, 0.5f, 1f };
                cb.Colors = new[] { fade1, fade2, fade3 };
                br.InterpolationColors = cb;

                G.FillPath(br, gp);
                G.DrawPath(penoutline, gp);

                // A non-zero ForceQty is shown in brackets, e.g. "[3]"; otherwise the capsule's
                // quantity is shown.
                string str = ForceQty == 0 ? cap.ShowQty.ToString("###,###,###.#########", MTSettings.AppCulture) : "[" + ForceQty.ToString("###,###,###.#########", MTSettings.AppCulture) + "]";
                if (ForcePrice != 0)
                    str += " @ " + ForcePrice.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture);
                SizeF szq = str.Measure(TradeFontBold);
                if (cap.ForCursor == 1) cap.RQty = rectq;
                // Right-aligns the quantity 3 pixels inside the right edge and centres it
                // vertically.
                int cml = rectq.Right - 3 - Convert.ToInt32(szq.Width);
                int top = rectq.Top + ((rectq.Height - Convert.ToInt32(szq.Height)) / 2);
                // In modify mode the quantity isn't written, since the left label already says
                // Modify.
                if (!offscr && !DOMModify)
                {
                    if (cap.ForCursor >= 0.7)
                    {
                        G.DrawString(str, TradeFontBold, textbr, new PointF(cml, top));
                    }
                    else
                    {
                        G.DrawString(str, TradeFontBold, blackbr, new PointF(cml + 1, top + 2));
                        G.DrawString(str, TradeFontBold, whitebr, new PointF(cml, top + 1));
                    }
                }
            }
            // RMove is cleared on each draw and set again only when a badge is drawn.
            cap.RMove = Rectangle.Empty;
            // The peg icon sits 6 pixels right of and below the left part's top-right corner.
            // Offset and OffsetPT pegs draw their underlying OffsetPeg. A non-zero offset adds its
            // sign and moves the icon 2 pixels left, and OffsetPT also sets orderpt.
            if (cap.Peg != PricePegMode.None)
            {
                float extx = 6;
                float boxright = cap.RLeft.Right + extx;
                float toptop = cap.RLeft.Top + extx;
                PricePegMode pmpeg = cap.Peg;
                int plusminus = 0;
                bool orderpt = false;
                if (pmpeg == PricePegMode.Offset)
                {
                    pmpeg = cap.OffsetPeg;
                    if (cap.PegOffsetAmount != 0)
                    {
                        boxright -= 2;
                        plusminus = (cap.PegOffsetAmount < 0 ? -1 : +1);
                    }
                }
                else if (pmpeg == PricePegMode.OffsetPT)
                {
                    pmpeg = cap.OffsetPeg;
                    if (cap.PegOffsetAmount != 0)
                    {
                        boxright -= 2;
                        plusminus = (cap.PegOffsetAmount < 0 ? -1 : +1);
                        orderpt = true;
                    }
                }
                // Drawn only at full opacity, black first and then white one pixel up and left.
                if (forcur == 1)
                {
                    if (cap.BuySide)
                    {
                        TradeRoundButton.DrawPeg(G, Color.Black, extx, boxright, toptop, pmpeg, plusminus, orderpt);
                        TradeRoundButton.DrawPeg(G, Color.White, extx, boxright - 1, toptop - 1, pmpeg, plusminus, orderpt);
                    }
                    else
                    {
                        TradeRoundButton.DrawPeg(G, Color.Black, extx, boxright, toptop, pmpeg, plusminus, orderpt);
                        TradeRoundButton.DrawPeg(G, Color.White, extx, boxright - 1, toptop - 1, pmpeg, plusminus, orderpt);
                    }
                }
            }

            // Glyph codes come from the count clamped to 9: 3 orders gives 142 and 131; 12 orders
            // gives the same codes as 9 (148 and 137). The two glyphs overlay in opposite colours,
            // swapped for the capsule matching CapIDMidButton.
            if (numords > 1)
            {
                string num = ((char)(141 + Math.Min(numords, 9) - 2)).ToString();
                string numb = ((char)(130 + Math.Min(numords, 9) - 2)).ToString();

                using (SolidBrush opsrc = new SolidBrush(cap.UniqueID != CapIDMidButton ? Color.White : Color.Black))
                using (SolidBrush opsrc2 = new SolidBrush(cap.UniqueID != CapIDMidButton ? Color.Black : Color.White))
                {
                    float szx = rectq.Left - (sz.Width / 2);
                    float szy = rectq.Top + (rectq.Height / 2) - (sz.Height / 2) + 1;
                    G.DrawString(num, Wingdings, opsrc, new PointF(szx, szy));
                    G.DrawString(numb, Wingdings, opsrc2, new PointF(szx, szy));

                    // The badge is centred on the boundary between the two parts, and RMove covers
                    // it.
                    cap.RMove = new Rectangle(Convert.ToInt32(szx), rectq.Top, Convert.ToInt32(sz.Width), rectq.Height);
                }
            }

            // The numQty editor is positioned only for the capsule whose UniqueID is stored in its
            // Tag.
            if (numQty != null && numQty.Visible && numQty.Tag is int && ((int)numQty.Tag) == cap.UniqueID)
            {
                // Each value is compared first, so unchanged properties aren't reassigned on every
                // paint.
                if (numQty.Font != TradeFontSmall) numQty.Font = TradeFontSmall;

                Point loc;

                // The editor is right-aligned before the button area. For buys it is also kept
                // from starting left of the left part, offset by Grid.Left into its parent's
                // coordinates.
                if (Buy)
                    loc = new Point(Math.Max(Grid.Left + rectm.Left, Grid.Left + rectq.Right - ButtonRad * 2 - numQty.Width), rectq.Top + (rectq.Height / 2) - (numQty.Height / 2));
                else
                    loc = new Point(Grid.Left + rectq.Right - ButtonRad * 2 - numQty.Width, rectq.Top + ((rectq.Height - numQty.Height) / 2));

                if (numQty.Location != loc)
                    numQty.Location = loc;

                // btQty sits right of numQty, centred on it. Its Y also adds GridPanel.Top and
                // Grid.Top, because it is placed in a different coordinate space than numQty.
                loc = new Point(numQty.Left + numQty.Width, GridPanel.Top + Grid.Top + numQty.Top + ((numQty.Height - btQty.Height) / 2));
                if (btQty.Location != loc)
                    btQty.Location = loc;

                // The editor takes the quantity part's gradient start colour and text colour.
                if (numQty.BackColor != fade1)
                    numQty.BackColor = fade1;

                if (numQty.ForeColor != fade5)
                    numQty.ForeColor = fade5;
            }

            // While placing a stop or trailing order whose Price2 differs from its price, an arrow
            // is drawn toward Price2's row, unless a price is forced.
            if (PlacingCap && (cap.OrderType == OrderType.StopMarket || cap.OrderType == OrderType.Trailing || cap.OrderType == OrderType.StopMarket)
                && cap.Price2 != cap.Price && ForcePrice == 0)
            {
                // The centre of Price2's row, measured from the top row's cell bottom. Example:
                // Price2 three rows below TopRow, RowHeight 20, cell bottom 40 gives 2*20 + 40 +
                // 10 = 90.
                int y2 = ((RowFromPrice(cap.Price2) - Grid.TopRow - 1) * Grid.RowHeight) + Grid.GetCellRect(Grid.TopRow, 0).Bottom + (Grid.RowHeight / 2);
                // A dark background (average channel below 128) gets a white arrow, otherwise
                // black.
                int avg = (scheme.BackColorVol.R + scheme.BackColorVol.G + scheme.BackColorVol.B) / 3;
                int left = rect.Left + (rect.Width / 3) - 1;
                using (Pen pen1 = new Pen(avg < 128 ? Color.White : Color.Black))
                using (SolidBrush br1 = new SolidBrush(avg < 128 ? Color.White : Color.Black))
                {
                    // The arrow is drawn only when Price2's row lies outside the pill. The line
                    // runs from the nearer edge, and the triangle tip sits 3 pixels beyond y2.
                    if (y2 > rect.Bottom)
                    {
                        G.DrawLine(pen1, left, rect.Bottom, left, y2);
                        G.FillPolygon(br1, new Point[] { new Point(left - 5, y2 + 3 - 5), new Point(left + 5, y2 + 3 - 5), new Point(left, y2 + 3) });
                    }
                    else if (y2 < rect.Top)
                    {
                        G.DrawLine(pen1, left, rect.Top, left, y2);
                        G.FillPolygon(br1, new Point[] { new Point(left - 5, y2 - 3 + 5), new Point(left + 5, y2 - 3 + 5), new Point(left, y2 - 3) });
                    }
                }
            }
            G.SmoothingMode = smstore;
        }

        /// <summary>
        /// Price stays 0 and Col stays null when the grid has no columns. An exception is logged
        /// and shown to the user, leaving whatever was set before it.
        /// </summary>
        private void GetRowColFromClick(Point location, out decimal Price, out string Col, bool PriceOnly = false)
        {
            Point point = location;
            Price = 0;
            Col = null;

            try
            {
                if (Grid.Cols == null || Grid.Cols.Count == 0)
                    return;

                // Rows are counted from the scrolled Y, and row 1 maps to TopRowPrice. Example: y
                // 60, scroll 0, RowHeight 20 gives row 3, and TopRowPrice 100 with PriceInc 0.25
                // gives 99.5.
                int rw = (point.Y - Grid.ScrollPosition.Y) / Grid.RowHeight;
                Price = (decimal)TopRowPrice - (rw - 1) * (PriceInc);

                if (!PriceOnly)
                {
                    // With more than one column, a point past the last column's right edge maps to
                    // that column.
                    if (Grid.Cols.Count > 1 && point.X > Grid.Cols[Grid.Cols.Count - 1].Right)
                        Col = Grid.Cols[Grid.Cols.Count - 1].Name;
                    else
                    {
                        //scan through columns and come back with the column
                        for (var i = 0; i < Grid.Cols.Count; i++)
                        {
                            var col = Grid.Cols[i];
                            // Both edges are inclusive, so on a shared boundary the later column
                            // wins. A point in no column leaves Col null.
                            if (point.X >= col.Left && point.X <= col.Right)
                                Col = col.Name;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
        }


    }
}

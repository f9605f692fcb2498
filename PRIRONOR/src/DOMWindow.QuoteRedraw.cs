/*
 * Keeps the depth-of-market window's quote area, colours and position readout in step with
 * incoming market data. RedrawQuote receives a SymbolData object, and an interlocked flag lets
 * only one UI post be pending at a time. _redrawQuote then runs on the UI side: it drops
 * out-of-order cached data and may recentre on a large price jump. When the book has no usable
 * depth it builds one bid and one ask level from the quote, and it refreshes the quote labels and
 * the sticky trade capsule. ShowPandL, DoBidAskTotals and RedrawDepth are the helpers it and the
 * colour scheme code rely on to repaint the P&L text, the total labels and the depth grid.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using C1.Win.C1FlexGrid;
using C1.Win.C1FlexGrid.Util;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Themes;

using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.RScriptBase;
using PRIRONOR.RegWin;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    public partial class DOMWindow : TradeWindowBase, IMessageFilter, ISharableObject
    {
        /// <summary>
        /// Picks the longest of the three column names whose width, measured in the grid's
        /// fixed-cell font, fits the column. For example, with a 60-pixel column, a 80-pixel
        /// FullName and a 50-pixel ShortName, the caption becomes ShortName. Columns whose UserData
        /// is not a QuoteColumnManager are left alone.
        /// </summary>
        protected void UpdateColumnText(Column col)
        {
            if (col.UserData is QuoteColumnManager)
            {
                int w = col.Width;
                float f = 0f;

                var qcm = col.UserData as QuoteColumnManager;
                Font font = Grid.Styles.Fixed.GetFont();

                f = qcm.MTCol.FullName.Measure(font).Width;
                if (f <= w)
                {
                    col.Caption = qcm.MTCol.FullName;
                    return;
                }
                f = qcm.MTCol.ShortName.Measure(font).Width;
                if (f <= w)
                {
                    col.Caption = qcm.MTCol.ShortName;
                    return;
                }
                // ShortestName is used without measuring, so it is the caption even if it is still
                // wider than the column.
                col.Caption = qcm.MTCol.ShortestName;
            }
        }

        public decimal PriceInc {
            // An unset (zero) increment reads as 0.01, so callers and dblPriceInc never divide or
            // step by zero.
            get { return _priceInc == 0 ? 0.01m : _priceInc; }
            set
            {
                _priceInc = value;
                // Resetting TickInc makes the depth history pick up the new increment rather than
                // keep its old tick size.
                _domhist.TickInc = 0;

                base.UIPost(_ =>
                {
                    // The flag is raised around the ribbon update so code that checks
                    // ignoreRibPriceIncChange can tell this change came from here and not from the
                    // user; the finally block always lowers it again.
                    ignoreRibPriceIncChange = true;                    
                    try
                    {
                        if (IsClosed || IsDisposed) return;
                        // Compared against the raw _priceInc, not the getter, so a zero increment
                        // is shown as zero rather than 0.01.
                        if (ribNumPriceInc.Value != _priceInc) ribNumPriceInc.Value = _priceInc;
                    }
                    finally
                    {
                        ignoreRibPriceIncChange = false;
                    }
                });
            }
        }

        private void SetColorScheme(string colorSchemeID)
        {
            Grid.SetColorScheme(colorSchemeID);
            // Stores the ID the grid reports after applying the scheme, not the argument passed
            // in.
            _colorSchemeID = Grid.ColorSchemeID;
            scheme = new DOMColorScheme(Grid.CurrentColorScheme, Grid);
            UpdateLevelIColors();

            // Depth is only redrawn once the window is loaded; before that the new scheme is
            // simply picked up by the first redraw.
            if (IsLoaded)
            {
                RedrawDepth();
                btLocateReserve.BackColor = Grid.Styles.Fixed.BackColor;
            }

            this.btBuy.BackColor = scheme.StyleHasBid.BackColor;
            this.btBuy.ForeColor = scheme.StyleHasBid.ForeColor;
            this.btSell.BackColor = scheme.StyleHasAsk.BackColor;
            this.btSell.ForeColor = scheme.StyleHasAsk.ForeColor;
            this.labTotBid.BackColor = scheme.StyleHasBid.BackColor;
            this.labTotBid.ForeColor = scheme.StyleHasBid.ForeColor;
            this.labTotAsk.BackColor = scheme.StyleHasAsk.BackColor;
            this.labTotAsk.ForeColor = scheme.StyleHasAsk.ForeColor;
            this.labTotVol.BackColor = scheme.StyleVolume.BackColor;
            this.labTotVol.ForeColor = scheme.StyleVolume.ForeColor;

            // The out-of-money styles start as copies of the general price style, and then their
            // back colour is faded from the bid or ask colour toward that style's back colour with
            // a factor of 0.8.
            styleBidOutOfMoney = Grid.Styles.Add("BidOutOfMoney");
            styleBidOutOfMoney.MergeWith(scheme.StyleGenPrice);
            styleBidOutOfMoney.BackColor =
              scheme.StyleHasBid.BackColor.Fade(styleBidOutOfMoney.BackColor, 0.8);

            styleAskOutOfMoney = Grid.Styles.Add("AskOutOfMoney");
            styleAskOutOfMoney.MergeWith(scheme.StyleGenPrice);
            styleAskOutOfMoney.BackColor =
              scheme.StyleHasAsk.BackColor.Fade(styleAskOutOfMoney.BackColor, 0.8);

            if (IsThemed)
            {
                AboveGrid.BackColor = MTThemes.GetColor(Theme_Color.Container);
                BelowGrid.BackColor = MTThemes.GetColor(Theme_Color.Container);
                volumePanel.BackColor = MTThemes.GetColor(Theme_Color.Container);
                qtyPanel.BackColor = MTThemes.GetColor(Theme_Color.Container);
                // On themes that need brightened images, the centre button icon is faded toward
                // white; unthemed windows always get the plain icon.
                if( MTRibbonForm.ShouldBrightenImage )
                  btCenter.Image = MTThemes.FadeImage(Properties.Resources.Center_16, Color.White,0.9);
            }
            else
            {
                btCenter.Image = Properties.Resources.Center_16;
            }
        }

        /// <summary>
        /// This is called from the cache monitor thread on receipt of a quote from an streamer
        /// We simply post to the UI thread to draw it.
        /// If multiple quote are received before being drawn, the UI thread should only update with 
        /// the latest.
        /// </summary>
        private void RedrawQuote(object source)
        {
            // Exchange sets the flag to 1 and returns the old value, so only the call that finds
            // it at 0 posts to the UI. Calls arriving while a post is still pending post nothing.
            if (Interlocked.Exchange(ref numPendingQuoteUpdates, 1) == 0)
            {
                base.UIPost(_redrawQuote, source, 
                    PostErrorCount > 5 ? MTErrorObj.Actions.Log : MTErrorObj.Actions.Log);
            }
        }

        /// <summary>
        /// Runs on the UI thread for the SymbolData posted by RedrawQuote. It must decrement the
        /// pending flag before anything else so the next quote can post again.
        /// </summary>
        private void _redrawQuote(object source)
        {
            if (IsClosed || IsDisposed) return;

            // now restart accumulate
            if (Interlocked.Decrement(ref numPendingQuoteUpdates) > 0) return;

            SymbolData data = source as SymbolData;
            if (data == null || data.Symbol != StrSymbol) return;

            // check if should be relayout (things change empty)
            RecalcPriceVolume(true);

            if (lastSymData != null && data.Symbol == lastSymData.Symbol)
            {
                // first check if should skip (include cache delayed updates)
                if (lastSymData.IsInCache && !data.IsInCache &&
                    data.QuoteDate.Ticks < lastSymData.QuoteDate.Ticks)
                {
                    return; // out of order, skip
                }
                else if (!lastSymData.IsInCache && data.IsInCache &&
                   Math.Abs(data.Last - lastSymData.Last) > data.Last * 0.005 &&  // 0.5% jump
                    DateTime.UtcNow > lastDepthRedrawOldLast)
                {
                    lastDepthRedrawOldLast = DateTime.UtcNow.AddSeconds(3);
                    base.UIPost(delegate(Object a) { CenterPrices(); }, null);
                }
            }

            if (lastSymData != data)
            {
                // luldSymData normally shares the same object; it is replaced by an SData symbol
                // item only when the streamer does not supply LULD data itself.
                luldSymData = lastSymData = data;

                // if the streamer doesn't explictly support LULD, then luldSymData is used
                // structures the same... it's just the OS and PS that don't have the LULD
                if (!StreamerSupportsLULD && lastSymData != null)
                    luldSymData = SData.Current.AddSymbolItem(lastSymData);
            }

            // make sure one has values
            if (lastSymData != null && lastSymData.Bid != 0 && lastSymData.Ask != 0)
            {
                // With no depth record, or at most one level on each side, a two-level book is
                // built from the quote's bid and ask so the grid still has something to show. This
                // only happens when both Bid and Ask are non-zero.
                if (GotL2 == null || GotL2._L2Item[0].Count <= 1 && GotL2._L2Item[1].Count <= 1)
                {
                    // no usable depth data
                    // use the BID/ASK as the depth
                    L2FullRecord l2 = new L2FullRecord(StrSymbol, -1, 1000);
                    l2 = new L2FullRecord(StrSymbol, -1, 1000);
                    l2.ClearAll();
                    l2.AddItem(0, "a", "-", (double)lastSymData.BidSize, lastSymData.Bid, 0, DateTime.Now, 0, false, null, true);
                    l2.AddItem(1, "b", "-", (double)lastSymData.AskSize, lastSymData.Ask, 0, DateTime.Now, 0, false, null, true);
                    GotL2 = l2;

                    if (MTLogging.Level(11)) Trace.WriteLine(
                        string.Format("DOMWindow: TEST TEST: _redrawQuote Symbol={0} Resetting BID/ASK to {1} x {2}",
                            this.Symbol, lastSymData.Bid, lastSymData.Ask));

                    // GetDepthData runs after GotL2 is replaced so the grid is filled from the
                    // synthetic record.
                    GetDepthData();
                }
            }

            base.UIPost(ShowPandL);

            if (btInfo != null && btInfo.Visible || (btQty != null && btQty.Visible))
            {
                // The quantity button takes priority over the info button when both are visible.
                TradeRoundButton tb = (btQty != null && btQty.Visible) ? btQty : btInfo;
                if (tb.Tag != null && tb.Tag is TradeCapsule)
                {
                    bool bNeedsSticky = false;
                    TradeCapsule tc = tb.Tag as TradeCapsule;
                    // The sticky decision is only evaluated for a capsule that is not already
                    // sticky; an already sticky capsule is left in place.
                    if (StickyCap != tc)
                    {
                        OrderType ot = tc.OrderType;
                        PricePegMode pt = tc.Peg;
                        lock (VTR.TradeCapsuleList)
                        {
                            // A capsule that is no longer in VTR.TradeCapsuleList is treated as
                            // OrderType.None, so only a non-NONE peg can still make it sticky.
                            if (!VTR.TradeCapsuleList.Contains(tc)) ot = OrderType.None;
                        }
                        switch (ot)
                        {
                            case OrderType.QUIKSET:
                            case OrderType.Market:
                            case OrderType.Limit:
                            case OrderType.Pegged:
                            case OrderType.HIDE:
                            case OrderType.COIL:
                            case OrderType.RESERVE:
                            case OrderType.MIDPT:
                                bNeedsSticky = true;
                                break;
                            default:
                                if (pt != PricePegMode.NONE)
                                {
                                    bNeedsSticky = true;
                                }
                                break;
                        }
                    }
                    if (bNeedsSticky)
                    {
                        if (StickyCap != tc)
                        {
                            StickyCap = tc;
                            // The capsule's current RPill rectangle is remembered together with it
                            // when it becomes sticky.
                            StickyCapOldRPill = tc.RPill;
                        }
                        else
                        {
                            StickyCap = null;
                            StickyCapOldRPill = Rectangle.Empty;
                        }
                    }
                }
                else 
                {
                    // Any path without a TradeCapsule on a visible button clears the sticky
                    // capsule and its saved rectangle.
                    StickyCap = null;
                    StickyCapOldRPill = Rectangle.Empty;
                }
            }
            else 
            {
                StickyCap = null;
                StickyCapOldRPill = Rectangle.Empty;
            }
            // A changed last price shortens the scroll timer interval to 10.
            if (lastShownLastPrice != data.Last) ScrollTimer.Interval = 10;
            lastShownLastPrice = data.Last;
            // Last volume is appended in brackets only when it is positive.
            if (data.LastVol > 0) labelLast.Text = string.Format("{0} ({1})", data.Last.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture), data.LastVol.ToString(IntFormat, MiscUtil.AppCulture));
            else labelLast.Text = data.Last.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture);
            if (data.Change != 0)
            {
                // ChangePT is scaled by 100 for display, so 0.0125 is shown as 1.25%; a zero
                // change falls back to the volume label's colour.
                labelChange.Text = string.Format("{0} ({1}%)", data.Change.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture),
                    (100 * data.ChangePT).ToString(MTSettings.Dec2Format, MiscUtil.AppCulture));
                if (lastSymData != null)
                    labelChange.ForeColor = data.Change > 0 ? MTThemes.GetColor(Theme_Color.Green) : MTThemes.GetColor(Theme_Color.Red);
            }
            else
            {
                labelChange.Text = data.Change.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture);
                labelChange.ForeColor = labelVolume.ForeColor;
            }
            // TimeConvertIndex is passed by reference so UTCToLocal can update it across calls.
            labelTime.Text = TimeConvert.UTCToLocal(data.TimeStamp, ref TimeConvertIndex).ToString(TimeFormat);
            labelVolume.Text = data.Volume.ToString(IntFormat, MiscUtil.AppCulture);
            labelHigh.Text = data.High.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture);
            labelLow.Text = data.Low.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture);
            labTotVol.Text = data.Volume.ToString(IntFormat, MiscUtil.AppCulture);

            // parent to update streamer
            LEDUpdater.UpdateLED(forceInvoke:true);
        }

        private void ClearQuote()
        {
            string s = "-";
            labelLast.Text = s;
            labelChange.Text = s;
            // Transparent hides any leftover green or red from the previous symbol.
            labelChange.ForeColor = Color.Transparent;

            labelTime.Text = s;
            labelVolume.Text = s;
            labelHigh.Text = s;
            labelLow.Text = s;
        }

        private void ClearGrid()
        {
            // Resets all per-symbol state: orders, quote references, depth arrays, maxima and
            // totals, then builds a new DOMHist.
            ShownOrders.Clear();
            lastSymData = null;
            luldSymData = null;

            BidItems = new L2Element[0];
            AskItems = new L2Element[0];

            MaxBid = MaxAsk = 0;
            TotalBidSize = TotalAskSize = TotalVolSize = 0;
            TotBid = TotAsk = 0;

            _domhist = new DOMHist("---");
            // Setting Rows.Count to 1 keeps only the first row, and depth is redrawn only if the
            // window is already shown.
            Grid.Rows.Count = 1;
            if (IsShown) RedrawDepth();
        }

        /// <summary>
        /// The optional object parameter lets this be posted through UIPost like the other
        /// one-argument callbacks. Updating pegged capsules first keeps them in step with the same
        /// quote used for the value shown here.
        /// </summary>
        private void ShowPandL(object dummy = null)
        {
            UpdatePeggedCapsules(); // shares some code like valuePrice in this method


            // double.MinValue marks "no number to show"; it is left unchanged when there is no
            // position or no usable price.
            double amt = double.MinValue;
            string s = "No Position";

            double v = double.MinValue;
            string pricedesc = null;
            string format = "###,###,###,##0";
            lock (VTR.PosCapsuleList)
            {
                // The long description of ValueShown is cached and only looked up again when the
                // selection changes.
                if (ValueShown == OldVal) s = OldValDesc;
                else
                {
                    s =  EnumUtil.GetEnumLongDescription(ValueShown);
                    OldVal = ValueShown;
                    OldValDesc = s;
                }

                if (VTR.PosCapsuleList.Count!=0)
                {
                    // Only the first position capsule is used, and it is read under the list's
                    // lock.
                    PosCapsule pos = VTR.PosCapsuleList[0];

                    double valuePrice = 0.0;
                    // The valuation price follows the portfolio setting. LONGSHORT uses the ask
                    // for shorts and the bid for longs, and BIDASKAVG needs both sides non-zero.
                    switch (MTSettings.PortValueBasis)
                    {
                        case PortValueBasisEnum.BID:
                            valuePrice = lastSymData == null ? 0 : lastSymData.Bid;
                            break;
                        case PortValueBasisEnum.ASK:
                            valuePrice = lastSymData == null ? 0 : lastSymData.Ask;
                            break;
                        case PortValueBasisEnum.LONGSHORT:
                            if (pos.IsShort)
                                valuePrice = lastSymData == null ? 0 : lastSymData.Ask;
                            else
                                valuePrice = lastSymData == null ? 0 : lastSymData.Bid;
                            break;
                        case PortValueBasisEnum.BIDASKAVG:
                            if (lastSymData != null && lastSymData.Bid != 0 && lastSymData.Ask != 0)
                                valuePrice = (lastSymData.Ask + lastSymData.Bid) / 2.0;
                            break;
                        case PortValueBasisEnum.LAST:
                            valuePrice = lastSymData == null ? 0 : lastSymData.Last;
                            break;
                    }
                    // Any basis that yields zero falls back to Last, and zero there too leaves
                    // most modes showing "---".
                    if (valuePrice == 0)
                        valuePrice = lastSymData == null ? 0 : lastSymData.Last;

                    if (ValueShown == DOMValueShown.Value)
                    {
                        if (valuePrice != 0)
                            v = pos.Position.QTY * pos.Position.CostMultiplier * valuePrice;
                    }
                    else if (ValueShown == DOMValueShown.Gain)
                    {
                        if (valuePrice != 0)
                            v = ((pos.Position.QTY * pos.Position.CostMultiplier * (valuePrice - pos.Position.Paid)) + pos.Position.RealizedGAIN);
                    }
                    else if (ValueShown == DOMValueShown.PercentGain)
                    {
                        if (valuePrice != 0)
                            v = pos.Position.Paid == 0 ? 0 : 100d * ((valuePrice - pos.Position.Paid) / pos.Position.Paid);
                        format = "###,###,##0.##";
                    }
                    else if (ValueShown == DOMValueShown.RPL)
                    {
                        // Realized P&L does not depend on a valuation price, so it is shown even
                        // without a quote.
                        v = pos.Position.CalcRealizedPL;
                    }
                    else if (ValueShown == DOMValueShown.DPL || ValueShown == DOMValueShown.TPL)
                    {
                        if (valuePrice != 0)
                        {
                            amt = pos.Position.CalcDayPaid == 0 ? double.MinValue : pos.Position.QTY * (valuePrice - pos.Position.CalcDayPaid) * pos.Position.CostMultiplier;
                            if (ValueShown == DOMValueShown.TPL)
                                v = amt + pos.Position.CalcRealizedPL;
                            else v = amt;
                        }
                    }
                    else if (ValueShown == DOMValueShown.Position)
                    {
                        pricedesc = pos.Position.QTY.ToString("###,###,###,##0", MiscUtil.AppCulture) + "@" + pos.Position.Paid.ToString(PosFormat, MiscUtil.AppCulture);
                    }
                }
            }
            labWhich.Text = s;
            if (v == double.MinValue)
            {
                labPl.Text = pricedesc == null ? "---" : pricedesc;
            }
            else
            {                
                labPl.Text = v.ToString(format, MiscUtil.AppCulture);
            }
        }

        double dblPriceInc { get { return (double)PriceInc; } }

        /// <summary>
        /// Places the bid, ask and volume total labels directly above their grid columns by adding
        /// the column offset to the grid's left edge and using the volume panel's height.
        /// </summary>
        void DoBidAskTotals(object dummy = null)
        {
            try
            {
                Column col = this.Grid.Cols["BIDS"];
                if (col == null) return; // apparently can be null? race

                this.labTotBid.Left = Grid.Left + col.Left;
                this.labTotBid.Top = 0;
                this.labTotBid.Height = volumePanel.Height;
                this.labTotBid.Width = col.Width;

                col = this.Grid.Cols["ASKS"];
                this.labTotAsk.Left = Grid.Left + col.Left;
                this.labTotAsk.Top = 0;
                this.labTotAsk.Height = volumePanel.Height;
                this.labTotAsk.Width = col.Width;

                col = this.Grid.Cols["VOLUME"];
                // The volume total is hidden whenever its column is hidden, so it never floats
                // over another column.
                if (col.Visible)
                {
                    this.labTotVol.Left = Grid.Left + col.Left;
                    this.labTotVol.Top = 0;
                    this.labTotVol.Height = volumePanel.Height;
                    this.labTotVol.Width = col.Width;
                    this.labTotVol.Visible = true;
                }
                else this.labTotVol.Visible = false;
            }
            catch (Exception ex)
            {
                // Any failure while laying out is logged rather than thrown.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "null may happen on init of domwindow");
            }
        }

        void RedrawDepth(object dummy = null)
        {
            // Requests go through DelayedActionRedrawDepth rather than calling _redrawDepth
            // directly, so repeated redraw requests are handled by that object's scheduling.
            DelayedActionRedrawDepth.ActionDelayedRestart(new Action(_redrawDepth), false);
        }
    }
}

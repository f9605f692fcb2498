/*
 * Handles clicks on the depth-of-market grid and manages the pop-up quantity editor used to change
 * a capsule's order quantity. A click first finishes any side-link drag and closes the quantity
 * editor if the click landed away from its pill. It then tries the scroll arrows, and on a left
 * click in the bid or ask columns it either modifies the one existing capsule on that side or
 * places a new conditional order at the clicked price. The quantity editor keeps the target
 * capsule's ID in its Tag, and every capsule lookup is done under a lock on VTR.TradeCapsuleList.
 * The file also resolves the minimum tick size and sets the ribbon and button tooltips.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.CompilerServices;

using System.Threading;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using C1.Win.C1Input;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using Timer = System.Windows.Forms.Timer;
using PictureBox = System.Windows.Forms.PictureBox;
using PRIRONOR.Config;
using PRIRONOR.Properties;
using PRIRONOR.RScriptBase;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using DataTable = System.Data.DataTable;
using DataRow = System.Data.DataRow;

namespace PRIRONOR;

public partial class DOMWindow : TradeWindowBase, IMessageFilter,ISharableObject
{
    #region DOM

    /// <summary>
    /// Routes one grid click through a fixed order of checks: drag end, quantity editor dismissal,
    /// arrow buttons, unchanged cell, then order placement; the first check that applies returns,
    /// and the finally block runs for every path.
    /// </summary>
    private void Grid_MouseClick(object sender, MouseEventArgs e)
    {
        try
        {
            if (IsLoaded == false || Grid == null) return;
            // DraggingLink is -1 while a left-side link is dragged and 1 for a right-side link
            // (see the placement code below), so any nonzero value means this click ends a drag.
            if (DraggingLink != 0)
            {
                // if this mouse click is the end of a drag, then hand the click to the mouse up handler
                TradeCapsule cap = MovingCap;
                // MovingCap is read into cap before this call, so the auto-transmit check below
                // still sees the capsule that was being moved, whatever the mouse-up handler does
                // to MovingCap.
                Grid_MouseUp(sender, e); // pass e because it just gets forwarded to the other main MouseUp or RightMouseUp methods
                if (TradeAutoTransmit && cap?.CanTransmit == true)
                    SubmitOrder(cap);
                return;
            }


            if (numQty.Visible)
            {
                // The editor's Tag holds the ID of the capsule it edits; the capsule is fetched
                // again by ID because it may have been removed since the editor opened.
                var capid = (int)numQty.Tag;
                TradeCapsule cap = null;
                // is the numQty pill hit-tested? 
                lock (VTR.TradeCapsuleList)
                {
                    cap = VTR.GetCapByID(capid);
                }
                // If the capsule no longer exists, the editor is closed and its typed value is
                // still passed on through HideNumQty(true).
                if (cap == null) HideNumQty(true);
                else
                {
                    // The pill rectangle is grown by 10 pixels on every side, so a pill at
                    // (100,50) sized 40x16 becomes (90,40) sized 60x36; clicks just outside the
                    // pill keep the editor open.
                    var r = cap.RPill;
                    r.Inflate(10, 10);
                    if (r.Contains(e.Location) == false)
                    {
                        HideNumQty(true);
                    }
                }
            }

            // Both price arrows recentre on the average position price, and only when a position
            // exists; double.MinValue marks no average price.
            if ((PriceUpArrow.Contains(e.Location) || PriceDnArrow.Contains(e.Location)) && PositionAveragePrice != double.MinValue)
            {
                CenterPrices(PositionAveragePrice);
                return;
            }
            if (BidUpArrow.Contains(e.Location))
            {
                // ScrollUpDownTo takes the bid (true) or ask (false) side first and the up (true)
                // or down (false) direction second, matching the four arrows checked here.
                ScrollUpDownTo(true, true);
                return;
            }
            if (BidDnArrow.Contains(e.Location))
            {
                ScrollUpDownTo(true, false);
                return;
            }
            if (AskUpArrow.Contains(e.Location))
            {
                ScrollUpDownTo(false, true);
                return;
            }
            if (AskDnArrow.Contains(e.Location))
            {
                ScrollUpDownTo(false, false);
                return;
            }
            // Converts the click point into the row's price and the column name, which are
            // compared with the values saved at mouse-down.
            GetRowColFromClick(e.Location, out var rowPrice, out var rowCol);
            // A click whose cell differs from the mouse-down cell came from a drag, so it must not
            // place or modify anything.
            if (MouseDownPrice != rowPrice || MouseDownCol != rowCol)
                // mouse up is in a different cell than mouse down, must have dragged
                return;
            if (e.Button == MouseButtons.Left)
            {
                // A click on a capsule in the order columns with CapIDMidButton set switches which
                // capsule is on top at that price instead of placing an order.
                if ((rowCol == "BIDORDERS" || rowCol == "ASKORDERS") && CapIDMidButton != 0)
                {
                    // clicked over a capsule; the captured cap will get the switch if isActive
                    SwitchTopDOMCap(rowPrice, Grid.Cols[rowCol].Index);
                    // need to refresh all, in case one has changed to merged
                    RedrawDepth();
                    // The capsule buttons are rebuilt through UIPost after the redraw, so they use
                    // the new top capsule.
                    UIPost(DoCapsuleButtons);
                    return;
                }

                // Only the bid and ask price columns place orders. A bid click within 500 ms of
                // the last cancel press is treated as part of a cancel double click and ignored.
                if (rowCol == "BIDS" || rowCol == "ASKS")
                {
                    // check if we're cancel double clicking
                    if (rowCol == "BIDS" && LastCancelPressed > DateTime.Now.AddMilliseconds(-500))
                        return;
                    // normal click, place the cap we are currently holding there
                    if (PlacingOrder == null)
                        return;
                    // if we mouse up on a button, ignore it
                    foreach (var btn in  new[] { btCancel, btConfirm, btModify,btInfo })
                    {
                        // For each visible action button, the click is measured in screen
                        // coordinates against the button's centre, because the grid and the
                        // buttons use different client coordinates.
                        if (btn is {Visible: true})
                        {
                            var dist = Grid.PointToScreen(e.Location);
                            var buttonCenter =  btn.PointToScreen(new Point(btn.Width / 2, btn.Height / 2));
                            
                            // Straight-line pixel distance between the click and the button
                            // centre.
                            var d =Math.Sqrt((dist.X-buttonCenter.X)*(dist.X-buttonCenter.X)+ (dist.Y-buttonCenter.Y)*(dist.Y-buttonCenter.Y));
                            
                            // A click closer than twice the button width counts as a misfire: with
                            // a 30-pixel button, a click 50 pixels from its centre is ignored
                            // because 50 < 60.
                            if (d < btn.Width * 2)
                                return; // activated where mouse is clicked, misfire
                        }
                    }


                    // Logs the order being placed only at logging level 10.
                    if (MTLogging.Level(10))
                    {
                        Trace.WriteLine("DOM DEBUG: PlaceConditionalOrder(" + PlacingOrder.GetDescription() + ")");
                    }

                    TradeCapsule cap = null;
                    // Set only by the modify path, which returns early, so the placement check
                    // below runs only when no one-click modify happened.
                    var needsConditioning = false; // for cancel and anything that doesn't create a capsule
                                                   // in one click overwrite modify mode, find if a cap is in top bid or ask and modify it
                    if (TRADE_ModifyOnClick)
                    {
                        // In modify-on-click mode, the single capsule on the clicked side is moved
                        // to the clicked price instead of a new order being created; if that side
                        // holds no single capsule, the code falls through to normal placement.
                        cap = rowCol == "BIDS" ? ExactlyOneCapOnBuy : ExactlyOneCapOnSell;
                        if (cap != null)
                        {
                            // This timestamp feeds the one-second check below, so a second click
                            // soon after a modify does not also place a new order.
                            LastOneClickModify = DateTime.Now;
                            needsConditioning = true;
                            // ModifyCap works on MovingCap, so the capsule is set as moving for
                            // the call and cleared once it returns.
                            MovingCap = cap;
                            ModifyCap(VTR.TradeCapsuleList, rowPrice);
                            
                            // If the new price is above the top or below the bottom visible price,
                            // the ladder recentres on it so the moved order stays in view.
                            if ((double)rowPrice > PriceAtTop || (double)rowPrice < PriceAtBot)
                                CenterPrices((double)rowPrice);
                            MovingCap = null;
                            RedrawDepth();
                            UIPost(DoCapsuleButtons);
                            UIPost(CalcSideLines);
                            return;
                        }
                    }

                    // 10,000,000 ticks is one second, so placement is skipped for one second after
                    // a one-click modify.
                    if (needsConditioning == false && DateTime.Now.Ticks - LastOneClickModify.Ticks > 10000000)
                    {
                        // PlaceConditionalOrder may return null, for example for actions that
                        // create no capsule; only a returned capsule is moved to the clicked
                        // price.
                        cap = PlaceConditionalOrder(PlacingOrder, true);
                        if (cap != null) UpdateCapPrice(cap, rowPrice);
                    }

                    // The order columns are resized and the depth, capsule buttons and side lines
                    // redrawn so the new capsule shows before any follow-up drag or submit.
                    ForceOrderColumnResize = true;
                    ResizeAllGridColumnsDel();
                    RedrawDepth();
                    DoCapsuleButtons();
                    CalcSideLines();
                    Overlay.Refresh();

                    // if user is copying-and-pasting from json, auto send and return the mouse to home position
                    if (JSONPasteTempSavedOrder != null &&
                        JSONPasteTempSavedOrder.CommandFromJSONPaste.Contains("|xmit|"))
                    {
                        // A pasted JSON command containing "|xmit|" is submitted straight away
                        // with that command, and the drag pickup below is skipped.
                        SubmitOrder(cap, JSONPasteTempSavedOrder.CommandFromJSONPaste);
                    }
                    else
                    {
                        if (cap != null)
                        {
                            switch (cap.OrderType)
                            {
                                case OrderType.StopLimit:
                                // Stop-limit and market-if-touched share this path. The second
                                // line is offset from the capsule price by stop minus limit: price
                                // 100.50, stop 100.50 and limit 100.25 give Price2 = 100.50 - 0.25
                                // = 100.25.
                                case OrderType.MarketIfTouched:
                                {
                                    // order has stopPrice AND a limitPrice
                                    // draw the second line
                                    if (PlacingOrder.GetLeg(0).LimitPrice != PlacingOrder.GetLeg(0).StopPrice)
                                    {
                                        // place the second line seperately
                                        cap.Price2 = cap.Price - Convert.ToDouble(PlacingOrder.GetLeg(0).StopPrice - PlacingOrder.GetLeg(0).LimitPrice);
                                        CalcSideLines();
                                        Overlay.Refresh();
                                    }
                                    else
                                    {
                                        // With equal stop and limit, Price2 matches Price, and the
                                        // new capsule's side link is picked up at once so the user
                                        // can drag it into place.
                                        cap.Price2 = cap.Price; // singular order, both stop and limit use the same line for drag/dropping
                                        CalcSideLines();
                                        Overlay.Refresh();
                                        panLeft.Refresh();
                                        panRight.Refresh();

                                        // wait for the side links, then pick up the new cap's link so the user drags it
                                        while (!CalcSideLinesFinished) Thread.Sleep(10);
                                        // The wait above sleeps in 10 ms steps until
                                        // CalcSideLinesFinished is set, so LinksOnLeft and
                                        // LinksOnRight include the new capsule before they are
                                        // searched.
                                        var linkIndex = -1;
                                        var onLeft = true;
                                        // Only the first NumLeft or NumRight entries of each link
                                        // array are in use; the left side is searched first, then
                                        // the right.
                                        if (NumLeft > 0) linkIndex = Array.FindIndex(LinksOnLeft, 0, NumLeft, a => a.CapID == cap.UniqueID);
                                        if (linkIndex == -1 && NumRight > 0)
                                        {
                                            linkIndex = Array.FindIndex(LinksOnRight, 0, NumRight, a => a.CapID == cap.UniqueID);
                                            onLeft = false;
                                        }
                                        // When no link is found, nothing is picked up and the
                                        // order stays where it was placed.
                                        if (linkIndex != -1)
                                        {
                                            // Starting the drag means capturing the mouse on the
                                            // side panel, setting DraggingLink to -1 (left) or 1
                                            // (right) and moving the cursor onto the link's arrow,
                                            // so the next mouse move drags that link.
                                            DraggingLink = 0;
                                            if (onLeft)
                                            {
                                                DragLeft = LinksOnLeft[linkIndex];
                                                panLeft.Cursor = Cursors.SizeNS;
                                                panLeft.Capture = true;
                                                DraggingLink = -1;
                                                DraggingLinkPrice = 0;
                                                ExtendedMoveOnCreate = true;
                                                Cursor.Position = panLeft.PointToScreen(LinksOnLeft[linkIndex].ArrowRect.Center());
                                            }
                                            else
                                            {
                                                DragRight = LinksOnRight[linkIndex];
                                                panRight.Cursor = Cursors.SizeNS;
                                                panRight.Capture = true;
                                                DraggingLink = 1;
                                                DraggingLinkPrice = 0;
                                                ExtendedMoveOnCreate = true;
                                                Cursor.Position = panRight.PointToScreen(LinksOnRight[linkIndex].ArrowRect.Center());
                                            }
                                        }
                                    }

                                    break;
                                }
                                // For limit-if-touched, Price2 is the absolute limit price, not an
                                // offset: a click at 100.50 with limit 100.25 gives Price2 =
                                // 100.25. When the limit equals the clicked price, Price2 is 0 and
                                // the single link is picked up for dragging.
                                case OrderType.LimitIfTouched:
                                {
                                    // order has a trigger price AND a limitPrice
                                    // draw the second line
                                    if (PlacingOrder.GetLeg(0).LimitPrice != rowPrice)
                                    {
                                        // place the second line seperately
                                        cap.Price2 = Convert.ToDouble(PlacingOrder.GetLeg(0).LimitPrice);
                                        CalcSideLines();
                                        Overlay.Refresh();
                                    }
                                    else
                                    {
                                        cap.Price2 = 0; // singular order, both stop and limit use the same line for drag/dropping
                                        CalcSideLines();
                                        Overlay.Refresh();
                                        panLeft.Refresh();
                                        panRight.Refresh();
                                        panLeft.Refresh();
                                        panRight.Refresh();

                                        // wait for the side links, then pick up the new cap's link so the user drags it
                                        while (!CalcSideLinesFinished) Thread.Sleep(10);
                                        var linkIndex = -1;
                                        var onLeft = true;
                                        if (NumLeft > 0) linkIndex = Array.FindIndex(LinksOnLeft, 0, NumLeft, a => a.CapID == cap.UniqueID);
                                        if (linkIndex == -1 && NumRight > 0)
                                        {
                                            linkIndex = Array.FindIndex(LinksOnRight, 0, NumRight, a => a.CapID == cap.UniqueID);
                                            onLeft = false;
                                        }
                                        if (linkIndex != -1)
                                        {
                                            DraggingLink = 0;
                                            if (onLeft)
                                            {
                                                DragLeft = LinksOnLeft[linkIndex];
                                                panLeft.Cursor = Cursors.SizeNS;
                                                panLeft.Capture = true;
                                                DraggingLink = -1;
                                                DraggingLinkPrice = 0;
                                                ExtendedMoveOnCreate = true;
                                                // Unlike the stop-limit path, only the cursor's X is
                                                // moved onto the arrow here; its Y stays where the
                                                // user clicked.
                                                Cursor.Position = new Point(panLeft.PointToScreen(LinksOnLeft[linkIndex].ArrowRect.Center()).X, Cursor.Position.Y);
                                            }
                                            else
                                            {
                                                DragRight = LinksOnRight[linkIndex];
                                                panRight.Cursor = Cursors.SizeNS;
                                                panRight.Capture = true;
                                                DraggingLink = 1;
                                                DraggingLinkPrice = 0;
                                                ExtendedMoveOnCreate = true;
                                                Cursor.Position = new Point(panRight.PointToScreen(LinksOnRight[linkIndex].ArrowRect.Center()).X, Cursor.Position.Y);
                                            }
                                        }
                                    }

                                    break;
                                }
                                default:
                                    // Other order types are not dragged after placement; they are
                                    // only submitted when auto-transmit is on and the capsule
                                    // reports it can transmit.
                                    if (TradeAutoTransmit && cap.CanTransmit)
                                        SubmitOrder(cap);
                                    break;
                            }
                        }                        
                    }

                    // A paste that was not transmitted is cleared here, and a mouse move at the
                    // current cursor position is replayed so the grid's hover state matches where
                    // the mouse now is.
                    if (JSONPasteTempSavedOrder != null)
                    {
                        // user said don't transmit, therefore, re-teleport the user's mouse back to
                        // the DOM control where the mouse should be
                        JSONPasteTempSavedOrder = null;
                        var pointIFC = Grid.PointToClient(Cursor.Position);
                        // OldMousePrice is zeroed before the replayed move so the move handler
                        // does not treat the cursor's price as already handled.
                        OldMousePrice = 0;
                        Grid_MouseMove(Grid, new MouseEventArgs(MouseButtons.None, 0, pointIFC.X, pointIFC.Y, 0));
                    }
                }
            }
        }
        catch (Exception err)
        {
            // Any exception from the click is logged at medium severity and not rethrown, so a
            // failed click does not reach the form's event loop.
            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, err, null);
        }
        finally
        {
            // Runs after every path, including the early returns, so the single-capsule-per-side
            // state used by modify-on-click is rechecked after each click under the capsule list
            // lock.
            lock (VTR.TradeCapsuleList)
            {
                CheckForExactlyOne();
            }
        }
    }
 
    #endregion DOM

    #region DOM Window Control Objects

    /// <summary>
    /// Hit-testable textbox to change cap qty
    /// </summary>
    MTNumericEdit numQty
    {
        // Built once on first access and added hidden to GridPanel; every later read still resets
        // MinValue for the current instrument and syncs the width when MinQtyWidth has changed.
        get
        {
            if (_numQty == null)
            {
                var nudPrice = new MTNumericEdit();
                nudPrice.BeginInit();
                nudPrice.ImagePadding = new Padding(0);
                nudPrice.Name = "numQTY";
                nudPrice.PostValidation.Validation = PostValidationTypeEnum.PostValidatingEvent;
                nudPrice.VisibleButtons = DropDownControlButtonFlags.UpDown;
                nudPrice.Padding = new Padding(2, 0, 0, 0);
                nudPrice.BorderStyle = BorderStyle.None;
                nudPrice.MinValue = 1;
                nudPrice.DelayInitialEdit = true;

                // Leaving the editor and pressing Enter or Escape are the ways an edit is
                // confirmed or dropped; see numQty_LostFocus and numQty_KeyPress.
                nudPrice.Leave += numQty_LostFocus;
                nudPrice.KeyPress += numQty_KeyPress;
                nudPrice.Font = TradeFontSmall;
                nudPrice.EndInit();
                nudPrice.Visible = false;
                GridPanel.Controls.Add(nudPrice);
                _numQty = nudPrice;
            }

            // Crypto quantities may be fractional down to 1E-9; other instruments need at least 1.
            // This overrides the MinValue set at creation on every access.
            _numQty.MinValue = (IsCryptoCurrency ? (decimal)0.000000001 : 1); // NumericUpDown does not accept Math.Pow values, must hardcode "1E-9"
            // The width is copied only when MinQtyWidth differs from the last value applied, so
            // the control is not resized on every read.
            if (OldMinQtyWidth != MinQtyWidth) // minqtywidth changed during the offscreen draw, must know instantly
            {
                OldMinQtyWidth = MinQtyWidth;
                _numQty.Width = MinQtyWidth;
            }
            return _numQty;
        }
    }

    void numQty_LostFocus(object sender, EventArgs e)
    {
        // The check is posted through UIPost, so it sees the active control after focus has
        // settled. If the editor is still active (as after a ribbon command), it stays open;
        // otherwise the typed quantity is applied as if Enter were pressed.
        UIPost(a =>
        {
            // lostfocus happens when ribbon commands are executed, which shouldn't close the numqty textbox
            if (numQty != null && numQty.Visible && ActiveControl == numQty)
                return; // true
            if (numQty != null && numQty.Visible)
            {
                // accept the change, like the enter key
                TradeCap_SetNumQty();
            }
        });
    }

    /// <summary>
    /// With AcceptChange true, a visible editor's value is applied before hiding; in every case the
    /// editor, its button and the tooltip are hidden and the capsule buttons rebuilt.
    /// </summary>
    void HideNumQty(bool AcceptChange = false)
    {
        if (AcceptChange)
        {
            if (numQty != null && numQty.Visible)
            {
                // so rapid escape followed by Alt+Tab-ToQuikStrike will not lose the change that was never confirmed
                TradeCap_SetNumQty();
            }
        }

        numQty.Hide();
        if (btQty != null) btQty.Hide();
        DOMTooltipHide();
        if (IsLoaded)
            RedrawDepth();
        UIPost(DoCapsuleButtons);
    }

    void numQty_KeyPress(object sender, KeyPressEventArgs e)
    {
        // Escape (27) sets the value to MaxValue and hides the editor without applying it; Enter
        // (13) applies the value and marks the key handled so the edit box does no further
        // processing of it.
        if (e.KeyChar == 27)
        {
            if (numQty != null && numQty.Visible)
            {
                numQty.Value = numQty.MaxValue;
                HideNumQty();
            }

            DOMTooltipHide();
        }
        else if (e.KeyChar == 13)
        {
            TradeCap_SetNumQty();
            e.Handled = true;
        }
    }

    /// <summary>
    /// permanently set a capsule's order qty
    /// </summary>
    /// <param name="EvenIfInvisible">TradeCapUpdateAll will call this before the numqty has become visible, need to bypass the check</param>
    void TradeCap_SetNumQty(bool EvenIfInvisible = false)
    {
        // The confirm time is recorded even when nothing is applied because the editor is hidden
        // and EvenIfInvisible is false.
        LastNumQtyConfirmPressed = DateTime.Now;
        if (numQty != null &&
            (EvenIfInvisible || numQty.Visible))
        {
            var capid = (int)numQty.Tag;
            TradeCapsule cap = null;
            lock (VTR.TradeCapsuleList)
            {
                cap = VTR.GetCapByID(capid);
            }
            if (cap == null)
            {
                HideNumQty();
            }
            else
            {
                // An unreadable entry yields decimal.MinValue. A value equal to MaxValue is also
                // turned into decimal.MinValue, which the modify call treats as the special
                // all-quantity case rather than a count.
                var newQty = numQty.GetValue(decimal.MinValue);
                if (newQty == numQty.MaxValue) newQty = decimal.MinValue; // will turn it into 'Close/All' or whatever
                // The two price arguments are passed as double.MinValue so this call changes only
                // the quantity.
                TradeCapModifyOrderQtyOrPrice((double)newQty, double.MinValue, double.MinValue, "", cap);
                HideNumQty();
            }
        }
    }

    #endregion

    /// <summary>
    /// min tick size for the last symbol data
    /// </summary>
    public double MinTickSize
    {
        get
        {
            return StreamerMinTickSize(lastSymData);
        }
    }

    /// <summary>
    /// Resolution order: a custom handler if one is set, then a nonzero value argument, then the
    /// symbol's own tick size, then 0.01 when symData is null. Example: with no handler, value 0
    /// and no symbol data, the result is 0.01.
    /// </summary>
    double StreamerMinTickSize(SymbolData symData, double value = 0)
    {
        // uses custom handler, if one is defined in the stretcher
        var handler = _streamMinTickSize;
        if (handler != null)
            return handler(symData, value).ToDouble();
            
        if (value != 0)
            return value;

        return symData?.MinTickSize.ToDouble() ?? 0.01;

    }


    #region TradeWindowBase abstract classes

    public override bool AllowPrint => true;
    
    /// <summary>
    /// Adds shortcut text to the ribbon tooltips, sets or clears the DOM button tooltips, and moves
    /// the trade-defaults and configure groups to the end of the trading tab.
    /// </summary>
    public override void SetMenuActionToolTips()
    {
        base.SetMenuActionToolTips();
        ribCmbSource.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ChangeSource, ribCmbSource.ToolTip);
        ribToggleStart.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_ToggleStreamer, ribToggleStart.ToolTip);
        ribBtFontGrow.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_IncFontSize, ribBtFontGrow.ToolTip);
        ribBtFontShrink.ToolTip = MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_DecFontSize, ribBtFontShrink.ToolTip);

        // With hover tooltips turned off, the button tooltips are set to null so nothing pops up
        // over the grid.
        if (MTSettings.TRADE_ShowHoverTooltips)
        {
            WindowToolTip.SetToolTip(btCenter, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.DOM_Recenter, WindowToolTip.GetToolTip(btCenter)));
            WindowToolTip.SetToolTip(btCancelBuy, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_CancelAllBuys, WindowToolTip.GetToolTip(btCancelBuy)));
            WindowToolTip.SetToolTip(btCancelSell, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_CancelAllSells, WindowToolTip.GetToolTip(btCancelSell)));
            WindowToolTip.SetToolTip(btCancelAll, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_CancelAll, WindowToolTip.GetToolTip(btCancelAll)));
            WindowToolTip.SetToolTip(btFlatten, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_Flatten, WindowToolTip.GetToolTip(btFlatten)));
            WindowToolTip.SetToolTip(btReverse, MTShortcuts.GetRibbonToolTip(MTShortcuts.Action.Many_Reverse, WindowToolTip.GetToolTip(btReverse)));
        }
        else
        {
            WindowToolTip.SetToolTip(btCenter, null);
            WindowToolTip.SetToolTip(btCancelBuy, null);
            WindowToolTip.SetToolTip(btCancelSell, null);
            WindowToolTip.SetToolTip(btCancelAll, null);
            WindowToolTip.SetToolTip(btFlatten, null);
            WindowToolTip.SetToolTip(btReverse, null);
        }

        ribBtTradeTicket.Text = MTTranslate.Main.GetMiscString("TRADETICKET", "Trade Ticket");

        
        ribCmbAccount.Label = MTTranslate.Main.GetMiscString("ACCT", "Acct");
        
        // Fixed widths for the account combo's text area and label.
        ribCmbAccount.TextAreaWidth = 125;
        ribCmbAccount.LabelWidth = 21;

        // The quick access toolbar item names are saved and QAT updates paused, so moving ribbon
        // groups cannot change the toolbar; the finally block restores both even if a group move
        // throws.
        var qatsav = Ribbon.QatItemNames; // config manager will mess this up easily, save it
        PauseQATUpdates(true);
        try
        {

            ribTabOrder.Groups.Remove(ribGroupTradeDefaults); // just in case
            ribTabTrading.Groups.Remove(ribGroupTradeDefaults);
            ribTabTrading.Groups.Remove(ribGroupTradeCONFIGURE);
            // Re-adding both groups in this order places trade defaults second to last and
            // configure last on the trading tab; the order tab is then hidden.
            ribTabTrading.Groups.Add(ribGroupTradeDefaults);
            ribTabTrading.Groups.Add(ribGroupTradeCONFIGURE); // must be moved to the end
            ribTabOrder.Visible = false;
        }
        finally
        {
            Ribbon.QatItemNames = qatsav;
            PauseQATUpdates(false);
        }
    }
    #endregion


    #region Constructors

        /// <summary>
        /// Chains to the constructor that takes one argument, passing null.
        /// </summary>
        public DOMWindow() : this(null) { }

        #endregion
}

/*
 * Handles the depth-of-market window's control events: finishing a drag of an order's price
 * marker, toggling display options, stepping the price increment, and keeping the trade quantity
 * in step across its controls. The quantity moves in a loop: ribTradeQty feeds qtyPanel, and
 * qtyPanel feeds TheQty and then ribTradeQty again. A SameDouble check against the ribbon value
 * stops that loop from repeating. Balance-panel clicks work out a new quantity from the clicked
 * amount and write it into ribTradeQty, which drives the same loop. Most display toggles finish by
 * redrawing the depth grid, resizing its columns or refreshing the overlay.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using C1.Win.C1FlexGrid;
using C1.Win.C1Ribbon;

namespace PRIRONOR
{
  //===============================================================
  public partial class DOMWindow : TradeWindowBase, IMessageFilter, ISharableObject
  {
    /// <summary>
    /// A nonzero DraggingLink means a price marker is being dragged; -1 selects the left marker and
    /// any other value selects the right one. The work is done while holding a lock on
    /// VTR.TradeCapsuleList, so the capsule can't change while its price is updated.
    /// </summary>
    private void panLeft_MouseUp(object sender, MouseEventArgs e)
    {
      if(DraggingLink != 0)
      {
        lock (VTR.TradeCapsuleList)
        {
          // Decimal from the marker is cast to double for every price comparison and assignment
          // below.
          decimal out_P = (DraggingLink == -1) ? (decimal)DragLeft.To : (decimal)DragRight.To;
          int out_N = (DraggingLink == -1) ? DragLeft.CapID : DragRight.CapID;
          TradeCapsule OrderCap = VTR.GetCapByID(out_N);
          if (OrderCap != null)
          {
            // Client-only capsules only get their local price changed. A trailing stop stores an
            // offset from the position price instead: a drop at 101.5 with a position price of 100
            // sets Price2 to 1.5.
            if (OrderCap.IsClientOnly)
            {
              if (OrderCap.OrderType == Trading.OrderType.TStop)
              {
                OrderCap.Price2 = (double)out_P - OrderCap.PositionPrice;
              }
              else
                OrderCap.Price2 = (double)out_P;
              //Reposition grid if order was dropped out of visible range
              if ((double)out_P > PriceAtTop || (double)out_P < PriceAtBot)
                CenterPrices((double)out_P);

              // Auto-submit happens only when ExtendedMoveOnCreate is set. The flag is cleared
              // after every client-only drop, so later drags of the same order do not submit it
              // again.
              if (TradeAutoTransmit && OrderCap?.CanTransmit == true && ExtendedMoveOnCreate)
                SubmitOrder(OrderCap);
              ExtendedMoveOnCreate = false;
            }
            else
            {
              //Update the Order with the new price
              TradeCapModifyOrderQtyOrPrice(double.MinValue, double.MinValue, (double)out_P, "", OrderCap);
              //Reposition grid if order was dropped out of visible range
              if ((double)out_P > PriceAtTop || (double)out_P < PriceAtBot)
                CenterPrices((double)out_P);
            }
          }
        }
        // Drag state is reset and both panels release the mouse, even when no capsule matched the
        // id. The window then redraws and posts the button and side-line recalculations to the UI.
        DraggingLink = 0;
        panLeft.Cursor = Cursors.Default;
        panLeft.Capture = false;
        panRight.Cursor = Cursors.Default;
        panRight.Capture = false;
        RedrawDepth(null);
        UIPost(DoCapsuleButtons, null, MTErrorObj.Actions.None);
        UIPost(CalcSideLines, null, MTErrorObj.Actions.None);
      }
    }

    private void AboveGrid_MouseClick(object sender, MouseEventArgs e)
    {
      HideNumQty(true);
    }

    private void BelowGrid_MouseClick(object sender, MouseEventArgs e)
    {
      HideNumQty(true);
    }

    private void labWhich_MouseDown(object sender, MouseEventArgs e)
    {
      // Saves the label's colors so MouseUp can restore them after the pressed look.
      labWhichInitBackColor = labWhich.BackColor;
      labWhichInitForeColor = labWhich.ForeColor;
      labWhich.BackColor = Color.White;
      labWhich.ForeColor = Color.Black;
      labWhich.Capture = true;  //Makes it show the up/down values after mouseup
    }

    private void labWhich_MouseUp(object sender, MouseEventArgs e)
    {
      labWhich.BackColor = labWhichInitBackColor;
      labWhich.ForeColor = labWhichInitForeColor;
      labWhich.Capture = false;
      // Steps to the next kind of value to show and repaints the profit-and-loss label with it.
      ValueShown = ValueShown.Next();
      ShowPandL(null);
    }

    private void btFlatten_Click(object sender, EventArgs e)
    {
      TRADE_FlattenReverse(TradeCommandType.Flatten);
    }

    private void btReverse_Click(object sender, EventArgs e)
    {
      TRADE_FlattenReverse(TradeCommandType.Reverse);
    }

    private void btSell_Paint(object sender, PaintEventArgs e)
    {
      // Paints the button by hand. The fill uses the clip rectangle shrunk by one pixel, and the
      // text is centred in it: with a width of 80 and a text width of 30, the text starts 25
      // pixels in from the left.
      MTC1Button bt = sender as MTC1Button;
      //button text color is read only
      using (SolidBrush BackBrush = new SolidBrush(bt.BackColor))
      {
        using (SolidBrush ForeBrush = new SolidBrush(bt.ForeColor))
        {
          SizeF TextSize = bt.Text.Measure(bt.Font);
          Rectangle ClipRect = e.ClipRectangle;
          ClipRect.Inflate(-1, -1);
          e.Graphics.FillRectangle(BackBrush, ClipRect);
          e.Graphics.DrawString(bt.Text, bt.Font, ForeBrush, ClipRect.Left + (ClipRect.Width - TextSize.Width) / 2,
                                                             ClipRect.Top + (ClipRect.Height - TextSize.Height) / 2);
        }
      }
    }
    
    private void ribTradeQty_ValueChanged(object sender, EventArgs e)
    {
      // Copies the ribbon quantity into the panel. The panel's ValueChanged handler writes back,
      // and its SameDouble check ends the exchange.
      qtyPanel.CurrentValue = (double)ribTradeQty.GetValue(0);
    }

    private void ribNumPriceInc_ValueChanged(object sender, EventArgs e)
    {
      // Changes made while this flag is set are ignored entirely.
      if (ignoreRibPriceIncChange) return;

      // With custom increments turned off, the value is snapped down to a whole number of ticks,
      // with one tick as the minimum. With a tick of 0.25, 0.6 gives (int)2.4 = 2, which is 0.5;
      // 0.1 gives 0, which is raised to 0.25. A zero tick skips the snap.
      if (!AllowDOMCustPriceInc)
      {
        decimal DomInc = (decimal)MinTickSize.ToDouble(MidpointRounding.ToEven, 10);
        if (DomInc != 0M)
        {
          decimal val = ribNumPriceInc.Value;
          val = (int)(val / DomInc) * DomInc;
          val = Math.Max(val, DomInc);
          ribNumPriceInc.Value = val;
        }
      }

      // The increment is stored per symbol in the settings. The depth data is rebuilt only once
      // the window has loaded.
      PriceInc = ribNumPriceInc.Value;
      MTSettings.DOMSymbolPriceInc.AddIfNotExistsElseUpdate(StrSymbol, PriceInc);
      PriceFormat = "-";

      if (IsLoaded)
      {
        GetDepthData();
        RedrawDepth(null);
      }
    }

    private void ribNumPriceInc_UpDownClick(object sender, MTRibNumericEdit.UpDownClickArgs args)
    {
      const int _Down = -1;
      const int _Up = 1;

      // Marks the click as handled because the new value is set here. An empty current value
      // resets the increment to 0.01.
      args.Handled = true;
      decimal? curVal;
      if (args.CurrentValue == null)
        ribNumPriceInc.Value = .01M;
      else switch (args.Delta)
          {
            // Down with fixed ticks takes away one tick but never goes below one tick. Down with
            // custom increments moves to the next ladder value strictly below the current one: 0.3
            // becomes 0.25 and 0.25 becomes 0.10. Below the ladder, the value is divided by ten
            // with a floor of 0.000001.
            case _Down:
              {
                curVal = args.CurrentValue;
                if (!AllowDOMCustPriceInc)
                {
                  decimal dec = (decimal)MinTickSize.ToDouble(MidpointRounding.ToEven, 10);
                  ribNumPriceInc.Value = Math.Max(dec, ribNumPriceInc.Value - dec);
                }
                else if (curVal > 0.5M)
                      ribNumPriceInc.Value = .5M;
                    else if (curVal > 0.25M)
                      ribNumPriceInc.Value = .25M;
                    else if (curVal > 0.10M)
                      ribNumPriceInc.Value = .10M;
                    else if (curVal > 0.05M)
                      ribNumPriceInc.Value = .05M;
                    else if (curVal > 0.03M)
                      ribNumPriceInc.Value = .03M;
                    else if (curVal > 0.02M)
                      ribNumPriceInc.Value = .02M;
                    else if (curVal > 0.01M)
                      ribNumPriceInc.Value = .01M;
                    else if (curVal > 0.005M)
                      ribNumPriceInc.Value = .005M;
                    else if (curVal > 0.001M)
                      ribNumPriceInc.Value = .001M;
                    else if (curVal > 0.0005M)
                      ribNumPriceInc.Value = .0005M;
                    else if (curVal > 0.0001M)
                      ribNumPriceInc.Value = .0001M;
                    else if (curVal > 0.00005M)
                      ribNumPriceInc.Value = .00005M;
                    else if (curVal > 0.00001M)
                      ribNumPriceInc.Value = .00001M;
                    else if (curVal > 0.000005M)
                      ribNumPriceInc.Value = .000005M;
                    else if (curVal > 0.000001M)
                      ribNumPriceInc.Value = .000001M;
                    else if (curVal > 0.0000005M)
                      ribNumPriceInc.Value = .0000005M;
                    else if (curVal > 0.0000001M)
                      ribNumPriceInc.Value = .0000001M;
                    else if (curVal > 0.00000005M)
                      ribNumPriceInc.Value = .00000005M;
                    else if (curVal > 0.00000001M)
                      ribNumPriceInc.Value = .00000001M;
                    else if (curVal > 0.000000005M)
                      ribNumPriceInc.Value = .000000005M;
                    else if (IsCryptoCurrency)
                    {
                      if (curVal > 0.000001M)
                        ribNumPriceInc.Value = .000001M;
                      else if (curVal > 0.0000005M)
                        ribNumPriceInc.Value = .0000005M;
                      else if (curVal > 0.0000001M)
                        ribNumPriceInc.Value = .0000001M;
                      else if (curVal > 0.00000005M)
                        ribNumPriceInc.Value = .00000005M;
                      else if (curVal > 0.00000001M)
                        ribNumPriceInc.Value = .00000001M;
                      else if (curVal > 0.000000005M)
                        ribNumPriceInc.Value = .000000005M;
                      else if (curVal > 0.000000001M)
                        ribNumPriceInc.Value = .000000001M;
                      else
                        ribNumPriceInc.Value = Math.Max(curVal.Value / 10, .000001M);
                    }
                    else
                     ribNumPriceInc.Value = Math.Max(curVal.Value / 10, .000001M);
                break;
              }
            // Up with fixed ticks adds one tick, unless the tick size is zero.
            case _Up:
              {
                if (!AllowDOMCustPriceInc)
                {
                  decimal dec = (decimal)MinTickSize.ToDouble(MidpointRounding.ToEven, 10);
                  if (dec != 0M)
                  {
                    ribNumPriceInc.Value = ribNumPriceInc.Value + dec;
                  }
                }
                else
                {
                  // Custom increments stop at 1. Otherwise the value moves to the next ladder
                  // value above the current one: 0.25 becomes 0.5 and 0.3 also becomes 0.5. Below
                  // the smallest step, it is multiplied by ten, capped at 1.
                  curVal = args.CurrentValue;
                  if (curVal >= 1M)
                    break;
                  if (curVal >= 0.5M)
                    ribNumPriceInc.Value = 1M;
                  else if (curVal >= 0.25M)
                    ribNumPriceInc.Value = .5M;
                  else if (curVal >= 0.10M)
                    ribNumPriceInc.Value = .25M;
                  else if (curVal >= 0.05M)
                    ribNumPriceInc.Value = .10M;
                  else if (curVal >= 0.03M)
                    ribNumPriceInc.Value = .05M;
                  else if (curVal >= 0.02M)
                    ribNumPriceInc.Value = .03M;
                  else if (curVal >= 0.01M)
                    ribNumPriceInc.Value = .02M;
                  else if (curVal >= 0.005M)
                    ribNumPriceInc.Value = .01M;
                  else if (curVal >= 0.001M)
                    ribNumPriceInc.Value = .005M;
                  else if (curVal >= 0.0005M)
                    ribNumPriceInc.Value = .001M;
                  else if (curVal >= 0.0001M)
                    ribNumPriceInc.Value = .0005M;
                  else if (curVal >= 0.00005M)
                    ribNumPriceInc.Value = .0001M;
                  else if (curVal >= 0.00001M)
                    ribNumPriceInc.Value = .00005M;
                  else if (curVal >= 0.000005M)
                    ribNumPriceInc.Value = .00001M;
                  else if (curVal >= 0.000001M)
                    ribNumPriceInc.Value = .000005M;
                  else if (curVal >= 0.0000005M)
                    ribNumPriceInc.Value = .000001M;
                  else if (curVal >= 0.0000001M)
                    ribNumPriceInc.Value = .0000005M;
                  else if (curVal >= 0.00000005M)
                    ribNumPriceInc.Value = .0000001M;
                  else if (curVal >= 0.00000001M)
                    ribNumPriceInc.Value = .00000005M;
                  else if (curVal >= 0.000000005M)
                    ribNumPriceInc.Value = .00000001M;
                  else
                    ribNumPriceInc.Value = Math.Min(curVal.Value * 10, 1);
                }
                break;
              }
          }
    }

    private void qtyPanel_ValueChanged(object sender, EventArgs e)
    {
      // The panel value becomes TheQty, cut to whole units unless fractions are allowed for
      // crypto. If it already equals the ribbon value, the ribbon is not written, which ends the
      // two-way update.
      TheQty = qtyPanel.CurrentValue;
      var canTradeFractions = IsCryptoCurrency || IsCryptoSite;
      if (!canTradeFractions)
        TheQty = TheQty.MTTruncate(0);
      if (TheQty.SameDouble((double)ribTradeQty.GetValue(0)))
        return;
      // The range check comes first because casting a double outside decimal's range to decimal
      // throws an OverflowException.
      if (TheQty < (double)decimal.MaxValue && TheQty > (double)decimal.MinValue)
        ribTradeQty.Value = (decimal)TheQty;
    }

    private void BalancesPanel_CurrencyClick(object sender, BalalncePanelClickedEventArgs e)
    {
      /*
        clicked the amount in the currency details popup, like 1.5 BTC
      */
      try
      {
        if (MTLogging.Level(10))
          Trace.WriteLine($"DOMWindow.balancesPanel_CurrencyClick - Currency={e.Currency}, QTY={e.Quantity} on {SafeText}");

        // Clicked share of the amount: a quantity of 2 at 50 percent gives 1. A base-currency
        // amount is used as it is; any other amount is divided by the larger of last and ask, so 1
        // at a rate of 20000 gives 0.00005.
        double Amount = e.Quantity;
        double CurrQTY = Amount * e.Percent / 100;
        double EquivQTY = 0;

        if (e.Currency == balancesPanel.BaseCurrency)
          EquivQTY = CurrQTY;
        else if (lastSymData != null)
        {
          double rate = Math.Max(lastSymData.Last, lastSymData.Ask);
          if (rate > 0)
            EquivQTY = CurrQTY / rate;

          if (Account != null)
          {
            PRIRONOR.Streamer.Streamer streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account) as PRIRONOR.Streamer.Streamer;
            if (streamer != null)
            {
              Order order = new Order();
              //Order Level SpInstructions doesn't work in QB, need to use Leg level even in single leg orders
              TradeLeg lg0 = order.AddLeg();
              lg0.SpInstructions = GetRibTradeSpInst(false);

              string rt = GetRibTradeRoute();
              if (!string.IsNullOrWhiteSpace(rt))
                lg0.Routing = rt;

              // The quantity is capped by the streamer's maximum for this amount and rate.
              EquivQTY = Math.Min(EquivQTY, streamer.TradeGetMaxQTY(Amount, null, rate));
            }
          }
        }

        // Zero results, or results within 1e-8 of the current quantity, are ignored. Others are
        // cut to 8 decimal places, and then to whole units when fractions aren't allowed.
        if (EquivQTY == 0 || Math.Abs(TheQty - EquivQTY) < 0.00000001)
          return;
        TheQty = EquivQTY.MTTruncate(8);

        var canTradeFractions = IsCryptoCurrency || IsCryptoSite;
        if (!canTradeFractions)
          TheQty = TheQty.MTTruncate(0);

        if (TheQty.SameDouble((double)ribTradeQty.GetValue(0)))
          return;
        ribTradeQty.Value = (decimal)TheQty;
      }
      catch (Exception ex)
      {
        // Any failure is recorded as a high-severity error instead of being thrown out of the
        // click handler.
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
      }
    }

    private void BalancesPanel_BalanceClick(object sender, BalalncePanelClickedEventArgs e)
    {
      try
      {
        if (MTLogging.Level(10))
          Trace.WriteLine($"DOMWindow.BalancesPanel_BalanceClick - Key={e.Key}, Value={e.Value} on {SafeText}");

        // Negative balances are ignored. A quantity is computed only when a last price above zero
        // is known.
        if (e.Value < 0)
          return;

        double TotalCash = e.Value;
        double rate = 0;
        if (lastSymData != null)
        {
          if (lastSymData.Last > 0)
          {
            rate = lastSymData.Last;
            // Cash is divided by price and then by the cost multiplier: 10000 cash, a last price
            // of 50 and a multiplier of 100 give 2. The result is then cut to whole units.
            double NewQTY = TotalCash / rate / lastSymData.CostMultiplier;
            if (NewQTY == 0 || Math.Abs(TheQty - NewQTY) <= 0.0)
              return;
            TheQty = NewQTY.MTTruncate(0);
            if (TheQty.SameDouble((double)ribTradeQty.GetValue(0)))
              return;
            ribTradeQty.Value = (decimal)TheQty;
          }
        }
      }
      catch (Exception ex)
      {
        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.None, null, null, ex);
      }
    }

    private void ribBtQtyHalf_Click(object sender, EventArgs e)
    {
      HalfTheQty();
    }
    //-------------------------------------------------------------
    private void ribCBShowVolume_Click(object sender, EventArgs e)
    {
      // The checked state becomes the volume column's hidden flag, and the columns are resized to
      // fit.
      HideVolumeCol = !ribCBShowVolume.Checked;
      if (HideVolumeCol)
        ribCBShowVolume.Checked = false;
      ResizeAllGridColumns(null);
    }
    //-------------------------------------------------------------
    private void Grid_CellChanged(object sender, RowColEventArgs e)
    {
      // Any grid cell change repaints the overlay drawn on top of the grid.
      Overlay?.Refresh();
    }
    //-------------------------------------------------------------
    private void Grid_MouseLeave(object sender, EventArgs e)
    {
      // Clears the order being placed when the mouse leaves, so the overlay stops showing it.
      PlacingOrder = null;
      Overlay?.Invalidate();
    }
    //-------------------------------------------------------------
    private void ribCBCursorPL_Click(object sender, EventArgs e)
    {
      MTSettings.DOM_ShowCursorPL = ribCBCursorPL.Checked;
    }
    //-------------------------------------------------------------
    private void ribCBColumnPL_Click(object sender, EventArgs e)
    {
      // Toggling the P&L column redraws the depth, resizes the columns, refreshes the overlay and
      // recomputes the bid/ask totals.
      ShowColumnPL = ribCBColumnPL.Checked;
      RedrawDepth(null);
      ResizeAllGridColumns(null);
      Overlay.Refresh();
      DoBidAskTotals(null);
    }
    //-------------------------------------------------------------
    private void ribTradeQty_TextChanged(object sender, EventArgs e)
    {
      // Stores the quantity in the layout, but only when the layout is a DOM layout.
      var qty = ribTradeQty.GetValue(0);

      var ld = _layoutParams as MTLayoutDOM;
      if (ld != null)
        ld.TradeQuantity = qty;
    }

    private void DOMWindow_KeyDown(object sender, KeyEventArgs e)
    {
      // A key press while the cursor is over the grid replays a mouse move at the cursor's current
      // position, with the current buttons and the remembered price reset to -1.
      Point pt = Cursor.Position;
      pt = Grid.PointToClient(pt);
      if (Grid.ClientRectangle.Contains(pt))
      {
        OldMousePrice = -1M;
        Grid_MouseMove(Grid, new MouseEventArgs(MouseButtons, 0, pt.X, pt.Y, 0));
      }
    }

    private void DOMWindow_KeyUp(object sender, KeyEventArgs e)
    {
      // Same replay as KeyDown, so releasing a key updates the grid in the same way.
      Point pt = Cursor.Position;
      pt = Grid.PointToClient(pt);
      if (Grid.ClientRectangle.Contains(pt))
      {
        OldMousePrice = -1M;
        Grid_MouseMove(Grid, new MouseEventArgs(MouseButtons, 0, pt.X, pt.Y, 0));
      }
    }

    private void ribBtHotkeys_Click(object sender, EventArgs e)
    {
      // Only the hotkeys panel is shown if the settings window is closed or is open without its
      // menu.
      SettingsWindow.ShowOnlyThePanel = !MTSettings.IsSettingsWindowOpen || MTSettings.IsSettingsWindowOpenWithNoMenu;
      MTSettings.ShowSettingsWindow(typeof(SettingsTradingHotkeys));
    }

  }
}

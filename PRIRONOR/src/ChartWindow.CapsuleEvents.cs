/*
 * Manages the trade and position "capsules" drawn on the chart. A double-click on a capsule opens
 * the inline numeric editors numQty and numQty2 over its quantity or price. A hit-test maps a
 * mouse point to a capsule and the area inside it. Transaction and position change events are
 * filtered by symbol and funnel into TradePopulateAccountData, which waits until the chart is
 * ready and then restarts one shared delayed action. TradeCapAdjustScaleMinMax widens the axis
 * Min/Max so capsule pills fit inside the plot and do not sit under the legend.
 * VTR.TradeCapsuleList and VTR.PosCapsuleList are shared by these paths, and the hit-test and
 * scaling read them under locks.
 */
using C1.Win.C1Input;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Steema.TeeChart;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace PRIRONOR {
  public partial class ChartWindow {
    #region Other Event Handlers

    /// <summary>
    /// The public CapsuleDoubleClick event is raised first, so a subscriber that sets Handled stops
    /// the built-in editing. A null capsule is only marked handled. Returning early without setting
    /// Handled leaves the click unhandled when the user may not edit that value.
    /// </summary>
    protected void OnTradeCapsuleDoubleClick(CapsuleClickArgs e) {
      CapsuleDoubleClick?.Invoke(this, e);

      if (e.Handled)
        return;

      if (e.TCapsule == null) {
        e.Handled = true;
      } else {
        // Client-only capsules skip every AllowEdit permission check below.
        bool suppresscheck = e.TCapsule.IsClientOnly;

        switch (e.ClickArea) {
        case TradeCapsuleArea.QTY:
        case TradeCapsuleArea.OrderType:
          // Clicks on both the quantity area and the order-type area open the quantity editor.
          if (!suppresscheck && !AllowEdit_QTY)
            return;
          e.Handled = true;
          // Tag records which value the shared editor currently holds: 1 here for quantity, 2 in
          // the price branch.
          numQty.Tag = 1;
          numQty.DataType = typeof(decimal);
          numQty.FormatType = FormatTypeEnum.CustomFormat;
          numQty.CustomFormat = "#,###,###,##0.########";
          // Crypto symbols accept fractional quantities down to 0.000000001. Other symbols need at
          // least 1.
          numQty.MinValue = IsCryptoCurrency ? new decimal(0.000000001) : decimal.One;
          numQty.MaxValue = new decimal(99999999);
          // ChangeType makes the boxed value match the decimal DataType set just above.
          numQty.Value = Convert.ChangeType(e.TCapsule.Qty, numQty.DataType);
          numQty.SetCustomIncrements(Account.TA_QTY_Spins);
          // The editor is 40 pixels wider than the quantity rectangle and vertically centred on
          // it. For example, RQty.Top 100 and Height 20 with an editor 24 high gives Top = 100 +
          // 10 - 12 = 98.
          numQty.Width = e.TCapsule.RQty.Width + 40;
          // Remembers which order the open editor belongs to.
          numQtyOrderID = e.TCapsule.OrderID;
          numQty.Top = e.TCapsule.RQty.Top + (e.TCapsule.RQty.Height / 2) - (numQty.Height / 2);
          numQty.Left = e.TCapsule.RQty.Left;
          numQty.Visible = true;
          // Any drag in progress is cancelled before the overlay is repainted and the editor takes
          // focus.
          Dragging = ChartDragItemType.None;
          Charts.RefreshOverlays();
          numQty.Focus();
          if (MTLogging.Level(10))
            Trace.WriteLine(string.Format($"OnTradeCapsuleDoubleClick e.ClickArea={e.ClickArea} showing numQty for QTY"), "~INF~");
          break;
        case TradeCapsuleArea.Price:
          // Both stop order types need the stop-price and the stop-limit-price permissions. Limit
          // orders are checked separately, and other order types have no permission check here.
          if (e.TCapsule.OrderType == PRIRONOR.Trading.OrderType.StopMarket || e.TCapsule.OrderType == PRIRONOR.Trading.OrderType.StopLimit) {
            if (!suppresscheck && !AllowEdit_StopPrice)
              return;
            if (!suppresscheck && !AllowEdit_StopLimitPrice)
              return;
          }
          if (e.TCapsule.OrderType == PRIRONOR.Trading.OrderType.Limit) {
            if (!suppresscheck && !AllowEdit_LimitPrice)
              return;
          }
          e.Handled = true;

          double showprice1;
          double showprice2;
          switch (e.TCapsule.OrderType) {
            case PRIRONOR.Trading.OrderType.Bracket:
              // For brackets the first editor always shows the lower price and the second the
              // higher, whatever their stored order. For example, Price 105 and Price2 95 give 95
              // then 105.
              showprice1 = Math.Min(e.TCapsule.Price, e.TCapsule.Price2);
              showprice2 = Math.Max(e.TCapsule.Price, e.TCapsule.Price2);
              break;
            default:
              showprice1 = e.TCapsule.Price;
              showprice2 = e.TCapsule.Price2;
              break;
          }


          // Price mode uses double values shown with two to six decimals.
          numQty.Tag = 2;
          numQty.DataType = typeof(double);
          numQty.FormatType = FormatTypeEnum.CustomFormat;
          numQty.CustomFormat = "#,###,###,##0.00####";
          numQty.MaxValue = new decimal(99999999);
          numQty.MinValue = decimal.Zero;
          numQty.Value = Convert.ChangeType(showprice1, numQty.DataType);
          // MinSpinIncrement is reset to zero first, and the TStop case leaves it at zero.
          numQty.MinSpinIncrement = decimal.Zero;
          decimal customPriceIncrement;
          switch (e.TCapsule.OrderType) {
            case PRIRONOR.Trading.OrderType.MarketIfTouched:
            case PRIRONOR.Trading.OrderType.LimitIfTouched:
            case PRIRONOR.Trading.OrderType.TStopLimit:
              {
                // If-touched orders and trailing stop-limit orders step by an increment derived
                // from the last traded price, never below the placing tick size.
                customPriceIncrement = GetCustomPriceIncrement(ChartData.Symbol.Last);
                numQty.MinSpinIncrement = (decimal)PlacingOrderTickSize;
                numQty.SetCustomIncrement(customPriceIncrement);
                break;
              }
            case PRIRONOR.Trading.OrderType.TStop:
              // Trailing stops step by the trailing-percent increment from the trade ticket
              // settings.
              numQty.SetCustomIncrement(CurrentTradeTicketSettings.TrailingParamPercentInc);
              break;
            case PRIRONOR.Trading.OrderType.TStopPT:
              // This order type steps in whole units of 1.
              numQty.MinSpinIncrement = decimal.One;
              numQty.SetCustomIncrement(decimal.One);
              break;
            default:
              // All other order types step by the tick size and the account's price spin list.
              numQty.MinSpinIncrement = (decimal)PlacingOrderTickSize;
              numQty.SetCustomIncrements(Account.TA_PRICE_Spins);
              break;
          }
          // The width comes from RQty, not RPrice, so the price editors match the quantity
          // editor's width.
          numQty.Width = e.TCapsule.RQty.Width + 40;
          numQtyOrderID = e.TCapsule.OrderID;
          numQty.Top = e.TCapsule.RPrice.Top + (e.TCapsule.RPrice.Height / 2) - (numQty.Height / 2);
          numQty.Left = e.TCapsule.RPrice.Left;
          numQty.Visible = true;
          if (MTLogging.Level(10))
            Trace.WriteLine(string.Format($"OnTradeCapsuleDoubleClick e.ClickArea={e.ClickArea} showing numQty for showPrice1"), "~INF~");
          Dragging = ChartDragItemType.None;
          // Only StopLimit and Bracket orders get a second editor. It sits on the same row,
          // directly to the right of the first (Left = numQty.Left + numQty.Width), and uses the
          // same range and increments as the default price case.
          switch (e.TCapsule.OrderType) {
            case PRIRONOR.Trading.OrderType.StopLimit:
            case PRIRONOR.Trading.OrderType.Bracket:
              numQty2.Tag = 2;
              numQty2.DataType = typeof(double);
              numQty2.FormatType = FormatTypeEnum.CustomFormat;
              numQty2.CustomFormat = "#,###,###,##0.00####";
              numQty2.MaxValue = new decimal(99999999);
              numQty2.MinValue = decimal.Zero;
              // This value is assigned without ChangeType, unlike the first editor.
              numQty2.Value = showprice2;
              numQty2.MinSpinIncrement = (decimal)PlacingOrderTickSize;
              numQty2.SetCustomIncrements(Account.TA_PRICE_Spins);
              numQty2.Width = numQty.Width;
              numQty2.Top = e.TCapsule.RPrice.Top + (e.TCapsule.RPrice.Height / 2) - (numQty.Height / 2);
              numQty2.Left = numQty.Left + numQty.Width;
              numQty2.Visible = true;
              if (MTLogging.Level(10))
                Trace.WriteLine(string.Format($"OnTradeCapsuleDoubleClick e.ClickArea={e.ClickArea} showing numQty for showPrice2"), "~INF~");
              break;
          }

          // The overlay is repainted once both editors are placed, and focus goes to the first
          // editor.
          Charts.RefreshOverlays();
          numQty.Focus();
          break;
        }
      }
    }
    #endregion Other Event Handlers

    #region Charting Events
    /// <summary>
    /// Finds the capsule under the point and returns true as soon as it finds one, scanning each
    /// list from its end. The bring-to-front methods append to the end, so the front-most capsule
    /// wins. Area tests run in a fixed order: Info, then QTY, Price, Filled and OrderType. A point
    /// inside the pill but in none of these areas gives Other. If nothing is found, the method
    /// returns false with capsule null and area None.
    /// </summary>
    protected bool CapsuleGetClickedArea(Point location, out ChartTradingCapsule capsule, out TradeCapsuleArea clickArea) {
      capsule = null;
      clickArea = TradeCapsuleArea.None;

      lock (VTR.TradeCapsuleList) {
        bool pillcheck = false;
        for (int i = VTR.TradeCapsuleList.Count - 1; i >= 0; i--) {
          TradeCapsuleArea thisarea = TradeCapsuleArea.None;

          TradeCapsule thiscapsule = VTR.TradeCapsuleList[i];
          // pillcheck is declared outside the loop, so once set it stays true for the rest of this
          // scan.
          if (thiscapsule.RPill.Contains(location)) pillcheck = true;
          if (thiscapsule.RInfo.Contains(location)) {
            thisarea = TradeCapsuleArea.Info;
          }
          else {
            // Old copies only respond to the Info area
            if (thiscapsule.IsOldCopy) continue;
            // The quantity area is tested before price, so where the two rectangles overlap the
            // click counts as QTY.
            if (thiscapsule.RQty.Contains(location)) {
              thisarea = TradeCapsuleArea.QTY;
            }
            else if (thiscapsule.RPrice.Width > 1 && thiscapsule.RPrice.Contains(location)) {
              thisarea = TradeCapsuleArea.Price;
            }
            else if (thiscapsule.RPrice.Width == 1 && thiscapsule.ROrderType.Contains(location)) {
              thisarea = TradeCapsuleArea.Price;
            }
            else if (thiscapsule.RFilled.Contains(location)) {
              thisarea = TradeCapsuleArea.Filled;
            }
            else if (thiscapsule.ROrderType.Contains(location)) {
              thisarea = TradeCapsuleArea.OrderType;
            }
          }
          if (thisarea != TradeCapsuleArea.None || pillcheck) {
            if (thisarea == TradeCapsuleArea.None) thisarea = TradeCapsuleArea.Other;
            capsule = thiscapsule;
            clickArea = thisarea;
            return true;
          }
        }

        // Position capsules are scanned while the trade list's lock is still held. Positions with
        // a zero price are skipped, as they are in the scaling code.
        if (TradeShowPos) {
          for (int i = VTR.PosCapsuleList.Count - 1; i >= 0; i--) {
            TradeCapsuleArea thisarea = TradeCapsuleArea.None;
            PosCapsule thiscapsule = VTR.PosCapsuleList[i];
            if (thiscapsule.Price == 0) continue;
            if (thiscapsule.RPill.Contains(location)) pillcheck = true;
            if (thiscapsule.RClose.Contains(location)) {
              thisarea = TradeCapsuleArea.Close;
            }
            else if (thiscapsule.RFilled.Contains(location)) {
              thisarea = TradeCapsuleArea.Filled;
            }
            if (thisarea != TradeCapsuleArea.None || pillcheck) {
              if (thisarea == TradeCapsuleArea.None) thisarea = TradeCapsuleArea.Other;
              capsule = thiscapsule;
              clickArea = thisarea;
              return true;
            }
          }
        }
      }

      // Reached only when neither scan above returned. The position list is scanned again, this
      // time under its own lock and with a fresh pillcheck.
      if (TradeShowPos) {
        lock (VTR.PosCapsuleList) {
          bool pillcheck = false;
          for (int i = VTR.PosCapsuleList.Count - 1; i >= 0; i--) {

            TradeCapsuleArea thisarea = TradeCapsuleArea.None;
            PosCapsule thiscapsule = VTR.PosCapsuleList[i];
            if (thiscapsule.Price == 0) continue;
            if (thiscapsule.RPill.Contains(location)) pillcheck = true;
            if (thiscapsule.RClose.Contains(location)) {
              thisarea = TradeCapsuleArea.Close;
            }
            else if (thiscapsule.RFilled.Contains(location)) {
              thisarea = TradeCapsuleArea.Filled;
            }
            if (thisarea != TradeCapsuleArea.None || pillcheck) {
              if (thisarea == TradeCapsuleArea.None) thisarea = TradeCapsuleArea.Other;
              capsule = thiscapsule;
              clickArea = thisarea;
              return true;
            }
          }
        }
      }

      return false;
    }

    private void AccountSettings_Changed(object sender, EventArgs e) {
      // subscribe to new settings
      lastSubscribedSettings.Changed -= new EventHandler(AccountSettings_Changed);
      // Removing the handler before adding it keeps at most one registration of this handler on
      // the settings object, so repeated events do not stack subscriptions.
      lastSubscribedSettings.Changed += new EventHandler(AccountSettings_Changed);
      TradeUpdateDefaults(false);
    }

    /// <summary>
    /// A disposed window detaches this handler from the sender and does nothing else. Single-item
    /// changes for other symbols are ignored, while multi-item changes always trigger a transaction
    /// refresh.
    /// </summary>
    private void Transactions_ItemsChangedDetailed(object sender, PRIRONOR.Trading.ItemChangedDetailedArgs args) {
      if (IsDisposed) {
        (sender as MTTradeTransactions).ItemsChangedDetailed -= Transactions_ItemsChangedDetailed; return;
      }
      if (!args.IsMultiItem && args.Symbol != StrSymbol)
        return;

      if (MTLogging.Level(10)) Trace.WriteLine(string.Format("ChartWindow.Trade - Transactions_ItemsChangedDetailed RECEIVED WinSymbol={0}, WinAccountKey={1}, args={2}, WinID={3} SafeText={4}", StrSymbol, AccountKey, args, WinID, SafeText));
      TradePopulateAccountData(true);
    }

    private void Positions_ItemsChangedDetailed(object sender, PRIRONOR.Trading.ItemChangedDetailedArgs args) {
      if (IsDisposed) {
        (sender as MTTradePositions).ItemsChangedDetailed -= Positions_ItemsChangedDetailed; return;
      }

      // On crypto sites, a position matches when its symbol contains the symbol part of this
      // window's contract. Elsewhere the symbols must be equal.
      if (!args.IsMultiItem) {
        if (IsCryptoSite) {
          MTSymbolContract c = new MTSymbolContract(StrSymbol);
          if (!args.Symbol.Contains(c.Symbol)) return;
        } else if (args.Symbol != StrSymbol)
          return;
      }
      if (MTLogging.Level(10)) Trace.WriteLine(string.Format("ChartWindow.Trade - Positions_ItemsChangedDetailed RECEIVED WinSymbol={0}, WinAccountKey={1}, args={2}, WinID={3} SafeText={4}", StrSymbol, AccountKey, args, WinID, SafeText));

      TradePopulateAccountData(false, true);
    }

    /// <summary>
    /// Does nothing when chart trading is off. While the charts or the transaction data are not
    /// ready, it retries itself every 500 ms with the same flags. Once ready, it adds the requested
    /// kinds to the pending counters and restarts the shared delayed action.
    /// </summary>
    private void TradePopulateAccountData(bool getTrans = false, bool getPos = false) {
      if (!ChartTradingEnabled) return;

      // Don't do it until the window is fully loaded or data series count is 0
      // otherwise I just end up looping back here with a delay.
      if (Charts != null && Charts.Count > 0 && Charts[0].TheChart != null && ReadyToPopTransactions)
      {
        // Accumulate what we're wanting
        if (getTrans)
          Interlocked.Increment(ref _getTransNeeded);
        // Interlocked keeps the counters correct when change events arrive on different threads.
        if (getPos)
          Interlocked.Increment(ref _getPosNeeded);
        DelayedActionPopulateAccountData.ActionDelayedRestart(_tradePopulateAccountData);
      }
      else
      {
        // The retry carries the original getTrans/getPos values, so a request made before the
        // window was ready is not lost.
        PRIRONOR.Shared.MTDelayedAction.DelayedAction(500, () => TradePopulateAccountData(getTrans, getPos), "Delayed TradePopulateAccountData");
      }
    }

    /// <summary>
    /// Created lazily. If two threads race, both may build an instance, but CompareExchange stores
    /// only the first, so every caller gets the same delayed action.
    /// </summary>
    public PRIRONOR.Shared.MTDelayedAction DelayedActionPopulateAccountData {
      get {
        if (_delayedActionPopulateAccountData == null) { // Not Locked so there may be race conditions, but protect anyway
          if (Interlocked.CompareExchange<PRIRONOR.Shared.MTDelayedAction>(ref _delayedActionPopulateAccountData,
            new PRIRONOR.Shared.MTDelayedAction(POPULATEACCOUNT_DELAY_PERIOD, "ChartWindow.Code-PopulateAccountData", (string)null),
            null) == null) {
          }
        }
        return _delayedActionPopulateAccountData;
      }
    }

    #endregion Charting Events

    #region Charting Functions
    /// <summary>
    /// Widens Min/Max in place so capsule pills stay inside the plot. The top margin in price units
    /// is (Max-Min)*(symbolHeight+RPHeight)/height. For example, a range of 10, height 500 and
    /// symbolHeight 8 give 10*18/500 = 0.36 above and 10*13/500 = 0.26 below. Exceptions end up in
    /// the outer catch, which logs them, so Min/Max may be returned partly adjusted.
    /// </summary>
    public void TradeCapAdjustScaleMinMax(bool AdjustTrades, bool AdjustPositions, Rectangle CRect, Rectangle ORect, ref double Min, ref double Max) {
      double potentialadjhiesteem = 0;
      double potentialadjlowesteem = 0;
      int symbolHeight = 0;
      int textWidth = 0;
      // Pixel padding reserved above (RPHeight) and below (RPOffset) a pill.
      int RPHeight = 10;
      int RPOffset = 5;
      bool ChartSurpassesBounds = false;
      const int symbolHeightPadding = 2;

      // Historical line charts convert pixel margins through the axis instead of by linear
      // proportion.
      bool FindEstimateBoundaries = ChartTypeLC && Historical;
      try {
        // NaN or infinite limits are returned unchanged.
        if (!TradingEnabled || Double.IsNaN(Min) || Double.IsNaN(Max) || Double.IsInfinity(Min) || Double.IsInfinity(Max))
          return;

        // With no content height, the outer rectangle's height is used instead. CRect is copied
        // before ORect is reduced by 25, so CRect keeps the full height.
        if (CRect.Height == 0) {
          CRect = ORect;
          ORect.Height = ORect.Height - 25;
        }
        lock (VTR.TradeCapsuleList) {
          int PosCapsuleCount = TradeShowPos ? VTR.PosCapsuleList.Count : 0;
          if (CRect.Height > 0 && (VTR.TradeCapsuleList.Count + PosCapsuleCount) > 0) {
            // The first pill's height serves as the text height. The position list is used only
            // when the trade list is empty.
            textWidth = VTR.TradeCapsuleList.Count > 0 ? VTR.TradeCapsuleList[0].RPill.Height : VTR.PosCapsuleList[0].RPill.Height;
            symbolHeight = textWidth / 2;
            // Pills not yet laid out have height 0. In that case a space is measured in the bold
            // trade font on the overlay, and the catch rebuilds the font and measures again. Two
            // pixels of padding are then added.
            if (symbolHeight == 0 && Charts != null && Charts[0] != null) {
              try {
                if (TradeFontBold == null)
                  TradeFontBold = Paintbox.Font(TradeSizeIt.Font.Name, TradeSizeIt.Font.Size, System.Drawing.FontStyle.Bold);
                using (var Graphics = Charts[0].Overlay.CreateGraphics()) {
                  SizeF TradeFontSize = Graphics.MeasureString(" ", TradeFontBold, 10000, new StringFormat(StringFormatFlags.MeasureTrailingSpaces));
                  textWidth = Size.Round(TradeFontSize).Height;
                }
              }
              catch (Exception ex) {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.None, null, null, ex);
                TradeFontBold = PRIRONOR.Util.Paintbox.Font(TradeSizeIt.Font.Name, TradeSizeIt.Font.Size, System.Drawing.FontStyle.Bold);
                using (var Graphics = Charts[0].Overlay.CreateGraphics()) {
                  SizeF TradeFontSize = Graphics.MeasureString(" ", TradeFontBold, 10000, new StringFormat(StringFormatFlags.MeasureTrailingSpaces));
                  textWidth = Size.Round(TradeFontSize).Height;
                }

              }
              textWidth = textWidth + symbolHeightPadding;
              symbolHeight = textWidth / 2;
            }
            if (FindEstimateBoundaries) {
              Axis axitos = Charts[0].TheChart.Axes.Left.Visible ? Charts[0].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;

              // CalcPosPoint converts a pixel to an axis value, so the value difference between
              // pixel 0 and pixel symbolHeight+RPHeight is the top margin in price units.
              potentialadjhiesteem = (axitos.CalcPosPoint(0) - axitos.CalcPosPoint(symbolHeight + RPHeight));
              potentialadjlowesteem = (axitos.CalcPosPoint(CRect.Height - symbolHeight - RPOffset) - axitos.CalcPosPoint(CRect.Height));
            }
            else {
              potentialadjhiesteem = (Max - Min) * (symbolHeight + RPHeight) / CRect.Height;
              potentialadjlowesteem = (Max - Min) * (symbolHeight + RPOffset) / CRect.Height;
            }
          }
          // The legend's extent is taken from the first chart, or a 100 by 10 rectangle at the
          // origin when there is no chart.
          var legendrc = Charts != null && Charts[0] != null ? new System.Drawing.Rectangle(0, 0, Charts[0].maxLegendX, Charts[0].maxLegendY) : new System.Drawing.Rectangle(0, 0, 100, 10);
          // Two passes let the margins recomputed after a widening be applied again to every
          // capsule.
          for (int iteration = 0; iteration < 2; iteration++) {
            if (TradeShowPos & AdjustPositions) {
              foreach (PosCapsule O in VTR.PosCapsuleList) {
                if (O.Price == 0) continue;

                // Prices are negated on an inverted chart, so they are compared in the same space
                // as Min/Max.
                double temporalCapsuleCopy = IsInverted ? -O.Price : O.Price;
                // After Min moves down, the margins grow with the new range, so Min is set again
                // using the larger lower margin. The Max branch only recomputes the margins.
                if (temporalCapsuleCopy - potentialadjlowesteem < Min) {
                  Min = temporalCapsuleCopy - potentialadjlowesteem;
                  if (CRect.Height > 0) {
                    potentialadjhiesteem = (Max - Min) * (symbolHeight + RPHeight) / CRect.Height;
                    potentialadjlowesteem = (Max - Min) * (symbolHeight + RPOffset) / CRect.Height;
                    Min = temporalCapsuleCopy - potentialadjlowesteem;
                  }
                }

                if (temporalCapsuleCopy + potentialadjhiesteem > Max) {
                  Max = temporalCapsuleCopy + potentialadjhiesteem;
                  if (CRect.Height > 0) {
                    potentialadjhiesteem = (Max - Min) * (symbolHeight + RPHeight) / CRect.Height;
                    potentialadjlowesteem = (Max - Min) * (symbolHeight + RPOffset) / CRect.Height;
                  }
                }
              }
            }

            foreach (TradeCapsule O in VTR.TradeCapsuleList) {
              try {
                if (Double.IsNaN(O.PositionPrice)) {
                  continue; // We're not drawing this capsule cause we don't have a price yet, so skip it in min max determination
                }
                // CalcPositionPrice is called on the first pass only.
                if (iteration == 0 && ChartData != null) // Only do this once
                  O.CalcPositionPrice(VTR.TradeCapsuleList, ChartData.Symbol.Last, GetAdjustedPrice(ChartData.Symbol.Last, 0), MinTickSize, CapIsBeingPlaced(O));

                // While this capsule's price is being dragged, the drag's start price is kept in
                // range as well.
                if ((O.IsModify || O.IsClientOnly) && Dragging == ChartDragItemType.TradeCapsulePrice && O.OrderID == PlacingOrderDragID && PlacingOrderStartPrice != double.MinValue) {
                  double PSP = IsInverted ? -PlacingOrderStartPrice : PlacingOrderStartPrice;
                  if (PSP - potentialadjlowesteem < Min)
                    Min = PSP - potentialadjlowesteem;
                  if (PSP + potentialadjhiesteem > Max)
                    Max = PSP + potentialadjhiesteem;
                }

                // The condition reduces to: AdjustTrades, or the capsule is client-only or a
                // modify, or it is the capsule being dragged.
                if (!(!AdjustTrades && !(O.IsClientOnly || O.IsModify)) || (Dragging == ChartDragItemType.TradeCapsulePrice && O.OrderID == PlacingOrderDragID)) {
                  double temporalCopy = IsInverted ? -O.PositionPrice : O.PositionPrice;
                  // The trigger is a price within the margin of Min, and the new Min leaves 10%
                  // extra margin. For example, Min 100, margin 0.26 and price 100.1 give Min =
                  // 100.1 - 0.286 = 99.814. The margins are then recomputed and the lower Min is
                  // kept.
                  if (temporalCopy < Min + potentialadjlowesteem) {
                    Min = temporalCopy - potentialadjlowesteem * 1.1; // add an extra 10%
                    if (CRect.Height > 0) {
                      var sampleAxis = Charts[0].TheChart.Axes.Left.Visible ? Charts[0].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;
                      if (FindEstimateBoundaries) {
                        potentialadjhiesteem = (sampleAxis.CalcPosPoint(0) - sampleAxis.CalcPosPoint(symbolHeight + RPHeight));
                        potentialadjlowesteem = (sampleAxis.CalcPosPoint(CRect.Height - symbolHeight - RPOffset) - sampleAxis.CalcPosPoint(CRect.Height));
                      }
                      else {
                        potentialadjhiesteem = (Max - Min) * (symbolHeight + RPHeight) / CRect.Height;
                        potentialadjlowesteem = (Max - Min) * (symbolHeight + RPOffset) / CRect.Height;
                      }
                      Min = Math.Min(Min, (temporalCopy - (potentialadjlowesteem * 1.1)));
                    }
                  }
                  // Mirror of the Min case: a price within the top margin raises Max with 10%
                  // extra margin, then keeps the higher value after the margins are recomputed.
                  if (temporalCopy > Max - potentialadjhiesteem) {
                    Max = temporalCopy + potentialadjhiesteem * 1.1;
                    if (CRect.Height > 0) {
                      var sampleAxis = Charts[0].TheChart.Axes.Left.Visible ? Charts[0].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;
                      if (FindEstimateBoundaries) {
                        potentialadjhiesteem = (sampleAxis.CalcPosPoint(0) - sampleAxis.CalcPosPoint(symbolHeight + RPHeight));
                        potentialadjlowesteem = (sampleAxis.CalcPosPoint(CRect.Height - symbolHeight - RPOffset) - sampleAxis.CalcPosPoint(CRect.Height));
                      }
                      else {
                        potentialadjhiesteem = (Max - Min) * (symbolHeight + RPHeight) / CRect.Height;
                        potentialadjlowesteem = (Max - Min) * (symbolHeight + RPOffset) / CRect.Height;
                      }
                      Max = Math.Max(Max, (temporalCopy + (potentialadjhiesteem * 1.1)));
                    }
                  }

                  // The second price is absolute for StopLimit and Bracket orders, but for
                  // TStopLimit it is an offset added to PositionPrice. double.MinValue means it is
                  // unset. The second price widens the range only to itself, with no margin.
                  if (O.OrderType == OrderType.StopLimit || O.OrderType == OrderType.TStopLimit || (O.OrderType == OrderType.Bracket)) {
                    double adjPrice2 = (O.OrderType == OrderType.StopLimit || O.OrderType == OrderType.Bracket) ? O.Price2 : O.PositionPrice + O.Price2;
                    if (adjPrice2 > double.MinValue) {
                      adjPrice2 = IsInverted ? -adjPrice2 : adjPrice2;
                      if (adjPrice2 < Min + potentialadjlowesteem)
                        Min = adjPrice2;
                      if (adjPrice2 > (Max - potentialadjhiesteem))
                        Max = adjPrice2;
                    }
                  }
                }
              }
              catch (Exception ex) {
                // Failures while charts are still loading without ChartData are ignored. Otherwise
                // they are logged, and the rethrow keeps the original stack trace and lands in the
                // outer catch.
                if (_inLoadAndSetupCharts && ChartData == null) {
                  // ignore it, deal with it after exiting LoadAndSetupCharts
                }
                else {
                  PRIRONOR.Util.MTErrorObj.ErrorTypes errorType = PRIRONOR.Util.MTErrorObj.ErrorTypes.Error;
                  PRIRONOR.Util.MTErrorObj.Severities severity = PRIRONOR.Util.MTErrorObj.Severities.Medium;
                  PRIRONOR.Util.MTErrorObj.Actions action = PRIRONOR.Util.MTErrorObj.Actions.None;
                  var customMessage = string.Format("TradeCapAdjustScaleMinMax 2: Symbol={0}, CRect.Height={1}, Min={2}, Max={3}, RPHeight={4}, O is {5}NULL, ChartData is {6}NULL, ChartData.Symbol={7}",
                                   StrSymbol, CRect.Height, Min, Max, textWidth, O == null ? "" : "not ", ChartData == null ? "" : "not ", ChartData?.Symbol
                                 );


                  PRIRONOR.Util.MTError.AddError(errorType, severity, action, null, null, ex, customMessage);
                  ExceptionDispatchInfo.Capture(ex).Throw();
                }
              }
            }
          }

          int TCHeight = 0;
          // The legend-overlap pass needs a positive height and a range that is not almost zero,
          // because the pixel mapping below divides by Max-Min.
          if (CRect.Height > 0 && !Double.IsInfinity(Max) && !Double.IsInfinity(Min) && !Max.AlmostEqualTo(Min)) {
            foreach (TradeCapsule O in VTR.TradeCapsuleList) {
              // Whenever the price isn't yet or is no longer available for a given order, or while the mouse is being actively used to drag
              // the price, don't include the price in the scaling computations; doing so breaks the drag, and makes it (virtually) impossible
              // to value beyond the range of the placing order.
              if ((Double.IsNaN(O.PositionPrice) || O.IsModify || O.IsClientOnly) && Dragging == ChartDragItemType.TradeCapsulePrice && O.OrderID == PlacingOrderDragID) continue;
              try {
                var shape = O.RPill;
                // A pill not yet measured is treated as a rectangle 100 pixels wide and textWidth
                // high at x 0.
                if (shape.Height == 0) shape = new Rectangle(0, -7, 100, textWidth);
                // Maps price to a pixel row, centred on the pill. For example, height 500, Min 90,
                // Max 110 and price 109 give 500 - 19*25 = 25, minus textWidth/2.
                shape.Y = Convert.ToInt32(CRect.Height - (O.PositionPrice - Min) * CRect.Height / (Max - Min)) - (textWidth / 2);
                if (shape.IntersectsWith(legendrc)) {
                  ChartSurpassesBounds = true;
                  // TCHeight keeps the largest overlap, in pixels, between the legend's bottom and
                  // any pill top, plus padding.
                  TCHeight = Math.Max(TCHeight, legendrc.Bottom - shape.Top + symbolHeightPadding);
                }

              }
              catch (Exception ex) {
                PRIRONOR.Util.MTErrorObj.ErrorTypes errorType = PRIRONOR.Util.MTErrorObj.ErrorTypes.Error;
                PRIRONOR.Util.MTErrorObj.Severities severity = PRIRONOR.Util.MTErrorObj.Severities.Medium;
                PRIRONOR.Util.MTErrorObj.Actions action = PRIRONOR.Util.MTErrorObj.Actions.None;
                var customMessage = string.Format("TradeCapAdjustScaleMinMax 2: Symbol={0}, O.PositionPrice={1}, CRect.Height={2}, Min={3}, Max={4}, RPHeight={5}, STACK:\r\n{6}",
                StrSymbol, O.PositionPrice, CRect.Height, Min, Max, textWidth, MiscUtil.GetStackTrace(10)
                  );


                PRIRONOR.Util.MTError.AddError(errorType, severity, action, null, null, ex, customMessage);
              }
            }
            if (TradeShowPos) {
              foreach (PosCapsule O in VTR.PosCapsuleList) {
                // Zero-priced positions are skipped here as well.
                if (O.Price == 0) continue;
                var shape = O.RPill;
                if (shape.Height == 0) shape = new Rectangle(0, -7, 100, textWidth);
                try {
                  shape.Y = Convert.ToInt32(CRect.Height - (O.Price - Min) * CRect.Height / (Max - Min)) - (textWidth / 2);
                  if (shape.IntersectsWith(legendrc)) {
                    ChartSurpassesBounds = true;
                    TCHeight = Math.Max(TCHeight, legendrc.Bottom - shape.Top + symbolHeightPadding);
                  }
                }
                catch (Exception ex) {
                  PRIRONOR.Util.MTErrorObj.ErrorTypes errorType = PRIRONOR.Util.MTErrorObj.ErrorTypes.Error;
                  PRIRONOR.Util.MTErrorObj.Severities severity = PRIRONOR.Util.MTErrorObj.Severities.Low;
                  PRIRONOR.Util.MTErrorObj.Actions action = PRIRONOR.Util.MTErrorObj.Actions.None;
                  var customMessage = string.Format("ChartWindow.TradeCapAdjustScaleMinMax (should not be a big deal) EX: Symbol={0}  InstanceID={1}", Symbol, InstanceID);
                  PRIRONOR.Util.MTError.AddError(errorType, severity, action, null, null, ex, customMessage);
                }
              }
            }
          }
          if (ChartSurpassesBounds) {
            // The pixel overlap is converted to price units and added to Max. For example, a range
            // of 20, TCHeight 30 and height 500 add 1.2.
            Max = Max + (Max - Min) * TCHeight / CRect.Height;
          }
        }
      }
      catch (Exception ex) {
        PRIRONOR.Util.MTErrorObj.ErrorTypes errorType = PRIRONOR.Util.MTErrorObj.ErrorTypes.Error;
        PRIRONOR.Util.MTErrorObj.Severities severity = PRIRONOR.Util.MTErrorObj.Severities.Medium;
        PRIRONOR.Util.MTErrorObj.Actions action = PRIRONOR.Util.MTErrorObj.Actions.Log;

        var customMessage = string.Format("TradeCapAdjustScaleMinMax: Symbol={0}, CRect.Height={1}, Min={2}, Max={3}, RPHeight={4}, STACK:\r\n{5}",
                              StrSymbol, CRect.Height, Min, Max, textWidth, MiscUtil.GetStackTrace(10)
                            );


        // Logged with the Log action. Min and Max keep whatever values they had reached before the
        // failure.
        PRIRONOR.Util.MTError.AddError(errorType, severity, action, null, null, ex, customMessage);


      }

    }

    /// <summary>
    /// A capsule not in the list gives index -1, which the range check ignores. Moving a capsule to
    /// the end makes the hit-test find it first.
    /// </summary>
    private void TradeCapBringToFront(TradeCapsule cap) {
      var inc = VTR.TradeCapsuleList.IndexOf(cap);
      TradeCapBringToFront(inc);
    }

    private void TradeCapBringToFront(int Index) {
      if (Index >= 0 && Index < VTR.TradeCapsuleList.Count) {
        TradeCapsule O = VTR.TradeCapsuleList[Index];
        VTR.TradeCapsuleList.RemoveAt(Index);
        VTR.TradeCapsuleList.Add(O);
      }
    }

    /// <summary>
    /// Only reorders when the list has more than one position capsule.
    /// </summary>
    private void PosCapBringToFront(int Index) {
      if (Index >= 0 && Index < VTR.PosCapsuleList.Count && VTR.PosCapsuleList.Count > 1) {
        PosCapsule O = VTR.PosCapsuleList[Index];
        VTR.PosCapsuleList.RemoveAt(Index);
        VTR.PosCapsuleList.Add(O);
      }
    }

    #endregion Charting Functions
  }
}

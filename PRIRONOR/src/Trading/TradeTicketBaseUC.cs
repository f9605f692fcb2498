using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.RegWin;
using PRIRONOR.StoredData;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The base of the trade ticket panels (TradeTicketUC, TradeTicketCompactUC). A panel sits in a
    /// window that implements ITradeTicketParent (the trade ticket, Level II or DOM window); the
    /// order, the account, the positions and the ticket settings are the parent's.
    /// </summary>
    public class TradeTicketBaseUC : UserControl, ITradeBaseUC
    {
        /// <summary>Which price field of the ticket a peg applies to.</summary>
        public enum PriceType
        {
            Limit,
            Stop
        }

        /// <summary>Counts LayoutTicket requests, so a layout can tell whether it is the latest one.</summary>
        public long _layoutTicketInstance = 0;

        private decimal _currentQTY = 0;
        private C1.Win.C1SuperTooltip.C1SuperTooltip _errorToolTip = null;

        public event EventHandler CurrentQTYChanged;

        /// <summary>
        /// Lets the hosting window see the keys the ticket gets (its shortcuts and hotkeys); the
        /// handler gets the ticket's own result and returns the final one.
        /// </summary>
        public event CustProcessCmdKeyHandler CustProcessCmdKey;

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool result = base.ProcessCmdKey(ref msg, keyData);
            var handler = CustProcessCmdKey;
            return handler != null ? handler(ref msg, keyData, result) : result;
        }

        /// <summary>Symbol type of the tab this panel stands on.</summary>
        public SymbolType TabSymbolType { get; set; }

        /// <summary>The first window up the parent chain that holds the order and account.</summary>
        public ITradeTicketParent TradeParent
        {
            get
            {
                Control p = Parent;
                while (p != null && !(p is ITradeTicketParent))
                    p = p.Parent;
                return p as ITradeTicketParent;
            }
        }

        /// <summary>The managed window the panel is shown in; UI posts and theming go through it.</summary>
        public MTManagedWindow MTParent
        {
            get
            {
                Control p = Parent;
                while (p != null && !(p is MTManagedWindow))
                    p = p.Parent;
                return p as MTManagedWindow;
            }
        }

        public Order CurrentOrder
        {
            get => TradeParent?.CurrentOrder;
            set { if (TradeParent != null) TradeParent.CurrentOrder = value; }
        }

        public MTTradePositions CurrentPositions => TradeParent?.CurrentPositions;

        /// <summary>Whether the window shows the display size field.</summary>
        public bool ShowDisplaySize => TradeParent?.ShowDisplaySize ?? true;

        public TradeAccount Account => TradeParent?.Account;

        /// <summary>The parent's ticket settings for this tab's symbol type.</summary>
        public MTTradeTicketSettings CurrentTicketSettings => TradeParent?.GetTicketSettings(TabSymbolType);

        public virtual decimal CurrentQTY
        {
            get => _currentQTY;
            set
            {
                if (_currentQTY == value) return;
                _currentQTY = value;
                OnCurrentQTYChanged();
            }
        }

        protected void OnCurrentQTYChanged()
        {
            TradeLeg leg = CurrentOrder?.GetLeg(0);
            if (leg != null) _currentQTY = leg.Quantity;
            CurrentQTYChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Overridables
        public virtual bool MainAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols) => false;
        public virtual void SetMenuActionToolTips() { }
        public virtual void SetColorTradeButtons() { }
        public virtual void UpdateDisplayFormats() { }
        public virtual void UpdateDisplaySize() { }
        public virtual void TurnOffPricePeg() { }
        public virtual PricePegMode GetLimitPricePegMode() => PricePegMode.None;
        public virtual void SetPricePeg(PriceType priceType, PricePegMode pegMode, double offsetAmount) { }
        public virtual void LayoutTicket(long callerInstance, bool TurnOFFPricePeg = false, OrderUpdateType updateType = OrderUpdateType.None) { }
        public virtual void PositionSymbolButtons() { }
        internal virtual bool UpdateSavedOrder(MTHotkeyRec rec) => true;
        public virtual void SuspendUpdates() { }
        public virtual void ResumeUpdates() { }
        public virtual bool UpdatesSuspended => false;
        public virtual bool UseLocalPaste() => false;

        public virtual void ChangeFontSize(float newfontsize)
        {
            Font = new Font(Font.FontFamily, newfontsize, Font.Style);
        }

        /// <summary>Detaches the panel before it is removed from its page.</summary>
        public virtual void Unload()
        {
            if (_errorToolTip != null)
            {
                _errorToolTip.Hide();
                _errorToolTip.Dispose();
                _errorToolTip = null;
            }
        }

        public virtual bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount) => true;
        public virtual void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount) { }
        public virtual void OnParentFormClosed() => Unload();
        #endregion

        #region Orders
        /// <summary>
        /// Commits the values typed in the ticket into CurrentOrder. For a saved order the action
        /// and quantity are kept as entered; otherwise they are resolved against the position.
        /// </summary>
        public virtual void BuildOrder(bool forSavedOrder)
        {
            AcceptAllEdits(this);
            if (!forSavedOrder) UpdateOrderDetails(null, true);
        }

        private static void AcceptAllEdits(Control c)
        {
            foreach (Control child in c.Controls)
            {
                if (child is MTNumericEdit num) num.AcceptChange();
                else AcceptAllEdits(child);
            }
        }

        /// <summary>A copy of the ticket's order, addressed to the parent's account.</summary>
        public virtual Order GetUpdatedOrder()
        {
            Order current = CurrentOrder;
            if (current == null) return null;
            Order order = (Order)current.CopyDef(new Order(TradeCommandType.NewOrder));
            order.TargetAccountID = TradeParent?.Account?.AccountID ?? current.TargetAccountID;
            return order;
        }

        /// <summary>Resolves the order's action and quantity against the current position.</summary>
        public virtual void UpdateOrderDetails(Order _order = null, bool CheckAction = false)
        {
            if (_order == null) _order = CurrentOrder;
            TradeLeg firstLeg = _order?.GetLeg(-1);
            if (firstLeg == null || CurrentPositions == null || TradeParent == null) return;
            var positions = CurrentPositions.GetItems(0).FindAll((X) => X.Symbol == firstLeg.Symbol && X.QTY != 0.0);
            decimal currPosition = positions.Count > 0 ? (decimal)positions[0].QTY : 0;
            var settings = TradeParent.GetTicketSettings(MTSymbolContract.GetSymbolType(firstLeg.Symbol));
            _order.UpdateLegActionQTY(currPosition, settings?.AllowReversal ?? false);
        }

        /// <summary>Hands the order to the trade streamer and records it as pending with the parent.</summary>
        public virtual void _sendOrder(IBaseStreamer tradeStreamer, TradeCommand order)
        {
            if (order == null || tradeStreamer == null) return;
            order = order.Clone();
            TradeParent?.PendingCommands.Add(order);
            tradeStreamer.TradeSendCommand(order);
        }
        #endregion

        #region Helpers
        /// <summary>Pegs one price button: to a quote, or by an offset (amount, or percent for OffsetPT); None releases it.</summary>
        public void SetPricePeg(PricePegButton button, PricePegMode pegMode, double offsetAmount)
        {
            if (button == null) return;
            // a Bid, Ask or Last peg with an offset (peg(Bid, 0.1)) is an offset from that price
            if (offsetAmount != 0 && (pegMode == PricePegMode.Bid || pegMode == PricePegMode.Ask || pegMode == PricePegMode.Last))
            {
                button.PegOffsetType = pegMode == PricePegMode.Bid ? PricePegOffsetType.Bid : pegMode == PricePegMode.Ask ? PricePegOffsetType.Ask : PricePegOffsetType.Last;
                pegMode = PricePegMode.Offset;
            }
            if (pegMode == PricePegMode.Offset || pegMode == PricePegMode.OffsetPT)
                button.PegOffsetAmount = offsetAmount;
            button.PegMode = pegMode;
            button.UpdatePrice();
        }

        /// <summary>Quote data of a symbol: the parent's quote when it is that symbol, else the quote streamer's, else the symbol store's.</summary>
        protected SymbolData GetSymbolData(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return null;
            var parent = TradeParent;
            if (parent?.QuoteSymbolData is SymbolData sd && sd.Symbol == symbol) return sd;
            SymbolData symData = null;
            if (parent != null && !string.IsNullOrWhiteSpace(parent.QuoteSiteID))
            {
                var strmr = MTSettings.CurrentApp.StreamSys.GetStreamer(parent.QuoteSiteID, null, null, false, "TradeTicketBaseUC.GetSymbolData", true);
                if (strmr != null) symData = strmr.GetSymbolDataForL1(symbol, false, false);
            }
            return symData ?? SData.Current.FindSymbolItem(symbol, true);
        }

        /// <summary>Walks the control tree and gives every ticket panel its trade button colours back.</summary>
        public void RestoreButtonColors(Control C)
        {
            if (C == null) return;
            (C as TradeTicketBaseUC)?.SetColorTradeButtons();
            foreach (Control child in C.Controls)
                RestoreButtonColors(child);
        }

        /// <summary>
        /// Shows a message in a tooltip at the anchor control. A leading "!" marks a plain note;
        /// anything else is an error, shown red for the user's error duration.
        /// </summary>
        protected void ErrorTooltipShow(string value, Control anchor, int delay, int duration, Point location, bool IsBalloon = false, bool isError = true)
        {
            if (string.IsNullOrEmpty(value) || anchor == null) return;
            value = value.ReplaceAll("\r\n", "<BR>").ReplaceAll("\r", "<BR>").ReplaceAll("\n", "<BR>");
            if (value.StartsWith("!"))
            {
                isError = false;
                value = value.Remove(0, 1);
            }
            else if (isError)
                duration = MTSettings.TRADE_ErrorTooltipDuration * 1000;
            Action show = () =>
            {
                if (IsDisposed || anchor.IsDisposed) return;
                if (_errorToolTip == null) _errorToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
                _errorToolTip.IsBalloon = IsBalloon;
                _errorToolTip.BackColor = isError ? Color.MistyRose : SystemColors.Info;
                _errorToolTip.ForeColor = Color.Black;
                _errorToolTip.Show(value, anchor, location, duration);
            };
            var parent = MTParent;
            if (delay > 0 || InvokeRequired)
                MTDelayedAction.DelayedAction(Math.Max(delay, 1), show, "TradeTicketBaseUC.ErrorTooltipShow", parent?.GetSyncContext());
            else
                show();
        }
        #endregion
    }
}

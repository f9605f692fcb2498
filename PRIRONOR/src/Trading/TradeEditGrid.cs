/*
 * Edits one open order inline, below its row. ParentRow hands in the grid row, and
 * UpdateQuoteDataSource reads the transaction from it and loads the quantity, limit and stop
 * boxes. The two buttons turn those values into a ModifyOrder or a CancelOrder command. Both go
 * through Send, which asks for trading authorisation if needed, then records the command as
 * pending with the trade window and passes it to the account's trade streamer. UpdatePosition and
 * ResizeNeeded let the hosting grid place the control over the space it reserves under the row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The inline order editor of the account view: opened under an open order's row, it shows
    /// the order's quantity and prices for editing and sends the change as a modify command (or
    /// cancels the order) through the account's trade streamer, behind the trading password.
    /// </summary>
    public class TradeEditGrid : UserControl, ICustGridRowDisplay
    {
        private readonly TradeWindowBase TradeWin;
        private readonly TradeTransactionsUC Owner;
        private readonly FlowLayoutPanel flow = new FlowLayoutPanel() { Dock = DockStyle.Fill, WrapContents = false };
        private readonly MTNumericEdit numQty = new MTNumericEdit() { Width = 80 };
        private readonly MTNumericEdit numLimit = new MTNumericEdit() { Width = 90 };
        private readonly MTNumericEdit numStop = new MTNumericEdit() { Width = 90 };
        private readonly Label labLimit = new Label() { Text = "Limit", AutoSize = true, Margin = new Padding(6, 6, 0, 0) };
        private readonly Label labStop = new Label() { Text = "Stop", AutoSize = true, Margin = new Padding(6, 6, 0, 0) };
        private readonly Button btModify = new Button() { Text = "Modify", AutoSize = true };
        private readonly Button btCancel = new Button() { Text = "Cancel Order", AutoSize = true };
        /// <summary>
        /// The order being edited. It stays set when a later parent row carries no transaction.
        /// </summary>
        private MTTradeTransaction _trans = null;
        private Row _parentRow;

        public event EventHandler ResizeNeeded;

        /// <summary>
        /// owner supplies the grid colours and may be null. tradeWin supplies the account and the
        /// pending-command list that Send writes to.
        /// </summary>
        public TradeEditGrid(TradeWindowBase tradeWin, TradeTransactionsUC owner)
        {
            TradeWin = tradeWin;
            Owner = owner;
            Height = 30;
            flow.Controls.Add(new Label() { Text = "Qty", AutoSize = true, Margin = new Padding(4, 6, 0, 0) });
            flow.Controls.Add(numQty);
            flow.Controls.Add(labLimit);
            flow.Controls.Add(numLimit);
            flow.Controls.Add(labStop);
            flow.Controls.Add(numStop);
            flow.Controls.Add(btModify);
            flow.Controls.Add(btCancel);
            Controls.Add(flow);
            btModify.Click += BtModify_Click;
            btCancel.Click += BtCancel_Click;
            UpdateStyle();
        }

        public Row ParentRow
        {
            get => _parentRow;
            set
            {
                _parentRow = value;
                // Setting the row reloads the boxes at once, so the editor never shows another
                // order's values.
                UpdateQuoteDataSource();
            }
        }

        public Row EditorRow { get; set; }

        public string OrderID => _trans?.OrderID;

        /// <summary>Takes the order of the parent row and shows its values.</summary>
        public void UpdateQuoteDataSource()
        {
            // If the row carries no transaction, the previous order is kept. If there was none,
            // the boxes are left as they are.
            _trans = ((_parentRow?.UserData as QuoteRowManager)?.GridSymbol) as MTTradeTransaction ?? _trans;
            if (_trans == null) return;
            numQty.Value = (decimal)_trans.QTY;
            numLimit.Value = (decimal)_trans.LimitPrice;
            numStop.Value = (decimal)_trans.StopPrice;
            // A price that is 0 counts as absent: its label and box are hidden. Modify then leaves
            // that price on the leg untouched.
            labLimit.Visible = numLimit.Visible = _trans.LimitPrice != 0;
            labStop.Visible = numStop.Visible = _trans.StopPrice != 0;
            // A filled or cancelled order can be seen but not modified or cancelled.
            btModify.Enabled = btCancel.Enabled = _trans.IsOpen;
        }

        public int UpdatePosition(Rectangle rect)
        {
            // Keeps the fixed 30 px height and a width of at least 100. The returned height is
            // what the host reserves under the row.
            Bounds = new Rectangle(rect.X, rect.Y, Math.Max(100, rect.Width), Height);
            return Height;
        }

        /// <summary>Takes the colours of the grid it is shown in.</summary>
        public void UpdateStyle()
        {
            // Falls back to the system window colours when there is no owner grid.
            Color back = Owner?.Grid?.BackColor ?? SystemColors.Window;
            Color fore = Owner?.Grid?.ForeColor ?? SystemColors.WindowText;
            BackColor = flow.BackColor = back;
            foreach (Control c in flow.Controls)
                if (c is Label) c.ForeColor = fore;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Tells the host that it must lay the editor out again.
            ResizeNeeded?.Invoke(this, EventArgs.Empty);
        }

        private TradeAccount Account => TradeWin?.Account;

        private void BtModify_Click(object sender, EventArgs e)
        {
            // Nothing is sent without an order and an account, or if AllowTrading refuses the
            // action.
            if (_trans == null || Account == null || !TradeAccount.AllowTrading(Account, "Modifying Orders")) return;
            // Commits any text still being typed in the boxes, so the values read below are the
            // ones the user sees.
            numQty.AcceptChange();
            numLimit.AcceptChange();
            numStop.AcceptChange();
            // The modify command is built from the transaction itself, and only its first leg is
            // changed.
            Order order = new Order(TradeCommandType.ModifyOrder, _trans, true);
            TradeLeg leg = order.GetLeg(0);
            if (leg == null) return;
            // The leg's current quantity is passed to GetValue along with the box.
            leg.Quantity = numQty.GetValue(leg.Quantity);
            // Hidden price boxes are skipped, so an order without a stop keeps its stop price as
            // taken from the transaction.
            if (numLimit.Visible) leg.LimitPrice = numLimit.GetValue(leg.LimitPrice);
            if (numStop.Visible) leg.StopPrice = numStop.GetValue(leg.StopPrice);
            Send(order);
        }

        private void BtCancel_Click(object sender, EventArgs e)
        {
            if (_trans == null || Account == null || !TradeAccount.AllowTrading(Account, "Cancelling Orders")) return;
            // Cancelling needs only the account ID and the order ID; the boxes are not read.
            Send(new CancelOrder(Account.AccountID, _trans.OrderID));
        }

        private void Send(TradeCommand command)
        {
            // The steps that actually send, run only when ok is true. Without a trade streamer for
            // the account, the command is dropped silently.
            Action<bool> send = ok =>
            {
                if (!ok) return;
                IBaseStreamer streamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account, null);
                if (streamer == null) return;
                // The command is recorded as pending before the streamer is given it.
                TradeWin.PendingCommands.Add(command, (string)null);
                streamer.TradeSendCommand(command);
            };
            // When ShowTradeAuth returns true, the prompt has taken over and calls send with its
            // result. Otherwise the command goes out at once.
            if (TradingAuthPrompt.ShowTradeAuth(this, Account, send)) return;
            send(true);
        }
    }
}

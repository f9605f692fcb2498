/*
 * Shows a trade window's account balances as a strip of labels and links, rebuilt when the symbol,
 * the parent's account or the balances themselves change. UpdateData is the one rebuild path. It
 * finds the nearest ancestor implementing ITradeTicketParent and fetches that account's balances.
 * It then moves its ItemsChanged subscription to those balances and recreates every child control.
 * A symbol that splits into exactly two parts shows both currencies' available amounts with
 * percent links raising CurrencyClick. Any other symbol lists each balance field with a link
 * raising BalanceClick. Calls off the UI thread and balance events are marshalled with BeginInvoke
 * before rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The balances strip of a trade window: the account's balance fields (a click on one sizes the
    /// order from that amount) and, for a currency pair, the available amounts of both currencies
    /// with 25/50/100% links (a click sizes the order from that share).
    /// </summary>
    public class BalancesPanel : UserControl
    {
        /// <summary>
        /// Shares offered as links for each currency of a pair, in display order.
        /// </summary>
        private static readonly int[] Percents = new int[] { 25, 50, 100 };

        private FlowLayoutPanel flow;
        private string _symbol = null;
        /// <summary>
        /// The balances currently subscribed to, kept so the handler can be moved when the account
        /// changes and removed on dispose.
        /// </summary>
        private MTTradeBalances _balances = null;

        public event BalancePanelClickedHandler BalanceClick;
        public event BalancePanelClickedHandler CurrencyClick;
        public event CustProcessCmdKeyHandler CustProcessCmdKey;

        public BalancesPanel()
        {
            flow = new FlowLayoutPanel();
            flow.Dock = DockStyle.Fill;
            flow.AutoScroll = true;
            flow.WrapContents = true;
            Controls.Add(flow);
            Height = 22;
        }

        /// <summary>The traded symbol; for a pair such as BTC-USD the currencies are BTC (base) and USD.</summary>
        public string Symbol
        {
            get => _symbol;
            set
            {
                // Setting the same symbol again skips the rebuild.
                if (_symbol == value) return;
                _symbol = value;
                UpdateData();
            }
        }

        /// <summary>The currency being bought or sold: the first part of a pair, else empty.</summary>
        public string BaseCurrency => SplitPair(_symbol)?[0] ?? "";

        /// <summary>The currency paid: the second part of a pair, else empty.</summary>
        public string QuoteCurrency => SplitPair(_symbol)?[1] ?? "";

        /// <summary>
        /// Returns the parts only when splitting on '-', '/' or '_' leaves exactly two non-empty
        /// parts, e.g. "BTC-USD" gives BTC and USD, while "A-B-C" or "AAPL" gives null.
        /// </summary>
        private static string[] SplitPair(string symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol)) return null;
            string[] parts = symbol.Split(new char[] { '-', '/', '_' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 ? parts : null;
        }

        /// <summary>
        /// Walks up the whole parent chain, so the panel can sit inside nested containers; null
        /// when no ancestor implements the interface.
        /// </summary>
        private ITradeTicketParent TradeParent
        {
            get
            {
                Control p = Parent;
                while (p != null && !(p is ITradeTicketParent)) p = p.Parent;
                return p as ITradeTicketParent;
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            var parent = TradeParent;
            if (parent != null)
            {
                // Removing before adding keeps a single handler when the panel is reparented again
                // under the same window.
                parent.AccountChanged -= Parent_AccountChanged;
                parent.AccountChanged += Parent_AccountChanged;
            }
            UpdateData();
        }

        private void Parent_AccountChanged(object sender, AccountChangedArgs args) => UpdateData();

        private void Balances_ItemsChanged(object sender, EventArgs e)
        {
            // BeginInvoke needs a window handle, so balance events before the handle exists or
            // after disposal are dropped.
            if (IsDisposed || !IsHandleCreated) return;
            BeginInvoke(new Action(UpdateData));
        }

        /// <summary>Reads the account's balances again and rebuilds the strip.</summary>
        public void UpdateData()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(UpdateData));
                return;
            }
            TradeAccount account = TradeParent?.Account;
            MTTradeBalances balances = account == null ? null : MTTradeManager.Current?.GetBalances(account.AccountKey);
            // The handler moves only when a different balances object comes back, so repeated
            // rebuilds never stack subscriptions.
            if (!ReferenceEquals(balances, _balances))
            {
                if (_balances != null) _balances.ItemsChanged -= Balances_ItemsChanged;
                _balances = balances;
                if (_balances != null) _balances.ItemsChanged += Balances_ItemsChanged;
            }

            flow.SuspendLayout();
            try
            {
                // Old controls are disposed, not just removed, because Controls.Clear leaves them
                // alive with their handles.
                foreach (Control c in flow.Controls.Cast<Control>().ToList()) c.Dispose();
                flow.Controls.Clear();
                // With no account or no balances the strip stays empty; the finally block still
                // resumes layout.
                if (_balances == null) return;

                string[] pair = SplitPair(_symbol);
                if (pair != null)
                {
                    foreach (string currency in pair)
                    {
                        CryptoBalanceResult res = MTTradeManager.Current.CryptoGetBalance(currency, _balances);
                        // A currency with no balance result shows 0, and its links pass 0 as the
                        // quantity.
                        double available = res?.Available ?? 0;
                        flow.Controls.Add(MakeLabel(currency + ": " + available.ToString(MTTradeManager.CRYPTOQTY_FORMAT)));
                        foreach (int pct in Percents)
                        {
                            LinkLabel link = MakeLink(pct + "%");
                            // The lambda captures this iteration's currency, available and pct, so
                            // e.g. the 50% link on USD reports USD, its available amount and 50.
                            link.Click += (s, e) => CurrencyClick?.Invoke(this, new BalalncePanelClickedEventArgs(currency, available, pct));
                            flow.Controls.Add(link);
                        }
                    }
                }
                else
                {
                    foreach (MTTradeBalanceField field in _balances.GetItems())
                    {
                        // The field's description is shown when present, else its key.
                        flow.Controls.Add(MakeLabel((string.IsNullOrWhiteSpace(field.Desc) ? field.Key : field.Desc) + ":"));
                        LinkLabel link = MakeLink(field.ValueString);
                        MTTradeBalanceField f = field;
                        link.Click += (s, e) => BalanceClick?.Invoke(this, new BalalncePanelClickedEventArgs(f.Key, f.ValueDouble));
                        flow.Controls.Add(link);
                    }
                }
                RecolorPanel();
            }
            finally
            {
                flow.ResumeLayout();
            }
        }

        private Label MakeLabel(string text) => new Label() { Text = text, AutoSize = true, Margin = new Padding(2, 3, 0, 0) };
        private LinkLabel MakeLink(string text) => new LinkLabel() { Text = text, AutoSize = true, Margin = new Padding(0, 3, 6, 0) };

        /// <summary>Takes the colours of the window it sits in.</summary>
        public void RecolorPanel()
        {
            // Without a parent the panel keeps its own colours.
            Color back = Parent?.BackColor ?? BackColor;
            Color fore = Parent?.ForeColor ?? ForeColor;
            BackColor = flow.BackColor = back;
            foreach (Control c in flow.Controls)
            {
                c.BackColor = back;
                c.ForeColor = fore;
                // Link colours are set too, otherwise LinkLabel keeps its default link colours
                // instead of the window's foreground.
                if (c is LinkLabel link) link.LinkColor = link.ActiveLinkColor = fore;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Base processing runs first; a CustProcessCmdKey handler gets its result and decides
            // the final return value.
            bool result = base.ProcessCmdKey(ref msg, keyData);
            var handler = CustProcessCmdKey;
            return handler != null ? handler(ref msg, keyData, result) : result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both events are unhooked so neither the balances object nor the parent window
                // keeps calling into the disposed panel.
                if (_balances != null) _balances.ItemsChanged -= Balances_ItemsChanged;
                _balances = null;
                var parent = TradeParent;
                if (parent != null) parent.AccountChanged -= Parent_AccountChanged;
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Hosts a horizontal split with the transactions control above and the balances control below, and
 * forwards the window's lifecycle to both controls: layout loading, account changes and closing.
 * The controls are notified after the base window in most of these steps; on closing they are
 * notified before it. Layout state moves through GetParams and SetParams, and the splitter
 * position stored there is applied only in OnLoad. A static pending tab carries the part requested
 * by CreateInThread to the view that loads next, unless an open view of that account takes it
 * first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The account view: one trading account's orders and positions (TradeTransactionsUC, with
    /// live quotes on the positions) above its balances (TradeBalancesUC). The grids follow the
    /// window's account and request their data from its trade streamer.
    /// </summary>
    public class TradeAccountView : TradeWindowBase
    {
        private SplitContainer split;
        private TradeTransactionsUC transactionsUC;
        private TradeBalancesUC balancesUC;
        /// <summary>
        /// Splitter position read from the layout; it is held here because the split's real height
        /// is known only once the form loads.
        /// </summary>
        private int _splitterDistance = 0;

        /// <summary>Active orders are grouped under their symbol's position.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool GroupActiveTrans { get; set; } = true;

        /// <summary>The positions get live quotes.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ActiveQuotes { get; set; } = true;

        /// <summary>When the grids last had to repopulate everything (a new layout or account).</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime LastPopulateEverythingNeeded { get; private set; } = DateTime.UtcNow;

        public static bool AllowMultipleInstancesSTRINGREF { get { return true; } }

        /// <summary>The part of the view a caller asks to be shown (it gets the focus when the view opens).</summary>
        public enum AccountTab
        {
            Transactions,
            Balances
        }

        /// <summary>
        /// Static, so one pending request is shared by all views; it is cleared as soon as a view
        /// consumes it.
        /// </summary>
        private static AccountTab? _requestedTab;

        /// <summary>Opens the account view (as TradeWindowBase.CreateInThread) with the given part focused.</summary>
        public static bool CreateInThread(Type type, string AccountKey, AccountTab tab, bool newInstance = false, Form owner = null,
            MTLayoutTradeBase layout = null, bool synced = false, bool CatchThreadExceptions = true)
        {
            _requestedTab = tab;
            bool ok = TradeWindowBase.CreateInThread(type, AccountKey, newInstance, owner, layout, synced, CatchThreadExceptions);
            // A view of this account that is already open (no new one was made) shows the part at once.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f is TradeAccountView v && !v.IsDisposed && v.IsHandleCreated && v.AccountKey == AccountKey)
                {
                    // The tab is posted to the view's UI thread, and clearing the pending request
                    // stops a view that loads later from applying it as well.
                    v.UIPost((a) => v.ShowTab(tab));
                    _requestedTab = null;
                    break;
                }
            }
            return ok;
        }

        /// <summary>Focuses the orders/positions grid or the balances.</summary>
        public void ShowTab(AccountTab tab)
        {
            if (IsDisposed) return;
            if (tab == AccountTab.Balances) balancesUC.Focus(); else transactionsUC.Focus();
        }

        public TradeAccountView() : this(null)
        {
        }

        public TradeAccountView(MTLayoutBase _layout) : base(_layout)
        {
            split = new SplitContainer() { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, Name = "split" };
            transactionsUC = new TradeTransactionsUC() { Dock = DockStyle.Fill, Name = "transactionsUC" };
            balancesUC = new TradeBalancesUC() { Dock = DockStyle.Fill, Name = "balancesUC" };
            split.Panel1.Controls.Add(transactionsUC);
            split.Panel2.Controls.Add(balancesUC);
            panelMain.Controls.Add(split);
            // In the designer only the controls are built; no parent link, shortcuts or layout are
            // applied.
            if (DesignTimeHelper.IsInDesignMode) return;

            transactionsUC.MTParent = this;
            balancesUC.MTParent = this;
            ShortcutSections = new MTShortcuts.Section[] { MTShortcuts.Section.TradeTicket };
            if (_layout != null)
            {
                SetParams(_layout, true);
                // During a layout reload this call is skipped here, so OnLayoutLoaded is left to
                // run later rather than once per window.
                if (!MTSettings.CurrentApp.InLayoutReload) OnLayoutLoaded();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A stored distance is used only when it lies strictly between 0 and the split's
            // height; otherwise two thirds of the height is used with a floor of 50, so a height
            // of 600 gives 400 and a height of 60 gives 50.
            split.SplitterDistance = _splitterDistance > 0 && _splitterDistance < split.Height ? _splitterDistance : Math.Max(50, split.Height * 2 / 3);
            AccountTab? tab = _requestedTab;
            _requestedTab = null;
            if (tab.HasValue) ShowTab(tab.Value);
        }

        protected override void OnLayoutLoaded()
        {
            // Stamped before the base and the child controls run, so they see the new time while
            // they repopulate.
            LastPopulateEverythingNeeded = DateTime.UtcNow;
            base.OnLayoutLoaded();
            transactionsUC.ForceParentLayoutLoaded(this, EventArgs.Empty);
            balancesUC.ForceParentLayoutLoaded(this, EventArgs.Empty);
        }

        public override int DisplayGroup { get { return 30; } }

        // the popup menu works on the grid's selection and carries its edit/cancel items, as the trade admin windows do
        public override List<MTSymbol> MainActionSymbols { get { return transactionsUC.MainActionSymbols; } }

        public override void PopulateMainPopupMenu(ContextMenuStrip menu, List<MTSymbol> Symbols = null, List<MTShortcuts.Action> ExcludeItems = null)
        {
            base.PopulateMainPopupMenu(menu, Symbols, ExcludeItems);
            // Base items come first; the grid's items follow and default to the grid's selected
            // symbols when no symbols are passed in.
            transactionsUC.PopulateMainPopupMenu(menu, Symbols ?? MainActionSymbols, ExcludeItems);
        }

        public override void _setCaption()
        {
            // With no account the caption ends in ": ".
            Text = MTTranslate.Main.GetMiscString("ACCOUNTVIEW", "Account View", true) + ": " + (Account == null ? "" : Account.Name);
        }

        /// <summary>
        /// Including InstanceID lets several views of the same account keep separate stored
        /// identities.
        /// </summary>
        public override string StoredID { get { return MTContentWindow.GenerateStoredID(this.GetType(), AccountKey, InstanceID); } }

        protected override bool OnAccountChanging(TradeAccount oldAccount, TradeAccount newAccount)
        {
            bool ok = base.OnAccountChanging(oldAccount, newAccount);
            // The non-short-circuit &= still calls both controls when the base refuses; the change
            // goes ahead only if all three agree.
            ok &= transactionsUC.OnAccountChanging(oldAccount, newAccount);
            ok &= balancesUC.OnAccountChanging(oldAccount, newAccount);
            return ok;
        }

        protected override void OnAccountChanged(TradeAccount oldAccount, TradeAccount newAccount)
        {
            base.OnAccountChanged(oldAccount, newAccount);
            LastPopulateEverythingNeeded = DateTime.UtcNow;
            transactionsUC.OnAccountChanged(oldAccount, newAccount);
            balancesUC.OnAccountChanged(oldAccount, newAccount);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The child controls are told before the base closes the window.
            transactionsUC.OnParentFormClosed();
            balancesUC.OnParentFormClosed();
            base.OnFormClosed(e);
        }

        #region Layout
        protected override MTLayoutBase GetNewParamsObj() { return new MTLayoutTradeAccountView(); }

        protected override MTLayoutBase GetParams()
        {
            // When the base layout is not the account-view kind, it is wrapped in one so that the
            // fields below can be set.
            var p = base.GetParams() as MTLayoutTradeAccountView ?? new MTLayoutTradeAccountView(base.GetParams());
            p.AccountKey = AccountKey;
            p.KeepAccountLinked = KeepAccountLinked;
            p.GroupActiveTrans = GroupActiveTrans;
            p.ActiveQuotes = ActiveQuotes;
            p.SplitterDistance = split.SplitterDistance;
            return p;
        }

        protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            var baseValue = base.SetParams(value, InUIThread);
            if (baseValue is MTLayoutTradeBase tb)
                AccountKey = Streamer.StreamerSystem.ValidateAccountKey(tb.AccountKey);
            if (baseValue is MTLayoutTradeAccountView av)
            {
                KeepAccountLinked = av.KeepAccountLinked;
                GroupActiveTrans = av.GroupActiveTrans;
                ActiveQuotes = av.ActiveQuotes;
                // Only stored here; OnLoad applies it once the split has a height.
                _splitterDistance = av.SplitterDistance;
            }
            else if (baseValue != null)
            {
                // A layout of another kind is wrapped with the view's current settings, and the
                // wrapper is what is returned; its splitter distance is not set from the view.
                baseValue = new MTLayoutTradeAccountView(baseValue) { AccountKey = AccountKey, GroupActiveTrans = GroupActiveTrans, ActiveQuotes = ActiveQuotes };
            }
            return baseValue;
        }
        #endregion
    }
}

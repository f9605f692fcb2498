using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using C1.Win.C1Command;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The trade ticket's controls: the Stock, Option, Future and Any tabs (each holds the ticket
    /// panel of its symbol type), the balances, quote and quantity strips above them, the broker's
    /// notice below, and the View ribbon tab (what to show, font size, clear, settings, hotkeys
    /// and saved orders).
    /// </summary>
    public partial class TradeTicketWindow
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Tabs = new C1.Win.C1Command.C1DockingTab();
            this.TabPageStock = new C1.Win.C1Command.C1DockingTabPage();
            this.TabPageOption = new C1.Win.C1Command.C1DockingTabPage();
            this.TabPageFuture = new C1.Win.C1Command.C1DockingTabPage();
            this.TabPageAny = new C1.Win.C1Command.C1DockingTabPage();
            this.balancesPanel = new BalancesPanel();
            this.quotePanel = new QuotePanel();
            this.qtyPanel = new TradeQTYTabs();
            this.labelTradeNotice = new System.Windows.Forms.LinkLabel();
            this.WindowToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip(this.components);
            this.ribTabView = new C1.Win.C1Ribbon.RibbonTab();
            this.ribbonGroupDisplay = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribCBShowQuote = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribCBShowBalances = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribCBShowQTYTabs = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribCBShowSavedOrders = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribbonSeparator2 = new C1.Win.C1Ribbon.RibbonSeparator();
            this.ribCBShowHalfX2 = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribCBShowCancelAll = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribCBShowDisplaySize = new C1.Win.C1Ribbon.RibbonCheckBox();
            this.ribSeparatorFontSize = new C1.Win.C1Ribbon.RibbonSeparator();
            this.ribBtFontGrow = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtFontShrink = new C1.Win.C1Ribbon.RibbonButton();
            this.ribbonGroup2 = new C1.Win.C1Ribbon.RibbonGroup();
            this.ribBtClear = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtSettings = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtHotkeys = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtSavedOrders = new C1.Win.C1Ribbon.RibbonButton();
            this.SuspendLayout();
            //
            // Tabs
            //
            this.Tabs.Controls.Add(this.TabPageStock);
            this.Tabs.Controls.Add(this.TabPageOption);
            this.Tabs.Controls.Add(this.TabPageFuture);
            this.Tabs.Controls.Add(this.TabPageAny);
            this.Tabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Tabs.Name = "Tabs";
            this.Tabs.TabIndex = 0;
            this.TabPageStock.Name = "TabPageStock";
            this.TabPageStock.Text = "Stock";
            this.TabPageStock.TabIndex = 0;
            this.TabPageOption.Name = "TabPageOption";
            this.TabPageOption.Text = "Option";
            this.TabPageOption.TabIndex = 1;
            this.TabPageFuture.Name = "TabPageFuture";
            this.TabPageFuture.Text = "Future";
            this.TabPageFuture.TabIndex = 2;
            this.TabPageAny.Name = "TabPageAny";
            this.TabPageAny.Text = "Any";
            this.TabPageAny.TabIndex = 3;
            //
            // balancesPanel, quotePanel, qtyPanel
            //
            this.balancesPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.balancesPanel.Name = "balancesPanel";
            this.balancesPanel.TabIndex = 1;
            this.quotePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.quotePanel.Name = "quotePanel";
            this.quotePanel.TabIndex = 2;
            this.qtyPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.qtyPanel.Name = "qtyPanel";
            this.qtyPanel.TabIndex = 3;
            //
            // labelTradeNotice
            //
            this.labelTradeNotice.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelTradeNotice.Name = "labelTradeNotice";
            this.labelTradeNotice.Height = 30;
            this.labelTradeNotice.Visible = false;
            //
            // panelMain (of TradeWindowBase)
            //
            this.panelMain.Controls.Add(this.Tabs);
            this.panelMain.Controls.Add(this.labelTradeNotice);
            this.panelMain.Controls.Add(this.qtyPanel);
            this.panelMain.Controls.Add(this.quotePanel);
            this.panelMain.Controls.Add(this.balancesPanel);
            //
            // ribbon: View tab
            //
            this.ribTabView.Name = "ribTabView";
            this.ribTabView.Text = "View";
            this.ribTabView.Groups.Add(this.ribbonGroupDisplay);
            this.ribTabView.Groups.Add(this.ribbonGroup2);
            this.ribbonGroupDisplay.Name = "ribbonGroupDisplay";
            this.ribbonGroupDisplay.Text = "Display";
            this.ribbonGroupDisplay.Items.Add(this.ribCBShowQuote);
            this.ribbonGroupDisplay.Items.Add(this.ribCBShowBalances);
            this.ribbonGroupDisplay.Items.Add(this.ribCBShowQTYTabs);
            this.ribbonGroupDisplay.Items.Add(this.ribCBShowSavedOrders);
            this.ribbonGroupDisplay.Items.Add(this.ribbonSeparator2);
            this.ribbonGroupDisplay.Items.Add(this.ribCBShowHalfX2);
            this.ribbonGroupDisplay.Items.Add(this.ribCBShowCancelAll);
            this.ribbonGroupDisplay.Items.Add(this.ribCBShowDisplaySize);
            this.ribbonGroupDisplay.Items.Add(this.ribSeparatorFontSize);
            this.ribbonGroupDisplay.Items.Add(this.ribBtFontGrow);
            this.ribbonGroupDisplay.Items.Add(this.ribBtFontShrink);
            this.ribCBShowQuote.Name = "ribCBShowQuote";
            this.ribCBShowQuote.Text = "Quote";
            this.ribCBShowQuote.Checked = true;
            this.ribCBShowQuote.Click += new System.EventHandler(this.ribCBShowQuote_Click);
            this.ribCBShowBalances.Name = "ribCBShowBalances";
            this.ribCBShowBalances.Text = "Balances";
            this.ribCBShowBalances.Checked = true;
            this.ribCBShowBalances.Click += new System.EventHandler(this.ribCBShowBalances_Click);
            this.ribCBShowQTYTabs.Name = "ribCBShowQTYTabs";
            this.ribCBShowQTYTabs.Text = "Quantity Tabs";
            this.ribCBShowQTYTabs.Checked = true;
            this.ribCBShowQTYTabs.Click += new System.EventHandler(this.ribCBShowQTYTabs_Click);
            this.ribCBShowSavedOrders.Name = "ribCBShowSavedOrders";
            this.ribCBShowSavedOrders.Text = "Saved Orders";
            this.ribCBShowSavedOrders.Click += new System.EventHandler(this.ribCBShowSavedOrders_Click);
            this.ribbonSeparator2.Name = "ribbonSeparator2";
            this.ribCBShowHalfX2.Name = "ribCBShowHalfX2";
            this.ribCBShowHalfX2.Text = "Half / x2";
            this.ribCBShowHalfX2.Click += new System.EventHandler(this.ribCBShowHalfX2_Click);
            this.ribCBShowCancelAll.Name = "ribCBShowCancelAll";
            this.ribCBShowCancelAll.Text = "Cancel All";
            this.ribCBShowCancelAll.Checked = true;
            this.ribCBShowCancelAll.Click += new System.EventHandler(this.ribCBShowCancelAll_Click);
            this.ribCBShowDisplaySize.Name = "ribCBShowDisplaySize";
            this.ribCBShowDisplaySize.Text = "Display Size";
            this.ribCBShowDisplaySize.Checked = true;
            this.ribCBShowDisplaySize.Click += new System.EventHandler(this.ribCBShowDisplaySize_Click);
            this.ribSeparatorFontSize.Name = "ribSeparatorFontSize";
            this.ribBtFontGrow.Name = "ribBtFontGrow";
            this.ribBtFontGrow.Text = "A+";
            this.ribBtFontGrow.ToolTip = "Larger font";
            this.ribBtFontGrow.Click += new System.EventHandler(this.ribBtFontGrow_Click);
            this.ribBtFontShrink.Name = "ribBtFontShrink";
            this.ribBtFontShrink.Text = "A-";
            this.ribBtFontShrink.ToolTip = "Smaller font";
            this.ribBtFontShrink.Click += new System.EventHandler(this.ribBtFontShrink_Click);
            this.ribbonGroup2.Name = "ribbonGroup2";
            this.ribbonGroup2.Text = "Ticket";
            this.ribbonGroup2.Items.Add(this.ribBtClear);
            this.ribbonGroup2.Items.Add(this.ribBtSettings);
            this.ribbonGroup2.Items.Add(this.ribBtHotkeys);
            this.ribbonGroup2.Items.Add(this.ribBtSavedOrders);
            this.ribBtClear.Name = "ribBtClear";
            this.ribBtClear.Text = "Clear";
            this.ribBtClear.ToolTip = "Clear the ticket";
            this.ribBtClear.Click += new System.EventHandler(this.ribBtClear_Click);
            this.ribBtSettings.Name = "ribBtSettings";
            this.ribBtSettings.Text = "Settings";
            this.ribBtSettings.ToolTip = "Trading settings";
            this.ribBtSettings.Click += new System.EventHandler(this.ribBtSettings_Click);
            this.ribBtHotkeys.Name = "ribBtHotkeys";
            this.ribBtHotkeys.Text = "Hotkeys";
            this.ribBtHotkeys.ToolTip = "Edit hotkeys";
            this.ribBtHotkeys.Click += new System.EventHandler(this.ribBtHotkeys_Click);
            this.ribBtSavedOrders.Name = "ribBtSavedOrders";
            this.ribBtSavedOrders.Text = "Saved Orders";
            this.ribBtSavedOrders.ToolTip = "Run, send, drop, edit or delete a saved order, or save the ticket's order";
            this.ribBtSavedOrders.Click += new System.EventHandler(this.ribBtSavedOrders_Click);
            this.Ribbon.Tabs.Add(this.ribTabView);
            //
            // TradeTicketWindow
            //
            this.ClientSize = new System.Drawing.Size(740, 380);
            this.Name = "TradeTicketWindow";
            this.Text = "Trade Ticket";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HookHotkeys(false);
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>The hotkeys object whose ItemsChanged this window listens to (null before sign-in).</summary>
        private MTHotkeys _hookedHotkeys;

        /// <summary>
        /// Listens to the signed-in user's hotkeys (or stops listening). MTSettings.Hotkeys is null
        /// before sign-in and is a new object after another user signs in, so this is called
        /// again when the saved orders are used.
        /// </summary>
        private void HookHotkeys(bool hook)
        {
            MTHotkeys now = hook ? MTSettings.Hotkeys : null;
            if (ReferenceEquals(now, _hookedHotkeys)) return;
            if (_hookedHotkeys != null) _hookedHotkeys.ItemsChanged -= Hotkeys_ItemsChanged;
            _hookedHotkeys = now;
            if (_hookedHotkeys != null) _hookedHotkeys.ItemsChanged += Hotkeys_ItemsChanged;
        }

        #region Handlers the controls above use
        private void ribCBShowSavedOrders_Click(object sender, EventArgs e)
        {
            if (ribCBShowSavedOrders.Checked && !MTSettings.ACCOUNT_AllowSavedOrders)
            {
                ribCBShowSavedOrders.Checked = false;
                return;
            }
            var Y = Tabs.Location.Y;
            orderTypePanel.Visible = ribCBShowSavedOrders.Checked;
            Height += (Tabs.Location.Y - Y);
            UpdatePanelPositions();
        }

        private void ribBtHotkeys_Click(object sender, EventArgs e)
        {
            PRIRONOR.SettingsUI.SettingsWindow.ShowOnlyThePanel = MTSettings.IsSettingsWindowOpen == false || MTSettings.IsSettingsWindowOpenWithNoMenu == true;
            MTSettings.ShowSettingsWindow(typeof(PRIRONOR.SettingsUI.SettingsTradingHotkeys), null);
        }

        private void ribBtSavedOrders_Click(object sender, EventArgs e)
        {
            StoredOrderDropdown.ShowStoredOrders(this, (dltResult, actions, storedOrderID) =>
            {
                DoSavedOrders(actions, storedOrderID);
            }, StoredOrderDropdownActions.Base | StoredOrderDropdownActions.Save, default(Point), ToolStripDropDownDirection.BelowRight);
        }

        /// <summary>Runs a saved order action picked from the saved orders menu or the order type panel.</summary>
        private void DoSavedOrders(StoredOrderDropdownActions action, string ID)
        {
            // The saved orders belong to the signed-in user: none before sign-in.
            if (MTSettings.Hotkeys == null)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Info, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, "Sign in to use saved orders.");
                return;
            }
            HookHotkeys(true);
            switch (action)
            {
                case StoredOrderDropdownActions.New:
                    SaveSavedOrder(null, null, false);
                    break;
                case StoredOrderDropdownActions.Save:
                    SaveSavedOrder(ID, null, false);
                    break;
                case StoredOrderDropdownActions.Edit:
                    SaveSavedOrder(ID, null, true);
                    break;
                case StoredOrderDropdownActions.Drop:
                case StoredOrderDropdownActions.Send:
                    {
                        MTHotkeyRec rec = MTSettings.Hotkeys.GetItem(ID);
                        if (rec == null) break;
                        // Drop puts the order into the ticket; Send sends it. Each Order command of
                        // the saved order is switched accordingly (the stored order is kept as it is).
                        JObjectSetSendDrop(rec, action == StoredOrderDropdownActions.Send, out string json);
                        JSONPaste(json, false, true, rec.UniqueID);
                    }
                    break;
                case StoredOrderDropdownActions.Default:
                    {
                        MTHotkeyRec rec = MTSettings.Hotkeys.GetItem(ID);
                        if (rec != null) JSONPaste(rec.JSON.ToString(), false, true, rec.UniqueID);
                    }
                    break;
                case StoredOrderDropdownActions.Delete:
                    {
                        MTHotkeyRec rec = MTSettings.Hotkeys.GetItem(ID);
                        if (rec == null) break;
                        DialogResult answer = PRIRONOR.TaskDialog.TaskDialog.ShowTaskDialogBox(this, "Delete Saved Order", "Delete Saved Order named \"" + rec.ShortDesc + "\"?", "", null, null, null, null, null,
                            PRIRONOR.TaskDialog.eTaskDialogButtons.OKCancel, PRIRONOR.TaskDialog.eSysIcons.Warning, PRIRONOR.TaskDialog.eSysIcons.Question, 1, null, false);
                        if (answer == DialogResult.OK) MTSettings.Hotkeys.Remove(ID);
                    }
                    break;
            }
        }

        private static void JObjectSetSendDrop(MTHotkeyRec rec, bool send, out string json)
        {
            Newtonsoft.Json.Linq.JObject copy = (Newtonsoft.Json.Linq.JObject)rec.JSON.DeepClone();
            foreach (Newtonsoft.Json.Linq.JToken t in copy.SelectTokens("$..Order").ToList())
            {
                if (t is Newtonsoft.Json.Linq.JObject order)
                {
                    order["Send"] = send ? "true" : "false";
                    order["Drop"] = send ? "false" : "true";
                }
            }
            json = copy.ToString();
        }

        /// <summary>Shows the tabs of the symbol types the account trades (all when it says nothing), keeping the selected one when it stays.</summary>
        private void UpdateVisibleTabs()
        {
            if (InUpdateVisibleTabs) return;
            InUpdateVisibleTabs = true;
            try
            {
                int current = CurrentTab;
                SymbolType supported = SymbolType.ALL_TYPES;
                if (Account != null)
                {
                    MTTradeTicketSettings settings = null;
                    if (MTSettings.GetTradeTicketSettings(Account, SymbolType.Any, out settings) && settings != null && settings.SymbolType != SymbolType.Any)
                        supported = settings.SymbolType;
                }
                var pages = new[] {
                    Tuple.Create(TabPageStock, SymbolType.Stock),
                    Tuple.Create(TabPageOption, SymbolType.Option),
                    Tuple.Create(TabPageFuture, SymbolType.Future | SymbolType.CFD) };
                foreach (var p in pages)
                    p.Item1.TabVisible = (supported & p.Item2) != 0;
                TabPageAny.TabVisible = true;
                if (!Tabs.TabPages.Cast<C1DockingTabPage>().Any(t => t.TabVisible && t.TabIndex == current))
                    current = 3;
                SelectTab(current);
            }
            finally
            {
                InUpdateVisibleTabs = false;
            }
        }

        /// <summary>The tooltips of the font buttons say the size the font would go to.</summary>
        private void UpdateFontTootips()
        {
            if (ribBtFontGrow == null) return;
            float size = BaseFontSize + FontSizeIncrease;
            ribBtFontGrow.ToolTip = string.Format("Larger font ({0:0.#} pt)", size + 1);
            ribBtFontShrink.ToolTip = string.Format("Smaller font ({0:0.#} pt)", Math.Max(1, size - 1));
            ribBtFontShrink.Enabled = size > 6;
        }

        /// <summary>The window's own controls take the colours of the new style.</summary>
        private void Recolor(C1.Win.C1Ribbon.VisualStyle newStyle)
        {
            PRIRONOR.RegWin.MTRibbonForm.SwitchToStyleOrTheme(this.Tabs, newStyle);
            Tabs.VisualStyle = PRIRONOR.RegWin.MTRibbonForm.CommandVisualStyle(newStyle);
            labelTradeNotice.BackColor = panelMain.BackColor;
            labelTradeNotice.LinkColor = labelTradeNotice.ForeColor = panelMain.ForeColor;
        }
        #endregion
    }
}

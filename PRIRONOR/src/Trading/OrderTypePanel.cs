/*
 * Builds a single-row strip of toggle buttons for order types, a conditional-type list, a
 * saved-orders menu button and two option checkboxes. The type buttons start hidden;
 * UpdateEnabledOrderTypes shows those allowed by a flag mask and not excluded for the window.
 * CurrentOrderType keeps one button down and recolours the strip. A type button click is passed on
 * as the panel's own Click, while the conditional list and the saved-orders menu both report
 * through AdvancedOrderTypeChanged. The _inUpdate flag marks list changes made from code so the
 * selection handler ignores them.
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
    /// The order type strip of the chart, DOM, Level II and ticket windows: one button per order
    /// type the account allows (less the types excluded for the window), a conditional type list
    /// and the saved orders menu (run, send, drop, edit, delete). Picking a conditional type or a
    /// saved order raises AdvancedOrderTypeChanged.
    /// </summary>
    public class OrderTypePanel : UserControl
    {
        /// <summary>What was picked: a conditional type, or a saved order and what to do with it.</summary>
        public class CMBClickEventArgs : EventArgs
        {
            /// <summary>
            /// Used for a conditional-type pick; SavedOrderID stays null and SavedOrderAction keeps
            /// its default value.
            /// </summary>
            public CMBClickEventArgs(OrderConditionalType conditionalType, bool forced, Point screenPosition)
            {
                ConditionalType = conditionalType;
                Forced = forced;
                ScreenPosition = screenPosition;
            }

            /// <summary>
            /// Used for a saved-order pick; ConditionalType and Forced keep their default values,
            /// so handlers must know which kind they received.
            /// </summary>
            public CMBClickEventArgs(string savedOrderID, StoredOrderDropdownActions savedOrderAction, Point screenPosition)
            {
                SavedOrderID = savedOrderID;
                SavedOrderAction = savedOrderAction;
                ScreenPosition = screenPosition;
            }

            public OrderConditionalType ConditionalType { get; private set; }
            public bool Forced { get; private set; }
            /// <summary>
            /// Bottom-left corner of the list or the saved-orders button in screen coordinates, so
            /// a handler can open a popup just below it.
            /// </summary>
            public Point ScreenPosition { get; private set; }
            public string SavedOrderID { get; private set; }
            public StoredOrderDropdownActions SavedOrderAction { get; private set; }
        }

        /// <summary>
        /// Sets the order of the buttons in the strip. These values are tested with bitwise AND
        /// against account and exclude masks, so each one acts as a flag.
        /// </summary>
        private static readonly OrderType[] PanelTypes = new OrderType[] {
            OrderType.Market, OrderType.Limit, OrderType.StopMarket, OrderType.StopLimit, OrderType.TStop,
            OrderType.TStopDLR, OrderType.TStopPT, OrderType.TStopLimit, OrderType.MOO, OrderType.MOC,
            OrderType.LOO, OrderType.LOC, OrderType.Bracket };

        private FlowLayoutPanel flow;
        /// <summary>
        /// One button per PanelTypes entry; each button's Tag also holds its type, which the shared
        /// click handler reads.
        /// </summary>
        private Dictionary<OrderType, CheckBox> typeButtons = new Dictionary<OrderType, CheckBox>();
        private ComboBox cmbConditional;
        private Button btSavedOrders;
        private CheckBox cbRemember, cbClearAfter;
        private ToolTip toolTip = new ToolTip();
        /// <summary>
        /// None matches no button, so no button is down until a type is set.
        /// </summary>
        private OrderType _currentOrderType = OrderType.None;
        private OrderConditionalType _currentConditional = OrderConditionalType.None;
        /// <summary>
        /// Set while code rewrites the list's items or selection; the selection handler returns
        /// early while it is set.
        /// </summary>
        private bool _inUpdate = false;

        public event EventHandler<CMBClickEventArgs> AdvancedOrderTypeChanged;
        public event EventHandler ClearAfterOrderChanged;

        public OrderTypePanel()
        {
            // WrapContents false keeps every control on the single 24-pixel row.
            flow = new FlowLayoutPanel() { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = false };
            foreach (OrderType type in PanelTypes)
            {
                CheckBox cb = new CheckBox()
                {
                    Appearance = Appearance.Button,
                    AutoSize = true,
                    Text = EnumUtil.GetEnumString(type),
                    Tag = type,
                    Margin = new Padding(1, 0, 1, 0),
                    Visible = false
                };
                cb.Click += TypeButton_Click;
                typeButtons[type] = cb;
                flow.Controls.Add(cb);
            }
            cmbConditional = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 170, Margin = new Padding(4, 0, 1, 0) };
            // Enum.GetValues repeats a value for each name that shares it; Distinct leaves one
            // list item per value.
            foreach (OrderConditionalType ct in Enum.GetValues(typeof(OrderConditionalType)).Cast<OrderConditionalType>().Distinct())
                cmbConditional.Items.Add(ct);
            // Items stay enum values, so IndexOf matches by value; only their text is formatted,
            // with None shown as "Standard".
            cmbConditional.Format += (s, e) => e.Value = (OrderConditionalType)e.ListItem == OrderConditionalType.None ? "Standard" : EnumUtil.GetEnumLongDescription((OrderConditionalType)e.ListItem);
            cmbConditional.SelectedIndex = 0;
            cmbConditional.SelectionChangeCommitted += CmbConditional_SelectionChangeCommitted;
            flow.Controls.Add(cmbConditional);

            btSavedOrders = new Button() { Text = "Saved Orders \u25BE", AutoSize = true, Margin = new Padding(4, 0, 1, 0) };
            btSavedOrders.Click += BtSavedOrders_Click;
            flow.Controls.Add(btSavedOrders);

            cbRemember = new CheckBox() { Text = "Remember", AutoSize = true, Margin = new Padding(4, 2, 1, 0) };
            cbClearAfter = new CheckBox() { Text = "Clear after order", AutoSize = true, Margin = new Padding(4, 2, 1, 0) };
            // Raised for changes made through ClearAfterOrder as well as for user clicks.
            cbClearAfter.CheckedChanged += (s, e) => ClearAfterOrderChanged?.Invoke(this, EventArgs.Empty);
            flow.Controls.Add(cbRemember);
            flow.Controls.Add(cbClearAfter);
            Controls.Add(flow);
            Height = 24;
        }

        #region Properties
        /// <summary>
        /// Hiding also hides every type button. Showing only shows the list; the buttons come back
        /// on the next UpdateEnabledOrderTypes call, which reads this property.
        /// </summary>
        public bool ShowOrderTypes
        {
            get => cmbConditional.Visible;
            set
            {
                cmbConditional.Visible = value;
                foreach (var cb in typeButtons.Values) if (!value) cb.Visible = false;
            }
        }

        public bool ShowSavedOrderButtons
        {
            get => btSavedOrders.Visible;
            set => btSavedOrders.Visible = value;
        }

        /// <summary>Keep the picked conditional type after an order is sent.</summary>
        public bool RememberOrderTypes
        {
            get => cbRemember.Checked;
            set => cbRemember.Checked = value;
        }

        /// <summary>Clear the conditional order once it is sent.</summary>
        public bool ClearAfterOrder
        {
            get => cbClearAfter.Checked;
            set => cbClearAfter.Checked = value;
        }

        /// <summary>
        /// The getter reads the list's tip. The setter turns each "&lt;br&gt;" into a line break
        /// and gives the same text to the list and the saved-orders button.
        /// </summary>
        public string OrderTypeTooltip
        {
            get => toolTip.GetToolTip(cmbConditional);
            set
            {
                toolTip.SetToolTip(cmbConditional, value?.ReplaceAll("<br>", "\r\n"));
                toolTip.SetToolTip(btSavedOrders, value?.ReplaceAll("<br>", "\r\n"));
            }
        }

        /// <summary>The order type whose button is down.</summary>
        public OrderType CurrentOrderType
        {
            get => _currentOrderType;
            set
            {
                _currentOrderType = value;
                // Checks the button for value and unchecks all others; a value without a button,
                // such as None, leaves every button up.
                foreach (var pair in typeButtons) pair.Value.Checked = pair.Key == value;
                UpdateButtonColors();
            }
        }

        /// <summary>The conditional type shown in the list.</summary>
        public OrderConditionalType CurrentOrderTypeValue
        {
            get => _currentConditional;
            set
            {
                _currentConditional = value;
                _inUpdate = true;
                try
                {
                    // A value that is not listed selects the first item, yet _currentConditional
                    // keeps the value given.
                    int idx = cmbConditional.Items.IndexOf(value);
                    cmbConditional.SelectedIndex = idx < 0 ? 0 : idx;
                }
                finally { _inUpdate = false; }
            }
        }
        #endregion

        /// <summary>Shows the buttons of the types the account allows, less the types excluded under excludeKey.</summary>
        public void UpdateEnabledOrderTypes(OrderType enabledTypes, string excludeKey)
        {
            // Exclusions are read from settings per window key, so each kind of window can hide
            // its own set.
            OrderType excluded = MTSettings.GetOrderTypePanelExcludes(excludeKey);
            bool show = ShowOrderTypes;
            foreach (var pair in typeButtons)
                pair.Value.Visible = show && (enabledTypes & pair.Key) != 0 && (excluded & pair.Key) == 0;
        }

        /// <summary>Lists only the conditional types the account allows.</summary>
        public void UpdateEnabledConditionalTypes(OrderConditionalType enabledTypes)
        {
            _inUpdate = true;
            try
            {
                cmbConditional.Items.Clear();
                // None is always kept, so the list is never empty and index 0 is always valid.
                foreach (OrderConditionalType ct in Enum.GetValues(typeof(OrderConditionalType)).Cast<OrderConditionalType>().Distinct())
                    if (ct == OrderConditionalType.None || (enabledTypes & ct) != 0)
                        cmbConditional.Items.Add(ct);
                // Keeps the earlier pick if it is still allowed, otherwise falls back to the first
                // item; _currentConditional is not changed either way.
                int idx = cmbConditional.Items.IndexOf(_currentConditional);
                cmbConditional.SelectedIndex = idx < 0 ? 0 : idx;
            }
            finally { _inUpdate = false; }
        }

        /// <summary>Colours the buttons from the theme: the current type stands out.</summary>
        public void UpdateButtonColors()
        {
            // Takes the parent's colours when there is a parent, otherwise the panel's own
            // colours.
            Color back = Parent?.BackColor ?? BackColor;
            Color fore = Parent?.ForeColor ?? ForeColor;
            BackColor = flow.BackColor = back;
            foreach (var pair in typeButtons)
            {
                bool current = pair.Key == _currentOrderType;
                pair.Value.BackColor = current ? SystemColors.Highlight : back;
                pair.Value.ForeColor = current ? SystemColors.HighlightText : fore;
            }
            // The checkboxes only take the text colour; their background comes from the flow
            // panel.
            cbRemember.ForeColor = cbClearAfter.ForeColor = fore;
        }

        private void TypeButton_Click(object sender, EventArgs e)
        {
            // The setter overrides the CheckBox's own toggle, so clicking the button that is
            // already down leaves it down.
            CurrentOrderType = (OrderType)((Control)sender).Tag;
            // Raising Click after the type is set lets handlers read the new CurrentOrderType.
            OnClick(e);   // the trade windows take the chosen type on the panel's Click
        }

        private void CmbConditional_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (_inUpdate || cmbConditional.SelectedItem == null) return;
            _currentConditional = (OrderConditionalType)cmbConditional.SelectedItem;
            // Screen point just below the list's left edge.
            Point pos = cmbConditional.PointToScreen(new Point(0, cmbConditional.Height));
            // Picks from the list always pass Forced as true.
            AdvancedOrderTypeChanged?.Invoke(this, new CMBClickEventArgs(_currentConditional, true, pos));
        }

        /// <summary>The saved orders menu: each saved order with what can be done with it.</summary>
        private void BtSavedOrders_Click(object sender, EventArgs e)
        {
            // A new menu is built on each click, so it lists the saved orders as they are now.
            ContextMenuStrip menu = new ContextMenuStrip();
            var hotkeys = MTSettings.Hotkeys;
            // A missing hotkey store or a null list gives an empty list, which shows one disabled
            // placeholder item.
            var saved = hotkeys?.GetSavedOrders() ?? new List<MTHotkeyRec>();
            Point pos = btSavedOrders.PointToScreen(new Point(0, btSavedOrders.Height));
            if (saved.Count == 0)
                menu.Items.Add(new ToolStripMenuItem("(no saved orders)") { Enabled = false });
            foreach (MTHotkeyRec rec in saved)
            {
                // Records without a short description are shown by their unique ID.
                ToolStripMenuItem item = new ToolStripMenuItem(rec.ShortDesc ?? rec.UniqueID);
                // Copied to a local so each record's lambdas capture that record's ID.
                string id = rec.UniqueID;
                // Clicking the record itself, not one of its sub-items, sends the Default action.
                item.Click += (s, a) => AdvancedOrderTypeChanged?.Invoke(this, new CMBClickEventArgs(id, StoredOrderDropdownActions.Default, pos));
                foreach (StoredOrderDropdownActions action in new[] { StoredOrderDropdownActions.Send, StoredOrderDropdownActions.Drop, StoredOrderDropdownActions.Edit, StoredOrderDropdownActions.Delete })
                {
                    // Each sub-item's lambda captures its own action.
                    StoredOrderDropdownActions act = action;
                    item.DropDownItems.Add(action.ToString(), null, (s, a) => AdvancedOrderTypeChanged?.Invoke(this, new CMBClickEventArgs(id, act, pos)));
                }
                menu.Items.Add(item);
            }
            // Disposal is queued with BeginInvoke so the menu is not disposed while its own Closed
            // event is still running.
            menu.Closed += (s, a) => BeginInvoke(new Action(menu.Dispose));
            menu.Show(pos);
        }

        protected override void Dispose(bool disposing)
        {
            // The tooltip is not a child control, so the panel disposes it here; child controls
            // are disposed by the base class.
            if (disposing) toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}

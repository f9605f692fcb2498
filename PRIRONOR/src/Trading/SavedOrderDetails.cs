/*
 * Builds a modeless editor whose grid holds one row per leg of a saved order, with the first row
 * as the main leg, next to a combo for the conditional type. ShowSavedOrders constructs the form,
 * places it on screen and shows it. The constructor fills the rows through AddRow and locks them
 * through ApplyRowLocks according to the component flags. Answer is the single exit: on OK it
 * rebuilds the legs of a fresh order from the rows, on Cancel it returns the untouched order. The
 * _answered flag stops the FormClosed handler from calling the callback a second time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The saved-order editor a window (DOM, Level II) opens under its conditional-order button:
    /// the conditional type and the legs of the window's saved order (action, type, quantity,
    /// limit and stop price). Which parts can be changed follows the SavedOrderComponents given
    /// (Main: the first leg; Conditional: the type and the other legs). OK hands a copy of the
    /// edited order to the callback; Cancel or closing hands back the order as it was.
    /// </summary>
    public class SavedOrderDetails : Form
    {
        /// <summary>
        /// Only these actions and types appear in the grid's combo cells; AddRow maps any other leg
        /// value onto one of them so the cell holds an item from its list.
        /// </summary>
        private static readonly OrderAction[] Actions = { OrderAction.Buy, OrderAction.Sell, OrderAction.Short, OrderAction.Cover };
        private static readonly OrderType[] Types = { OrderType.Market, OrderType.Limit, OrderType.StopMarket, OrderType.StopLimit, OrderType.TStop, OrderType.TStopPT, OrderType.TStopLimit };

        /// <summary>
        /// Never null: a missing order is replaced by an empty one, which has no legs, so the
        /// constructor adds a default Buy Limit row.
        /// </summary>
        private readonly Order _order;
        private readonly string _symbol;
        private readonly SavedOrderComponents _components;
        private readonly Action<DialogResult, Order> _callback;
        private readonly ComboBox cmbConditional;
        private readonly DataGridView grid;
        private readonly Button btAdd, btRemove, btOK, btCancel;
        /// <summary>
        /// Set once the callback has run, by Answer or by the FormClosed handler, whichever comes
        /// first.
        /// </summary>
        private bool _answered;

        private bool CanMain => (_components & SavedOrderComponents.Main) != 0;
        private bool CanConditional => (_components & SavedOrderComponents.Conditional) != 0;

        private SavedOrderDetails(TradeAccount account, string symbol, Order order, SavedOrderComponents components, Action<DialogResult, Order> callback)
        {
            _order = order ?? new Order();
            _symbol = symbol;
            _components = components;
            _callback = callback;

            // Example: account "Main" and symbol "IBM" give "Saved Order - Main - IBM"; a null
            // account or an empty symbol drops its part.
            Text = "Saved Order" + (account != null ? " - " + account.Name : "") + (string.IsNullOrEmpty(symbol) ? "" : " - " + symbol);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            Size = new Size(560, 260);
            MinimumSize = new Size(420, 180);

            Panel top = new Panel { Dock = DockStyle.Top, Height = 30 };
            top.Controls.Add(new Label { Text = "Conditional:", AutoSize = true, Location = new Point(6, 8) });
            cmbConditional = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 4), Width = 240, Enabled = CanConditional };
            // Distinct removes repeats, because Enum.GetValues lists a value once per name when
            // several names share it.
            foreach (OrderConditionalType ct in Enum.GetValues(typeof(OrderConditionalType)).Cast<OrderConditionalType>().Distinct())
                cmbConditional.Items.Add(ct);
            cmbConditional.Format += (s, e) => e.Value = (OrderConditionalType)e.ListItem == OrderConditionalType.None ? "Standard" : EnumUtil.GetEnumLongDescription((OrderConditionalType)e.ListItem);
            // If the order's type is not in the list, SelectedIndex stays -1 and the next line
            // falls back to the first item.
            cmbConditional.SelectedItem = _order.ConditionalType;
            if (cmbConditional.SelectedIndex < 0 && cmbConditional.Items.Count > 0) cmbConditional.SelectedIndex = 0;
            top.Controls.Add(cmbConditional);

            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                EditMode = DataGridViewEditMode.EditOnEnter
            };
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Symbol", HeaderText = "Symbol" });
            var colAction = new DataGridViewComboBoxColumn { Name = "Action", HeaderText = "Action", ValueType = typeof(OrderAction), DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton };
            foreach (OrderAction a in Actions) colAction.Items.Add(a);
            grid.Columns.Add(colAction);
            var colType = new DataGridViewComboBoxColumn { Name = "Type", HeaderText = "Type", ValueType = typeof(OrderType), DisplayStyle = DataGridViewComboBoxDisplayStyle.DropDownButton };
            foreach (OrderType t in Types) colType.Items.Add(t);
            grid.Columns.Add(colType);
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Qty", HeaderText = "Qty" });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Limit", HeaderText = "Limit" });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Stop", HeaderText = "Stop" });
            grid.CellFormatting += Grid_CellFormatting;
            // Suppressing the exception keeps the grid from raising its default error dialog when
            // a combo cell holds a value outside its item list.
            grid.DataError += (s, e) => e.ThrowException = false;

            // The form starts with at least one row, and row 0 is treated as the main leg by
            // ApplyRowLocks and by Remove Leg.
            foreach (TradeLeg leg in _order.GetLegs()) AddRow(leg);
            if (grid.Rows.Count == 0)
                AddRow(new TradeLeg { Symbol = symbol, Action = OrderAction.Buy, OrderType = OrderType.Limit });
            ApplyRowLocks();

            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            btAdd = new Button { Text = "Add Leg", Location = new Point(6, 5), Width = 75, Enabled = CanConditional };
            btRemove = new Button { Text = "Remove Leg", Location = new Point(86, 5), Width = 80, Enabled = CanConditional };
            btOK = new Button { Text = "OK", Width = 75, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            btCancel = new Button { Text = "Cancel", Width = 75, Anchor = AnchorStyles.Top | AnchorStyles.Right };
            bottom.Controls.AddRange(new Control[] { btAdd, btRemove, btOK, btCancel });
            // OK and Cancel are placed from the right edge: each button is 75 wide plus a 6-pixel
            // gap, so Cancel sits at width - 81 and OK at width - 162.
            bottom.Resize += (s, e) => { btCancel.Location = new Point(bottom.Width - 81, 5); btOK.Location = new Point(bottom.Width - 162, 5); };
            btAdd.Click += (s, e) =>
            {
                TradeLeg main = _order.GetLeg();
                // A new leg takes the opposite side of the main leg and its quantity, as a
                // stop-market; with no main leg it uses Sell and a quantity of 0.
                AddRow(new TradeLeg { Symbol = symbol, Action = Opposite(main?.Action ?? OrderAction.Buy), OrderType = OrderType.StopMarket, Quantity = main?.Quantity ?? 0 });
                ApplyRowLocks();
            };
            btRemove.Click += (s, e) =>
            {
                // With one row left, or no current row, nothing is removed.
                if (grid.CurrentRow == null || grid.Rows.Count <= 1) return;
                if (grid.CurrentRow.Index == 0) return;       // the main leg stays
                grid.Rows.Remove(grid.CurrentRow);
            };
            btOK.Click += (s, e) => Answer(DialogResult.OK);
            btCancel.Click += (s, e) => Answer(DialogResult.Cancel);
            CancelButton = btCancel;

            // The Fill grid is added before the Top and Bottom panels so that they dock first and
            // the grid takes the space between them.
            Controls.Add(grid);
            Controls.Add(top);
            Controls.Add(bottom);
            // Closing by the window frame or by Escape reaches this handler without Answer having
            // run, so the caller still gets Cancel and the original order.
            FormClosed += (s, e) => { if (!_answered) { _answered = true; _callback?.Invoke(DialogResult.Cancel, _order); } };
        }

        private static OrderAction Opposite(OrderAction a)
        {
            // Any action that shares a bit with AllSells maps to Buy; every other action maps to
            // Sell.
            return (a & OrderAction.AllSells) != 0 ? OrderAction.Buy : OrderAction.Sell;
        }

        private void AddRow(TradeLeg leg)
        {
            // If the leg's action is not one of the four offered, FirstOrDefault yields the enum's
            // default value; when that equals None, the row shows Sell for sell-side bits and Buy
            // otherwise.
            OrderAction action = Actions.FirstOrDefault(a => a == leg.Action);
            if (action == OrderAction.None) action = (leg.Action & OrderAction.AllSells) != 0 ? OrderAction.Sell : OrderAction.Buy;
            OrderType type = Types.FirstOrDefault(t => t == leg.OrderType);
            // An unlisted order type is shown as Limit.
            if (type == OrderType.None) type = OrderType.Limit;
            // Zero prices are shown as empty cells; ReadDecimal reads an empty cell back as 0, so
            // an unchanged zero price stays zero.
            int i = grid.Rows.Add(leg.Symbol ?? _symbol, action, type,
                leg.Quantity.ToString(CultureInfo.CurrentCulture),
                leg.LimitPrice == 0 ? "" : leg.LimitPrice.ToString(CultureInfo.CurrentCulture),
                leg.StopPrice == 0 ? "" : leg.StopPrice.ToString(CultureInfo.CurrentCulture));
            // The original leg is kept on the row so that Answer copies it and keeps any leg
            // fields that the grid does not show.
            grid.Rows[i].Tag = leg;
        }

        /// <summary>The main leg (first row) is editable only with Main, the other legs only with Conditional.</summary>
        private void ApplyRowLocks()
        {
            foreach (DataGridViewRow r in grid.Rows)
            {
                // Only row 0 is checked for Main, so this must run again whenever rows are added;
                // removing rows never touches row 0.
                bool editable = r.Index == 0 ? CanMain : CanConditional;
                r.ReadOnly = !editable;
                r.DefaultCellStyle.ForeColor = editable ? SystemColors.ControlText : SystemColors.GrayText;
            }
        }

        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Cell values stay enum values for Answer to read back; only the displayed text is
            // replaced by the descriptions.
            if (e.Value is OrderType t) { e.Value = MTTradeUtil.GetOrderTypeDesc(t); e.FormattingApplied = true; }
            else if (e.Value is OrderAction a) { e.Value = MTTradeUtil.GetActionDesc(a); e.FormattingApplied = true; }
        }

        private static decimal ReadDecimal(object v)
        {
            string s = Convert.ToString(v, CultureInfo.CurrentCulture);
            if (string.IsNullOrWhiteSpace(s)) return 0;
            // The current culture is tried first and the invariant culture second, so text such as
            // "12.5" that the current culture rejects can still parse; in de-DE, "12,5" parses on
            // the first try as 12.5.
            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal d)) return d;
            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) return d;
            // Answer catches this, shows the message and leaves the dialog open.
            throw new FormatException("'" + s + "' is not a number");
        }

        private void Answer(DialogResult result)
        {
            if (_answered) return;
            if (result == DialogResult.OK)
            {
                // EndEdit commits the cell being edited so that its value is included in the rows
                // read below.
                grid.EndEdit();
                Order copy = new Order();
                // The copy starts from the saved order's definition; its legs are then cleared and
                // rebuilt from the rows, so the order passed in is never changed on OK.
                _order.CopyDef(copy);
                try
                {
                    copy.ClearLegs();
                    foreach (DataGridViewRow r in grid.Rows)
                    {
                        TradeLeg leg = (r.Tag as TradeLeg)?.Copy() ?? new TradeLeg();
                        // An empty cell becomes an empty symbol; text is trimmed and upper-cased,
                        // so " ibm " becomes "IBM".
                        leg.Symbol = Convert.ToString(r.Cells["Symbol"].Value)?.Trim().ToUpperInvariant();
                        if (r.Cells["Action"].Value is OrderAction a) leg.Action = a;
                        if (r.Cells["Type"].Value is OrderType t) leg.OrderType = t;
                        leg.Quantity = ReadDecimal(r.Cells["Qty"].Value);
                        // Zero is accepted; only negative quantities are rejected.
                        if (leg.Quantity < 0) throw new FormatException("The quantity cannot be negative");
                        leg.LimitPrice = ReadDecimal(r.Cells["Limit"].Value);
                        leg.StopPrice = ReadDecimal(r.Cells["Stop"].Value);
                        copy.AddLeg(leg);
                    }
                    if (cmbConditional.SelectedItem is OrderConditionalType ct) copy.ConditionalType = ct;
                    // A single leg cannot be conditional, so the type chosen in the combo is
                    // dropped to None in that case.
                    if (copy.GetLegs().Count < 2) copy.ConditionalType = OrderConditionalType.None;
                }
                catch (FormatException fx)
                {
                    MessageBox.Show(this, fx.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // _answered stays false and the callback is not called, so the user can
                    // correct the value and press OK again.
                    return;
                }
                _answered = true;
                _callback?.Invoke(DialogResult.OK, copy);
            }
            else
            {
                _answered = true;
                _callback?.Invoke(DialogResult.Cancel, _order);
            }
            // Close raises FormClosed, which finds _answered set and does nothing further.
            Close();
        }

        /// <summary>Opens the editor next to the given point of the owner (screen-clamped) and returns at once; the callback gets the outcome.</summary>
        public static SavedOrderDetails ShowSavedOrders(Control owner, TradeAccount account, string symbol, Order order, SavedOrderComponents components,
            Action<DialogResult, Order> callback, Point location = default(Point), ToolStripDropDownDirection direction = ToolStripDropDownDirection.BelowRight)
        {
            SavedOrderDetails dlg = new SavedOrderDetails(account, symbol, order, components, callback);
            // The location is taken relative to the owner; without an owner the cursor position is
            // used and the location is ignored.
            Point screen = owner != null ? owner.PointToScreen(location) : Cursor.Position;
            if (direction == ToolStripDropDownDirection.AboveLeft || direction == ToolStripDropDownDirection.AboveRight) screen.Y -= dlg.Height;
            // Above directions move the form up by its height, and left directions move it left by
            // its width, so the given point becomes the corresponding corner.
            if (direction == ToolStripDropDownDirection.AboveLeft || direction == ToolStripDropDownDirection.BelowLeft || direction == ToolStripDropDownDirection.Left) screen.X -= dlg.Width;
            Rectangle area = Screen.FromPoint(screen).WorkingArea;
            // The form is clamped to the working area of its screen. Example: with a working area
            // from 0 to 1920, a width of 560 and X = 1700, X becomes min(1700, 1360) = 1360.
            dlg.Location = new Point(Math.Max(area.Left, Math.Min(screen.X, area.Right - dlg.Width)), Math.Max(area.Top, Math.Min(screen.Y, area.Bottom - dlg.Height)));
            Form ownerForm = owner as Form ?? owner?.FindForm();
            // Shown modeless, so this returns at once and the outcome arrives only through the
            // callback.
            if (ownerForm != null) dlg.Show(ownerForm); else dlg.Show();
            return dlg;
        }
    }
}

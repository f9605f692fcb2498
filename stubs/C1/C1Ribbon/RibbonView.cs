// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1Ribbon
{
    /// <summary>
    /// Plain drawing and clicking of ribbon items: each visible item is a text box in a row; a click
    /// clicks it (toggles a toggle button or check box), and items with lists (menus, split buttons,
    /// combo boxes) drop their list down as a context menu.
    /// </summary>
    internal static class RibbonView
    {
        /// <summary>Lays the items out in a row from x (a toolbar's or toggle group's items in its place); those past right are left
        /// out, or, with a wrap margin (wrapLeft 0 or more), go on in a row below starting there.</summary>
        internal static List<(RibbonItem item, Rectangle rect)> Layout(Graphics g, Font font, IEnumerable<RibbonItem> items, int x, int y, int height, int right, int wrapLeft = -1)
        {
            var l = new List<(RibbonItem, Rectangle)>();
            foreach (RibbonItem i in items)
            {
                if (!i.Visible) continue;
                if (i is RibbonToolBar || i is RibbonToggleGroup)
                {
                    l.AddRange(Layout(g, font, ((RibbonItemHost)i).Items, x, y, height, right, wrapLeft));
                    if (l.Count > 0) { x = l[l.Count - 1].Item2.Right + 2; y = l[l.Count - 1].Item2.Y; }
                    continue;
                }
                string t = Caption(i);
                int w = Math.Max(i is RibbonSeparator ? 4 : 16, (int)g.MeasureString(t, font).Width + 8);
                if (i is RibbonTextBox || i is RibbonNumericBox) { var tx = (RibbonEditItem)i; w = Math.Max(w, (tx.Label.Length > 0 ? (int)g.MeasureString(tx.Label + " ", font).Width : 0) + Math.Max(tx.TextAreaWidth, i is RibbonNumericBox ? NumberWidth : 0)); }
                if (i is RibbonNumericBox) w += 2 * SpinWidth;   // its up and down arrows
                if (x + w > right && x > wrapLeft && wrapLeft >= 0) { x = wrapLeft; y += height + 2; }
                else if (x + w > right && x > 0) break;
                l.Add((i, new Rectangle(x, y, w, height)));
                x += w + 2;
            }
            return l;
        }

        /// <summary>A number box's arrows' width each, and its text area's width where it gives none.</summary>
        const int SpinWidth = 12, NumberWidth = 40;

        /// <summary>The place of a number box's up arrow (delta 1) or down arrow (-1), side by side at the right of its place.</summary>
        internal static Rectangle SpinArrow(Rectangle r, int delta) => new Rectangle(r.Right - (delta > 0 ? 2 : 1) * SpinWidth, r.Y, SpinWidth, r.Height);

        /// <summary>An item's text; an item of the config toolbar without text shows its tooltip.</summary>
        internal static string Caption(RibbonItem i)
        {
            string text = i.Text.Length == 0 && i.Owner is RibbonConfigToolBar ? i.ToolTip : i.Text;
            switch (i)
            {
                case RibbonSeparator _: return "";
                case RibbonCheckBox c: return (c.Checked ? "[x] " : "[ ] ") + c.Text;
                case RibbonComboBox cb: return (cb.Label.Length > 0 ? cb.Label + " " : "") + cb.Text + " \u25BE";
                case RibbonNumericBox nb: return (nb.Label.Length > 0 ? nb.Label + " " : "") + nb.Value;
                case RibbonEditItem ed: return (ed.Label.Length > 0 ? ed.Label + " " : "") + ed.Text;
                case RibbonMenu m: return text + " \u25BE";
                default: return text;
            }
        }

        internal static void Draw(Graphics g, Font font, Color fore, IEnumerable<(RibbonItem item, Rectangle rect)> items)
        {
            foreach (var (i, r) in items)
            {
                if (i is RibbonSeparator) { using (var p = new Pen(SystemColors.ControlDark)) g.DrawLine(p, r.X + r.Width / 2, r.Top + 2, r.X + r.Width / 2, r.Bottom - 2); continue; }
                bool pressed = i is RibbonToggleButton tb && tb.Pressed;
                if (pressed) using (var b = new SolidBrush(SystemColors.ControlDark)) g.FillRectangle(b, r);
                using (var b = new SolidBrush(i.Enabled ? (i.ForeColor.IsEmpty ? fore : i.ForeColor) : SystemColors.GrayText))
                using (var sf = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
                {
                    bool spin = i is RibbonNumericBox;
                    g.DrawString(Caption(i).Replace("&&", "&"), i.Font ?? font, b, spin ? Rectangle.FromLTRB(r.Left, r.Top, SpinArrow(r, 1).Left, r.Bottom) : r, sf);   // "&&" is the escape of a shown '&'
                    if (spin) { g.DrawString("\u25B4", font, b, SpinArrow(r, 1), sf); g.DrawString("\u25BE", font, b, SpinArrow(r, -1), sf); }
                }
            }
        }

        /// <summary>A menu shown for a click is disposed once it has closed (after the click on its entry is handled), having
        /// run what its closing does; one dropped from a group drop-down closes that too when an entry has been picked.</summary>
        internal static void DisposeOnClose(ContextMenuStrip menu, Action closed, Control host = null)
        {
            menu.Closed += (s, e) =>
            {
                closed?.Invoke();
                if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked && host is RibbonGroupsDropDown) host.FindForm()?.Close();
                menu.BeginInvoke(new Action(menu.Dispose));
            };
        }

        /// <summary>The menu entry of a ribbon item: a menu (or split button) opens its items as a submenu, raising its DropDown
        /// first; other items are clicked.</summary>
        internal static ToolStripMenuItem MenuEntry(RibbonItem item)
        {
            var mi = new ToolStripMenuItem(item is RibbonMenu ? item.Text : Caption(item)) { Enabled = item.Enabled, Checked = item is RibbonToggleButton t && t.Pressed };
            if (item is RibbonMenu m)
            {
                mi.DropDownOpening += (s, e) =>
                {
                    mi.DropDownItems.Clear();
                    m.DroppedDown = false; m.DroppedDown = true;
                    if (m is RibbonSplitButton) mi.DropDownItems.Add(item.Text, null, (s2, e2) => item.PerformClick());
                    foreach (RibbonItem sub in m.Items.Where(x => x.Visible && !(x is RibbonSeparator) && !(x is RibbonLabel)))
                        mi.DropDownItems.Add(MenuEntry(sub));
                };
                mi.DropDownClosed += (s, e) => m.DroppedDown = false;
                mi.DropDownItems.Add("");
            }
            else mi.Click += (s, e) => item.PerformClick();
            return mi;
        }

        /// <summary>Lays the groups out in a row from x to right and draws them: a group shows its items with its text under
        /// them; when they don't all fit, groups from the last one back fold to a button showing the group's text, which drops
        /// the group down (or, with wrap, a group's items go on in rows below).</summary>
        internal static void PaintGroups(Graphics g, Font f, Color fore, IEnumerable<RibbonGroup> groups, int x, int top, int right, int bottom,
            List<(RibbonItem item, Rectangle rect)> shown, List<(RibbonGroup group, Rectangle rect)> folded, bool wrap = false)
        {
            var vis = groups.Where(gr => gr.Visible).ToList();
            var full = vis.Select(gr => GroupWidth(g, f, gr)).ToList();
            var foldedWidth = vis.Select(gr => (int)g.MeasureString(gr.Text + " \u25BE", f).Width + 20).ToList();
            var fold = new bool[vis.Count];
            for (int k = vis.Count - 1; !wrap && k >= 0 && x + Enumerable.Range(0, vis.Count).Sum(j => fold[j] ? foldedWidth[j] : full[j]) > right; k--) fold[k] = true;
            using (var text = new SolidBrush(SystemColors.GrayText))
            using (var line = new Pen(SystemColors.ControlDark))
                for (int k = 0; k < vis.Count; k++)
                {
                    if (fold[k])
                    {
                        var r = new Rectangle(x, top, foldedWidth[k] - 8, 22);
                        g.DrawRectangle(line, r);
                        using (var b = new SolidBrush(fore))
                        using (var sf = new StringFormat { LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap })
                            g.DrawString(vis[k].Text.Replace("&&", "&") + " \u25BE", f, b, r, sf);
                        folded.Add((vis[k], r));
                        x += foldedWidth[k];
                    }
                    else
                    {
                        var items = wrap ? Layout(g, f, vis[k].Items, x, top, 22, right, x) : Layout(g, f, vis[k].Items, x, top, 22, int.MaxValue);
                        Draw(g, f, fore, items);
                        shown.AddRange(items);
                        int textTop = (items.Count > 0 ? items.Max(i => i.rect.Bottom) : top + 22) + 4;
                        g.DrawString(vis[k].Text.Replace("&&", "&"), f, text, x, textTop);
                        int width = wrap ? Math.Min(full[k], right - x + 8) : full[k];
                        // the group's dialog launcher at the right of its text, clicked as an item
                        var launcher = new Rectangle(x + width - 24, textTop, 16, f.Height);
                        if (vis[k].HasDialogLauncher) { using (var b = new SolidBrush(fore)) g.DrawString("\u2198", f, b, launcher); shown.Add((vis[k], launcher)); }
                        x += width;
                    }
                    g.DrawLine(line, x - 6, top - 2, x - 6, bottom);
                }
        }

        /// <summary>The width a group takes with all its items shown.</summary>
        internal static int GroupWidth(Graphics g, Font f, RibbonGroup grp)
        {
            var items = Layout(g, f, grp.Items, 0, 0, 22, int.MaxValue);
            return Math.Max(items.Count > 0 ? items.Max(i => i.rect.Right) : 0, (int)g.MeasureString(grp.Text, f).Width + (grp.HasDialogLauncher ? 18 : 0)) + 12;
        }

        /// <summary>What a click at a point of a host showing these items and folded groups does: a folded group drops down, a
        /// text box or number box takes typing (a number box's arrows step it), another item is clicked. Gives the item or group clicked (null when none).</summary>
        internal static RibbonItem ClickAt(Control host, Point p, List<(RibbonItem item, Rectangle rect)> shown, List<(RibbonGroup group, Rectangle rect)> folded)
        {
            foreach (var (grp, r) in folded)
                if (r.Contains(p)) { RibbonGroupsDropDown.Show(host, r, new[] { grp }, 0); return grp; }
            foreach (var (item, r) in shown)
                if (r.Contains(p))
                {
                    if (item is RibbonNumericBox nb && nb.Enabled && p.X >= SpinArrow(r, 1).Left) { if (SpinArrow(r, 1).Contains(p)) nb.SpinUp(); else nb.SpinDown(); host.Invalidate(); }
                    else if ((item is RibbonTextBox || item is RibbonNumericBox) && item.Enabled && !((RibbonEditItem)item).ReadOnly) ((RibbonEditItem)item).Edit(host, r);
                    else if (item is RibbonSplitButton sb && sb.Enabled && p.X < r.Right - 16)   // its button (closing a group drop-down first, as a picked entry does); the arrow drops its list
                    { if (host is RibbonGroupsDropDown) host.FindForm()?.Close(); sb.PerformClick(); host.Invalidate(); }
                    else Click(host, item, new Point(r.Left, r.Bottom));
                    return item;
                }
            return null;
        }

        /// <summary>Keeps the text boxes being typed in over their items' places, and hides those whose items are not shown.</summary>
        internal static void PlaceEditBoxes(Control host, List<(RibbonItem item, Rectangle rect)> shown)
        {
            foreach (var (item, r) in shown) if (item is RibbonEditItem ed && ed.TextBox.Visible && ed.TextBox.Parent == host) ed.Place(host, r);
            foreach (var ed in host.Controls.OfType<TextBox>().Where(b => b.Visible && !shown.Any(x => (x.item as RibbonEditItem)?.TextBox == b)).ToList()) ed.Visible = false;
        }

        /// <summary>What a click on the item does.</summary>
        internal static void Click(Control host, RibbonItem i, Point where)
        {
            if (!i.Enabled) return;
            switch (i)
            {
                case RibbonComboBox cb:
                    cb.DroppedDown = true;      // its owner may fill the list now (DropDown)
                    var cm = new ContextMenuStrip();
                    DisposeOnClose(cm, () => cb.DroppedDown = false, host);
                    for (int k = 0; k < cb.Items.Count; k++)
                    {
                        int index = k;
                        cm.Items.Add(cb.Items[k].Text, null, (s, e) => { cb.SelectedIndex = index; cb.OnChangeCommitted(EventArgs.Empty); });   // a pick commits, as a typed entry does
                    }
                    if (cm.Items.Count == 0) { cb.DroppedDown = false; cm.Dispose(); }
                    else cm.Show(host, where);
                    break;
                case RibbonGroup grp:          // its dialog launcher (closing a group drop-down first, as a plain item does)
                    if (host is RibbonGroupsDropDown) host.FindForm()?.Close();
                    grp.PerformDialogLauncherClick();
                    break;
                case RibbonMenu m:
                    m.DroppedDown = true;       // its owner may fill the list now (DropDown)
                    var menu = new ContextMenuStrip();
                    DisposeOnClose(menu, () => m.DroppedDown = false, host);
                    foreach (RibbonItem sub in m.Items.Where(x => x.Visible && !(x is RibbonSeparator)))
                        menu.Items.Add(MenuEntry(sub));
                    if (menu.Items.Count > 0) menu.Show(host, where);
                    else { m.DroppedDown = false; menu.Dispose(); if (host is RibbonGroupsDropDown d) Application.AddMessageFilter(d); }
                    break;
                default:
                    if (host is RibbonGroupsDropDown && !(i is RibbonEditItem)) host.FindForm()?.Close();   // a plain item closes a group drop-down first, as a split button's button does: a menu its click shows stays open
                    i.PerformClick();
                    break;
            }
            host.Invalidate();
        }
    }

    public partial class C1Ribbon
    {
        const int TabRow = 22;
        List<(RibbonItem item, Rectangle rect)> shown = new List<(RibbonItem, Rectangle)>();
        List<(RibbonGroup group, Rectangle rect)> folded = new List<(RibbonGroup, Rectangle)>();
        List<(RibbonTab tab, Rectangle rect)> tabRects = new List<(RibbonTab, Rectangle)>();
        Rectangle appMenuRect;

        /// <summary>The tab row and the groups (as high as the window made the ribbon, else one row of items); the tab row
        /// alone when minimized or without tabs, nothing when there is neither a tab nor an application menu or the
        /// minimized tab row is hidden.</summary>
        int FullHeight()
        {
            bool tabs = Tabs.Any(t => t.Visible);
            if (!tabs && ApplicationMenu.LeftPaneItems.Count == 0 || Minimized && HideTabHeaderRow) return 0;
            return Minimized || !tabs ? TabRow : givenHeight > 0 ? givenHeight : TabRow + 50;
        }

        /// <summary>The ribbon follows its content; a height its window gave it (taller than the tab row) is its height with
        /// the groups shown.</summary>
        void AutoHeight()
        {
            if (Height != autoHeight && Height > TabRow) givenHeight = Height;
            Height = autoHeight = FullHeight();
        }
        int autoHeight, givenHeight;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            AutoHeight();
        }

        /// <summary>The ribbon stays last in its window's z-order, so it docks first (the top of the window) above the
        /// content the window adds after it.</summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null) Parent.ControlAdded += (s, a) => { if (a.Control != this && Parent == s && Dock == DockStyle.Top) SendToBack(); };
        }

        /// <summary>The application menu drops its left and bottom pane items as a menu; split buttons open their lists.</summary>
        void ShowApplicationMenu()
        {
            ApplicationMenu.ShowDropDown();
            var menu = new ContextMenuStrip();
            RibbonView.DisposeOnClose(menu, null);
            foreach (RibbonItem i in ApplicationMenu.LeftPaneItems.Concat(ApplicationMenu.BottomPaneItems).Distinct().Where(x => x.Visible && !(x is RibbonSeparator)))
                menu.Items.Add(RibbonView.MenuEntry(i));
            menu.Show(this, new Point(appMenuRect.Left, appMenuRect.Bottom));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Font f = Font;
            tabRects.Clear();
            int x = 4;
            appMenuRect = Rectangle.Empty;
            if (ApplicationMenu.Visible && ApplicationMenu.LeftPaneItems.Count > 0 && !HideTabHeaderRow)
            {
                string text = string.IsNullOrEmpty(ApplicationMenu.Text) ? "File" : ApplicationMenu.Text;
                appMenuRect = new Rectangle(x, 2, (int)g.MeasureString(text, f).Width + 12, TabRow - 4);
                using (var b = new SolidBrush(SystemColors.ControlDark)) g.FillRectangle(b, appMenuRect);
                using (var b = new SolidBrush(SystemColors.ControlLightLight)) g.DrawString(text, f, b, x + 6, 4);
                x = appMenuRect.Right + 2;
            }
            foreach (RibbonTab t in Tabs)
            {
                if (!t.Visible) continue;
                int w = (int)g.MeasureString(t.Text, f).Width + 12;
                var r = new Rectangle(x, 2, w, TabRow - 4);
                tabRects.Add((t, r));
                if (t == SelectedTab) using (var b = new SolidBrush(SystemColors.ControlLight)) g.FillRectangle(b, r);
                using (var b = new SolidBrush(ForeColor)) g.DrawString(t.Text, f, b, r.X + 6, r.Y + 2);
                x += w + 2;
            }
            shown.Clear();
            folded.Clear();
            // The config toolbar's items at the right end of the tab row; where they don't all fit beside the tabs, each is
            // narrowed alike (its text cut short).
            var config = RibbonView.Layout(g, f, ConfigToolBar.Items, 0, 2, TabRow - 4, int.MaxValue);
            int total = config.Count > 0 ? config[config.Count - 1].rect.Right : 0;
            float k = Math.Max(0, Math.Min(1f, (Width - 4 - x) / (float)Math.Max(1, total)));
            config = config.Select(c => (c.item, new Rectangle(Width - 4 - (int)(total * k) + (int)(c.rect.X * k), c.rect.Y, (int)(c.rect.Width * k), c.rect.Height))).ToList();
            RibbonView.Draw(g, f, ForeColor, config);
            shown.AddRange(config);
            try { if (!Minimized && SelectedTab != null) RibbonView.PaintGroups(g, f, ForeColor, SelectedTab.Groups, 4, TabRow + 4, Width - 4, Height - 4, shown, folded); }
            finally { RibbonView.PlaceEditBoxes(this, shown); }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (appMenuRect.Contains(e.Location)) { ShowApplicationMenu(); return; }
            foreach (var (tab, r) in tabRects)
                if (r.Contains(e.Location))
                {
                    SelectedTab = tab;
                    Invalidate();
                    // A minimized ribbon drops the tab's groups down.
                    if (Minimized) RibbonGroupsDropDown.Show(this, new Rectangle(0, 0, Width, TabRow), tab.Groups, Width);
                    return;
                }
            RibbonView.ClickAt(this, e.Location, shown, folded);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (tabRects.Any(t => t.rect.Contains(e.Location))) Minimized = !Minimized;
        }
    }

    /// <summary>The drop-down of ribbon groups (a folded group, or the tab of a minimized ribbon): its items are clicked and
    /// typed in as on the ribbon; it closes when another window is activated (a click outside it), on Escape, or when a plain
    /// item, a split button's button or an entry of an item's list (its own, or one its owner shows) has been clicked (or an
    /// entry of its owner's list picked with Return).</summary>
    internal class RibbonGroupsDropDown : Control, IMessageFilter
    {
        readonly List<RibbonGroup> groups;
        bool wrap;
        [ThreadStatic] static Form open;   // one drop-down at a time
        readonly List<(RibbonItem item, Rectangle rect)> shown = new List<(RibbonItem, Rectangle)>();
        readonly List<(RibbonGroup group, Rectangle rect)> folded = new List<(RibbonGroup, Rectangle)>();

        RibbonGroupsDropDown(IEnumerable<RibbonGroup> groups)
        {
            this.groups = groups.ToList();
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>Watching once a menu whose owner shows a list of its own was clicked: a click outside the drop-down or a
        /// Return (a pick in that list) closes it when handled.</summary>
        public bool PreFilterMessage(ref Message m)
        {
            Form form = IsDisposed ? null : FindForm();
            bool picked = form != null && (m.Msg == 0x202 && FromHandle(m.HWnd)?.FindForm() != form    // WM_LBUTTONUP
                || m.Msg == 0x100 && (Keys)(int)m.WParam == Keys.Return);                                // WM_KEYDOWN
            if (form == null || picked) Application.RemoveMessageFilter(this);
            if (picked) form.BeginInvoke(new Action(() => { if (!form.IsDisposed) form.Close(); }));
            return false;
        }

        /// <summary>Drops the groups down under a place of the host, as wide as given (0: as wide as the groups).</summary>
        internal static void Show(Control host, Rectangle under, IEnumerable<RibbonGroup> groups, int width)
        {
            // A folded group's drop-down is as wide as the group up to its window's width, its items going on in rows below.
            var view = new RibbonGroupsDropDown(groups) { Dock = DockStyle.Fill, Font = host.Font, ForeColor = host.ForeColor, BackColor = host.BackColor, wrap = width <= 0 };
            int height = 52;
            if (view.wrap)
                using (Graphics g = host.CreateGraphics())
                {
                    int most = Math.Max(300, host.FindForm()?.Width ?? 0);
                    width = Math.Min(most, 8 + view.groups.Where(gr => gr.Visible).Sum(gr => RibbonView.GroupWidth(g, host.Font, gr)));
                    var items = view.groups.Where(gr => gr.Visible).SelectMany(gr => RibbonView.Layout(g, host.Font, gr.Items, 4, 4, 22, width - 4, 4)).ToList();
                    height = Math.Max(height, (items.Count > 0 ? items.Max(i => i.rect.Bottom) : 26) + host.Font.Height + 10);
                }
            Point at = host.PointToScreen(new Point(under.Left, under.Bottom));
            at.X = Math.Max(0, Math.Min(at.X, Screen.FromControl(host).WorkingArea.Right - width));
            var form = new Form
            {
                FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual,
                Bounds = new Rectangle(at, new Size(width, height)), KeyPreview = true,
            };
            Form owner = host.FindForm();
            if (owner == open) owner = owner.Owner;
            if (open != null && !open.IsDisposed) open.Close();
            open = form;
            form.Controls.Add(view);
            form.Deactivate += (s, e) => { if (form.IsHandleCreated) form.BeginInvoke(new Action(() => { if (!form.IsDisposed) form.Close(); })); };
            // A window of another UI thread taking the focus may send no Deactivate here: once the drop-down or its window has
            // been the active one, another becoming active closes it.
            bool seen = false;
            EventHandler idle = (s, e) =>
            {
                if (form.IsDisposed || form.InvokeRequired || !form.Visible) return;
                Form active = Form.ActiveForm;
                if (active == form || active == owner) seen = true;
                else if (seen && active != null) form.Close();
            };
            Application.Idle += idle;
            form.FormClosed += (s, e) => { Application.Idle -= idle; if (open == form) open = null; };
            // The items' text boxes are theirs: they leave with the drop-down instead of being disposed with it.
            form.FormClosing += (s, e) => { foreach (TextBox b in view.Controls.OfType<TextBox>().ToList()) { b.Visible = false; view.Controls.Remove(b); } };
            form.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) form.Close(); };
            form.Show(owner);
            // Active from the start: a first click in it then opens an item's list, instead of activating it and so closing that list.
            form.Activate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            shown.Clear();
            folded.Clear();
            using (var p = new Pen(SystemColors.ControlDark)) e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
            try { RibbonView.PaintGroups(e.Graphics, Font, ForeColor, groups, 4, 4, Width - 4, Height - 4, shown, folded, wrap); }
            finally { RibbonView.PlaceEditBoxes(this, shown); }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            RibbonItem i = RibbonView.ClickAt(this, e.Location, shown, folded);
            if (i != null && !(i is RibbonGroup || i is RibbonEditItem || i is RibbonMenu)) FindForm()?.Close();
        }
    }

    public partial class C1StatusBar
    {
        List<(RibbonItem item, Rectangle rect)> shown = new List<(RibbonItem, Rectangle)>();

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            shown.Clear();
            int rightWidth = RightPaneWidth > 0 ? RightPaneWidth : RibbonView.Layout(g, Font, RightPaneItems, 0, 0, Height, Width).Select(s => s.rect.Right + 2).LastOrDefault();
            var left = RibbonView.Layout(g, Font, LeftPaneItems, 2, 0, Height, Width - rightWidth);
            var right = RibbonView.Layout(g, Font, RightPaneItems, Math.Max(0, Width - rightWidth), 0, Height, Width);
            foreach (var (i, r) in left.Concat(right))
            {
                if (i.OwnerDraw) { var d = new DrawItemEventArgs(g, r, i, DrawItemState.Default, ForeColor); i.RaiseDrawItem(d); }
                else RibbonView.Draw(g, Font, ForeColor, new[] { (i, r) });
                if (!i.OwnerDraw && i.SmallImage != null) g.DrawImage(i.SmallImage, r.X, r.Y + (r.Height - i.SmallImage.Height) / 2);   // a status button's icon (error, updates, alerts)
                shown.Add((i, r));
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            foreach (var (item, r) in shown)
                if (r.Contains(e.Location)) { RibbonView.Click(this, item, new Point(r.Left, r.Top)); return; }
        }
    }
}

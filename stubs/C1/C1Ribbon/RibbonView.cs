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
        internal static List<(RibbonItem item, Rectangle rect)> Layout(Graphics g, Font font, IEnumerable<RibbonItem> items, int x, int y, int height, int right)
        {
            var l = new List<(RibbonItem, Rectangle)>();
            foreach (RibbonItem i in items)
            {
                if (!i.Visible) continue;
                if (i is RibbonToolBar tb) { l.AddRange(Layout(g, font, tb.Items, x, y, height, right)); x = l.Count > 0 ? l[l.Count - 1].Item2.Right + 2 : x; continue; }
                string t = Caption(i);
                int w = Math.Max(i is RibbonSeparator ? 4 : 16, (int)g.MeasureString(t, font).Width + 8);
                if (i is RibbonTextBox tx) w = Math.Max(w, (tx.Label.Length > 0 ? (int)g.MeasureString(tx.Label + " ", font).Width : 0) + tx.TextAreaWidth);
                if (x + w > right && x > 0) break;
                l.Add((i, new Rectangle(x, y, w, height)));
                x += w + 2;
            }
            return l;
        }

        internal static string Caption(RibbonItem i)
        {
            switch (i)
            {
                case RibbonSeparator _: return "";
                case RibbonCheckBox c: return (c.Checked ? "[x] " : "[ ] ") + c.Text;
                case RibbonComboBox cb: return (cb.Label.Length > 0 ? cb.Label + " " : "") + cb.Text + " \u25BE";
                case RibbonNumericBox nb: return (nb.Label.Length > 0 ? nb.Label + " " : "") + nb.Value;
                case RibbonEditItem ed: return (ed.Label.Length > 0 ? ed.Label + " " : "") + ed.Text;
                case RibbonMenu m: return m.Text + " \u25BE";
                default: return i.Text;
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
                    g.DrawString(Caption(i), i.Font ?? font, b, r, sf);
            }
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
                    cm.Closed += (s, e) => cb.DroppedDown = false;
                    for (int k = 0; k < cb.Items.Count; k++)
                    {
                        int index = k;
                        cm.Items.Add(cb.Items[k].Text, null, (s, e) => cb.SelectedIndex = index);
                    }
                    if (cm.Items.Count == 0) cb.DroppedDown = false;
                    else cm.Show(host, where);
                    break;
                case RibbonNumericBox nb:
                    nb.SpinUp();
                    break;
                case RibbonMenu m:
                    if (m is RibbonSplitButton) m.PerformClick();
                    var menu = new ContextMenuStrip();
                    foreach (RibbonItem sub in m.Items.Where(x => x.Visible && !(x is RibbonSeparator)))
                    {
                        RibbonItem target = sub;
                        menu.Items.Add(Caption(sub), null, (s, e) => target.PerformClick()).Enabled = sub.Enabled;
                    }
                    if (menu.Items.Count > 0) menu.Show(host, where);
                    break;
                default:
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
        List<(RibbonTab tab, Rectangle rect)> tabRects = new List<(RibbonTab, Rectangle)>();
        Rectangle appMenuRect;

        /// <summary>The tab row and one row of items; the tab row alone when minimized or without tabs, nothing when
        /// there is neither a tab nor an application menu or the minimized tab row is hidden.</summary>
        int FullHeight()
        {
            bool tabs = Tabs.Any(t => t.Visible);
            if (!tabs && ApplicationMenu.LeftPaneItems.Count == 0 || Minimized && HideTabHeaderRow) return 0;
            return Minimized || !tabs ? TabRow : TabRow + 50;
        }

        /// <summary>A ribbon whose window gave it no size of its own follows its content.</summary>
        void AutoHeight() { if (Height == autoHeight) Height = autoHeight = FullHeight(); }
        int autoHeight;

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
            foreach (RibbonItem i in ApplicationMenu.LeftPaneItems.Concat(ApplicationMenu.BottomPaneItems).Distinct().Where(x => x.Visible && !(x is RibbonSeparator)))
            {
                RibbonItem item = i;
                var mi = new ToolStripMenuItem(item.Text) { Enabled = item.Enabled };
                if (item is RibbonMenu m)
                {
                    mi.DropDownOpening += (s, e) =>
                    {
                        mi.DropDownItems.Clear();
                        m.DroppedDown = false; m.DroppedDown = true;
                        if (m is RibbonSplitButton) mi.DropDownItems.Add(item.Text, null, (s2, e2) => item.PerformClick());
                        foreach (RibbonItem sub in m.Items.Where(x => x.Visible && !(x is RibbonSeparator) && !(x is RibbonLabel)))
                        {
                            RibbonItem target = sub;
                            mi.DropDownItems.Add(RibbonView.Caption(sub), null, (s2, e2) => target.PerformClick()).Enabled = sub.Enabled;
                        }
                    };
                    mi.DropDownItems.Add("");
                }
                else mi.Click += (s, e) => item.PerformClick();
                menu.Items.Add(mi);
            }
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
            try { PaintGroups(g, f); }
            finally
            {
                foreach (var (item, r) in shown) if (item is RibbonEditItem ed && ed.TextBox.Visible && ed.TextBox.Parent == this) ed.Place(this, r);
                foreach (var ed in Controls.OfType<TextBox>().Where(b => b.Visible && !shown.Any(x => (x.item as RibbonEditItem)?.TextBox == b)).ToList()) ed.Visible = false;
            }
        }

        void PaintGroups(Graphics g, Font f)
        {
            if (Minimized || SelectedTab == null) return;
            int gx = 4;
            foreach (RibbonGroup grp in SelectedTab.Groups)
            {
                if (!grp.Visible) continue;
                var items = RibbonView.Layout(g, f, grp.Items, gx, TabRow + 4, 22, Width - 4);
                RibbonView.Draw(g, f, ForeColor, items);
                shown.AddRange(items);
                int end = items.Count > 0 ? items.Max(i => i.rect.Right) : gx + (int)g.MeasureString(grp.Text, f).Width;
                using (var b = new SolidBrush(SystemColors.GrayText)) g.DrawString(grp.Text, f, b, gx, TabRow + 30);
                gx = Math.Max(end, gx + (int)g.MeasureString(grp.Text, f).Width) + 12;
                using (var p = new Pen(SystemColors.ControlDark)) g.DrawLine(p, gx - 6, TabRow + 2, gx - 6, Height - 4);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (appMenuRect.Contains(e.Location)) { ShowApplicationMenu(); return; }
            foreach (var (tab, r) in tabRects)
                if (r.Contains(e.Location)) { SelectedTab = tab; Invalidate(); return; }
            foreach (var (item, r) in shown)
                if (r.Contains(e.Location))
                {
                    if (item is RibbonTextBox tb && tb.Enabled && !tb.ReadOnly) tb.Edit(this, r);
                    else RibbonView.Click(this, item, new Point(r.Left, r.Bottom));
                    return;
                }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (tabRects.Any(t => t.rect.Contains(e.Location))) Minimized = !Minimized;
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
            var left = RibbonView.Layout(g, Font, LeftPaneItems, 2, 0, Height, Width - RightPaneWidth);
            var right = RibbonView.Layout(g, Font, RightPaneItems, Math.Max(0, Width - RightPaneWidth), 0, Height, Width);
            foreach (var (i, r) in left.Concat(right))
            {
                if (i.OwnerDraw) { var d = new DrawItemEventArgs(g, r, i, DrawItemState.Default, ForeColor); i.RaiseDrawItem(d); }
                else RibbonView.Draw(g, Font, ForeColor, new[] { (i, r) });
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

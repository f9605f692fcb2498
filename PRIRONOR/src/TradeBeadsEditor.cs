using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// The trade beads editor a right click on the chart's bead axis opens: one price box per bead
    /// (empty = no bead). OK writes the prices into the array it was given and calls back with
    /// true; Cancel calls back with false and leaves the array alone.
    /// </summary>
    internal class TradeBeadsEditor : Form
    {
        readonly ChartWindow.TradeBead[] _beads;
        readonly TextBox[] _boxes;
        readonly Action<bool> _done;
        bool _reported;

        TradeBeadsEditor(ChartWindow.TradeBead[] beads, Action<bool> done)
        {
            _beads = beads;
            _done = done;
            Text = "Trade Beads";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            MaximizeBox = MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(6) };
            _boxes = new TextBox[beads.Length];
            for (int i = 0; i < beads.Length; i++)
            {
                table.Controls.Add(new Label { Text = "Bead " + (i + 1) + ":", AutoSize = true, Anchor = AnchorStyles.Left }, 0, i);
                _boxes[i] = new TextBox { Width = 110, Text = beads[i].Price == 0 ? "" : beads[i].Price.ToString("0.########", MTSettings.AppCulture) };
                table.Controls.Add(_boxes[i], 1, i);
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.None };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += Ok_Click;
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            table.Controls.Add(buttons, 0, beads.Length);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        void Ok_Click(object sender, EventArgs e)
        {
            double[] prices = new double[_boxes.Length];
            for (int i = 0; i < _boxes.Length; i++)
            {
                string s = _boxes[i].Text.Trim();
                if (s.Length == 0) continue;
                if (!double.TryParse(s, NumberStyles.Float, MTSettings.AppCulture, out prices[i]) || prices[i] < 0)
                {
                    _boxes[i].Focus();
                    _boxes[i].SelectAll();
                    return;
                }
            }
            for (int i = 0; i < prices.Length; i++)
                _beads[i].Price = prices[i];
            Report(true);
            Close();
        }

        void Report(bool hitOK)
        {
            if (_reported) return;
            _reported = true;
            _done?.Invoke(hitOK);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Report(false);
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Opens the editor for beads beside the point clicked on the owner's chart (location, in
        /// chart coordinates; the editor opens at the mouse) and calls done when it closes.
        /// </summary>
        public static void ShowEditor(ChartWindow owner, ChartWindow.TradeBead[] beads, Action<bool> done, Point location)
        {
            var dlg = new TradeBeadsEditor(beads, done);
            Point at = Control.MousePosition;
            Rectangle screen = Screen.FromPoint(at).WorkingArea;
            dlg.Location = new Point(Math.Max(screen.Left, Math.Min(at.X, screen.Right - 200)), Math.Max(screen.Top, Math.Min(at.Y, screen.Bottom - 60 - 28 * beads.Length)));
            dlg.FormClosed += (s, e) => dlg.Dispose();
            dlg.Show(owner);
        }
    }
}

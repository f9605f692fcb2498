/*
 * A small modeless prompt asks for the symbol to backfill under, prefilled with the chart's symbol
 * and upper-cased as typed. ShowBackfillAs builds it, places it within the working area of the
 * screen holding the given point, disposes it once closed, and focuses the text with it selected.
 * OK sends the trimmed text to the callback through Finish, and closing the form any other way
 * sends null. A done flag lets the callback run only once, because Finish's own Close raises
 * FormClosed, which calls Finish again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// Asks which symbol a backfill source should be asked for in place of the chart's symbol
    /// (the chart's "Backfill As..." item). The answer goes to the callback; a cancel gives null.
    /// </summary>
    internal class BackfillAsSelector : Form
    {
        readonly TextBox txtSymbol;
        readonly Action<string> _gotSymbol;
        /// <summary>
        /// Set by the first Finish, so the second call that Close causes through OnFormClosed does
        /// not invoke the callback again with null.
        /// </summary>
        bool _done;

        BackfillAsSelector(string sourceID, string symbol, Action<string> gotSymbol)
        {
            _gotSymbol = gotSymbol;
            Text = "Backfill As";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            MaximizeBox = MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var table = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(6) };
            table.Controls.Add(new Label { AutoSize = true, Text = string.Format("Backfill {0} from {1} as symbol:", symbol, sourceID) });
            txtSymbol = new TextBox { Width = 220, Text = symbol ?? "", CharacterCasing = CharacterCasing.Upper };
            table.Controls.Add(txtSymbol);
            var ok = new Button { Text = "OK" };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) => Finish(txtSymbol.Text.Trim());
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            table.Controls.Add(buttons);
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        void Finish(string result)
        {
            if (_done) return;
            _done = true;
            _gotSymbol?.Invoke(result);
            Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // A close not started by OK reaches here first and reports null; after OK, _done is
            // already set and this does nothing.
            Finish(null);
            base.OnFormClosed(e);
        }

        /// <summary>Shows the prompt at a screen point (kept on screen), owned by the given window.</summary>
        public static void ShowBackfillAs(Form owner, string sourceID, string symbol, Action<string> gotSymbol, Point screenPoint)
        {
            var dlg = new BackfillAsSelector(sourceID, symbol, gotSymbol);
            Rectangle area = Screen.FromPoint(screenPoint).WorkingArea;
            // Clamps the top-left corner so it stays at least 260 by 120 pixels inside the working
            // area's right and bottom edges, but never left of or above it: on an area 1920 wide,
            // x=1800 gives 1660.
            dlg.Location = new Point(Math.Max(area.Left, Math.Min(screenPoint.X, area.Right - 260)), Math.Max(area.Top, Math.Min(screenPoint.Y, area.Bottom - 120)));
            // Disposed here because the form is shown modeless and no caller keeps it.
            dlg.FormClosed += (s, e) => dlg.Dispose();
            dlg.Show(owner);
            dlg.txtSymbol.Focus();
            dlg.txtSymbol.SelectAll();
        }
    }
}

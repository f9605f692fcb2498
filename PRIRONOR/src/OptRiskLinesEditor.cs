/*
 * Builds a non-modal window with one row of controls for each non-null line definition. Each
 * control's change handler writes straight into the shared array entry, so edits take effect while
 * the window is open. Closing the window in any way calls the callback once with whether OK was
 * pressed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// Editor of the option risk chart's date or volatility lines: for each line whether it is
    /// on, its date (date lines) or volatility added in percent (volatility lines), its colour
    /// and thickness. It works on the caller's array in place and reports OK or Cancel through
    /// the callback (the caller puts its copies back on Cancel).
    /// </summary>
    public class OptRiskLinesEditor : Form
    {
        private readonly OptLineDefinition[] _lines;
        private readonly Action<bool> _callback;
        private readonly string _colorSetID;
        private bool _ok = false;

        public static OptRiskLinesEditor ShowEditor(Control owner, OptLineDefinition[] lines, Action<bool> callback, Point location, string colorSetID)
        {
            var ed = new OptRiskLinesEditor(lines, callback, colorSetID);
            ed.StartPosition = FormStartPosition.Manual;
            // The location is taken as client coordinates of the owner and converted to screen
            // coordinates. Without an owner it is used as given.
            ed.Location = owner != null ? owner.PointToScreen(location) : location;
            if (owner?.FindForm() != null) ed.Owner = owner.FindForm();
            ed.Show();
            return ed;
        }

        private OptRiskLinesEditor(OptLineDefinition[] lines, Action<bool> callback, string colorSetID)
        {
            _lines = lines;
            _callback = callback;
            _colorSetID = colorSetID;
            // The title follows the first non-null entry, and all-null input gives "Volatility
            // Lines". Each row's own IsDate still picks its control.
            bool isDate = lines.FirstOrDefault(L => L != null)?.IsDate ?? false;
            Text = isDate ? "Date Lines" : "Volatility Lines";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            KeyPreview = true;

            int y = 8;
            for (int i = 0; i < lines.Length; i++)
            {
                OptLineDefinition line = lines[i];
                // Skipped entries add no row and do not advance y. Labels keep the array index
                // plus one, so the numbers can have gaps.
                if (line == null) continue;
                var cb = new CheckBox { Checked = line.Active, Text = (i + 1).ToString(), Location = new Point(8, y), Width = 40 };
                cb.CheckedChanged += (s, e) => line.Active = cb.Checked;
                Controls.Add(cb);
                if (line.IsDate)
                {
                    var dt = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(52, y), Width = 110 };
                    // Dates outside the picker's range are not shown. The entry is left unchanged
                    // until the user picks a date.
                    if (line.Date > dt.MinDate && line.Date < dt.MaxDate) dt.Value = line.Date;
                    // Only the calendar date is stored, without the time of day.
                    dt.ValueChanged += (s, e) => line.Date = dt.Value.Date;
                    Controls.Add(dt);
                }
                else
                {
                    var num = new NumericUpDown { DecimalPlaces = 2, Minimum = -100, Maximum = 1000, Increment = 1, Location = new Point(52, y), Width = 110 };
                    // Volatility is stored as a fraction and shown as a percent: 0.25 shows 25.00.
                    // Out-of-range values are clamped for display only: 12 shows 1000.00. The
                    // handler is attached after this, so setting the value does not write back.
                    num.Value = Math.Max(num.Minimum, Math.Min(num.Maximum, (decimal)(line.Volatility * 100)));
                    // 12.5 in the box stores 0.125.
                    num.ValueChanged += (s, e) => line.Volatility = (double)num.Value / 100.0;
                    Controls.Add(num);
                }
                var color = new Button { Location = new Point(168, y), Width = 40, Height = 21, FlatStyle = FlatStyle.Flat, BackColor = LineColorOf(line) };
                color.Click += (s, e) =>
                {
                    using (var dlg = new ColorDialog { Color = color.BackColor })
                    {
                        // Cancelling the colour dialog keeps the previous colour.
                        if (dlg.ShowDialog(this) != DialogResult.OK) return;
                        line.LineColor = new MTColor(dlg.Color);
                        color.BackColor = dlg.Color;
                    }
                };
                Controls.Add(color);
                var thick = new NumericUpDown { Minimum = 1, Maximum = 5, Location = new Point(214, y), Width = 40, Value = Math.Max(1, Math.Min(5, line.LineThick)) };
                thick.ValueChanged += (s, e) => line.LineThick = (int)thick.Value;
                Controls.Add(thick);
                y += 26;
            }
            var ok = new Button { Text = "OK", Location = new Point(98, y + 4), Width = 75 };
            // Only this handler sets _ok. Cancel, Escape and the title-bar close all report false.
            ok.Click += (s, e) => { _ok = true; Close(); };
            var cancel = new Button { Text = "Cancel", Location = new Point(179, y + 4), Width = 75 };
            cancel.Click += (s, e) => Close();
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(262, y + 36);
        }

        private Color LineColorOf(OptLineDefinition line)
        {
            // Falls back to LightGreen when the line has no colour or the colour set yields none.
            return line.LineColor?.GetColor(_colorSetID) ?? Color.LightGreen;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Runs after the base handler on every close, so the caller learns the result exactly
            // once.
            _callback?.Invoke(_ok);
        }
    }
}

/*
 * Keeps a row of quantity buttons and the one chosen quantity. The steps come from
 * SetCustomIncrements, or else from one of two built-in sets picked by AllowSmallValues.
 * UpdateTabs turns the steps into buttons, places them left to right, marks the one that matches
 * CurrentValue and puts the position button at the right while a position is held. Every change of
 * steps, value, position or size goes through UpdateTabs. It moves to the UI thread and, while
 * PauseUpdates holds, only notes that an update is owed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The quantity tabs of a trade window: one tab per quantity step (the account's quantity
    /// spins) and a position tab holding the current position's size and price paid. A click on a
    /// tab makes its quantity the CurrentValue; a new CurrentValue (a tab's, or one set by the
    /// window, as its ribbon's quantity box does) raises ValueChanged; the tab equal to the
    /// current value is shown selected.
    /// </summary>
    public class TradeQTYTabs : UserControl
    {
        /// <summary>
        /// Colours of the position button: the long pair for a positive quantity, the short pair
        /// for a negative one. They are read on each UpdateTabs.
        /// </summary>
        public static Color POS_LongBackColor = Color.FromArgb(0, 128, 0);
        public static Color POS_LongForeColor = Color.White;
        public static Color POS_ShortBackColor = Color.FromArgb(192, 0, 0);
        public static Color POS_ShortForeColor = Color.White;

        /// <summary>
        /// Used when no custom steps are set. The steps below 1 in SmallSteps are dropped unless
        /// AllowSmallValues is on.
        /// </summary>
        private static readonly decimal[] DefaultSteps = new decimal[] { 1, 10, 50, 100, 200, 500, 1000 };
        private static readonly decimal[] SmallSteps = new decimal[] { 0.001m, 0.01m, 0.1m, 0.5m, 1, 5, 10 };

        /// <summary>
        /// The step buttons, in step order, rebuilt whenever the steps or their count change.
        /// </summary>
        private List<TradeQTYButton> tabs = new List<TradeQTYButton>();
        private TradeQTYButton posTab;
        /// <summary>
        /// The custom steps, sorted ascending; null means the built-in sets are used.
        /// </summary>
        private List<decimal> _steps = null;
        private double _currentValue = 0;
        /// <summary>
        /// Nesting depth of PauseUpdates: each pause adds one, each resume takes one away.
        /// </summary>
        private int _pauseCount = 0;
        /// <summary>
        /// Set when UpdateTabs was skipped during a pause, so the last resume knows to rebuild.
        /// </summary>
        private bool _missedUpdate = false;
        private bool _allowSmallValues = false;

        public event EventHandler ValueChanged;
        public event CustProcessCmdKeyHandler CustProcessCmdKey;

        public TradeQTYTabs()
        {
            // This resize comes before posTab exists; OnResize checks for that.
            Height = 20;
            posTab = new TradeQTYButton() { Height = 18, Visible = false };
            // The position button picks the size of the position as a positive quantity: short
            // -200 gives 200.
            posTab.Click += (s, e) => SetValueFromTab(Math.Abs(CurrentPositionQTY));
            Controls.Add(posTab);
            UpdateTabs(true);
        }

        /// <summary>Allows fractional quantity steps (crypto).</summary>
        public bool AllowSmallValues
        {
            get => _allowSmallValues;
            set
            {
                // Rebuilds only when the value really changes, since it switches between step
                // sets.
                if (_allowSmallValues == value) return;
                _allowSmallValues = value;
                UpdateTabs(true);
            }
        }

        public double CurrentValue
        {
            get => _currentValue;
            set
            {
                // An equal value raises no ValueChanged, unlike a tab click.
                if (_currentValue == value) return;
                _currentValue = value;
                UpdateTabs(false);
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public double CurrentPositionQTY { get; private set; }
        public double CurrentPositionPAID { get; private set; }

        /// <summary>Shows the position tab with the position's size and price paid (0 hides it).</summary>
        public void UpdatePosition(double qty, double paid)
        {
            // The position button's visibility, text and colour follow from these two values in
            // UpdateTabs.
            CurrentPositionQTY = qty;
            CurrentPositionPAID = paid;
            UpdateTabs(false);
        }

        /// <summary>Takes the quantity steps from the account's quantity spin levels.</summary>
        public void SetCustomIncrements(List<KeyVal> custInc)
        {
            if (custInc == null || custInc.Count == 0) return;
            // Steps that are 0 or negative and duplicates are dropped, and the rest are sorted:
            // "100", "10", "10", "0" gives 10 and 100. If nothing is left, the current steps stay.
            var steps = custInc.Select(kv => kv.V.TryParse(decimal.Zero)).Where(v => v > 0).Distinct().OrderBy(v => v).ToList();
            if (steps.Count == 0) return;
            _steps = steps;
            UpdateTabs(true);
        }

        /// <summary>While paused, tab updates are held and done once on resume.</summary>
        public void PauseUpdates(bool pause)
        {
            // A resume with no pause open is ignored. Only the resume that brings the count to 0
            // does the owed update, and then as a full rebuild.
            if (pause) _pauseCount++;
            else if (_pauseCount > 0 && --_pauseCount == 0 && _missedUpdate)
            {
                _missedUpdate = false;
                UpdateTabs(true);
            }
        }

        /// <summary>Lays the tabs out again (rebuild = the steps changed) and marks the selected one.</summary>
        public void UpdateTabs(bool rebuild)
        {
            // The pause check comes before the thread check, so calls from any thread are held
            // during a pause.
            if (_pauseCount > 0)
            {
                _missedUpdate = true;
                return;
            }
            // A call from another thread is sent to the UI thread by BeginInvoke and returns at
            // once.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => UpdateTabs(rebuild)));
                return;
            }
            SuspendLayout();
            try
            {
                // Custom steps take priority over both built-in sets.
                IEnumerable<decimal> steps = (IEnumerable<decimal>)_steps ?? (AllowSmallValues ? SmallSteps : DefaultSteps);
                // Without small values, any step below 1 is dropped, custom ones too: 0.5, 1 and 5
                // give only the 1 and 5 tabs.
                if (!AllowSmallValues) steps = steps.Where(s => s >= 1);
                var stepList = steps.ToList();
                // Tabs are recreated when asked, or when the step count changed because of the
                // filter above.
                if (rebuild || stepList.Count != tabs.Count)
                {
                    // Old tabs are removed and disposed before the new ones are made.
                    foreach (var t in tabs) { Controls.Remove(t); t.Dispose(); }
                    tabs.Clear();
                    foreach (decimal step in stepList)
                    {
                        TradeQTYButton tab = new TradeQTYButton() { Text = step.ToString("#,##0.########", CultureInfo.CurrentCulture), Tag = step, Height = Height - 2, Font = Font };
                        tab.Width = TextRenderer.MeasureText(tab.Text, Font).Width + 12;
                        // Copies the step into a variable of its own so each click handler keeps
                        // its own value.
                        decimal v = step;
                        tab.Click += (s, e) => SetValueFromTab((double)v);
                        tabs.Add(tab);
                        Controls.Add(tab);
                    }
                }
                int x = 0;
                foreach (var tab in tabs)
                {
                    tab.Left = x;
                    tab.Top = 1;
                    // The step is a decimal and the value a double, so they are compared within
                    // 1e-9 rather than exactly.
                    tab.Selected = Math.Abs((double)(decimal)tab.Tag - _currentValue) < 0.000000001;
                    x += tab.Width + 1;
                }
                // A position of 0 hides the button.
                posTab.Visible = CurrentPositionQTY != 0;
                if (posTab.Visible)
                {
                    bool isShort = CurrentPositionQTY < 0;
                    posTab.Text = string.Format("POS {0:#,##0.########} @ {1:#,##0.00##}", CurrentPositionQTY, CurrentPositionPAID);
                    posTab.Width = TextRenderer.MeasureText(posTab.Text, Font).Width + 12;
                    // Aligned to the right edge, but never within 8 px of the last step tab. Tabs
                    // ending at x = 300 in a 400 px control, with a 120 px button, give max(308,
                    // 278) = 308.
                    posTab.Left = Math.Max(x + 8, Width - posTab.Width - 2);
                    posTab.Top = 1;
                    posTab.SelectedBack = isShort ? POS_ShortBackColor : POS_LongBackColor;
                    posTab.SelectedFore = isShort ? POS_ShortForeColor : POS_LongForeColor;
                    // The position button is always drawn selected, so its long or short colours
                    // show.
                    posTab.Selected = true;
                }
            }
            finally
            {
                ResumeLayout();
            }
        }

        private void SetValueFromTab(double value)
        {
            // A value of 0 or less is ignored; that includes the position button with no position.
            if (value <= 0) return;
            // Sets the field directly, so ValueChanged is raised even when the value is unchanged.
            _currentValue = value;
            UpdateTabs(false);
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Tabs are placed again on resize so the position button keeps to the right edge.
            if (posTab != null) UpdateTabs(false);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool result = base.ProcessCmdKey(ref msg, keyData);
            var handler = CustProcessCmdKey;
            // The handler gets the control's own result and its return value is the final one;
            // without a handler the base result stands.
            return handler != null ? handler(ref msg, keyData, result) : result;
        }
    }
}

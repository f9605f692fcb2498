/*
 * A numeric entry field whose spin step follows the size of the value, with typed text parsed
 * through a chosen culture. The Up and Down keys, the wheel, SpinUp and SpinDown all go through
 * _upDownButtonClick, which takes its step from GetIncrement and the level tables and sets the
 * result through SetProposedValue. That call clamps to MinValue..MaxValue and refreshes the base
 * Increment. Enter and validation both call AcceptChange, which parses, can round to a step, then
 * clamps. Typing '%' or '$' flips the entry mode flags, and P, H and Q set quantities.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using C1.Win.C1Input;
using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The numeric field of the trade tickets: a C1NumericEdit whose spin step depends on the size
    /// of the value (the same level tables as MTRibNumericEdit), kept within MinValue..MaxValue,
    /// with quantity shortcut keys and an entry mode (absolute price, offset or percent).
    /// </summary>
    public class MTNumericEdit : C1NumericEdit
    {
        /// <summary>
        /// Parallel to _incValue: a value below _incLevel[i] steps by _incValue[i]. With the
        /// defaults, 0.5 steps by 0.005, 5.25 by 0.01, 42 by 0.1 and 250 by 0.5.
        /// </summary>
        private decimal[] _incLevel = new decimal[] { decimal.One, 10, 100, int.MaxValue };
        private decimal[] _incValue = new decimal[] { 0.005m, 0.01m, 0.1m, 0.5m };
        private NumEntryMode _entryMode = NumEntryMode.Absolute;
        /// <summary>
        /// The culture used for parsing Text in GetValue, in spinning and in AcceptChange.
        /// </summary>
        private CultureInfo _culture = CultureInfo.CurrentCulture;
        private bool _isPegged = false;

        public event EventHandler EntryModeChanged;

        public MTNumericEdit()
        {
        }

        [System.ComponentModel.Browsable(true)]
        public bool AllowTradeQtyShortcuts { get; set; }

        public decimal MinValue { get; set; } = -999999999m;
        public decimal MaxValue { get; set; } = 999999999m;

        /// <summary>The smallest step a spin may take (the symbol's tick size); 0 for none.</summary>
        public decimal MinSpinIncrement { get; set; } = 0;

        /// <summary>When set, a typed value is rounded to the nearest spin step (GetIncrement) when it is committed.</summary>
        [DefaultValue(false)]
        public bool RestrictToSpinValues { get; set; }

        /// <summary>Whether typing '%' switches between percent and plain entry.</summary>
        public bool AllowEntryModePercentChange { get; set; }

        /// <summary>Whether typing '$' switches between offset and absolute entry.</summary>
        public bool AllowEntryModeOffsetChange { get; set; }

        /// <summary>Supplies the price an offset is taken from; in offset mode the spin step is chosen for that price.</summary>
        public Func<decimal> GetIncrementBaseOffset { get; set; }

        public bool EntryModeOffset => (_entryMode & NumEntryMode.Offset) != 0;
        public bool EntryModePercent => (_entryMode & NumEntryMode.Percent) != 0;

        /// <summary>Set while a price peg drives the value; the value is then shown in italics.</summary>
        public bool IsPegged
        {
            get => _isPegged;
            set
            {
                if (_isPegged == value) return;
                _isPegged = value;
                // Only the italic bit changes; the other style bits of the current font are kept,
                // and the early return avoids building a font when nothing changes.
                Font = new Font(Font, value ? (Font.Style | FontStyle.Italic) : (Font.Style & ~FontStyle.Italic));
            }
        }

        public void SetEntryModeOffset(bool value)
        {
            // Offset and Percent are separate bits, so both can be set at once.
            NumEntryMode mode = value ? (_entryMode | NumEntryMode.Offset) : (_entryMode & ~NumEntryMode.Offset);
            SetEntryMode(mode, true);
        }

        public void SetEntryModePercent(bool value, bool notify = true)
        {
            NumEntryMode mode = value ? (_entryMode | NumEntryMode.Percent) : (_entryMode & ~NumEntryMode.Percent);
            SetEntryMode(mode, notify);
        }

        private void SetEntryMode(NumEntryMode mode, bool notify)
        {
            // EntryModeChanged is raised only on a real change, and only when notify is set.
            if (_entryMode == mode) return;
            _entryMode = mode;
            if (notify) EntryModeChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetCultureInfo(CultureInfo culture)
        {
            if (culture == null) return;
            // The value is parsed with the old culture before the switch, then assigned back, so
            // it is not read under the new culture.
            decimal value = GetValue();
            _culture = culture;
            Value = value;
        }

        public void SpinUp() => _upDownButtonClick(1);
        public void SpinDown() => _upDownButtonClick(-1);

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                case '%':
                    // Handled keeps the '%' (or the '$' below) out of the text.
                    if (AllowEntryModePercentChange) { SetEntryModePercent(!EntryModePercent); e.Handled = true; return; }
                    break;
                case '$':
                    if (AllowEntryModeOffsetChange) { SetEntryModeOffset(!EntryModeOffset); e.Handled = true; return; }
                    break;
            }
            if (AllowTradeQtyShortcuts)
            {
                // The shortcuts use the hosting form's symbol and account; on any other form
                // symbol is null and P does nothing.
                TradeWindowBase wb = FindForm() as TradeWindowBase;
                string symbol = wb?.StrSymbol;
                decimal newValue = 0;
                switch (e.KeyChar)
                {
                    case 'P':
                    case 'p':
                        if (wb?.Account != null && !string.IsNullOrWhiteSpace(symbol))
                        {
                            MTTradePositions positions = null;
                            if (wb is TradeTicketWindow) positions = (wb as TradeTicketWindow).CurrentPositions;
                            else if (wb is ChartWindow) positions = (wb as ChartWindow).CurrentPositions;
                            else if (wb is DOMWindow) positions = (wb as DOMWindow).CurrentPositions;
                            // Symbols are compared exactly, case included. Abs turns a short
                            // position into a positive quantity.
                            MTTradePosition position = positions?.Items.FirstOrDefault(X => X.Symbol == symbol);
                            if (position != null) newValue = System.Convert.ToDecimal(Math.Abs(position.QTY));
                        }
                        break;
                    case 'H':
                    case 'h':
                        // Unparsable text reads as 0 here, so H and Q then fall through to the
                        // base as ordinary keys.
                        newValue = GetValue() / 2;
                        break;
                    case 'Q':
                    case 'q':
                        newValue = GetValue() / 4;
                        break;
                }
                // A result of 0 (no position, or an empty field) leaves the key unhandled, so the
                // base gets it.
                if (newValue > 0)
                {
                    // Only whole quantities for non-crypto symbols
                    if (MTSymbolContract.GetSymbolType(symbol) != SymbolType.Crypto)
                        newValue = Math.Max(1, newValue.MTTruncate(0));
                    // Set directly, not through SetProposedValue, so this value is not clamped
                    // here.
                    Value = newValue;
                    e.Handled = true;
                    return;
                }
            }
            base.OnKeyPress(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Up:
                    // Handled here so the base control does not also spin with its own Increment.
                    _upDownButtonClick(1);
                    e.Handled = true;
                    return;
                case Keys.Down:
                    _upDownButtonClick(-1);
                    e.Handled = true;
                    return;
                case Keys.Enter:
                    // Commits the text, then still passes Enter on to the base.
                    AcceptChange();
                    break;
            }
            base.OnKeyDown(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // One step per wheel event, whatever the size of Delta, and only while focused.
            if (Focused && e.Delta != 0) _upDownButtonClick(e.Delta > 0 ? 1 : -1);
        }

        protected override void OnValidated(EventArgs e)
        {
            AcceptChange();
            base.OnValidated(e);
        }

        private void _upDownButtonClick(int delta)
        {
            decimal value = 0;
            // Blank text steps from zero; unparsable non-blank text leaves the value unchanged.
            if (!string.IsNullOrWhiteSpace(Text) && !decimal.TryParse(Text, NumberStyles.Any, _culture, out value))
                return;
            // Stepping down uses the step of the value one step lower, so crossing a level uses
            // the smaller step. Example: 10 has step 0.1, 9.9 has 0.01, so down from 10 gives
            // 9.99, and up from 9.99 gives 10.
            decimal inc = (delta < 0) ? GetIncrement(value - GetIncrement(value)) : GetIncrement(value);
            // A step of 0 (a custom table with a zero step and no MinSpinIncrement) leaves the
            // value as it is.
            if (inc <= 0) return;
            if (delta < 0)
            {
                decimal remainder = value % inc;
                // An off-grid value first snaps up to the grid point above it, so the subtraction
                // lands on the next lower point. Example: 5.237 with step 0.01 becomes 5.24, then
                // 5.23.
                if (remainder != 0) value = (Math.Truncate(value / inc) + (value > 0 ? 1 : 0)) * inc;
                value -= inc;
            }
            else
                value = (Math.Truncate(value / inc) * inc) + inc;
            SetProposedValue(value);
        }

        /// <summary>The spin step for a value: from the level tables, never below MinSpinIncrement.</summary>
        public decimal GetIncrement(decimal value)
        {
            // In offset mode the step is chosen for the base price, not for the small offset
            // itself.
            if (EntryModeOffset && !EntryModePercent && GetIncrementBaseOffset != null)
                value = GetIncrementBaseOffset();
            value = Math.Abs(value);
            // The fallback when the value is at or above every level.
            decimal inc = _incValue[_incValue.Length - 1];
            for (int i = 0; i < _incLevel.Length; i++)
            {
                if (value < _incLevel[i])
                {
                    inc = _incValue[i];
                    break;
                }
            }
            // Example: a tick of 0.05 lifts the 0.01 step of 5.25 to 0.05; 0 has no effect.
            return Math.Max(inc, MinSpinIncrement);
        }

        public void SetCustomIncrements(List<KeyVal> custInc)
        {
            if (custInc == null || custInc.Count == 0)
                return;
            SortedDictionary<decimal, decimal> sortIncs = new SortedDictionary<decimal, decimal>();
            for (int i = 0; i < custInc.Count; i++)
            {
                // Unparsable entries count as 0; non-positive keys are dropped, and for duplicate
                // keys the last one wins.
                decimal key = custInc[i].K.TryParse(decimal.Zero);
                decimal val = custInc[i].V.TryParse(decimal.Zero);
                if (key > 0) sortIncs[key] = val;
            }
            if (sortIncs.Count == 0) return;
            KeyValuePair<decimal, decimal> lastInc = sortIncs.Last();
            // Ends the table at int.MaxValue like the defaults. Example: 1→0.01 and 50→0.05 give
            // the levels 1, 50 and int.MaxValue with the steps 0.01, 0.05 and 0.05.
            if (lastInc.Key < int.MaxValue)
                sortIncs.Add(int.MaxValue, lastInc.Value);
            _incLevel = sortIncs.Keys.ToArray();
            _incValue = sortIncs.Values.ToArray();
            // Refreshes the base control's Increment for the current value under the new table.
            Increment = GetIncrement(GetValue());
        }

        public void SetCustomIncrement(decimal value)
        {
            if (value <= 0) return;
            // A single level gives one fixed step for every value, still floored by
            // MinSpinIncrement.
            _incLevel = new decimal[] { int.MaxValue };
            _incValue = new decimal[] { value };
            Increment = value;
        }

        public decimal GetValue(decimal defaultValue = 0)
        {
            // NumberStyles.Any also accepts currency signs, group separators, parentheses and
            // exponents.
            if (decimal.TryParse(Text, NumberStyles.Any, _culture, out decimal value))
                return value;
            return defaultValue;
        }

        /// <summary>Sets the value, kept within MinValue..MaxValue.</summary>
        public void SetProposedValue(decimal value)
        {
            value = Math.Min(Math.Max(value, MinValue), MaxValue);
            Value = value;
            // Keeps the base control's own Increment in line with the step for the new value.
            Increment = GetIncrement(value);
        }

        /// <summary>Commits the typed text: a number becomes the value (within range), anything else shows the value again.</summary>
        public void AcceptChange()
        {
            if (string.IsNullOrWhiteSpace(Text) || !decimal.TryParse(Text, NumberStyles.Any, _culture, out decimal value))
            {
                object v = Value;
                // Passing through null makes the control show the stored value again, dropping the
                // typed text even though the value has not changed.
                Value = null;
                Value = v;
                return;
            }
            if (RestrictToSpinValues)
            {
                decimal inc = GetIncrement(value);
                // Example: 5.237 with step 0.01 becomes 5.24; midpoints such as 5.235 round away
                // from zero, to 5.24.
                if (inc > 0) value = Math.Round(value / inc, MidpointRounding.AwayFromZero) * inc;
            }
            decimal clamped = Math.Min(Math.Max(value, MinValue), MaxValue);
            // Assigns when the stored value differs or when rounding or clamping changed the
            // input. Example: with MaxValue 100, a typed 150 becomes 100.
            if (Value == null || !(Value is decimal d) || d != clamped || clamped != value)
                Value = clamped;
        }
    }
}

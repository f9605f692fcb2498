/*
 * A ribbon numeric box whose spin step grows with the current value. The step comes from a table
 * of thresholds (_incLevel) and matching steps (_incValue), and it is re-picked into Increment
 * whenever the text or value changes. Spin-button clicks, SpinUp/SpinDown and Up/Down arrow keys
 * all end in _upDownButtonClick. That method first offers an UpDownClick event to subscribers,
 * then snaps the value to a multiple of the step before moving it. Optional P/H/Q key shortcuts
 * set the quantity to the open position's size, half the current value, or a quarter of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using C1.Win.C1Ribbon;


using System.Windows.Forms;

using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
    public class MTRibNumericEdit : RibbonNumericBox
    {
        public delegate void UpDownClickHandler(object sender, UpDownClickArgs args);
        /// <summary>
        /// A subscriber that sets Handled to true cancels the built-in step entirely; CurrentValue
        /// is null when the text is blank or does not parse.
        /// </summary>
        public class UpDownClickArgs
        {
            public UpDownClickArgs()
            {
            }

            public UpDownClickArgs(int delta, decimal? currentValue)
            {
                Delta = delta;
                CurrentValue = currentValue;
                Handled = false;
            }

            public int Delta { get; private set; }
            public decimal? CurrentValue { get; private set; }
            public bool Handled { get; set; }
        }

        public event UpDownClickHandler UpDownClick;
        private string prevValue = null;
        private int custDelta = 0;
        /// <summary>
        /// Parallel arrays kept in ascending level order: a value uses the step at the first index
        /// whose level it is below.
        /// </summary>
        private decimal[] _incLevel = null;
        private decimal[] _incValue = null;

        public MTRibNumericEdit()
        {
            // The designer's default Increment picks the table: below one gives fractional steps,
            // so a value of 5 gets 0.01; otherwise a value of 50 gets 10.
            if (Convert.ToDecimal(Increment) < decimal.One)
            {
                _incLevel = new decimal[] { decimal.One, 10, 100, int.MaxValue };
                _incValue = new decimal[] { 0.005m, 0.01m, 0.1m, 0.5m };
            }
            else
            {
                _incLevel = new decimal[] { 10, 100, 10000, int.MaxValue };
                _incValue = new decimal[] { decimal.One, 10m, 100, 1000 };
            }
        }

        [System.ComponentModel.Browsable(true)]
        public bool AllowTradeQtyShortcuts { get; set; }

        public void SpinUp()
        {
            _upDownButtonClick(1);
        }

        public void SpinDown()
        {
            _upDownButtonClick(-1);
        }

        protected override void OnSpinButtonClick(SpinButtonClickEventArgs e)
        {
            // Marking the click handled stops the base box from applying its own step on top of
            // ours.
            e.Handled = true;
            _upDownButtonClick(e.Delta);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            UpdateIncrements();
        }

        protected override void OnValueChanged(EventArgs e)
        {
            // prevValue is set only while OnKeyDown runs for an arrow key. The pre-key text is
            // restored and the step is replayed through the custom snapping. prevValue is cleared
            // first, so a value change raised by setting Text takes the normal branch instead of
            // replaying again.
            if (prevValue != null)
            {
                string val = prevValue;
                prevValue = null;
                Text = val;
                _upDownButtonClick(custDelta);
            }
            else
            {
                base.OnValueChanged(e);
                UpdateIncrements();
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (AllowTradeQtyShortcuts)
            {
                // Hosts that are not trade windows yield a null symbol, so P finds nothing.
                TradeWindowBase wb = Ribbon.Parent as TradeWindowBase;

                string symbol = wb?.StrSymbol;

                decimal newValue = 0;
                switch (e.KeyChar)
                {
                    case 'P':
                    case 'p':

                        if (wb?.Account != null && !string.IsNullOrWhiteSpace(symbol))
                        {
                            MTTradePositions positions = null;
                            if (wb is ChartWindow) positions = (wb as ChartWindow).CurrentPositions;
                            else if (wb is DOMWindow) positions = (wb as DOMWindow).CurrentPositions;

                            // The first position for the symbol is used; Math.Abs turns a short
                            // position into a positive quantity.
                            MTTradePosition position = positions?.Items.FirstOrDefault(X => X.Symbol == symbol);
                            if (position != null)
                                newValue = Convert.ToDecimal(Math.Abs(position.QTY));
                        }
                        break;
                    case 'H':
                    case 'h':
                        // GetValue gives 0 for unparsable text, so H and Q then leave the value
                        // alone.
                        newValue = Convert.ToDecimal(GetValue() / 2);
                        break;
                    case 'Q':
                    case 'q':
                        newValue = Convert.ToDecimal(GetValue() / 4);
                        break;
                }

                // With shortcuts on, base key handling is skipped for every key, and the key is
                // marked handled only when a positive value results. Example: Q on 7 gives 1.75,
                // truncated to 1; Q on 1 gives 0.25, truncated to 0 and raised to 1.
                if (newValue > 0)
                {
                    // Only whole quantities for non-crypto symbols
                    if (MTSymbolContract.GetSymbolType(symbol) != SymbolType.Crypto)
                        newValue = Math.Max(1, newValue.MTTruncate(0));

                    Value = newValue;
                    e.Handled = true;
                }
            }
            else
                base.OnKeyPress(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Textbox value not updating if changed with up/down keys before losing focus
            switch (e.KeyCode)
            {
                case Keys.Up:
                    prevValue = Text;
                    custDelta = 1;
                    break;

                case Keys.Down:
                    prevValue = Text;
                    custDelta = -1;
                    break;
            }

            // The base control still handles the key; the stored text is consumed when it raises
            // the value change, and cleared here when no change was raised.
            base.OnKeyDown(e);
            prevValue = null;
        }

        private void _upDownButtonClick(int delta)
        {
            MTRibNumericEdit me = this;

            UpDownClickHandler evt = UpDownClick;
            if (evt != null)
            {
                var args = (!string.IsNullOrWhiteSpace(me.Text) && decimal.TryParse(me.Text.ToString(), out decimal d))
                    ? new UpDownClickArgs(delta, d) : new UpDownClickArgs(delta, null);
                evt(this, args);
                if (args.Handled) return;
            }

            decimal inc = Convert.ToDecimal(me.Increment);
            // A zero step would make the divisions below divide by zero.
            if (inc == 0) return;

            decimal value = 0;
            // Blank text counts as 0, while non-blank text that does not parse aborts the step.
            if (!string.IsNullOrWhiteSpace(me.Text) && !decimal.TryParse(me.Text.ToString(), out value))
                return;
            switch (delta)
            {
                case -1:
                    {
                        // The step is chosen for the value one step lower, so moving down across a
                        // threshold uses the smaller step. Example: 10 with step 10 picks 1 and
                        // lands on 9, not 0.
                        inc = GetIncrement(value - inc);
                        Increment = inc;

                        // An off-grid value is rounded up and then stepped down, landing on the
                        // multiple below. Example: 57 with step 10 becomes 60, then 50.
                        decimal remainder = (value % inc);
                        if (remainder != 0)
                            value = (((int)(value / inc)) + 1) * inc;

                        value -= inc;
                        break;
                    }
                case 1:
                    // Truncating to a multiple before adding lands on the next multiple up: 57
                    // with step 10 gives 60.
                    value = ((int)(value / inc) * inc) + inc;
                    break;
            }

            value = Math.Max(value, Minimum);
            value = Math.Min(value, Maximum);

            me.Value = value;
        }

        private void UpdateIncrements()
        {
            decimal value = 0;
            try
            {
                // Unparsable text leaves the current Increment in place.
                if (decimal.TryParse(Text, out value))
                    Increment = GetIncrement(value);
            }
            catch (Exception)
            {

            }
        }

        private decimal GetIncrement(decimal value)
        {
            // The comparison is strict, so a value equal to a level uses the next step: 10 in the
            // integer table steps by 10. Values at or above the last level fall back to the last
            // step.
            for (int i = 0; i < _incLevel.Length; i++)
            {
                if (value < _incLevel[i])
                {
                    return _incValue[i];
                }
            }

            return _incValue[_incValue.Length - 1];
        }

        public void SetCustomIncrements(List<KeyVal> custInc)
        {
            if (custInc == null || custInc.Count == 0)
                return;

            // The sorted dictionary yields the ascending levels GetIncrement relies on; a repeated
            // positive level makes Add throw.
            SortedDictionary<decimal, decimal> sortIncs = new SortedDictionary<decimal, decimal>();

            decimal key = 0.0M;
            decimal val = 0.0M;
            for (int i = 0; i < custInc.Count; i++)
            {
                key = custInc[i].K.TryParse(decimal.Zero);
                val = custInc[i].V.TryParse(decimal.Zero);
                // Levels that come out as zero or below are dropped.
                if (key > 0) sortIncs.Add(key, val);
            }

            if (sortIncs.Count == 0) return;

            KeyValuePair<decimal, decimal> lastInc = sortIncs.Last();
            // An int.MaxValue sentinel repeating the last step gives values above every supplied
            // level a match.
            if (lastInc.Key < int.MaxValue)
                sortIncs.Add(int.MaxValue, lastInc.Value);

            _incLevel = sortIncs.Keys.ToArray();
            _incValue = sortIncs.Values.ToArray();

            // Re-running the value-change path calls UpdateIncrements, so the new table takes
            // effect at once.
            OnValueChanged(EventArgs.Empty);
        }

        public void SetCustomIncrement(decimal value)
        {
            if (value <= 0) return;

            // A single level makes every value below int.MaxValue use one fixed step.
            _incLevel = new decimal[] { int.MaxValue };
            _incValue = new decimal[] { value };

            OnValueChanged(EventArgs.Empty);
        }

        public decimal GetValue(decimal defaultValue = 0)
        {
            decimal value = defaultValue;
            try
            {
                // TryParse overwrites value with 0 on failure, hence the explicit return of
                // defaultValue below.
                if (decimal.TryParse(Text, out value))
                    return value;
            }
            catch (Exception)
            {

            }

            return defaultValue;
        }
    }
}

/*
 * Lays out four quote radio buttons and a numeric offset box in code, and holds the chosen quote
 * type, mode and amount in fields. The Params setter loads these fields and sets the controls
 * under _loading, so the control handlers do not echo the loaded values back as user edits. User
 * edits then update the fields, set IsDirty and raise ParameterChanged. The Params getter always
 * returns a new three-element array built from the fields.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// The drop-down (hosted by WinHost.OpenDropDown) that picks a price peg's offset: the quote it
    /// is taken from (Bid, Ask or Last; Main for a conditional leg, which offsets from the main
    /// price) and the amount (a currency amount, or a percentage when the mode is OffsetPT).
    /// Params are [PricePegOffsetType, PricePegMode, double amount]; each change raises
    /// ParameterChanged ("OffsetType" or "Amount").
    /// </summary>
    public class PricePegSelector : BaseWinEditor
    {
        private readonly RadioButton rbBid = new RadioButton { Text = "Bid", AutoSize = true };
        private readonly RadioButton rbAsk = new RadioButton { Text = "Ask", AutoSize = true };
        private readonly RadioButton rbLast = new RadioButton { Text = "Last", AutoSize = true };
        private readonly RadioButton rbMain = new RadioButton { Text = "Main", AutoSize = true, Visible = false };
        private readonly Label labAmount = new Label { Text = "Offset:", AutoSize = true };
        /// <summary>
        /// Offsets range from -1,000,000 to 1,000,000 in steps of 0.01.
        /// </summary>
        private readonly NumericUpDown numAmount = new NumericUpDown { DecimalPlaces = 4, Minimum = -1000000m, Maximum = 1000000m, Increment = 0.01m, Width = 90, TextAlign = HorizontalAlignment.Right };
        private readonly Label labUnit = new Label { AutoSize = true };

        /// <summary>
        /// Defaults used when Params is never set or lacks an entry.
        /// </summary>
        private PricePegOffsetType _type = PricePegOffsetType.Last;
        private PricePegMode _mode = PricePegMode.Offset;
        private double _amount;
        private bool _loading;

        public PricePegSelector()
        {
            Initialize();
            rbBid.SetBounds(8, 8, 50, 20);
            rbAsk.SetBounds(60, 8, 50, 20);
            rbLast.SetBounds(112, 8, 55, 20);
            rbMain.SetBounds(168, 8, 55, 20);
            labAmount.SetBounds(8, 38, 50, 16);
            numAmount.Location = new Point(60, 35);
            labUnit.Location = new Point(154, 38);
            Controls.AddRange(new Control[] { rbBid, rbAsk, rbLast, rbMain, labAmount, numAmount, labUnit });
            foreach (RadioButton rb in new[] { rbBid, rbAsk, rbLast, rbMain })
                rb.CheckedChanged += Base_CheckedChanged;
            numAmount.ValueChanged += NumAmount_ValueChanged;
            NeededWidth = 230;
            NeededHeight = 66;
        }

        public override object[] Params
        {
            get { return new object[] { _type, _mode, _amount }; }
            set
            {
                // Gives the base editor the raw array before this editor reads it.
                base.Params = value;
                _loading = true;
                try
                {
                    if (value != null)
                    {
                        // Entries are read by position and checked by type; a missing or
                        // wrong-typed entry leaves that field as it was.
                        if (value.Length > 0 && value[0] is PricePegOffsetType t) _type = t;
                        if (value.Length > 1 && value[1] is PricePegMode m) _mode = m;
                        // Converted with the invariant culture, so a string amount must use '.' as
                        // the decimal point.
                        if (value.Length > 2 && value[2] != null) _amount = Convert.ToDouble(value[2], CultureInfo.InvariantCulture);
                    }
                    // None becomes Last so that exactly one radio button is checked.
                    if (_type == PricePegOffsetType.None) _type = PricePegOffsetType.Last;
                    // Main is offered only when the loaded type is Main; switching to another
                    // quote leaves it visible until the next load.
                    rbMain.Visible = _type == PricePegOffsetType.Main;
                    rbBid.Checked = _type == PricePegOffsetType.Bid;
                    rbAsk.Checked = _type == PricePegOffsetType.Ask;
                    rbLast.Checked = _type == PricePegOffsetType.Last;
                    rbMain.Checked = _type == PricePegOffsetType.Main;
                    bool pct = _mode == PricePegMode.OffsetPT;
                    labUnit.Text = pct ? "%" : "";
                    // Percentages show 2 decimals and currency amounts show 4.
                    numAmount.DecimalPlaces = pct ? 2 : 4;
                    decimal v = (decimal)_amount;
                    // Clamped to the box's range; for example, 2,500,000 shows as 1,000,000, while
                    // _amount keeps the loaded value until the user edits.
                    numAmount.Value = Math.Max(numAmount.Minimum, Math.Min(numAmount.Maximum, v));
                }
                finally
                {
                    _loading = false;
                }
            }
        }

        private void Base_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged also fires on the button being unchecked; only the newly checked
            // button updates the type.
            if (_loading || !(sender is RadioButton rb) || !rb.Checked) return;
            // Any button other than Bid, Ask or Main maps to Last.
            _type = rb == rbBid ? PricePegOffsetType.Bid : rb == rbAsk ? PricePegOffsetType.Ask : rb == rbMain ? PricePegOffsetType.Main : PricePegOffsetType.Last;
            IsDirty = true;
            OnParameterChanged("OffsetType");
        }

        private void NumAmount_ValueChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            _amount = (double)numAmount.Value;
            IsDirty = true;
            OnParameterChanged("Amount");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Selecting the whole text and focusing the box lets the user type a new amount
            // straight away.
            numAmount.Select(0, numAmount.Text.Length);
            numAmount.Focus();
        }
    }
}

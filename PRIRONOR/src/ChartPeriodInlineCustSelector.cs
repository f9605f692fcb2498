using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR
{
    /// <summary>
    /// Editor (hosted by WinHost) of the custom period of the quote grid's inline charts.
    /// Params are [bool isHist, long period]: an intraday period is in minutes (the grid turns
    /// ticks into minutes before and back after), a historical one in months. IsHist and
    /// ChartPeriod give the edited values; each change raises ParameterChanged.
    /// </summary>
    public class ChartPeriodInlineCustSelector : BaseWinEditor
    {
        public const long MaxMinutes = 60 * 24 * 30;
        public const long MaxMonths = 100;   // the grid reads 1 to 100 as months, more as a count of bars

        private readonly RadioButton _rbIntraday;
        private readonly RadioButton _rbHist;
        private readonly NumericUpDown _value;
        private readonly Label _unit;
        private bool _loading;

        public ChartPeriodInlineCustSelector()
        {
            Initialize();
            _rbIntraday = new RadioButton { Text = "Intraday", Location = new Point(8, 8), AutoSize = true, Checked = true };
            _rbHist = new RadioButton { Text = "Daily", Location = new Point(100, 8), AutoSize = true };
            _value = new NumericUpDown { Location = new Point(8, 36), Width = 90, Minimum = 1, Maximum = MaxMinutes, Value = 390 };
            _unit = new Label { Location = new Point(104, 39), AutoSize = true, Text = "minutes" };
            _rbIntraday.CheckedChanged += (s, e) => OnValuesChanged("IsHist");
            _rbHist.CheckedChanged += (s, e) => OnValuesChanged("IsHist");
            _value.ValueChanged += (s, e) => OnValuesChanged("ChartPeriod");
            Controls.AddRange(new Control[] { _rbIntraday, _rbHist, _value, _unit });
            NeededWidth = 200;
            NeededHeight = 68;
        }

        public bool IsHist
        {
            get { return _rbHist.Checked; }
            set { _rbHist.Checked = value; _rbIntraday.Checked = !value; }
        }

        /// <summary>Minutes (intraday) or months (historical).</summary>
        public long ChartPeriod
        {
            get { return (long)_value.Value; }
            set { _value.Value = Math.Max(_value.Minimum, Math.Min(_value.Maximum, value)); }
        }

        public override object[] Params
        {
            get { return new object[] { IsHist, ChartPeriod }; }
            set
            {
                base.Params = value;
                if (value == null || value.Length < 2) return;
                _loading = true;
                try
                {
                    bool hist = value[0] is bool b && b;
                    long period = 0;
                    try { period = Convert.ToInt64(value[1]); } catch (Exception) { }
                    IsHist = hist;
                    _value.Maximum = hist ? MaxMonths : MaxMinutes;
                    if (period > 0) ChartPeriod = period;
                    _unit.Text = hist ? "months" : "minutes";
                }
                finally
                {
                    _loading = false;
                }
            }
        }

        private void OnValuesChanged(string name)
        {
            if (_loading) return;
            if (name == "IsHist")
            {
                _value.Maximum = IsHist ? MaxMonths : MaxMinutes;
                _unit.Text = IsHist ? "months" : "minutes";
            }
            IsDirty = true;
            OnParameterChanged(name);
        }
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>What a chart period is chosen for.</summary>
    public enum ChartPeriodType
    {
        Intraday,
        Historical,
        /// <summary>The compare anchor (where compared symbols start from).</summary>
        Anchor
    }

    /// <summary>
    /// Base of the chart's custom period editors (hosted by WinHost). Params are [ChartPeriod period,
    /// ChartPeriodType kind]. The period is typed in the way ChartPeriod writes itself (for example
    /// "5 Days" or "100 Bars"), or picked from the usual ones; a text that does not read as a period is
    /// shown in red and not taken.
    /// </summary>
    public abstract class ChartPeriodCustSelectorBase : BaseWinEditor
    {
        private readonly ComboBox _text = new ComboBox();
        private readonly Label _hint = new Label();
        private ChartPeriod _period = new ChartPeriod();
        private ChartPeriodType _kind;
        private bool _loading;

        protected abstract string[] Choices { get; }

        protected ChartPeriodCustSelectorBase()
        {
            Initialize();
            _text.SetBounds(8, 8, 184, 21);
            _hint.SetBounds(8, 34, 184, 16);
            _hint.Text = "Period";
            _text.Items.AddRange(Choices);
            _text.TextChanged += (s, e) => TextEdited();
            Controls.AddRange(new Control[] { _text, _hint });
            NeededWidth = 200;
            NeededHeight = 56;
        }

        public ChartPeriod Period { get { return _period; } }

        public override object[] Params
        {
            get { return new object[] { _period, _kind }; }
            set
            {
                base.Params = value;
                if (value == null || value.Length < 1) return;
                _loading = true;
                try
                {
                    if (value[0] is ChartPeriod) _period = ((ChartPeriod)value[0]).Copy();
                    if (value.Length > 1 && value[1] is ChartPeriodType) _kind = (ChartPeriodType)value[1];
                    _hint.Text = _kind == ChartPeriodType.Anchor ? "Compare from" : "Period";
                    _text.Text = _period.ToString();
                }
                finally
                {
                    _loading = false;
                }
            }
        }

        private void TextEdited()
        {
            if (_loading) return;
            ChartPeriod p = new ChartPeriod(_text.Text);
            bool ok = !p.IsInvalid && p.IsValid;
            _text.ForeColor = ok ? SystemColors.WindowText : Color.Red;
            if (!ok) return;
            _period = p;
            IsDirty = true;
            OnParameterChanged("ChartPeriod");
        }
    }

    /// <summary>The custom period editor of intraday charts.</summary>
    public class ChartPeriodIntradayCustSelector : ChartPeriodCustSelectorBase
    {
        protected override string[] Choices
        {
            get { return new[] { "1 Days", "2 Days", "5 Days", "10 Days", "100 Bars", "500 Bars", "1000 Bars" }; }
        }
    }

    /// <summary>The custom period editor of historical charts.</summary>
    public class ChartPeriodHistCustSelector : ChartPeriodCustSelectorBase
    {
        protected override string[] Choices
        {
            get { return new[] { "1 Months", "3 Months", "6 Months", "1 Years", "2 Years", "5 Years", "100 Bars", "250 Bars" }; }
        }
    }

    /// <summary>
    /// The custom candle frequency editor (hosted by WinHost). Params are [ChartFrequency frequency,
    /// MTChartFreqType type]: the value is typed or spun, its type comes from the chart type, and Percent
    /// makes box sizes a percent of the price.
    /// </summary>
    public class ChartFreqCustSelector : BaseWinEditor
    {
        private readonly NumericUpDown _value = new NumericUpDown { DecimalPlaces = 4, Minimum = 0.0001M, Maximum = 1000000M, Increment = 1 };
        private readonly Label _unit = new Label();
        private readonly CheckBox _percent = new CheckBox { Text = "Percent" };
        private ChartFrequency _freq = new ChartFrequency(1);
        private MTChartFreqType _type = MTChartFreqType.Time;
        private bool _loading;

        public ChartFreqCustSelector()
        {
            Initialize();
            _value.SetBounds(8, 8, 100, 21);
            _unit.SetBounds(114, 11, 80, 16);
            _percent.SetBounds(8, 34, 100, 20);
            _value.ValueChanged += (s, e) => Edited();
            _percent.CheckedChanged += (s, e) => Edited();
            Controls.AddRange(new Control[] { _value, _unit, _percent });
            NeededWidth = 200;
            NeededHeight = 60;
        }

        public override object[] Params
        {
            get { return new object[] { _freq, _type }; }
            set
            {
                base.Params = value;
                if (value == null || value.Length < 1) return;
                _loading = true;
                try
                {
                    if (value.Length > 1 && value[1] is MTChartFreqType) _type = (MTChartFreqType)value[1];
                    if (value[0] is ChartFrequency) _freq = ((ChartFrequency)value[0]).Copy();
                    _freq.FreqType = _type;
                    _value.Value = Math.Max(_value.Minimum, Math.Min(_value.Maximum, (decimal)_freq.Value));
                    _percent.Checked = _freq.IsPercent;
                    _percent.Visible = _type == MTChartFreqType.BoxSize || _type == MTChartFreqType.Range;
                    _unit.Text = _type.ToString();
                }
                finally
                {
                    _loading = false;
                }
            }
        }

        private void Edited()
        {
            if (_loading) return;
            _freq = new ChartFrequency((double)_value.Value, _type, _percent.Visible && _percent.Checked);
            IsDirty = true;
            OnParameterChanged("ChartFrequency");
        }
    }

    /// <summary>
    /// The price axis editor (hosted by WinHost). Params are [ChartAxisParams]: the axis settings are
    /// edited on a copy shown in a property grid, and each change is handed back.
    /// </summary>
    public class ChartAxisSelector : BaseWinEditor
    {
        private readonly PropertyGrid _grid = new PropertyGrid { HelpVisible = false, ToolbarVisible = false, PropertySort = PropertySort.Alphabetical };
        private ChartAxisParams _params = new ChartAxisParams();

        public ChartAxisSelector()
        {
            Initialize();
            _grid.Dock = DockStyle.Fill;
            _grid.PropertyValueChanged += (s, e) =>
            {
                IsDirty = true;
                OnParameterChanged(e.ChangedItem?.Label ?? "AxisParams");
            };
            Controls.Add(_grid);
            NeededWidth = 280;
            NeededHeight = 260;
            // The needed size is measured again from the docked grid (ResizeCanvas), so the grid starts at it.
            Size = new Size(NeededWidth, NeededHeight);
        }

        public override object[] Params
        {
            get { return new object[] { _params }; }
            set
            {
                base.Params = value;
                if (value == null || value.Length < 1 || !(value[0] is ChartAxisParams)) return;
                _params = ((ChartAxisParams)value[0]).Copy();
                _grid.SelectedObject = _params;
            }
        }
    }
}

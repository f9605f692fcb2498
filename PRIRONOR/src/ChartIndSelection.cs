using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// The chart's indicator picker: the available indicators on the left, the chart's on the right.
    /// Adding puts an indicator on the main chart or a new separate chart (as the indicator shows), Edit
    /// opens its parameters in the indicator editor, Remove takes it off. Every change is handed to the
    /// chart at once through ParameterChanged (with the new list in ChartIndicators); OK keeps them.
    /// Once loaded it lets go of the window start lock the chart took before opening it, as managed windows do.
    /// </summary>
    public class ChartIndSelection : Form
    {
        private readonly bool _intraday;
        private readonly string _symbol;
        private List<ChartIndicator> _chartIndicators = new List<ChartIndicator>();
        private readonly ListBox _available = new ListBox();
        private readonly ListBox _onChart = new ListBox();
        private readonly TextBox _filter = new TextBox();
        private readonly Button _add = new Button { Text = "Add >" };
        private readonly Button _remove = new Button { Text = "< Remove" };
        private readonly Button _edit = new Button { Text = "Edit..." };
        private readonly Button _ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
        private readonly Button _cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        private IndEditorHost _host;

        /// <summary>The chart window the indicators are for.</summary>
        public object ParentChart { get; set; }

        public event PropertyChangedEventHandler ParameterChanged;

        public ChartIndSelection(bool intraday, string symbol)
        {
            _intraday = intraday;
            _symbol = symbol;
            Text = "Indicators - " + symbol;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 400);
            MinimizeBox = false;
            MaximizeBox = false;

            _filter.SetBounds(8, 8, 240, 20);
            _available.SetBounds(8, 34, 240, 320);
            _add.SetBounds(256, 120, 96, 26);
            _remove.SetBounds(256, 152, 96, 26);
            _edit.SetBounds(256, 184, 96, 26);
            _onChart.SetBounds(360, 8, 192, 346);
            _ok.SetBounds(392, 364, 76, 26);
            _cancel.SetBounds(476, 364, 76, 26);
            Controls.AddRange(new Control[] { _filter, _available, _add, _remove, _edit, _onChart, _ok, _cancel });
            AcceptButton = _ok;
            CancelButton = _cancel;

            _available.DisplayMember = "Name";
            _onChart.DisplayMember = "LongNameWithParams";
            _filter.TextChanged += (s, e) => FillAvailable();
            _available.DoubleClick += (s, e) => AddSelected();
            _add.Click += (s, e) => AddSelected();
            _remove.Click += (s, e) => RemoveSelected();
            _edit.Click += (s, e) => EditSelected();
            _onChart.DoubleClick += (s, e) => EditSelected();
            FillAvailable();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            while (System.Threading.Monitor.IsEntered(PRIRONOR.RegWin.MTManagedWindow.WinStartupLock))
                System.Threading.Monitor.Exit(PRIRONOR.RegWin.MTManagedWindow.WinStartupLock);
        }

        /// <summary>The chart's indicators; the dialog works on the list it is given.</summary>
        public List<ChartIndicator> ChartIndicators
        {
            get { return _chartIndicators; }
            set
            {
                _chartIndicators = value ?? new List<ChartIndicator>();
                FillOnChart();
            }
        }

        private void FillAvailable()
        {
            string f = _filter.Text.Trim();
            _available.BeginUpdate();
            _available.Items.Clear();
            // as a layout's load does, an indicator only for charts of the other kind is not offered
            foreach (IndicatorListMember m in Indicator.Available.OrderBy(x => x.Name))
                if (m.HistOrIntraday != (_intraday ? IndicatorHistOrIntraday.HistOnly : IndicatorHistOrIntraday.IntradayOnly) &&
                    (f.Length == 0 || (m.Name ?? "").IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0))
                    _available.Items.Add(m);
            // the user's and the built-in paintbars, each put on the chart as a Paintbar indicator showing it
            foreach (PaintbarFileHeader pb in Indicator.AvailablePaintbars.Where(x => x != null && !x.DoNotShow && (f.Length == 0 || (x.Name ?? "").IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0)).OrderBy(x => x.Name))
                _available.Items.Add(pb);
            _available.EndUpdate();
        }

        private void FillOnChart()
        {
            _onChart.BeginUpdate();
            _onChart.Items.Clear();
            foreach (ChartIndicator ci in _chartIndicators)
                _onChart.Items.Add(ci);
            _onChart.EndUpdate();
        }

        private void Changed(string what)
        {
            FillOnChart();
            ParameterChanged?.Invoke(this, new PropertyChangedEventArgs(what));
        }

        private void AddSelected()
        {
            PaintbarFileHeader pb = _available.SelectedItem as PaintbarFileHeader;
            IndicatorListMember m = pb != null ? new IndicatorListMember(typeof(Ind_Paintbar)) : _available.SelectedItem as IndicatorListMember;
            if (m == null) return;
            // main-chart indicators (and those only for it, as pivots) go on chart 0, the others each on a new chart under the main one
            int forChart = m.ShowType == IndicatorShowType.OnMain || m.ShowType == IndicatorShowType.OnlyOnMain ? 0 :
                (_chartIndicators.Count == 0 ? 1 : Math.Max(1, _chartIndicators.Max(x => x.ForChart) + 1));
            ChartIndicator ci = new ChartIndicator(m.IndicatorClass, forChart, _intraday);
            if (pb != null) ci.Indicator.ParamValues[Ind_Paintbar.ID_Paintbar].StringValue = pb.ID;
            if (ci.Indicator != null && !ci.IsAuthorized)
            {
                MessageBox.Show(this, ci.Indicator.Name + " is not part of your plan.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // as the chart's own add does: a main-chart indicator takes the colours after those the main chart's
            // others reserve and goes before the first separate chart's, so that it stays on the main chart
            if (forChart == 0)
            {
                ci.AssignColors(1000 + _chartIndicators.Where(x => x.ForChart == 0).Sum(x => x.Indicator.ReserveDefaultColors));
                int at = _chartIndicators.FindIndex(x => x.ForChart > 0);
                _chartIndicators.Insert(at < 0 ? _chartIndicators.Count : at, ci);
            }
            else
            {
                ci.AssignColors(2000);
                _chartIndicators.Add(ci);
            }
            Changed("Add");
            _onChart.SelectedItem = ci;
        }

        private void RemoveSelected()
        {
            ChartIndicator ci = _onChart.SelectedItem as ChartIndicator;
            if (ci == null) return;
            _chartIndicators.Remove(ci);
            Changed("Remove");
        }

        private void EditSelected()
        {
            ChartIndicator ci = _onChart.SelectedItem as ChartIndicator;
            if (ci == null || ci.Indicator == null) return;
            if (_host != null && !_host.IsDisposed) _host.Close();
            IChartWindow chart = ParentChart as IChartWindow;
            Point at = _onChart.PointToScreen(new Point(_onChart.Width, 0));
            _host = IndEditorHost.OpenDropDown(this, at, ToolStripDropDownDirection.BelowRight, chart?.ColorSetID ?? MTColor.COLORSET_ID_DEFAULT,
                chart?.ChartBackgroundColor ?? Color.Black, ci.Indicator, false, IndEditorHost.DialogButtons.OK | IndEditorHost.DialogButtons.Cancel, ci.Description);
            IndEditorHost host = _host;
            host.ParameterChanged += (s, e) => { ci.Indicator.ParamValues = host.ParamValues; Changed(e.PropertyName); };   // the edit is the editor's copy until its OK
        }
    }
}

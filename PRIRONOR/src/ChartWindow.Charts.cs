using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;

using Steema.TeeChart.Tools;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Drawing;
using PRIRONOR.Util;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Charting;
using PRIRONOR.Charting;


namespace PRIRONOR
{
    /// <summary>
    /// A class to hold the collection of TChart's in the ChartWindow.  TChart[0] is always the main chart.
    /// Negative charts are below TChart[0]; charts above(after) are positive.
    /// </summary>
    public class ChartWindowCharts : IEnumerable<ChartInfo> 
    {
        private bool _hideMainIndicators;
        private bool _hideExtraIndicators;

        private List<ChartInfo> _chart = new List<ChartInfo>();
        private int MainChartPos = 0;

        public bool NeedsVisualRangeIndicators = false;

        private int _newyaxislabelwidth = 0;

        public ChartWindowCharts(ChartInfo MainChartInfo)
        {
            _chart.Add(MainChartInfo);
            this.MainChartPos = 0;
        }

        public IEnumerator<ChartInfo> GetEnumerator()
        {
            return ((IEnumerable<ChartInfo>)_chart).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _chart.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return _chart.Count;
            }
        }

        public List<ChartInfo> ChartList
        {
            get
            {
                return _chart;
            }
        }

        // The main series should always be null unless our MainChart was constructed by the ChartWindow.  That happens when the window
        // starts with a saved workspace that opens with already established indicators
        public Series MainSeries { get; set; }

        public int LowChartNum
        {
            get
            {
                return -MainChartPos;
            }
        }

        public int HighChartNum
        {
            get
            {
                return _chart.Count - MainChartPos;
            }
        }
        /// <summary>
        /// This is only usable if all the charts are already established.  Call Reset() first
        /// </summary>
        /// <param name="chartid">the chart number - Main = 0;  Negatives are < 0 positives are > 0</param>
        /// <returns></returns>
        public ChartInfo this[int chartid]
        {
            get
            {
                if ((MainChartPos + chartid) >= 0 && (MainChartPos + chartid) < _chart.Count)
                    return _chart[(MainChartPos + chartid)];
                else
                    return null;
            }
        }
        // this is a special case because the MainChart actually lives in ChartWindow
        private ChartInfo MainChart
        {
            get
            {
                return this[0];
            }
        }
        private ChartWindow Parent
        {
            get
            {
                return this.MainChart.Parent;
            }
        }

        /// <summary>
        /// Use this to clear out the charts to set up for a new collection.
        /// </summary>
        /// <param name="From">low chart index</param>
        /// <param name="To">High chart index</param>
        public void Reset(int From, int To)
        {
            ChartWindow W = Parent;
            for (int i = _chart.Count - 1; i >= 0; i--)
            {
                if (_chart[i] == null)
                {
                    _chart.RemoveAt(i);
                }
                else if (_chart[i].ChartNumber < From || _chart[i].ChartNumber > To)
                {
                    //  the chart no longer exists (it sits in its pane: disposing takes it out of there, and a paint
                    //  still queued for it is not run)
                    _chart[i].TheChart.Dispose();
                    W.Controls.Remove(_chart[i].Overlay);
                    CalcHeightPercentsFromSizeRatios();
                    _chart.RemoveAt(i);
                    CalcSizeRatiosFromHeightPercents();
                }
            }

            int low = _chart[0].ChartNumber;
            int high = _chart[_chart.Count - 1].ChartNumber;
            if (From < 0)
            {
                for (int i = low; i > From; i--)
                {
                    _chart.Insert(0, null);  // fill it up with offsets
                    low--;
                }
            }
            for (int i = high + 1; i <= To; i++)
            {
                if (i > high)
                {
                    _chart.Add(null);
                    high++;
                }
            }
            MainChartPos = _chart.FindIndex(C => C != null && C.ChartNumber == 0);

        }

        public void Add(ChartInfo chart, int chartNum)
        {
            int pos = MainChartPos + chartNum;
            if (pos < 0 || pos > _chart.Count - 1)
            {
                throw new ArgumentOutOfRangeException("chartNum",
                    string.Format("ChartWindowCharts.Add chartNum out of range: {0}.  MainChart={1} _chartCount{2}", 
                        chartNum, MainChartPos, _chart.Count));
            }
            _chart[pos] = chart;
        }

        public bool NeedsTimeUpdates { get => _needsTimeUpdates; set => _needsTimeUpdates = value; }
        private bool _needsTimeUpdates = false;

        public bool HideMainIndicators
        {
            get
            {
                return _hideMainIndicators;
            }
            set
            {
                _hideMainIndicators = value;
                foreach (ChartInfo inf in _chart)
                {
                    if (inf.ChartNumber == 0)
                    {
                        inf.HideIndicators = value;
                    }
                }
            }
        }

        public bool HideSeparateIndicators
        {
            get
            {
                return _hideExtraIndicators;
            }
            set
            {
                _hideExtraIndicators = value;
                foreach (ChartInfo inf in _chart)
                {
                    if (inf.ChartNumber != 0)
                    {
                        inf.HideIndicators = value;
                    }
                }
            }
        }



        /// <summary>
        /// When opening a workspace, we read a List otChartIndicators that were saved at closing time and some
        /// of these are for other charts than chart 0 (which always exists).  This fixes up the charts
        /// to contain all exising indicators.  Also call this when switching charts and removing or inserting
        /// indicators
        /// </summary>
        /// <param name="_PatternSelection"></param>
        /// <param name="Indicators"></param>
        public void ReinitializeFromIndicators(CandlePatternSelection _PatternSelection, List<ChartIndicator> Indicators)
        {
            lock (_chart)
            {
                this.NeedsVisualRangeIndicators = false;

                /*
                 * NOTE: Chart Numbers OTHER that the MAIN Chart are NEGATIVE if they are BELOW the main chart and Positive if ABOVE
                 *       The MainChart number = 0
                 */

                #region Clear out the old ChartList

                foreach (ChartInfo chart in _chart)
                {
                    if (chart == null)
                        continue;
                    chart.RemoveAllIndicators();
                    chart.NeedsTimeUpdates = false;
                }
                NeedsTimeUpdates = false;

                #endregion

                if (Indicators == null)
                    Indicators = new List<ChartIndicator>();

                int pos = Indicators.FindLastIndex(ind => ind.ForChart < 0);

                // we need to correct the negative chart numbers which should be packed in order by (Low to High) the codebase 
                // requires that we have a low negative of -1 if we have -2, etc

                // go from High to Low (right to left)
                if (pos >= 0)
                {
                    int j = 0;
                    while (pos >= 0)
                    {
                        if (!Indicators[pos].IsLinkedToNext)
                            j--;
                        Indicators[pos].ForChart = j;
                        pos--;
                    }
                }

                pos = Indicators.FindIndex(ind => ind.ForChart > 0);

                // go from  Positives from Low to High (left to right)
                if (pos >= 0)
                {
                    int j = 0;
                    bool first = true;
                    while (pos < Indicators.Count)
                    {
                        if (first || !Indicators[pos - 1].IsLinkedToNext)
                            j++;
                        first = false;
                        Indicators[pos].ForChart = j;
                        pos++;
                    }
                }



                // The range depends on the first and last indicators carrying the lowest and
                // highest pane numbers. Zero is always inside it, so the main pane is kept even
                // when there are no indicators.
                int low = 0;
                int high = 0;
                if (Indicators.Count > 0)
                {
                    low = Math.Min(Indicators[0].ForChart, 0);
                    high = Math.Max(Indicators[Indicators.Count - 1].ForChart, 0);
                }
                // Reset must run before any pane is created. It drops panes outside the range and
                // pads the list with null slots so that Add can index by pane number.
                Reset(low, high);

                ChartInfo ci;
                for (int chartnum = low; chartnum <= high; chartnum++)
                {
                    if (this[chartnum] == null)
                    {
                        ci = new ChartInfo(Parent, Parent.MakeNewTChart(chartnum), Parent.MakeNewOverlay(chartnum));
                        ci.ChartNumber = chartnum;
                        Add(ci, chartnum);
                    }
                }


                // Pattern indicators are stripped here because the pattern entry for pane 0 is
                // rebuilt below from the pattern selection. Without this, each call would add
                // another copy.
                for (int pi = Indicators.Count - 1; pi >= 0; pi--)
                    if (Indicators[pi].Indicator is PRIRONOR.Charting.Ind_Patterns)
                        Indicators.RemoveAt(pi);

                // now read the list into the chart and set up
                foreach (ChartInfo chart in _chart)
                {
                    if (chart == null)  // this shouldn't happen but does see BUG 43443
                        continue;
                    Parent.SetupTChart(chart.TheChart);
                    chart.Indicators.Clear();
                    int usingpaintbar = 0;


                    // This is inserted at index 0 of the shared list, so it is seen before the
                    // main pane's other indicators and becomes its first entry.
                    if (chart.ChartNumber == 0)  // these are NOT present in the Indicators array- we insert them now for chart 0
                    {
                        if (_PatternSelection != null && _PatternSelection.Count > 0)
                        {
                            ChartIndicator pat = new ChartIndicator(typeof(Ind_Patterns), 0, Parent.Intraday);
                            pat.Indicator.PBOffsets = chart.PBOffsetsFore;
                            Indicators.Insert(0, pat);
                        }
                    }

                    bool first = true;
                    foreach (ChartIndicator ind in Indicators)
                    {
                        if (ind.ForChart == chart.ChartNumber)
                        {
                            chart.Indicators.Add(ind);

                            if (chart.ChartNumber == 0)
                                usingpaintbar = 0;

                            // When either flag is set, the indicator connects without taking a new
                            // paint bar slot. Otherwise the counter moves forward so each
                            // indicator gets its own slot. Hidden indicators are forced onto the
                            // flagged path, and the flag is written back into the indicator's
                            // parameters.
                            bool needspb = ind.Indicator.ParamValues[100001].BooleanValue
                                        || ind.Indicator.ParamValues[100006].BooleanValue;
                            if ((this._hideMainIndicators && chart.ChartNumber == 0)
                                    || (_hideExtraIndicators && chart.ChartNumber != 0))
                            {
                                needspb = true;
                                ind.Indicator.ParamValues[100006].BooleanValue = true;
                            }


                            if (!needspb)
                                ind.ConnectToChart(Parent, chart.TheChart, chart, usingpaintbar++, ind.IsUnsynced);
                            else
                                ind.ConnectToChart(Parent, chart.TheChart, chart, usingpaintbar, ind.IsUnsynced);

                            // Only the first indicator connected to a pane tags the pane's first
                            // axis with its type.
                            if (first)
                                (chart.ChartAxes[0] as ChartInfo.ChartAxis).IndicatorID = ind.Indicator.IndicatorTypeID;
                            first = false;
                            if (ind.Indicator.NeedsToBeTimeUpdated)
                            {
                                chart.NeedsTimeUpdates = true;
                                this.NeedsTimeUpdates = true;
                            }
                            if (ind.Indicator is Ind_VolumeByPriceHist || ind.Indicator is Ind_VWAPHist || ind.Indicator is Ind_VScoreHist)
                                this.NeedsVisualRangeIndicators = true;

                            ind.Indicator.ChartColors = Parent.ChartColors.Core;

                            // Series of this indicator that have no vertical axis yet are bound to
                            // a new axis added for it. They are also marked as background series.
                            // Series that already have a custom axis keep it.
                            if (ind.ForChart == 0 && ind.ShowType == PRIRONOR.Charting.IndicatorShowType.OnNewHorAxisRight)
                            {
                                chart.ChartAxes.Add(new ChartInfo.ChartAxis(chart.TheChart, -1, ind.Indicator.IndicatorTypeID, -2));
                                foreach (Series se in ind.SeriesList)
                                {
                                    if (se.CustomVertAxis == null)
                                    {
                                        se.CustomVertAxis = chart.ChartAxes[chart.ChartAxes.Count - 1].axis;
                                        se.BackgroundSeries = true;
                                    }
                                }
                            }

                            first = false;
                            ind.Indicator.ChartType = Parent.ChartType;
                            ind.Indicator.XAxis = chart.TheChart.Axes.Bottom;
                            // The Y axis is the custom axis of the first series when it has one.
                            // Otherwise it is whichever of the left and right axes is visible.
                            if (ind.SeriesList.Count == 0 || (ind.SeriesList[0].CustomVertAxis == null))
                                ind.Indicator.YAxis = (chart.TheChart.Axes.Left.Visible) ? chart.TheChart.Axes.Left : chart.TheChart.Axes.Right;
                            else
                                ind.Indicator.YAxis = ind.SeriesList[0].CustomVertAxis;

                            ind.Indicator.CandleSize = this.Parent.ChartData.CandleSize;

                        }
                    }

                    // Pane 0 always draws with id 0, and an empty pane with id 1. Any other pane
                    // uses its first indicator's id plus its instance id.
                    if (chart.ChartNumber == 0)
                        chart.DrawingID = 0;
                    else if (chart.Indicators.Count == 0)
                        chart.DrawingID = 1;
                    else
                        chart.DrawingID = chart.Indicators[0].Indicator.IndicatorID + chart.Indicators[0].InstanceID;

                    // Holds one row per indicator, sized to the indicator count after this
                    // rebuild.
                    chart.SpecialGrid = new double[chart.Indicators.Count][];

                }
                // Runs last so that alert bookkeeping sees the indicator set that was just
                // connected.
                RemovePBAlertsBasedOnIndicators();
            }
        }

        public Dictionary<long, long> PBIndicatorsDict = new Dictionary<long, long>();
        Dictionary<long, long> PrevPBIndicatorsDict = new Dictionary<long, long>();    // stores last good indicators
        

        /// <summary>
        /// Rebuilds the map of paint bar indicators and compares it with the map saved on the
        /// previous call. Alerts are stopped for every key that has gone or whose instance id
        /// changed. New keys need no stop. The saved copy is replaced only when something differs.
        /// </summary>
        public void RemovePBAlertsBasedOnIndicators(bool CreateNewIfNeeded = true)
        {
            PBIndicatorsDict.Clear();
            foreach (ChartInfo chart in _chart)
            {
                if (chart == null)
                    continue;
                int count = chart.Indicators.Count;
                for (int i = 0; i < count; i++)
                {
                    ChartIndicator ind = chart.Indicators[i];
                    if (ind.Indicator is Ind_Paintbar && !(ind.Indicator is Ind_Patterns))
                    {
                        string err = Parent.SetUpPaintbar(ind, PBIndicatorsDict, !CreateNewIfNeeded);  // this uses PBIndicatorsDict and adds keys
                        ind.HasCompileErrors = err;
                        Ind_Paintbar _indicator = ind.Indicator as Ind_Paintbar;

                        ind.HasActivePBAlerts = false;
                        if (_indicator.ThePaintbar != null && _indicator.ThePaintbar.ExposedAlerts.Count > 0)
                        {
                            for (int i1 = 0; i1 < _indicator.ThePaintbar.ExposedAlerts.Count; i1++)
                            {
                                // Parameter ids from 100400 upward hold one on/off flag per
                                // exposed alert, in the same order as the exposed alerts.
                                if (_indicator.ParamValues[100400 + i1].BooleanValue == true)
                                {
                                    ind.HasActivePBAlerts = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            bool changed = false;
            List<long> indKeys = PrevPBIndicatorsDict.Keys.ToList();
            foreach (long key in indKeys)
            {
                long instanceID = 0;
                if (!PBIndicatorsDict.TryGetValue(key, out instanceID))
                {
                    changed = true;
                    MTSettings.Alerts.AlertManager.PBAlertStop(key, null, false, true);
                }
                else
                {
                    if (instanceID != this.PrevPBIndicatorsDict[key])
                    {
                        changed = true;
                        MTSettings.Alerts.AlertManager.PBAlertStop(key, null, false, true);
                    }
                }
            }
            if (changed || PBIndicatorsDict.Count != PrevPBIndicatorsDict.Count)
                this.PrevPBIndicatorsDict = new Dictionary<long, long>(PBIndicatorsDict);
        }

        /// <summary>
        /// Clears the compiled type of every paint bar in use and raises a modified event for each
        /// one. Whoever listens to that event is then free to recompile.
        /// </summary>
        public void ResetAllPaintbars()
        {
            PBIndicatorsDict.Clear();
            foreach (ChartInfo chart in _chart)
            {
                if (chart == null)
                    continue;
                int count = chart.Indicators.Count;
                for (int i = 0; i < count; i++)
                {
                    ChartIndicator ind = chart.Indicators[i];
                    if (ind.Indicator is Ind_Paintbar && !(ind.Indicator is Ind_Patterns))
                    {
                        (Indicator.AvailablePaintbars[ind.PaintbarID]).CompiledType = null;
                        Indicator.AvailablePaintbars.OnItemsChanged(new ValueChangedEventArgs<string>(ValueChangeType.Modified, ind.PaintbarID));
                    }
                }
            }
        }

        /// <summary>
        /// Normalizes the height percents so they total 100. It then turns each one into its share
        /// of the height still left below the panes before it. Example: heights 50, 25, 25 give
        /// ratios 50, 50, 100. The last pane always ends at 100.
        /// </summary>
        public void CalcSizeRatiosFromHeightPercents()
        {
            double sum = 0;
            foreach (ChartInfo inf in _chart)
            {
                // A null slot ends the whole calculation, because the loops below would fail on
                // it.
                if (inf == null)
                    return;
                sum += inf.HeightPercent;
            }
            if (sum > 0)
            {
                foreach (ChartInfo inf in _chart)
                {
                    inf.HeightPercent = inf.HeightPercent * 100 / sum;
                }
            }
            
            double pct = 100; // available
            foreach (ChartInfo inf in _chart)
            {
               
                inf.SizeRatio = ((inf.HeightPercent * 100 / pct));
                pct -= inf.HeightPercent;
            }

        }


        /// <summary>
        /// Reverses CalcSizeRatiosFromHeightPercents. Each pane takes its ratio out of the percent
        /// still remaining. Example: ratios 50, 50, 100 give heights 50, 25, 25.
        /// </summary>
        public void CalcHeightPercentsFromSizeRatios()
        {
            double pct = 100;
            lock (this._chart)
            {
                try
                {
                    if (this._chart == null || this._chart.Count == 0)
                        return;
                    if (_chart[_chart.Count - 1] != null)
                        _chart[_chart.Count - 1].SizeRatio = 100;   // last one must be 100 - the way reduction works it won't be otherwse
                    foreach (ChartInfo inf in _chart)
                    {
                        if (inf == null)
                            continue;
                        pct += inf.SizeRatio;
                    }
                    // The sum taken just above is not used. Allocation always starts from the full
                    // 100.
                    pct = 100;
                    foreach (ChartInfo inf in _chart)
                    {
                        if (inf == null)
                            continue;
                        inf.HeightPercent = (inf.SizeRatio * pct) / 100;
                        pct -= inf.HeightPercent;
                    }
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex, null);
                }
            }
        }

        public List<double> GetHeightPercent()
        {
            List<double> list = new List<double>();
            lock (this._chart)
            {
                foreach (ChartInfo inf in _chart)
                {
                    if (inf == null)
                        continue;
                    list.Add(inf.HeightPercent);
                }
            }
            return list;
        }


        /// <summary>
        /// Set height% for each chart in the map and recalc sizeRatio.  We do both because size ratio is our fundamental way to convert to 1:1
        /// If you don't want to resize after calling then you'll need to call ResetSize() to force it.
        /// </summary>
        /// <param name="percent"></param>
        /// 
        public void SetSizeRatios(List<double> percent)
        {
            bool resized = true;
            try
            {
                if (percent != null)
                {
                    for (int i = 0; i < percent.Count; i++)
                    {
                        if (percent[i] == 0)
                        {
                            if (i > 0 && i - 1 < _chart.Count && _chart[i - 1].ChartNumber != 0)
                                percent[i] = percent[i - 1];
                            else if (i + 1 < _chart.Count && _chart[i + 1].ChartNumber != 0)
                                percent[i] = percent[i + 1];
                            if (percent[i] == 0) percent[i] = 25;   // they're all 0 so we'll make them all 25
                        }
                        if (i < _chart.Count)
                            _chart[i].HeightPercent = percent[i];
                        else
                            resized = false;
                    }                 
                }
                else
                    resized = false;
            }
            catch (Exception ex)
            {
                string liab = string.Format("SetSizeRatios problem: Percent Count={0} ChartCount={1}", percent.Count, _chart.Count);
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, liab);
                resized = false;
            }
            if (!resized)
            {
                for (int i = 0; i < _chart.Count; i++)
                {
                    if (_chart[i] == null)
                        continue;
                    if (i == MainChartPos)
                        _chart[i].HeightPercent = 50;
                    else
                        _chart[i].HeightPercent = 50.0 / (_chart.Count - 1);
                }
            }
            CalcSizeRatiosFromHeightPercents();
        }

        /// <summary>
        /// Heights are captured from the current ratios before the pane is removed. The ratios are
        /// then rebuilt from those heights, so the remaining panes keep their relative sizes.
        /// </summary>
        public void DeleteAndReadjustHeightPercentage(ChartInfo Chart)
        {
            CalcHeightPercentsFromSizeRatios();
            int cnum = Chart.ChartNumber;
            if (_chart.Remove(Chart) && cnum < 0)
                MainChartPos--;
            CalcSizeRatiosFromHeightPercents();
        }

        public int NewYAxisLabelWidth
        {
            get
            {
                return this._newyaxislabelwidth;
            }
            set
            {
                this._newyaxislabelwidth = value;
            }
        }

        public void IncreaseYAxisMargin()
        {
            OldYAxisLabelWidth = NewYAxisLabelWidth;
            foreach (ChartInfo c in _chart)
            {
                if (c == null) continue;

                // A visible left axis takes the label width on the left margin. Otherwise the
                // right margin takes it plus fixed padding. When trade beads show on the axis, the
                // label width is raised to at least the bead padding.
                if (c.TheChart.Axes.Left.Visible)
                {
                    c.TheChart.Panel.MarginLeft = NewYAxisLabelWidth;
                }
                else
                {

                    if (Parent.ShowTradeBeadsOnAxis)
                        // the margin needs to account for our trade beads
                        c.TheChart.Panel.MarginRight = Math.Max(NewYAxisLabelWidth, Parent.TradeBeadsPadding) + c.TheChart.Chart.PAD_ON_THE_RIGHT + c.TheChart.Chart.PAD_FOR_BEADS;
                    else
                        c.TheChart.Panel.MarginRight = NewYAxisLabelWidth + c.TheChart.Chart.PAD_ON_THE_RIGHT + c.TheChart.Chart.PAD_FOR_BEADS;

                    if (MTLogging.Level(100))
                        Trace.WriteLine(string.Format("Setting MarginRight 12 to {0}", c.TheChart.Panel.MarginRight));

           
                }
            }

        }

        public int OldYAxisLabelWidth = 0;
        public DateTime ChartXFrom
        {
            get
            {
                try
                {
                    // Values above 1000000 are treated as time, counted in units of 10000 ticks,
                    // and multiplied back into a DateTime. Smaller values are candle indices. The
                    // index is rounded up and clamped to the candle range, and its timestamp is
                    // used.
                    if (ChartXMin > 1000000)  // not a whole number with candle number being 'index'
                    {
                        //just a straight conversion from ticks to time
                        Int64 tix = Convert.ToInt64(ChartXMin * 10000);
                        return new DateTime(tix);
                    }
                    if (Parent.ChartData.ChartCandles.Count > 0)
                    {
                        int ch = Math.Max(Convert.ToInt32(Math.Ceiling(ChartXMin)), 0);
                        ch = Math.Min(ch, Parent.ChartData.ChartCandles.Count - 1);
                        return new DateTime(Parent.ChartData.ChartCandles[ch].Timestamp * 10000);
                    }
                    return new DateTime(0);
                }
                catch (Exception ex)
                {
                    if (MTLogging.Level(50))
                        Trace.WriteLine("ChartXFrom - EXCEPTION", "~INF~");
                    string liab = string.Format("ChartXFrom Error ChartXMin = {0} candles = {1}", ChartXMin, Parent.ChartData.ChartCandles.Count);
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, liab);
                    // Any failure logs the error and returns DateTime.MinValue.
                    return DateTime.MinValue;
                }
            }
        }


        public DateTime ChartXTo
        {
            get
            {
                if (ChartXMax > 1000000)  // not a whole number with candle number being 'index'
                {
                    //just a straight conversion from ticks to time
                    Int64 tix = Convert.ToInt64(ChartXMax * 10000);
                    return new DateTime(tix);
                }
                else if (Parent.ChartData.ChartCandles.Count > 0)
                {
                    try
                    {
                        // The ChartXMax can be AFTER the last time, so it is limited to the last candle
                        int ch = Math.Min(Convert.ToInt32(Math.Floor(Math.Max(0, ChartXMax))), Parent.ChartData.ChartCandles.Count - 1);
                        return new DateTime(Parent.ChartData.ChartCandles[ch].Timestamp * 10000);
                    }
                    catch (Exception ex)
                    {
                        MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
                        if (Parent != null && !Parent.IsClosed && !Parent.IsDisposed)
                            actions |= MTErrorObj.Actions.ShowToUser;
                        string liab = string.Format("XTO error: ChartXmax={0} candles = {1}", ChartXMax, Parent.ChartData.ChartCandles.Count - 1);
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, actions, null, null, ex, liab);
                        // On failure this falls back to the last candle's time.
                        return new DateTime(Parent.ChartData.ChartCandles[Parent.ChartData.ChartCandles.Count - 1].Timestamp * 10000);
                    }
                }
                return new DateTime(0);
            }
        }

        public double ChartXMin
        {
            get
            {
                return this._chartXMin;
            }
            set
            {
                this._chartXMin = value;
            }
        }
        private double _chartXMin = 0.0;

        public double ChartXMax
        {
            get
            {
                return this._chartXMax;
            }
            set
            {
                this._chartXMax = value;
            }
        }
        private double _chartXMax = 0.0;

        public int LastChartPixelWidth { get; set; }
        public double LastXMax { get; set; }
        public double LastXMin { get; set; }

        /// <summary>
        /// converts from a value scaled to the chart into a chart pixel.  the point must be in the visible chart.
        /// </summary>
        /// <param name="R"></param>
        /// <param name="X"></param>
        /// <returns></returns>
        public int GetChartX(Rectangle R, double X)
        {
            // A huge value while the axis is still index based would overflow the pixel
            // conversion, so it maps to 0.
            if (X > 10000000000 && MainChart.TheChart.Axes.Bottom.Minimum < 1000)
                return 0;        // _freezex - but that's not really initialized yet so we're getting an overflow here
            if (ChartXMax != ChartXMin)
            {
                try
                {
                    // Scales linearly between the bottom axis minimum and maximum across the
                    // rectangle. Example: min 0, max 100, X 25 on a rectangle at Left 10 with
                    // Width 400 gives pixel 110. Overflow returns 0.
                    return Convert.ToInt32(R.Left + R.Width * (X - MainChart.TheChart.Axes.Bottom.Minimum) / (MainChart.TheChart.Axes.Bottom.Maximum - MainChart.TheChart.Axes.Bottom.Minimum));
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// converts from a visual chart value back to a value scaled to the chart.  
        /// </summary>
        /// <param name="X"></param>
        /// <returns></returns>
        public double GetChartXFromPixel(int X)
        {
            if (ChartXMax != ChartXMin)
            {
                return MainChart.TheChart.Axes.Bottom.CalcPosPoint(X);    
            }
            return 0;
        }

        /// <summary>
        /// This adjusts the candle width based on the size of the space between candlesticks.
        /// This is different than SetBarWidths because it cares about whether the candle start time
        /// is on a gap (weekend) or not whereas the other method is more generic. 
        /// 
        /// PERF: To smooth out price bars, we do this in two ways.  We do a little adjustment so that
        /// either 20% or 2 pix is added then subtracted to each side (we don't want them exactly touching
        /// so we add 40% or 4 pix of width and subtract the outside).  This gets us from 51.6 to 54
        /// which is an adjustment it would take us a long time to do.  Then, rather than rounding the
        /// candle start and end times to the nearest pixel, we set a flag at the beginning of paint for the
        /// ChartWindow to call NoClippingOnNextPlot().  At that time we set _noclip = true which will
        /// cause the PlotChart to call Parent.FreezeXAxis and pass it which means we'll be clipped to
        /// the real bounds of the pane rather than an approximation based on the candle size.
        /// Doing it this way gives a smooth visual appearance.
        /// 
        /// We also adjust so that there is a certain minimum space for in the middle of the candle.
        /// </summary>
        public void SetCandleWidth()
        {
            BarXCoordWidth = 0;
            if (Parent.ChartData == null)
                return;

            foreach (Series se in MainChart.TheChart.Series)
            {
                double ChartSpaceAvailable = 0;
                double NumChartCandles = 0;
                double pixWidth = 0;
                int candleWidth = 0;
                try
                {
                    if (se is Candle)
                    {
                        ChartSpaceAvailable = ChartXMax - ChartXMin;
                        long candleSize = Parent.ChartData.CandleSize;
                        if (ChartXMax > 600000000)
                            BarXCoordWidth = candleSize / 10000;   // this is the x width of a single candlestick or bar with 1 time interval candles
                        else
                            BarXCoordWidth = 1;
                        NumChartCandles = ChartXMax > 600000000 ? (ChartSpaceAvailable / BarXCoordWidth) : ChartSpaceAvailable;
                        // A zero-width range returns at once to avoid dividing by zero, and leaves
                        // BarXCoordWidth as already set.
                        if (NumChartCandles == 0) return;

                        pixWidth = MainChart.TheChart.Chart.AdjustedChartRect.Width / NumChartCandles;
                        BarXCoordPixelWidth = pixWidth;
                        candleWidth = Convert.ToInt32(Math.Truncate(pixWidth))-2;
                        ((Candle)se).MaxCandleWidth = candleWidth;
                        if (candleWidth != ((Candle)se).CandleWidthNoMax)
                            ((Candle)se).CandleWidthNoMax = candleWidth;
                        candleWidth = Math.Min(Math.Max(candleWidth, 2), PRIRONOR.MTSettings.CHART_CandleMaxWidth);
                        if (candleWidth != ((Candle)se).CandleWidth)
                            ((Candle)se).CandleWidth = candleWidth;
                    }

                }
                catch (Exception ex)
                {
                    string liab = string.Format("SCBW: ChartInTicks = {0} NumCandles = {1} CandleWidth = {2} pix = {3}",
                                                ChartSpaceAvailable, NumChartCandles, pixWidth, candleWidth);
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex, liab);
                }
            }
        }

        /// <summary>
        /// This adjusts bar width based on the size of the space between bars.
        /// </summary>
        public void SetBarWidths()
        {
            if (Parent.ChartData == null)
                return;
            foreach (ChartInfo info in _chart)
            {
                if (info == null)
                    continue;
                foreach (Series se in info.TheChart.Series)
                {
                    try
                    {
                        if (se is Bar && se.Count > 0)
                        {
                            double ChartSpaceAvailable = ChartXMax - ChartXMin;
                            long candleSize = Parent.ChartData.CandleSize;
                            if (ChartXMax > 600000000)
                                BarXCoordWidth = candleSize / 10000;   // this is the x width of a single candlestick or bar with 1 min intraday candles
                            else
                                BarXCoordWidth = 1;

                            double NumChartCandles = ChartXMax > 600000000 ? (ChartSpaceAvailable / BarXCoordWidth) : ChartSpaceAvailable;
                            // This returns from the whole method, skipping the remaining panes.
                            if (NumChartCandles == 0) return;

                            Rectangle R = MainChart.TheChart.Chart.AdjustedChartRect;
                            double cw = ((double)R.Width) / NumChartCandles;
                            // The 2 px gap is subtracted, then the width is clamped to between 1
                            // and 16. Wide bars get 1 px back with a floor of 2. Widest bars
                            // ignore the clamp and use the full rounded-up spacing, so they touch.
                            int candleWidth = Convert.ToInt32(Math.Truncate(cw)) - 2;
                            if (se is Bar && (se as Bar).WideBars)
                            {
                                candleWidth += 1;
                                if (candleWidth < 2) candleWidth = 2;
                            }
                            candleWidth = Math.Min(Math.Max(candleWidth, 1), 16);
                            if (se is Bar)
                            {
                                if ((se as Bar).WidestBars)
                                {
                                    candleWidth = Convert.ToInt32(Math.Ceiling(cw));
                                }
                                if (candleWidth != ((Steema.TeeChart.Styles.Bar)se).CustomBarWidth)
                                {
                                    ((Steema.TeeChart.Styles.Bar)se).CustomBarWidth = candleWidth;
                                    ((Steema.TeeChart.Styles.Bar)se).CustomBarWidthNormal = candleWidth;
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex, "SCBW");
                    }
                }
            }
        }

        /// <summary>
        /// DONOT CALL DIRECTLY!!
        /// PERF: Adding this as a third candle mode for Candlesticks sliding.  Since we are doing chart clipping
        /// when the time is not exactly aligned up with the pixel, we need it with the "BarLine" mode, otherwise
        /// the candle would be half cut off.
        /// This is now called whenever we calculate the chart size, but before the repaint.  We should never call
        /// this on paint or more than once per SetSize routine.  The Paint and PerformAnydraw functions ultimately are causin
        /// us to repaint and thus we should be careful not to call repaint again.
        /// </summary>
        public void NoClippingOnNextPlot()
        {
            foreach (ChartInfo c in _chart)
            {
                if (c == null)
                    continue;
                c.NoClippingOnNextPlot();
            }
        }

        public void Adjust(ChartAxisParams AxisParams, double FreezePrice, double FreezeY)
        {
            // The Y ranges are calculated first. Only the main pane receives the freeze price and
            // freeze position. The other panes get zeros.
            this.CalculateMinMaxY(AxisParams);  // sets ChartXMin & ChartXMax

            foreach (ChartInfo i in _chart)
            {
                if (i == null)
                    continue;
                if (i.ChartNumber == 0)
                {
                    i.Adjust(ChartXMin, ChartXMax, AxisParams, FreezePrice, FreezeY);
                }
                else
                {
                    i.Adjust(ChartXMin, ChartXMax, AxisParams, 0, 0);
                }
            }

   
            this.Parent.resizeCandlesAndBars = true;
        }



        public void RefreshAll(bool ForceIt = false)
        {
            foreach (ChartInfo chart in _chart)
            {
                if (chart == null)
                    continue;  // guard against crashing because we refresh after deletes
                chart.RefreshChart(ForceIt);
            }
            this.Parent.CanSetXClipPointOther = true;
        }

        public void RefreshOverlays()
        {
            for (int i = 0; i < _chart.Count; i++)
            {
                if (i != this.MainChartPos && _chart[i] != null)
                    _chart[i].Overlay.Refresh();
            }
            // The main overlay is refreshed last so that it draws above the others.
            _chart[MainChartPos].Overlay.Refresh();       // main chart we want to be on top
        }

        public void Clear()
        {
            for (int i = _chart.Count - 1; i >= 0; i--)
            {
                _chart[i].Dispose();
                _chart[i] = null;
            }
            _chart.Clear();
        }

        public void ClearAll()
        {
            foreach (ChartInfo c in _chart)
            {
                if (c == null || c.TheChart == null || c.TheChart.Series == null)
                    continue;
                foreach (Series se in c.TheChart.Series)
                    se.Clear();        // doesn't clear any userdrawtools
            }
        }

        /// <summary>
        /// Because of clipping we can't do a FullRefresh and have the chart range track beyond the bounds of the series.
        /// </summary>
        /// <param name="WholeMinX"></param>
        /// <param name="WholeMaxX"></param>
        public void GetWholeRange(ref double WholeMinX, ref double WholeMaxX, ChartAxisParams AxisParams)
        {
            try
            {
                if (MainChart.TheChart.Series.Count == 0)
                {
                    WholeMinX = 0;     // we don't have series yet
                    WholeMaxX = 100;
                    return;
                }
                // MainSeries must be set by this point. A null value throws, and the catch below
                // then falls back to the range 0.01 to 1.5.
                if (MainSeries.Count == 0)
                {
                    WholeMinX = 0;     // we don't have series yet
                    WholeMaxX = 100;
                    return;
                }

                // Starts half a bar before the first point so that the first candle is not cut in
                // half.
                WholeMinX = MainSeries.XValues[0] - BarXCoordWidth / 2;
                if (Parent.ChartData == null || !Parent.ChartData.ChartIsTimeBased)
                {
                    // An index axis ends just under half a bar past the last point, plus the bar
                    // padding. A time axis adds a little over half a candle, plus the padding
                    // either as time or as a count of bars. It can also extend to the session end
                    // when the entire day is shown.
                    WholeMaxX = MainSeries.XValues[MainSeries.Count - 1] + .49;
                    if (Parent.ChartData != null)
                        WholeMaxX += AxisParams.XBarPadding;

                }
                else
                {
                    WholeMaxX = MainSeries.XValues[MainSeries.Count - 1];
                    double cw = Parent.ChartData.CandleSize / 10000;

                    WholeMaxX += cw / 1.8;
                    if (Parent.TimeBasedXPaddingByTime)
                        WholeMaxX += AxisParams.XTimePadding / 10000;
                    else
                        WholeMaxX += AxisParams.XBarPadding * Parent.ChartData.CandleSize / 10000;     
                    
                    if (AxisParams.ShowEntireDay)
                    {
                        double dayEnd = 0;
                        if (Parent.ChartData.Offsets != null && Parent.ChartData.Offsets.Length > 0)
                            dayEnd = Parent.ChartData.Offsets[Parent.ChartData.Offsets.Length - 1].RealSessionEnd / 10000;
                        if (dayEnd > WholeMaxX)
                            WholeMaxX = dayEnd;
                    }
                }
            }
            catch
            {
                WholeMaxX = 1.5;
                WholeMinX = .01;

            }
        }

        public void CalculateMinMaxY(ChartAxisParams AxisParams)
        {
            foreach (ChartInfo i in _chart)
            {
                if (i == null)
                    continue;
                i.CalculateMinMaxY(ChartXMin, ChartXMax, AxisParams);
            }
        }


        public double BarXCoordWidth = 1;    // the width of a bar/candle on the scale of the X axis
        public double BarXCoordPixelWidth = 0;    // the width of a bar/candle in pixels

    }
}

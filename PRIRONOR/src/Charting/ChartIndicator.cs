/*
 * Wraps one chart Indicator and ties it to a TeeChart chart. ConnectToChart builds the series and
 * vertical axes that the indicator's series types call for, and for a compare-symbol indicator
 * also subscribes to or looks up the second symbol's data. Recalculate fills those series from the
 * candles, and DisconnectFromChart removes them and ends the subscription. Compare-symbol
 * indicators are computed here, by CompareRecalcIntraday from ticks or CompareRecalcHistorical
 * from daily quotes, as a raw value, a ratio or a spread with an optional moving average. Partial
 * passes resume from saved candle and tick positions, and ShouldDoFull forces the next pass to
 * start over.
 */
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using Newtonsoft.Json;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static PRIRONOR.Util.MTErrorObj;

namespace PRIRONOR.Charting
{
    /// <summary>
    /// Each instance owns one Indicator, plus an optional editing copy of it, the TeeChart series
    /// built for it and the comparison-symbol caches. Most properties pass straight through to the
    /// wrapped indicator, so _indicator must be set before ForChart, ParamValues or the name
    /// properties are used.
    /// </summary>
    [Serializable]
    public class ChartIndicator
    {

        /// <summary>
        /// Flags that combine in LinkedToNext. IsLinkedToNext and IsUnsynced each test one bit with
        /// a mask, so both can be set at once (value 3).
        /// </summary>
        [Flags]
        public enum IndLinkType : int
        {
            None = 0,
            Linked = 1,
            Unsynced = 2
        }

        /// <summary>
        /// Shared by all instances to hand out InstanceID values. It is seeded from the current UTC
        /// time, scaled down and reduced modulo 12345678 so the seed fits in an int.
        /// </summary>
        private static Random _rand = new Random((int)(DateTime.UtcNow.Ticks / 10000 % 12345678));
        private int _forChart = 0;  // 0=main chart
        /// <summary>
        /// Cache for ShowType. It stays null until the first read, which looks the show type up
        /// from the indicator's type. A value set through the setter takes the place of that
        /// lookup.
        /// </summary>
        private IndicatorShowType? _showType = null;
        private Indicator _indicator = null;
        /// <summary>
        /// Holds a separate copy made by the EditingIndicator setter, so edits never touch
        /// _indicator until the caller applies them.
        /// </summary>
        private Indicator _editingIndicator = null;
        private TChart _chart = null; // which we are on
        public PRIRONOR.ChartWindow ParentChartWindow = null;
        public PRIRONOR.StoredData.SymbolData CompareSymData = null;
        /// <summary>
        /// Rebuilt from CompareSymData.HistQuotes on each full historical compare pass, and
        /// dividend-adjusted there when the window asks for it. Partial passes reuse the copy as it
        /// is.
        /// </summary>
        private List<HistQuote> SecHistQuotes = null; // caching for security data
        /// <summary>
        /// Created in ConnectToChart for an intraday compare symbol. Its cache is cleared on each
        /// full intraday pass, and DisconnectFromChart drops it.
        /// </summary>
        private VirtualTicks VT = null;  // caching for security ticks
        private Rectangle legendRect;
        public bool NoPaintbarParams = false;
        public string ValueName = null;
        public bool IsCreatedByPaintbar = false;
        public bool IsForScan = false;
        public ChartDataObject ScanChartData = null;
        /// <summary>
        /// Zero means no ID has been assigned yet. The InstanceID getter replaces it with a random
        /// value on first read.
        /// </summary>
        private int _instanceID = 0;
        public bool HasATriggeredPBAlert = false;
        public string HasCompileErrors = null;
        public bool HasActivePBAlerts = false;
        /// <summary>
        /// Caches the file header looked up by Description and DescriptionNoURL. While the lookup
        /// returns null it is retried on each read.
        /// </summary>
        private IndFileHeader _indHeader = null;
        /// <summary>
        /// Group number shared by indicators linked on a lower chart. Zero means no group. Values
        /// come from GetNextLinkedGroup and are passed to the next indicator by IsLinked and
        /// SetLinked.
        /// </summary>
        public long _privateLinkedGroup = 0;
        public string Error = null;
        public Exception ExecutionError = null;
        /// <summary>
        /// Set once the first full Recalculate pass has run. Before that, Recalculate ignores
        /// partial requests for ordinary indicators.
        /// </summary>
        public bool DidFullRecalc = false;

        /// <summary>
        /// indicatorType must derive from Indicator, since the created instance is used right away.
        /// The selection color, highlight and thickness are copied from settings into Indicator's
        /// static fields on every construction.
        /// </summary>
        public ChartIndicator(Type indicatorType, int forChart, bool intraday)
        {
            this._indicator = Activator.CreateInstance(indicatorType) as Indicator;
            Indicator.Chart_IndSelectColor = MTSettings.CHART_IndSelectColor;
            Indicator.Chart_IndSelectHighlight = MTSettings.CHART_IndSelectHighlight;
            Indicator.Chart_IndSelectThickness = MTSettings.CHART_IndSelectThickness;

            // An indicator counts as on the main chart only when it is for chart 0 and its show
            // type is not OnMainLowerThird. The same rule sets both the indicator's flag and this
            // wrapper's own IsOnMain.
            _indicator.IsOnMain = (forChart == 0 && (Indicator.GetShowType(indicatorType) != IndicatorShowType.OnMainLowerThird));
            this.Intraday = intraday;
            _indicator.Intraday = this.Intraday;
            IsOnMain = forChart == 0 && (Indicator.GetShowType(indicatorType) != IndicatorShowType.OnMainLowerThird);
            this.Chart = null;
            // ForChart is assigned after _indicator exists, because its setter writes
            // ParamValues.OnChart through the indicator.
            this.ForChart = forChart;
            LinkedToNext = IndLinkType.None;
        }

        public void SetIndicator(Indicator newIndicator)
        {
            this._indicator = newIndicator;
        }

        /// <summary>
        /// Restores colors and settings from XML (not from JSON)
        /// </summary>
        public void RestoreParamsFromXML(List<ParVal> StoredValues, bool IgnoreColors = false, string ForSymbol = null)
        {
            // For each parameter, the stored entry with the same ID wins. If there is none, the
            // parameter gets the default from ParamsForDisplay. When IgnoreColors is true, color
            // parameters keep their current values.
            if (StoredValues != null)
            {
                foreach (ParVal v in this.ParamValues)  // for each parameter in the indicator
                {
                    ParVal p = this.Indicator.ParamValues[v.ID];

                    if (p != null && (!IgnoreColors || !IndParamDef.IsColorID(v.ID)))
                    {
                        // FirstOrDefault takes the first stored entry with a matching ID, so later
                        // duplicates in StoredValues are ignored.
                        ParVal c = StoredValues.FirstOrDefault(XmlColor => XmlColor.ID == v.ID);
                        if (c == null)
                            p.ValueXML = this.ParamsForDisplay[v.ID].DefaultValue.ValueXML;
                        else
                            p.ValueXML = c.ValueXML;
                    }
                }
            }
            // Runs even when StoredValues is null, so a saved VWAP anchor is still applied.
            ReloadAnchorDate(ForSymbol);
        }

        /// <summary>
        /// Reload stored H/W AP start date
        /// </summary>
        /// <param name="ForSymbol"></param>
        public void ReloadAnchorDate(string ForSymbol)
        {
            // Applies only to Ind_VWAPHist with a symbol and with anchor saving turned on.
            // Recalculate writes the same per-symbol dictionary on full passes, and this reads it
            // back into parameter 3 as an int date.
            if (!string.IsNullOrEmpty(ForSymbol) &&
                this.Indicator is Ind_VWAPHist && MTSettings.CHART_SaveWAPHistAnchor)
            {
                // The dictionary is shared across charts, so both the read here and the write in
                // Recalculate take a lock on it.
                lock (MTSettings.VWAPHistAnchors)
                {
                    if (MTSettings.VWAPHistAnchors.TryGetValue(ForSymbol, out var v))
                        Indicator.ParamValues[3].IntValue = BaseIndEditor.DTToInt(v);
                }
            }
        }

        /// <summary>
        /// Lazily assigned. Random.Next(1, Int32.MaxValue) returns 1 through Int32.MaxValue - 1, so
        /// a generated ID is never 0. Setting 0 makes the next read generate a new one.
        /// </summary>
        public int InstanceID
        {
            get
            {
                if (_instanceID == 0)
                {
                    _instanceID = _rand.Next(1, Int32.MaxValue);
                }
                return _instanceID;
            }
            set
            {
                _instanceID = value;
            }
        }

        public bool IsPaintbar
        {
            get
            {
                if (Indicator == null) return false;
                // Any type ID containing the text Ind_Paintbar counts as a paintbar.
                return (Indicator.IndicatorTypeID.Contains("Ind_Paintbar"));
            }
        }

        public string PaintbarID
        {
            get
            {
                if (!IsPaintbar) return null;
                // Parameter 1 holds the paintbar key that Description uses to find the paintbar
                // header.
                return Indicator.ParamValues[1].StringValue;
            }
        }

        public bool Intraday { get; set; }

        /// <summary>
        /// Reading reports whether the indicator stored an execution error. Writing false clears it
        /// so Recalculate will run the indicator again. Writing true does nothing.
        /// </summary>
        public bool HasExecutionErrors
        {
            get
            {
                return _indicator != null && _indicator.IndicatorExecutionError != null;
            }
            set
            {
                if (_indicator != null && !value) _indicator.IndicatorExecutionError = null;
            }
        }

        public string Description
        {
            get
            {
                if (Indicator != null)
                {
                    // A non-blank paintbar description takes precedence. Otherwise the indicator
                    // type's file header supplies the HTML description.
                    if (IsPaintbar)
                    {
                        PaintbarFileHeader pbh = Indicator.AvailablePaintbars[PaintbarID];
                        if (pbh != null && !String.IsNullOrWhiteSpace(pbh.Description))
                            return pbh.Description;
                    }

                    if (_indHeader == null)
                        _indHeader = Indicator.GetMTFileInfoHeader(Indicator.GetType());

                    return _indHeader?.HTMLDescription;
                }
                else return null;
            }
        }

        /// <summary>
        /// Uses the same lookup order and header cache as Description, but returns the variant
        /// without a URL.
        /// </summary>
        public string DescriptionNoURL
        {
            get
            {
                if (Indicator != null)
                {
                    if (IsPaintbar)
                    {
                        PaintbarFileHeader pbh = Indicator.AvailablePaintbars[PaintbarID];
                        if (pbh != null && !String.IsNullOrWhiteSpace(pbh.Description))
                            return pbh.Description;
                    }

                    if (_indHeader == null)
                        _indHeader = Indicator.GetMTFileInfoHeader(Indicator.GetType());

                    return _indHeader?.HTMLDescriptionNoURL;
                }
                else return null;
            }
        }

        public IndLinkType LinkedToNext { get; set; }

        public bool IsLinkedToNext
        {
            get { return (LinkedToNext & IndLinkType.Linked) != 0; }
        }

        public bool IsUnsynced
        {
            get { return (LinkedToNext & IndLinkType.Unsynced) != 0; }
        }

        // 0 = not used
        public static Int64 _privateNextLinkedGroup = 1;
        /// <summary>
        /// Returns the current counter and then increments it, so the first group is 1 and 0 stays
        /// free to mean no group.
        /// </summary>
        public static Int64 GetNextLinkedGroup()
        {
            var v = _privateNextLinkedGroup++;
            return v;
        }

        /// <summary>
        /// True when the two values are equal, or when both are among g1 and g2. For example, v1=5,
        /// v2=7, g1=7, g2=5 gives true, while v1=5, v2=9 with the same groups gives false.
        /// </summary>
        public static bool GroupEquals(Int64 v1, Int64 v2, Int64 g1, Int64 g2)
        {
            if (v1 == v2) return true;
            else return (
                (v1 == g1 || v1 == g2) &&
                (v2 == g1 || v2 == g2));
        }

        /// <summary>
        /// Is this indicator linked to nextIndicator?
        /// </summary>
        public bool IsLinked(ChartIndicator nextIndicator)
        {
            // Reading the link also repairs the group numbers. It links only on a lower chart
            // (ForChart != 0) with a following indicator. Whichever side has a group gives it to
            // the other, and when neither has one a new group is allocated for both.
            if (IsLinkedToNext && nextIndicator != null && ForChart != 0)
            {
                if (_privateLinkedGroup == 0)
                {
                    _privateLinkedGroup = nextIndicator._privateLinkedGroup;
                    if (_privateLinkedGroup == 0)
                    {
                        _privateLinkedGroup = GetNextLinkedGroup();
                        nextIndicator._privateLinkedGroup = _privateLinkedGroup;
                    }
                    return true;
                }
                else if (nextIndicator._privateLinkedGroup == 0)
                {
                    nextIndicator._privateLinkedGroup = _privateLinkedGroup;
                    return true;
                }
                else if (_privateLinkedGroup != nextIndicator._privateLinkedGroup)
                {
                    // Both sides already belong to different groups, so this indicator drops the
                    // link and its group instead of joining two groups.
                    LinkedToNext = IndLinkType.None;
                    _privateLinkedGroup = 0;
                    return false;
                }
                else return true;
            }
            else
            {
                // On the main chart or with no following indicator, any link flag is cleared, and
                // the group is cleared only if a link was set.
                if (IsLinkedToNext) _privateLinkedGroup = 0;
                LinkedToNext = IndLinkType.None;
                return false;
            }
        }

        public int SetLinked(bool value, ChartIndicator nextIndicator)
        {
            int retval = 0;

            // Linking is forced off on the main chart (ForChart 0) and when there is no following
            // indicator.
            if (ForChart == 0 || nextIndicator == null) value = false;

            if (!value)
            {
                // Unlinking clears the next indicator's group only when it is not itself linked
                // onward, so a chain further down keeps its group.
                LinkedToNext = IndLinkType.None;
                if (nextIndicator != null && !nextIndicator.IsLinkedToNext)
                    nextIndicator._privateLinkedGroup = 0;
            }
            else
            {
                // The Linked bit is OR-ed in, so an Unsynced bit that is already set survives.
                LinkedToNext |= IndLinkType.Linked;

                if (_privateLinkedGroup == 0)
                {
                    _privateLinkedGroup = nextIndicator._privateLinkedGroup;
                    if (_privateLinkedGroup == 0)
                    {
                        _privateLinkedGroup = GetNextLinkedGroup();
                        nextIndicator._privateLinkedGroup = _privateLinkedGroup;
                    }
                }
                else
                    if (nextIndicator._privateLinkedGroup != 0 && _privateLinkedGroup != nextIndicator._privateLinkedGroup)
                    retval = 1;
                else
                    nextIndicator._privateLinkedGroup = _privateLinkedGroup;
            }

            // Returns 1 only when this indicator already had a group and the next one had a
            // different nonzero group. In that case the Linked flag is still set but neither group
            // changes. Otherwise the next indicator takes this group, or both take a fresh one.
            return retval;
        }

        /// <summary>
        /// The chart (primary, volume) which we are drawing on
        /// </summary>
        public int ForChart
        {
            get
            {
                return _forChart;
            }
            set
            {
                _forChart = value;
                // Chart 0 marks the parameters as OnMain, and any other chart index marks them as
                // Separate.
                ParamValues.OnChart = (ForChart == 0 ? IndicatorShowType.OnMain : IndicatorShowType.Separate);
            }
        }

        public IndicatorShowType ShowType
        {
            get
            {
                if (_showType == null)
                {
                    _showType = Indicator.GetShowType(this.Indicator.GetType());
                }
                return _showType.Value;
            }
            set
            {
                _showType = value;
            }
        }

        public string StrSymbol
        {
            get
            {
                // Scans read the symbol from ScanChartData, and charts read it from the parent
                // window. Each null step returns null.
                if (IsForScan) return ScanChartData?.Symbol?.Symbol;
                else return ParentChartWindow?.ChartData?.Symbol?.Symbol;
            }
        }

        /// <summary>
        /// The TChart we are on
        /// </summary>
        public TChart Chart
        {
            get
            {
                return _chart;
            }
            private set
            {
                _chart = value;
            }
        }
        public ChartInfo chartInfo { get; set; } // The chart we are on and the indicators which are on it sharing axes

        private List<Series> _series = new List<Series>();
        public List<Series> SeriesList
        {
            get
            {
                return _series;
            }
        }

        /// <summary>
        /// Series which are not to be selected (overlap)
        /// </summary>
        public List<int> SeriesNotToTrace
        {
            get
            {
                // Returns an empty list when no indicator is set, so callers can iterate without a
                // null check.
                if (Indicator == null) return new List<int>();
                return Indicator.SeriesNotToTrace;
            }
        }

        public IndParamCollection ParamsForDisplay
        {
            get
            {
                return _indicator.ParamDefinitions;
            }
        }

        public IndParamValueCollection ParamValues
        {
            get
            {
                return _indicator.ParamValues;
            }
        }

        public Indicator Indicator
        {
            get
            {
                return _indicator;
            }
            set
            {
                _indicator = value;
            }
        }

        public Indicator EditingIndicator
        {
            get
            {
                return _editingIndicator;
            }
            set
            {
                // Assigning an indicator stores a new instance of its type. Intraday and the
                // editing data are copied into it through CopyDataForEditingTo, and the indicator
                // that was passed in is not stored.
                if (value == null) _editingIndicator = null;
                else
                {
                    _editingIndicator = Activator.CreateInstance(value.GetType()) as Indicator;
                    _editingIndicator.Intraday = value.Intraday;
                    value.CopyDataForEditingTo(_editingIndicator);
                }
            }
        }

        public string LongNameWithParams
        {
            get
            {
                // Parameter 100001 marks a hidden header. For example, "SMA(20)" becomes "SMA(20)
                // <H>".
                if (_indicator.ParamValues[100001].BooleanValue) // HideHeader
                    return string.Format("{0} <H>", _indicator.LongNameWithParams);
                else
                    return _indicator.LongNameWithParams;
            }
        }


        public string ShortNameWithParams
        {
            get
            {
                // Before the indicator builds its short name, it is given the symbol and last
                // cumulative volume. Without a parent window it gets a placeholder symbol "---"
                // and volume 0.
                if (ParentChartWindow == null)
                {
                    _indicator.PassedSym = new SymbolData("---");
                    _indicator.PassedVolume = 0;
                }
                else
                {
                    _indicator.PassedSym = ParentChartWindow.ChartData.Symbol;
                    _indicator.PassedVolume = ParentChartWindow.ChartData.LastCumulativeVolume;
                }
                return _indicator.ShortNameWithParams;
            }
        }

        public string ShortNameWithParamsStr
        {
            get
            {
                // Removes each '^' together with one digit right after it. For example,
                // "RSI^3(14)" becomes "RSI(14)". Only one digit is removed, so "^12" leaves "2",
                // and a non-digit after '^' is kept.
                string shortName = ShortNameWithParams;
                StringBuilder sb = new StringBuilder();
                bool skip = false;
                // The appended '^' only sets skip at the very end of the loop, so it never reaches
                // the output.
                shortName += '^';

                foreach (char ch in shortName)
                {
                    if (ch == '^')
                    {
                        skip = true;
                        continue;
                    }
                    else if (ch >= '0' && ch <= '9' && skip) { skip = false; continue; }
                    else
                    {
                        sb.Append(ch);
                        skip = false;
                    }
                }
                return sb.ToString();
            }
        }
        public List<MTColor> DisplayColors
        {
            get
            {
                return _indicator.DisplayColors;
            }
        }

        public bool IsAuthorized
        {
            get
            {
                return MTSettings.ACCOUNT_IsIndAuthorized(Indicator.GetAuthAccessID(this.Indicator.GetType()));
            }
        }

        public string UnauthorizedMessage
        {
            get
            {
                return Indicator.GetUnauthorizedMessage(this.Indicator.GetType());
            }
        }

        public int CandleWidth
        {
            set
            {
                _indicator.CandleWidth = value;
            }
        }

        public double IntervalPixelWidth
        {
            set
            {
                _indicator.IntervalPixelWidth = value;
            }
        }


        /// <summary>
        /// Starts true, so the first compare pass is full whatever the caller asks for.
        /// Data_QuoteChanged sets it again to force the next pass to start over.
        /// </summary>
        private bool ShouldDoFull = true;
        /// <summary>
        /// Saves, in sync, each candle index and the tick or quote index where its data was found.
        /// The next partial pass restarts from the First entry of each queue instead of scanning
        /// from 0. A full pass resets both queues to a single 0.
        /// </summary>
        private FIFOQueue CandleStartNum = new FIFOQueue(4);
        private FIFOQueue CandleStartTick = new FIFOQueue(4);
        private bool IsOnMain = true;
        public double AnchorCandleY = 0;
        public double AnchorIndicatorY = 0;
        public int AnchorCandleNumShifted = 0;
        public int AnchorCandleNum = 0;
        /// <summary>
        /// Builds the intraday compare series one candle at a time. For each candle it gathers the
        /// compare symbol's ticks, reduces them to the column chosen in parameter 3, optionally
        /// turns that into a ratio or spread against the chart's own candle, and appends or
        /// overwrites the point. For a ratio it also keeps a moving average in SMASeries. It then
        /// tracks the candle nearest the window's anchor X for AnchorCandleY and AnchorIndicatorY.
        /// </summary>
        private void CompareRecalcIntraday(List<ChartCandle> candles, Series series, Series SMASeries, bool FullRecalc, bool IsTimeBased, Int64 interval)
        {
            int CompareAltColumn = ParamValues[3].IntValue;   // candle column
            int ShiftBy = ParamValues[6].IntValue;            // shift indicator by
            // Only the ratio indicator uses parameter 7 as its average length. The other types use
            // length 1.
            int SMALength = (this.Indicator is Ind_PriceRelative) ? ParamValues[7].IntValue : 1;

            if (ShouldDoFull) FullRecalc = true;
            ShouldDoFull = false;

            FIFOQueue SMAQ = (this.Indicator as Ind_PriceRelative)?.SMAQ;

            // A full ratio pass replaces the shared queue, so the moving average restarts from
            // empty along with the series.
            if ((this.Indicator is Ind_PriceRelative) && FullRecalc)
            {
                SMAQ = (this.Indicator as Ind_PriceRelative).SMAQ = new FIFOQueue(SMALength);
            }

            double AnchorDayXCoord = 0;
            double AnchorDayLeft = double.MaxValue;

            // The read lock covers all tick access until the finally block releases it, including
            // when an exception is thrown.
            CompareSymData.SymbolLock.EnterReadLock();  
            try
            {
                // A full pass empties both series and the tick cache, restyles them with color
                // parameters 100200 and 100201, and registers them as the indicator's PassedSeries
                // so hit testing and styling see the same series.
                if (FullRecalc)
                {
                    CandleStartNum.Clear(); CandleStartNum.Add(0);
                    CandleStartTick.Clear(); CandleStartTick.Add(0);
                    series.Clear();
                    if (this.Indicator is Ind_PriceRelative) SMASeries.Clear();
                    VT.ClearCache();
                    Indicator.SetColorThicknessStyle(series, 100200, false);
                    if (this.Indicator is Ind_PriceRelative) Indicator.SetColorThicknessStyle(SMASeries, 100201, false);
                    if (Indicator.PassedSeries == null) Indicator.PassedSeries = new List<Steema.TeeChart.Styles.Series>();
                    Indicator.PassedSeries.Clear();
                    Indicator.PassedSeries.Add(series);
                    if (this.Indicator is Ind_PriceRelative) Indicator.PassedSeries.Add(SMASeries);
                    AnchorCandleNum = 0;
                    AnchorCandleNumShifted = 0;
                }

                AnchorDayXCoord = 0;
                // double.MinValue means no current anchor, so the previous anchor X is used
                // instead. A value of -1 later turns anchor tracking off.
                if (ParentChartWindow != null)
                    AnchorDayXCoord = ParentChartWindow.AnchorXCoord == double.MinValue ? ParentChartWindow.PreviousAnchorXCoord : ParentChartWindow.AnchorXCoord;

                var StartNum = Convert.ToInt32(CandleStartNum.First);
                var StartTick = Convert.ToInt32(CandleStartTick.First);

                // Refreshed on each pass, so ticks that arrived since the last pass are included.
                VT.Count = CompareSymData.NumTicks;
                // Anchor search runs only on a pass that starts from candle 0, which means a full
                // pass or a first pass.
                var StartOfData = StartNum == 0;

                bool Changed = false;
                TickQuote Q;
                double Close = 0, Low = 0, High = 0, CurPrice = 0;

                // Close, High, Low and CurPrice are declared outside the loop. A candle with no
                // matching tick therefore reuses the previous candle's values, and before any tick
                // is found they stay 0.
                while (StartNum < candles.Count)
                {   // for each candle
                    while (StartTick < VT.Count && (VT[StartTick].IsFilteredOrDeleted || VT[StartTick].QuoteTimeTicks < candles[StartNum].OrigTimestamp)) StartTick++; // find the first tick date that is within the candle timestamps

                    if (StartTick < VT.Count)
                    {
                        Q = VT[StartTick];   // get new quote at that tick
                        // A tick at or before the candle's end belongs to it. A first tick that
                        // falls after this candle but no later than the next candle's end is still
                        // taken for this candle.
                        if ((Q.QuoteTimeTicks <= candles[StartNum].OrigTimestampEnd) || (StartNum < candles.Count - 1 && !(Q.QuoteTimeTicks > candles[StartNum + 1].OrigTimestampEnd)))
                        {   // if we found a tick for this candle
                            CandleStartNum.Add(StartNum);
                            CandleStartTick.Add(StartTick);    // save for future reference
                            // Here Close holds the first tick's price and serves as the open
                            // (column 1), while CurPrice follows the last unfiltered tick and
                            // serves as the close (column 0).
                            Close = Q.Price; High = Close; Low = Close; CurPrice = Close;
                            StartTick++;
                            // Walks the rest of the ticks up to the candle's end, skipping
                            // filtered or deleted ones, to extend High and Low.
                            while (StartTick < VT.Count && !(VT[StartTick].QuoteTimeTicks > candles[StartNum].OrigTimestampEnd))
                            {   // next candle moves past this candle
                                Q = VT[StartTick];
                                if (!Q.IsFilteredOrDeleted)
                                {
                                    CurPrice = Q.Price;
                                    if (CurPrice > High) High = CurPrice;
                                    if (CurPrice < Low) Low = CurPrice;
                                }
                                StartTick++;
                            }
                        }
                    }

                    double cplus1value = 0;

                    // The column picks the value: 0 close, 1 open, 2 high, 3 low, 4 (H+L)/2, 5
                    // (O+C)/2, 6 (H+L+C)/3, 7 (O+H+L+C)/4. For example, with open 10, high 12, low
                    // 9 and close 11, column 6 gives 32/3 ≈ 10.67. Any other column leaves 0.
                    switch (CompareAltColumn)
                    {
                        case 0: cplus1value = CurPrice; break;                          // close
                        case 1: cplus1value = Close; break;                             // open
                        case 2: cplus1value = High; break;                              // high
                        case 3: cplus1value = Low; break;                               // low
                        case 4: cplus1value = (High + Low) / 2; break;                  // HL
                        case 5: cplus1value = (Close + CurPrice) / 2; break;            // OC
                        case 6: cplus1value = (High + Low + CurPrice) / 3; break;       // HLC
                        case 7: cplus1value = (Close + High + Low + CurPrice) / 4; break; // OHLC
                    }

                    // The ratio divides the chart's own candle value in the same column by the
                    // compare value. For example, a main close of 50 against a compare close of 25
                    // gives 2.0. A compare value of 0 is left as 0 rather than divided by.
                    if (this.Indicator is Ind_PriceRelative)
                    {
                        if (cplus1value != 0)
                            switch (CompareAltColumn)
                            {
                                case 0: cplus1value = candles[StartNum].Close / cplus1value; break;
                                case 1: cplus1value = candles[StartNum].Open / cplus1value; break;
                                case 2: cplus1value = candles[StartNum].High / cplus1value; break;
                                case 3: cplus1value = candles[StartNum].Low / cplus1value; break;
                                case 4: cplus1value = (candles[StartNum].High + candles[StartNum].Low) / 2 / cplus1value; break;
                                case 5: cplus1value = (candles[StartNum].Open + candles[StartNum].Close) / 2 / cplus1value; break;
                                case 6: cplus1value = (candles[StartNum].High + candles[StartNum].Low + candles[StartNum].Close) / 3 / cplus1value; break;
                                case 7: cplus1value = (candles[StartNum].Open + candles[StartNum].High + candles[StartNum].Low + candles[StartNum].Close) / 4 / cplus1value; break;
                            }
                    }
                    else if (this.Indicator is Ind_PriceSpread)
                    {
                        // The spread subtracts the compare value from the chart's own candle value
                        // in the same column. For example, 50 minus 25 gives 25. A compare value
                        // of 0 is left as the raw 0.
                        if (cplus1value != 0)
                            switch (CompareAltColumn)
                            {
                                case 0: cplus1value = candles[StartNum].Close - cplus1value; break;
                                case 1: cplus1value = candles[StartNum].Open - cplus1value; break;
                                case 2: cplus1value = candles[StartNum].High - cplus1value; break;
                                case 3: cplus1value = candles[StartNum].Low - cplus1value; break;
                                case 4: cplus1value = (candles[StartNum].High + candles[StartNum].Low) / 2 - cplus1value; break;
                                case 5: cplus1value = (candles[StartNum].Open + candles[StartNum].Close) / 2 - cplus1value; break;
                                case 6: cplus1value = (candles[StartNum].High + candles[StartNum].Low + candles[StartNum].Close) / 3 - cplus1value; break;
                                case 7: cplus1value = (candles[StartNum].Open + candles[StartNum].High + candles[StartNum].Low + candles[StartNum].Close) / 4 - cplus1value; break;
                            }
                    }

                    // An inverted chart negates the plotted value.
                    if (Parent != null && ParentChartWindow.IsInverted) cplus1value = -cplus1value;

                    // A candle index past the series end appends a new point. With a time-based X
                    // axis the point sits at the candle timestamp plus ShiftBy intervals;
                    // otherwise it sits at index + ShiftBy. Candles already plotted are
                    // overwritten in place below.
                    if (StartNum > series.Count - 1)
                    {
                        // Put new value on the end
                        if (IsTimeBased)
                            series.Add((double)(candles[StartNum].Timestamp + ShiftBy * interval), cplus1value);
                        else
                            series.Add((double)(StartNum + ShiftBy), cplus1value);

                        if (this.Indicator is Ind_PriceRelative)
                        {
                            SMAQ.Add(cplus1value);
                            if (IsTimeBased)
                            {
                                SMASeries.Add((double)(candles[StartNum].Timestamp + ShiftBy * interval), SMAQ.Average);
                            }
                            else
                            {
                                SMASeries.Add((double)(StartNum + ShiftBy), SMAQ.Average);
                            }
                        }

                        Changed = true;
                        // Keeps the candle whose X is nearest the anchor. For example, with an
                        // anchor of 1000 and candle timestamps 900, 990 and 1020, the distances
                        // are 100, 10 and 20, so candle 1 is chosen. AnchorCandleNumShifted is
                        // that index minus ShiftBy, floored at 0.
                        if (StartOfData)
                        {  // Find nearest candle to Anchor timestamp
                            if (AnchorDayXCoord != -1)
                            {
                                if (IsTimeBased)
                                {
                                    if (Math.Abs(candles[StartNum].Timestamp - AnchorDayXCoord) < AnchorDayLeft)
                                    {
                                        AnchorDayLeft = Math.Abs(candles[StartNum].Timestamp - AnchorDayXCoord);
                                        AnchorCandleNum = StartNum;
                                        AnchorCandleNumShifted = Math.Max(0, StartNum - ShiftBy);
                                    }
                                }
                                else
                                {
                                    if (Math.Abs(StartNum - AnchorDayXCoord) < AnchorDayLeft)
                                    {
                                        AnchorDayLeft = Math.Abs(StartNum - AnchorDayXCoord);
                                        AnchorCandleNum = StartNum;
                                        AnchorCandleNumShifted = Math.Max(0, StartNum - ShiftBy);
                                    }
                                }
                            }
                        }
                    }
                    else 
                    {
                        // Update a changed value in the middle
                        series.YValues[StartNum] = cplus1value;

                        // Only the newest candle is normally re-walked, so ReplaceLast swaps the
                        // queue's latest value for the updated one before the average is read
                        // again.
                        if (this.Indicator is Ind_PriceRelative)
                        {
                            SMAQ.ReplaceLast(cplus1value);
                            SMASeries.YValues[StartNum] = SMAQ.Average;
                        }
                    }
                    StartNum++;
                }

                // The shifted anchor is clamped into the series range. An empty series gives -1,
                // which the next line raises to 0.
                if (candles.Count > 0)
                {
                    // AnchorCandleNumShifted must be within the range of series (CompareSymbol can shift)
                    if (AnchorCandleNumShifted > series.YValues.Count-1) AnchorCandleNumShifted = series.YValues.Count-1;
                    if (AnchorCandleNumShifted < 0) AnchorCandleNumShifted = 0;
                    // On a pass from the start, the anchor candle index is clamped to the candle
                    // range before its value is read from the same column as the compare value.
                    if (AnchorDayXCoord != -1 && StartOfData)
                    {
                        AnchorCandleNum = Math.Min(Math.Max(AnchorCandleNum, 0), candles.Count-1);
                        AnchorCandleY = this.Indicator.GetCandleValue(candles[AnchorCandleNum], CompareAltColumn);
                        AnchorIndicatorY = series.YValues[AnchorCandleNumShifted]; 
                    }
                    else if (AnchorDayXCoord != -1 && Changed && ParentChartWindow.AnchorNoDays)
                    {
                        // On a later pass that added points, and only when the window's
                        // AnchorNoDays flag is set, the anchor moves forward to the candle whose
                        // time range [timestamp, next timestamp) contains the anchor X, or to the
                        // last candle. The shifted index moves with it and is capped at the series
                        // end.
                        while (AnchorCandleNum < candles.Count)
                        {
                            if (AnchorCandleNum == candles.Count - 1 ||
                                (AnchorDayXCoord >= candles[AnchorCandleNum].Timestamp && AnchorDayXCoord < candles[AnchorCandleNum + 1].Timestamp))
                            {
                                AnchorCandleY = this.Indicator.GetCandleValue(candles[AnchorCandleNum], CompareAltColumn);
                                AnchorIndicatorY = series.YValues[AnchorCandleNumShifted];
                                break;
                            }
                            AnchorCandleNum++;
                            AnchorCandleNumShifted++;
                            if (AnchorCandleNumShifted > series.YValues.Count-1) AnchorCandleNumShifted = series.YValues.Count-1;
                        }
                    }
                }
            }
            finally
            {
                CompareSymData.SymbolLock.ExitReadLock(); 
            }
            // Hidden if parameter 100001 is set. On the main chart it is also hidden when the
            // window hides main indicators. The average series always follows the main series.
            bool HideHeader = ParamValues[100001].BooleanValue;
            if ((ParentChartWindow != null) && ForChart == 0)
            {
                series.Visible = !HideHeader && !ParentChartWindow.Charts.HideMainIndicators;
                if (this.Indicator is Ind_PriceRelative) SMASeries.Visible = series.Visible;
            }
            else
            {
                series.Visible = !HideHeader;
                if (this.Indicator is Ind_PriceRelative) SMASeries.Visible = series.Visible; 
            }

            // The legend shows the last plotted value, or 0 when the series is empty, tagged with
            // the color parameter that also styles that series.
            Indicator.ValueToShow[0] = series.Count > 0 ? series.YValues[series.Count - 1] : 0;
            Indicator.ColorForValueToShow[0] = 100200;
            if (this.Indicator is Ind_PriceRelative)
            {
                Indicator.ValueToShow[1] = SMASeries.Count > 0 ? SMASeries.YValues[SMASeries.Count - 1] : 0;
                Indicator.ColorForValueToShow[1] = 100201;
            }

        }

        /// <summary>
        /// Calculate CompareSymbol for a historical chart
        /// Separate function so that we don't need to check product type in the loop itself
        /// </summary>
        /// <param name="candles">The list of candles to calculate the indicator with</param>
        /// <param name="Series">The series to calculate into</param>
        /// <param name="FullRecalc">Whether it is a partial or full recalculation</param>
        private void CompareRecalcHistorical(List<ChartCandle> candles, Series Series, Series SMASeries, bool FullRecalc)
        {
            int CompareAltColumn = ParamValues[3].IntValue;   // candle column
            int ShiftBy = ParamValues[6].IntValue;            // shift indicator by
            int SMALength = (this.Indicator is Ind_PriceRelative) ? ParamValues[7].IntValue : 1;

            // Uses the same full-pass forcing, queue reset and column logic as the intraday
            // version, but over daily quotes. The X value is always a shifted candle index, never
            // a timestamp.
            if (ShouldDoFull) FullRecalc = true;
            ShouldDoFull = false;

            FIFOQueue SMAQ = (this.Indicator as Ind_PriceRelative)?.SMAQ;

            if ((this.Indicator is Ind_PriceRelative) && FullRecalc)
            {
                SMAQ = (this.Indicator as Ind_PriceRelative).SMAQ = new FIFOQueue(SMALength);
            }

            double AnchorDayXCoord = 0;
            double AnchorDayLeft = double.MaxValue;

            // The lock on the shared quote list covers the copy into SecHistQuotes and the rest of
            // the pass.
            lock (CompareSymData.HistQuotes)
            {
                try
                {
                    if (FullRecalc)
                    {
                        // Get historical data for the comparison security from current (updated) series in memory
                        SecHistQuotes = new List<HistQuote>(CompareSymData.HistQuotes);

                        // The dividend adjustment applies to the copy only, so
                        // CompareSymData.HistQuotes keeps its raw prices.
                        if (ParentChartWindow != null && ParentChartWindow.ChartAdjustDividends)
                        {
                            PRIRONOR.Shared.HistEvent[] HistEventsArray = CompareSymData.HistEvents.ToArray();

                            // Adjust for dividends - this is unique to the comparison symbol
                            PRIRONOR.Shared.HistEvent[] DivEvents = new PRIRONOR.Shared.HistEvent[HistEventsArray.Length];
                            int divi = 0;
                            for (int i = 0; i < HistEventsArray.Length; i++)
                            {
                                if (HistEventsArray[i].EventType == PRIRONOR.Shared.HistEvent.HistEventType.Dividend)
                                {
                                    DivEvents[divi] = HistEventsArray[i]; divi++;
                                }
                            }
                            Array.Resize(ref DivEvents, divi);
                            // Quotes are walked from newest to oldest while a pointer moves down
                            // the dividend list. This relies on the dividend events being in
                            // ascending date order.
                            var divstart = DivEvents.Length - 1;
                            float divsum = 0;
                            for (var j = SecHistQuotes.Count - 1; j >= 0; j--)
                            {
                                // Each quote's prices are lowered by the sum of all dividends
                                // dated after it. For example, with 0.5 paid on day 100 and 0.3 on
                                // day 200, a quote on day 250 drops by 0, on day 150 by 0.3, and
                                // on day 50 by 0.8.
                                while (divstart >= 0 && DivEvents[divstart].EventDate > SecHistQuotes[j].QuoteDate)
                                {   // find events that occur after this day and fix up pricing
                                    divsum += (float)DivEvents[divstart].EventValue;
                                    divstart--;
                                }
                                HistQuote oDay = SecHistQuotes[j]; oDay.Close -= divsum; oDay.Open -= divsum; oDay.High -= divsum; oDay.Low -= divsum; SecHistQuotes[j] = oDay; // if this is a struct, we need to replace it in the list
                            }
                        }                     


                        CandleStartNum.Clear(); CandleStartNum.Add(0);
                        CandleStartTick.Clear(); CandleStartTick.Add(0);
                        Series.Clear();
                        if (this.Indicator is Ind_PriceRelative) SMASeries.Clear();
                        if (Indicator.PassedSeries == null) Indicator.PassedSeries = new List<Steema.TeeChart.Styles.Series>();
                        Indicator.PassedSeries.Clear();
                        Indicator.PassedSeries.Add(Series);
                        if (this.Indicator is Ind_PriceRelative) Indicator.PassedSeries.Add(SMASeries);
                        Indicator.SetColorThicknessStyle(Series, 100200, false);
                        if (this.Indicator is Ind_PriceRelative) Indicator.SetColorThicknessStyle(SMASeries, 100201, false);
                        AnchorCandleNum = 0;
                    }

                    if (ParentChartWindow != null)
                        AnchorDayXCoord = ParentChartWindow.AnchorXCoord == double.MinValue ? ParentChartWindow.PreviousAnchorXCoord : ParentChartWindow.AnchorXCoord;
                    else
                        AnchorDayXCoord = 0;

                    var StartNum = Convert.ToInt32(CandleStartNum.First);
                    var StartTick = Convert.ToInt32(CandleStartTick.First);
                    var StartOfData = StartNum == 0;
                    bool Changed = false;
                    double Open = 0, High = 0, Low = 0, Close = 0;

                    // QuoteDate is multiplied by 86400000, the number of milliseconds in a day, to
                    // compare it with candle timestamps. For example, day 19000 becomes
                    // 1641600000000.
                    while (StartNum < candles.Count)    // while we haven't hit the last candle we read
                    {   // find the index number of the candles
                        while (StartTick < SecHistQuotes.Count && SecHistQuotes[StartTick].QuoteDate * 86400000L < candles[StartNum].Timestamp) StartTick++; // get to the first candle of interest
                        // Optimize using CandleStartNum and CandleStartTick (stop repetitive search from 0)
                        if (StartTick < SecHistQuotes.Count)
                        {
                            HistQuote O = SecHistQuotes[StartTick];
                            // The first quote at or after the candle's start is used only if it
                            // does not lie after the candle's end. Otherwise the candle keeps the
                            // previous candle's values.
                            if (!(O.QuoteDate * 86400000L > candles[StartNum].TimestampEnd))
                            {   // this candle is available
                                CandleStartNum.Add(StartNum);
                                CandleStartTick.Add(StartTick);
                                Open = O.Open; High = O.High; Low = O.Low; Close = O.Close;
                                StartTick++;
                                // Extra quotes before the candle's end widen High and Low, and the
                                // last one becomes Close. This merges several days into one wider
                                // candle.
                                while (StartTick < SecHistQuotes.Count && SecHistQuotes[StartTick].QuoteDate * 86400000L < candles[StartNum].TimestampEnd) // while this candle is available
                                {
                                    O = SecHistQuotes[StartTick];
                                    if (O.High > High) High = O.High;
                                    if (O.Low < Low) Low = O.Low;
                                    Close = O.Close;
                                    StartTick++;
                                }
                            }
                        }

                        double cplus1value = 0;

                        switch (CompareAltColumn)
                        {
                            case 0: cplus1value = Close; break;                             // close
                            case 1: cplus1value = Open; break;                              // open
                            case 2: cplus1value = High; break;                              // high
                            case 3: cplus1value = Low; break;                               // low
                            case 4: cplus1value = (High + Low) / 2; break;                  // HL
                            case 5: cplus1value = (Close + Open) / 2; break;                // OC
                            case 6: cplus1value = (High + Low + Close) / 3; break;          // HLC
                            case 7: cplus1value = (Open + High + Low + Close) / 4; break;   // OHLC
                        }

                        if (this.Indicator is Ind_PriceRelative)
                        {
                            if (cplus1value != 0)
                                switch (CompareAltColumn)
                                {
                                    case 0: cplus1value = candles[StartNum].Close / cplus1value; break;
                                    case 1: cplus1value = candles[StartNum].Open / cplus1value; break;
                                    case 2: cplus1value = candles[StartNum].High / cplus1value; break;
                                    case 3: cplus1value = candles[StartNum].Low / cplus1value; break;
                                    case 4: cplus1value = (candles[StartNum].High + candles[StartNum].Low) / 2 / cplus1value; break;
                                    case 5: cplus1value = (candles[StartNum].Open + candles[StartNum].Close) / 2 / cplus1value; break;
                                    case 6: cplus1value = (candles[StartNum].High + candles[StartNum].Low + candles[StartNum].Close) / 3 / cplus1value; break;
                                    case 7: cplus1value = (candles[StartNum].Open + candles[StartNum].High + candles[StartNum].Low + candles[StartNum].Close) / 4 / cplus1value; break;
                                }
                        }
                        if (this.Indicator is Ind_PriceSpread)
                        {
                            if (cplus1value != 0)
                                switch (CompareAltColumn)
                                {
                                    case 0: cplus1value = candles[StartNum].Close - cplus1value; break;
                                    case 1: cplus1value = candles[StartNum].Open - cplus1value; break;
                                    case 2: cplus1value = candles[StartNum].High - cplus1value; break;
                                    case 3: cplus1value = candles[StartNum].Low - cplus1value; break;
                                    case 4: cplus1value = (candles[StartNum].High + candles[StartNum].Low) / 2 - cplus1value; break;
                                    case 5: cplus1value = (candles[StartNum].Open + candles[StartNum].Close) / 2 - cplus1value; break;
                                    case 6: cplus1value = (candles[StartNum].High + candles[StartNum].Low + candles[StartNum].Close) / 3 - cplus1value; break;
                                    case 7: cplus1value = (candles[StartNum].Open + candles[StartNum].High + candles[StartNum].Low + candles[StartNum].Close) / 4 - cplus1value; break;
                                }
                        }

                        // An inverted chart negates the value, as in the intraday pass.
                        if (Parent != null && ParentChartWindow.IsInverted) cplus1value = -cplus1value;

                        // The shifted X is floored at 0. Points whose X is below the series count
                        // are overwritten instead of appended, so a negative shift can overwrite
                        // point 0 several times.
                        int XValue = Math.Max(StartNum + ShiftBy, 0);
                        if (XValue > Series.Count - 1)
                        {
                            // Put new value on the end
                            Series.Add((double)(XValue), cplus1value);
                            // The average series is placed at StartNum + ShiftBy without the floor
                            // at 0 that the main series uses.
                            if (this.Indicator is Ind_PriceRelative)
                            {
                                SMAQ.Add(cplus1value);
                                SMASeries.Add((double)(StartNum + ShiftBy), SMAQ.Average);
                            }
                            Changed = true;
                            if (StartOfData)
                            {
                                if (AnchorDayXCoord != -1)
                                {
                                    if (Math.Abs(StartNum - AnchorDayXCoord) < AnchorDayLeft)
                                    {
                                        AnchorDayLeft = Math.Abs(StartNum - AnchorDayXCoord);
                                        AnchorCandleNumShifted = Math.Max(0, StartNum - ShiftBy);
                                        AnchorCandleNum = StartNum;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Update a changed value in the middle
                            Series.YValues[XValue] = cplus1value;
                            if (this.Indicator is Ind_PriceRelative)
                            {
                                SMAQ.ReplaceLast(cplus1value);
                                SMASeries.YValues[XValue] = SMAQ.Average;
                            }
                        }

                        StartNum++;
                    }

                    // AnchorCandleNumShifted must be within the range of series (CompareSymbol can shift)
                    if (AnchorCandleNumShifted > Series.YValues.Count-1) AnchorCandleNumShifted = Series.YValues.Count-1;
                    if (AnchorCandleNumShifted < 0) AnchorCandleNumShifted = 0;

                    if (candles.Count > 0)
                    {
                        if (AnchorDayXCoord != -1 && StartOfData)
                        {
                            AnchorCandleY = this.Indicator.GetCandleValue(candles[AnchorCandleNum], CompareAltColumn);
                            // Reads the indicator Y only when the series has points. The shifted
                            // index was clamped above.
                            if (Series.YValues.Count > 0)
                                AnchorIndicatorY = Series.YValues[AnchorCandleNumShifted];
                        }
                        else if (AnchorDayXCoord != -1 && Changed && ParentChartWindow.AnchorNoDays)
                        {
                            while (AnchorCandleNum < candles.Count)
                            {
                                if (AnchorCandleNum == candles.Count - 1 ||
                                    (AnchorDayXCoord >= candles[AnchorCandleNum].Timestamp && AnchorDayXCoord < candles[AnchorCandleNum + 1].Timestamp))
                                {
                                    AnchorCandleY = this.Indicator.GetCandleValue(candles[AnchorCandleNum], CompareAltColumn);
                                    AnchorIndicatorY = Series.YValues[AnchorCandleNumShifted];
                                    break;
                                }
                                AnchorCandleNum++;
                                AnchorCandleNumShifted++;
                                if (AnchorCandleNumShifted > Series.YValues.Count-1) AnchorCandleNumShifted = Series.YValues.Count-1;
                            }
                        }
                    }
                }
                finally
                {
                }
            }
            bool HideHeader = ParamValues[100001].BooleanValue;
            if ((ParentChartWindow != null) && ForChart == 0)
            {
                Series.Visible = !HideHeader && !ParentChartWindow.Charts.HideMainIndicators;
                if (this.Indicator is Ind_PriceRelative) SMASeries.Visible = Series.Visible;
            }
            else
            {
                Series.Visible = !HideHeader;
                if (this.Indicator is Ind_PriceRelative) SMASeries.Visible = Series.Visible;
            }

            Indicator.ValueToShow[0] = Series.Count > 0 ? Series.YValues[Series.Count - 1] : 0;
            Indicator.ColorForValueToShow[0] = 100200;
            if (this.Indicator is Ind_PriceRelative)
            {
                Indicator.ValueToShow[1] = SMASeries.Count > 0 ? SMASeries.YValues[SMASeries.Count - 1] : 0;
                Indicator.ColorForValueToShow[1] = 100201;
            }
        }


        /// <summary>
        /// Entry point for a recalculation pass. A compare symbol goes to one of the two compare
        /// routines. Any other indicator gets ticks, axis range, inversion and paintbar context and
        /// then runs its own Recalculate, after which X clipping and visibility are applied. Script
        /// failures are rethrown as ScriptException, and other failures are only logged.
        /// </summary>
        public void Recalculate(string ChartStoredID, int InstanceID, List<ChartCandle> candles, Int64 interval, List<Series> series, bool FullRecalc)
        {
            // On a full pass, the VWAP anchor date in parameter 3 is saved for the chart's symbol,
            // to be restored later by ReloadAnchorDate.
            if (FullRecalc && Indicator is Ind_VWAPHist && this.ParentChartWindow != null && MTSettings.CHART_SaveWAPHistAnchor)
            {
                string ChartSymbol = ParentChartWindow.ChartData.Symbol.Symbol;
                DateTime AnchorDate = BaseIndEditor.IntToDT(Indicator.ParamValues[3].IntValue);   // start date
                lock (MTSettings.VWAPHistAnchors)
                {
                    MTSettings.VWAPHistAnchors[ChartSymbol] = AnchorDate;
                }
            }

            try
            {
                // NOTE - THIS IS THE MAIN THING WE CALL UPON THE INDICATOR ITSELF
                lock (_indicator)
                {
                    // These returns happen inside the lock statement, which still releases the
                    // lock on _indicator.
                    if (!IsForScan && ParentChartWindow == null) return;

                    if (candles == null) return;

                    // Horizontal lines and markers receive the symbol's 52-week high and low
                    // before calculating.
                    if (Indicator is Ind_HorizontalLine)
                    {
                        if (ParentChartWindow != null && ParentChartWindow.ChartData != null)
                        {
                            ((Ind_HorizontalLine)Indicator).H52 = ParentChartWindow.ChartData.Symbol.High52;
                            ((Ind_HorizontalLine)Indicator).L52 = ParentChartWindow.ChartData.Symbol.Low52;
                        }
                    }
                    else if (Indicator is Ind_Marker)
                    {
                        if (ParentChartWindow != null && ParentChartWindow.ChartData != null)
                        {
                            ((Ind_Marker)Indicator).H52 = ParentChartWindow.ChartData.Symbol.High52;
                            ((Ind_Marker)Indicator).L52 = ParentChartWindow.ChartData.Symbol.Low52;
                        }
                    }

                    // Runs when series were built or when the indicator declares no series types.
                    // Otherwise the pass does nothing.
                    if (series.Count > 0 || _indicator.SeriesTypeList.Count == 0)
                    {
                        if (CompareSymData != null)
                        {
                            // An interval of 1 counts as not time-based, so intraday compare
                            // points are placed by candle index instead of timestamp.
                            if (Intraday)
                                CompareRecalcIntraday(candles, series[0], series.Count > 1 ? series[1] : null, FullRecalc, (interval != 1), interval);
                            else
                                CompareRecalcHistorical(candles, series[0], series.Count > 1 ? series[1] : null, FullRecalc);
                        }
                        else
                        {
                            // Partial passes are skipped until a full pass has set DidFullRecalc.
                            // This check applies to ordinary indicators, not to compare symbols.
                            if (!DidFullRecalc && !FullRecalc) return;

                            if (Indicator.NeedsTickData)
                            {
                                if (Intraday)
                                {
                                    // For intraday tick-based indicators, a new VirtualTicks over
                                    // the scanned or charted symbol is built on every pass.
                                    // Historical charts and indicators without tick needs get
                                    // null.
                                    VirtualTicks VT = IsForScan ? new VirtualTicks(ScanChartData.Symbol, SData.Current.TicksPerPage, false, true, false) :
                                        new VirtualTicks(ParentChartWindow.ChartData.Symbol, SData.Current.TicksPerPage, false, true, false);
                                    _indicator.VTicks = VT;
                                }
                                else _indicator.VTicks = null;
                            }
                            else _indicator.VTicks = null;

                            if (Parent != null) Indicator.HidingCandles = ParentChartWindow.HidePrimaryChart;

                            // The visible bottom-axis range and whether the chart is scrolled
                            // flush right are passed in only when a chart is attached.
                            if (Chart != null)
                            {
                                Indicator.BottomMin = Chart.Axes.Bottom.Minimum;
                                Indicator.BottomMax = Chart.Axes.Bottom.Maximum;
                                Indicator.FlushRight = ParentChartWindow.MainScrollBar.IsFlushRight;
                            }

                            PRIRONOR.Charting.PaintbarBase TheBar = (Indicator as Ind_Paintbar)?.ThePaintbar;
                            // The paintbar receives the chart's stored ID and instance ID on full
                            // passes, or when it has none yet.
                            if (TheBar != null && (FullRecalc || TheBar.ChartStoredID == null))
                            {
                                TheBar.ChartStoredID = ChartStoredID;
                                TheBar.PassedInstanceID = InstanceID;
                            }

                            // Scans never draw inverted.
                            Indicator.Inverted = (!IsForScan && ParentChartWindow.IsInverted);
                            Indicator.IsOnMain = IsOnMain;

                            // After an indicator stores an execution error, later passes skip it
                            // until HasExecutionErrors is set to false.
                            if (Indicator.IndicatorExecutionError == null)
                            {
                                try
                                {
                                    Indicator.PassedInstanceID = InstanceID;
                                    Indicator.Recalculate(candles, interval, series, FullRecalc);
                                }
                                catch (VirtualTicksException vex)
                                {
                                    // Tick-paging failures are logged with the symbol, indicator
                                    // ID, instance ID and pass type, but no error is stored and
                                    // nothing is rethrown, so the next pass tries again.
                                    string MoreInfo = string.Format("ChartIndicator: Symbol={0}, Indicator.ID={1} InstanceID={2} FullRecalc={3}",
                                        StrSymbol,
                                        this.Indicator.ID,
                                        this.InstanceID,
                                        FullRecalc);
                                    MTErrorObj EO = new MTErrorObj(ErrorTypes.Error, Severities.High, Actions.Log,
                                        null, null, vex, MoreInfo);
                                    MTError.AddError(EO);
                                }
                                catch (Exception ex)
                                {
                                    string MoreInfo = string.Format("ChartIndicator: Symbol={0}, Indicator.ID={1} InstanceID={2} FullRecalc={3}",
                                        StrSymbol,
                                        this.Indicator.ID,
                                        this.InstanceID,
                                        FullRecalc);
                                    MTErrorObj EO = new MTErrorObj(ErrorTypes.Error, Severities.High, Actions.Log,
                                        null, null, ex, MoreInfo);
                                    MTError.AddError(EO);

                                    // Any other failure is stored on the indicator, which stops
                                    // later runs, and is rethrown as ScriptException for the
                                    // caller to report.
                                    Indicator.IndicatorExecutionError = ex;
                                    throw new ScriptException(ex, null, this.Indicator.ID, StrSymbol);
                                }
                            }

                            #region X clipping code
                            if (ParentChartWindow != null)
                            {
                                // Clipping applies to a visible detailed volume-by-price indicator
                                // on a chart, and to any indicator that sets a nonzero clip point.
                                if ((!IsForScan && !this.Indicator.Hidden && this.Indicator is Ind_VolumeByPriceDetailed) || this.Indicator.SetXClipPoint != 0)
                                {
                                    // -1 sets the window clip to 0.0001. 1 uses the rightmost
                                    // visible day line when it is nonzero. Any other value lowers
                                    // the existing positive clip to the smaller of the two.
                                    if (this.Indicator.SetXClipPoint == -1)
                                    {
                                        ParentChartWindow.XClipPointMain = 0.0001;
                                    }
                                    else if (ParentChartWindow.XClipPointMain > 0)
                                    {
                                        if (this.Indicator.SetXClipPoint != 1)
                                        {
                                            ParentChartWindow.XClipPointMain = Math.Min(ParentChartWindow.XClipPointMain, this.Indicator.SetXClipPoint);
                                        }
                                        else
                                        {
                                            // right most visible column
                                            if (!(ParentChartWindow.RightmostVisibleDayLine == 0))
                                            {
                                                ParentChartWindow.XClipPointMain = ParentChartWindow.RightmostVisibleDayLine;
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion

                            if (FullRecalc)
                            {
                                DidFullRecalc = true;

                                // On full passes only, series are hidden when parameter 100001 or
                                // 100006 is set, or when the series is hidden on its own. A
                                // paintbar shows only its second series (index 1).
                                bool HideHeader = ParamValues[100001].BooleanValue || ParamValues[100006].BooleanValue;
                                int serIndex = 0;

                                foreach (Series ser in series)
                                {
                                    ser.Visible = !HideHeader && !ser.HiddenByIndividualIndicator && (TheBar == null || serIndex == 1);
                                    serIndex++;
                                }
                            }
                        }
                    }
                }
            }
            catch (ScriptException ex)
            {
                // ExceptionDispatchInfo rethrows the script error and keeps its original stack
                // trace.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
            }
            catch (Exception ex)
            {
                // Any other failure is swallowed. It is logged only when logging level 10 is
                // enabled, together with the candle count and anchor index.
                if (MTLogging.Level(10))
                    MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log,
                        $"Exception in ChartIndicator.Calculate: candles.Count={candles.Count}  AnchorCandleNum={AnchorCandleNum}  EX: {ex}", 
                        code: "CHIND");
            }    
        }


        /// <summary>
        /// Stored on the wrapped indicator, not on this wrapper. With no indicator the getter
        /// returns null and the setter does nothing.
        /// </summary>
        public PRIRONOR.Shared.IChartWindow Parent
        {
            get
            {
                if (_indicator == null) return null;
                return _indicator.Parent;
            }
            private set
            {
                if (_indicator == null) return;
                _indicator.Parent = value;
            }
        }
      
        // event handlers for when data coming into the ProcessData event
        private void Data_QuoteChanged(PRIRONOR.Shared.IMTData dataSource, EventArgs e)
        {
            SymbolDataEventArgs E = (SymbolDataEventArgs)e;

            // Any change other than an addition sets ShouldDoFull, and a full recalculation of
            // this indicator is posted to the UI thread.
            if (E.ChangeType != SymbolDataChangeType.Added)
            {
                ShouldDoFull = true;
                ParentChartWindow.UIPost(delegate { ParentChartWindow.RecalcAndShowIndicator(this); }, null, Actions.None);
            }
        }
        
        public virtual bool Detect(Indicator.Layer layer, int x, int y)
        {
            try
            {
                // A compare symbol's series are handed to the indicator first, so its hit test
                // looks at the series this wrapper built. Any exception during detection reports
                // no hit.
                if (Indicator is Ind_CompareSymbol) Indicator.PassedSeries = _series;

                if (Indicator == null) return false;
                return Indicator.Detect(layer, _series, x, y);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Disconnect this indicator from its chart.
        /// </summary>
        public void DisconnectFromChart()
        {
            // Does nothing if the indicator is not attached to a chart.
            if (Chart == null) return;

            if (_indicator is Ind_CompareSymbol)
            {
                if (ParentChartWindow.Historical)
                    if (CompareSymData != null)
                        CompareSymData.UnloadHistQuotes();
            }

            // Unsubscribes with the same subscription type and handler that ConnectToChart used.
            // This has to happen before CompareSymData is cleared below.
            if (CompareSymData != null)
            {
                if (Intraday)
                {
                    SData.Current.Unsubscribe(CompareSymData.Symbol, SData.SubscribeType.DataChanged, ParentChartWindow.ChartData.Data_QuoteChanged);
                }
                else
                {
                    SData.Current.Unsubscribe(CompareSymData.Symbol, SData.SubscribeType.HistDataChanged, ParentChartWindow.ChartData.HistData_Changed);
                }
            }

            // Each series is removed from the TeeChart before the local list is emptied, so none
            // stays drawn.
            foreach (Series s in _series)
            {
                Chart.Series.Remove(s);
            }

            _series.Clear();

            Chart = null;

            CompareSymData = null;
            VT = null;
        }

        /// <summary>
        /// Attaches the indicator to a window and chart. It sets inversion and candle hiding,
        /// resolves the chart index from chart.Tag, and prepares compare-symbol data. It then
        /// creates one TeeChart series per declared series type and gives each one an axis. A null
        /// chart still builds the series list but adds nothing to a chart.
        /// </summary>
        public void ConnectToChart(ChartWindow parent, TChart chart, ChartInfo cinfo, int SequenceNumber, bool IsUnsynced)
        {
            this.Parent = parent;
            if (Parent != null) this._indicator.Inverted = parent.IsInverted;
            if (Parent != null) this._indicator.HidingCandles = (parent.HidePrimaryChart);
            this.ParentChartWindow = (PRIRONOR.ChartWindow)parent;
            this.Chart = chart;
            this.chartInfo = cinfo;
            // The chart's Tag holds its chart index, which is converted to int and becomes
            // ForChart, so the ParamValues.OnChart setting is updated as well.
            if (chart != null)
                this.ForChart = Convert.ToInt32(chart.Tag);

            _indicator.IsOnMain = (chart == null) || (ForChart == 0 && Indicator.GetShowType(_indicator.GetType()) != IndicatorShowType.OnMainLowerThird);

            ChartInfo.ChartAxis cAxis = null;

            IsOnMain = (chart == null) || (cinfo.ChartNumber == 0 && (Indicator.GetShowType(_indicator.GetType()) != IndicatorShowType.OnMainLowerThird));

            // Only when this is the only indicator on its chart, that chart is not the main chart
            // (ChartNumber 0) and IsUnsynced is set does it keep its own scale.
            if (cinfo != null && cinfo.Indicators.Count == 1)
                cinfo.DoNotSyncScales = (! (cinfo.ChartNumber == 0) & IsUnsynced);

            #region Sequence 1 - handle Symbol Compare
            if (_indicator is Ind_CompareSymbol)
            {
                var indComp = _indicator as Ind_CompareSymbol;

                // Create series that will show the comparison
                string CompareSymbol = indComp.ParamValues[1].StringValue ?? "";   // compare symbol
                // Only a non-blank symbol of at most 40 characters is used. Otherwise the
                // parameter is reset to null and no compare data is loaded.
                if (!(String.IsNullOrWhiteSpace(CompareSymbol)) && CompareSymbol.Length <= 40)
                {

                    // With a window, the symbol is subscribed so changes reach the chart data's
                    // handlers. Intraday charts get a tick view, and historical charts load daily
                    // quotes.
                    if (ParentChartWindow != null)
                    {
                        if (Intraday)
                        {
                            CompareSymData = SData.Current.Subscribe(CompareSymbol, SData.SubscribeType.DataChanged, ParentChartWindow.ChartData.Data_QuoteChanged);
                            VT = new VirtualTicks(CompareSymData, SData.Current.TicksPerPage, true, false, false);

                        }
                        else
                        {
                            CompareSymData = SData.Current.Subscribe(CompareSymbol, SData.SubscribeType.HistDataChanged, ParentChartWindow.ChartData.HistData_Changed);
                            CompareSymData.LoadHistQuotes();
                        }
                    }
                    else
                    {
                        // Without a window, the symbol is only looked up, and the tick view or
                        // daily quotes are set up only if the lookup finds it.
                        if (Intraday)
                        {
                            CompareSymData = SData.Current.FindSymbolItem(CompareSymbol, true);
                            if (CompareSymData != null) VT = new VirtualTicks(CompareSymData, SData.Current.TicksPerPage, true, false, false);
                        }
                        else
                        {
                            CompareSymData = SData.Current.FindSymbolItem(CompareSymbol, true);
                            if (CompareSymData != null) CompareSymData.LoadHistQuotes();
                        }
                    }
                }
                else indComp.ParamValues[1].StringValue = null;
            }
            #endregion

            #region Sequence 2 - prepare list of series and assign parameters chartInfo

            // make our own local copies of the lists, since we may modify them
            List<IndSeriesTypes> SeriesTypeList = _indicator.SeriesTypeList;
            // The axis list is copied, so clearing it below leaves the indicator's own list
            // intact.
            List<int> SeriesAxes = _indicator.SeriesAxes.ToList();

            // && binds tighter than ||, so the list is cleared either when there is no chart info,
            // or when a CompareSymbol indicator sits on a chart other than the main one
            // (ChartNumber 0).
            if (this.chartInfo == null || this.Indicator.ID == "CompareSymbol" && this.chartInfo.ChartNumber != 0) SeriesAxes.Clear();
            // Compare scaling mode 2 also drops the separate axes, so the compare series fall back
            // to the chart's shared axis.
            if (this.Indicator is Ind_CompareSymbol && this.Indicator.ParamValues[Ind_CompareSymbol.ID_Scaling].IntValue == 2) SeriesAxes.Clear();

            // curAxis is the last axis group number seen, axisIndex the ChartAxes slot in use, j
            // counts series for color parameter IDs, and chartIndex counts series that got an axis
            // of their own.
            int curAxis = 0;
            int axisIndex = 0;
            int j = 0;
            int chartIndex = 0;
            // When the header is hidden, no axis is assigned to any series.
            bool HideHeader = this.Indicator.ParamValues[100001].BooleanValue || this.Indicator.ParamValues[100006].BooleanValue;

            for (int i = 0; i < SeriesTypeList.Count; i++)
            {
                IndSeriesTypes type = SeriesTypeList[i];

                Series newSeries = null;

                switch (type)
                {
                    #region HighLow
                    // 003's indicators name their two-valued series Band (a filled band between two
                    // lines) and Area (the same drawn as an area); both are HighLow series.
                    case IndSeriesTypes.Band:
                    case IndSeriesTypes.Area:
                        // Band and Area both become HighLow series and differ only in the area
                        // flags. They increase j without reading a color parameter.
                        HighLow highLow = new Steema.TeeChart.Styles.HighLow();
                        newSeries = highLow;
                        highLow.AreaDetect = type == IndSeriesTypes.Area;
                        highLow.IsArea = type == IndSeriesTypes.Area;
                        if (chart != null)
                            chart.Series.Add(highLow);
                        _series.Add(highLow);

                        highLow.ColorEach = false;
                        highLow.HighBrush.Gradient.ExtendedColorPositions = null;
                        highLow.LowBrush.Gradient.ExtendedColorPositions = null;
                        highLow.Marks.Visible = false;

                        if (chart != null)
                        {
                            if (chart.Axes.Left.Visible)
                                highLow.VertAxis = VerticalAxis.Left;
                            else
                                highLow.VertAxis = VerticalAxis.Right;
                        }
                        highLow.HorizAxis = HorizontalAxis.Bottom;
                        highLow.Title = "high-Low1";
                        // The tag records the series' position in the chart's series list.
                        if (chart != null) highLow.Tag = chart.Series.Count;

                        j++;
                        break;
                    #endregion
                    #region OHLC
                    // Bar: histogram bars (volume, oscillators), read back as Bar series
                    case IndSeriesTypes.Bar:
                        // Bars and shapes color each point on their own and do not read or
                        // increase j.
                        CustomBar bar = new Steema.TeeChart.Styles.Bar();
                        newSeries = bar;

                        if (chart != null)
                            chart.Series.Add(bar);
                        _series.Add(bar);

                        ((CustomBar)bar).AutoMarkPosition = false;
                        // 91% of the bar slot is filled, leaving a small gap between adjacent
                        // bars.
                        bar.BarWidthPercent = 91;
                        ((Series)bar).ColorEach = true;
                        ((CustomBar)bar).Dark3D = false;
                        ((Series)bar).Marks.Visible = false;
                        ((CustomBar)bar).MultiBar = MultiBars.None;
                        ((CustomBar)bar).Pen.Color = Color.Black;
                        ((Series)bar).ShowInLegend = false;
                        ((CustomBar)bar).SideMargins = false;
                        ((Series)bar).Title = "-";
                        ((Series)bar).XValues.DataMember = "X";
                        ((Series)bar).YValues.DataMember = "Bar";
                        if (chart != null)
                        {
                            if (chart.Axes.Left.Visible)
                                ((Series)bar).VertAxis = VerticalAxis.Left;
                            else
                                ((Series)bar).VertAxis = VerticalAxis.Right;
                        }
                        ((Series)bar).Visible = true;
                        ((Series)bar).HorizAxis = HorizontalAxis.Bottom;
                        break;
                    #endregion
                    #region Shape
                    case IndSeriesTypes.Shape:
                        Shape shape = new Steema.TeeChart.Styles.Shape();
                        newSeries = shape;

                        if (chart != null)
                            chart.Series.Add(shape);
                        _series.Add(shape);
                        ((Series)shape).ColorEach = true;
                        ((Series)shape).Marks.Visible = false;
                        shape.Pen.Color = Color.Black;
                        ((Series)shape).ShowInLegend = false;
                        ((Series)shape).Title = "-";
                        ((Series)shape).XValues.DataMember = "X";
                        ((Series)shape).YValues.DataMember = "shape";
                        if (chart != null)
                        {
                            if (chart.Axes.Left.Visible)
                                ((Series)shape).VertAxis = VerticalAxis.Left;
                            else
                                ((Series)shape).VertAxis = VerticalAxis.Right;
                        }
                        ((Series)shape).Visible = true;
                        ((Series)shape).HorizAxis = HorizontalAxis.Bottom;
                        break;
                    #endregion
                    #region FastLine
                    // Line: the indicators read their line series back as FastLine
                    case IndSeriesTypes.Line:
                        FastLine fLine = new FastLine();
                        newSeries = fLine;
                        // With DrawAllPoints off and the MinMax style, TeeChart draws only the
                        // minimum and maximum of points that share a pixel column, which keeps
                        // dense data fast to draw.
                        fLine.DrawAllPoints = false;
                        fLine.DrawAllPointsStyle = DrawAllPointsStyle.MinMax;
                        if (chart != null)
                            chart.Series.Add(fLine);
                        _series.Add(fLine);
                        fLine.AutoRepaint = false;
                        if (chart != null)
                        {
                            if (chart.Axes.Left.Visible)
                                ((Series)fLine).VertAxis = VerticalAxis.Left;
                            else
                                ((Series)fLine).VertAxis = VerticalAxis.Right;
                        }

                        ((Series)fLine).Color = Color.White;
                        fLine.ColorEach = false;
                        ((Series)fLine).HorizAxis = HorizontalAxis.Bottom;
                        ((Series)fLine).Marks.Visible = false;
                        ((Series)fLine).ShowInLegend = false;
                        if (chart != null)
                            ((Series)fLine).Title = chart.Name + " " + j.ToString() + " " + _indicator.GetType().Name;
                        fLine.TreatNulls = TreatNullsStyle.DoNotPaint;
                        fLine.Visible = true;
                        fLine.XValues.DataMember = "X";
                        fLine.YValues.DataMember = "Y";


                        // COLORS AND THICKNESS handling
                        // find color and thickness from chart view or chart indices
                        if (chart != null)
                        {
                            ParVal pv1;
                            // Reads color parameter 100200 + j and then increases j. For example,
                            // types Band, Line, Line give j = 1 after the band, so the lines use
                            // 100201 and 100202. Width comes from the parameter's extra int value,
                            // and j grows only when a chart exists.
                            pv1 = _indicator.ParamValues[100200 + j++];   // series color
                            if (pv1 != null)
                            {
                                fLine.LinePen.Color = pv1.ColorValue.GetColor(this.Parent.ColorSetID);
                                fLine.LinePen.Width = pv1.ExtraIntValue;
                            }
                        }

                        break;
                    #endregion
                    #region Line
                    // Spline: the smoothed line kind, drawn with TeeChart's Line style
                    case IndSeriesTypes.Spline:
                        // The Spline type is drawn with the standard Line style and takes its
                        // color the same way as the fast line.
                        Line line = new Steema.TeeChart.Styles.Line();
                        newSeries = line;
                        if (chart != null)
                            chart.Series.Add(line);
                        _series.Add(line);

                        if (chart != null)
                        {
                            if (chart.Axes.Left.Visible)
                                ((Series)line).VertAxis = VerticalAxis.Left;
                            else
                                ((Series)line).VertAxis = VerticalAxis.Right;
                        }

                        ((Series)line).Color = System.Drawing.Color.White;
                        ((Series)line).ColorEach = false;
                        ((Series)line).HorizAxis = HorizontalAxis.Bottom;
                        ((Series)line).Marks.Visible = false;
                        ((Series)line).ShowInLegend = false;
                        if (chart != null)
                            ((Series)line).Title = chart.Name + " " + j.ToString() + " " + _indicator.GetType().Name;
                        line.TreatNulls = TreatNullsStyle.DoNotPaint;
                        ((Series)line).Visible = true;
                        ((Series)line).XValues.DataMember = "X";
                        ((Series)line).YValues.DataMember = "Y";
                        if (chart != null)
                        {
                            ParVal pv = _indicator.ParamValues[100200 + j++];   // series color
                            if (pv != null)
                            {
                                line.LinePen.Color = pv.ColorValue.GetColor(this.Parent.ColorSetID);
                                line.LinePen.Width = pv.ExtraIntValue;
                            }
                        }
                        break;
                        #endregion
                }

                // Axes are set up only when a chart exists and the header is shown.
                if (chart != null && !HideHeader)
                {
                    if (i <= SeriesAxes.Count - 1 && SeriesAxes[i] != 0)
                    {
                        chartIndex++;

                        // A new axis is created only when the group number differs from the
                        // previous one, so consecutive series with the same number share one axis.
                        // For example, groups 1, 1, 2 create two axes: series 0 and 1 share the
                        // first, and series 2 gets the second.
                        if (SeriesAxes[i] != curAxis)
                        {
                            ChartInfo.ChartAxis cAxisToUse = new PRIRONOR.ChartInfo.ChartAxis(chart, -1, Indicator.IndicatorTypeID, -2);
                            cAxisToUse.AxisGroup = -1;
                            chartInfo.ChartAxes.Add(cAxisToUse);
                            axisIndex = chartInfo.ChartAxes.Count - 1;
                            curAxis = SeriesAxes[i];
                        }
                        newSeries.CustomVertAxis = chartInfo.ChartAxes[axisIndex].axis;
                        newSeries.BackgroundSeries = true;
                    }
                    else if (SequenceNumber != 0)
                    {   // only on lower pages
                        // On lower charts, all series without an explicit group share one axis
                        // created on first use during this call. It goes in group -1 when the
                        // header is hidden and -2 otherwise.
                        if (cAxis == null)
                        {
                            cAxis = new PRIRONOR.ChartInfo.ChartAxis(chart, SequenceNumber, Indicator.IndicatorTypeID, -2);
                            chartInfo.ChartAxes.Add(cAxis);
                        }
                        newSeries.CustomVertAxis = cAxis.axis;
                        if (this.Indicator.ParamValues[100001].BooleanValue || this.Indicator.ParamValues[100006].BooleanValue)
                            cAxis.AxisGroup = -1;
                        else
                            cAxis.AxisGroup = -2;

                    }
                    else
                    {   // primary chart
                        // On the main chart, series keep the default axis, and its group is set to
                        // -2.
                        chartInfo.ChartAxes[0].AxisGroup = -2;
                    }


                    // Only when every series got an explicit group does the last axis created
                    // become the indicator's YAxis.
                    if (chartIndex == SeriesTypeList.Count)
                    {   // Last series, set this as the indicator Y axis
                        this.Indicator.YAxis = chartInfo.ChartAxes[axisIndex].axis;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Gives consecutive palette colors, starting at startfrom, to empty color parameters, up
        /// to ReserveDefaultColors of them. A parameter marked same-for-all receives the most
        /// recent color instead. For example, startfrom 10 with two empty colors gives 10 and 11.
        /// </summary>
        public void AssignColors(int startfrom)
        {
            int resColors = this.Indicator.ReserveDefaultColors;
            MTColor curColor = new MTColor((int)startfrom);

            foreach (IndParamDef mParam in this.ParamsForDisplay)
            {
                // Stops as soon as the reserve count reaches 0, so a reserve of 0 assigns nothing.
                if (resColors == 0)
                    break;

                if (mParam.IsColor)
                {
                    if (ParamValues[mParam.ID].ColorValue.IsEmpty)
                    {
                        curColor = new MTColor((int)startfrom);
                        ParamValues[mParam.ID].ColorValue = curColor;
                        startfrom++;
                        resColors--;
                    }

                    // This check runs even when a color was just assigned above. In that case it
                    // uses up a second slot of the reserve count.
                    if (((MTColor)ParamValues[mParam.ID].ColorValue).IsSameForAll)
                    {
                        ParamValues[mParam.ID].ColorValue = curColor;
                        resColors--;
                    }
                }
            }
        }

        public void ResetDefaultColors()
        {
            this.Indicator.ResetDefaultColors();
        }

        public Rectangle LegendRect
        {
            get
            {
                return legendRect;
            }
            set
            {
                legendRect = value;
            }
        }
    }
}

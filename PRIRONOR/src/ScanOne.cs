/*
 * Runs one scan definition against one symbol's data. Start builds the paintbar and wires the
 * chart indicators it depends on as value sources, works out how much history those indicators
 * need, and either asks a streamer to backfill it or recalculates at once. Data changes are merged
 * into LastDataChangeType, and the owning ScanManager then calls UpdateScan, which picks
 * FullRecalc or PartialRecalc. Both paths end in ChartData_Updated, which runs the indicators and
 * the paintbar under the instance lock and raises ScanResultChanged. The result accessors return
 * false, 0, null or an empty color when the paintbar is missing or throws.
 */
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.Util;
using PRIRONOR.Charting;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using static PRIRONOR.Charting.ChartDataObject;
using static PRIRONOR.Charting.Ind_Paintbar;
using DynamicExpresso;
using System.Text;
using Newtonsoft.Json;
using System.Net.Mime;
using System.Windows.Forms.Design;

namespace PRIRONOR
{
    public class ScanOne : PRIRONOR.Shared.IScanOne
    {
        /// <summary>
        /// Assigning through the PBDef property also sets ScanID from the definition. InstanceID
        /// comes from a static counter that is incremented atomically, so concurrent constructions
        /// get distinct numbers; the counter starts at 1 and Increment returns the new value, so
        /// the first instance gets 2.
        /// </summary>
        public ScanOne(ScanManager scanManager, ChartPaintbarDefinition pbDef, string streamerID)
        {
            ScanManager = scanManager;
            PBDef = pbDef;
            L1StreamerID = streamerID;
            InstanceID = Interlocked.Increment(ref _nextInstanceID);
        }

        /// <summary>
        /// Builds the one-line description that ChartDataUpdatedLocked appends to its error log.
        /// The manager values use null-conditional access, so a scan without a manager still
        /// formats, with those fields left empty.
        /// </summary>
        public string GetLoggingDesc()
        {
            StringBuilder rr = new StringBuilder();
            rr.Append(string.Format("ScanID={0},  L1StreamerID={1}, InstanceID={2}, Symbopl={3} this.Started={4}, PortID={5}, ScanManager.IsStarted={6}",
                ScanID, L1StreamerID, InstanceID, StrSymbol, Started, ScanManager?.PortID, ScanManager?.IsStarted));
            return rr.ToString();
        }

        /// <summary>
        /// Unique per object within the process, assigned once in the constructor; the first
        /// instance gets 2.
        /// </summary>
        public readonly long InstanceID;
        public bool IsPassive { get; set; } = false;
        /// <summary>
        /// Backing field for NeedsCandles. SetupPaintbar copies it from the manager's definition.
        /// It decides whether Start asks the streamer for a backfill and whether FullRecalc builds
        /// a ChartDataObject.
        /// </summary>
        private bool _NeedsCandles;
        /// <summary>
        /// Pending change kind, merged by the LastDataChangeType setter and read and reset by
        /// UpdateScan.
        /// </summary>
        private PRIRONOR.StoredData.SymbolDataChangeType _lastDataChangeType;

        /// <summary>
        /// Optional override; when empty or whitespace, BackfillStreamerID falls back to
        /// L1StreamerID.
        /// </summary>
        private string _backfillStreamerID;

        /// <summary>
        /// Setting the definition keeps ScanID in step with it; a null definition leaves ScanID
        /// null.
        /// </summary>
        public ChartPaintbarDefinition PBDef
        {
            get
            {
                return _pbDef;
            }
            set
            {
                _pbDef = value;
                ScanID = _pbDef?.ID;
            }
        }

        /// <summary>
        /// Time the scan last became triggered, stamped in ChartDataUpdatedLocked; MinValue while
        /// untriggered and after Clear.
        /// </summary>
        public System.DateTime ScanResultSetTime = DateTime.MinValue;

        public void Start(PRIRONOR.StoredData.SymbolData symData, bool autoBackfill = true)
        {
            // These flags are reset so a restarted scan carries no readiness, backfill state or
            // errors over from an earlier run.
            HasErrors = false;
            Backfilled = false;
            DataIsReady = false;
            ChartNumDaysNeeded = 1;
            // Without symbol data the scan cannot run, but the manager's start progress is still
            // counted so its tally for this symbol completes. On a first Start, StrSymbol is still
            // null here because ScanSymData has not yet been assigned.
            if ((MTSymbol)symData == null)
            {
                ScanManager.IncrementStartProgressCount(StrSymbol);
                return;
            }
            ScanSymData = symData;
            // When a backfill for this symbol finishes, the scan is queued through this handler.
            // Stop unsubscribes with an equal delegate, which removes this subscription.
            ActiveBackfillManager.Current.BackfillActive += new ActiveBackfillManager.BackfillActiveHandler(ActiveBackfillManager_BackfillActive);
            // The timeframe comes from the symbol data's timeframe ID and falls back to the L1
            // streamer's timeframe. It can still be null if neither one resolves.
            ScanTF = PRIRONOR.Shared.MTUtil.GetTimeFrame(ScanSymData.TimeFrameID);
            if (ScanTF == null)
            {
                ScanTF = MTSettings.CurrentApp.StreamSys.GetStreamer(L1StreamerID, null, null, false)?.StreamerTimeframe;
            }
            try
            {
                // The paintbar is built under the instance lock, the same lock ChartData_Updated
                // takes, so a recalc on another thread does not run against a paintbar still being
                // set up.
                lock (this)
                {
                    PB = new PRIRONOR.Charting.Ind_Scan();
                    PB.ParamValues[1].StringValue = ScanID;
                    PB.Scan = this;
                    SetupPaintbar(PBDef);
                }
            }
            catch (Exception ex)
            {
                // Capture and Throw rethrow with the original stack trace kept. A ScriptException
                // from SetupPaintbar reaches the caller unchanged, and Start stops before Started
                // is set.
                ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(ex);
                capture.Throw();
            }
            // SetupPaintbar gives negative bar needs as day counts: -2 means 2 days, -1 means 10
            // days (1000 for historical scans), and any other negative -n means n days. For
            // example, negBarsNeeded of -5 sets needDays and ChartNumDaysNeeded to 5.
            int needDays = 0;
            int needMin = 0;
            switch (negBarsNeeded)
            {
                case -2:
                    needDays = 2;
                    ChartNumDaysNeeded = 2;
                    break;
                case -1:
                    if (ScanManager.IsHistorical) needDays = 1000;
                    else needDays = 10;
                    ChartNumDaysNeeded = 10;
                    break;
                default:
                    if (negBarsNeeded < 0)
                    {
                        needDays = -negBarsNeeded;
                        ChartNumDaysNeeded = -negBarsNeeded;
                    }
                    break;
            }
            // Historical scans convert the positive bar count to days through the manager,
            // replacing the day count above. Intraday scans turn the bars into minutes. They keep
            // an explicit day count only for values below -2; the -1 and -2 cases keep the 10 or 2
            // days already chosen.
            if (posBarsNeeded >= 0)
            {
                if (ScanManager.IsHistorical) needDays = ScanManager.GetDaysFromBars(posBarsNeeded);
                else
                {
                    if (negBarsNeeded < -2) needDays = -negBarsNeeded;
                    needMin = ScanManager.GetMinFromBars(posBarsNeeded);
                }
            }
            // A nonzero day count from the scan definition overrides everything computed above.
            if (DaysNeededFromPainbar != 0) needDays = DaysNeededFromPainbar;
            // With auto backfill and candles needed, Backfill asks the streamer for the history.
            // Readiness then arrives later as a BackfillDataChange handled by UpdateScan.
            // Otherwise Backfill only computes the day count, because DoBackfill is false, and the
            // scan recalculates here at once.
            if (autoBackfill && NeedsCandles)
            {
                ChartNumDaysNeeded = Backfill(needDays, needMin);
            }
            else
            {
                ChartNumDaysNeeded = Backfill(needDays, needMin, false);
                // This mirrors the BackfillDataChange branch of UpdateScan: full recalc,
                // Backfilled set and progress counted, all under the same lock as other recalcs.
                lock (this)
                {
                    DataIsReady = false;
                    FullRecalc();
                    Backfilled = true;
                    ScanManager.IncrementStartProgressCount(StrSymbol);
                }
            }
            // Started is set only once setup has succeeded; any exception above leaves it false.
            Started = true;
        }

        public void Stop(bool disposing = false)
        {
            // Started is cleared first. Once the scan has been backfilled, recalcs then see the
            // stopped state and return without work or errors.
            Started = false;
            DataIsReady = false;
            // A scan disposed before its backfill completed is counted here, so the manager's
            // progress tally still completes. A scan with no symbol data was already counted in
            // Start.
            if (disposing && !Backfilled && ScanSymData != null) ScanManager.IncrementStartProgressCount(StrSymbol);
            ActiveBackfillManager.Current.BackfillActive -= new ActiveBackfillManager.BackfillActiveHandler(ActiveBackfillManager_BackfillActive);
            if (PB != null)
            {
                // Waits up to two seconds for a running recalc to release the instance lock. If
                // the wait times out, the paintbar is disposed without the lock, and Exit is
                // skipped because the lock was never taken.
                bool TookLock = Monitor.TryEnter(this, 2000);
                try
                {
                    PB.ThePaintbar?.Dispose();
                    PB.ThePaintbar = null;
                    PB = null;
                }
                finally
                {
                    if (TookLock) Monitor.Exit(this);
                }
            }

            // The field is nulled before Kill and Dispose, so code reading ChartData from here on
            // sees null rather than an object being torn down.
            PRIRONOR.Charting.ChartDataObject cd = ChartData;
            ChartData = null;
            if (cd != null)
            {
                cd.Kill();
                cd.Dispose();
                cd = null;
            }
        }

        /// <summary>
        /// Resets the set time. If the paintbar has triggered, it stops the alert for every exposed
        /// alert index, then clears the scan result. Returns false when there is no paintbar or any
        /// step throws, and true otherwise.
        /// </summary>
        public bool Clear()
        {
            try
            {
                ScanResultSetTime = System.DateTime.MinValue;
                if (PB?.ThePaintbar == null) return false;
                if (PB.ThePaintbar.HasTriggeredAlert)
                {
                    for (int i = 0; i < PB.ThePaintbar.ExposedAlerts.Count; i++)
                    {
                        MTSettings.Alerts.AlertManager.PBAlertStop(PB.ThePaintbar.PaintbarInstanceID, i);
                    }
                }
                PB.ThePaintbar.ClearScanResult();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the paintbar's trigger flag and reports false when there is no paintbar or the
        /// read throws. Recalcs compare its value before and after a run to detect a flip.
        /// </summary>
        public bool IsTriggered
        {
            get
            {
                try
                {
                    if (PB?.ThePaintbar == null) return false;

                    return PB.ThePaintbar.IsScanTriggered;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// An index at or past NumScanResults returns false without calling the paintbar. Any
        /// exception, such as one from a negative index, also yields false.
        /// </summary>
        public bool GetScanResultIsTriggered(int resultNum)
        {
            try
            {
                if (PB?.ThePaintbar == null) return false;
                if (resultNum >= PB.ThePaintbar.NumScanResults) return false;
                return PB.ThePaintbar.GetScanResultIsTriggered(resultNum);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same guards as GetScanResultIsTriggered, with 0 as the neutral value.
        /// </summary>
        public double GetScanResultNum(int resultNum)
        {
            try
            {
                if (PB?.ThePaintbar == null) return 0;
                if (resultNum >= PB.ThePaintbar.NumScanResults) return 0;
                return PB.ThePaintbar.GetScanResultNum(resultNum);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Same guards as GetScanResultIsTriggered, with null as the neutral value.
        /// </summary>
        public string GetScanResultString(int resultNum)
        {
            try
            {
                if (PB?.ThePaintbar == null) return null;
                if (resultNum >= PB.ThePaintbar.NumScanResults) return null;
                return PB.ThePaintbar.GetScanResultString(resultNum);
            }
            catch
            {
                return null;
            }
        }

        public object GetScanResultDynamic(int resultNum)
        {
            try
            {
                if (PB?.ThePaintbar == null) return null;
                if (!IsTriggered) return null;
                if (!PB.ThePaintbar.GetScanResultIsTriggered(resultNum)) return null;
                if (resultNum >= PB.ThePaintbar.NumScanResults) return null;
                var resultStr = PB.ThePaintbar.GetScanResultString(resultNum);
                if (PB.ThePaintbar.GetScanResultNum(resultNum) == 0) return resultStr ?? "On";
                if (resultStr == null)
                {
                    return PB.ThePaintbar.GetScanResultNum(resultNum).ToDouble(MidpointRounding.ToEven, 10);
                }
                return resultStr + " (" + PB.ThePaintbar.GetScanResultNum(resultNum).ToString(MTSettings.PriceFormat) + ")";

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same cases as GetScanResultDynamic, but the result is always a string: a bare number is
        /// also formatted with MTSettings.PriceFormat.
        /// </summary>
        public string GetScanResultDisplay(int resultNum)
        {
            try
            {
                if (PB?.ThePaintbar == null) return null;
                if (!IsTriggered) return null;
                if (!PB.ThePaintbar.GetScanResultIsTriggered(resultNum)) return null;
                if (resultNum >= PB.ThePaintbar.NumScanResults) return null;
                var resultStr = PB.ThePaintbar.GetScanResultString(resultNum);
                if (PB.ThePaintbar.GetScanResultNum(resultNum) == 0) return resultStr ?? "On";
                if (resultStr == null)
                {
                    return PB.ThePaintbar.GetScanResultNum(resultNum).ToDouble(MidpointRounding.ToEven, 10).ToString(MTSettings.PriceFormat);
                }
                return resultStr + " (" + PB.ThePaintbar.GetScanResultNum(resultNum).ToString(MTSettings.PriceFormat) + ")";
            }
            catch
            {
                return null;
            }
        }

        public PRIRONOR.Shared.MTColor GetScanResultColor(int resultNum)
        {
            try
            {
                // Returns an empty color when there is no paintbar, when the paintbar returns no
                // value, or when it throws.
                return PB?.ThePaintbar?.GetScanResultColor(resultNum) ?? PRIRONOR.Shared.MTColor.Empty;
            }
            catch
            {
                return PRIRONOR.Shared.MTColor.Empty;
            }
        }

        /// <summary>
        /// Walks the results in index order and returns the first color that is not empty. For
        /// example, with result 0 uncolored and result 1 red, it returns red. Returns empty when
        /// there are no results or no paintbar.
        /// </summary>
        public PRIRONOR.Shared.MTColor GetFirstScanResultColor()
        {
            try
            {
                int NumResults = PB?.ThePaintbar?.NumScanResults ?? 0;
                if (NumResults == 0) return PRIRONOR.Shared.MTColor.Empty;
                for (int i = 0; i < NumResults; i++)
                {
                    PRIRONOR.Shared.MTColor color = GetScanResultColor(i);
                    if (!color.IsEmpty) return color;
                }
            }
            catch { }
            return PRIRONOR.Shared.MTColor.Empty;
        }

        public string PortID
        {
            get
            {
                return this.ScanManager?.PortID;
            }
        }

        public bool NeedsCandles
        {
            get
            {
                return _NeedsCandles;
            }

            set
            {
                _NeedsCandles = value;
            }
        }

        /// <summary>
        /// Resolves the compiled class for ScanID, instantiates it into PB.ThePaintbar and loads
        /// its parameters. It then collects the chart indicators the paintbar uses, registers the
        /// output each one exposes as a paintbar value source, and sets posBarsNeeded and
        /// negBarsNeeded. Any error message collected along the way ends as a thrown
        /// ScriptException.
        /// </summary>
        public void SetupPaintbar(ChartPaintbarDefinition PBDef)
        {
            string errMsg = null;
            // Indicators is rebuilt from scratch on each call, so a repeated setup does not add
            // duplicates.
            Indicators.Clear();
            PB.IndicatorExecutionError = null;
            try
            {
                Type pbType = null;
                PB.ChartColors = MTSettings.CurrentApp.GetChartColorSet("DEFAULT").Core;
                PB.PassedSym = ScanSymData;
                // A missing header gives "Scan not found". The class is looked up only when the
                // header has no errors or its compile-error text is blank; GetClassType may itself
                // fill errMsg.
                PaintbarFileHeader pbHeader = Indicator.AvailablePaintbars[ScanID];
                if (pbHeader == null) errMsg = "Scan not found";
                else if (!pbHeader.HasErrors || (string.IsNullOrWhiteSpace(pbHeader.CompileErrors)))
                {
                    pbType = Indicator.AvailablePaintbars.GetClassType(ScanID, out errMsg);
                    if (pbType != null)
                    {
                        // The notification and API settings come from the PBDef parameter, which
                        // hides the property of the same name.
                        PB.ThePaintbar = Activator.CreateInstance(pbType) as PaintbarBase;
                        PB.ThePaintbar.ScanStarted = PBDef.ScanStartedJSON;
                        PB.ThePaintbar.ScanNotifyJSON = PBDef.ScanNotifyJSON;
                        PB.ThePaintbar.ShouldSendToAPI = PBDef.ShouldSendToAPI;
                        PB.ThePaintbar.ScanID = PBDef.APIScanID;
                    }
                }
                if (string.IsNullOrWhiteSpace(errMsg))
                {
                    // Parameter values are taken in this order: the manager's ScanParamValues,
                    // then stored defaults for ScanID, then defaults built from the paintbar's own
                    // parameter definitions.
                    if (this.ScanManager.ScanParamValues != null) PB.ParamValues = this.ScanManager.ScanParamValues;
                    else
                    {
                        if (MTSettings.IndicatorDefaults.ContainsKey(ScanID))
                        {
                            ListParVal lpv = MTSettings.IndicatorDefaults[ScanID];
                            PB.RestoreParamsFromXML(lpv, false);
                        }
                        else PB.ParamValues.Update(new IndParamValueCollection(PB.ThePaintbar.ParamDefinitions));
                    }
                    // NeedsCandles and the day count below come from the manager's definition, not
                    // from the PBDef parameter. The day count is read even when errMsg is set; the
                    // error still ends in a throw further down.
                    NeedsCandles = ScanManager.PBDef.NeedsCandles;
                }
                DaysNeededFromPainbar = this.ScanManager.PBDef.NumDaysNeeded;
            }
            catch (ScriptException sex)
            {
                // Script errors propagate with their original stack trace.
                ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(sex);
                capture.Throw();
            }
            catch (Exception ex)
            {
                // Other exceptions return silently while Started is false, which is the case
                // during Start, and skip the indicator wiring below. Once started, they are logged
                // and turned into an error message that is thrown as a ScriptException.
                if (!Started) return;
                Util.MTErrorObj err = new Util.MTErrorObj(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.High, Util.MTErrorObj.Actions.Log, null, null, ex);
                Util.MTError.AddError(err);
                errMsg = "Exception compiling/instantiating scancode for " + ScanID;
            }

            List<ChartIndicator> pbIndicators = null;
            // The indicators are requested in real-time mode only for intraday scans.
            if (string.IsNullOrEmpty(errMsg)) pbIndicators = ChartWindow.GetPaintbarIndicators(PB.ThePaintbar, out errMsg, !this.ScanManager.IsHistorical, StrSymbol);
            // A message of the form "12::Missing ;" is split: the part before "::" becomes the
            // line passed to ScriptException and the rest the message.
            if (!string.IsNullOrWhiteSpace(errMsg))
            {
                string line = null;
                if (errMsg.Contains(@"::"))
                {
                    line = errMsg.SubstringBefore(@"::");
                    errMsg = errMsg.SubstringAfter(@"::");
                }
                throw new ScriptException(errMsg, line, ScanID, StrSymbol);
            }
            // Value sources and bar counts start fresh, so the loop below fully determines them.
            PB?.ThePaintbar?.ClearValueSources();
            posBarsNeeded = 0;
            negBarsNeeded = 0;
            if (pbIndicators != null)
            {
                foreach (ChartIndicator ci in pbIndicators)
                {
                    // Each indicator is detached from any chart: no axes, a candlestick-line chart
                    // type, the manager's candle size and a default color set.
                    Indicators.Add(ci);
                    ci.IsCreatedByPaintbar = true;
                    ci.ConnectToChart(null, null, null, 0, true);
                    ci.Indicator.ChartType = PRIRONOR.Shared.MTChartType.CandlestickLine;
                    ci.Indicator.XAxis = null;
                    ci.Indicator.YAxis = null;
                    ci.Indicator.CandleSize = this.ScanManager.CandleSize;
                    ci.Indicator.ChartColors = new ChartColorsBase();
                    // bufIdx is the position of the indicator's chosen output name in its header's
                    // ValueNames; an unknown name falls back to output 0.
                    IndFileHeader mtinfo = Indicator.GetMTFileInfoHeader(ci.Indicator.GetType());
                    var iNames = mtinfo.ValueNames;
                    int bufIdx = iNames.IndexOf(ci.ValueName);
                    if (bufIdx == -1) bufIdx = 0;
                    // Outputs are normally wired through the indicator's series. ClearLines output
                    // 2, WeissWaveVolume, AwesomeOscillator and indicators without series skip
                    // this, and the else branch registers the indicator itself with bufIdx
                    // instead.
                    if (!(ci.Indicator.ID == "ClearLines" && bufIdx == 2) && ci.Indicator.ID != "WeissWaveVolume" && ci.Indicator.ID != "AwesomeOscillator"
                        && ci.SeriesList != null && ci.SeriesList.Count > 0)
                    {

                        var slist = ci.SeriesList;
                        var vser = mtinfo.ValueSeries;
                        // Without a ValueSeries map, outputs are counted across the series: each
                        // line or bar series is one output, each HighLow two, and other types are
                        // skipped. For example, with [FastLine, HighLow, Line] and bufIdx 2,
                        // FastLine is output 0 and HighLow covers 1 and 2, so HighLow is
                        // registered with sub-index 2 - 1 = 1.
                        if (vser == null || vser.Count == 0)
                        {
                            int ii = 0;
                            for (int s = 0; s < slist.Count; s++)
                            {
                                if (slist[s] is FastLine || slist[s] is Line || slist[s] is Bar)
                                {
                                    if (ii == bufIdx)
                                    {
                                        PB.ThePaintbar.AddValueSource(slist[s], 0);
                                        break;
                                    }
                                    else ii++;
                                }
                                else if (slist[s] is HighLow)
                                {
                                    if (ii == bufIdx || ii + 1 == bufIdx)
                                    {
                                        PB.ThePaintbar.AddValueSource(slist[s], bufIdx - ii);
                                        break;
                                    }
                                    else ii += 2;
                                }
                            }
                        }
                        else
                        {
                            // With a ValueSeries map, entry bufIdx names the series index. If that
                            // index is past the end of the series list, the indicator itself is
                            // registered with bufIdx. For example, with map [0, 2], bufIdx 1 and
                            // two series, series 2 does not exist, so the indicator is used.
                            int ii = 0;
                            foreach (int serIdx in vser)
                            {
                                if (ii == bufIdx)
                                {
                                    if (serIdx > slist.Count - 1) PB.ThePaintbar.AddValueSource(ci.Indicator, bufIdx);
                                    else PB.ThePaintbar.AddValueSource(slist[serIdx], 0);
                                }
                                ii++;
                            }
                        }
                        // For TTMSqueeze output 1, the indicator itself is registered with index 0
                        // in addition to the series source registered above.
                        if (ci.Indicator is Ind_TTMSqueeze && bufIdx == 1)
                        {
                            PB.ThePaintbar.AddValueSource(ci.Indicator, 0);
                        }
                        else if (ci.Indicator.ID == "ClearLines" && bufIdx == 2)
                        {
                            PB.ThePaintbar.AddValueSource(ci.Indicator, 0);
                        }
                    }
                    else
                    {
                        PB.ThePaintbar.AddValueSource(ci.Indicator, bufIdx);
                    }
                    // Once -1 is reached it sticks for later indicators. Other negative values
                    // replace one another, so the last one wins. posBarsNeeded keeps the maximum
                    // and is never lowered by a negative value. For example, indicators returning
                    // 50, -2, 20 give -2 and 50, while -1 followed by -5 stays -1.
                    int indBars = ci.Indicator.BarsNeededForAccurateValue();
                    if (indBars == -1 || negBarsNeeded == -1)
                    {
                        negBarsNeeded = -1;
                    }
                    else if (indBars == -2)
                    {
                        negBarsNeeded = -2;
                    }
                    else if (indBars < 0)
                    {
                        negBarsNeeded = indBars;
                    }
                    posBarsNeeded = Math.Max(indBars, posBarsNeeded);
                }
            }
        }

        private void ActiveBackfillManager_BackfillActive(object sender, BackfillActiveEventArgs e)
        {
            // The comparison is between two bools: whether this scan is historical and whether the
            // event's subtype is HistoricalDailyPlus. Events whose kind differs from this scan's
            // mode are ignored. When a backfill ends (Started false) for this alias, a
            // BackfillDataChange is recorded and the scan is queued; UpdateScan then does the full
            // recalc.
            StreamerSymbolSubType subtype = this.ScanManager.IsHistorical ? StreamerSymbolSubType.HistoricalDailyPlus : StreamerSymbolSubType.IntradayPlus;
            if (subtype == StreamerSymbolSubType.HistoricalDailyPlus != (e.SubType == StreamerSymbolSubType.HistoricalDailyPlus)) return;
            if (!e.Started && e.Alias == this.StrSymbol)
            {
                LastDataChangeType = PRIRONOR.StoredData.SymbolDataChangeType.BackfillDataChange;
                ScanManager.AddScan(this);
            }
        }

        /// <summary>
        /// A null payload is ignored. AlertDef is null when PB is null; the edit, clear and delete
        /// actions check PB and Started before using it. Edit runs on the UI thread and changes
        /// anything only when the edited text differs. Clear disables the alert, and Delete also
        /// removes its text. All three re-initialise alerts and parameters and stop the triggered
        /// alert. OpenCHART works even on a stopped scan.
        /// </summary>
        public void ScanAlertNotifyEvent_UserAction(AlertTriggerPayloadPB payload, PRIRONOR.TaskbarNotifier.AlertButtonEnum buttonAction)
        {
            if (payload == null) return;
            var AlertDef = PB?.ParamValues[100400 + payload.PaintbarAlertIndex];
            switch (buttonAction)
            {
                case AlertButtonEnum.Edit:
                    if (!Started || PB == null) return;
                    ScanManager?.UIParent?.UIPost(delegate (object state)
                    {
                        // PB is read with null checks here because the posted delegate runs later,
                        // possibly after the scan has stopped.
                        string edStr = MTSettings.CurrentApp.EditPaintbarAlert(true, AlertDef.StringValue, PB?.ThePaintbar?.ExposedAlerts[payload.PaintbarAlertIndex], this.ScanManager.UIParent as System.Windows.Forms.IWin32Window);
                        if (AlertDef.StringValue != edStr)
                        {
                            AlertDef.StringValue = edStr;
                            PB.InitAlerts();
                            PB.InitParams();
                            MTSettings.Alerts.AlertManager.PBAlertStop(payload.PaintbarInstanceID, payload.PaintbarAlertIndex, true, true);
                        }
                    }, null);
                    break;
                case AlertButtonEnum.Clear:
                    if (!Started || PB == null) return;
                    AlertDef.BooleanValue = false;
                    PB.InitAlerts();
                    PB.InitParams();
                    MTSettings.Alerts.AlertManager.PBAlertStop(payload.PaintbarInstanceID, payload.PaintbarAlertIndex, false, true);
                    break;
                case AlertButtonEnum.Delete:
                    if (!Started || PB == null) return;
                    AlertDef.BooleanValue = false;
                    AlertDef.StringValue = null;
                    PB.InitAlerts();
                    PB.InitParams();
                    MTSettings.Alerts.AlertManager.PBAlertStop(payload.PaintbarInstanceID, payload.PaintbarAlertIndex, true, true);
                    break;
                case AlertButtonEnum.OpenCHART:
                    if (this.ScanManager.IsHistorical) MTSettings.MainAction(MTShortcuts.Action.Global_HistChart, new MTSymbol(StrSymbol));
                    else MTSettings.MainAction(MTShortcuts.Action.Global_IntradayChart, new MTSymbol(StrSymbol));
                    break;
            }
        }

        /// <summary>
        /// The setter merges changes so a pending change is kept when a later one is ranked lower.
        /// An update replaces only None or Quote. Hist daily or intraday replaces None, Update or
        /// Quote. Every other value, including Backfill, Quote and None, simply overwrites. For
        /// example, a pending Backfill followed by an Update stays Backfill, while a pending Update
        /// followed by a Quote becomes Quote.
        /// </summary>
        public PRIRONOR.StoredData.SymbolDataChangeType LastDataChangeType
        {
            get
            {
                return _lastDataChangeType;
            }

            set
            {
                switch (value)
                {
                    case PRIRONOR.StoredData.SymbolDataChangeType.UpdateDataChange:
                        switch (_lastDataChangeType)
                        {
                            case PRIRONOR.StoredData.SymbolDataChangeType.None:
                            case PRIRONOR.StoredData.SymbolDataChangeType.QuoteDataChange:
                                _lastDataChangeType = value;
                                break;
                        }
                        break;
                    case PRIRONOR.StoredData.SymbolDataChangeType.HistDailyDataChange:
                    case PRIRONOR.StoredData.SymbolDataChangeType.HistIntraDataChange:
                        switch (_lastDataChangeType)
                        {
                            case PRIRONOR.StoredData.SymbolDataChangeType.None:
                            case PRIRONOR.StoredData.SymbolDataChangeType.UpdateDataChange:
                            case PRIRONOR.StoredData.SymbolDataChangeType.QuoteDataChange:
                                _lastDataChangeType = value;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        _lastDataChangeType = value;
                        break;
                }

            }
        }

        /// <summary>
        /// Runs the recalc the pending change calls for. The change is read and reset before the
        /// lock is taken, so changes arriving during the recalc are kept for the next call.
        /// wasTriggered is used only in the log line.
        /// </summary>
        public void UpdateScan()
        {
            WriteLog(this, $"UpdateScan START ChangeType={LastDataChangeType}");
            bool wasTriggered = false;
            PRIRONOR.StoredData.SymbolDataChangeType ct = LastDataChangeType;
            LastDataChangeType = PRIRONOR.StoredData.SymbolDataChangeType.None;
            lock (this)
            {
                switch (ct)
                {
                    case PRIRONOR.StoredData.SymbolDataChangeType.HistDailyDataChange:
                    case PRIRONOR.StoredData.SymbolDataChangeType.HistIntraDataChange:
                        DataIsReady = false;
                        // Historical data changes force a full recalc, but only once the initial
                        // backfill is done.
                        if (Backfilled) wasTriggered = FullRecalc();
                        break;
                    case PRIRONOR.StoredData.SymbolDataChangeType.BackfillDataChange:
                        Backfilled = true;
                        DataIsReady = false;
                        wasTriggered = FullRecalc();
                        ScanManager.IncrementStartProgressCount(StrSymbol);
                        break;
                    case PRIRONOR.StoredData.SymbolDataChangeType.UpdateDataChange:
                    default:
                        // Updates are ignored until a backfill and a completed full recalc have
                        // made the data ready.
                        if (Backfilled && DataIsReady)
                        {
                            // For intraday scans, a quote timestamp past the stored milestone
                            // computes a new milestone. The recalc is full only if an earlier
                            // milestone existed. For example, the first update with a milestone of
                            // 0 only sets the milestone and runs a partial recalc; a later quote
                            // past it runs a full recalc.
                            if (!this.ScanManager.IsHistorical && NextFullRecalcTimeStamp < PB.PassedSym.TimeStamp.Ticks)
                            {
                                PRIRONOR.Shared.TimeFrame TF = PRIRONOR.Shared.MTUtil.GetTimeFrame(PB.PassedSym.TimeFrameID);
                                if (TF == null)
                                {
                                    TF = MTSettings.CurrentApp.StreamSys.GetStreamer(L1StreamerID, null, null, false)?.StreamerTimeframe;
                                }
                                long OldNextFullRecalcTimeStamp = NextFullRecalcTimeStamp;
                                NextFullRecalcTimeStamp = PRIRONOR.Charting.ChartDataObject.RecalcNextFullRecalcTimeStamp(TF);
                                if (MTLogging.Level(10) && (OldNextFullRecalcTimeStamp != 0)) Trace.WriteLine("SCAN - for Scan=" + this.ScanID + " RECALCSymbol " + PB.PassedSym.Symbol + " when quote added was outside the milestone, old was: " + new DateTime(OldNextFullRecalcTimeStamp).ToString("u") + " new milestone is: " + new DateTime(NextFullRecalcTimeStamp).ToString("u"), "SCAN");
                                if (OldNextFullRecalcTimeStamp != 0) wasTriggered = FullRecalc();
                                else wasTriggered = PartialRecalc();
                            }
                            else wasTriggered = PartialRecalc();
                        }
                        break;
                }
            }
            WriteLog(this, $"UpdateScan END: {wasTriggered}");
        }

        public event EventHandler ScanResultChanged;

        protected virtual void OnScanResultChanged()
        {
            ScanResultChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the number of days the chart should load. With DoBackfill false it only
        /// computes, and no streamer is needed. With DoBackfill true but no streamer found, nothing
        /// is requested and the input day count is returned unchanged.
        /// </summary>
        public int Backfill(int numDaysNeeded, int numMinNeeded, bool DoBackfill = true)
        {
            PRIRONOR.Streamer.Streamer s = null;
            if (DoBackfill) s = MTSettings.CurrentApp.StreamSys.GetStreamer(this.BackfillStreamerID, null, null, false);
            if (s != null || !DoBackfill)
            {
                if (DoBackfill)
                {
                    s.Start(false);
                    if (MTLogging.Level(10)) Debug.WriteLine($"Scan autobackfill start for Symbol={StrSymbol}  Source={this.BackfillStreamerID}, numDaysNeeded={numDaysNeeded}, numMinNeeded={numMinNeeded}", "~INF~");
                }
                if (this.ScanManager.IsHistorical)
                {
                    if (DoBackfill)
                    {
                        this.ScanSymData.SetLastHistBackfillDataDate = false;
                        if (numDaysNeeded != 0)
                        {
                            // Trading days are widened to calendar days as ceil(n × 7 / 5 + 3).
                            // For example, 10 days gives 17 days back from today's synced UTC
                            // date, and 1 day gives 5. Zero days requests a backfill with no start
                            // date. Historical scans return the input count unchanged.
                            int daysFactored = Convert.ToInt32(Math.Ceiling((double)numDaysNeeded * 7.0 / 5.0 + 3)); //5 days a week
                            s.Backfill(StrSymbol, StreamerSymbolSubType.HistoricalDailyPlus, MTUtil.UtcNowSynced.Date.AddDays(-daysFactored));
                        }
                        else s.Backfill(StrSymbol, StreamerSymbolSubType.HistoricalDailyPlus);
                    }
                    return numDaysNeeded;
                }
                // Intraday scans work out one session start for the day requirement and one for
                // the minute requirement; MaxValue marks a requirement not asked for. The earlier
                // start is the backfill point. If the minutes need more days than asked for, the
                // returned count grows: for example, 2 days requested with minutes needing 3 days
                // returns 3.
                this.ScanTF = PRIRONOR.Shared.MTUtil.GetTimeFrame(ScanSymData.TimeFrameID);
                if (ScanTF == null)
                {
                    ScanTF = s?.StreamerTimeframe;
                }
                if (ScanTF != null)
                {
                    DateTime EarliestDay = DateTime.MaxValue;
                    DateTime DaysNeededReference = DateTime.MaxValue;
                    DateTime MinutesNeededReference = DateTime.MaxValue;
                    if (numDaysNeeded > 0) DaysNeededReference = ScanTF.GetCurrentDayStartSession(MTSettings.UtcNowSynced, numDaysNeeded);
                    if (numMinNeeded > 0)
                    {
                        int NumberOfDaysToBackfill = PRIRONOR.RScriptBase.streamerBase.GetNumberOfDaysToBackfill(ScanTF, MTSettings.UtcNowSynced, 1.0, numMinNeeded);
                        MinutesNeededReference = ScanTF.GetCurrentDayStartSession(MTSettings.UtcNowSynced, NumberOfDaysToBackfill);
                        if (NumberOfDaysToBackfill > numDaysNeeded) numDaysNeeded = NumberOfDaysToBackfill;
                    }
                    EarliestDay = new DateTime(Math.Min(DaysNeededReference.Ticks, MinutesNeededReference.Ticks));
                    // The compute-only call made from Start's immediate path returns here, without
                    // touching the streamer.
                    if (!DoBackfill) return numDaysNeeded;
                    var backFillStart = ScanSymData.GetOldestDataGap(ScanTF, EarliestDay);
                    // MaxValue means no data gap back to EarliestDay, so no backfill is requested.
                    // A scan not yet backfilled then queues its own BackfillDataChange, because no
                    // backfill-finished event will arrive. Otherwise the request starts at the
                    // oldest gap.
                    if (backFillStart == DateTime.MaxValue)
                    {
                        if (!Backfilled)
                        {
                            LastDataChangeType = PRIRONOR.StoredData.SymbolDataChangeType.BackfillDataChange;
                            this.ScanManager.AddScan(this);
                        }
                    }
                    else s.Backfill(StrSymbol, StreamerSymbolSubType.IntradayPlus, backFillStart);
                }
            }
            return numDaysNeeded;
        }

        public string L1StreamerID { get; set; }
        public string BackfillStreamerID
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_backfillStreamerID))
                {
                    return L1StreamerID;
                }
                else return _backfillStreamerID;
            }
            set
            {
                _backfillStreamerID = value;
            }
        }

        /// <summary>
        /// Returns the error recorded on the paintbar wrapper by a failed indicator or paintbar
        /// run, or null when no paintbar exists.
        /// </summary>
        public System.Exception ScanErrorException
        {
            get
            {
                if (PB == null) return null;
                if (PB.ThePaintbar == null) return null;
                return PB.IndicatorExecutionError;
            }
        }

        /// <summary>
        /// Set by Start's immediate path or by the BackfillDataChange branch of UpdateScan. It
        /// gates full recalcs on historical changes and the quiet return of a stopped scan.
        /// </summary>
        public bool Backfilled { get; private set; }
        public long LastFullRecalcTimeStamp { get; set; }
        /// <summary>
        /// Ticks of the next intraday milestone after which UpdateScan does a full recalc; 0 means
        /// none has been computed yet.
        /// </summary>
        public long NextFullRecalcTimeStamp
        {
            get
            {
                return _NoChartDataNextFullRecalcTimeStamp;
            }
            set
            {
                _NoChartDataNextFullRecalcTimeStamp = value;
            }
        }

        public string StrSymbol
        {
            get
            {
                return ScanSymData?.Symbol;
            }
        }

        /// <summary>
        /// MinValue while there is no chart data or symbol.
        /// </summary>
        public System.DateTime QuoteTimeStamp { get { return ChartData?.Symbol?.TimeStamp ?? DateTime.MinValue; } }

        /// <summary>
        /// Replaces the chart data object and reruns the indicators and the paintbar over all
        /// history. Returns true when a recalc ran or a stored indicator error short-circuited it.
        /// Returns false with no paintbar, or when an error is suppressed because the scan is
        /// stopping.
        /// </summary>
        public bool FullRecalc()
        {
            if (PB == null) return false;

            if (PB.ThePaintbar != null) PB.ThePaintbar.ScanNeedsCandles = NeedsCandles;
            // A recorded execution error short-circuits every later recalc: the result is cleared
            // and the run counts as done.
            if (PB.IndicatorExecutionError != null)
            {
                PB.ThePaintbar?.ClearScanResult();
                return true;
            }
            bool wasTriggered = IsTriggered;
            // The old object is unsubscribed before Kill and Dispose, so its events no longer
            // reach this scan.
            if (ChartData != null) ChartData.Updated -= new UpdateEvent(ChartData_Updated);
            PRIRONOR.Charting.ChartDataObject oldCd = ChartData;
            ChartData = null;
            if (oldCd != null)
            {
                oldCd.Kill();
                oldCd.Dispose();
            }
            // Chart data is built only when candles or indicators are needed. Otherwise intraday
            // scans move their milestone here, and the paintbar runs against FakeChartCandles.
            if (NeedsCandles || Indicators.Count > 0)
            {
                ChartData = new ChartDataObject("SCAN", ScanSymData, true);
                ChartData.ParentThreadHandling = true;
            }
            else
            {
                if (!this.ScanManager.IsHistorical)
                {
                    var TF = PRIRONOR.Shared.MTUtil.GetTimeFrame(ScanSymData.TimeFrameID);
                    if (TF == null)
                    {
                        TF = MTSettings.CurrentApp.StreamSys.GetStreamer(L1StreamerID, null, null, false)?.StreamerTimeframe;
                    }
                    var OldNextFullRecalcTimeStamp = NextFullRecalcTimeStamp;
                    NextFullRecalcTimeStamp = ChartDataObject.RecalcNextFullRecalcTimeStamp(TF);
                    if (MTLogging.Level(10)) Trace.WriteLine("SCAN - for RECALCSymbol Scan=" + this.ScanID + " " + this.ScanSymData.Symbol + " full recalc with no ChartData - milestones old was: " + new DateTime(OldNextFullRecalcTimeStamp) + " new milestone is: " + new DateTime(NextFullRecalcTimeStamp), "SCAN");
                }
                ChartData = null;
            }

            try
            {
                if (PB != null && PB.ThePaintbar != null) PB.ThePaintbar.ClearScanResult();
                LastScanResult = new DateTime(0);
                if (ChartData != null)
                {
                    ChartData.NeedsBidAsk = false;
                    ChartData.TimeframeID = ScanTF.ID;
                    ChartData.Intraday = !this.ScanManager.IsHistorical;
                    ChartData.HeikenAshi = this.ScanManager.IsHA;
                    ChartData.HistCandleSize = this.ScanManager.ChartFreq.Copy();
                    int multiplier = 1;
                    // Historical scans load 3000 days times a multiplier based on the candle size:
                    // monthly uses the candle value, weekly value × 7, quarterly × 31, half-year ×
                    // 93 and yearly × 365; other types use 1. For example, 2-week candles give
                    // 3000 × 14 = 42000 days. Intraday scans load ChartNumDaysNeeded capped at 61,
                    // so 90 becomes 61.
                    if (this.ScanManager.IsHistorical)
                    {
                        switch (ChartData.HistCandleSize.FreqType)
                        {
                            case MTChartFreqType.Monthly:
                                multiplier = Convert.ToInt32(ChartData.HistCandleSize.Value);
                                break;
                            case MTChartFreqType.Weekly:
                                multiplier = Convert.ToInt32(ChartData.HistCandleSize.Value * 7);
                                break;
                            case MTChartFreqType.Quarterly:
                                multiplier = Convert.ToInt32(ChartData.HistCandleSize.Value * 31);
                                break;
                            case MTChartFreqType.HalfYear:
                                multiplier = Convert.ToInt32(ChartData.HistCandleSize.Value * 93);
                                break;
                            case MTChartFreqType.Yearly:
                                multiplier = Convert.ToInt32(ChartData.HistCandleSize.Value * 365);
                                break;
                        }
                    }
                    ChartData.NumDays = this.ScanManager.IsHistorical ? 3000 * multiplier : System.Math.Min(ChartNumDaysNeeded, 61);
                    ChartData.ChartType = this.ScanManager.ChartType;
                    ChartData.CandleSize = this.ScanManager.CandleSize;
                    ChartData.ShowExtendedHours = this.ScanManager.ShowExtendedHours;
                    if (ChartData.ShowExtendedHours == ChartExtendedHoursDisplay.Unspecified) ChartData.ShowExtendedHours = MTSettings.CHART_ShowExtendedHours;
                    // The handler is subscribed before FullRecalc(true), so the updates that call
                    // raises reach ChartData_Updated.
                    ChartData.Updated += new UpdateEvent(ChartData_Updated);
                    ChartData.FullRecalc(true);
                }
                else ChartData_Updated(true, false);
                return true;
            }
            catch (ScriptException ex)
            {
                // Errors are dropped, returning false, when the manager has stopped or a
                // backfilled scan has stopped. Otherwise HasErrors is set and the exception is
                // rethrown with its stack intact.
                if (!this.ScanManager.IsStarted || !Started && Backfilled) return false;
                HasErrors = true;
                ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(ex);
                capture.Throw();
                return false;
            }
            catch (Exception ex)
            {
                bool disp = (!this.ScanManager.IsStarted || !(Started) && Backfilled);
                Util.MTError.AddError(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.Low, Util.MTErrorObj.Actions.Log, $"Scan Full Recalc error  {(disp ? "SCAN STOPPED - error should not matter" : "")}", exception: ex);
                if (disp) return false;

                HasErrors = true;
                ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(ex);
                capture.Throw();
                return false;
            }
        }

        /// <summary>
        /// Returns false when candles are needed but no chart data exists yet. Otherwise it extends
        /// the existing calculation: UpdateRecalc on the chart data, or a direct non-full run when
        /// there is none. Error handling matches FullRecalc.
        /// </summary>
        public bool PartialRecalc()
        {
            if (ChartData == null && NeedsCandles) return false;
            PB.ThePaintbar.ScanNeedsCandles = NeedsCandles;
            if (PB.IndicatorExecutionError != null)
            {
                PB.ThePaintbar.ClearScanResult();
                return true;
            }
            try
            {
                if (ChartData != null)
                {
                    ChartData.UpdateRecalc();
                }
                else ChartData_Updated(false, false);
                return true;
            }
            catch (ScriptException ex)
            {
                if (!this.ScanManager.IsStarted || !Started && Backfilled) return false;
                HasErrors = true;
                ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(ex);
                capture.Throw();
                return false;
            }
            catch (Exception ex)
            {
                bool disp = (!this.ScanManager.IsStarted || !(Started) && Backfilled);
                Util.MTError.AddError(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.Low, Util.MTErrorObj.Actions.Log, "ScanOne.PartialRecalc: Redo Data error: PB.Recalculate ScanID=" + ScanID + " Symbol=" + StrSymbol+ " " + (disp ? "SCAN STOPPED - error should not matter" : ""), exception: ex);
                if (disp) return false;
                HasErrors = true;
                WriteLog(this, "ScanOne.PartialRecalc: Redo Data error");
                ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(ex);
                capture.Throw();
                return false;
            }
        }

        // Raised by the scan's own recalcs and by the manager's chart threads
        // (ChartRecalcThreadMain) alike: the paintbar runs for one of them at a time.
        private void ChartData_Updated(bool FullRecalc, bool FromDataObject)
        {
            lock (this) ChartDataUpdatedLocked(FullRecalc, FromDataObject);
        }

        /// <summary>
        /// Runs with the instance lock held. A stopped scan returns at once. The trigger state is
        /// recorded first so a flip can be detected at the end.
        /// </summary>
        private void ChartDataUpdatedLocked(bool FullRecalc, bool FromDataObject)
        {
            //Note: ChartData Raises an updated event with 4 possibilities: FullRecalc=true/false  FromDataObject=true/false
            bool disp = (!this.ScanManager.IsStarted || !(Started) && Backfilled);
            if (disp) return;
            bool thisTrigger = IsTriggered;
            List<ChartCandle> idxchartCandles;
            try
            {
                if (ChartData != null)
                {
                    // Each indicator is recalculated under its own lock. On a full run it first
                    // receives the chart's offsets, quotes, frequencies and symbol. The
                    // candle-size argument is 1 for historical data and CandleSize / TenThousand
                    // for intraday data.
                    foreach (ChartIndicator ci in Indicators)
                    {
                        lock (ci.Indicator)
                        {
                            ci.IsForScan = true;
                            ci.Indicator.IsForScan = true;
                            ci.ScanChartData = ChartData;
                            if (FullRecalc)
                            {
                                ci.Indicator.PassedOffsets = ChartData.Offsets;
                                ci.Indicator.PassedHistQuotes = new PRIRONOR.Charting.Indicator.PassedHistQuotesClass(ChartData.HistQuotes, false);
                                ci.Indicator.PassedHistChartFreq = ChartData.HistCandleSize;
                                ci.Indicator.PassedIntraChartFreq = ChartData.CandleSize;
                                ci.Indicator.PassedSym = ScanSymData;
                            }
                            try
                            {
                                ci.Recalculate("0", 0, ChartData.ChartCandles, ChartData.Historical ? 1 : ChartData.CandleSize / MTUtil.TenThousand, ci.SeriesList, FullRecalc);
                            }
                            catch (Exception inde)
                            {
                                // A failing indicator is logged. Unless the scan is stopping, the
                                // error is stored on the wrapper so later recalcs short-circuit,
                                // and it is thrown as a ScriptException.
                                disp = (!this.ScanManager.IsStarted || !(Started) && Backfilled);
                                var err = new Util.MTErrorObj(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.Low, Util.MTErrorObj.Actions.Log, exception: inde, mess: $"ScanOne.PartialRecalc - ind.Recalculate ScanID=" + ScanID + " Symbol=" + StrSymbol + " ind=" + ci.Indicator.ID + " " + (disp ? "SCAN STOPPED - error should not matter" : ""));
                                Util.MTError.AddError(err);
                                if (disp) return;
                                if (PB != null) PB.IndicatorExecutionError = inde;
                                throw new PRIRONOR.Charting.ScriptException(inde, null, ScanID, StrSymbol);
                            }
                        }
                    }

                    // On a full run, the wrapper and the inner paintbar both receive the same
                    // chart data the indicators got.
                    if (FullRecalc)
                    {
                        PB.PassedOffsets = ChartData.Offsets;
                        PB.ThePaintbar.PassedOffsets = ChartData.Offsets;
                        PB.PassedHistQuotes = new Indicator.PassedHistQuotesClass(ChartData.HistQuotes, false);
                        PB.PassedHistChartFreq = ChartData.HistCandleSize;
                        PB.PassedIntraChartFreq = ChartData.CandleSize;
                        PB.ThePaintbar.PassedHistQuotes = new Indicator.PassedHistQuotesClass(ChartData.HistQuotes, false);
                        PB.ThePaintbar.PassedHistChartFreq = ChartData.HistCandleSize;
                        PB.ThePaintbar.PassedIntraChartFreq = ChartData.CandleSize;
                        PB.ThePaintbar.ScanNeedsCandles = NeedsCandles;
                    }
                }
                // A partial run clears the previous result before the paintbar runs again; for a
                // full run, FullRecalc has already cleared it.
                if ((!FullRecalc))
                {
                    PB?.ThePaintbar?.ClearScanResult();
                }
                // Without chart data, the single placeholder candle stands in for history.
                idxchartCandles = ChartData == null ? FakeChartCandles : ChartData.ChartCandles;
                PB.JustDidFullRecalc = FullRecalc;
                if (idxchartCandles == null)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, $"CANDLES is NULL in SCANONE for {StrSymbol} Chartdata null? = {ChartData == null} {FakeChartCandles == null}");
                    return;
                }
                if (DummySeriesList == null)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, "DummySeriesList is NULL for " + StrSymbol + " in SCANONE");
                    return;
                }
                PB?.Recalculate(idxchartCandles, ChartData == null || ChartData.Historical ? 1 : ChartData.CandleSize / MTUtil.TenThousand, DummySeriesList, FullRecalc);
                if (ChartData != null) PB.ThePaintbar.JustDidFullRecalcDT = ChartData.JustDidFullRecalcDT;
                if (IsTriggered) LastScanResult = MTSettings.UtcNowSynced;
            }
            catch (ScriptException sex)
            {
                if (!this.ScanManager.IsStarted || !Started && Backfilled) return;
                HasErrors = true;
                ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(sex);
                capture.Throw();
            }
            catch (Exception ex)
            {
                string c = null;
                if (PB != null && PB.ThePaintbar != null)
                {
                    string id = PB.ThePaintbar.ID;
                    lock (MTUtil.CompiledScripts)
                    {
                        if (MTUtil.CompiledScripts.TryGetValue(id, out c))
                        {
                            try
                            {
                                string es = ex.StackTrace;
                                es = es.SubstringBefore("\r\n");
                                var i = es.LastIndexOf(" ");
                                es = es.Substring(i + 1, es.Length - i - 1);
                                int line;
                                if (int.TryParse(es, out line))
                                {
                                    c = c.ReplaceAll("\n", "");
                                    var sc = c.Split('\r');
                                    StringBuilder sb = new StringBuilder();
                                    for (int e = Math.Max(line - 10, 0); e < Math.Min(sc.Length, line + 10); e++)
                                    {
                                        if (e + 1 == line) sb.Append(">>>");
                                        sb.Append((e + 1).ToString()).Append(": ").Append(sc[e]).Append("\r\n");
                                    }
                                    es = sb.ToString();
                                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, "Code: \r\n" + sb.ToString(), exception: ex);
                                }
                                streamerBase.LogPage(c, id + ".cs", "ERRORSCRIPT");
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
                disp = (!this.ScanManager.IsStarted || !(Started) && Backfilled);
                Util.MTError.AddError(Util.MTErrorObj.ErrorTypes.Error, Util.MTErrorObj.Severities.Low, Util.MTErrorObj.Actions.Log, null, null, ex, $"ScanOne.PartialRecalc: Redo Data error: PB.Recalculate FullRecalc={FullRecalc} {(PB == null ? "PB is NULL" : "")} {(disp ? "SCAN STOPPED - error should not matter" : "")}, LoggingDesc={GetLoggingDesc()}");
                if (disp) return;

                // A failure in a full run is stored on the wrapper and thrown as a
                // ScriptException, so later recalcs short-circuit. A failure in a partial run sets
                // HasErrors and rethrows the original exception.
                if (FullRecalc)
                {
                    if (PB != null) PB.IndicatorExecutionError = ex;
                    throw new ScriptException(ex, null, ScanID, StrSymbol);
                }
                else
                {
                    HasErrors = true;
                    WriteLog(this, "ScanOne.PartialRecalc: Redo Data error");
                    ExceptionDispatchInfo capture = ExceptionDispatchInfo.Capture(ex);
                    capture.Throw();
                }
            }

            // Only a completed full run sets DataIsReady, which UpdateScan requires before it runs
            // any partial recalc.
            if (FullRecalc)
            {
                if (IsTriggered) LastScanResult = MTSettings.UtcNowSynced;
                DataIsReady = true;
            }

            // A flip of the trigger state stamps the time it became triggered or resets it to
            // MinValue. The event fires on a flip and on every run that leaves the scan
            // triggered, whose result values may have changed.
            if (thisTrigger != IsTriggered)
            {
                if (IsTriggered) ScanResultSetTime = MTSettings.UtcNowSynced;
                else ScanResultSetTime = System.DateTime.MinValue;
                OnScanResultChanged();
            }
            else if (IsTriggered) OnScanResultChanged();
        }

        /// <summary>
        /// Writes a trace line only at logging level 20 in developer mode. It includes the scan's
        /// state and first result, and the Caller attributes fill in the calling member, file and
        /// position. The scan may be null; the state fields then print empty.
        /// </summary>
        public static void WriteLog(ScanOne scan, string value,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = null,
            [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = null,
            [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
        {
            if (Util.MTLogging.Level(20)&& MTSettings.IsDeveloper)
                Trace.WriteLine($"Symbol={scan?.StrSymbol} BF={scan?.Backfilled} DataIsReady={scan?.DataIsReady} Scan.IsTriggered={scan?.IsTriggered} ScanResult={scan?.GetScanResultNum(0)} ScanResultStr={scan?.GetScanResultString(0)}: {value}\r\n\t\t{sourceFilePath} {memberName} {sourceLineNumber}", "SCAN");
        }

        private ChartPaintbarDefinition _pbDef;
        /// <summary>
        /// Days the intraday chart loads, set by Start from Backfill; FullRecalc caps it at 61.
        /// </summary>
        private int ChartNumDaysNeeded = 1;
        public int InQueCount = 0;

        public System.DateTime ScanUpdateQueAddTime = DateTime.MinValue;

        private PRIRONOR.StoredData.SymbolData ScanSymData;
        private ScanManager ScanManager = null;
        private bool Started = false;
        /// <summary>
        /// Set when a recalc fails on a running scan; cleared by Start.
        /// </summary>
        private bool HasErrors = false;
        /// <summary>
        /// True only after a completed full run. Partial recalcs wait for it, and a historical data
        /// change clears it.
        /// </summary>
        private bool DataIsReady = false;
        private PRIRONOR.Shared.TimeFrame ScanTF = null;
        /// <summary>
        /// Time of the latest triggered run, reset to tick 0 by FullRecalc.
        /// </summary>
        private DateTime LastScanResult = new DateTime(0);

        /// <summary>
        /// 0 means no day requirement; -1, -2 or -n mean 10, 2 or n days, as Start interprets them.
        /// </summary>
        private int negBarsNeeded = 0;
        /// <summary>
        /// Largest non-negative bar count any indicator reported; converted to days or minutes in
        /// Start.
        /// </summary>
        private int posBarsNeeded = 0;
        /// <summary>
        /// Day count from the manager's definition; when nonzero it overrides the bar-derived days
        /// in Start.
        /// </summary>
        private int DaysNeededFromPainbar = 0;
        internal ChartDataObject ChartData = null;
        /// <summary>
        /// A single default candle that the paintbar runs over when no chart data exists.
        /// </summary>
        private List<ChartCandle> FakeChartCandles = new List<ChartCandle>() { new ChartCandle() };
        private string ScanID = null;
        private List<ChartIndicator> Indicators = new List<ChartIndicator>();
        /// <summary>
        /// Empty series list passed to the paintbar on every recalc; ChartDataUpdatedLocked returns
        /// without running if it is null.
        /// </summary>
        private List<Series> DummySeriesList = new List<Series>();
        public PRIRONOR.Charting.Ind_Scan PB;
        /// <summary>
        /// Backing field for NextFullRecalcTimeStamp; 0 until the first milestone is computed.
        /// </summary>
        private long _NoChartDataNextFullRecalcTimeStamp = 0;

        /// <summary>
        /// Shared across instances and advanced only through Interlocked.Increment.
        /// </summary>
        private static long _nextInstanceID = 1;
    }
}

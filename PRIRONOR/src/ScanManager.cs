using C1.Win.C1FlexGrid;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskDialog;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Runtime;

namespace PRIRONOR
{
    public partial class ScanManager
    {
        // MTUtil.ScanManager is singleton for the entire heavy quote grid, and manages a singleton ScanOne for each SCAN resultType.  
        // We need to adapt this to be able to handle multiple Scans per grid. 
        // since there are much fewer ScanOne objects needed (currently, a lot of redundant DataSources) a synchronized collection is created for each ScanOne.  
        // Each ScanOne synchromized collection is added to within each QuoteRowManager during ScanInit.
        // we can probably leave the ability to handle multiple displayTypes per QuoteGrid, but it could no longer be passed into start since it could vary per
        // epoc (BU all a PB on but one Chart?)

        //Eventually we need a "ScanRunManager" object for each ScanPaintBar, running each Scan benchmarking state, and ability to "Save" or "Cancel" changes.
        private const double CONCURRENT_SCANS = 4.5;
        private const double CONCURRENT_SCANS_MAX_CPU = 6d;
        public string ScanStartedString = null;
        public string ScanNotifyString = null;
        public bool NeedToSendToAPI = false;
        public static int MAX_CHART_THREADS = 20;
        public static int MIN_CHART_PER_THREAD = 5;
        const int SCAN_DELAY = 30; //we delay between small batches, otherwise turning on/off autoscroll gets long delay.
        private BaseQuoteGridUC QuoteGrid;
        private IUIThreading _uiParent = null;
        IndParamValueCollection _scanParamValues = null;
        TDictionary<string, Thread> _chartThreadDict = new TDictionary<string, Thread>();
        private object _chartThreadLock = new object();
        private long _chartThreadBatchVersion = 0;

        /// <summary>
        /// When a new batchVersion (based on _chartThreadBatchVersion) is issued, we load this with all the jobs, and when the chart thread is ready, 
        /// it will dequeue one entire job at a time instead of "next one". The set of "next ones" are different for each thread and have no overlap, 
        /// while job is a list which we enforce as a singleton during _chartThreadGetJob so any other thread trying to request a job in the same batchVersion
        /// will receive a - NoJobs - response and stop.
        /// </summary>
        BufferQueue<List<QuoteRowManager>> pendingChartThreadJobs = new BufferQueue<List<QuoteRowManager>>(10);
        /// <summary>
        /// Only movement of 1 chart alone is not enough to pick up a change.  We NEED a list of the threads running to know WHEN they are done.  Can't rely on a dictionary 
        /// self-removing when a thread finishes.
        /// </summary>
        TList<Thread> chartThreadList = null;
        internal TDictionary<string, bool> scanSymbolsPhaseOne = new TDictionary<string, bool>();
        DateTime _startCalledDT = DateTime.MinValue;
        DateTime _stopCalledDT = DateTime.MinValue;
        private Thread mainThread = null;
        int _scanTaskStarted = 0;
        public long ScansPerSec = 0;
        public long NumScansProcessed = 0;
        private long lastNumScansProcessed = 0;
        private long lastStatusLogTimeTicks = 0;
        private long scanCount = 0;
        private long interval = 0;
        public ChartFrequency ChartFreq { get; set; } = new ChartFrequency(1);
        private decimal bpp = 0;
        public MTChartType ChartType = MTChartType.Candle;
        public long CandleSize = TimeSpan.TicksPerMinute;
        public ChartExtendedHoursDisplay ShowExtendedHours = ChartExtendedHoursDisplay.Display;

        private int _startProgressCount = 0;

        public bool StartFinished = false;

        private MTDelayedAction DelayedActionUpdateQRMs = new MTDelayedAction(100, "ScanManager - UpdateQRMs");

        private bool _autoBackfill = false;
        public ScanManager(BaseQuoteGridUC _quoteGrid)
        {
            QuoteGrid = _quoteGrid;
        }

        private void UpdateChartThreads(List<QuoteRowManager> qrmList)
        {

            // take an array of qrms and put it in a queue for the chart threads to grab and process: we have all that information in the qrms.  
            int threadNeeded = 0;
            int chartsPerThreadNeeded = 1;
            // With a null or empty list, threadNeeded stays 0 and chartsPerThreadNeeded stays 1.
            // The ToList below still needs a non-null list.
            if (qrmList != null && qrmList.Count > 0)
            {
                // With five rows or fewer, each row becomes its own job because
                // chartsPerThreadNeeded stays 1. Three rows therefore make three jobs and up to
                // three threads.
                if (qrmList.Count <= ScanManager.MIN_CHART_PER_THREAD) threadNeeded = qrmList.Count;
                else
                {
                    // Above five rows, spread the rows over at most MAX_CHART_THREADS threads of
                    // at least MIN_CHART_PER_THREAD rows each. For example, 300 rows gives
                    // ceil(300/5)=60, capped to 20 threads.
                    threadNeeded = Math.Min(MAX_CHART_THREADS, (int)Math.Ceiling((double)qrmList.Count / ScanManager.MIN_CHART_PER_THREAD));  //    300/10   30max count
                    // Also cap the thread count at ProcessorCount + 3. On 8 logical processors
                    // that is 11, so 300 rows become ceil(300/11)=28 rows per job, which makes 11
                    // jobs.
                    threadNeeded = Math.Min(threadNeeded, Environment.ProcessorCount + 3); // 10 logical processors + 3
                    chartsPerThreadNeeded = (int)Math.Ceiling((double)qrmList.Count / threadNeeded);
                }
            }

            //Create a batch of jobs for available threads.
            int newThreadsNeeded = 0;
            // The seed is the current tick count reduced modulo int.MaxValue so that it fits the
            // Int32 constructor.
            var rnd = new Random(System.Convert.ToInt32(DateTime.Now.Ticks % int.MaxValue)); //Random(Int32)vs Random(Int64) (much slower)
            lock (_chartThreadLock)
            {
                // Jobs left over from the previous batch are dropped so that no thread takes a row
                // list that is out of date.
                pendingChartThreadJobs.Clear(); //clear the old batchVersion, the current scan is a new batch
                // Jobs are built from a copy because rows are removed as they are picked. The
                // caller's list is left untouched.
                List<QuoteRowManager> cloneList = qrmList.ToList(); //clone since we are going to remove items from the list.
                while (cloneList.Count > 0)
                {
                    // The last job takes whatever remains. For example, 300 rows at 28 per job
                    // gives ten jobs of 28 and one of 20.
                    int grabSize = Math.Min(chartsPerThreadNeeded, cloneList.Count); //could be smaller than chartsPerThreadNeeded if cloneList.Count is not a multiple of chartsPerThreadNeeded
                    var qrmJob = new List<QuoteRowManager>();
                    for (int i = 0; i < grabSize; i++)
                    {
                        // This picks an index in [0, Count-1) scaled by 1000. With Count=1 the
                        // range is Next(0,0), which returns 0. With larger counts the last element
                        // is picked only when it is the only one left.
                        int pos = rnd.Next(0, (cloneList.Count - 1) * 1000) / 1000; //Random grab. vs. closest(0).
                        qrmJob.Add(cloneList[pos]);
                        cloneList.RemoveAt(pos);
                    }
                    pendingChartThreadJobs.Enqueue(qrmJob);
                }
                // This counts only the threads still missing for the new jobs. Running threads
                // pick up the new batch through the version change and are reused.
                newThreadsNeeded = Math.Max(0, pendingChartThreadJobs.Count - _chartThreadDict.Count);
                // Bumping the version inside the lock makes running threads leave their inner
                // loop. Their next _chartThreadGetJobOrStop call sees the new version and takes a
                // job from the queue filled above.
                _chartThreadBatchVersion++;
            }

            // Threads are started outside the lock. Each new thread's first job request takes
            // _chartThreadLock itself.
            for (int i = 0; i < newThreadsNeeded; i++)
            {
                _chartThreadStart();
            }
            if (MTLogging.Level(10)) Trace.WriteLine($"SCAN MANAGER UPDATE CHART THREADS scan={ScanID}, displayType={DisplayType} ThreadName={Thread.CurrentThread.Name} newThreadsNeeded={newThreadsNeeded}, pendingChartThreadJobs.Count={pendingChartThreadJobs.Count}, _chartThreadDict.Count={_chartThreadDict.Count}, STACK:\r\n{MiscUtil.GetStackTrace(3)}", "SCAN");
        }

        private void _chartThreadStart()
        {
            // A fresh Guid is the dictionary key and the thread argument. The thread removes
            // itself by this key when it exits.
            string threadID = Guid.NewGuid().ToString();
            Thread th = new Thread(_scanChartThreadMain);
            _chartThreadDict.Add(threadID, th);
            th.Start(threadID);
        }
        private void _chartThreadStop(string threadID)
        {
            _chartThreadDict.Remove(threadID);
        }

        /// <summary>
        /// Ends the chart threads: the pending jobs are dropped and the batch version moves on, so
        /// each running thread leaves its loop, finds no job for the new version and exits.
        /// </summary>
        private void StopChartThreads()
        {
            lock (_chartThreadLock)
            {
                pendingChartThreadJobs.Clear();
                _chartThreadBatchVersion++;
            }
        }

        /// <summary>
        /// This hands out one whole job list per call, under the lock. A version mismatch returns
        /// ExpiredBatchVersion so the caller re-reads the version. An empty queue returns NoJobs
        /// and unregisters the thread before returning.
        /// </summary>
        private List<QuoteRowManager> _chartThreadGetJobOrStop(string threadID, long batchVersion, out GetJobResponseCode responseCode)
        {
            responseCode = GetJobResponseCode.OK;

            if (string.IsNullOrWhiteSpace(threadID))
            {
                responseCode = GetJobResponseCode.MissingThreadID;
                return null;
            }
            lock (_chartThreadLock)
            {
                // The caller read the version before the call. If UpdateChartThreads ran in
                // between, this request belongs to a dead batch and must retry.
                if (batchVersion != _chartThreadBatchVersion)
                {
                    responseCode = GetJobResponseCode.ExpiredBatchVersion;
                    return null;
                }

                List<QuoteRowManager> ret = pendingChartThreadJobs.DequeueOne();
                if (ret == null)
                {
                    responseCode = GetJobResponseCode.NoJobs;
                    // The thread is removed while the lock is still held. That way
                    // UpdateChartThreads counts it as gone before it exits and starts a
                    // replacement if more jobs arrive.
                    _chartThreadStop(threadID);
                }
                return ret;
            }
        }
        /// <summary>
        /// Chart worker loop. The outer loop fetches a job for the current batch version. The inner
        /// loop recalculates that job's charts until the version changes, the scan stops, or the
        /// app shuts down.
        /// </summary>
        private void _scanChartThreadMain(object threadParam)
        {
            string threadID = null;
            try
            {
                // Any argument that is not a string id exits at once. Because that return is in
                // the first try, the finally below never runs for it.
                if (threadParam is string)
                    threadID = (string)threadParam;
                else
                    return;

                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = "ScanThread ID=" + threadID + " : Win=" + QuoteGrid?.MTParent?.SafeText;
            }
            catch (Exception) { }

            try
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"SCAN MANAGER CHART THREAD START scan={ScanID}, displayType={DisplayType} ThreadName={Thread.CurrentThread.Name}", "SCAN");
                List<QuoteRowManager> gridSymbolsScanning = null;
                bool scanStopped = false;
                long batchVersion = 0;

                // This handler stays subscribed after the thread exits, so every started thread
                // adds one handler to ScanStopped.
                ScanStopped += (sender, e) => { scanStopped = true; };

                //we are in the FACTORY/Ring loop. Need an outer loop to look for new batches of jobs to run, then we have the inner loop.
                while (!scanStopped && DisplayType != MTScanDisplayType.None && !MTSettings.CurrentApp.InShutdown)
                {
                    // The version is read before the job request. A job is only kept while this
                    // snapshot still matches _chartThreadBatchVersion.
                    batchVersion = _chartThreadBatchVersion;
                    GetJobResponseCode responseCode;
                    gridSymbolsScanning = _chartThreadGetJobOrStop(threadID, batchVersion, out responseCode);
                    switch (responseCode)
                    {
                        case GetJobResponseCode.OK:
                            //we have a list of jobs, let's run them until those jobs are done.
                            break;
                        case GetJobResponseCode.NoJobs:
                            return; //exit thread, so we can dynamically spin up/stop threads for efficiencies.
                        case GetJobResponseCode.ExpiredBatchVersion:
                            continue; //refresh to main loop
                        case GetJobResponseCode.MissingThreadID:
                            return; //exit thread
                        default:
                            return;
                    }
                    // The same job is recalculated repeatedly, with SCAN_DELAY between passes,
                    // until a new batch or a stop ends it.
                    while (batchVersion == _chartThreadBatchVersion && !scanStopped && DisplayType != MTScanDisplayType.None && !MTSettings.CurrentApp.InShutdown)
                    {
                        //take this list and update each qrm's chartdata list 

                        int scanIndex = 0; //where we are in processing this batch as try/catch group.
                        ChartDataObject chart = null;
                        try
                        {
                            // While paused, the thread polls every 150 ms and never starts a pass.
                            if (IsPaused)
                            {
                                Thread.Sleep(150);
                                continue;
                            }
                            for (scanIndex = 0; scanIndex < gridSymbolsScanning.Count; scanIndex++)
                            {
                                // A pause mid-pass abandons the rest of this pass. The next pass
                                // restarts from index 0.
                                if (IsPaused)
                                {
                                    break;
                                    //we are in the middle of a batch, we don't "start" again when we restart - it means these scans need reset.
                                    //this is a corner case, the pausible portion of the charting engine happens when it is not precalcuated.
                                }
                                ScanOne scanOne = gridSymbolsScanning[scanIndex].Scan;
                                chart = scanOne?.ChartData;
                                chart?.ChartRecalcThreadMain();
                            }
                            Thread.Sleep(SCAN_DELAY);
                        }
                        catch (ScriptException sx)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, "The Scan encountered an error", sx.Message, sx, $"ScanManager - SCAN THREAD - EXCEPTION 1: scan={ScanID}, port={PortID}, scanIndex={scanIndex}, Chart={(chart == null ? "NULL" : "NOT Null")}");
                            // A script error stops the whole scan, not only this thread, and
                            // leaves the inner loop. The outer loop then exits because DisplayType
                            // is None.
                            Stop(true);
                            break;
                        }
                        catch (Exception ex)
                        {
                            MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                            // Display is added only while the grid still exists, so a disposed
                            // grid gets a log entry and no message.
                            if (QuoteGrid != null && !QuoteGrid.IsDisposed) errActions |= MTErrorObj.Actions.ShowToUser; //don't show message during shutdown
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errActions, null, null, ex, $"ScanManager - SCAN THREAD - EXCEPTION 2: scan={ScanID}, port={PortID}, scanIndex={scanIndex}, Chart={(chart == null ? "NULL" : "NOT Null")}");
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, "The Scan encountered an error", ex.Message, ex, $"ScanManager - SCAN THREAD - EXCEPTION 2: scan={ScanID}, port={PortID}, scanIndex={scanIndex}, Chart={(chart == null ? "NULL" : "NOT Null")}");
                            Stop(true);
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                if (!MTSettings.CurrentApp.InShutdown) errActions |= MTErrorObj.Actions.ShowToUser; //don't show message during shutdown
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errActions, null, null, ex, $"ScanManager - CHART SCAN THREAD - EXCEPTION 3: scan={ScanID}, port={PortID}");
                MTError.AddError(err);
            }
            finally
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"SCAN MANAGER CHART THREAD EXIT scan={ScanID}, port={PortID}, displayType={DisplayType} ThreadName={Thread.CurrentThread.Name}", "CHARTSCAN");
                // This runs on every exit path after a valid id is parsed. Removing an id that was
                // already removed under the lock is harmless.
                _chartThreadStop(threadID);
            }
        }
        /// <summary>
        /// Re-registers any SCANRESULT column that is in the current view but missing from
        /// AllColumns, so that later lookups by ID find it.
        /// </summary>
        public static void ScanAddExistingColumns(BaseQuoteGridUC quoteGrid)
        {
            // first, add any columns back to the ALLCOLUMNS collection - if for some reason they ended up in the view but not in ALLCOLUMNS, add them
            var gridCols = quoteGrid.CurrentView.Columns;
            foreach (var col in gridCols)
            {
                if (col.ID.StartsWith("SCANRESULT") && quoteGrid.AllColumns[col.ID] == null) quoteGrid.AllColumns.AddScanColumn(col.ID);
            }

        }
        public void ScanUpdateColumns(int numScans = 0, int numResults = 0)
        {
            ScanUpdateColumns(QuoteGrid, PBDef?.ScanResultColumnName, DisplayType, numScans, numResults);
        }
        /// <summary>
        /// Removes grid and AllColumns entries whose scan or result index is out of range, adds
        /// result and date columns for every scan in range, renames them, and saves the view. With
        /// numScans=0 every SCANRESULT column is removed.
        /// </summary>
        public static void ScanUpdateColumns(BaseQuoteGridUC quoteGrid, string[] ResultColumnNames, MTScanDisplayType displayType, int numScans = 0, int numResults = 0)
        {
            // The loop iterates over a copy because removing grid columns can change the view's
            // column collection.
            var gridCols = new List<ColParams>(quoteGrid.CurrentView.Columns);
            foreach (var col in gridCols)
            {
                // The column is removed when either index is too high. For example, with
                // numResults=2 the column for result 2 of scan 0 goes.
                if (MTColumns.GetScanNum(col.ID) >= numScans || MTColumns.GetScanResultNum(col.ID) >= numResults)
                {
                    if (quoteGrid.Grid.Cols.Contains(col.ID)) quoteGrid.Grid.Cols.Remove(col.ID);
                }
            }

            var scanColIDList = quoteGrid.AllColumns.GetColIDList(X => X.StartsWith("SCANRESULT"));
            foreach (string colID in scanColIDList)
            {
                if (MTColumns.GetScanNum(colID) >= numScans || MTColumns.GetScanResultNum(colID) >= numResults) quoteGrid.AllColumns.Remove(colID);
            }

            for (int j = 0; j < numScans; j++)
            {
                for (int i = 0; i < numResults; i++)
                {
                    quoteGrid.AllColumns.AddScanColumn(MTColumns.idScanResult(j, i));

                }
                quoteGrid.AllColumns.AddScanColumn(MTColumns.idScanResultDate(j));
            }

            //take this chance to set each scanResult column's colName based on custom names
            if (displayType != MTScanDisplayType.None)
            {
                // Filter mode with a single scan and single result only renames the columns, and
                // CheckScanColumns skips inserting them.
                bool renameOnly = displayType == MTScanDisplayType.Filter && numScans == 1 && numResults == 1; // we are already into CheckSCanColumns and are calling at a lower level, so tell that routine to stop after renameing
                // Only scan 0 is checked, from the highest result down, so that each insert can
                // position itself relative to the neighbour at result+1.
                for (int j = numResults - 1; j >= 0; j--)
                {
                    CheckScanColumns(quoteGrid, ResultColumnNames, 0, j, renameOnly);
                }
            }
            quoteGrid.SaveView();
        }

        /// <summary>
        /// Initializes the ScanManager. Clears the scanQue, displays the Scan columns, creates a scan list for every symbol in the grid, and starts the scan Thread.
        /// </summary>
        /// <param name="scanID"></param>
        /// <param name="displayType"></param>
        /// <returns></returns>
        public bool Start(string scanID, MTScanDisplayType displayType = MTScanDisplayType.Display, bool autoBackfill = true)
        {

            _startCalledDT = DateTime.UtcNow;

            // None would mean "stopped" to IsStarted, so it is turned into Display before use.
            if (displayType == MTScanDisplayType.None) displayType = MTScanDisplayType.Display; //this feature was added in 5.7, Display was existing behavior, and other called Start() so we set a default type. 

            if (MTLogging.Level(10))
            {
                long winid = 0;
                string winText = null;
                try
                {
                    winid = QuoteGrid?.MTParent?.WinID ?? 0;
                    winText = QuoteGrid?.MTParent?.SafeText;
                }
                catch (Exception) { }
                Trace.WriteLine($"SCAN MANAGER START called!!  PortID={PortID}, ScanID={ScanID}, displayType from {DisplayType} to {displayType}, ThreadName={Thread.CurrentThread.Name}  FOR: WinID={winid} : {winText}", "SCAN");
            }

            if (string.IsNullOrWhiteSpace(scanID)) return false;
            _autoBackfill = autoBackfill;
            CandleSize = _getCandleSize();
            ScanID = scanID;
            PaintbarFileHeader pbHeader = Indicator.AvailablePaintbars[ScanID];
            if (pbHeader == null || pbHeader.HasErrors || (!pbHeader.HasScanResult && !pbHeader.HasAlerts)) return false;
            // A paintbar with alerts only and no scan results is always shown as Display, never as
            // Filter.
            if (!pbHeader.HasScanResult) displayType = MTScanDisplayType.Display;

            // Clearing the queue resets each queued ScanOne's InQueCount to 0, so AddScan can
            // enqueue them again for this run.
            ClearScanQueue();
            // Setting DisplayType makes IsStarted true. The loops and threads below test it to
            // detect a Stop.
            DisplayType = displayType;
            QuoteGrid.Redraw(new SymbolDataEventArgs(SymbolDataChangeType.ChartEpoc));
            IsPaused = false;
            PBDef = App.GetPaintbarDefinition(ScanID);
            int numResultCols = PBDef.NumScanResults;
            PBDef.SetStoppedStarted();

            ScanStartedString = PBDef.ScanStartedJSON;
            ScanNotifyString = PBDef.ScanNotifyJSON;
            NeedToSendToAPI = PBDef.ShouldSendToAPI;

            ScanOne.WriteLog(null, $"SCAN MANAGER START  PortID={PortID}, ScanID={ScanID}, displayType={displayType}");

            // add the columns
            ScanUpdateColumns(1, numResultCols);


            // These handlers are removed again in Stop. Calling Start twice without a Stop in
            // between adds them twice.
            QuoteGrid.NonPortSymbolsChanged += QuoteGrid_NonPortSymbolsChanged;
            if (QuoteGrid.UsePortfolios)
            {
                QuoteGrid.MTParent.SymbolChanged += QuoteGrid_PortfolioChanged;
                _lastSubPortfolio = this.QuoteGrid.Portfolio;
                if (_lastSubPortfolio != null) _lastSubPortfolio.ItemsChanged += QuoteGrid_PortfolioItemsChanged;
            }
            // Only one main scan thread runs per manager. The flag is reset when _scanThreadMain
            // leaves its loop normally, so a later Start can launch a new one.
            if (Interlocked.Exchange(ref _scanTaskStarted, 1) == 0)
            {
                mainThread = new Thread(_scanThreadMain);
                mainThread.Start();
                // The priority is set after Start, so the thread may run briefly at Normal
                // priority.
                mainThread.Priority = ThreadPriority.BelowNormal;
            }
            Task.Factory.StartNew(() =>
            {
                // A fixed 100 ms delay gives PopulateRows time to create the row managers before
                // they are listed below.
                Thread.Sleep(100); //this works out to be needed for the UpdateGrid to process all symbols via UpdateGridSymbols() which happens in PopulateRows(). the UpdateGrid had TWO
                                   //substituteSymbols() requests, which need to happen after we initialize the quoteRowManagers.
                                   //this works out, but I don't like to put these delays in place.  We don't have a great way to synchronize things like this.  We can 
                                   //'t use events easily since theNonPortItemsChanged might have already been fired by the time we set this event up.  Do we need to set the FIRST
                                   //one up at QuoteGrid startup?
                                   //Our optimal design is to start the scan BEFORE populaterows, and populate rows will get the starting scan progress.
                                   ///  The only issue is that scan starts in QuoteGrid not QuoteRowManager.
                                   //When I use the Progress<PRIRONOR.ScanProgressReport> it is still delayed when the QuoteRowmanager didnt get initialized yet.


                if (QuoteGrid.IsDisposed || QuoteGrid.IsClosed) return;

               
                // In Filter mode the grid stays in BeginUpdate during initialization. The
                // EndUpdate further down must pair with it.
                bool _batchUpdating = false;
                if (DisplayType == MTScanDisplayType.Filter)
                {
                    _batchUpdating = true;
                    QuoteGrid.Grid.BeginUpdate();
                }

                List<QuoteRowManager> allQRMs = QuoteGrid.GetAllQRMList();
                if (allQRMs == null)
                    return; //we checked above that the grid is open, but between then and now, the grid closed, so return
                scanSymbolsPhaseOne.Clear();
                StartProgressCount = 0;
                StartProgressTotal = allQRMs.Count;
                int repeatCount = 0;
                foreach (var qrm in allQRMs)
                {
                    // Symbols listed more than once are counted, so the progress total counts each
                    // symbol once.
                    if (!scanSymbolsPhaseOne.AddIfNotExists(qrm.mtSymbol.Symbol, true)) repeatCount++;
                }
                //this can go negative... because the FIRST person to populate a grid will apply its progress and remove it, but the grid that should also be
                //affected may not be open yet.  We need a singleton to keep track of an un-represented total
                //so as Grids are opened they can include that total when they StartScan and then when other grids really open, they can use that singleton
                //number as well.
                StartProgressTotal -= repeatCount; //doesn't really work, but no harm is anticip
                if (repeatCount > 0) Trace.WriteLine($"SCAN MANAGER START  PortID={PortID}, ScanID={ScanID} REMOVED {repeatCount} dups", "SCAN");
                StartFinished = false;

                OnScanStarted(); //note that we delegate this call from within the new _popRowsThread, so this may get called after CopyWatchlistThreadMain() has finished.

                foreach (var qrm in allQRMs)
                {
                    // A Stop during initialization ends the task here. The qrms already visited
                    // keep their cleared scan.
                    if (!IsStarted)
                    {
                        if (_batchUpdating) QuoteGrid.UISend(a => QuoteGrid.Grid.EndUpdate(), null, MTErrorObj.Actions.None);
                        return; // user aborted the Start early
                    }
                    qrm.Scan?.Clear();
                    //we need to "clear" the scans even if we aren't IsStarted, since we won't have a handler to do it when we reset in the future!
                }

                if (DisplayType == MTScanDisplayType.Filter)
                {
                    //if we are in SCANFILTER then lets add it to be populated (this is like scrolling the grid)
                    //we just popped these rows on and need to update for the scan, so redraw them right away
                    QuoteGrid.PopulateRowsSync();
                }
                if (_batchUpdating)
                {
                    //in screener2 we don't always call UpdateGridSymbols (because the default grid not updated?)  So if we beginupdate, we MUST ALSO EndUpdate
                    QuoteGrid.UISend(a => QuoteGrid.Grid.EndUpdate(), null, MTErrorObj.Actions.None);
                }


                // if were not in some type of scan (like update port 1 time), we still need to redraw, but NOT when grid populates, because
                // the grid will redraw when symbolChanged, an event triggered by PopulateRows...variant of ForceRefresh that might trigger extra items.
                if (DisplayType != MTScanDisplayType.Filter)//one way to prevent double redraw.
                    QuoteGrid.Redraw(new SymbolDataEventArgs(SymbolDataChangeType.ChartEpoc));

                // Any error caught below forces Stop(true) after the catch. Otherwise the worker
                // threads would keep running on a failed scan.
                bool isScriptException = false; //otherwise when we throw the exception, the new thread is eternal.  It hangs the app on do close...
                QuoteRowManager[] qrmList = null;
                try
                {
                    bool needsCandles = PBDef.NeedsCandles;

                    //BUT - maybe we don't need candles unless we have an Indiator.    So something like Paintbar(OnAlert = yes) [Watchlists only] is really just set that way, being declared.  Let's execute and see if we have any indicators						   
                    if (!needsCandles)
                    {
                        string sourceCodeContents = null;
                        Type paintbarType = Indicator.AvailablePaintbars.GetClassType(ScanID, out sourceCodeContents);
                        if (paintbarType != null)
                        {
                            var pb = Activator.CreateInstance(paintbarType) as PaintbarBase;
                            var paintbarIndicatorList = ChartWindow.GetPaintbarIndicators(pb, out sourceCodeContents, !IsHistorical);
                            needsCandles = (paintbarIndicatorList?.Count > 0);
                        }
                    }

                    //start batching the qrms
                    if (needsCandles) UpdateChartThreads(allQRMs);
                    BufferQueue<QuoteRowManager> initJobs = new BufferQueue<QuoteRowManager>(allQRMs.Count);
                    initJobs.Enqueue(allQRMs.ToArray());

                    long nextCheckDT = 0;
                    int cnt = 10;
                    while(initJobs.Count > 0)
                    {
                        // CPU usage is sampled at most once every 2 seconds.
                        long cnow = DateTime.UtcNow.Ticks;
                        if(nextCheckDT < cnow)
                        {
                            cnow = DateTime.UtcNow.AddSeconds(2).Ticks;
                            nextCheckDT = cnow;
                            CPUUsage.CallCPU();
                        }
                        if(MTSettings.CurrentApp.InShutdown)
                        {
                            // At shutdown the pending initialization jobs are dropped and the task
                            // ends without calling Stop.
                            if (IsStarted) // don't clear if we were aborted
                                initJobs.Clear();
                            return;
                        }
                        // The loop sleeps SCAN_DELAY after every 10 batches.
                        cnt--;
                        if (cnt == 0)
                        {
                            cnt = 10;
                            Thread.Sleep(SCAN_DELAY);
                        }
                        double cpuMult = CONCURRENT_SCANS;
                        // This scales the CPU reading so that it can be subtracted from
                        // CONCURRENT_SCANS_MAX_CPU. The floor of 0.5 keeps batches from going to
                        // zero.
                        double cpuUsage = CPUUsage.CPUUsageCurrent * 10; //is "percent" 4 digits to right
                        cpuUsage = Math.Max(0.5, CONCURRENT_SCANS_MAX_CPU - cpuUsage - 1); // if us + system cpu higher than 2, we start to self-limit. at CONCURRENT_SCANS_MAX_CPU we stop 100% (1)
                        // if cpu is low (5%), then  (6 - 5 -1) = 1   Higher cpuUsage = lower cpu usage multiplie.
                        if (needsCandles)
                            cpuUsage *= 8; //because charting is cpu hard, we use a smaller number above
                        else
                            cpuUsage *= 15; // too large and we never cut off se.

                        // Batch size is CONCURRENT_SCANS times the scaled headroom. For example, a
                        // reading of 0.1 gives headroom max(0.5, 6-1-1)=4, times 8 for candles is
                        // 32, times 4.5 is 144 rows, and never fewer than 1. At full load it is
                        // 0.5*8*4.5=18.
                        cpuMult = Math.Max(1, (int)(cpuUsage * cpuMult)); // 4*5%/2 can be 1  (and we wont get the "+5")
                        qrmList = initJobs.Dequeue((int)cpuMult);
                        if (qrmList != null && qrmList.Length != 0)
                        {
                            Parallel.ForEach(qrmList, rec =>
                            {
                                if (!IsStarted) return; // user aborted the Start early
                                // Cash, separator and portfolio-node rows are not initialized.
                                // They still count toward progress so the total can be reached.
                                if (!rec.mtSymbol.IsCash && !rec.mtSymbol.IsSeparator && !(rec.GridSymbol is PortNodeItem)) // we exclude these here since we don't need to potentially backfill for something not rendered.
                                {
                                    rec.ScanInit(this, PBDef, QuoteGrid.StreamerID, autoBackfill);
                                    Interlocked.Increment(ref NumScansProcessed);
                                }
                                else
                                    IncrementStartProgressCount(rec.mtSymbol.Symbol); //update the Monitor form to reflect the fact that we are skipping
                            });
                            // If a Stop arrived during the batch, outstanding backfills are
                            // cancelled, but only when this Start requested them.
                            if (!IsStarted)
                            {
                                if (autoBackfill) QuoteGrid.MTParent.CancelAllBackfills();
                                return; // user aborted the Start early
                            }

                            ScanOne.WriteLog(null, $"SCAN MANAGER STARTED BATCH PortID={PortID}, ScanID={ScanID}: scanlist.Count={qrmList.Length}");
                        }
                    }

                    StartFinished = true;
                    QuoteGrid.Redraw(new SymbolDataEventArgs(SymbolDataChangeType.ChartEpoc)); //when we scan something, it might have updated (picked up) a pattern even if the quotes unchanged, so we need to redraw the chart
                                                                                               //especially if the datacame in slow, after scrolling the grid for example

                    ScanOne.WriteLog(null, $"SCAN MANAGER START PortID={PortID}, ScanID={ScanID}, displayType={displayType} EVERYTHING INITIALIZED");
                }
                catch (Exception scanException)
                {
                    isScriptException = true;
                    // A Stop issued after this Start means the error came during a shutdown or
                    // restart. In that case notification is suppressed.
                    bool isReallyStarted = _startCalledDT > _stopCalledDT;
                    if (scanException is AggregateException)
                    {
                        // Parallel.ForEach wraps errors in AggregateException. After unwrapping,
                        // every inner error is logged and the first one decides the handling
                        // below.
                        scanException = (scanException as AggregateException).Unwrap();

                        if (scanException is AggregateException)
                        {
                            var aggEx = scanException as AggregateException;
                            for (int i = 0; i < aggEx.InnerExceptions.Count; i++)
                            {
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, aggEx.InnerExceptions[i], $"ScanManager.Start: INNER EX#{i + 1} PortID={PortID}, ScanID={ScanID}, IsStarted={IsStarted} isReallyStarted={isReallyStarted}");
                            }
                            scanException = aggEx.InnerExceptions[0];
                        }
                    }

                    if (scanException is ScriptException)
                    {
                        ScriptException se = scanException as ScriptException;
                        isScriptException = true;
                        MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                        if (isReallyStarted) errActions |= MTErrorObj.Actions.ShowToUser; //don't show message during restarts unless we crash on resart
                        switch (se.ErrorCode)
                        {
                            case "INTONLY":
                            case "HISTONLY":
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errActions, scanException.Message, null, null, se.ErrorCode);
                                break;
                            default:
                                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errActions, null, null, scanException);
                                break;
                        }
                    }
                    else //try/catch was around more code, data could be missing, etc.
                    {
                        MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                        // Other errors raise a notification only if the scan is still running and
                        // was not stopped after this Start.
                        if (IsStarted && isReallyStarted) errActions |= MTErrorObj.Actions.ShowToUser; //always notify during startup issues
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errActions, null, null, scanException, $"ScanManager.Start: PortID={PortID}, ScanID={ScanID}, IsStarted={IsStarted} scanList.Length={qrmList?.Length}\r\nSTACK: \r\n{MiscUtil.GetStackTrace()}");
                    }
                }
                // Any initialization error stops the scan, including one that is not a script
                // error.
                if (isScriptException) Stop(true);
                //if we startup the scan as another displayType AND scan, then we can take that on as our Display TYpe.  But we don't consider decided 
                // the scan type displayScan and it can start again when we are on that screen.

                Trace.WriteLine($"SCAN MANAGER START COMPLETED PortID={PortID}, ScanID={ScanID} ErroredOut={isScriptException}", "SCAN");
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("ScanManager - START");
            return true;
        }
        /// <summary>
        /// Does nothing when stopped. Otherwise it waits for the old main thread, starts again with
        /// the same scan and display type without backfill, and restores the pause state by
        /// default.
        /// </summary>
        public void Restart(bool restorePause = true)
        {
            if (IsStarted)
            {
                //should we flush all the qrmList.Scan here?  They will not make any sense against the new paintbar
                bool isPaused = IsPaused;
                MTScanDisplayType displayType = DisplayType;
                Stop(false);
                Start(ScanID, displayType, autoBackfill: false);
                if (restorePause)
                    Pause(isPaused);
            }
        }
        /// <summary>
        /// Note that the grid Scans is set to StopStarted when ClosePanel turns on and ClosePanel() calls scanManager.Stop(false).
        /// That means the grid is "Scanning" after we have stopped the timeline watchlists etc, and we can't reset the grid during ClosePanel, so 
        /// then ClosePAnel calls PopulateRows() and this async thread sees PopulateRows from ClosePanel as being a "second" PopulateRows.  In that case,
        /// we kill the thread and return
        /// </summary>
        /// <returns></returns>
        public void Stop(bool noWait = false)
        {

            if (MTLogging.Level(10))
            {
                long winid = 0;
                string winText = null;
                try
                {
                    winid = QuoteGrid?.MTParent?.WinID ?? 0;
                    winText = QuoteGrid?.MTParent?.SafeText;
                }
                catch (Exception) { }
                Trace.WriteLine($"SCAN MANAGER STOP called!! noWait={noWait} IsStarted={IsStarted},  PortID={PortID}, ScanID={ScanID}, DisplayType={DisplayType}, mainThread.ThreadName={mainThread?.Name}    FOR: WinID={winid} : {winText}\r\nStackTrace=\r\n{MiscUtil.GetStackTrace()}", "SCAN");
            }
            if (!IsStarted) return;
            try
            {
                _stopCalledDT = DateTime.UtcNow;
                // This must come before the threads are stopped and the rows are cleared, so that
                // no loop starts new work on rows being reset.
                DisplayType = MTScanDisplayType.None;//setting "false" kills the scan thread.  setting false earlyish also can kick out of Start() if we did a restart during first stop (eg. symbolsStarted)
                StopChartThreads();
                var localScanThread = mainThread;
                QuoteGrid.NonPortSymbolsChanged -= QuoteGrid_NonPortSymbolsChanged; //undo the listener to NonPortSymbolChanged event
                if (QuoteGrid?.MTParent != null) QuoteGrid.MTParent.SymbolChanged -= QuoteGrid_PortfolioChanged; //undo the listener to Portfolio event
                if (_lastSubPortfolio != null) _lastSubPortfolio.ItemsChanged -= QuoteGrid_PortfolioItemsChanged;
                ClearScanQueue();
                List<QuoteRowManager> allQRMs = QuoteGrid.GetAllQRMList();
                // If the grid closed, this returns before the rows are reset. The finally still
                // resets progress and raises ScanStopped.
                if (allQRMs == null)
                    return; //we checked above that the grid is open, but between then and now, the grid closed, so return
                if (MTLogging.Level(10)) Trace.WriteLine($"SCAN STOP STARTED allQRMs.Count={allQRMs.Count} mainThread.ThreadName={mainThread?.Name}  PortID={PortID}, ScanID={ScanID}", "SCAN");

                Parallel.ForEach(allQRMs, rec =>
                {
                    rec.ScanStop();
                });
                if (MTLogging.Level(10)) Trace.WriteLine($"SCAN STOP COMPLETED mainThread.ThreadName={mainThread?.Name}  PortID={PortID}, ScanID={ScanID}", "SCAN");

                if (!MTSettings.CurrentApp.InShutdown)
                    QuoteGrid.PopulateRowsAsync();
                // localScanThread is checked for null, but the Join uses the field mainThread.
                if (localScanThread != null && !noWait)
                    mainThread.Join();

            }
            finally
            {
                StartProgressCount = 0;
                StartProgressTotal = 0;
                OnScanStopped();
            }

        }
        public event EventHandler ScanStopped;
        public event EventHandler ScanStarted;
        /// <summary>
        /// When API forwarding is on, this sends ScanNotifyString with a fresh Timestamp and
        /// removes the scan from the API's started list and results, keyed by the JSON "ID" or
        /// "---" when it is missing. Worker threads subscribed to ScanStopped exit on this event.
        /// </summary>
        protected virtual void OnScanStopped()
        {
            if (NeedToSendToAPI)
            {
                string JSONSTART = ScanNotifyString;
                // NeedToSendToAPI and ScanNotifyString come from the same definition in Start. A
                // null or malformed string makes Parse throw here.
                Newtonsoft.Json.Linq.JObject item = Newtonsoft.Json.Linq.JObject.Parse(JSONSTART);
                item["Timestamp"] = MTUtil.UtcNowSyncedUnixSeconds;

                APIServer.APIServer.CurrentServer?.SendInfoToAPI(item, "ScanNotify");
                string scanID = JSONUtil.GetJPropertyString(item, "ID", "---");
                APIServer.APIServer.StartedScans.Remove(scanID);
                if (MTLogging.Level(10)) Trace.WriteLine($"REMOVED from StartedScans {scanID} : PortID={PortID}, ScanID={ScanID}", "SCAN");

                APIServer.APIServer.RemoveAllScanResultsForScanID(scanID);
            }
            ScanStopped?.Invoke(this, EventArgs.Empty);

        }
        protected virtual void OnScanStarted()
        {
            ScanStarted?.Invoke(this, EventArgs.Empty);
        }
        public bool IsPaused { get; private set; }
        /// <summary>
        /// The scan counts as started exactly while DisplayType is not None. There is no separate
        /// flag.
        /// </summary>
        public bool IsStarted { get { return DisplayType != MTScanDisplayType.None; } }
        public void Pause(bool value) { IsPaused = value; }

        public int StartProgressCount { get => _startProgressCount; set => _startProgressCount = value; }
        public int StartProgressTotal { get; private set; } = 0;
        /// <summary>
        /// Progress counts only while running. Each call also removes the symbol from the phase-one
        /// set.
        /// </summary>
        public void IncrementStartProgressCount(string symbol)
        {
            if (IsStarted)
            {
                // Rows are initialized in parallel, so the counter is updated atomically.
                Interlocked.Increment(ref _startProgressCount);
                QuoteGrid.ScanManager.scanSymbolsPhaseOne.GetValueAndRemove(symbol);
            }

        }
        public bool IsHistorical { get; set; }
        public bool IsHA { get; set; }
        public string BackfillSourceID { get; set; }

        /// <summary>
        /// The ScanQueue is just a waiting room, the QuoteRowManager has the actual symbol per row, and that QRM has a ScanList which is a filtered
        /// ScanQueue for all the results for that QRM.
        /// The ScanOne is attached to just one quoteSymbol - that is where we need lastResult, Data stored for next scan, and/or the object required to 
        /// get the datasource for that symbol of the QRM? BU we need to step away from the concept of a single global ScanOne-per-symbol-per-paintBar. 
        /// </summary>
        /// <param name="scan"></param>
        /// 
        public void AddScan(ScanOne scan)
        {
            if (scan == null)
                return;

            if (Interlocked.Increment(ref scan.InQueCount) == 1)
            {
                scan.ScanUpdateQueAddTime = DateTime.UtcNow;
                ScanUpdateQueue.Enqueue(scan);
            }


        }
        /// <summary>
        /// Dequeues everything and resets each InQueCount to 0. Without the reset those scans could
        /// never be queued again.
        /// </summary>
        public void ClearScanQueue()
        {

            //just dequeue all, we are cleaning house on stop, we don't plan to call update...
            var cleanSet = ScanUpdateQueue.Dequeue();
            foreach (var scan in cleanSet)
            {
                Interlocked.Exchange(ref scan.InQueCount, 0); //this reset allows us to re-queue scans again when we Start() another scan.  
            }
        }
        /// <summary>
        /// Note - this is a QuoteGrid thread - one per grid, not a per window. We need to differentiate from "other scans of other displayTypes" (which is generic
        /// to the main screenwide and other quote grids, and "our scan of the same type as the other scan, which is local to us."  
        /// </summary>
        /// 

        private void _scanThreadMain()
        {
            try
            {
                if (Thread.CurrentThread.Name == null)
                    Thread.CurrentThread.Name = "ScanManager.Scan: " + QuoteGrid?.MTParent?.SafeText;
            }
            catch (Exception) { }

            try
            {
                if (MTLogging.Level(10))
                {
                    long winid = 0;
                    string winText = null;
                    try
                    {
                        winid = QuoteGrid?.MTParent?.WinID ?? 0;
                        winText = QuoteGrid?.MTParent?.SafeText;
                    }
                    catch (Exception) { }
                    Trace.WriteLine($"SCAN MANAGER THREAD START scan={ScanID}, displayType={DisplayType} ThreadName={Thread.CurrentThread.Name}  FOR: WinID={winid} : {winText}", "SCAN");
                }
                List<ScanOne> scanList = new List<ScanOne>();
                long nextCheckDT = 0;
                NumScansProcessed = 0;
                lastNumScansProcessed = 0;
                long statusInterval = TimeSpan.TicksPerSecond * 15;//15s
                lastStatusLogTimeTicks = DateTime.UtcNow.Ticks;
                long statusNextLogTimeTicks = lastStatusLogTimeTicks + statusInterval;
                ScansPerSec = 0;
                while (DisplayType != MTScanDisplayType.None && QuoteGrid != null && !QuoteGrid.IsDisposed)
                {
                    double cpuUsage = 0; double cpuBaseMultiple = 5;
                    try
                    {
                        if (!IsPaused)
                        {
                            if (nextCheckDT < DateTime.UtcNow.Ticks)
                            {
                                nextCheckDT = DateTime.UtcNow.AddSeconds(2).Ticks;
                                CPUUsage.CallCPU();
                            }

                            bool needsCandles = PBDef.NeedsCandles;
                            double cpuMult = CONCURRENT_SCANS;
                            cpuUsage = CPUUsage.CPUUsageCurrent * 10; //is "percent" 4 digits to right
                            // Headroom here has a floor of 2, not 0.5 as in Start.
                            cpuUsage = Math.Max(2, CONCURRENT_SCANS_MAX_CPU - cpuUsage); // if us + system cpu higher than 2, we start to self-limit. at CONCURRENT_SCANS_MAX_CPU we stop 100% (1)
                            if (!needsCandles) cpuBaseMultiple *= 4; //should calculate, extra work for datascan no results
                            // For example, a reading of 0.1 with candles gives headroom 5, so
                            // 5*5+10=35. Times 4.5 that is a budget of 157 weight units per round.
                            // Without candles the base is 20, giving (5*20+10)*4.5=495.
                            double totalMultiple = cpuUsage * cpuBaseMultiple + 10;
                            // UserPerformanceLevel is added before multiplying by 4.5, so 48 adds
                            // 216 to the budget.
                            if (UserPerformanceLevel > 0) totalMultiple += (double)UserPerformanceLevel; //user selectable "port speed"

                            cpuMult = (int)(totalMultiple * cpuMult);//if scanresult total considered up to x update per second, scan updates up to x*6 times per second



                            int updateCount = 0;
                            int weight = 0;

                            scanList.Clear();
                            do
                            {
                                // Scans are taken five at a time until the summed weight exceeds
                                // the budget or the queue is empty. The last group can overshoot
                                // the budget by up to four scans.
                                var scanArray = ScanUpdateQueue.Dequeue(5);
                                if (scanArray.Length == 0)
                                {
                                    break;
                                }
                                else
                                {
                                    foreach (var scan in scanArray)
                                    {
                                        // InQueCount is reset as the scan leaves the queue, so a
                                        // quote arriving during UpdateScan queues it again for the
                                        // next round.
                                        Interlocked.Exchange(ref scan.InQueCount, 0);//remove InQueCount = false
                                        scanList.Add(scan);
                                        Interlocked.Increment(ref NumScansProcessed);
                                        if (needsCandles)
                                        {
                                            switch (scan.LastDataChangeType)
                                            {
                                                case SymbolDataChangeType.TickChartEpoc:
                                                case SymbolDataChangeType.SubStateChanged:
                                                case SymbolDataChangeType.BrokerRecordChanged:
                                                case SymbolDataChangeType.QuoteState:
                                                case SymbolDataChangeType.ChartEpoc:
                                                    // Epoch and state changes force a full chart
                                                    // recalculation, so they cost three units of the
                                                    // budget.
                                                    weight = 3; //these are rare, but they cost us significantly on CHART update
                                                    break;
                                                case SymbolDataChangeType.RecordChange:
                                                default:
                                                    // A record change costs three units if it is past
                                                    // the scan's next full-recalc time, and one
                                                    // otherwise.
                                                    if (scan.NextFullRecalcTimeStamp < scan.QuoteTimeStamp.Ticks) weight = 3;
                                                    else weight = 1;
                                                    //New Heavy Scans do the full calc asap after the quote changes, but light scans usually can be ok up to 60 seconds. (but not pop updates?)
                                                    break;
                                            }
                                        }
                                        else weight = 1;
                                        if (weight > 1 && MTSettings.IsCoreDeveloper && MTLogging.Level(10)) Trace.WriteLine($"HEAVY Scan added for {scan.StrSymbol}, type={scan.LastDataChangeType} scan.NextFullRecalcTimeStamp={new DateTime(scan.NextFullRecalcTimeStamp).ToString()}", "SCAN");
                                        updateCount += weight;
                                    }
                                }
                            } while (updateCount <= cpuMult);
                            if (scanList.Count > 0)
                            {
                                // A Stop between dequeue and update drops these scans without
                                // running them. Their InQueCount is already 0.
                                if (DisplayType == MTScanDisplayType.None) break; //this happens on Windows HOme, we setscan off, show "room" - before _scanThreadMain goes away

                                Parallel.ForEach(scanList, scan =>
                                {
                                    scan.UpdateScan();//this value changes the results of the grid (scanresult) and can trigger other grid updatse
                                });
                            }
                        }
                        //log messages
                        if (DateTime.UtcNow.Ticks > statusNextLogTimeTicks)
                        {
                            if (MTLogging.Level(10))
                            {
                                if (IsPaused)
                                    Trace.WriteLine($"SCAN MANAGER THREAD PROGRESS scan={ScanID}, port={PortID} PAUSED", "SCAN");
                                else
                                {
                                    UpdateScanStats();

                                    if (MTLogging.Level(10)) Trace.WriteLine($"SCAN MANAGER THREAD PROGRESS scan={ScanID}, port={PortID}, Que.Count={ScanUpdateQueue.Count}, interval={interval / TimeSpan.TicksPerSecond}s count={scanCount} total={NumScansProcessed} cpuUsage={cpuUsage}, scanMultiple={cpuBaseMultiple}, scanList.Count={scanList.Count}", "SCAN");
                                }
                            }
                            lastStatusLogTimeTicks = DateTime.UtcNow.Ticks;
                            lastNumScansProcessed = NumScansProcessed;
                            statusNextLogTimeTicks = lastStatusLogTimeTicks + statusInterval;

                        }

                        // The loop sleeps 30 ms after an idle round and 90 ms after a round that
                        // did work.
                        Thread.Sleep((scanList.Count == 0 ? 1 : 3) * SCAN_DELAY);
                    }
                    catch (ScriptException tex)
                    {
                        //so that it pops only once.  There is more log info above.
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, "The Scan encountered an error", tex.Message, tex, $"ScanManager - SCAN THREAD - EXCEPTION 1: scan={ScanID}, port={PortID}");
                        // Any error stops the scan and leaves the loop. The _scanTaskStarted reset
                        // below still runs, because the break exits the loop normally.
                        Stop(true);
                        break;
                    }
                    catch (Exception ex)
                    {
                        MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                        if (QuoteGrid != null && !QuoteGrid.IsDisposed) errActions |= MTErrorObj.Actions.ShowToUser; //don't show message during shutdown
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errActions, null, null, ex, $"ScanManager - SCAN THREAD - EXCEPTION 2: scan={ScanID}, port={PortID}");
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, "The Scan encountered an error", ex.Message, ex, $"ScanManager - SCAN THREAD - EXCEPTION 3: scan={ScanID}, port={PortID}");
                        Stop(true);
                        break;
                    }
                }
                // This is skipped if the outer catch is hit. In that case a later Start will not
                // create a new main thread.
                Interlocked.Exchange(ref _scanTaskStarted, 0); //if we disable win dow home scan, then we can restart it.

            }
            catch (Exception ex)
            {
                MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                if (!MTSettings.CurrentApp.InShutdown) errActions |= MTErrorObj.Actions.ShowToUser; //don't show message during shutdown
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errActions, null, null, ex, $"ScanManager - SCAN THREAD - EXCEPTION 3: scan={ScanID}, port={PortID}" + " ThreadName=" + Thread.CurrentThread.Name);
                MTError.AddError(err);
            }
            finally
            {
                if (MTLogging.Level(10)) Trace.WriteLine($"SCAN MANAGER THREAD EXIT scan={ScanID}, port={PortID}, displayType={DisplayType} ThreadName={Thread.CurrentThread.Name}", "SCAN");
            }
        }
        /// <summary>
        /// Computes scans per second since the last status log, using whole seconds. An interval
        /// under 1 s leaves ScansPerSec unchanged.
        /// </summary>
        public void UpdateScanStats()
        {
            if (IsPaused || !IsStarted) return;
            scanCount = NumScansProcessed - lastNumScansProcessed;
            interval = (DateTime.UtcNow.Ticks - lastStatusLogTimeTicks) / TimeSpan.TicksPerSecond; //log up to every X minutes if no changes
            if (interval > 0) ScansPerSec = scanCount / interval;

        }
        /// <summary>
        /// Historical charts count a day as one minute of ticks, a week as 5, a month as 22, a
        /// quarter as 63 and a year as 252. For example, 2 weeks gives 10 minutes of ticks. Any
        /// other historical frequency gives 0.
        /// </summary>
        private long _getCandleSize()
        {
            long candleSize = 0;
            if (IsHistorical)
            {
                switch (ChartFreq.FreqType)
                {
                    case MTChartFreqType.Weeks:
                        candleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * 5 * TimeSpan.TicksPerMinute));
                        break;
                    case MTChartFreqType.Days:
                        candleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * TimeSpan.TicksPerMinute));
                        break;
                    case MTChartFreqType.Months:
                        candleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * 22 * TimeSpan.TicksPerMinute));
                        break;
                    case MTChartFreqType.Quarters:
                        candleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * 63 * TimeSpan.TicksPerMinute));
                        break;
                    case MTChartFreqType.Years:
                        candleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * 252 * TimeSpan.TicksPerMinute));
                        break;

                }
            }
            else
                candleSize = Convert.ToInt64(Math.Round(ChartFreq.Value * TimeSpan.TicksPerMinute));
            return candleSize;
        }
        /// <summary>
        /// Converts a bar count to trading days: 1 per day bar, 5 per week, 22 per month, 63 per
        /// quarter and 252 per year. For example, 10 weekly bars give 50. Other frequency types use
        /// a multiple of 1, and the result is at least 1.
        /// </summary>
        public int GetDaysFromBars(int numBars)
        {
            int multiple = 1;
            switch (ChartFreq.FreqType)
            {
                case MTChartFreqType.Days:
                    multiple = Convert.ToInt32(ChartFreq.Value);
                    break;
                case MTChartFreqType.Weeks:
                    multiple = Convert.ToInt32(ChartFreq.Value * 5);
                    break;
                case MTChartFreqType.Months:
                    multiple = Convert.ToInt32(ChartFreq.Value * 22);
                    break;
                case MTChartFreqType.Quarters:
                    multiple = Convert.ToInt32(ChartFreq.Value * 63);
                    break;
                case MTChartFreqType.Years:
                    multiple = Convert.ToInt32(ChartFreq.Value * 252);
                    break;
            }
            return Math.Max(1, numBars * multiple);
        }
        public int GetMinFromBars(int numBars)
        {
            // For example, 30 bars at Value 5 gives 150 minutes, and the result is at least 1.
            int multiple = Convert.ToInt32(Math.Round(numBars * ChartFreq.Value));
            return Math.Max(1, multiple);
        }
        public int PendingScanCount { get => ScanUpdateQueue.Count; }
        public long PendingScanDelay
        {
            get
            {
                // Reports the age in milliseconds of the oldest queued scan, or 0 when the queue
                // is empty.
                var scanOne = ScanUpdateQueue.PeekOne();
                if (scanOne == null) return 0;
                else return (long)(MTSettings.UtcNowSynced - scanOne.ScanUpdateQueAddTime).TotalMilliseconds;
            }
        }
        private BufferQueue<ScanOne> ScanUpdateQueue = new BufferQueue<ScanOne>(10);
        public MTScanDisplayType DisplayType { get; set; }
        /// <summary>
        /// Always repopulates the grid synchronously, even when the type is unchanged.
        /// </summary>
        public void SetDisplayType(MTScanDisplayType value)
        {
            //we do something differently if we type = none, we set our scan showing freeze etc.
            //NEW FILTER: if the types are different, the display I want to see is a different GridView, so we shouldn't
            //simple repopulat
            if (DisplayType != value)
                if (MTLogging.Level(10)) Trace.WriteLine($"SCAN DISPLAY TYPE changed from {DisplayType} to {value}.  REPOPULATING", "SCAN");
            DisplayType = value;
            QuoteGrid.PopulateRowsSync();
        }
        /// <summary>
        /// A setting that is factored into the scanmultiplier. Since it is an ADD, we set a reasonable 12*6BPP of max pop... so we set this to allow +48 to equal 12*10=120.. and at 100 its 12*35=420 .. 120*3.5
        /// </summary>
        public decimal UserPerformanceLevel { get => bpp; set => bpp = value; }

        /// <summary>
        /// Checks the columns of the grid to make sure they are showing in the grid
        /// </summary>

        private static void CheckScanColumns(BaseQuoteGridUC quoteGrid, string[] resultColumnNames, int scanNum, int resultNum, bool renameOnly)
        {
            try
            {
                if (quoteGrid == null) return;

                int colPos = quoteGrid.Grid.Cols.IndexOf(MTColumns.idScanResult(scanNum, resultNum));
                MTColumn col = quoteGrid.AllColumns[MTColumns.idScanResult(scanNum, resultNum)];
                if (colPos < 0 && !renameOnly)  //new columns not dependent on ancestry, smt owned columns are just ignored
                {
                    int posScanResultDate = quoteGrid.Grid.Cols.IndexOf(MTColumns.idScanResultDate(scanNum));
                    // This starts at the first scrollable column. A neighbouring result column or
                    // the date column moves the insert point to the right of it.
                    int maxSCanResultPos = quoteGrid.Grid.Cols.Fixed;
                    colPos = quoteGrid.Grid.Cols.IndexOf(MTColumns.idScanResult(scanNum, resultNum + 1));
                    if (colPos >= 0) maxSCanResultPos = Math.Max(maxSCanResultPos, colPos);
                    else if (resultNum > 0)
                    {
                        colPos = quoteGrid.Grid.Cols.IndexOf(MTColumns.idScanResult(scanNum, resultNum - 1));
                        if (colPos >= 0) maxSCanResultPos = Math.Max(maxSCanResultPos, colPos + 1); //combined with the += 2 that lands us after the newly added +1 this lands us after the old + 2...
                        else if (posScanResultDate >= 0) maxSCanResultPos = Math.Max(maxSCanResultPos, posScanResultDate); //combined with the ++2 that lands us after the newly added +1 this lands us after the old + 2...
                    }
                    // The post-increment inserts the result at maxSCanResultPos and leaves the
                    // next slot for the date column.
                    colPos = maxSCanResultPos++;
                    quoteGrid.InsertColumn(col, colPos);
                    if (posScanResultDate < 0)
                    {
                        MTColumn colDate = quoteGrid.AllColumns[MTColumns.idScanResultDate(scanNum)];
                        quoteGrid.InsertColumn(colDate, maxSCanResultPos++);
                    }
                }

                // A negative colPos here means renameOnly with the column absent, so the column is
                // not renamed.
                if (resultColumnNames != null && colPos >= 0)
                {
                    // we have a list of names - we need to set them if its within range and not null - eventually move to filefilefieldpair objects.
                    int colNameLength = resultColumnNames.Length;
                    // Names beyond the array length, or empty names, clear the override, and the
                    // default header text is restored.
                    string colName = resultNum < colNameLength ? resultColumnNames[resultNum] : null;
                    if (!string.IsNullOrEmpty(colName))
                    {
                        col.ColNameOverride = colName;
                        quoteGrid.Grid[0, colPos] = col.ColNameOverride;
                    }
                    else
                    {
                        col.ColNameOverride = null;
                        quoteGrid.UpdateColumnText(quoteGrid.Grid.Cols[colPos]);
                    }
                }

            }
            catch (Exception ex)
            {
                // if error it may be because "SCanResult"+scanResultPos doesnt exist yet in AllColumns.
                MTErrorObj.Actions errActions = MTErrorObj.Actions.Log;
                if (quoteGrid != null && !quoteGrid.IsDisposed) errActions |= MTErrorObj.Actions.ShowToUser;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, errActions, null, null, ex, "ScanManager - CheckScahColumns:");

            }
        }

        /// <summary>
        /// Debounced by 100 ms, so a burst of symbol or portfolio changes causes a single refresh.
        /// That refresh rebuilds the chart jobs and initializes only rows that have no scan yet.
        /// </summary>
        private void UpdateScanQRMs([System.Runtime.CompilerServices.CallerMemberName] string memberName = null, [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = null, [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
        {
            ScanOne.WriteLog(null, "SCAN MANAGER UpdateScanQRMs", memberName, sourceFilePath, sourceLineNumber);

            DelayedActionUpdateQRMs.ActionDelayedRestart(() =>
            {
                bool isScriptException = false;
                try
                {
                    if (!IsStarted) return;
                    var allQRMs = QuoteGrid.GetAllQRMList();
                    if (allQRMs == null)
                        return; //we checked above that the grid is open, but between then and now, the grid closed, so return
                    UpdateChartThreads(allQRMs);
                    foreach (var qrm in allQRMs)
                    {
                        if (!IsStarted) return; // user aborted the Start early

                        // Existing scans are kept. Only rows added since Start are initialized
                        // here.
                        if (qrm.Scan != null) continue; //already initialized from ScanSMgr.Start().

                        if (!qrm.mtSymbol.IsCash && !qrm.mtSymbol.IsSeparator && !(qrm.GridSymbol is PortNodeItem)) qrm.ScanInit(this, PBDef, QuoteGrid.StreamerID, _autoBackfill);
                    }
                }
                catch (ScriptException tex)
                {
                    isScriptException = true;
                    switch (tex.ErrorCode)
                    {
                        case "INTONLY":
                        case "HISTONLY":
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, tex.Message, null, null, tex.ErrorCode);
                            break;
                        default:
                            MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, tex);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    isScriptException = true;
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex);
                }
                // Any failure here stops the whole scan.
                if (isScriptException) Stop(true);
                QuoteGrid.Redraw(new SymbolDataEventArgs(SymbolDataChangeType.ChartEpoc));
                ScanOne.WriteLog(null, "SCAN MANAGER UpdateScanQRMs FINISHED", memberName, sourceFilePath, sourceLineNumber);
            } );
        }
        private PortfolioBase _lastSubPortfolio = null;

        private void QuoteGrid_PortfolioItemsChanged(object sender, EventArgs e)
        {
            UpdateScanQRMs(); 
        }

        private void QuoteGrid_NonPortSymbolsChanged(object sender, EventArgs e)
        {
            UpdateScanQRMs();
        }
        /// <summary>
        /// A portfolio switch always stops the scan and blocks until the main thread has ended. It
        /// does not restart. The prompt is posted to the UI thread and can be turned off through
        /// the verification box.
        /// </summary>
        private void QuoteGrid_PortfolioChanged(object sender, SymbolChangedArgs args)
        {
            Stop(noWait: false);
            if (MTSettings.PromptScanPortChange && !QuoteGrid.IsDisposed && !(QuoteGrid.MTParent?.IsDisposed ?? false) && QuoteGrid.MTParent != null && !QuoteGrid.MTParent.IsClosed)
            {
                QuoteGrid.UIPost(a =>
                {
                    if (QuoteGrid != null && !QuoteGrid.IsDisposed && QuoteGrid.MTParent != null && !QuoteGrid.MTParent.IsClosed && !QuoteGrid.MTParent.IsDisposed)
                    {
                        string msg = String.Format("The Scan was active when a porfolio change occurred. The scan has been stopped.");
                        PRIRONOR.TaskDialog.TaskDialog.VerificationChecked = false;
                        var tdRes = PRIRONOR.TaskDialog.TaskDialog.MessageBox(String.Format("Portfolio changed during scan - {0}", "Contoso Desk"), msg, null, null, null, MTTranslate.Main.GetMiscString("DONOTPROMPTAGAIN", "Do not prompt again"), eTaskDialogButtons.OK, eSysIcons.Warning, eSysIcons.Warning);
                        if (PRIRONOR.TaskDialog.TaskDialog.VerificationChecked) MTSettings.PromptScanPortChange = false;
                    }
                });
            }
        }

        /// <summary>
        /// When a symbol is added or changed, we don't update the chart immediately, so we can bukld up state values
        /// With "WindowHome" we repaint very frequently, since we often see signals faster than the script needs.
        /// </summary>
        /// <param name="value"></param>
        public void ResetRecalcs(long value)
        {
            if (!IsStarted)
                return;
            List<QuoteRowManager> allQRMs = QuoteGrid.GetAllQRMList();
            if (allQRMs == null)
                return; //we checked above that the grid is open, but between then and now, the grid closed, so return
            if (MTLogging.Level(10)) Trace.WriteLine($"SCAN RESET Recalc (Milestones) START: to {value} {new DateTime(value)}", "SCAN");
            foreach (QuoteRowManager qrm in allQRMs)
            {
                // Quotes within the first second of ticks count as having no data and are skipped.
                if (qrm.Scan != null && qrm.Scan.QuoteTimeStamp.Ticks > TimeSpan.TicksPerSecond) //ignore the sym not availables
                    if (qrm.Scan.ChartData != null)
                        qrm.Scan.ChartData.NextFullRecalcTimeStamp = qrm.Scan.QuoteTimeStamp.Ticks - TimeSpan.TicksPerSecond;
            }
            if (MTLogging.Level(10)) Trace.WriteLine($"SCAN RESET Recalc (Milestones) END: to {value} {new DateTime(value)}", "SCAN");
        }
        /// <summary>
        /// Queues every initialized scan once. Scans already queued are not added twice.
        /// </summary>
        public void TriggerAllUpdates()
        {
            if (!IsStarted)
                return;
            List<QuoteRowManager> allQRMs = QuoteGrid.GetAllQRMList();
            if (allQRMs == null)
                return; //we checked above that the grid is open, but between then and now, the grid closed, so return
            if (MTLogging.Level(10)) Trace.WriteLine($"SCAN TRIGGER ALL UPDATES START", "SCAN");
            foreach (QuoteRowManager qrm in allQRMs)
            {
                if (qrm.Scan != null)
                    AddScan(qrm.Scan);
            }
            if (MTLogging.Level(10)) Trace.WriteLine($"SCAN TRIGGER ALL UPDATES END", "SCAN");
        }

        /// <summary>
        /// When we are on WindowHome, we don;t update the grid when a SCAN RESULT triggers.  If we are handling symbol change
        /// via quoteGrid, and then call criteriaGrid.EditSymbol, main chart for the current window does not change.
        /// So we need to access it DIRECTLY.
        /// Note that the criteriaGrid Scan is ON by CTRL+INSERT so that it processes both alerts, and eff logic for the viewport symbol.
        /// </summary>
        public IUIThreading UIParent { get { if (_uiParent == null) return QuoteGrid; else return _uiParent; } }
        public string ScanID { get; private set; } //scanID is the paintbar id run by this Scan. Should want this stuff "incase we need multiple per symbol'
        public ChartPaintbarDefinition PBDef { get; private set; }
        /// <summary>
        /// These are the ParamValues that the user has indicated should be applied to the paintbar when it executes.
        /// null means the paintbar's defaults will apply.
        /// For windowhome scan they try to "Apply to All" but for Draw we only apply to selected.  Default to All inside MTScanMgr
        /// </summary>
        public IndParamValueCollection ScanParamValues
        {
            get { return _scanParamValues; }
            set
            {
                // Restart runs when the new value differs, or when the current value is null, even
                // if the new one is also null.
                if (!(_scanParamValues?.DeepEquals(value) ?? false))
                {
                    _scanParamValues = value;
                    Restart();
                }
            }
        }
        /// <summary>
        /// PortID is null for grids without portfolios.
        /// </summary>
        public string PortID { get { return (QuoteGrid?.UsePortfolios ?? false) ? QuoteGrid?.Portfolio?.PortID : null; } } //we don't check quoteGrid. isDisposed since all QGs know if they have portfolios.
        private enum GetJobResponseCode
        {
            OK = 0,
            NoJobs = 1,
            ExpiredBatchVersion = 2,
            MissingThreadID = 3
        }

    }

}

/*
 * Runs an intraday chart window: it keeps live tick subscriptions in step with the charted symbol
 * and its indicator symbols, builds the ribbon menus for clearing, backfilling and price display,
 * and lays out the time axis. UpdateStreamerSubscription works out which symbols to add or drop
 * and routes each one through StreamSubscribe or StreamUnsubscribe. Those two keep _symbolSubs for
 * the per-symbol records and StreamSubID for one sub ID per streamer. CalcVertGridAndLabels fills
 * GridLines, DayLines and SessionLines, and DrawVertGrid then paints them. DoPeriod sets the
 * visible X range and saves it again.
 */
using C1.Win.C1List;
using C1.Win.C1Ribbon;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Threaded;
using PRIRONOR.Util;

using G = System.Drawing;

namespace PRIRONOR
{
    /// <summary>
    /// Intraday variant of ChartWindow. It also implements ISubRecWin and exposes WinID and
    /// SafeText explicitly near the end of the class.
    /// </summary>
    public class ChartWindowIntraday : ChartWindow, ISubRecWin
    {
        /// <summary>
        /// Re-entry guard for UpdateStreamerSubscription. It is set on entry and cleared in the
        /// finally block, so a nested call made while an update runs returns after only the
        /// base-class work. It is a volatile flag, not a lock.
        /// </summary>
        private volatile bool inUpdateStreamerSubscription = false;
        /// <summary>
        /// Symbols this window last asked to subscribe, set at the end of a successful
        /// UpdateStreamerSubscription. It is null before the first update, while an update is part
        /// way through, and after an update made with active quote subscriptions off.
        /// </summary>
        private List<string> activeSubSymbols = null;

        /// <summary>
        /// Logging level that must be on before the subscription trace lines in StreamSubscribe and
        /// StreamUnsubscribe are written.
        /// </summary>
        private const int SUB_LOG_LEVEL = 11;

        /// <summary>
        /// Subscription records keyed by the plain symbol string. Each record holds the symbol, the
        /// streamer ID it went through and the port window found for it. StreamSubscribe writes
        /// records and StreamUnsubscribe removes them, and the stored streamer is passed back as
        /// the preferred streamer on later subscribes and quote requests.
        /// </summary>
        private TDictionary<string, ChartSubRec> _symbolSubs = new TDictionary<string, ChartSubRec>();

        /// <summary>
        /// Set by the time-based grid calculation when it drops every time label for being too
        /// sparse. DrawVertGrid then moves the day labels down one text height into the freed row.
        /// </summary>
        private bool GridNoLabels = false;

        /// <summary>
        /// Chains to the layout constructor with no layout.
        /// </summary>
        public ChartWindowIntraday() : this((MTLayoutBase)null)
        {
        }

        public ChartWindowIntraday(MTLayoutBase _layout) : base(_layout)
        {
            // No backfill sub-type is active when the window is created.
            ActiveBackfillSubType = StreamerSymbolSubType.RefNone;
        }

        public override string DisplayType
        {
            get { return "Intraday Chart"; }
        }

        /// <summary>
        /// Hides two menu actions in this window's popup: opening an intraday chart and opening
        /// historical data. A new list is built on each read.
        /// </summary>
        public override List<MTShortcuts.Action> MainPopupMenuExcludeItems
        {
            get
            {
                List<MTShortcuts.Action> items = new List<MTShortcuts.Action>();
                items.Add(MTShortcuts.Action.Global_IntradayChart);
                items.Add(MTShortcuts.Action.Global_HistData);
                return items;
            }
        }

        protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            base.OnSymbolChanged(oldSymbol, newSymbol);
            // Before the window is loaded, subscribing is left to OnLayoutLoaded and
            // OnLoadCompleted, which subscribe the current Symbol themselves.
            if (!IsLoaded) return;

            UIPost(a => { UpdateRibPortDisplayType(); });
            // Unlike the posted ribbon refresh, this runs at once. It passes the old symbol so
            // that symbol joins the active set and is unsubscribed if it is no longer wanted.
            UpdateStreamerSubscription(oldSymbol, newSymbol);
        }

        protected override void OnLayoutLoaded()
        {
            base.OnLayoutLoaded();

            // Queued through UIPost so the ribbon refresh and the subscription run after the base
            // layout load has finished.
            UIPost(a => 
            {
                UpdateRibPortDisplayType();
                // update subscription... except for the case where some one one many sub-rec windows are kept open but not loaded (hidden), which causes much data to flow in the background - which is bad
                if (!InitSetParamsDone || IsLoaded)
                    UpdateStreamerSubscription(null, Symbol);
            });
        }

        protected override void OnLoadCompleted(EventArgs e)
        {
            base.OnLoadCompleted(e);

            // After load completes, the ribbon and the subscription for the current Symbol are
            // refreshed without the InitSetParamsDone/IsLoaded check that OnLayoutLoaded applies.
            UIPost(a => { 
                UpdateRibPortDisplayType();
                UpdateStreamerSubscription(null, Symbol);
            });
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // A cancelled close keeps its subscriptions. Only a close that goes ahead releases
            // every recorded symbol.
            if (e.Cancel)
                return;

            StreamUnsubscribe();
        }

        protected override void MTSettings_ChartSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            base.MTSettings_ChartSettingsChanged(sender, e);

            // The setting is read now, but both branches only queue work through UIPost. An
            // InvalidOperationException raised while queuing is logged rather than shown.
            try
            {
                // now, we update all the details
                if (MTSettings.CHART_ActiveQuoteSub)
                {
                    UIPost(a => UpdateStreamerSubscription(null, Symbol));
                }
                else
                {
                    UIPost(a => StreamUnsubscribe());
                }
            }
            catch (System.InvalidOperationException ex) { MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex, null); }
        }


        /// <summary>
        /// Returns the dictionary's ValueList of subscription records.
        /// </summary>
        public List<ChartSubRec> GetSymbolSubs() { return _symbolSubs.ValueList; }

        /// <summary>
        /// A null symbol gives null. Otherwise it returns the record stored under symbol.Symbol, or
        /// null when there is none.
        /// </summary>
        public ChartSubRec GetSymbolSub(MTSymbol symbol)
        {
            ChartSubRec rec = null;
            if (symbol != null)
                _symbolSubs.TryGetValue(symbol.Symbol, out rec);
            return rec;
        }

        /// <summary>
        /// Takes the symbol's record out of _symbolSubs and returns it. StreamUnsubscribe uses the
        /// returned record to know which streamer to release the symbol from.
        /// </summary>
        public ChartSubRec GetSymbolSubAndRemove(MTSymbol symbol)
        {
            if (symbol == null)
                return null;

            return _symbolSubs.GetValueAndRemove(symbol.Symbol);
        }

        public void ClearSymbolSubs() { _symbolSubs.Clear(); }

        /// <summary>
        /// Keyed by the record's symbol string, the same key that GetSymbolSub and
        /// GetSymbolSubAndRemove use.
        /// </summary>
        public void AddSymbolSub(ChartSubRec newRec)
        {
            _symbolSubs.AddIfNotExistsElseUpdate(newRec.Symbol.Symbol, newRec);
        }

        //States
        //  always rec. for active sym (?)
        //  if chart_full sub (symbol, indicators & ratio-1)
        //  if chart_minimal (symbol & ratio-1)
        //
        // Inactive states
        //  if none of the rec's are subbed (INACTIVE)
        //  if not in focus and nothing visible + scrosslink..
        protected override void UpdateStreamerSubscription(MTSymbol oldSymbol, MTSymbol newSymbol, bool IndOnly = false)
        {
            // The base update always runs with IndOnly forced to false. It runs before the
            // re-entry check, so nested calls still reach it.
            base.UpdateStreamerSubscription(oldSymbol, newSymbol, false);

            // A nested call made while an update is in progress stops here, and the running update
            // decides the final subscription set.
            if (inUpdateStreamerSubscription)
                return;

            inUpdateStreamerSubscription = true;

            // LookupSource follows the tick streamer for the window's Symbol property, not for
            // newSymbol, and no preferred streamer is passed.
            if (newSymbol != null)
            {
                string baseStreamerID = MTSettings.CurrentApp.FindStreamer(Symbol, StreamerSymbolSubType.Ticks, null);
                LookupSource = LookupSymbols.LookupSourceFromStreamerID(baseStreamerID);
            }


            // Holds the wanted set. It stays null when quote subscriptions are switched off, and
            // that null is what activeSubSymbols receives at the end.
            List<string> symbols = null;
            try
            {
                List<string> unSubSymbols = null;
                List<string> subSymbols = null;

                // Works on a copy of the active list, so the old symbol can be appended without
                // changing activeSubSymbols yet.
                List<string> _activeSubSymbols = new List<string>();
                if (activeSubSymbols != null)
                    _activeSubSymbols.AddRange(activeSubSymbols);

                // The previous symbol joins the current set unless it is cash, a separator or
                // already present. The differences below then unsubscribe it if it is not wanted
                // any more.
                if (oldSymbol != null && !oldSymbol.IsCash && !oldSymbol.IsSeparator && !_activeSubSymbols.Contains(oldSymbol.Symbol))
                    _activeSubSymbols.Add(oldSymbol.Symbol);

                // With active quote subscriptions off, everything currently subscribed is dropped
                // and nothing is added.
                if (!MTSettings.CHART_ActiveQuoteSub)
                {
                    unSubSymbols = _activeSubSymbols;
                }
                else
                {
                    // Starts from the symbols the chart's indicators need; the charted symbol
                    // itself is added next.
                    symbols = GetChartIndSymbols();

                    // always sub to very-active symbol (if a suitable symbol)
                    if (newSymbol != null && !newSymbol.IsCash && !newSymbol.IsSeparator && !symbols.Contains(newSymbol.Symbol))
                    {
                        // A symbol whose SymbolData is a portfolio is not subscribed. A symbol
                        // with no SymbolData entry is still subscribed.
                        SymbolData sd = MTSettings.CurrentApp.SDATA.FindSymbolItem(newSymbol, true);
                        if (sd == null || !sd.IsPortfolio)
                            symbols.Add(newSymbol.Symbol);
                    }




                    // Set differences give the changes. Example: active {A, B} plus old symbol C,
                    // wanted {B, D}: A and C are unsubscribed, D is subscribed, and B is left as
                    // it is.
                    unSubSymbols = _activeSubSymbols.Except(symbols).ToList();
                    subSymbols = symbols.Except(_activeSubSymbols).ToList();
                }





                // first, un-subscribe symbols that shouldn't be subbed anymore
                foreach (string sym in unSubSymbols)
                {
                    // Unsubscribes run before subscribes. A symbol with no record in _symbolSubs
                    // is skipped inside StreamUnsubscribe.
                    StreamUnsubscribe(new MTSymbol(sym));
                }


                // Cleared here and set again only after all the subscribes have run. If one of
                // them throws, the list stays null.
                activeSubSymbols = null;


                // subSymbols is null when subscriptions are off, so this block runs only in the
                // active-quote branch.
                if (subSymbols != null)
                {
                    // get preferred streamer streamer...
                    string prefStreamID = null;
                    // The streamer that the charted symbol was last recorded against becomes the
                    // preferred streamer for every new subscription in this loop.
                    ChartSubRec rec = GetSymbolSub(newSymbol);
                    if (rec != null)
                        prefStreamID = rec.StreamerID;


                    // now, loop on other subs - hopefully there's just one
                    foreach (string sym in subSymbols)
                    {
                        MTSymbol ms = new MTSymbol(sym);
                        // If the charted symbol has no record, the first other symbol that has one
                        // supplies the preferred streamer, and that choice holds for the rest of
                        // the loop.
                        if (string.IsNullOrWhiteSpace(prefStreamID))
                        {
                            ChartSubRec rec1 = GetSymbolSub(ms);
                            if (rec1 != null)
                                prefStreamID = rec1.StreamerID;
                        }

                        // ForceReconnect is true, so an aborted streamer is resumed for this
                        // subscribe.
                        StreamSubscribe(ms, prefStreamID, true);
                    }
                }

                // Records the requested set even if some StreamSubscribe calls returned early
                // without subscribing.
                activeSubSymbols = symbols;
            }
            catch (Exception e)
            {
                MTErrorObj mterr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, e, null);
                MTError.AddError(mterr);
            }
            finally
            {
                // Cleared in finally so that an exception cannot leave the guard set and block all
                // later updates.
                inUpdateStreamerSubscription = false;
            }
        }


        /// <summary>
        /// Backing value for StreamRefreshInterval. It is passed to streamer.Subscribe through the
        /// delegates in GetFullQuote and StreamSubscribe.
        /// </summary>
        private int _quoteRefreshPeriod = 10;

        /// <summary>
        /// One sub ID per streamer ID, shared by every symbol this window subscribes through that
        /// streamer. StreamUnsubscribe reads from it but never removes entries.
        /// </summary>
        TDictionary<string, long> StreamSubID = new TDictionary<string, long>();  // Dictionary<StreamerID, SubID>



        public int StreamRefreshInterval
        {
            get { return _quoteRefreshPeriod; }
            // Clamped to at least 1, so 0 or -5 both become 1.
            set { _quoteRefreshPeriod = Math.Max(1, value); }
        }


        /// <summary>
        /// Asks a streamer for a full quote of the symbol. It uses the same streamer choice and
        /// shared sub ID as StreamSubscribe, but it does not start the streamer or write a record.
        /// ribBtClear_Click calls it after data is cleared.
        /// </summary>
        public void GetFullQuote(MTSymbol symbol)
        {
            if (symbol == null)
                return;

            string preferredStreamerID = null;
            ChartSubRec rec = GetSymbolSub(symbol);
            if (rec != null)
                preferredStreamerID = rec.StreamerID;

            // The streamer already recorded for this symbol, if any, is the preference passed to
            // FindStreamer.
            string streamerID = MTSettings.CurrentApp.FindStreamer(symbol, StreamerSymbolSubType.Ticks, preferredStreamerID);
            LookupSource = LookupSymbols.LookupSourceFromStreamerID(streamerID); // mod.:2014-02-10

            PRIRONOR.Streamer.Streamer streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(streamerID, null, null, false, "ChartWindowIntraday.GetFullQuote", false);
            if (streamer == null) return;

            // The delegate, which calls streamer.Subscribe with the refresh interval, goes to
            // GetValueAddIfNotExist with the streamer ID as key. A resulting sub ID of 0 ends the
            // request.
            long subID = StreamSubID.GetValueAddIfNotExist(streamerID, delegate() { return streamer.Subscribe(this.StreamRefreshInterval); });
            if (subID == 0)
                return;

            streamer.GetFullQuote(subID, symbol.Symbol);
        }



        /// <summary>
        /// Subscribes one symbol to ticks in these steps: choose a streamer, get this window's sub
        /// ID for it, start or resume the streamer as needed, add the symbol, and record the
        /// streamer and port window used. The early returns for a missing streamer or a zero sub ID
        /// leave no record, so StreamUnsubscribe later skips that symbol.
        /// </summary>
        public void StreamSubscribe(MTSymbol newSymbol, string preferredStreamerID, bool ForceReconnect = false)
        {
            if (PRIRONOR.Util.MTLogging.Level(SUB_LOG_LEVEL))
            {
                Trace.WriteLine(string.Format("ChartWindowIntraday.StreamSubscribe({0}, prefStreamID={1} ForceReconnect={2}) START InstanceID={3} Form={4})", newSymbol.Symbol, preferredStreamerID, ForceReconnect, this.InstanceID, this.SafeText), "~INF~");
            }

            // LookupSource is updated before the streamer is known to exist, so it changes even
            // when the subscribe fails below.
            string streamerID = MTSettings.CurrentApp.FindStreamer(newSymbol, StreamerSymbolSubType.Ticks, preferredStreamerID);
            LookupSource = LookupSymbols.LookupSourceFromStreamerID(streamerID); // mod.:2014-02-10

            // A null streamer aborts the subscribe with only a trace line at SUB_LOG_LEVEL.
            // Nothing is reported to the user.
            PRIRONOR.Streamer.Streamer streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(streamerID, null, null, false, "ChartWindowIntraday.StreamSubscribe", false);
            if (streamer == null)
            {
                if (PRIRONOR.Util.MTLogging.Level(SUB_LOG_LEVEL))
                    Trace.WriteLine(string.Format("ChartWindowIntraday.StreamSubscribe({0}, prefStreamID={1} ForceReconnect={2}) PROBLEM 1 !!! Streamer not found!! foundID={3} )", newSymbol.Symbol, preferredStreamerID, ForceReconnect, streamerID), "~INF~");
                return;
            }

            // Shares the per-streamer sub ID with GetFullQuote through StreamSubID.
            long subID = StreamSubID.GetValueAddIfNotExist(streamerID, delegate() { return streamer.Subscribe(this.StreamRefreshInterval); });
            if (subID == 0)
            {
                if (PRIRONOR.Util.MTLogging.Level(SUB_LOG_LEVEL))
                    Trace.WriteLine(string.Format("ChartWindowIntraday.StreamSubscribe({0}, prefStreamID={1} ForceReconnect={2}) PROBLEM 2 !!! SubID=0 for streamer={3} {4} )", newSymbol.Symbol, preferredStreamerID, ForceReconnect, streamer.StreamerID, streamer.InstanceID), "~INF~");
                return;
            }

            try
            {
                // An idle streamer is started. An aborted one is resumed only when ForceReconnect
                // is set. Any other state is left alone, and the symbol is added in every case.
                if (streamer.Status == StreamerStatus.Idle)
                {
                    streamer.Start();
                }
                else if (ForceReconnect && streamer.Status == StreamerStatus.Aborted)
                {
                    streamer.Resume();
                }


                // The symbol is added under the shared sub ID as tick data, the same sub type that
                // StreamUnsubscribe deletes.
                streamer.SymbolAdd(new MTSymbol[] { newSymbol }, subID, StreamerSymbolSubType.Ticks);

                // Finds open windows that show this symbol on the same streamer. The result
                // decides which port the record points to.
                List<IQuoteWindow> windows = MTSettings.CurrentApp.FindOpenPort(streamer.StreamerID, newSymbol.Symbol, true); // get ALL windows, regardless of QuotesActive - mod.:2013-10-21

                // need to update the TDictionary to remember the streamer this window subbed to...
                ChartSubRec newRec = new ChartSubRec();
                newRec.Symbol = new MTSymbol(newSymbol);
                newRec.StreamerID = streamerID;
                newRec.Win = this;
                // PortID stays null and priority 0 when no window is found or the chosen window is
                // not an MTContentWindow.
                newRec.PortID = null;
                newRec.PortSubPriority = 0;
                // A window with QuotesActive set is preferred; otherwise the first window in the
                // list is taken.
                if (windows != null)
                {
                    // first, opt for QuotesActive = true, then any window...
                    IQuoteWindow win = windows.FirstOrDefault(X => X.QuotesActive);
                    if (win == null)
                        win = windows[0];

                    if (win is MTContentWindow)
                    {
                        newRec.PortID = (win as MTContentWindow).Symbol.Symbol;
                        newRec.PortSubPriority = ChartSubRec.GetPortSubPriority(win);
                    }
                }

                // The record is written last, after SymbolAdd succeeded. An exception above leaves
                // no record and is shown to the user.
                AddSymbolSub(newRec);
            }
            catch (Exception e)
            {
                MTErrorObj mterr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, e, null);
                MTError.AddError(mterr);
            }


            if (PRIRONOR.Util.MTLogging.Level(SUB_LOG_LEVEL))
            {
                Trace.WriteLine(string.Format("ChartWindowIntraday.StreamSubscribe({0}, foundID={1} subID={2}) END InstanceID={3} Form={4}", newSymbol.Symbol, streamerID, subID, this.InstanceID, this.SafeText), "~INF~");
            }
        }

        /// <summary>
        /// Releases every recorded symbol and empties the active list. It runs on close and when
        /// quote subscriptions are switched off. Errors are reported to the user rather than
        /// thrown.
        /// </summary>
        private void StreamUnsubscribe()
        {
            try
            {
                List<ChartSubRec> recs = GetSymbolSubs();
                foreach (ChartSubRec rec in recs)
                {
                    // Each call removes the record it handles from _symbolSubs.
                    StreamUnsubscribe(rec.Symbol);
                }

                // Emptied rather than set to null, so the next UpdateStreamerSubscription sees an
                // empty active set.
                if (activeSubSymbols != null)
                    activeSubSymbols.Clear();
            }
            catch (Exception e)
            {
                MTErrorObj mterr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, e, null);
                MTError.AddError(mterr);
            }
        }

        /// <summary>
        /// Removes one symbol's record and deletes the symbol from the streamer it was subscribed
        /// through. A symbol with no record returns at once, so a second call, or a call for a
        /// symbol never subscribed, does nothing.
        /// </summary>
        public void StreamUnsubscribe(MTSymbol symbol)
        {
            ChartSubRec rec = GetSymbolSubAndRemove(symbol);
            if (rec == null)
                return;


            if (PRIRONOR.Util.MTLogging.Level(SUB_LOG_LEVEL))
                Trace.WriteLine("ChartWindowIntraday.StreamUnsubscribe(" + rec.Symbol.Symbol + "), START StreamID=" + rec.StreamerID + " PortID=" + rec.PortID + " Form=" + this.SafeText + ")", "~INF~");

            // The sub ID is read from StreamSubID for the record's streamer. A value of 0 (no
            // entry) skips the streamer call, but the record has already been removed by then.
            long subID = 0;
            this.StreamSubID.TryGetValue(rec.StreamerID, out subID);

            if (subID != 0)
            {
                PRIRONOR.Streamer.Streamer currentStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(rec.StreamerID, null, null, true, "ChartWindowIntraday.StreamUnsubscribe", false);

                if (currentStreamer != null)
                {
                    try
                    {
                        if (PRIRONOR.Util.MTLogging.Level(SUB_LOG_LEVEL))
                            Trace.WriteLine(string.Format("ChartWindowIntraday.StreamUnsubscribe CurrentStreamer.Unsubscribe({0}, {1})", symbol.Symbol, subID), "~INF~");

                        // The symbol passed in, not rec.Symbol, is deleted under the shared sub
                        // ID. A failure is shown to the user, and the method still writes its end
                        // trace.
                        currentStreamer.SymbolDelete(symbol, subID, StreamerSymbolSubType.Ticks);
                    }
                    catch (Exception e)
                    {
                        MTErrorObj mterr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, e, null);
                        MTError.AddError(mterr);
                    }
                }
            }

            if (PRIRONOR.Util.MTLogging.Level(SUB_LOG_LEVEL))
                Trace.WriteLine("ChartWindowIntraday.StreamUnsubscribe(" + rec.Symbol.Symbol + "), END StreamID=" + rec.StreamerID + " PortID=" + rec.PortID + " Form=" + this.SafeText + ")", "~INF~");
        }



        /// <summary>
        /// Last caption that _setCaption wrote to Text. It lets an unchanged caption be skipped.
        /// </summary>
        private string lastCaption = null;

        /// <summary>
        /// Builds the Clear drop-down: the shared clear-data entries wired to ribBtClear_Click,
        /// then a separator and an Auto-Backfill toggle.
        /// </summary>
        protected override void PopulateRibBtClear()
        {
            try
            {
                if (IsClosed || IsDisposed) return; // this seems to be happening sometimes - when app is loading up charts, where user is already in browser and they are scrolling up and down in the portfolio

                // ribBtClear_Click reads each clicked item's Tag as the number of days to clear.
                RibbonAppMenuHandler.CreateClearDataMenu(ribBtClear.Items, new System.EventHandler(ribBtClear_Click), null, true, this.Ribbon);

                ribBtClear.Items.Add(new RibbonSeparator());

                RibbonToggleButton bt = new RibbonToggleButton() { Text = MTTranslate.Main.GetMiscString("CHART_AUTOBFAFTERCLEAR", "Auto-Backfill after Clear") };
                bt.Name = "AUTOBACKFILL";
                bt.SelectableInListItem = true;
                bt.CanBeAddedToQat = false;
                bt.Pressed = this.BackfillAfterClear;
                // The toggle flips BackfillAfterClear and shows the new value on the button
                // itself.
                bt.Click += (sender, e) =>
                {
                    BackfillAfterClear = !BackfillAfterClear;
                    (sender as RibbonToggleButton).Pressed = BackfillAfterClear;
                };
                ribBtClear.Items.Add(bt);

                // The grip handle is shown only when the list holds more items than
                // MaxDropDownItems.
                ribBtClear.GripHandleVisible = ribBtClear.Items.Count > ribBtClear.MaxDropDownItems;
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, e, null);
            }
        }


        /// <summary>
        /// Translated "Price Display" prefix with a trailing colon and space, rebuilt on each read.
        /// </summary>
        private static string LABEL_PortDisplayType { get { return MTTranslate.Main.GetMiscString("PRICEDISPLAY", "Price Display") + ": "; } }

        /// <summary>
        /// Rebuilds four price-display toggles (Value, Gain, Change, ChangePT) in one toggle group.
        /// Each is tagged with its enum value so RibPortDisplayType_Click can read it back. It then
        /// marks the current mode.
        /// </summary>
        protected override void PopulateRibPortDisplayType()
        {
            try
            {
                if (IsClosed || IsDisposed) return; // this seems to be happening sometimes - when app is loading up charts, where user is already in browser and they are scrolling up and down in the portfolio

                // Cleared first so repeated calls do not stack duplicate buttons.
                ribPortDisplayType.Items.Clear();
                RibbonToggleButton item = null;

                PortfolioChartDisplayType enumVal = PortfolioChartDisplayType.Value;
                item = new RibbonToggleButton() { Name = enumVal.ToString(), Text = EnumUtil.GetEnumString(enumVal), Tag = enumVal, SelectableInListItem = false, CanDepress = true, ToggleGroupName = "PortDisplayType" };
                item.Click += new EventHandler(RibPortDisplayType_Click);
                ribPortDisplayType.Items.Add(item);

                enumVal = PortfolioChartDisplayType.Gain;
                item = new RibbonToggleButton() { Name = enumVal.ToString(), Text = EnumUtil.GetEnumString(enumVal), Tag = enumVal, SelectableInListItem = false, CanDepress = true, ToggleGroupName = "PortDisplayType" };
                item.Click += new EventHandler(RibPortDisplayType_Click);
                ribPortDisplayType.Items.Add(item);

                enumVal = PortfolioChartDisplayType.Change;
                item = new RibbonToggleButton() { Name = enumVal.ToString(), Text = EnumUtil.GetEnumString(enumVal), Tag = enumVal, SelectableInListItem = false, CanDepress = true, ToggleGroupName = "PortDisplayType" };
                item.Click += new EventHandler(RibPortDisplayType_Click);
                ribPortDisplayType.Items.Add(item);

                enumVal = PortfolioChartDisplayType.ChangePT;
                item = new RibbonToggleButton() { Name = enumVal.ToString(), Text = EnumUtil.GetEnumString(enumVal), Tag = enumVal, SelectableInListItem = false, CanDepress = true, ToggleGroupName = "PortDisplayType" };
                item.Click += new EventHandler(RibPortDisplayType_Click);
                ribPortDisplayType.Items.Add(item);

                ribPortDisplayType.GripHandleVisible = ribPortDisplayType.Items.Count > ribPortDisplayType.MaxDropDownItems;

                // Presses the button that matches PortDisplayType and sets the drop-down caption.
                UpdateRibPortDisplayType();
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, e, null);
            }
        }

        /// <summary>
        /// Switches the price-display mode from a clicked toggle. Clicks on the current mode, or on
        /// items without a PortfolioChartDisplayType tag, are ignored. A real change reloads the
        /// charts and refreshes the ribbon.
        /// </summary>
        private void RibPortDisplayType_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem item = sender as RibbonItem;
                if (item == null || !(item.Tag is PortfolioChartDisplayType)) return;

                PortfolioChartDisplayType enumType = (PortfolioChartDisplayType)item.Tag;
                if (PortDisplayType == enumType) return;

                PortDisplayType = enumType;
                if (Charts != null) Charts.NewYAxisLabelWidth = 0; // recalc the labels
                // Rebuilds the charts with the new mode before the buttons are refreshed.
                LoadAndSetupCharts(true); 
                UpdateRibPortDisplayType();
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
            }
        }

        /// <summary>
        /// Presses the toggle whose Tag equals PortDisplayType and writes a label such as "Price
        /// Display: Gain". Buttons before the match are released, and the loop returns at the
        /// match, so buttons after it keep their state. If nothing matches, every toggle is
        /// released and the label is still written.
        /// </summary>
        private void UpdateRibPortDisplayType()
        {
            if (IsClosed || IsDisposed) return;

            PortfolioChartDisplayType displayType = PortDisplayType;
            string str = EnumUtil.GetEnumString(displayType);

            foreach (RibbonItem ri in ribPortDisplayType.Items)
            {
                if (!(ri is RibbonToggleButton))
                    continue;

                RibbonToggleButton item = ri as RibbonToggleButton;
                if (item.Tag is PortfolioChartDisplayType && (PortfolioChartDisplayType)item.Tag == displayType)
                {
                    item.Pressed = true;
                    ribPortDisplayType.Text = string.Format("{0}{1}", LABEL_PortDisplayType, str);
                    return;
                }

                item.Pressed = false;
            }

            ribPortDisplayType.Text = string.Format("{0}{1}", LABEL_PortDisplayType, str);
        }

        /// <summary>
        /// Clears stored data for the chart's symbol by the day count in the clicked item's Tag.
        /// The Tag may be a string to parse ("5" gives 5) or an int. Any other Tag, or a string
        /// that does not parse, does nothing.
        /// </summary>
        protected override void ribBtClear_Click(object sender, EventArgs e)
        {
            try
            {
                RibbonItem item = sender as RibbonItem;
                if (item == null) return;
                int daysToClear = 0;
                if (item.Tag is string)
                {
                    if (!int.TryParse((string)item.Tag, out daysToClear)) return;
                }
                else if (item.Tag is int)
                {
                    daysToClear = (int)item.Tag;
                }
                else return;

                // Only a successful clear refetches the quote and, if BackfillAfterClear is set,
                // starts a backfill.
                if (MTSettings.ClearData(Symbol, daysToClear))
                {
                    // refetch quote data from streamer, if needed...
                    GetFullQuote(Symbol);

                    // auto backfill...
                    if (BackfillAfterClear)
                    {
                        Backfill();
                    }
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser, null, null, ex, null);
            }
        }


        /// <summary>
        /// Handles chart-specific menu actions and returns true when one was handled. Other actions
        /// go to the base class only while txtFixed is hidden. In every other case, including not
        /// loaded or no chart data, the result is false.
        /// </summary>
        public override bool MainAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
        {
            if (!IsLoaded || ChartData == null)
                return false;

            // Stamps the time of this user action for the auto-scroll logic.
            LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

            // The visible range and tick count are read once, before the switch, so the range
            // checks and the error message use the same values.
            int firstVisibleTickNum = FirstVisibleTickNum;
            int lastVisibleTickNum = LastVisibleTickNum;
            int numTicks = ChartData.Symbol.NumTicks;
            try
            {
                switch (menuAction)
                {
                    case MTShortcuts.Action.Chart_ClearData:
                        if (MTSettings.ClearData(Symbol, 0) && BackfillAfterClear)
                        {
                            Backfill();
                        }
                        return true;
                    case MTShortcuts.Action.Chart_SpikeRemovalHighView:
                        Debug.WriteLine(string.Format("ChartWindow.MainAction REQUESTED - {0} : FirstVisibleTickNum={1}, LastVisibleTickNum={2}, ChartData.Symbol.NumTicks={3}", menuAction, firstVisibleTickNum, lastVisibleTickNum, numTicks));
                        // Spike removal in view needs both visible tick numbers below the tick
                        // count. With 500 ticks, a view of 480..499 deletes, but a view of
                        // 480..500 only logs at level 10.
                        if (numTicks > firstVisibleTickNum && numTicks > lastVisibleTickNum)
                            ChartData.Symbol.DeleteHigh(firstVisibleTickNum, lastVisibleTickNum, false);
                        else if (PRIRONOR.Util.MTLogging.Level(10))
                            Debug.WriteLine(string.Format("ChartWindow.MainAction - {0}  - Values out of range: FirstVisibleTickNum={1}, LastVisibleTickNum={2}, ChartData.Symbol.NumTicks={3}", menuAction, firstVisibleTickNum, lastVisibleTickNum, numTicks));
                        return true;
                    case MTShortcuts.Action.Chart_SpikeRemovalLowView:
                        Debug.WriteLine(string.Format("ChartWindow.MainAction REQUESTED - {0} : FirstVisibleTickNum={1}, LastVisibleTickNum={2}, ChartData.Symbol.NumTicks={3}", menuAction, firstVisibleTickNum, lastVisibleTickNum, numTicks));
                        if (numTicks > firstVisibleTickNum && numTicks > lastVisibleTickNum)
                            ChartData.Symbol.DeleteLow(firstVisibleTickNum, lastVisibleTickNum, false);
                        else if (PRIRONOR.Util.MTLogging.Level(10))
                            Debug.WriteLine(string.Format("ChartWindow.MainAction - {0}  - Values out of range: FirstVisibleTickNum={1}, LastVisibleTickNum={2}, ChartData.Symbol.NumTicks={3}", menuAction, firstVisibleTickNum, lastVisibleTickNum, numTicks));
                        return true;
                    case MTShortcuts.Action.Chart_SpikeRemovalHighAll:
                        // The whole-series removals are skipped on an empty series.
                        if (numTicks > 0) ChartData.Symbol.DeleteHigh(false);
                        return true;
                    case MTShortcuts.Action.Chart_SpikeRemovalLowAll:
                        if (numTicks > 0) ChartData.Symbol.DeleteLow(false);
                        return true;
                    case MTShortcuts.Action.Global_RawData:
                        if (Symbols != null && Symbols.Count > 0)
                        {
                            // Distinct drops repeated entries, so each symbol opens one raw-data
                            // window. With no symbols, one window opens without a symbol. Both
                            // paths open at LastVisibleTickTime.
                            List<MTSymbol> symbols = Symbols.Distinct().ToList();
                            foreach (MTSymbol sym in symbols)
                            {
                                RawDataWindowBase.CreateInThread(typeof(RawDataWindow), sym, false, null, null, false, true, this.LastVisibleTickTime);
                            }
                        }
                        else
                            RawDataWindowBase.CreateInThread(typeof(RawDataWindow), null, false, null, null, false, true, this.LastVisibleTickTime);
                        return true;
                    case MTShortcuts.Action.Global_DetailedQuote:
                        if (Symbols != null && Symbols.Count > 0)
                        {
                            List<MTSymbol> symbols = Symbols.Distinct().ToList();
                            foreach (MTSymbol sym in symbols)
                            {
                                MTContentWindow.CreateInThread(typeof(MTDetailedQuote), sym, false, null, null, false, true, false);
                            }
                        }
                        else
                            MTContentWindow.CreateInThread(typeof(MTDetailedQuote), null, false, null, null, false, true, false);
                        return true;
                }

                // While txtFixed is visible, base actions are not run and the method falls through
                // to return false.
                if (!txtFixed.Visible)
                    return base.MainAction(menuAction, Symbols);
            }
            catch (Exception ex)
            {
                MTErrorObj.ErrorTypes errorType = MTErrorObj.ErrorTypes.Error;
                MTErrorObj.Severities severity = MTErrorObj.Severities.Medium;
                MTErrorObj.Actions action = MTErrorObj.Actions.ShowToUser;
                MTErrorObj err = new MTErrorObj(errorType, severity, action, null, null, ex, string.Format("ChartWindowIntraday - MainAction: menuAction={0}, firstVisibleTickNum={1}, lastVisibleTickNum={2}, ChartDataNumTicks={3}", menuAction, firstVisibleTickNum, lastVisibleTickNum, numTicks));
                MTError.AddError(err);
            }

            // Reached for unhandled actions while txtFixed is visible, and after an exception,
            // which is logged with the action and the visible range.
            return false;
        }

        #region Captions...

        /// <summary>
        /// Builds the window caption from the caption-style template, fills its placeholders with
        /// the symbol's current quote values, and writes it only when it differs from lastCaption.
        /// Without chart data, the caption is the symbol followed by " Chart".
        /// </summary>
        public override void _setCaption()
        {
            if (ChartData != null)
            {
                string caption = null;
                SymbolData sd = ChartData.Symbol;
                string displaySymbol = null;
                if (sd == null)
                    displaySymbol = Symbol == null ? "" : Symbol.DisplaySymbol;
                else
                    displaySymbol = sd.DisplaySymbol;

                ChartIntradayCaptionStyle style = MTSettings.CHART_IntradayCaptionStyle;
                // The account style needs trading on and an Account. Otherwise it falls back to
                // the symbol/last/bid/ask style, so <ACCOUNT> is never filled from a null Account.
                if (style == ChartIntradayCaptionStyle.AccountSymbol && (!TradingEnabled || Account == null))
                    style = ChartIntradayCaptionStyle.SymbolLastTypeBidAsk;

                // The style's enum string is the template that holds the <...> placeholders.
                caption = EnumUtil.GetEnumString(style);
                if (style == ChartIntradayCaptionStyle.AccountSymbol)
                {
                    caption = caption.Replace("<ACCOUNT>", Account.DisplayName).Replace("<SYMBOL>", displaySymbol);
                }
                else if (sd != null)
                {
                    // Prices are formatted with the symbol's crypto and BTC flags and its minimum
                    // tick size. Change for a portfolio uses the integer format. Change percent is
                    // the fraction times 100 in Dec2Format, so 0.0125 shows as 1.25% in the app
                    // culture.
                    bool isCrypto = ChartData.Symbol.IsCryptoCurrency;
                    bool isBTC = ChartData.IsBTC;
                    caption = caption
                        .Replace("<SYMBOL>", displaySymbol)
                        .Replace("<BID>", FormatLabel(isCrypto, isBTC, sd.Bid, sd.Bid, MTSettings.PriceFormat, true, true, 0, false, ChartData.Symbol.MinTickSize))
                        .Replace("<ASK>", FormatLabel(isCrypto, isBTC, sd.Ask, sd.Ask, MTSettings.PriceFormat, true, true, 0, false, ChartData.Symbol.MinTickSize))
                        .Replace("<LAST>", FormatLabel(isCrypto, isBTC, sd.Last, sd.Last, MTSettings.PriceFormat, true, true, 0, false, ChartData.Symbol.MinTickSize))
                        .Replace("<CHANGE>", sd.IsPortfolio ? sd.Change.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture) : FormatLabel(isCrypto, isBTC, sd.Change, sd.Change, MTSettings.PriceFormat, true, true, 0, false, double.MinValue))
                        .Replace("<CHANGE %>", (sd.ChangePT * 100).ToString(MTSettings.Dec2Format, MiscUtil.AppCulture) + "%")
                        .Replace("<VOLUME>", sd.Volume.ToString(MTSettings.IntegerFormat, MiscUtil.AppCulture))
                        .Replace("<PERIOD>", ChartPeriod.ToString())
                        .Replace("<FREQ>", ChartFreq.ToString());
                }
                else
                {
                    // Without SymbolData, only the symbol, period and frequency are shown, as
                    // "symbol (period/frequency)".
                    caption = string.Format("{0} ({1}/{2})", displaySymbol, ChartPeriod, ChartFreq);
                }

                // Text is set only on change and inside SuspendLayout/ResumeLayout(false), which
                // avoids layout work for identical captions.
                if (lastCaption != caption)
                {
                    lastCaption = caption;
                    SuspendLayout();
                    this.Text = caption;
                    ResumeLayout(false);
                }
            }
            else if (Symbol != null)
                this.Text = string.Format("{0} Chart", Symbol.DisplaySymbol);
        }

        #endregion



        #region Backfill Functions


        /// <summary>
        /// Rebuilds the Backfill split-button menu in this order: a label naming the source, OHLC
        /// and tick entries that the site supports, the "as" and "using" entries, then
        /// change-default and the Auto-Backfill toggle.
        /// </summary>
        protected override void PopulateRibBackfill(RibbonSplitButton button)
        {
            if (this.IsClosed || this.IsDisposed) return;

            string bfSourceID = MTSettings.DefaultBackfillSourceID; // should always be set...
            StreamerSymbolSubType bfType = MTSettings.DefaultBackfillType;

            SiteSettingsGeneric bfSite = null;
            string text = null;

            // reset to SMART, if we dont' find a site...
            bfSite = MTSettings.CurrentApp.GetSite(bfSourceID);
            // An unknown default source falls back to the SMART site, with OHLC as the default
            // type.
            if (bfSite == null)
            {
                bfSite = MTSettings.CurrentApp.GetSite("SMART");
                bfType = StreamerSymbolSubType.RefOHLC;
            }

            text = MTTranslate.Main.GetMiscString("SOURCE:", "Source: ") + bfSite.Name;

            // as a courtesy (especially for broker, since will be OHLC), deternmine the actual site this backfill will use...
            if (bfSite.ID == "SMART")
            {
                // For SMART, the source that would actually be used is resolved against the
                // current streamer and shown in brackets by its short name.
                string curStreamerID = GetCurrentStreamerID(StrSymbol);

                string _bfSource = GetBFSource("SMART", StreamerSymbolSubType.RefOHLC, StrSymbol, curStreamerID, false);
                SiteSettingsGeneric _bfSite = null;
                // If the resolved ID has no site, the SMART site itself is kept.
                if (_bfSource != null)
                    _bfSite = MTSettings.CurrentApp.GetSite(_bfSource) ?? bfSite;
                if (_bfSite != null)
                {
                    bfSite = _bfSite;
                    text += " (" + bfSite.ShortName + ")";
                }
            }

            RibbonButton item = null;
            // Clear the list...
            button.Items.Clear();
            // The menu is cleared and refilled on each call, starting with the source label.
            button.Items.Add(new RibbonLabel(text));


            // display backfill options as available...
            if (bfSite != null)
            {
                // Bold marks the default type: OHLC is bold for any default other than RefTicks,
                // and ticks are bold only for RefTicks.
                if ((bfSite as SiteSettingsGeneric).Supports(StreamerSymbolSubType.RefOHLC))
                {
                    item = new RibbonButton(MTTranslate.Main.GetMiscString("BACKFILLOHLC", "Backfill with OHLC data"));
                    if (bfType != StreamerSymbolSubType.RefTicks)
                        item.Font = Paintbox.Font(Ribbon.Font, FontStyle.Bold);
                    // Only the OHLC entry takes the split button's shortcut keys.
                    item.ShortcutKeys = button.ShortcutKeys;
                    item.CanBeAddedToQat = false;
                    item.Click += new EventHandler(BackfillOHLC_Click);
                    button.Items.Add(item);
                }
                if ((bfSite as SiteSettingsGeneric).Supports(StreamerSymbolSubType.RefTicks))
                {
                    item = new RibbonButton(MTTranslate.Main.GetMiscString("BACKFILLTICK", "Backfill with TICK data"));
                    if (bfType == StreamerSymbolSubType.RefTicks)
                        item.Font = Paintbox.Font(Ribbon.Font, FontStyle.Bold);
                    item.CanBeAddedToQat = false;
                    item.Click += new EventHandler(BackfillTICK_Click);
                    button.Items.Add(item);
                }
            }

            // The "as" and "using" entries are added whatever the site supports, with the symbol
            // in their text.
            item = new RibbonButton();
            item.Text = string.Format(MTTranslate.Main.GetMiscString("BACKFILLAS", "Backfill {0} as ..."), Symbol);
            item.CanBeAddedToQat = false;
            item.Click += new EventHandler(BackfillAs_Click);
            item.ToolTip = "Backfill using data from a different symbol, or a differently formatted symbol";
            button.Items.Add(item);

            item = new RibbonButton();
            item.Text = string.Format(MTTranslate.Main.GetMiscString("BACKFILLUSING", "Backfill {0} Using ..."), Symbol);
            item.CanBeAddedToQat = false;
            item.Click += new EventHandler(BackfillUsing_Click);
            item.ToolTip = "Backfill using a Backfill source other than the default";
            button.Items.Add(item);

            button.Items.Add(new RibbonSeparator());



            // ALWAYS AVAILABLE
            item = new RibbonButton(MTTranslate.Main.GetMiscString("BF_CHANGESOURCE", "Change Default Source ..."));
            item.CanBeAddedToQat = false;
            item.Click += new EventHandler(BackfillChangeDefault_Click);
            item.CanBeAddedToQat = false;
            button.Items.Add(item);

            // Same Auto-Backfill toggle as in the Clear menu; both read and flip
            // BackfillAfterClear.
            RibbonToggleButton bt = new RibbonToggleButton() { Text = MTTranslate.Main.GetMiscString("CHART_AUTOBFAFTERCLEAR", "Auto-Backfill after Clear") };
            bt.Name = "AUTOBACKFILL";
            bt.SelectableInListItem = true;
            bt.CanBeAddedToQat = false;
            bt.Pressed = this.BackfillAfterClear;
            bt.Click += (sender, e) =>
            {
                BackfillAfterClear = !BackfillAfterClear;
                (sender as RibbonToggleButton).Pressed = BackfillAfterClear;
            };
            button.Items.Add(bt);
        }

        /// <summary>
        /// Both menu entries backfill from the default source and differ only in data type. The
        /// overridden Backfill then resolves SMART to an actual source.
        /// </summary>
        private void BackfillOHLC_Click(object sender, EventArgs e)
        {
            Backfill(MTSettings.DefaultBackfillSourceID, StreamerSymbolSubType.RefOHLC);
        }

        private void BackfillTICK_Click(object sender, EventArgs e)
        {
            Backfill(MTSettings.DefaultBackfillSourceID, StreamerSymbolSubType.RefTicks);
        }

        /// <summary>
        /// gets the current chart's streamer-id
        /// </summary>
        /// <returns></returns>
        private string GetCurrentStreamerID(string Symbol)
        {
            // Returns the streamer ID recorded for the given symbol string, falling back to the
            // record of the window's own Symbol, or null when neither has a record. The parameter
            // hides the Symbol property, which is why this.Symbol appears below.
            string ret = null;

            // first, get based on Symbol param
            ChartSubRec rec = null;
            if (!string.IsNullOrWhiteSpace(Symbol))
                rec = GetSymbolSub(new MTSymbol(Symbol));

            // next, try current recorded symbol...
            if (rec == null && this.Symbol != null)
                rec = GetSymbolSub(this.Symbol);

            if (rec != null)
                ret = rec.StreamerID;

            return ret;
        }


        /// <summary>
        /// Resolves SourceID through GetBFSource with the current streamer before handing off to
        /// the base backfill. GetBFSource receives !IsAuto as its last argument.
        /// </summary>
        public override void Backfill(string SourceID, StreamerSymbolSubType type = StreamerSymbolSubType.RefNone, string Symbol = null, string SymbolAs = null, bool IsAuto = false)
        {
            string curStreamerID = GetCurrentStreamerID(Symbol);
            SourceID = GetBFSource(SourceID, type, Symbol, curStreamerID, !IsAuto);

            if (SourceID == null)            // would be null, if SourceID, for some reason, is not found (note, it's really only intended to work with SMART source)
                return;

            base.Backfill(SourceID, type, Symbol, SymbolAs, IsAuto);
        }

        #endregion
        /// <summary>
        /// A frequency value of 0 is replaced by a default for its type: 1 second, 200 ticks, 10000
        /// points, 0.1 for percent-open and ATR, or a 0.25 box (as a historical chart's). The
        /// frequency is then read again. Other types are returned with 0.
        /// </summary>
        protected override ChartFrequency GetChartFreq()
        {
            ChartFrequency cf = base.GetChartFreq();
            if (cf.Value == 0)
            {
                switch (cf.FreqType)
                {
                    case MTChartFreqType.Seconds:
                        MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(1, cf.FreqType));
                        break;
                    case MTChartFreqType.Ticks:
                        MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(200, cf.FreqType));
                        break;
                    case MTChartFreqType.Points:
                        MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(10000, cf.FreqType));
                        break;
                    case MTChartFreqType.PercentOpen:
                        MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(0.1, cf.FreqType));
                        break;
                    case MTChartFreqType.ATR:
                        MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(0.1, cf.FreqType));
                        break;
                    case MTChartFreqType.Renko:
                        MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(.25, cf.FreqType));
                        break;
                }

                cf = base.GetChartFreq();
            }

            return cf;
        }

        #region Data Management/Calculations....



        /// <summary>
        /// Starts an automatic backfill for bfSymbol with the default source and type. It runs only
        /// when auto-backfill is enabled and a default source is set.
        /// </summary>
        protected override void AutoBackfill(string bfSymbol)
        {
            // Perform the auto-backfill..
            if (MTSettings.CHART_AutoBackfill && !string.IsNullOrEmpty(MTSettings.DefaultBackfillSourceID))
            {
                this.Backfill(MTSettings.DefaultBackfillSourceID, MTSettings.DefaultBackfillType, bfSymbol, IsAuto: true);
            }
        }


        #endregion

        #region ISubRecWin

        /// <summary>
        /// Explicit ISubRecWin members forward to the window's own WinID and SafeText.
        /// </summary>
        long ISubRecWin.WinID { get { return WinID; } }

        string ISubRecWin.SafeText { get { return SafeText; } }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The adjust-dividends ribbon control is hidden in this window.
            ribAdjustDividends.Visible = false;
        }


        /// <summary>
        /// Paints the bottom-axis grid from the lists filled by CalcVertGridAndLabels: session
        /// lines, day lines with their day/date text, time grid lines with labels, and a
        /// measured-interval marker. Lines decides what is painted. Session lines, day lines and
        /// the time grid need it true, while day/date text is written only when it is false.
        /// </summary>
        protected override void DrawVertGrid(Steema.TeeChart.Chart chart, Graphics3D g, bool Lines)
        {
            // Nothing is drawn without candles, or when all three line lists are empty.
            if (ChartData == null || ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0) return;
            if (GridLines.Count == 0 && DayLines.Count == 0 && SessionLines.Count == 0) return;

            Steema.TeeChart.Axis ax = chart.Axes.Bottom;
            g.Font = ax.Labels.Font;
            g.Font.Color = ChartColors.Text;
            g.Pen.Color = ChartColors.Grid;
            Rectangle rect = chart.AdjustedChartRect;


            // Right limit for session and grid lines, keeping them out of the padding reserved at
            // the right of the plot.
            int xMax = rect.Right - (chart.Chart.PAD_FOR_BEADS + chart.Chart.PAD_ON_THE_RIGHT);


            // Only the chart whose Tag is 0 writes text labels; the other charts draw lines only.
            bool AlignText = (int)chart.Tag == 0;

            // The text height and the width of a "00/00" sample set the spacing checks for day
            // labels.
            int TextHeight = Convert.ToInt32(g.TextHeight("0"));
            int TextWidth = Convert.ToInt32(g.TextWidth("00/00"));
            int textAsignadj = 0;
            // When there are no time labels, day labels move down one text height into the row the
            // time labels would use.
            if (GridLines.Count == 0 || GridNoLabels)
                textAsignadj += TextHeight;

            // Averages the pixel gap between consecutive day lines, from the middle of the list
            // onward, over up to 11 gaps. Example: 40 day lines give indices 20..30, so 11 gaps.
            // An average below 20 pixels switches to week-level drawing.
            int cnt = 0;
            double total = 0;
            // perform averages...
            for (int i = DayLines.Count / 2; i < Math.Min(DayLines.Count / 2 + 11, DayLines.Count); i++)
            {
                if (i > 0 && i < DayLines.Count)
                {
                    cnt++;
                    total += (DayLines[i].x - DayLines[i - 1].x);           // get the right avg space between two grid lines
                }
            }

            // take an action...
            bool HaventDrawnDayLines = false;
            // At least two gaps are needed before switching. In week mode, session lines are
            // skipped and day lines are thinned below.
            if (cnt > 1 && total / cnt < 20)
                HaventDrawnDayLines = true;
            else
                HaventDrawnDayLines = false;




            g.Pen.Color = ChartColors.Grid;
            g.Pen.Style = DashStyle.Solid;

            // Draw lines for Session Start/End times
            if (!HaventDrawnDayLines)
            {
                foreach (LineDrawn str in SessionLines)
                {
                    // Session lines are drawn only inside the plot and left of xMax; an x of -999
                    // is skipped.
                    if (str.x >= rect.Left && str.x <= rect.Right && str.x <= xMax) // this is Rect, align line to the QT screen
                    {
                        if (str.x != -999)
                        {
                            // A negative ExtraLength gives a 1-pixel pen, anything else 2 pixels.
                            if (str.ExtraLength < 0)
                                g.Pen.Width = 1;
                            else
                                g.Pen.Width = 2;

                            if (Lines)
                            {
                                // The session-line setting picks a full-height line or a 10-pixel
                                // tick at the top. Any other value draws nothing.
                                switch (MTSettings.CHART_SessionGridLines)
                                {
                                    case MTSettings.CHART_SessionGridLineStyle.Line:
                                        g.Line(str.x, 0, str.x, chart.Height);
                                        break;
                                    case MTSettings.CHART_SessionGridLineStyle.Tick:
                                        g.Line(str.x, 0, str.x, 10);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // ptr2 walks SessionLines backward alongside the day lines, pairing each day with its
            // session line.
            int ptr2 = SessionLines.Count - 1;

            // Draw lines to start day....
            // requires leading and trailing underlines...
            if (DayLines.Count == 0 || SessionLines.Count == 0) return;
            // True when the plot is taller than 2.5 text heights, which leaves room to stack the
            // two label strings.
            bool _2 = rect.Height > TextHeight * 125 / 50;
            // Once a day label falls back to shorter text, later labels keep the short form. The
            // flag is declared outside the pass loop, so it carries into the second pass.
            int Show2Strings = 0;
            // Pass 0 draws day lines and pass 1 writes text. xMin and the week-thinning state are
            // reset at the start of each pass.
            for (int iLoop = 0; iLoop < 2; iLoop++)     // 2 passes....
            {
                // xMin is the left edge of the last label placed. Walking right to left, a new
                // label must end before it.
                int xMin = rect.Right;
                int prevDOW = -1;
                LineDrawn prevDayLine = null;

                for (int idx = DayLines.Count - 1; idx >= 0; idx--)
                {
                    LineDrawn _str2 = DayLines[idx];
                    LineDrawn _tmp = SessionLines[ptr2];

                    // Moves ptr2 back past session lines that come after this day or have no
                    // candle (-1). It stops at index 0.
                    while (ptr2 > 0 && (_tmp.candleNum > _str2.candleNum || _tmp.candleNum == -1))
                    {
                        ptr2--;
                        _tmp = SessionLines[ptr2];
                    }

                    // A day line within one candle of its session line takes that session line's
                    // x, so the two coincide.
                    if (_tmp.candleNum != -1 && Math.Abs(_str2.candleNum - _tmp.candleNum) <= 1)
                    {
                        _str2.x = _tmp.x;
                    }


                    // Day lines right of the plot are skipped.
                    if (_str2.x > rect.Right)
                        continue;

                    // if want only weekdays
                    if (HaventDrawnDayLines)
                    {
                        // create day lines on particular days....
                        int curDOW = (int)_str2.date.DayOfWeek;
                        // Walking backward in week mode, the weekday normally falls; while it
                        // does, the day is remembered and skipped. When it rises, a week boundary
                        // was crossed, and the earliest remembered day of the later week is drawn
                        // instead. Example: Fri, Thu, ..., Mon, then the previous Fri draws the
                        // Monday line.
                        if (prevDOW != -1 && prevDOW > curDOW)
                        {
                            prevDayLine = _str2;
                            prevDOW = curDOW;
                            continue;
                        }

                        prevDOW = curDOW;
                        if (prevDayLine == null) continue;
                        _str2 = prevDayLine;
                    }

                    // first pass, draw lines in the right places...
                    if (iLoop == 0)
                    {
                        // Pass 0 draws lines only at valid x. The Line style spans the plot plus
                        // ExtraLength below it; the Tick style draws a 2-pixel mark around the
                        // bottom edge. Drawing errors are ignored.
                        if (_str2.x != -999)
                        {
                            g.Pen.Width = 1;
                            if (Lines)
                            {
                                try
                                {
                                    switch (MTSettings.CHART_SessionGridLines)
                                    {
                                        case MTSettings.CHART_SessionGridLineStyle.Line:
                                            g.Line(_str2.x, rect.Top, _str2.x, rect.Bottom + _str2.ExtraLength);
                                            break;
                                        case MTSettings.CHART_SessionGridLineStyle.Tick:
                                            g.Pen.Width = 2;
                                            g.Line(_str2.x, rect.Bottom - 20, _str2.x, rect.Bottom + _str2.ExtraLength + 30);
                                            break;
                                        default:
                                            break;
                                    }


                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    // Text is written only when Lines is false, and only on the second pass. The
                    // full text "str1 str2" needs its width plus MaxDOWWidth free before xMin;
                    // otherwise the shorter form is used if it fits.
                    if (AlignText)   // if chart is aligned on top
                    {
                        if (Lines == false)
                        {
                            // second pass, draw text only once...
                            if (Show2Strings == 0 && _str2.x + TextWidth + 2 + MaxDOWWidth <= xMin)
                            {
                                if (iLoop == 1)
                                    g.TextOut(_str2.x, rect.Bottom - TextHeight + TextDownOffset + textAsignadj, _str2.str1 + " " + _str2.str2);
                                xMin = _str2.x;
                            }
                            else if (_str2.x + TextWidth <= xMin)
                            {
                                // Shorter form: both strings stacked in two rows when the plot is
                                // tall enough, otherwise str1 alone.
                                Show2Strings = 1;
                                if (_2)
                                {
                                    if (iLoop == 1)
                                    {
                                        g.TextOut(_str2.x, rect.Bottom - (TextHeight * 2) + TextDownOffset + textAsignadj, _str2.str1);
                                        g.TextOut(_str2.x, rect.Bottom - TextHeight + TextDownOffset + textAsignadj, _str2.str2);
                                    }
                                }
                                else
                                {
                                    if (iLoop == 1)
                                        g.TextOut(_str2.x, rect.Bottom - TextHeight + TextDownOffset + textAsignadj, _str2.str1);
                                }

                                xMin = _str2.x;
                            }
                        }
                    }
                }
            }


            if (Lines)
            {
                if (DoNotShowTime == false)
                {
                    // dir and prevDate hold the x and time of the previous grid position, so each
                    // step can measure the span to the next one.
                    int dir = 0;
                    DateTime prevDate = new DateTime();
                    g.Pen.Color = ChartColors.Grid;
                    // The grid pen takes the bottom axis grid's dash settings, and the 1-pixel
                    // width is set before the style.
                    if (g.Pen.Style != DashStyle.Solid)
                        g.Pen.DashPattern = ax.Grid.DrawingPen.DashPattern;
                    g.Pen.DashCap = ax.Grid.DrawingPen.DashCap;
                    g.Pen.Width = 1;
                    g.Pen.Style = ax.Grid.DrawingPen.DashStyle;



                    // Runs one iteration past the last grid line. That extra step uses the right
                    // plot edge and the rightmost visible candle when the tick interval is shown.
                    if (GridLines.Count > 1)
                    {
                        for (int iLoop = 0; iLoop < GridLines.Count + 1; iLoop++)
                        {
                            LineDrawn _gridLine = null;
                            int curPos = 0;
                            DateTime curDate = new DateTime();
                            if (iLoop < GridLines.Count)
                            {
                                _gridLine = GridLines[iLoop];
                                // Grid lines outside the plot or right of xMax are skipped, and
                                // dir and prevDate are not moved for them.
                                if (_gridLine.x < rect.Left || _gridLine.x > rect.Right || _gridLine.x > xMax) // this is Rect, align line to the QT screen
                                    continue;

                                if (AlignText)
                                {
                                    bool str1IsSet = _gridLine.str1 != null;
                                    // A line is drawn at a labelled position and at up to two
                                    // unlabelled positions after it. Text is written only at
                                    // labelled positions whose text starts left of the plot's
                                    // right edge.
                                    if (str1IsSet || (iLoop > 0 && GridLines[iLoop - 1].str1 != null) || (iLoop > 1 && GridLines[iLoop - 2].str1 != null))
                                    {
                                        if (MTSettings.CHART_GridLinesVertical)
                                            g.Line(_gridLine.x, rect.Top, _gridLine.x, rect.Bottom + 3);
                                        if (str1IsSet && _gridLine.textx < rect.Right)
                                            g.TextOut(_gridLine.textx, rect.Bottom + 2, _gridLine.str1);
                                    }
                                }
                                else
                                {
                                    if (_gridLine.str1 != null || (iLoop > 0 && GridLines[iLoop - 1].str1 != null) || (iLoop > 1 && GridLines[iLoop - 2].str1 != null))
                                    {
                                        if (MTSettings.CHART_GridLinesVertical)
                                            g.Line(_gridLine.x, 0, _gridLine.x, chart.Height);
                                    }
                                }


                                curPos = _gridLine.x;
                                curDate = _gridLine.date;

                            }
                            else if (ShouldShowTickInterval)
                            {
                                // The final step measures to the right edge, using the time of the
                                // rightmost visible candle: ChartXMax floored and clamped to the
                                // candle range.
                                curPos = Charts[0].TheChart.Chart.AdjustedChartRect.Right;
                                int rightIndex = Math.Max(0, Math.Min(ChartData.ChartCandles.Count - 1, Convert.ToInt32(Math.Floor(Charts.ChartXMax))));
                                if (rightIndex >= 0 && rightIndex < ChartData.ChartCandles.Count)
                                {
                                    curDate = ChartData.ChartCandles[rightIndex].DTOrigTimeStamp;
                                }
                            }



                            if (AlignText && ShouldShowTickInterval)
                            {
                                if (dir == 0)
                                {
                                    // The first measured segment starts at the leftmost visible
                                    // candle (ChartXMin rounded up and clamped), with dir set to 1
                                    // as its x.
                                    int leftIndex = Math.Max(0, Math.Min(ChartData.ChartCandles.Count - 1, Convert.ToInt32(Math.Ceiling(Charts.ChartXMin))));
                                    if (leftIndex >= 0 && leftIndex < ChartData.ChartCandles.Count)
                                    {
                                        dir = 1;
                                        prevDate = ChartData.ChartCandles[leftIndex].DTOrigTimeStamp;
                                    }
                                }

                                if (dir != 0)
                                {
                                    // The span between positions, in ticks, picks the text. Under
                                    // a minute it shows as "45s", under an hour as "m:ss", and
                                    // under a day as "h:mm:ss". Longer spans show in days, and add
                                    // the whole span in rounded hours when the part past whole
                                    // days is under six minutes.
                                    long span = (curDate - prevDate).Ticks;
                                    string format;

                                    if (span < 600000000L)
                                        format = string.Format("{0}s", span / 10000000L);
                                    else if (span < 36000000000L)
                                        format = (new TimeSpan(span)).ToString("m\\:ss");
                                    else if (span < 864000000000L)
                                        format = (new TimeSpan(span)).ToString("h\\:mm\\:ss");
                                    else if (span % 864000000000L < 3600000000L)
                                        format = string.Format("{0}d{1}h", span / 864000000000L, Convert.ToInt32(Math.Round((span + 0L) / (double)36000000000L)));
                                    else
                                        format = string.Format("{0}d", span / 864000000000L);

                                    int w = Convert.ToInt32(g.TextWidth(format));
                                    // Centres the text between dir and curPos. Example: dir 100,
                                    // curPos 300 and width 40 give x 180 and x2 220. If x is not
                                    // more than dir + 3, the text is dropped and both arrow stubs
                                    // meet at the midpoint.
                                    int x = (curPos + dir - w) / 2;
                                    int x2 = x + w;
                                    int y = chart.Height - TextHeight / 2;

                                    if (x > dir + 3)
                                        g.TextOut(x, chart.Height - TextHeight, format);
                                    else
                                        x = x2 = (curPos + dir) / 2;


                                    // Two arrows are drawn at half text height: one from x back to
                                    // dir with its head at dir, and one from x2 to curPos with its
                                    // head at curPos. Each has a short vertical stroke by its
                                    // head.
                                    int x3 = dir;
                                    g.Pen.Style = DashStyle.Solid;
                                    Point[] p = 
                                    {
                                            new Point(x, y),
                                            new Point(x3, y),
                                            new Point(x3 + 3, y - 3),
                                            new Point(x3 + 3, y + 3),
                                            new Point(x3, y)
                                    }; 

                                    g.Polyline(p);
                                    g.Line(x3 + 2, y + 2, x3 + 2, y - 2);
                                    x3 = curPos;
                                    p = new Point[]
                                        {
                                            new Point(x2, y),
                                            new Point(x3, y),
                                            new Point(x3 - 3, y + 3),
                                            new Point(x3 - 3, y - 3),
                                            new Point(x3, y)
                                        };
                                    g.Polyline(p);
                                    g.Line(x3 - 2, y + 2, x3 - 2, y - 2);
                                }
                            }

                            // The current position becomes the start of the next measured segment,
                            // whether or not a marker was drawn.
                            dir = curPos;
                            prevDate = curDate;
                        }
                    }
                    g.Pen.Style = DashStyle.Solid;
                }
            }
        }

        /// <summary>
        /// Fills GridLines, DayLines and SessionLines for DrawVertGrid, choosing the time-based or
        /// the candle-based layout. It does nothing while GridLines already holds entries, so the
        /// lists must be cleared elsewhere before a new calculation. Errors are only logged.
        /// </summary>
        protected override void CalcVertGridAndLabels(Steema.TeeChart.Chart chart, Graphics3D g)
        {
            try
            {
                if (ChartData == null || ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0) return;
                // Time-based charts place grid lines by time arithmetic; the others step by candle
                // index.
                bool LineOn = ChartData == null || ChartData.ChartIsTimeBased;

                if (Charts == null || IsClosed) return;

                if (GridLines.Count > 0)
                    return;

                // XMin 0 with XMax 0 or double.MaxValue counts as an axis range not yet set, and
                // nothing is calculated.
                if (Charts.ChartXMin == 0 && (Charts.ChartXMax == double.MaxValue || Charts.ChartXMax == 0)) // not yet initted, so don't bother
                    return;

                if (LineOn)
                {
                    _calcVertGridAndLabelsTIMEBASED(chart, g);
                }
                else
                {
                    _calcVertGridAndLabelsNONTIMEBASED(chart, g);
                }
            }
            catch (Exception e)
            {
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, e, "DrawXL");
                MTError.AddError(err);
            }
        }

        /// <summary>
        /// Time-based layout. It picks a round label interval that fits the label width and builds
        /// day lines from DayLabels. It then walks each session right to left, placing grid lines
        /// and labels at that interval and resolving overlaps. Finally it extends grid and session
        /// lines into the padding right of the last candle, using the future session offsets.
        /// </summary>
        private void _calcVertGridAndLabelsTIMEBASED(Steema.TeeChart.Chart chart, Graphics3D g)
        {
            GridNoLabels = false;

            Steema.TeeChart.Axis ax = chart.Axes.Bottom;
            g.Font = ax.Labels.Font;
            Rectangle rect = chart.AdjustedChartRect;
            // The label width plus 10 percent is the least spacing a label needs.
            int width = TimeLabelWidth * 110 / 100;


            // get actual candle unit of resolution...
            long toOrigNum = Convert.ToInt64(width * (Charts.ChartXMax - Charts.ChartXMin) / rect.Width) * 10000;

            // Chart X units are ticks divided by 10000, so toOrigNum is the time one label width
            // covers, in ticks. Entries here are minutes (times 600000000 ticks). The first one
            // above toOrigNum is chosen, shifted by LabelAxisWidthAdjustment. Example: 50-pixel
            // labels and one hour over 600 pixels give 5 minutes; 5 is not above 5, so 10 is
            // chosen.
            int[] SecArr = new int[] { 1, 2, 5, 10, 15, 20, 30, 60, 90, 120, 180, 240, 300, 360, 420, 480, 540, 600 };
            bool found = false;

            int idx = 0;
            foreach (int i in SecArr)
            {
                if (toOrigNum < i * 600000000L)
                {
                    toOrigNum = SecArr[Math.Min(idx + LabelAxisWidthAdjustment, SecArr.Length - 1)] * 600000000L;
                    found = true;
                    break;
                }
                idx++;
            }

            // Spans longer than every entry get a 600-minute interval.
            if (!found)
            {
                toOrigNum = (long)600 * 600000000L;
                found = true;
            }

            // BottomTicksInterval holds the label interval in ticks for the loops below.
            BottomTicksInterval = toOrigNum;

            ChartData.GetChartMinMax(ref chartDataMin, ref chartDataMax);

            double ChartXMin = Charts.ChartXMin;
            // The left limit is not allowed below the data's own minimum.
            if (ChartXMin < chartDataMin / 10000) ChartXMin = chartDataMin / 10000;

            long rightOrigVal = Convert.ToInt64(Charts.ChartXMax);

            int leftMostDayLine = 0;	// used to extend into the area to the left....
            int leftMostDayLineBeforeXMin = -1;	// use so it is extended to left
            // Adds a day line for each visible day label. Labels left of the view only move
            // leftMostDayLine forward, and the scan stops at the first label past the right edge.
            for (int i = 0; i < ChartData.DayLabels.Count; i++)
            {
                ChartDataObject.DayLabel dm = ChartData.DayLabels[i];
                double thisDay = ChartData.ChartCandles[dm.CandleNum].Timestamp;
                if (thisDay > rightOrigVal)
                {
                    break;
                }

                if (thisDay < ChartXMin)
                {
                    leftMostDayLine = i;
                    continue;
                }

                int lineX = (chart.Axes.Bottom.CalcXPosValue(thisDay));
                if (leftMostDayLineBeforeXMin == -1) leftMostDayLineBeforeXMin = i;
                DayLines.Add(new LineDrawn(dm.DT, lineX, lineX, dm.DOW, dm.ShortDT));
                DayLines[DayLines.Count - 1].candleNum = dm.CandleNum;
            }

            // Create a line from Xmin to Minimum grid line
            if (leftMostDayLineBeforeXMin < 0) leftMostDayLineBeforeXMin = leftMostDayLine + 1; // take first value past left due to rounding issue down low
            // The last day label that starts before the view is pinned at the plot's left edge, so
            // the leftmost partial day is still named. When that index works out to 0, nothing is
            // pinned.
            if (leftMostDayLineBeforeXMin > 0)
            {
                ChartDataObject.DayLabel dm = ChartData.DayLabels[leftMostDayLineBeforeXMin - 1];
                int lineX = rect.Left;

                // insert at the front...
                DayLines.Insert(0, new LineDrawn(dm.DT, lineX, lineX, dm.DOW, dm.ShortDT));
            }


            // first, SessionLines can be out of order initially, so sort by candleNum
            if (SessionLines.Count > 1 && SessionLines[0].candleNum > SessionLines[1].candleNum)
                SessionLines.Reverse();

            // next, could possible be out of order due to hidden candles (from adjustments) so sort by date...
            SessionLines.Sort((x, y) => x.date.CompareTo(y.date));


            // Calculate pixels in minor grid spacing.....
            double pixSpacing = (double)toOrigNum / 10000 * rect.Width / (Charts.ChartXMax - Charts.ChartXMin);
            // Gives up when the chosen interval would put lines less than 6 pixels apart.
            if (pixSpacing < 6.0) return;


            // Stops if the view's left edge maps to no data offset.
            int off1 = ChartData.GetOffsetNumFromChart(Convert.ToInt64(ChartXMin) * 10000);
            if (off1 == -1) return;

            string tfmt = "HH:mm";
            int TextOffset;
            // Whole-hour intervals show "HH" and others "HH:mm". TextOffset, the sample's width
            // minus 2, is the label spacing used below.
            if ((toOrigNum % ((long)36000000000)) == 0)
            {
                TextOffset = Convert.ToInt32(g.TextWidth("00")) - 2;
                tfmt = "HH";
            }
            else
            {
                TextOffset = Convert.ToInt32(g.TextWidth("00:00")) - 2;
            }


            if (SessionLines.Count == 0) return;

            // Passed by reference to every UTCToLocal call below.
            int? seconds = null;
            // if last session line is not at XMax, make another session line...
            if (SessionLines[SessionLines.Count - 1].x < rect.Right)
            {
                // If the last session line sits left of the right edge, a closing line is added
                // just beyond it, with a candle number past the last candle. For session lines,
                // textx is read below as an index into ChartData.Offsets. This added line is only
                // ever a right boundary, so its textx is never used that way.
                SessionLines.Add(new LineDrawn(new DateTime(0), rect.Right + 5, 99999, null, null));
                SessionLines[SessionLines.Count - 1].candleNum = ChartData.ChartCandles.Count + 1;
            }

            #region Minor Grid Lines only if not flush (as data range > window range)


            // lastLeftCoord and lastXCoord hold the first and last labelled grid index of the
            // section handled just before, which lies to the right. cntCoords counts the labels
            // kept overall.
            int lastLeftCoord = -1;
            int lastXCoord = -1;
            int cntCoords = 0;
            int offStart = 0;

            bool firstPass = true;
            // Sections between neighbouring session lines are handled right to left; firstPass
            // marks the rightmost one.
            for (int sLine = SessionLines.Count - 1; sLine > 0; sLine--)
            {
                // offStart backs up five offsets per section, so the forward scan below starts
                // near the right place instead of at 0.
                offStart = Math.Max(0, offStart - 5);
                LineDrawn prevTimeLine = SessionLines[sLine - 1];
                LineDrawn thisTimeLine = SessionLines[sLine];

                // Let's not sign the label of anyhting thats less then an hour apart...
                int diffX = thisTimeLine.x - prevTimeLine.x;
                // Rough count of labels the section can hold. Example: 100 pixels wide with
                // TextOffset 30 gives (100 + 29) / 27 = 4. A section that can hold fewer than 2
                // gets no grid lines.
                int sectionsToDraw = (diffX + TextOffset - 1) / (TextOffset - 3);
                if (sectionsToDraw < 2)
                {
                    firstPass = false;
                    continue;
                }

                int start = -1;
                int end = -1;
                int countRight = 0;

                // main loop to draw the grid lines and labels...
                long ValueB = ChartData.Offsets[prevTimeLine.textx].OrigSessionStart;
                // For intervals of an hour or more, the session start is rounded up to a whole
                // hour (9:30 becomes 10:00) before aligning to the interval.
                if (BottomTicksInterval >= TimeSpan.TicksPerHour)
                    ValueB = (ValueB + TimeSpan.TicksPerHour - 1) / TimeSpan.TicksPerHour * TimeSpan.TicksPerHour;
                long StrM = MTChartUtil.AlignTimeStampToInterval(ValueB, prevTimeLine.date.Ticks, BottomTicksInterval, 1);

                // CLimit is the x of the last label in this section. A new label needs to be more
                // than TextOffset pixels past it; otherwise only an unlabelled line is added.
                int CLimit = -99999;
                // StrM steps in original time and MutEnd in chart time, and both advance by the
                // same interval.
                long MutEnd = ChartData.OrigToChart(StrM);

                while (true)
                {
                    bool foundOffset = false;
                    // Moves past offsets whose range ends at or before StrM. When it moves, StrM
                    // is recomputed from chart time so it lands inside the new offset.
                    while (offStart < ChartData.Offsets.Length && StrM >= ChartData.Offsets[offStart].OrigTo)
                    {
                        offStart++;
                        foundOffset = true;
                    }

                    // call off the inner loop if nothing is found
                    if (offStart == ChartData.Offsets.Length)
                        break;

                    if (foundOffset)
                    {
                        StrM = ChartData.ChartToOrig(MutEnd, false);
                    }

                    // A grid position at or beyond this section's right session line ends the
                    // section.
                    int coordinates = chart.Axes.Bottom.CalcXPosValue(Convert.ToDouble(MutEnd / 10000));

                    if (coordinates >= thisTimeLine.x)
                        break;

                    // Positions more than half a label width left of the plot are skipped, but the
                    // loop continues.
                    if (coordinates > -(TextOffset / 2))
                    {
                        if (coordinates > CLimit + TextOffset)
                        {
                            DateTime tm = TimeConvert.UTCToLocal(new DateTime(StrM), ref seconds);
                            string theTime = tm.ToString(tfmt);

                            GridLines.Add(new LineDrawn(new DateTime(StrM), coordinates, coordinates - TextOffset / 2, theTime, null));
                            countRight++;
                            end = GridLines.Count - 1;
                            if (start == -1)
                                start = end;

                            CLimit = coordinates;
                        }
                        else
                        {
                            GridLines.Add(new LineDrawn(new DateTime(StrM), coordinates, coordinates - TextOffset / 2, null, null));
                        }
                    }

                    StrM += BottomTicksInterval;
                    MutEnd += BottomTicksInterval;
                }


                // last grid line being close in coordinates to the first grid line of the section to the right, causes overlap. to prevent this, move or kill a gridline...
                if (lastLeftCoord != -1 && end != -1 && GridLines[end].x + TextOffset + 5 > GridLines[lastLeftCoord].x)
                {
                    // Fixes overlap with the section to the right. That section's first label
                    // moves right to clear this section's last label, if that still leaves room
                    // before its next line; otherwise this section's last label loses its text. If
                    // start and end then coincide, the grid line at start is removed.
                    int newX = GridLines[end].x + TextOffset + 5;
                    if (lastXCoord != lastLeftCoord && newX + TextOffset + 5 < GridLines[lastLeftCoord + 1].x)
                    {
                        GridLines[lastLeftCoord].x = newX;
                        GridLines[lastLeftCoord].textx = newX - TextOffset / 2;
                    }
                    else
                    {
                        GridLines[end].str1 = null;
                        countRight--;
                        end--;
                    }

                    if (end == start)
                    {
                        GridLines.RemoveAt(start);
                        start = -1;
                        end = -1;
                    }
                }

                // too few labels in a narrow section, so drop them...
                if (!firstPass && countRight <= 2 && sectionsToDraw < 4 && start > -1)
                {
                    // Apart from the rightmost section, a narrow section (fewer than 4 slots) with
                    // at most 2 labels keeps its lines but loses its text.
                    for (int mutIndex = start; mutIndex <= end; mutIndex++)
                    {
                        GridLines[mutIndex].str1 = null;	// reset count
                    }
                    countRight = 0;
                }



                lastLeftCoord = start;
                lastXCoord = end;
                cntCoords += countRight;


                firstPass = false;
            }
            // If labels average 2 or fewer per day, every time grid line is dropped and
            // GridNoLabels is set. Example: 3 day lines and 4 labels give 4 / 2 = 2, so they are
            // dropped.
            if ((double)cntCoords / Math.Max(1, (DayLines.Count - 1)) <= 2)
            {
                GridNoLabels = true;
                GridLines.Clear();
            }

            #endregion

            // -1 means no padding area. It is set below to the x of the last candle when padding
            // is on.
            TimePaddingStartX = -1;
            #region Latest Breather Area

            // A right padding area exists when time padding is on and measured by time, or bar
            // padding is on and measured by bars. Grid lines then continue past the last candle.
            if (ChartData.ChartIsTimeBased && ChartData.ChartCandles.Count > 0 &&
                ((AxisParams.XTimePadding > 0 && TimeBasedXPaddingByTime) || (!TimeBasedXPaddingByTime && AxisParams.XBarPadding > 0)))
            {
                // off2 is the chart-time end of the last data offset, and a session line is drawn
                // there.
                long off2 = ChartData.Offsets[ChartData.Offsets.Length - 1].Rollover;
                int EndPosition = chart.Axes.Bottom.CalcXPosValue(off2 / 10000);
                long newOrigStart = ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].OrigTimestamp;
                TimePaddingStartX = chart.Axes.Bottom.CalcXPosValue(newOrigStart / 10000);

                SessionLines.Add(new LineDrawn(new DateTime(off2), EndPosition, EndPosition, "str", null));

                // the first future session...
                long sessStart2 = ChartData.FutureOffset[0].OrigSessionStart;
                // Grid times in the padding follow the first future session, aligned from its
                // start (hour-rounded) to the last candle's time. They are then stepped back one
                // interval, because the loop adds one interval before first use.
                if (BottomTicksInterval >= TimeSpan.TicksPerHour)
                    sessStart2 = (sessStart2 + TimeSpan.TicksPerHour - 1) / TimeSpan.TicksPerHour * TimeSpan.TicksPerHour;
                long sessStart = MTChartUtil.AlignTimeStampToInterval(sessStart2, newOrigStart, BottomTicksInterval, 1);

                // wind back the start by one interval, then wind it up in the loop to draw the lines right after the last candle
                sessStart -= BottomTicksInterval;

                // for each grid line that has already been drawn,
                // find the one that's latest, and update the 'lastLineX' value based on where that last gridline is placed...
                // The lastLineX signifies the latest X already drawn - so the next line to-be-drawn needs to be placed at least 'TextOffset' from that lastly drawn session/grid-line...
                int lastLineX = 0;
                // Continues after the latest grid line already placed, and remembers that line's x
                // so new lines keep TextOffset clear of it.
                for (int i = 0; i < GridLines.Count; i++)
                    if (sessStart < GridLines[i].date.Ticks)
                    {
                        sessStart = GridLines[i].date.Ticks;
                        lastLineX = GridLines[i].textx + (TextOffset / 2);
                    }

                // continue with the same intervals as the regular chart, up to the end of the current session...
                while (true)
                {
                    // move right by one interval...
                    sessStart += BottomTicksInterval;

                    // Steps forward until the session end position or the plot's right edge is
                    // reached.
                    int sessStartX = chart.Axes.Bottom.CalcXPosValue(sessStart / 10000);

                    if (sessStartX >= EndPosition)
                        break;

                    if (sessStartX >= rect.Right)
                        break;

                    DateTime lineDT = TimeConvert.UTCToLocal(new DateTime(sessStart), ref seconds);
                    string ShowDate = lineDT.ToString(tfmt);
                    if (sessStartX - lastLineX > TextOffset)	// want more than 'TextOffset'-space between each of the lines that we draw
                    {
                        GridLines.Add(new LineDrawn(new DateTime(sessStart), sessStartX, sessStartX - TextOffset / 2, ShowDate, null));
                        lastLineX = sessStartX;
                    }
                }

                // the same, on the future sessions remaining...
                int overnCnt = 0;

                // for each of the sessions...
                for (int i = 0; i < ChartData.FutureOffset.Length; i++)
                {
                    // get the start of session time...
                    sessStart = ChartData.FutureOffset[i].OrigSessionStart;
                    // For each future session, grid times start at its start (hour-rounded for
                    // hourly intervals). They stop at its end, where a session line is added and
                    // off2 grows by the session length. Each time is placed at off2 plus the time
                    // since the session start.
                    sessStart2 = ChartData.FutureOffset[i].OrigSessionStart;
                    if (BottomTicksInterval >= TimeSpan.TicksPerHour)
                        sessStart2 = (sessStart2 + TimeSpan.TicksPerHour - 1) / TimeSpan.TicksPerHour * TimeSpan.TicksPerHour;

                    sessStart = MTChartUtil.AlignTimeStampToInterval(sessStart2, sessStart, BottomTicksInterval, 1);

                    // initialize sessStart to -1x the size of the resolution
                    sessStart -= BottomTicksInterval;	// Start here....

                    // overnSpacing is the pixel step between the first two lines of a session; it
                    // predicts later positions from EndPosition.
                    int overnSpacing = 0;
                    while (true)
                    {
                        // move ahead by one 'resolution' unit...
                        sessStart += BottomTicksInterval;

                        // at the end of the session, move the session line on and go to the next session...
                        if (sessStart >= ChartData.FutureOffset[i].OrigSessionEnd)
                        {
                            off2 += ChartData.FutureOffset[i].OrigSessionEnd - ChartData.FutureOffset[i].OrigSessionStart;

                            // get the conversion to end-of-chart-coords...
                            EndPosition = chart.Axes.Bottom.CalcXPosValue(off2 / 10000);

                            DateTime dt = new DateTime(off2);

                            // add the session-start line...
                            SessionLines.Add(new LineDrawn(dt, EndPosition, EndPosition, "", ""));

                            // finally, reset the overnCnt and lastLineX...
                            overnCnt = 0;
                            lastLineX = 0;
                            break;
                        }

                        // the X-value for the current step, for the time-value-to-pixel conversion...
                        int sessValX = chart.Axes.Bottom.CalcXPosValue((off2 + sessStart - ChartData.FutureOffset[i].OrigSessionStart) / 10000);

                        // if the pixel-conversion is already beyond the right side, stop
                        if (sessValX >= rect.Right)
                            break;

                        DateTime tm = TimeConvert.UTCToLocal(new DateTime(sessStart), ref seconds);
                        string ShowDate = tm.ToString(tfmt);

                        if (overnCnt == 1)
                            overnSpacing = sessValX - lastLineX;

                        // skip the step without drawing when there is not enough space...
                        if (overnCnt == 0 || EndPosition + overnSpacing * overnCnt - lastLineX >= TextOffset)
                        {
                            // This is here in the case that drawn session times come to close together but the grid lines are apart.
                            // Here we simply do not draw the last so that our session line can be nice and apart....
                            if (overnCnt == 0 && GridLines.Count > 0 && GridLines[GridLines.Count - 1].x > sessValX - TextOffset)
                            {
                                // The first line of a session drops the previous grid line if that
                                // line lies within TextOffset to its left.
                                GridLines.RemoveAt(GridLines.Count - 1);
                            }
                            GridLines.Add(new LineDrawn(new DateTime(sessStart), sessValX, sessValX - TextOffset / 2, ShowDate, null));
                            lastLineX = EndPosition + overnSpacing * overnCnt;
                        }

                        overnCnt++;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Candle-based layout. Label spacing is a whole number of candles wide enough for
        /// "HH:mm:ss", and day lines come from DayLabels by candle number. Each section between
        /// session lines that is wider than 1.5 label widths gets labels stepped across it.
        /// </summary>
        private void _calcVertGridAndLabelsNONTIMEBASED(Steema.TeeChart.Chart chart, Graphics3D g)
        {

            Steema.TeeChart.Axis ax = chart.Axes.Bottom;
            g.Font = ax.Labels.Font;
            Rectangle rect = chart.AdjustedChartRect;

            int width = Convert.ToInt32(g.TextWidth("00:00:00")) + 3;
            int minW = width;
            // The label width grows by half for each LabelAxisWidthAdjustment step and is then
            // rounded up to whole candles. Example: a 48-pixel label at 7 pixels per candle gives
            // (48 + 6) / 7 = 7 candles, so 49 pixels.
            width = Convert.ToInt32(g.TextWidth("00:00:00") * (1 + LabelAxisWidthAdjustment * 0.5)) + 3;
            int gridSpacing = Math.Max(ax.CalcSizeValue(1), 1);
            int labelSpacing = (width + gridSpacing - 1) / gridSpacing;
            width = labelSpacing * gridSpacing;

            // Here BottomTicksInterval is in candles: the label width scaled to the visible range,
            // at least 1.
            int minTotalSpace = Convert.ToInt32(width * (Charts.ChartXMax - Charts.ChartXMin) / rect.Width);
            minTotalSpace = Math.Max(minTotalSpace, 1);
            BottomTicksInterval = minTotalSpace;



            // seek to first candle, before the LeftMostDayLine index....
            double out2MinLeft = Charts.ChartXMin;

            int leftMostDayLine = 0;	// used to extend into the area to the left....
            int leftMostDayCandle = -1;	// use so it is extended to left

            // Day lines are built as in the time-based case, but placed by candle number instead
            // of timestamp. The last label before the view is pinned at the left edge.
            for (int i = 0; i < ChartData.DayLabels.Count; i++)
            {
                ChartDataObject.DayLabel dm = ChartData.DayLabels[i];
                if (dm.CandleNum > Charts.ChartXMax)
                    break;

                if (dm.CandleNum < out2MinLeft)
                {
                    leftMostDayLine = i;
                    continue;
                }
                int ax2 = (chart.Axes.Bottom.CalcXPosValue(dm.CandleNum));
                if (leftMostDayCandle == -1) leftMostDayCandle = i;
                DayLines.Add(new LineDrawn(dm.DT, ax2, ax2, dm.DOW, dm.ShortDT));
                DayLines[DayLines.Count - 1].candleNum = dm.CandleNum;
            }

            if (leftMostDayCandle < 0) leftMostDayCandle = leftMostDayLine + 1; // take first value past left due to rounding issue down low
            if (leftMostDayCandle > 0)
            {
                ChartDataObject.DayLabel dm = ChartData.DayLabels[leftMostDayCandle - 1];
                int ax2 = rect.Left;
                DayLines.Insert(0, new LineDrawn(dm.DT, ax2, ax2, dm.DOW, dm.ShortDT));
            }

            int? seconds = null;

            // walk the sections between session lines and label each one that is wide enough...
            SessionLines.Reverse();
            // SessionLines is reversed first. Each section runs from one line to the next, and the
            // last section runs to half a label width past the right edge.
            for (int sLine = 1; sLine <= SessionLines.Count; sLine++)
            {
                int leftX = SessionLines[sLine - 1].x;
                if (leftX < rect.Left) leftX = rect.Left + 1;
                int rightX = sLine == SessionLines.Count ? rect.Right + width / 2 : SessionLines[sLine].x;
                // Sections no wider than 1.5 label widths are left unlabelled.
                if (rightX == leftX || rightX - leftX <= width * 1.5)
                    continue;

                int labelX = leftX + width / 2;
                int nextCandle = 0;
                // Walks left to right and maps each pixel position to a candle. The candle is
                // clamped to the data and to at least nextCandle, and one candle past nextCandle
                // is pulled back to it.
                while (labelX < rightX - width + 3)
                {
                    int curCandle = Convert.ToInt32(Math.Min(Math.Max(0d, Math.Round(ax.CalcPosPoint(labelX))), (double)(ChartData.ChartCandles.Count - 1)));
                    if (curCandle == nextCandle + 1) curCandle = nextCandle;
                    curCandle = Math.Max(curCandle, nextCandle);
                    if (curCandle > ChartData.ChartCandles.Count - 1)
                        break;

                    // The candle's chart timestamp is turned back into real time by subtracting
                    // its offset. An offset index outside the range ends the whole calculation.
                    int off1 = ChartData.GetOffsetNumFromChart(ChartData.ChartCandles[curCandle].Timestamp * 10000);
                    if (off1 < 0 || off1 > ChartData.Offsets.Length) return;	// out of bounds...
                    long orig = (ChartData.ChartCandles[curCandle].Timestamp * 10000) - ChartData.Offsets[off1].Offset;

                    DateTime tm = TimeConvert.UTCToLocal(new DateTime(orig), ref seconds);
                    string str = tm.ToString("HH:mm:ss");
                    int coordinates = (chart.Axes.Bottom.CalcXPosValue(curCandle));
                    GridLines.Add(new LineDrawn(tm, coordinates, coordinates - minW / 2, str, null));
                    // The next label must be at least labelSpacing candles later and one label
                    // width further right.
                    nextCandle = curCandle + labelSpacing;
                    labelX = coordinates + width;
                }
            }
        }


        /// <summary>
        /// Sets the visible X range from the chart period. All-data or empty charts show the whole
        /// range, subject to the flush flags. Periods that belong on the right end at the data
        /// maximum and reach back by days, calendar time, time span or bar count. Other periods
        /// rebuild the range from the saved settings, converting it when the chart switched between
        /// time-based and candle-based. The result is then saved.
        /// </summary>
        protected override void DoPeriod(bool FullRecalc, bool FromDataObject)
        {
            if (ChartPeriod.PeriodType != ChartPeriod.PeriodCategory.AllData)
            {
                // A period other than all-data is not kept flush on both sides; flush right wins.
                if (SaveFlushRight) SaveFlushLeft = false;
            }

            if (ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.AllData || ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0)
            {
                double chartDataXMin = 0;
                double chartDataXMax = 0;
                // Candle-based charts use one X unit per candle.
                if (!ChartData.ChartIsTimeBased)
                    Charts.BarXCoordWidth = 1;
                Charts.GetWholeRange(ref chartDataXMin, ref chartDataXMax, AxisParams);
                // Flush right keeps the old view width, ending at the data maximum. When not flush
                // right, the old maximum is kept but clipped to the data. The left side follows
                // the same rules mirrored.
                if (FlushRight || ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.AllData)
                {
                    Charts.ChartXMax = chartDataXMax;
                    if (!FlushLeft && ChartPeriod.PeriodType != ChartPeriod.PeriodCategory.AllData)
                        Charts.ChartXMin = Math.Max(chartDataXMin, chartDataXMax - (OldXMax - OldXMin));
                    else
                        Charts.ChartXMin = chartDataXMin;
                }
                else
                    Charts.ChartXMax = Math.Min(OldXMax, chartDataXMax);
                if (FlushLeft || ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.AllData)
                {
                    Charts.ChartXMin = chartDataXMin;
                    if (!FlushRight && ChartPeriod.PeriodType != ChartPeriod.PeriodCategory.AllData)
                        Charts.ChartXMax = Math.Min(chartDataXMax, chartDataXMin + (OldXMax - OldXMin));
                    else
                        Charts.ChartXMax = chartDataXMax;
                }
                else
                    Charts.ChartXMin = Math.Max(OldXMin, chartDataXMin);
            }
            else if (ChartPeriodShouldBeOnTheRight(ChartPeriod))
            {
                double chartDataXMin = 0;
                double chartDataXMax = 0;
                if (!ChartData.ChartIsTimeBased)
                    Charts.BarXCoordWidth = 1;
                Charts.GetWholeRange(ref chartDataXMin, ref chartDataXMax, AxisParams);
                if (FlushRight || ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.AllData)
                {
                    Charts.ChartXMax = chartDataXMax;
                    if (!FlushLeft && ChartPeriod.PeriodType != ChartPeriod.PeriodCategory.AllData)
                        Charts.ChartXMin = Math.Max(chartDataXMin, chartDataXMax - (OldXMax - OldXMin));
                    else
                        Charts.ChartXMin = chartDataXMin;
                }
                else
                    Charts.ChartXMax = Math.Min(OldXMax, chartDataXMax);
                if (FlushLeft || ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.AllData)
                {
                    Charts.ChartXMin = chartDataXMin;
                    if (!FlushRight && ChartPeriod.PeriodType != ChartPeriod.PeriodCategory.AllData)
                        Charts.ChartXMax = Math.Min(chartDataXMax, chartDataXMin + (OldXMax - OldXMin));
                    else
                        Charts.ChartXMax = chartDataXMax;
                }
                else
                    Charts.ChartXMin = Math.Max(OldXMin, chartDataXMin);


                // When not flush right, the right edge is still moved to the data maximum here.
                if (!FlushRight)
                {
                    Charts.ChartXMax = chartDataXMax;
                }

                // Walks offsets back from the last one until DaysValue day-start offsets have been
                // passed; step ends one below the last one counted. Example: DaysValue 2, last
                // index 9, day starts at 7 and 3: step ends at 2, so step + 1 is the start of the
                // second day back.
                int step = ChartData.Offsets.Length - 1;						// find first eStep
                int CntDay = ChartPeriod.DaysValue;	// number of tStart sessions - Days not period...
                while (step >= 0 && CntDay > 0)
                {
                    if (ChartData.Offsets[step].StartDay) CntDay--;
                    step--;
                }
                // With fewer days than requested, step is clamped to 0.
                if (step < 0) step = 0;

                // start moves down from step to the nearest day-start offset.
                int start = step;
                while (!ChartData.Offsets[start].StartDay) start--;

                // Handle older date selected times first...
                // calculate when is a calendar day...tm
                double calc1 = 0;
                if (ChartData.ChartIsTimeBased)
                {
                    // Calendar period: the left edge is a local time of day (TimeValue) on the
                    // start offset's day, or on the step offset's day when that fits. It is
                    // converted back to UTC, then to chart time with the offset it falls in.
                    if (ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.Calendar)
                    {
                        DateTime tm = new DateTime(ChartData.Offsets[start].OrigFrom);    // start of aligned day...use the sessionstart field so that it ties into the begining of the day's bars....
                        DateTime tmp = new DateTime(ChartData.Offsets[step].OrigTo);
                        tm = TimeConvert.UTCToLocal(tm, ref DataUpdateConvertIndex);
                        tmp = TimeConvert.UTCToLocal(tmp, ref DataUpdateConvertIndex);
                        TimeSpan span = new TimeSpan(ChartPeriod.TimeValue.Ticks);	// stop interpreting user error...
                        DateTime calc;

                        if (tm.Date + span >= tm) calc = tm.Date + span;		// start of day
                        else if (tmp.Date + span <= tmp) calc = tmp.Date + span;	// previous day
                        else if (tm.Date + span < tm) calc = tm;
                        else calc = tmp.Date;

                        calc = TimeConvert.LocalToUTC(calc, ref DataUpdateConvertIndex);

                        while (calc.Ticks < ChartData.Offsets[step].OrigFrom && step > 0) step--; // make  sure that this is not too low...

                        calc1 = Convert.ToDouble(calc.Ticks + ChartData.Offsets[step].Offset) / 10000;

                        Charts.ChartXMin = Math.Max(calc1, chartDataXMin);
                    }
                    else if (ChartPeriod.Unit == ChartPeriod.PeriodUnit.Time)
                    {
                        // A time span with no days counts back from the right edge. With days, it
                        // counts back from the start of the DaysValue-th day.
                        if (ChartPeriod.DaysValue == 0)
                            calc1 = Charts.ChartXMax - ChartPeriod.TimeSpanValue.Ticks / 10000;
                        else
                        {
                            if (step + 1 > ChartData.Offsets.Length - 1) step = ChartData.Offsets.Length - 2; // in the case of an overflow. set back one unit...
                            calc1 = (ChartData.Offsets[step + 1].ChartFrom - ChartPeriod.TimeSpanValue.Ticks) / 10000;
                        }

                        // Non-candlestick charts move back another half candle in chart units
                        // (CandleSize / 20000).
                        if (ChartType != MTChartType.CandleStick) calc1 -= ChartData.CandleSize * 1.0 / 20000;			// One-half bars worth....for bar grafting only
                        Charts.ChartXMin = Math.Max(calc1, chartDataXMin);
                    }
                    else if (ChartPeriod.Unit == ChartPeriod.PeriodUnit.Bars)
                    {
                        // Bar period: BarsValue candles of CandleSize ticks each, in chart units.
                        // Example: 100 one-minute bars (600000000 ticks each) reach 6,000,000
                        // units, that is 100 minutes, back.
                        if (ChartPeriod.DaysValue == 0)
                            calc1 = Charts.ChartXMax - ChartPeriod.BarsValue * ChartData.CandleSize / 10000;
                        else
                        {
                            if (step + 1 > ChartData.Offsets.Length - 1) step = ChartData.Offsets.Length - 2; // in the case of an overflow. set back one unit...
                            calc1 = (ChartData.Offsets[step + 1].ChartFrom - ChartPeriod.BarsValue * ChartData.CandleSize) / 10000;
                        }

                        // Half a candle times HalfCandleMult is also subtracted.
                        calc1 -= HalfCandleMult * ChartData.CandleSize * 1.0 / 20000;			// One-half bars worth....
                        Charts.ChartXMin = Math.Max(calc1, chartDataXMin);
                    }
                }
                else if (!ChartData.ChartIsTimeBased)
                {
                    // Candle-based: calc1 is first a chart timestamp (a session start or the last
                    // candle's time) and is turned into a candle index below.
                    int cnt = Math.Max(Math.Min(ChartData.ChartCandles.Count - 1, Convert.ToInt32(Charts.ChartXMax)), 0);
                    if (ChartPeriod.DaysValue > 0)
                    {
                        if (step < ChartData.Offsets.Length - 1)
                            calc1 = ChartData.Offsets[step + 1].ChartFrom / 10000;			// one extra session....
                        else
                            calc1 = ChartData.Offsets[step].ChartFrom / 10000;			// one extra session....
                    }
                    else
                    {
                        calc1 = ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].Timestamp;
                    }
                    if (ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.Calendar)
                    {
                        DateTime tm = new DateTime(ChartData.Offsets[step].OrigFrom);    // start of aligned day..move up from session start
                        DateTime tmp = new DateTime(ChartData.Offsets[step].OrigTo);
                        tm = TimeConvert.UTCToLocal(tm, ref DataUpdateConvertIndex);
                        tmp = TimeConvert.UTCToLocal(tmp, ref DataUpdateConvertIndex);
                        TimeSpan span = new TimeSpan(ChartPeriod.TimeValue.Ticks);	// stop interpreting user error...
                        DateTime calc;

                        if (tmp.Date + span <= tmp) calc = tmp.Date + span;
                        else if (tm.Date + span >= tm) calc = tm.Date + span;		// start of day
                        else if (tm.Date + span < tm) calc = tm;
                        else calc = tmp;

                        calc = TimeConvert.LocalToUTC(calc, ref DataUpdateConvertIndex);
                        calc1 = Convert.ToDouble(calc.Ticks + ChartData.Offsets[step].Offset) / 10000;
                        Charts.ChartXMin = Math.Max(calc1, chartDataXMin);
                    }
                    else if (ChartPeriod.Unit == ChartPeriod.PeriodUnit.Time)
                        calc1 -= ChartPeriod.TimeSpanValue.Ticks / 10000;

                    // if chart is only has a few bars and doesnt fill..
                    cnt = Math.Max(Math.Min(ChartData.ChartCandles.Count - 1, Convert.ToInt32(OldXMin)), 0);

                    // Searches from the candle at the old left edge toward calc1 for the candle
                    // that contains it. Forward, it passes candles that end before calc1;
                    // backward, it passes candles that start at or after it.
                    if (calc1 != ChartData.ChartCandles[cnt].Timestamp)
                    {
                        int direction = calc1 > ChartData.ChartCandles[cnt].Timestamp ? 1 : -1;
                        if (direction == 1)
                        {
                            while (cnt < ChartData.ChartCandles.Count && calc1 > ChartData.ChartCandles[cnt].TimestampEnd)
                                cnt++;
                        }
                        else if (direction == -1)
                        {
                            while (cnt >= 0 && calc1 <= ChartData.ChartCandles[cnt].Timestamp)
                                cnt--;
                            if (cnt < 0 || calc1 > ChartData.ChartCandles[cnt].TimestampEnd)
                                cnt++;
                        }
                    }
                    // The index becomes the left edge, less HalfCandleMult times
                    // NonTimeBasedOffset and, for bar periods, less BarsValue candles.
                    calc1 = cnt - HalfCandleMult * NonTimeBasedOffset;

                    if (ChartPeriod.Unit == ChartPeriod.PeriodUnit.Bars)
                        calc1 -= ChartPeriod.BarsValue;			// back up # bars selected back from 0

                    // Clamped between -0.499 and the last candle index plus NonTimeBasedOffset.
                    Charts.ChartXMin = Math.Max(Math.Min(calc1, ChartData.ChartCandles.Count - 1 + NonTimeBasedOffset), -0.499);
                }




            }
            else
            {
                // Remaining periods: if the chart switched between time-based and candle-based,
                // the saved range is converted. Otherwise the range is rebuilt from the period and
                // the saved flush state.
                double chartDataXMin = 0;
                double chartDataXMax = 0;
                if (!ChartData.ChartIsTimeBased)
                    Charts.BarXCoordWidth = 1;
                Charts.GetWholeRange(ref chartDataXMin, ref chartDataXMax, AxisParams);
                if (SaveIsTimeBased != ChartData.ChartIsTimeBased)    // changed period type....
                {
                    // Switched to time-based: a window of the period's length (time span, or
                    // BarsValue candles) ends at the data maximum when flush right, starts at the
                    // data minimum when flush left, or otherwise ends at the saved end time
                    // converted to chart time. It is then clipped to the data.
                    if (ChartData.ChartIsTimeBased)
                    {
                        // Change to time-based...
                        if (ChartPeriod.Unit == ChartPeriod.PeriodUnit.Time)
                        {
                            if (SaveFlushRight)
                            {
                                Charts.ChartXMax = chartDataXMax;
                                Charts.ChartXMin = Charts.ChartXMax - ChartPeriod.TimeSpanValue.Ticks / 10000;
                            }
                            else if (SaveFlushLeft)
                            {
                                Charts.ChartXMin = chartDataXMin;
                                Charts.ChartXMax = Charts.ChartXMin + ChartPeriod.TimeSpanValue.Ticks / 10000;
                            }
                            else
                            {
                                // SaveChartXMin of -999 or SaveChartXMax of 0 means nothing was
                                // saved, so the data maximum is used.
                                if (SaveChartXMin == -999 || SaveChartXMax == 0)
                                    Charts.ChartXMax = chartDataXMax;
                                else
                                    Charts.ChartXMax = Math.Abs(ChartData.OrigToChart(SaveChartXTo)) / 10000;
                                Charts.ChartXMin = Charts.ChartXMax - ChartPeriod.TimeSpanValue.Ticks / 10000;
                            }

                        }
                        else
                        {
                            if (SaveFlushRight)
                            {
                                Charts.ChartXMax = chartDataXMax;
                                Charts.ChartXMin = Charts.ChartXMax - ChartPeriod.BarsValue * ChartData.CandleSize / 10000;
                            }
                            else if (SaveFlushLeft)
                            {
                                Charts.ChartXMin = chartDataXMin;
                                Charts.ChartXMax = Charts.ChartXMin + ChartPeriod.BarsValue * ChartData.CandleSize / 10000;
                            }
                            else
                            {
                                if (SaveChartXMin == -999 || SaveChartXMax == 0)
                                    Charts.ChartXMax = chartDataXMax;
                                else
                                    Charts.ChartXMax = Math.Abs(ChartData.OrigToChart(SaveChartXTo)) / 10000;
                                Charts.ChartXMin = Charts.ChartXMax - ChartPeriod.BarsValue * ChartData.CandleSize / 10000;
                            }

                        }
                        Charts.ChartXMax = Math.Min(Charts.ChartXMax, chartDataXMax);
                        Charts.ChartXMin = Math.Max(Charts.ChartXMin, chartDataXMin);
                    }
                    else
                    {
                        // Change to non-time based...
                        Charts.ChartXMin = chartDataXMin;
                        // Switched to candle-based: the saved timestamps are mapped to candle
                        // indices by scanning for the first candle at or after the saved minimum
                        // and the first after the saved maximum.
                        Charts.ChartXMax = chartDataXMax;

                        if (SaveChartXMin == -999 || SaveChartXMax == 0)
                        {
                            SaveXAxisSettings();
                        }

                        for (int i = 0; i < ChartData.ChartCandles.Count; i++)  // was count-1 changed...
                        {
                            long date1 = (ChartData.ChartCandles[i]).Timestamp;
                            if (date1 >= SaveChartXMin)
                            {
                                Charts.ChartXMin = i - 1 - NonTimeBasedOffset;
                                // Setting SaveChartXMin to double.MaxValue stops the left edge
                                // from matching again in later iterations.
                                SaveChartXMin = double.MaxValue;
                            }
                            if (date1 > SaveChartXMax)
                            {
                                Charts.ChartXMax = i - 1 + NonTimeBasedOffset; // out of range..
                                break;
                            }
                        }

                        // The period then overrides that mapping. A time span scans for the candle
                        // at the saved end minus the span (flush right) or past the saved start
                        // plus the span (flush left). A bar period counts BarsValue candles from
                        // the flush side or from the current right edge.
                        if (ChartPeriod.Unit == ChartPeriod.PeriodUnit.Time)
                        {
                            if (SaveFlushRight)
                            {
                                Charts.ChartXMax = chartDataXMax;
                                Charts.ChartXMin = chartDataXMin;
                                long tmp = (SaveChartXTo.Ticks - ChartPeriod.TimeSpanValue.Ticks) / 10000;
                                for (int i = ChartData.ChartCandles.Count - 1; i >= 0; i--)
                                {
                                    if (ChartData.ChartCandles[i].Timestamp <= tmp)
                                    {
                                        Charts.ChartXMin = i - NonTimeBasedOffset;
                                        break;
                                    }
                                }
                            }
                            else if (SaveFlushLeft)
                            {
                                Charts.ChartXMax = chartDataXMax;
                                Charts.ChartXMin = chartDataXMin;
                                long tmp = (SaveChartXFrom.Ticks + ChartPeriod.TimeSpanValue.Ticks) / 10000;
                                for (int i = 0; i < ChartData.ChartCandles.Count; i++)
                                {
                                    if (ChartData.ChartCandles[i].Timestamp > tmp)
                                    {
                                        Charts.ChartXMax = i - 1 + NonTimeBasedOffset;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (SaveFlushRight)
                            {
                                Charts.ChartXMax = chartDataXMax;
                                Charts.ChartXMin = Math.Floor(Charts.ChartXMax) - ChartPeriod.BarsValue - NonTimeBasedOffset;
                            }
                            else if (SaveFlushLeft)
                            {
                                Charts.ChartXMin = chartDataXMin;
                                Charts.ChartXMax = Math.Ceiling(Charts.ChartXMin) + ChartPeriod.BarsValue + NonTimeBasedOffset;
                            }
                            else
                            {
                                // Neither flush: keep the right edge and count back. If that would
                                // pass the data start, keep the left edge and count forward
                                // instead.
                                double tmp = Math.Floor(Charts.ChartXMax) - ChartPeriod.BarsValue - NonTimeBasedOffset;
                                if (tmp >= chartDataXMin) Charts.ChartXMin = tmp;
                                else
                                {
                                    double tmp2 = Math.Ceiling(Charts.ChartXMin) + ChartPeriod.BarsValue + NonTimeBasedOffset;
                                    Charts.ChartXMax = tmp2;
                                }
                            }
                        }
                        Charts.ChartXMax = Math.Min(Charts.ChartXMax, chartDataXMax);
                        Charts.ChartXMin = Math.Max(Charts.ChartXMin, chartDataXMin);
                    }
                }
                else if (ChartData.ChartIsTimeBased)
                {
                    // not changing status....
                    if (ChartPeriod.Unit == ChartPeriod.PeriodUnit.Time)
                    {
                        // Time-based, no switch, neither flush: a window of the span plus
                        // HalfCandleMult half candles ends at the current right edge. It shifts to
                        // start at the data minimum if it would begin before it, and is clipped to
                        // the data maximum.
                        if (!SaveFlushRight && !SaveFlushLeft)
                        {
                            // ChartXMin of 0 is treated as not set, and the saved range is
                            // restored first.
                            if (Charts.ChartXMin == 0)	// uninitted -ish...
                            {
                                Charts.ChartXMin = SaveChartXMin;
                                Charts.ChartXMax = SaveChartXMax;
                            }
                            Charts.ChartXMin = Charts.ChartXMax - (ChartPeriod.TimeSpanValue.Ticks + HalfCandleMult * ChartData.CandleSize / 2.0) / 10000.0;
                            if (Charts.ChartXMin < chartDataXMin)
                            {
                                Charts.ChartXMin = chartDataXMin;
                                Charts.ChartXMax = Charts.ChartXMin + (ChartPeriod.TimeSpanValue.Ticks + HalfCandleMult * ChartData.CandleSize / 2.0) / 10000.0;
                            }
                            if (Charts.ChartXMax > chartDataXMax)
                                Charts.ChartXMax = chartDataXMax;
                        }
                        else if (SaveFlushRight)
                        {
                            // Flush right ends the window at the data maximum; the flush-left
                            // branch below starts it at the data minimum.
                            Charts.ChartXMax = SaveFlushRight ? chartDataXMax : SaveChartXMax;
                            if (Charts.ChartXMax > chartDataXMax) Charts.ChartXMax = chartDataXMax;
                            Charts.ChartXMin = Charts.ChartXMax - (ChartPeriod.TimeSpanValue.Ticks + HalfCandleMult * ChartData.CandleSize / 2.0) / 10000.0;
                            if (Charts.ChartXMin < chartDataXMin) Charts.ChartXMin = chartDataXMin;
                        }
                        else
                        {
                            Charts.ChartXMin = chartDataXMin;
                            Charts.ChartXMax = Charts.ChartXMin + (ChartPeriod.TimeSpanValue.Ticks + HalfCandleMult * ChartData.CandleSize / 2.0) / 10000.0;
                            if (Charts.ChartXMax > chartDataXMax)
                                Charts.ChartXMax = chartDataXMax;
                        }
                    }
                    else
                    {

                        // Bar periods follow the same three cases with BarsValue candles of
                        // CandleSize each.
                        if (!SaveFlushRight && !SaveFlushLeft)
                        {
                            if (Charts.ChartXMin == 0)	// uninitted -ish...
                            {
                                Charts.ChartXMin = SaveChartXMin;
                                Charts.ChartXMax = SaveChartXMax;
                            }
                            Charts.ChartXMin = Charts.ChartXMax - ChartPeriod.BarsValue * ChartData.CandleSize / 10000;
                            if (Charts.ChartXMin < chartDataXMin)
                            {
                                Charts.ChartXMin = chartDataXMin;
                                Charts.ChartXMax = Charts.ChartXMin + ChartPeriod.BarsValue * ChartData.CandleSize / 10000;
                            }
                            if (Charts.ChartXMax > chartDataXMax)
                                Charts.ChartXMax = chartDataXMax;
                        }
                        else if (SaveFlushRight)
                        {
                            Charts.ChartXMax = SaveFlushRight ? chartDataXMax : SaveChartXMax;
                            if (Charts.ChartXMax > chartDataXMax) Charts.ChartXMax = chartDataXMax;
                            Charts.ChartXMin = Charts.ChartXMax - ChartPeriod.BarsValue * ChartData.CandleSize / 10000;
                            if (Charts.ChartXMin < chartDataXMin) Charts.ChartXMin = chartDataXMin;
                        }
                        else
                        {
                            Charts.ChartXMin = chartDataXMin;
                            Charts.ChartXMax = Charts.ChartXMin + ChartPeriod.BarsValue * ChartData.CandleSize / 10000;
                            if (Charts.ChartXMax > chartDataXMax)
                                Charts.ChartXMax = chartDataXMax;
                        }
                    }
                }
                else if (!ChartData.ChartIsTimeBased)
                {
                    // Candle-based with new data and not flush right: the range is left as it is,
                    // except that an XMax of 999999 restores the saved range.
                    if (!FullRecalc & FromDataObject && !SaveFlushRight)	// New data, adjust axis as necessary
                    {
                        if (Charts.ChartXMax == 999999)
                        {
                            Charts.ChartXMin = SaveChartXMin;
                            Charts.ChartXMax = SaveChartXMax;
                        }
                    }
                    else
                    {
                        // Bar data changed.
                        if ((SaveChartXMin == -999 || SaveChartXMax == 0) && (SaveFlushRight || SaveFlushLeft))
                        {
                            // Nothing saved but flush on one side: the range starts from the right
                            // half of the data, is saved, and flush left is switched off.
                            Charts.ChartXMin = (chartDataXMin + chartDataXMax) / 2;
                            Charts.ChartXMax = chartDataXMax;
                            SaveXAxisSettings();
                            SaveFlushLeft = false;
                        }
                        // Time-span periods on candle charts are forced flush right.
                        if (ChartPeriod.Unit == ChartPeriod.PeriodUnit.Time && !SaveFlushRight)
                        {
                            Charts.ChartXMax = chartDataXMax;
                            SaveXAxisSettings();
                            SaveFlushRight = true;
                        }
                        if (!SaveFlushRight && !SaveFlushLeft)
                        {
                            Charts.ChartXMin = chartDataXMin;
                            Charts.ChartXMax = chartDataXMax;
                            if (SaveChartXMin == -999 || SaveChartXMax == 0)
                            {
                                SaveXAxisSettings();
                            }
                            // Neither flush: the saved time range is mapped to candle indices as
                            // in the switch case, but with a strict "after" test on the left.
                            long Min = SaveChartXFrom.Ticks / 10000;
                            long Max = SaveChartXTo.Ticks / 10000;
                            for (int i = 0; i < ChartData.ChartCandles.Count; i++)
                            {
                                long s1 = ChartData.ChartCandles[i].Timestamp;
                                if (s1 > Min)
                                {
                                    Charts.ChartXMin = i - 1 - NonTimeBasedOffset;
                                    Min = long.MaxValue;
                                }
                                if (s1 > Max)
                                {
                                    Charts.ChartXMax = i - 1 + NonTimeBasedOffset; // out of range..
                                    break;
                                }
                            }
                        }

                        if (ChartPeriod.Unit == ChartPeriod.PeriodUnit.Time)
                        {
                            if (SaveFlushRight)
                            {
                                Charts.ChartXMax = chartDataXMax;
                                Charts.ChartXMin = chartDataXMin;
                                long tmp = (SaveChartXTo.Ticks - ChartPeriod.TimeSpanValue.Ticks) / 10000;
                                for (int i = ChartData.ChartCandles.Count - 1; i >= 0; i--)
                                {
                                    if (ChartData.ChartCandles[i].Timestamp <= tmp)
                                    {
                                        Charts.ChartXMin = i - NonTimeBasedOffset;
                                        break;
                                    }
                                }
                            }
                            else if (SaveFlushLeft)
                            {
                                Charts.ChartXMax = chartDataXMax;
                                Charts.ChartXMin = chartDataXMin;
                                long tmp = (SaveChartXFrom.Ticks + ChartPeriod.TimeSpanValue.Ticks) / 10000;
                                for (int i = 0; i < ChartData.ChartCandles.Count; i++)
                                {
                                    if (ChartData.ChartCandles[i].Timestamp > tmp)
                                    {
                                        Charts.ChartXMax = i - 1 + NonTimeBasedOffset;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (SaveFlushRight)
                            {
                                Charts.ChartXMax = chartDataXMax;
                                // Bar periods count BarsValue candles from the flush side, padded
                                // by HalfCandleMult times NonTimeBasedOffset.
                                Charts.ChartXMin = Math.Floor(Charts.ChartXMax) - ChartPeriod.BarsValue - HalfCandleMult * NonTimeBasedOffset;
                            }
                            else if (SaveFlushLeft)
                            {
                                Charts.ChartXMin = chartDataXMin;
                                Charts.ChartXMax = Math.Ceiling(Charts.ChartXMin) + ChartPeriod.BarsValue + HalfCandleMult * NonTimeBasedOffset;
                            }
                            else
                            {
                                double tmp = Math.Floor(Charts.ChartXMax) - ChartPeriod.BarsValue - HalfCandleMult * NonTimeBasedOffset;
                                if (tmp >= chartDataXMin) Charts.ChartXMin = tmp;
                                else
                                {
                                    double tmp2 = Math.Ceiling(Charts.ChartXMin) + ChartPeriod.BarsValue + HalfCandleMult * NonTimeBasedOffset;
                                    Charts.ChartXMax = tmp2;
                                }
                            }
                        }
                        Charts.ChartXMax = Math.Min(Charts.ChartXMax, chartDataXMax);
                        Charts.ChartXMin = Math.Max(Charts.ChartXMin, chartDataXMin);
                    }
                }
                // The flush flags finally pin the edges to the data limits, overriding the
                // branches above.
                if (SaveFlushRight) Charts.ChartXMax = chartDataXMax;
                if (SaveFlushLeft) Charts.ChartXMin = chartDataXMin;
            }
            // The resulting range is saved on every path through DoPeriod.
            SaveXAxisSettings();
        }

    }
}

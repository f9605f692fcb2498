/*
 * Shows stored price history for a symbol and keeps a live streaming-quote subscription for that
 * symbol and for the symbols its indicators use. UpdateStreamerSubscription compares the symbols
 * subscribed last time with the symbols needed now. It calls StreamUnsubscribe for each symbol no
 * longer needed and StreamSubscribe for each new one. Each subscription is stored as a ChartSubRec
 * keyed by symbol, and the window holds a single subscription ID per streamer that all of its
 * symbols share. Load, layout, symbol and settings events trigger that path, mostly through
 * UIPost. The rest builds the Clear and Backfill ribbon menus, schedules a daily auto-backfill on
 * a WinForms timer, replaces zero frequencies with defaults, lays out month or date labels on the
 * x axis, and picks the visible candle range for each period type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using C1.Win.C1SplitContainer;
using PRIRONOR.StoredData;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Util;
using MTUtil = PRIRONOR.Shared.MTUtil;
using PRIRONOR.Threaded;

namespace PRIRONOR
{
	/// <summary>
	/// Summary description for ChartWindowH.
	/// </summary>
	internal class ChartWindowHist : ChartWindow, ISubRecWin
	{
		/// <summary>
		/// Trace level for the subscription logging in this class; each trace is written only when
		/// MTLogging.Level reports this level as enabled.
		/// </summary>
		private const int SUB_LOG_LEVEL = 11;

		public ChartWindowHist()
			: this((MTLayoutBase)null)
		{
		}

		/// <summary>
		/// The parameterless constructor forwards here with a null layout. The backfill subtype is
		/// set to HistoricalData after the base constructor has run.
		/// </summary>
		public ChartWindowHist(MTLayoutBase _layout)
			: base(_layout)
		{
			this.ActiveBackfillSubType = StreamerSymbolSubType.HistoricalData;
		}

		public override string DisplayType
		{
			get { return "Historical Chart"; }
		}

		/// <summary>
		/// Keeps the Global_HistChart action out of this window's main popup menu. A new list is
		/// built on every read.
		/// </summary>
		public override List<MTShortcuts.Action> MainPopupMenuExcludeItems
		{
			get { var list = new List<MTShortcuts.Action>(); list.Add(MTShortcuts.Action.Global_HistChart); return list; }
		}

		/// <summary>
		/// Refresh period passed to streamer.Subscribe when this window first subscribes to a
		/// streamer. The setter clamps it to at least 1, so 0 or -5 becomes 1.
		/// </summary>
		private int _quoteRefreshPeriod = 10;

		public int StreamRefreshInterval
		{
			get { return _quoteRefreshPeriod; }
			set { _quoteRefreshPeriod = Math.Max(1, value); }
		}

		/// <summary>
		/// Holds one subscription ID per streamer ID for this window, and every symbol sent through
		/// that streamer reuses it. Entries are only added and read in this class and never
		/// removed, so the ID stays after single symbols are unsubscribed.
		/// </summary>
		TDictionary<string, long> StreamSubID = new TDictionary<string, long>();     //StreamerID --> SubID.  Note that the SubID is the windows and not symbol specific.

		/// <summary>
		/// Re-entrancy guard. A nested call to UpdateStreamerSubscription made while one is already
		/// running does only the base call and then returns.
		/// </summary>
		private volatile bool inUpdateStreamerSubscription = false;
		/// <summary>
		/// Symbols subscribed by the last completed update. It is null before the first update,
		/// after an update made while live updates are switched off (chartSymbols stays null), and
		/// after an update that threw once the unsubscribe step had finished.
		/// </summary>
		private List<string> activeSubSymbols = null;

		/// <summary>
		/// Subscription records keyed by symbol string. There is at most one record per symbol, and
		/// AddSymbolSub replaces an existing record.
		/// </summary>
		TDictionary<string, ChartSubRec> _symbolSubs = new TDictionary<string, ChartSubRec>();


		public List<ChartSubRec> GetSymbolSubs()
		{
			return _symbolSubs.ValueList;
		}


		/// <summary>
		/// The old symbol is passed on so that it can be unsubscribed. Nothing happens here until
		/// the window is loaded; OnLoadCompleted makes the first subscription.
		/// </summary>
		protected override void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
		{
			base.OnSymbolChanged(oldSymbol, newSymbol);
			if (!IsLoaded) return;

			UpdateStreamerSubscription(oldSymbol, newSymbol, false);
		}

		protected override void OnLayoutLoaded()
		{
			base.OnLayoutLoaded();

			// The subscription runs when initial parameters are not yet set or when the window is
			// already loaded. A layout that arrives after InitSetParamsDone but before loading has
			// finished is left to OnLoadCompleted.
			UIPost((a) =>
			{
				if (!InitSetParamsDone || IsLoaded)
					UpdateStreamerSubscription(null, Symbol, false); //We don't know unsubscribe symbol because we're new
			}, null);
		}

		protected override void OnLoadCompleted(EventArgs e)
		{
			base.OnLoadCompleted(e);

			UIPost((a) =>
			{
				UpdateStreamerSubscription(null, Symbol, false); //We don't know unsubscribe symbol because we're new
			}, null);
		}

		protected override void MTSettings_ChartSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			base.MTSettings_ChartSettingsChanged(sender, e);

			try
			{
				// Live quotes are kept only while both settings are on. Turning either one off
				// removes every record through StreamUnsubscribe(). Only InvalidOperationException
				// is caught here, and the posted actions handle their own errors.
				if (MTSettings.CHART_ActiveQuoteSub && MTSettings.CHART_HistRealtimeUpdates)
				{
					UIPost((a) =>
					{
						UpdateStreamerSubscription(null, Symbol, false); //We don't know unsubscribe symbol because we're new
					}, null);
				}
				else
				{
					UIPost((a) =>
					{
						StreamUnsubscribe();
					}, null);
				}
			}
			catch (InvalidOperationException ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.Log, null, null, ex);
			}
		}



		/// <summary>
		/// The base call always receives IndOnly as false, whatever the caller passed.
		/// </summary>
		protected override void UpdateStreamerSubscription(MTSymbol oldSymbol, MTSymbol newSymbol, bool IndOnly = false)
		{
			base.UpdateStreamerSubscription(oldSymbol, newSymbol, false);

			if (inUpdateStreamerSubscription) return;

			inUpdateStreamerSubscription = true;
			List<string> chartSymbols = null;
			try
			{
				List<string> unsubSymbols = null,
					subSymbols = null;
				// allSubs is the set assumed to be subscribed now: the last active list plus the
				// old symbol, unless the old symbol is cash, a separator or already in the list.
				List<string> allSubs = new List<string>();
				if (activeSubSymbols != null) allSubs.AddRange(activeSubSymbols);
				if (oldSymbol != null && !oldSymbol.IsCash && !oldSymbol.IsSeparator
					&& !allSubs.Contains(oldSymbol.Symbol))
					allSubs.Add(oldSymbol.Symbol);

				//-----  Get information on what's currently subscribed, and what we need to subscribe to.
				if (!MTSettings.CHART_ActiveQuoteSub || !MTSettings.CHART_HistRealtimeUpdates)
					unsubSymbols = allSubs;
				else
				{
					// The needed set is made of the indicator symbols plus the new symbol. The new
					// symbol is left out if it is cash, a separator, already present, or found in
					// SDATA as a portfolio.
					chartSymbols = GetChartIndSymbols();
					if (newSymbol != null && !newSymbol.IsCash && !newSymbol.IsSeparator
						&& !chartSymbols.Contains(newSymbol.Symbol))
					{
						SymbolData sd = MTSettings.CurrentApp.SDATA.FindSymbolItem(newSymbol, true);
						if (sd == null || !sd.IsPortfolio)
							chartSymbols.Add(newSymbol.Symbol);
					}

					//  Remove sub symbols that will not be displayed on any ind display.
					unsubSymbols = allSubs.Except(chartSymbols).ToList();
					// The two differences split the work. Example: allSubs {A,B} and chartSymbols
					// {B,C} give unsub {A} and sub {C}, and B stays subscribed untouched.
					subSymbols = chartSymbols.Except(allSubs).ToList();

				}

				// When live updates are off, every symbol in allSubs is unsubscribed and
				// subSymbols stays null, so nothing is subscribed. Symbols without a record are
				// skipped inside StreamUnsubscribe.
				foreach (string us in unsubSymbols)	//  ---  UNSUBSCRIBE
				{
					StreamUnsubscribe(new MTSymbol(us));
				}
				// Cleared before subscribing. If a subscribe call throws, activeSubSymbols stays
				// null, and the next update rebuilds allSubs from the old symbol alone.
				activeSubSymbols = null;

				//-----  Subscribe as needed
				if (subSymbols != null)
				{
					// The preferred streamer comes from the new symbol's record if it has one.
					// Otherwise it comes from the first symbol in the loop that has a record, and
					// once found it is used for every remaining symbol.
					string preferredStreamerID = null;
					ChartSubRec ssr = GetSymbolSub(newSymbol);
					if (ssr != null) preferredStreamerID = ssr.StreamerID;

					foreach (string s in subSymbols)
					{
						MTSymbol sym = new MTSymbol(s);
						if (string.IsNullOrWhiteSpace(preferredStreamerID))
						{
							ChartSubRec ssr2 = GetSymbolSub(sym);
							if (ssr2 != null) preferredStreamerID = ssr2.StreamerID;
						}

						// ForceReconnect is true, so a streamer waiting to restart is resumed
						// before the symbol is added.
						StreamSubscribe(sym, preferredStreamerID, true);
					}
				}
				// chartSymbols includes symbols that were already subscribed before this call, so
				// this becomes the full needed set.
				activeSubSymbols = chartSymbols;

			}
			catch (Exception ex)
			{
				MTErrorObj myErr = new MTErrorObj(
					MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex);
				PRIRONOR.Util.MTError.AddError(myErr);
			}
			finally
			{
				inUpdateStreamerSubscription = false;
			}
		}



		/// <summary>
		/// Finds a streaming-quote streamer, preferring preferredStreamerID. It then gets or
		/// creates this window's subscription ID for that streamer, starts or resumes the streamer,
		/// adds the symbol, and records a ChartSubRec. A missing streamer or a zero subscription ID
		/// ends the call with only a trace.
		/// </summary>
		public void StreamSubscribe(MTSymbol newSymbol, string preferredStreamerID, bool ForceReconnect = false)
		{
			if (MTLogging.Level(SUB_LOG_LEVEL)) Trace.WriteLine(string.Format("ChartWindowHist.StreamSubscribe({0}, prefStreamID={1} ForceReconnect={2}) START InstanceID={3} Form={4})",
				newSymbol.Symbol, preferredStreamerID, ForceReconnect, this.InstanceID, SafeText), "~INF~");

			var foundID = MTSettings.CurrentApp.FindStreamer(newSymbol, StreamerSymbolSubType.StreamingQuotes, preferredStreamerID, false/*mustBeStreamer*/, false/*mustBeHistoricalSrc*/);
			// LookupSource is set from the found ID even when no streamer object is returned for
			// it.
			LookupSource = LookupSymbols.LookupSourceFromStreamerID(foundID);
			PRIRONOR.Streamer.Streamer streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(foundID, null, null, false, "ChartWindowHist.StreamSubscribe");

			if (streamer == null)
			{
				if (MTLogging.Level(SUB_LOG_LEVEL)) Trace.WriteLine(string.Format("ChartWindowHist.StreamSubscribe({0}, prefStreamID={1} ForceReconnect={2}) PROBLEM 1 !!! Streamer not found!! foundID={3} )",
					newSymbol.Symbol, preferredStreamerID, ForceReconnect, foundID), "~INF~");
				return;
			}

			//-----  Get Symbol Subscription
			var subID = StreamSubID.GetValueAddIfNotExist(foundID, () => { return streamer.Subscribe(StreamRefreshInterval, null); });

			// The ID read above comes from StreamSubID. streamer.Subscribe is called only the
			// first time this window uses this streamer ID.
			if (subID == 0)
			{
				if (MTLogging.Level(SUB_LOG_LEVEL)) Trace.WriteLine(string.Format("ChartWindowHist.StreamSubscribe({0}, prefStreamID={1} ForceReconnect={2}) PROBLEM 2 !!! SubID=0 for streamer={3} {4} )",
					newSymbol.Symbol, preferredStreamerID, ForceReconnect, streamer.StreamerID, streamer.InstanceID), "~INF~");
				return;
			}

			try
			{
				if (streamer.Status == StreamerStatus.Inited)  // Be sure Streamer is started
				{
					streamer.Start(false);
				}
				else if (ForceReconnect && streamer.Status == StreamerStatus.WaitRestart)
				{
					streamer.Resume();  //force a reconnect to guarantee to get the current symbols back lost during a Restart.
				}
				// Every symbol of this window on this streamer is added under the same shared
				// subID.
				streamer.SymbolAdd(new MTSymbol[] { newSymbol }, subID, StreamerSymbolSubType.StreamingQuotes);

				// Links the record to an open portfolio window that carries the symbol on this
				// streamer. The first one with active quotes is chosen, otherwise the first in the
				// list. PortID and priority are filled only when that window is an
				// MTContentWindow; otherwise they stay null and 0.
				List<IQuoteWindow> openPorts = MTSettings.CurrentApp.FindOpenPort(streamer.StreamerID, newSymbol.Symbol, true);

				ChartSubRec newRec = new ChartSubRec();
				newRec.Symbol = new MTSymbol(newSymbol);
				newRec.StreamerID = foundID;
				newRec.Win = this;
				newRec.PortID = null;
				newRec.PortSubPriority = 0;

				if (openPorts != null)
				{
					IQuoteWindow port = openPorts.FirstOrDefault(X => X.QuotesActive);
					if (port == null) port = openPorts[0];
					if (port is MTContentWindow)
					{
						newRec.PortID = (port as MTContentWindow).Symbol.Symbol;
						newRec.PortSubPriority = ChartSubRec.GetPortSubPriority(port);
					}
				}

				// Replaces any earlier record for the same symbol, so the stored streamer ID is
				// always the one from the latest subscribe.
				AddSymbolSub(newRec);
			}
			catch (Exception e1)
			{
				MTErrorObj myErr = new MTErrorObj(
					MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator, null, null, e1);
				PRIRONOR.Util.MTError.AddError(myErr);
			}

			if (MTLogging.Level(SUB_LOG_LEVEL)) Trace.WriteLine(string.Format("ChartWindowHist.StreamSubscribe({0}, foundID={1} subID={2}) END InstanceID={3} Form={4}",
				newSymbol.Symbol, foundID, subID, this.InstanceID, SafeText), "~INF~");
		}



		/// <summary>
		/// Unsubscribes every recorded symbol and empties the active list. The settings handler
		/// calls it when live updates are turned off.
		/// </summary>
		private void StreamUnsubscribe()
		{
			try
			{
				List<ChartSubRec> subList = GetSymbolSubs();
				foreach (ChartSubRec rec in subList)
				{
					StreamUnsubscribe(rec.Symbol);
				}
				activeSubSymbols?.Clear();
			}
			catch (Exception e1)
			{
				MTErrorObj myErr = new MTErrorObj(
					MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, e1);
				PRIRONOR.Util.MTError.AddError(myErr);
			}
		}



		/// <summary>
		/// The record is removed first, so a symbol with no record leaves the streamer untouched.
		/// The record is gone even if SymbolDelete later fails. The subscription ID is looked up by
		/// the record's streamer ID, and when there is no entry (0) no streamer call is made.
		/// </summary>
		public void StreamUnsubscribe(MTSymbol symbol)
		{
			ChartSubRec rec = GetSymbolSubAndRemove(symbol);
			if (rec == null) return;

			if (MTLogging.Level(SUB_LOG_LEVEL)) Trace.WriteLine("ChartWindowHist.StreamUnsubscribe(" + rec.Symbol.Symbol + "), START StreamID=" + rec.StreamerID + " PortID=" + rec.PortID + " Form=" + SafeText + ")", "~INF~");

			long subID = 0;
			StreamSubID.TryGetValue(rec.StreamerID, out subID);
			if (subID != 0)
			{
				PRIRONOR.Streamer.Streamer streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(rec.StreamerID, null, null, true, "ChartWindowHist.StreamUnsubscribe");
				if (streamer != null)
				{
					try
					{
						if (MTLogging.Level(SUB_LOG_LEVEL)) Trace.WriteLine($"ChartWindowHist.StreamUnsubscribe CurrentStreamer.Unsubscribe({symbol.Symbol}, {subID})", "~INF~");
						streamer.SymbolDelete(symbol, subID, StreamerSymbolSubType.StreamingQuotes);
					}
					catch (Exception e1)
					{
						MTErrorObj myErr = new MTErrorObj(
							MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
							MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator, null, null, e1);
						PRIRONOR.Util.MTError.AddError(myErr);
					}
				}
			}

			if (MTLogging.Level(SUB_LOG_LEVEL)) Trace.WriteLine("ChartWindowHist.StreamUnsubscribe(" + rec.Symbol.Symbol + "), END StreamID=" + rec.StreamerID + " PortID=" + rec.PortID + " Form=" + SafeText + ")", "~INF~");
		}



		/// <summary>
		/// Looks up a record by symbol string and returns null for a null symbol or an unknown
		/// symbol.
		/// </summary>
		public ChartSubRec GetSymbolSub(MTSymbol symbol)
		{
			ChartSubRec foundSub = null;
			if (symbol != null)
				_symbolSubs.TryGetValue(symbol.Symbol, out foundSub);
			return foundSub;

		}



		public ChartSubRec GetSymbolSubAndRemove(MTSymbol symbol)
		{
			if (symbol == null) return null;
			return _symbolSubs.GetValueAndRemove(symbol.Symbol);
		}



		public void ClearSymbolSubs()
		{
			_symbolSubs.Clear();
		}



		/// <summary>
		/// newRec.Symbol must be non-null, because its string is the key.
		/// </summary>
		public void AddSymbolSub(ChartSubRec newRec)
		{
			_symbolSubs.AddIfNotExistsElseUpdate(newRec.Symbol.Symbol, newRec);
		}


		/// <summary>
		/// Returns true when this class handles the action, and false when the window is not
		/// loaded, has no ChartData, or the handler threw. The visible tick range and tick count
		/// are read before the switch, so they describe the chart as it was before the action.
		/// </summary>
		public override bool MainAction(MTShortcuts.Action menuAction, List<MTSymbol> Symbols)
		{
			if (!IsLoaded || ChartData == null) return false;

			// Records the time of this user action for the auto-scroll logic.
			LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;


			int firstVisibleTickNum = FirstVisibleTickNum;
			int lastVisibleTickNum = LastVisibleTickNum;


			int origNumTicks = ChartData.Symbol.NumTicks;

			try
			{
				switch (menuAction)
				{
					case MTShortcuts.Action.Chart_ClearData:

						MTSettings.ClearHistData(Symbol);
						if (BackfillAfterClear)
						{
							Backfill();
						}
						return true;



					case MTShortcuts.Action.Global_HistData:
						if (Symbols != null && Symbols.Count > 0)
						{
							// Opens one HistDataWindow per distinct symbol, each positioned at
							// LastVisibleTickTime. With no symbols, a single window is opened with
							// a null symbol.
							var distinct = Symbols.Distinct().ToList();
							foreach (MTSymbol s in distinct)
							{
								RawDataWindowBase.CreateInThread(typeof(HistDataWindow), s, false, null, null, false, true, LastVisibleTickTime);
							}
						}
						else RawDataWindowBase.CreateInThread(typeof(HistDataWindow), null, false, null, null, false, true, LastVisibleTickTime);
						return true;


					case MTShortcuts.Action.Chart_SpikeRemovalHighView:
						// Spike removal over the view runs only when both visible indices are
						// non-negative. Otherwise it only writes a debug line and still returns
						// true.
						if (firstVisibleTickNum >= 0 && lastVisibleTickNum >= 0)
							ChartData.Symbol.DeleteHighHist(firstVisibleTickNum, lastVisibleTickNum);
						else
							if (MTLogging.Level(10)) Debug.WriteLine($"ChartWindow.MainAction - {menuAction}  - Values out of range: FirstVisibleTickNum={firstVisibleTickNum}, LastVisibleTickNum={lastVisibleTickNum}, ChartData.Symbol.NumTicks={origNumTicks}");
						return true;


					case MTShortcuts.Action.Chart_SpikeRemovalLowView:
						if (firstVisibleTickNum >= 0 && lastVisibleTickNum >= 0)
							ChartData.Symbol.DeleteLowHist(firstVisibleTickNum, lastVisibleTickNum);
						else
							if (MTLogging.Level(10)) Debug.WriteLine($"ChartWindow.MainAction - {menuAction}  - Values out of range: FirstVisibleTickNum={firstVisibleTickNum}, LastVisibleTickNum={lastVisibleTickNum}, ChartData.Symbol.NumTicks={origNumTicks}");
						return true;


					case MTShortcuts.Action.Chart_SpikeRemovalHighAll:
						// Spike removal over the whole history is skipped on an empty series.
						if (origNumTicks > 0)
							ChartData.Symbol.DeleteHighHist();
						return true;


					case MTShortcuts.Action.Chart_SpikeRemovalLowAll:
						if (origNumTicks > 0)
							ChartData.Symbol.DeleteLowHist();
						return true;


					default:
						return base.MainAction(menuAction, Symbols);
				}
			}
			catch (Exception e1)
			{
				MTErrorObj myErr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log,
					null, null, e1, $"ChartWindowHist - MainAction: firstVisibleTickNum={firstVisibleTickNum}, lastVisibleTickNum={lastVisibleTickNum}, ChartDataNumTicks={origNumTicks}");
				MTError.AddError(myErr);
			}

			return false;
		}


		/// <summary>
		/// The caption is the display symbol followed by period/frequency in parentheses and then
		/// the translated title. A null Symbol gives an empty first part.
		/// </summary>
		public override void _setCaption()
		{
			this.Text = string.Format("{0} ({1}/{2}) {3}",
				Symbol == null ? "" : Symbol.DisplaySymbol,
				ChartPeriod, ChartFreq,
				MTTranslate.Main.GetMiscString("WINTITLE_HISTCHART", "Hist. Chart"));
		}


		/// <summary>
		/// Rebuilds the Clear dropdown on each call: a bold Clear All button, a separator, and the
		/// auto-backfill toggle. The toggle flips BackfillAfterClear and mirrors the new value in
		/// Pressed. PopulateRibBackfill builds an equivalent toggle on the same property.
		/// </summary>
		protected override void PopulateRibBtClear()
		{
			if (IsClosed || IsDisposed) return;

			ribBtClear.Items.Clear();

			RibbonButton btClearAll = new RibbonButton()
			{
				Text = MTTranslate.Main.GetMiscString("CLEARDATA_ALL", "Clear All"),
				Name = "ClearAll",
				SelectableInListItem = false,
				CanBeAddedToQat = false
			};
			btClearAll.Font = new Font(Ribbon.Font.FontFamily, Ribbon.Font.Size, FontStyle.Bold);

			btClearAll.Click += new EventHandler(ribBtClear_Click);
			ribBtClear.Items.Add(btClearAll);

			ribBtClear.Items.Add(new RibbonSeparator());

			RibbonToggleButton btnAutoBackfill = new RibbonToggleButton()
			{
				Text = MTTranslate.Main.GetMiscString("CHART_AUTOBFAFTERCLEAR", "Auto-Backfill after Clear"),
				Name = "AUTOBACKFILL",
				SelectableInListItem = true,
				CanBeAddedToQat = false
			};
			btnAutoBackfill.Pressed = BackfillAfterClear;
			btnAutoBackfill.Click += (sender, e) =>
			{
				BackfillAfterClear = !BackfillAfterClear;
				(sender as RibbonToggleButton).Pressed = BackfillAfterClear;
			};
			ribBtClear.Items.Add(btnAutoBackfill);
		}


		/// <summary>
		/// Same steps as the Chart_ClearData action: clear the stored history for the current
		/// symbol, then backfill if the flag is set.
		/// </summary>
		protected override void ribBtClear_Click(object sender, EventArgs e)
		{
			try
			{
				MTSettings.ClearHistData(Symbol);

				if (BackfillAfterClear)
				{
					Backfill();
				}
			}
			catch (Exception e1)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator, null, null, e1);
			}
		}


		/// <summary>
		/// Backfills the current symbol from the default historical source. The last argument is
		/// false here, while AutoBackfill passes true.
		/// </summary>
		protected override void Backfill()
		{
			Backfill(MTSettings.DefaultHistBackfillSourceID,
				StreamerSymbolSubType.HistoricalData, null, null, false);
		}


		/// <summary>
		/// Resolves the source shown in the menu. It uses the configured default site, and falls
		/// back to the "SMART" site when none is configured or none is found. For SMART,
		/// GetBFSource is asked for the intraday source, and that site's short name is appended to
		/// the label.
		/// </summary>
		protected override void PopulateRibBackfill(RibbonSplitButton button)
		{
			if (IsClosed || IsDisposed) return;

			string defBackfillSourceID = MTSettings.DefaultHistBackfillSourceID;
			RScriptBase.SiteSettingsGeneric defBackfillSource = null;
			string defBackfillSourceStr = null;


			if (!string.IsNullOrWhiteSpace(defBackfillSourceID))
			{
				defBackfillSource = MTSettings.CurrentApp.GetSite(defBackfillSourceID);
			}

			if (defBackfillSource == null)
				defBackfillSource = MTSettings.CurrentApp.GetSite("SMART");


			// Requires one of the two lookups above to have returned a site, since Name is read
			// without a check.
			defBackfillSourceStr = MTTranslate.Main.GetMiscString("SOURCE:", "Source: ") + defBackfillSource.Name;
			if (defBackfillSource.ID == "SMART")
			{
				string bfSource = GetBFSource("SMART", StreamerSymbolSubType.IntradayData, StrSymbol, null, false);
				RScriptBase.SiteSettingsGeneric smartSrc = null;

				// If GetBFSource names a site that GetSite cannot find, the SMART site itself is
				// kept, and its short name is appended.
				if (bfSource != null) smartSrc = MTSettings.CurrentApp.GetSite(bfSource) ?? defBackfillSource;

				if (smartSrc != null)
				{
					defBackfillSource = smartSrc;
					defBackfillSourceStr += " (" + defBackfillSource.ShortName + ")";
				}
			}

			RibbonButton mnu = null;

			button.Items.Clear();
			button.Items.Add(new RibbonLabel(defBackfillSourceStr));

			if (defBackfillSource != null)
			{
				// The plain Backfill item appears only when the source supports historical data.
				// The "as ..." item appears whenever a source exists, and "Using ..." and "Change
				// Default Source" are always added.
				if (defBackfillSource.Supports(StreamerSymbolSubType.HistoricalData))
				{
					mnu = new RibbonButton(MTTranslate.Main.GetMiscString("BACKFILL", "Backfill"));
					mnu.Font = Paintbox.Font(Ribbon.Font, FontStyle.Bold);
					mnu.ShortcutKeys = button.ShortcutKeys;
					mnu.CanBeAddedToQat = false;
					mnu.Click += (sender, e) => { Backfill(); };
					button.Items.Add(mnu);
				}

				mnu = new RibbonButton();
				mnu.Text = string.Format(MTTranslate.Main.GetMiscString("BACKFILLAS", "Backfill {0} as ..."), Symbol);
				mnu.CanBeAddedToQat = false;
				mnu.Click += BackfillAs_Click;
				mnu.ToolTip = "Backfill using data from a different symbol, or a differently formatted symbol";
				button.Items.Add(mnu);
			}

			mnu = new RibbonButton();
			mnu.Text = string.Format(MTTranslate.Main.GetMiscString("BACKFILLUSING", "Backfill {0} Using ..."), Symbol);
			mnu.CanBeAddedToQat = false;
			mnu.Click += BackfillUsing_Click;
			mnu.ToolTip = "Backfill using a Backfill source other than the default";
			button.Items.Add(mnu);


			button.Items.Add(new RibbonSeparator());

			mnu = new RibbonButton(MTTranslate.Main.GetMiscString("BF_CHANGESOURCE", "Change Default Source ..."));
			mnu.CanBeAddedToQat = false;
			mnu.Click += BackfillChangeDefault_Click;
			mnu.CanBeAddedToQat = false;
			button.Items.Add(mnu);


			RibbonToggleButton btnAutoBackfill = new RibbonToggleButton()
			{
				Text = MTTranslate.Main.GetMiscString("CHART_AUTOBFAFTERCLEAR", "Auto-Backfill after Clear"),
				Name = "AUTOBACKFILL",
				SelectableInListItem = true,
				CanBeAddedToQat = false
			};
			btnAutoBackfill.Pressed = BackfillAfterClear;
			btnAutoBackfill.Click += (sender, e) =>
			{
				BackfillAfterClear = !BackfillAfterClear;
				(sender as RibbonToggleButton).Pressed = BackfillAfterClear;
			};
			button.Items.Add(btnAutoBackfill);

		}


		/// <summary>
		/// A zero frequency value is replaced with a default for its type, and the frequency is
		/// then read again. TimeFrame 0 becomes 1 Min, Bars 0 becomes 200, Points 0 becomes 10000,
		/// and Renko and PercentRange become 0.25. Other types keep 0.
		/// </summary>
		protected override ChartFrequency GetChartFreq()
		{
			var curFreq = base.GetChartFreq();

			if (curFreq.Value == 0)
			{
				switch (curFreq.FreqType)
				{
					case MTChartFreqType.TimeFrame:
						MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(1, MTChartFreqType.Min));
						break;
					case MTChartFreqType.Min:
					case MTChartFreqType.DailyBar:
					case MTChartFreqType.WeeklyBar:
					case MTChartFreqType.MonthlyBar:
						MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(1, curFreq.FreqType));
						break;
					case MTChartFreqType.Bars:
						MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(200, curFreq.FreqType));
						break;
					case MTChartFreqType.Points:
						MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(10000, curFreq.FreqType));
						break;
					case MTChartFreqType.Renko:
						MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(.25, curFreq.FreqType));
						break;
					case MTChartFreqType.PercentRange:
						MTChartUtil.SetChartFreq(_chartFreq, ChartType, new ChartFrequency(.25, curFreq.FreqType));
						break;
				}
				curFreq = curFreq = base.GetChartFreq();
			}

			return curFreq;
		}


		/// <summary>
		/// Runs only when auto backfill is on and a default source is configured. After
		/// backfilling, it aims the timer at today's date plus the session's UTC end time, moved
		/// forward one day at a time until it is in the future, plus 20 minutes. Example: at 22:00
		/// with a session end of 21:00, the target is tomorrow 21:00, so the interval is 23 h + 20
		/// min = 84,000,000 ms.
		/// </summary>
		protected override void AutoBackfill(string bfSymbol)
		{
			if (MTSettings.CHART_AutoHistBackfill && !string.IsNullOrEmpty(MTSettings.DefaultHistBackfillSourceID))
			{
				Backfill(MTSettings.DefaultHistBackfillSourceID, StreamerSymbolSubType.HistoricalData,
					bfSymbol, null, true);

				//Set next backfill call
				if (ChartData != null)
				{
					TimeFrame tf = ChartData.TimeFrame;
					if (tf != null)
					{
						nextAutoBackfillTime = MTSettings.UtcNowSynced.Date.AddTicks(tf.Session.UTCEnd.Ticks);
						while (nextAutoBackfillTime < MTSettings.UtcNowSynced) nextAutoBackfillTime = nextAutoBackfillTime.AddDays(1);

						AutoBackfillTimer.Stop();
						AutoBackfillTimer.Interval = (int)(nextAutoBackfillTime - MTSettings.UtcNowSynced).TotalMilliseconds + (20 * 60 * 1000);
						AutoBackfillTimer.Enabled = true;
						AutoBackfillTimer.Start();
					}
				}
			}
		}

		/// <summary>
		/// Stays MinValue until AutoBackfill schedules its first run.
		/// </summary>
		private DateTime nextAutoBackfillTime = DateTime.MinValue;
		private System.Windows.Forms.Timer _autoBackfillTimer = null;
		/// <summary>
		/// Created on first access, with the Tick handler attached once at creation. OnFormClosed
		/// disposes it and sets the field back to null.
		/// </summary>
		public System.Windows.Forms.Timer AutoBackfillTimer
		{
			get
			{
				if (_autoBackfillTimer == null)
				{
					_autoBackfillTimer = new System.Windows.Forms.Timer();
					_autoBackfillTimer.Tick += new EventHandler(_autoBackfillTimer_Tick);

				}
				return _autoBackfillTimer;
			}
		}
		/// <summary>
		/// Before the target time, the interval is re-aimed at the remaining time plus 10 s and the
		/// timer keeps running. At or after the target, AutoBackfill is posted, and it backfills
		/// and reschedules. Example: target 21:00 and a tick at 21:20 post the backfill.
		/// </summary>
		private void _autoBackfillTimer_Tick(object sender, EventArgs e)
		{
			if (IsDisposed || IsClosed) return;

			if (nextAutoBackfillTime == DateTime.MinValue || MTSettings.UtcNowSynced < nextAutoBackfillTime)
			{
				AutoBackfillTimer.Interval = (int)(nextAutoBackfillTime - MTSettings.UtcNowSynced).TotalMilliseconds + (10 * 1000);
			}
			else UIPost((a) => { if (IsDisposed || IsClosed) return; AutoBackfill(null); }, null);
		}

		/// <summary>
		/// Bid/ask lines are not drawn on this chart. The matching ribbon buttons are hidden in
		/// OnLoad.
		/// </summary>
		protected override void AddBidAsk()
		{
			//do nothing, not allowed
		}


		/// <summary>
		/// When Lines is true, draws a vertical line for each GridLines entry and, on the
		/// label-carrying chart, their labels and day-count spans between neighbouring lines.
		/// DayLines entries get lines only when Lines is true and labels only when it is false.
		/// Nothing is drawn without candles or without any grid or day lines.
		/// </summary>
		protected override void DrawVertGrid(Steema.TeeChart.Chart chart, Steema.TeeChart.Drawing.Graphics3D g, bool Lines)
		{
			if (! (ChartData != null && ChartData.ChartCandles != null) || ChartData.ChartCandles.Count == 0)
				return;
			

			int fonthgt = Convert.ToInt32(g.TextHeight("0"));
			if (GridLines.Count == 0 && DayLines.Count == 0) return;

			Steema.TeeChart.Axis xAxis = chart.Axes.Bottom;

			g.Font = xAxis.Labels.Font;
			g.Font.Color = ChartColors.Text;

			Rectangle rect = chart.AdjustedChartRect;			// Rectangle of actual drawing space for the chart
			// Charts whose Tag is 0 get labels and interval markers. Other charts get only lines,
			// drawn over their full height.
			bool doBigVersion = (int) chart.Tag == 0;

			int maxX = rect.Right - chart.Chart.PAD_FOR_BEADS - chart.Chart.PAD_ON_THE_RIGHT;		//Do not build out over the beads or right boudary

			if (Lines)  //Horizontal GridLine section
			{
				if (!DoNotShowTime)
				{
					g.Pen.Color = ChartColors.Grid; ;
					if (g.Pen.Style != 0) g.Pen.DashPattern = xAxis.Grid.DrawingPen.DashPattern;
					g.Pen.DashCap = xAxis.Grid.DrawingPen.DashCap;
					g.Pen.Width = 1;
					DateTime lastDate = new DateTime(0);
					int lastX = 0;
					if (GridLines.Count > 1)
					{
						// GridLines is stored right to left, so walking down from the last index
						// moves left to right. The extra pass at j = -1 uses the first chart's
						// right edge and the candle at ChartXMax as a final point, so the span
						// after the last grid line is also marked.
						for (int j = GridLines.Count - 1; j >= -1; j--)
						{
							LineDrawn ld = null;
							int x = 0;
							DateTime dt = new DateTime(0);
							if (j > -1)
							{
								ld = GridLines[j];
								g.Pen.Style = xAxis.Grid.DrawingPen.DashStyle;
								if (ld.x < maxX)
								{
									if (doBigVersion)
									{
										if (MTSettings.CHART_GridLinesVertical) g.Line(ld.x, rect.Top, ld.x, rect.Bottom);
										if (ld. str1 != null)
										{
											g.TextOut(ld.textx, rect.Bottom + 2, ld.str1);
										}
									}
									else
									{
										if (MTSettings.CHART_GridLinesVertical) g.Line(ld.x, 0, ld.x, chart.Height);
									}
								}
								x = ld.x;
								dt = ld.date;
							}
							else if (ShouldShowTickInterval)
							{
								var lastChart = Charts[0].TheChart;
								x = lastChart.Chart.AdjustedChartRect.Right;
								int lastTickIdx = Math.Max(0, Math.Min(ChartData.ChartCandles.Count - 1, Convert.ToInt32(Math.Floor(Charts.ChartXMax))));
								if (lastTickIdx >= 0 && lastTickIdx < ChartData.ChartCandles.Count)
								{
									dt = ChartData.ChartCandles[lastTickIdx].DTOrigTimeStamp;
								}
							}

							if (doBigVersion && ShouldShowTickInterval)
							{
								// On the first point, the previous position is seeded with the
								// first visible candle (ChartXMin) at x = 1, so the first span
								// starts at the plot's left.
								if (lastX == 0)
								{
									int firstTickIdx = Math.Max(0, Math.Min(ChartData.ChartCandles.Count - 1, Convert.ToInt32(Math.Ceiling(Charts.ChartXMin))));
									if (firstTickIdx >= 0 && firstTickIdx < ChartData.ChartCandles.Count)
									{
										lastX = 1;
										lastDate = ChartData.ChartCandles[firstTickIdx].DTOrigTimeStamp;
									}
								}
								if (lastX != 0 && x > lastX + 6 && dt > lastDate)
								{
									// Integer division truncates, so a gap of 30 days 23 hours
									// shows as "30d".
									string timeSpan = (((dt - lastDate).Ticks) / (24 * 60 * 60 * 10000000L)) + "d";  //Ticks per day.
									int width = Convert.ToInt32(g.TextWidth(timeSpan));

									// Centres the label between the two lines. Example: lastX 100,
									// x 300 and width 20 give firstMidX 190 and secondMidX 210.
									// Since 190 > 103 the text is drawn at 190. When the gap is
									// too narrow, no text is drawn and both shafts meet at the
									// centre.
									int firstMidX = x + lastX - width;
									firstMidX /= 2;
									int secondMidX = firstMidX + width;
									int yContainer = chart.Height - fonthgt / 2;
									if (firstMidX > lastX + 3)		//text goes in middle line is to the left.  Else we rise height and place it in line center, without drawing a line.
										g.TextOut(firstMidX, chart.Height - fonthgt, timeSpan);
									else
									{
										firstMidX = secondMidX = (x + lastX) / 2;
									}


									int item = lastX;
									g.Pen.Style = 0;
									// Draws the left shaft from the label to lastX with an
									// arrowhead pointing at lastX and a short bar just inside it.
									// The block below mirrors this toward x.
									Point[] currentPoints = new Point[] { new Point( firstMidX, yContainer), new Point(item, yContainer), new Point(item + 3, yContainer + 3), new Point(item + 3, yContainer - 3), new Point(item, yContainer) };
									g.Polyline(currentPoints);
									g.Line(item + 2, yContainer + 2, item + 2, yContainer - 2);

									item = x;
									currentPoints = new Point[] { new Point(secondMidX, yContainer), new Point(item, yContainer), new Point(item - 3, yContainer + 3), new Point(item - 3, yContainer - 3), new Point(item, yContainer) };
									g.Polyline(currentPoints);
									g.Line(item - 2, yContainer + 2, item - 2, yContainer - 2);
								}
							}
							lastX = x;
							lastDate = dt;

						}
					}
					g.Pen.Style = 0;
				}
			}
			// Day lines are solid: 1 px when ExtraLength is negative and 2 px otherwise. They
			// extend ExtraLength pixels below the plot bottom.
			g.Pen.Color = ChartColors.Grid;
			g.Pen.Style = 0;		//Solid
			foreach (LineDrawn ld in DayLines)
			{
				if (ld.x < maxX)
				{
					if (ld.x != -999)		//workaround for a Tee bug
					{
						if (ld.ExtraLength < 0) g.Pen.Width = 1;
						else g.Pen.Width = 2;

						if (Lines)
						{
							if (MTSettings.CHART_GridLinesVertical) g.Line(ld.x, rect.Top, ld.x, rect.Bottom + ld.ExtraLength);
						}
					}

					if (doBigVersion)
					{
						if (!Lines)
						{
							g.TextOut(ld.textx, rect.Bottom - fonthgt, ld.str1);
						}
					}
				}
			}
		}


		/// <summary>
		/// Builds GridLines only while it is empty, so results are reused until the list is cleared
		/// elsewhere. Spans of more than two months (excluding tick-advance chart types) get month
		/// labels when they fit. Otherwise, or when the month lines are too dense, it switches to
		/// short-date labels placed every few candles.
		/// </summary>
		protected override void CalcVertGridAndLabels(Steema.TeeChart.Chart chart, Steema.TeeChart.Drawing.Graphics3D g)
		{
			if (Charts == null || IsClosed) return;

			if (GridLines.Count > 0) return;
			if (! (ChartData != null && ChartData.ChartCandles != null) || ChartData.ChartCandles.Count == 0)
				return;

			double adj = 1.0 + LabelAxisWidthAdjustment;

			try
			{
				Steema.TeeChart.Axis xAxis = chart.Axes.Bottom;
				g.Font = xAxis.Labels.Font;

				Rectangle rect = chart.AdjustedChartRect;

				// Skips work while the axis range is unset (a 0 minimum with a 0 or MaxValue
				// maximum).
				if (Charts.ChartXMin == 0 && (Charts.ChartXMax == Double.MaxValue || Charts.ChartXMax == 0))
					return;


				// firstTick is the right edge (ChartXMax) and lastTick the left edge (ChartXMin),
				// both clamped to valid candle indices. The loops walk from right to left.
				int firstTick = Math.Max(Math.Min(Convert.ToInt32(Charts.ChartXMax), ChartData.ChartCandles.Count - 1), 0);
				int workingTickNum = firstTick;
				int lastTick = Math.Max(Convert.ToInt32(Charts.ChartXMin), 0);
				if (firstTick < 0 || firstTick >= ChartData.ChartCandles.Count) return;
				if (lastTick < 0 || lastTick >= ChartData.ChartCandles.Count) return;


				DateTime startDate = ChartData.ChartCandles[firstTick].DTTimeStamp;
				DateTime endDate = ChartData.ChartCandles[lastTick].DTTimeStamp;
				int startMonth = startDate.Year * 12 + startDate.Month;
				int endMonth = endDate.Year * 12 + endDate.Month;

				bool useDay = false;
				bool hasLines = false;
				if (ChartData.ChartType != MTChartType.RenkoTickAdv && ChartData.ChartType != MTChartType.ItemTickAdv && startMonth - endMonth > 2)		//Want to show at least two grid lines.
				{
					int monthMod = 1;
					// Grows monthMod until each step gets at least MaxMonthWidth*adj pixels, using
					// integer division. Example: width 600, 24 months and a limit of 40: 600/24 =
					// 25 is too small, so monthMod becomes 2, giving 600/12 = 50.
					while (monthMod < startMonth - endMonth && rect.Width / ((startMonth - endMonth) / monthMod) < MaxMonthWidth * adj)
					{
						monthMod++;
					}
					int prevMidPoint = 0;
					if (monthMod > 1) useDay = true;

					int standardWidth = 0;
					// Month lines are created only when every 4th month or denser fits and the
					// width adjustment is below 10.
					if (monthMod <= 4 && LabelAxisWidthAdjustment < 10)
					{
						hasLines = true;
						for (int i = startMonth; i >= endMonth; i = i - monthMod)
						{
							long tStamp = new DateTime((i - 1) / 12, ((i - 1) % 12) + 1, 1).Ticks / TimeSpan.TicksPerMillisecond;
							// Moves left to the candle that is the first at or after the month's
							// start. workingTickNum-1 stays valid because the loop stops at
							// lastTick.
							while (workingTickNum > lastTick)
							{
								if (tStamp <= ChartData.ChartCandles[workingTickNum].Timestamp && tStamp > ChartData.ChartCandles[workingTickNum - 1].Timestamp)
								{
									break;
								}
								workingTickNum--;
							}
							int xCoord = 0;
							// An exact timestamp match, or reaching the left end, uses the
							// candle's own x. Otherwise x is interpolated between the two
							// neighbours by time. Example: x 100 to 110 across 10 days, with the
							// month starting 4 days in, gives x 104.
							if (ChartData.ChartCandles[workingTickNum].Timestamp == tStamp || workingTickNum == lastTick) xCoord = xAxis.CalcXPosValue(workingTickNum);
							else
							{
								int prevXCoord = xAxis.CalcXPosValue(workingTickNum - 1);
								int curXCoord = xAxis.CalcXPosValue(workingTickNum);
								xCoord = Convert.ToInt32(prevXCoord + ((curXCoord - prevXCoord + 0.0) * (tStamp - ChartData.ChartCandles[workingTickNum - 1].Timestamp)) / (ChartData.ChartCandles[workingTickNum].Timestamp - ChartData.ChartCandles[workingTickNum - 1].Timestamp));
							}

							// Stops once a month line would fall left of the plot area.
							if (xCoord < rect.Left)
							{
								break;
							}


							int currMonth = (i - 1) % 12 + 1;
							string monthLbl = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(currMonth);
							GridLines.Add(new LineDrawn(new DateTime(0), xCoord, xCoord - Convert.ToInt32(chart.Graphics3D.TextWidth(monthLbl)) / 2, monthLbl, null));

							// standardWidth is the pixel distance between the first two month
							// lines. It stays 0 with fewer than two lines, which forces date
							// labels below.
							if (standardWidth == 0 && prevMidPoint != 0) standardWidth = prevMidPoint - xCoord;

							prevMidPoint = xCoord;
						}
					}
					if (standardWidth < ShortDateWidth * 4)	//need '06/28', four grid lines to overwrite.
						useDay = true;
				}

				// If month lines were made, they move to DayLines with labels 2 px right of each
				// line, and GridLines restarts with date labels.
				if (!useDay && LabelAxisWidthAdjustment < 8)
				{
					if (hasLines)
					{
						DayLines.Clear();
						DayLines.AddRange(GridLines);
						DayLines.ForEach(X => X.textx = X.x + 2);
						GridLines.Clear();
					}

					// Number of date labels that fit is the pixel span divided by
					// (MaxShortDateWidth*adj + 3), at least 1. The step in candles follows from
					// it. Example: 800 px with 53 px per label gives 15 labels, so 300 candles
					// give a step of 20.
					int midPoint = chart.Axes.Bottom.CalcPosValue(firstTick) - chart.Axes.Bottom.CalcPosValue(lastTick);
					midPoint = Convert.ToInt32(Math.Max(1,(midPoint / (MaxShortDateWidth * adj + 3))));	//Assume width of '06/28'

					var monthMod = Convert.ToInt32(Math.Max(Math.Ceiling((firstTick - lastTick) / (double)midPoint), 1));

					workingTickNum = firstTick;


					// Loops down to lastTick inclusive.
					while (workingTickNum > lastTick - 1)
					{
						string pt = ChartData.ChartCandles[workingTickNum].DTTimeStamp.ToString(ShortDateFormat);
						int xCoord = xAxis.CalcXPosValue(workingTickNum);
						GridLines.Add(new LineDrawn(ChartData.ChartCandles[workingTickNum].DTTimeStamp, xCoord, xCoord - Convert.ToInt32(chart.Graphics3D.TextWidth(pt)) / 2, pt, null));
						workingTickNum = workingTickNum - monthMod;
					}
				}
			}
			catch (Exception e1)
			{
				MTErrorObj myErr = new MTErrorObj(
					MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
					MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log,
					null, null, e1, "DrawXL");
				PRIRONOR.Util.MTError.AddError(myErr);
			}
		}



		//--------------------------
		protected override void DoPeriod(bool FullRecalc, bool FromDataObject)
		{
			// Sets Charts.ChartXMin/ChartXMax (candle indexes) for the current period type and
			// flush settings, then saves them through SaveXAxisSettings so the position can be
			// restored.
			LastKeyboardOrMouseAction_ForAutoScroll = MTUtil.UtcNowSynced;

			// For period types other than Num, flush right overrides flush left.
			if (ChartPeriod.PeriodType != ChartPeriod.PeriodCategory.Num)
				if (SaveFlushRight) SaveFlushLeft = false;

			// For Num periods or an empty series, the whole range is used. Otherwise the previous
			// width is kept, anchored at the flushed side. Example: dMin 0, dMax 500, old span 100
			// and FlushRight only give 400..500.
			if (ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.Num || ChartData.ChartCandles == null || ChartData.ChartCandles.Count == 0)
			{
				double dMin = 0;
				double dMax = 0;
				if (!ChartData.ChartIsTimeBased) Charts.BarXCoordWidth = 1;
				Charts.GetWholeRange(ref dMin, ref dMax, AxisParams);
				// chartXMin and chartXmax are used by SetupChartAxes routine to
				// set axis min and max for the chart Axis

				if (FlushRight || ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.Num)
				{
					Charts.ChartXMax = dMax;
					if (!FlushLeft && ChartPeriod.PeriodType != ChartPeriod.PeriodCategory.Num)
						Charts.ChartXMin = Math.Max(dMin, dMax - (OldXMax - OldXMin));
					else Charts.ChartXMin = dMin;
				}
				else Charts.ChartXMax = Math.Min(OldXMax, dMax);

				if (FlushLeft || ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.Num)
				{
					Charts.ChartXMin = dMin;
					if (!FlushRight && ChartPeriod.PeriodType != ChartPeriod.PeriodCategory.Num)
						Charts.ChartXMax = Math.Min(dMax, dMin + (OldXMax - OldXMin));
					else Charts.ChartXMax = dMax;
				}
				else Charts.ChartXMin = Math.Max(OldXMin, dMin);
			}
			else if (!FullRecalc && FromDataObject && SaveNumBars == ChartData.ChartCandles.Count)
			{
				// An incremental update with an unchanged candle count keeps the current range,
				// unless the 999999 marker shows it was never set.
				if (Charts.ChartXMax == 999999)        //No Data Charts - intialialize when symbol ID changes to non Data containing symbol.
				{
					Charts.ChartXMin = SaveChartXMin;
					Charts.ChartXMax = SaveChartXMax;
				}
			}
			else if (ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.All)		//All
			{
				// The right edge is dMax, and the left edge is the first candle after 1 January of
				// the last candle's year. If the last candle falls in the first two days of a
				// year, the previous year is used. Example: a last candle on 2 January 2024 starts
				// the view at 1 January 2023.
				double dMin = 0;
				double dMax = 0;
				if (!ChartData.ChartIsTimeBased) Charts.BarXCoordWidth = 1;
				Charts.GetWholeRange(ref dMin, ref dMax, AxisParams);

				// chartXMax and chartXMin are used by SetupChartAxes routine to
				// set axis max and min for the chart Axis
					Charts.ChartXMax = dMax;
				DateTime startDate = ChartData.ChartCandles[ChartData.ChartCandles.Count - 1].DTTimeStampEnd;
				DateTime start;
				if (startDate.DayOfYear < 3) start = new DateTime(startDate.Year - 1, 1, 1);
				else start = new DateTime(startDate.Year, 1, 1);
				int tempTickNum = ChartData.ChartCandles.Count - 1;
				long semiDate = start.Ticks / TimeSpan.TicksPerMillisecond;
				while (tempTickNum >= 0 && ChartData.ChartCandles[tempTickNum].Timestamp > semiDate) tempTickNum--;

				Charts.ChartXMin = tempTickNum + 1 - NonTimeBasedOffset;
			}
			else if ((!SaveFlushLeft && FullRecalc || SaveFlushRight) && ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.Yrs && ChartPeriod.Unit == ChartPeriod.PeriodUnit.DateTime)
			{
				// For year periods measured in dates, the right edge is dMax when flush right,
				// otherwise the last candle at or before SaveToTimestamp. The left edge is that
				// candle's end time minus the years, months and days.
				double dMin = 0;
				double dMax = 0;
				if (!ChartData.ChartIsTimeBased) Charts.BarXCoordWidth = 1;
				Charts.GetWholeRange(ref dMin, ref dMax, AxisParams);

				int tempTickNum = 0;
				if (SaveFlushRight)
				{
					Charts.ChartXMax = dMax;
					tempTickNum = ChartData.ChartCandles.Count - 1;
				}
				else
				{
					tempTickNum = ChartData.ChartCandles.Count - 1;
					while (tempTickNum >= 0 && ChartData.ChartCandles[tempTickNum].Timestamp > SaveToTimestamp) tempTickNum--;
					Charts.ChartXMax = tempTickNum + NonTimeBasedOffset;
				}

				if (tempTickNum < 0) tempTickNum = 0;
				DateTime endDate = ChartData.ChartCandles[tempTickNum].DTTimeStampEnd;
				DateTime StartTime;
				try
				{
					StartTime = endDate.AddYears(-ChartPeriod.YearsValue);
					StartTime = StartTime.AddMonths(-ChartPeriod.MonthsValue);
					StartTime = StartTime.AddDays(-ChartPeriod.DaysValue);
				}
				catch (Exception e1)
				{
					// A period that makes AddYears, AddMonths or AddDays leave the DateTime range
					// is logged, and the period is reset to one year.
					MTErrorObj.Actions ErrAction = MTErrorObj.Actions.Log;
					ErrAction |= MTErrorObj.Actions.ShowToUser;
					MTErrorObj myErr = new MTErrorObj(
						MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
						ErrAction, $"Bad Y/M/D period: {ChartPeriod.YearsValue} {ChartPeriod.MonthsValue} {ChartPeriod.DaysValue}",
						null, e1, "HIST PERIOD");
					PRIRONOR.Util.MTError.AddError(myErr);

					ChartPeriod.YearsValue = 1;
					ChartPeriod.MonthsValue = 0;
					ChartPeriod.DaysValue = 0;

					// Set time to 1 year back
					StartTime = endDate.AddYears(-ChartPeriod.YearsValue);
					StartTime = StartTime.AddMonths(-ChartPeriod.MonthsValue);
					StartTime = StartTime.AddDays(-ChartPeriod.DaysValue);
				}

				// The left-edge search starts again from the last candle, not from the right-edge
				// candle.
				tempTickNum = ChartData.ChartCandles.Count - 1;
				long semiDate = StartTime.Ticks / TimeSpan.TicksPerMillisecond;
				while (tempTickNum >= 0 && ChartData.ChartCandles[tempTickNum].Timestamp > semiDate) tempTickNum--;

				Charts.ChartXMin = tempTickNum + 1 - NonTimeBasedOffset;

			}
			else if (SaveFlushLeft && ChartPeriod.Unit == ChartPeriod.PeriodUnit.DateTime)
			{
				// When flush left in dates, the view starts at dMin and ends one candle after the
				// first candle at or after the first candle's end time plus the period. A result
				// of index 0 is raised to 1.
				double dMin = 0;
				double dMax = 0;
				if (!ChartData.ChartIsTimeBased) Charts.BarXCoordWidth = 1;
				Charts.GetWholeRange(ref dMin, ref dMax, AxisParams);

				Charts.ChartXMin = dMin;
				// Get date "n" time forward from start
				DateTime sTime =
					ChartData.ChartCandles[0].DTTimeStampEnd.AddYears(ChartPeriod.YearsValue)
						.AddMonths(ChartPeriod.MonthsValue)
						.AddDays(ChartPeriod.DaysValue);
				int tempTick = 0;
				long actDate = sTime.Ticks / TimeSpan.TicksPerMillisecond;

				while (tempTick < ChartData.ChartCandles.Count && ChartData.ChartCandles[tempTick].Timestamp < actDate) tempTick++;

				if (tempTick <= 0) tempTick = tempTick + 1;
				Charts.ChartXMax = tempTick + 1 - NonTimeBasedOffset;
			}
			else if (ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.Yrs && ChartPeriod.Unit == ChartPeriod.PeriodUnit.BarsNum)
			{
				// For year periods measured in bars, the view is BarsValue bars wide. Example:
				// ChartXMax 99.5 and 50 bars give 48.502. If the result would pass -0.499, the
				// view is pinned there and the right edge becomes 50.499, then clamped to dMax.
				double dMin = 0;
				double dMax = 0;
				if (!ChartData.ChartIsTimeBased) Charts.BarXCoordWidth = 1;
				Charts.GetWholeRange(ref dMin, ref dMax, AxisParams);

				int tickNum = ChartData.ChartCandles.Count - 1;
				if (SaveFlushRight)
					Charts.ChartXMax = dMax;
				else
				{
					while (tickNum >= 0 && ChartData.ChartCandles[tickNum].Timestamp > SaveToTimestamp) tickNum--;
					Charts.ChartXMax = tickNum + NonTimeBasedOffset;
				}

				Charts.ChartXMin = Math.Max(Charts.ChartXMax - 0.998 - ChartPeriod.BarsValue, -0.499);
				//0.998 is width of bar.
				if (Charts.ChartXMin == -0.499) Charts.ChartXMax = Charts.ChartXMin + 0.998 + ChartPeriod.BarsValue;
				/* now make sure we aren't going past end of recorded data */
				if (Charts.ChartXMax > dMax) Charts.ChartXMax = dMax;

			}
			else if (ChartPeriod.PeriodType == ChartPeriod.PeriodCategory.Tick)
			{
				// For tick periods, the right edge is dMax and the left edge is the first candle
				// after ChartPeriod.TimeValue.
				double dMin = 0;
				double dMax = 0;
				if (!ChartData.ChartIsTimeBased) Charts.BarXCoordWidth = 1;
				Charts.GetWholeRange(ref dMin, ref dMax, AxisParams);

				// chartXMax and chartXMin are used by SetupChartAxes routine to
				// set axis max and min for the chart Axis

				Charts.ChartXMax = dMax;
				DateTime sTime =  ChartPeriod.TimeValue;
				int tempTick = ChartData.ChartCandles.Count - 1;
				long actDate = sTime.Ticks / TimeSpan.TicksPerMillisecond;

				while (tempTick >= 0 && ChartData.ChartCandles[tempTick].Timestamp > actDate) tempTick--;
				Charts.ChartXMin = tempTick + 1 - NonTimeBasedOffset;
			}
			else // bar
			{
				// When flush right, the view covers BarsValue bars back from floor(dMax). On a
				// full recalculation, the edges come from the saved timestamps and snap to the
				// saved coordinates when within 2. BarsValue is then recomputed; for example 100.0
				// - 51.0 + 1 gives 50.
				double dMin = 0;
				double dMax = 0;
				if (!ChartData.ChartIsTimeBased) Charts.BarXCoordWidth = 1;
				Charts.GetWholeRange(ref dMin, ref dMax, AxisParams);

				if (SaveFlushRight)
				{
					// chartXMax and chartXMin are used by SetupChartAxes routine to
					// set axis max and min for the chart Axis
					Charts.ChartXMax = dMax;
					Charts.ChartXMin = Math.Floor(Charts.ChartXMax) - ChartPeriod.BarsValue - NonTimeBasedOffset;
				}
				else
				{
					if (FullRecalc)
					{
						int tempTick = ChartData.ChartCandles.Count - 1;
						while (tempTick >= 0 && ChartData.ChartCandles[tempTick].Timestamp > SaveToTimestamp) tempTick--;
						Charts.ChartXMax = tempTick - 1 + NonTimeBasedOffset;
						while (tempTick >= 0 && ChartData.ChartCandles[tempTick].Timestamp > SaveFromTimestamp) tempTick--;
						Charts.ChartXMin = tempTick + 1 - NonTimeBasedOffset;

						if (Math.Abs(Charts.ChartXMax - SaveChartXMax) < 2) Charts.ChartXMax = SaveChartXMax;
						if (Math.Abs(Charts.ChartXMin - SaveChartXMin) < 2) Charts.ChartXMin = SaveChartXMin;
						ChartPeriod.BarsValue = Convert.ToInt32(Charts.ChartXMax - Charts.ChartXMin + 1.0);
					}
					else
					{
						// Incremental updates change the range only for BarsNum units; other units
						// keep their range apart from the clamps below.
						if (ChartPeriod.Unit == ChartPeriod.PeriodUnit.BarsNum)
						{
							double chXmax2 = Math.Floor(Charts.ChartXMax) - ChartPeriod.BarsValue - NonTimeBasedOffset;
							// If shifting left would pass the data start, or the chart is flush
							// left, the window is anchored at the left edge and extends right.
							if (chXmax2 >= dMin && !SaveFlushLeft)
								Charts.ChartXMin = chXmax2;
							else
							{
								double chXmin2 = Math.Ceiling(SaveFlushLeft ? dMin : Charts.ChartXMin) + ChartPeriod.BarsValue + NonTimeBasedOffset;
								Charts.ChartXMax = chXmin2;
							}

						}
					}

					if (SaveFlushLeft) Charts.ChartXMin = dMin;
				}
				// Clamps to the data range, then reapplies the flush anchors so that they take
				// precedence.
				Charts.ChartXMax = Math.Min(Charts.ChartXMax, dMax);
				Charts.ChartXMin = Math.Max(Charts.ChartXMin, dMin);

				if (SaveFlushRight) Charts.ChartXMax = dMax;
				if (SaveFlushLeft) Charts.ChartXMin = dMin;
			}
			// attempt to save position in case user exits chart and goes
			// back in later, we want it to be in same relative place.
			SaveXAxisSettings();
		}

		/// <summary>
		/// Hides the bid/ask, countdown, max pain, pace, pressure, extended hours, timeframe group
		/// and entire-day controls on this window's ribbon.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			ribBidAskLines.Visible = false;
			ribBidAskYAxis.Visible = false;
			ribCandleCountdown.Visible = false;
			ribMaxPain.Visible = false;
			ribPace.Visible = false;
			ribPressure.Visible = false;
			ribExtendedHours.Visible = false;
			ribGroupTimeframes.Visible = false;
			ribShowEntireDay.Visible = false;
		}


		/// <summary>
		/// The auto-backfill timer is disposed first, and the finally block makes sure the base
		/// close still runs if disposal throws.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			try
			{
				if (_autoBackfillTimer != null)
				{
					_autoBackfillTimer.Dispose();
					_autoBackfillTimer = null;
				}
			}
			finally
			{
				base.OnFormClosed(e);
			}

		}

		#region Interface implementations
		/// <summary>
		/// Explicit interface members that forward to the window's own WinID and SafeText.
		/// </summary>
		long ISubRecWin.WinID => WinID;
        string ISubRecWin.SafeText => SafeText;
		#endregion
	}
}

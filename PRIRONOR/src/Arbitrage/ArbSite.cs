/*
 * Tracks one exchange's level II order book for one symbol and hands it to listeners. The
 * constructor sets fee values by site ID. Start and Stop attach to a streamer and register
 * Data_DepthChanged for full depth records. Depth notifications are folded into at most one
 * running GetDepthData task, which sorts the book, swaps new arrays in under localDataLock and
 * raises L2Changed. The arrays are only ever replaced, never edited in place, so a reader needs
 * the lock only to fetch a consistent pair of references.
 */
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PRIRONOR.Arbitrage
{
	public class ArbSite
	{

		private Streamer.Streamer CurrentStreamer;
		private int StreamSubID;
		public double MakerFee = 0.25;
		public double TakerFee = 0.25;
		public double TransmissionFeePercent = 0.0;
		public double TransmissionFeeAbsolute = 0.0;
		public int Index = 0;

		public ArbSite()
		{
		}
		/// <summary>
		/// Matching on SiteID is an ordinal, case-sensitive string switch. An ID that matches no
		/// case keeps the field defaults: 0.25 maker and taker fees, zero transmission fees and
		/// IsLimitOrderOnly false.
		/// </summary>
		public ArbSite(string siteID, string symbol)
			: this()
		{
			SiteID = siteID;
			Symbol = symbol;
			mtSymbol = new MTSymbol(Symbol);
			switch (SiteID)
			{
				case "BINANCE":
					MakerFee = 0.10;
					TakerFee = 0.10;
					TransmissionFeePercent = 0.0 / 100;
					TransmissionFeeAbsolute = 4.00;
					break;
				case "KUCOINSNAP":
					MakerFee = 0.10;
					TakerFee = 0.10;
					TransmissionFeePercent = 0.0 / 100;
					TransmissionFeeAbsolute = 4.00;
					IsLimitOrderOnly = true;
					break;
				case "BIBOX":
					MakerFee = 0.10;
					TakerFee = 0.10;
					TransmissionFeePercent = 0.0 / 100;
					TransmissionFeeAbsolute = 4.00;
					IsLimitOrderOnly = true;
					break;
				case "BITSTAMPSNAP":
					MakerFee = 0.25;
					TakerFee = 0.25;
					TransmissionFeePercent = 0.0 / 100;
					TransmissionFeeAbsolute = 4.00;
					IsLimitOrderOnly = false;
					break;
				case "POLONIEX":
					MakerFee = 0.25;
					TakerFee = 0.25;
					TransmissionFeePercent = 0.0 / 100;
					TransmissionFeeAbsolute = 5.00;
					break;
				case "GEMINI":
					MakerFee = 0.25;
					TakerFee = 0.25;
					TransmissionFeePercent = 0.0 / 100;
					TransmissionFeeAbsolute = 5.00;
					break;
				case "CEXIO":
					MakerFee = 0.20;
					TakerFee = 0.20;
					TransmissionFeePercent = 0.0 / 100;
					TransmissionFeeAbsolute = 7.00;
					break;
				case "GDAX":
					MakerFee = 0.15;
					TakerFee = 0.25;
					TransmissionFeePercent = 0.0 / 100;
					TransmissionFeeAbsolute = 0.00;
					break;
				case "HITBTC":
					MakerFee = 0.10;
					TakerFee = 0.20;
					TransmissionFeePercent = 0.0 / 100;
					TransmissionFeeAbsolute = 5.00;
					break;
			}
		}

		/// <summary>
		/// Set to true only for KUCOINSNAP and BIBOX by the constructor; the parameterless
		/// constructor leaves it false.
		/// </summary>
		public bool IsLimitOrderOnly { get; private set; }

		public PRIRONOR.StoredData.SymbolData L1SymbolData = null;

		/// <summary>
		/// At 0, no GetDepthData task is running. At 1 or more, one task is running, and any count
		/// above 1 is the notifications that arrived during its current pass.
		/// </summary>
		private int numPendingDataUpdates = 0;

		/// <summary>
		/// Bids are sorted highest price first and asks lowest price first, so index 0 of each
		/// holds the best quote.
		/// </summary>
		public PRIRONOR.RScriptBase.L2Element[] BidItems = new PRIRONOR.RScriptBase.L2Element[] { };
		public PRIRONOR.RScriptBase.L2Element[] AskItems = new PRIRONOR.RScriptBase.L2Element[] { };
		public PRIRONOR.RScriptBase.L2Element[] AggBidItems = new PRIRONOR.RScriptBase.L2Element[] { };
		public PRIRONOR.RScriptBase.L2Element[] AggAskItems = new PRIRONOR.RScriptBase.L2Element[] { };
		public object localDataLock = new object();
		public int UseCount = 0;
		public int StartCount = 0;

		bool errorShown = false;

		/// <summary>
		/// Start and Stop are reference counted. Only the first Start subscribes, and Stop
		/// unsubscribes when the count reaches zero or force is true. A forced stop also resets
		/// StartCount, so the next Start subscribes again.
		/// </summary>
		public void Start()
		{
			// If StreamSubscribe throws, the count stays raised and IsStarted stays false. Later
			// Starts then skip subscribing until the count returns to zero.
			StartCount++;
			if (StartCount == 1)
			{
				StreamSubscribe();
				IsStarted = true;
			}
		}
		public void Stop(bool force)
		{
			// The guard keeps the count from going negative when Stop is called more often than
			// Start.
			if (StartCount > 0) StartCount--;
			if (StartCount == 0 || force == true)
			{
				StreamUnsubscribe();
				StartCount = 0;
				IsStarted = false;
			}
		}
		private void StreamSubscribe()
		{

			// Throws STREAMERERR when no streamer is returned; no subscription exists at that
			// point.
			CurrentStreamer = Program.CurrentApp.StreamSys.GetStreamer(this.SiteID, null, null, false, "Arbitrage", false);
			if (CurrentStreamer == null)
			{
				throw new MTAppException("STREAMERERR", "Unable to start streamer " + this.SiteID);
			}
			StreamSubID = CurrentStreamer.Subscribe(1, null);
			// The streamer is started only when stopped and resumed only when suspended. Any other
			// state is left as it is.
			if (CurrentStreamer.Status == StreamerStatus.SS_STOPPED)
				CurrentStreamer.Start(false);
			else if (CurrentStreamer.Status == StreamerStatus.SS_SUSPENDED)
				CurrentStreamer.Resume();

			// The handler is registered before the symbol is added, so it is already in place when
			// full level II records for mtSymbol start arriving.
			NotifySubManager.Current.Subscribe(CurrentStreamer, mtSymbol, typeof(L2FullRecord), Data_DepthChanged, false);
			CurrentStreamer.SymbolAdd(new MTSymbol[] { mtSymbol }, this.StreamSubID, StreamerSymbolSubType.SSST_LEVEL_II_FULL);
		}
		private void StreamUnsubscribe()
		{
			if (CurrentStreamer != null)
			{
				// The handler is removed first so that no further depth callbacks arrive here. If
				// Unsubscribe fails, the error is logged and shown, and StreamSubID keeps its
				// value.
				NotifySubManager.Current.Unsubscribe(CurrentStreamer, mtSymbol, typeof(L2FullRecord), Data_DepthChanged);
				try
				{
					if (MTLogging.Level(1)) System.Diagnostics.Debug.WriteLine(string.Format("LevelIIWindow.StreamUnsubscribe CurrentStreamer.Unsubscribe({0})", this.StreamSubID), "~INF~");
					CurrentStreamer.Unsubscribe(StreamSubID);
					StreamSubID = 0;
				}
				catch (Exception ex)
				{
					MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator | MTErrorObj.Actions.ShowToUser, null, null, ex, null);
					MTError.AddError(err);
				}

			}
		}
		public event EventHandler L1Changed;
		private void OnL1Changed()
		{
			if (this.L1Changed != null)
			{
				this.L1Changed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raised on the GetDepthData task's thread, not the UI thread, after the new arrays are in
		/// place.
		/// </summary>
		public event EventHandler L2Changed;
		private void OnL2Changed()
		{
			if (this.L2Changed != null)
			{
				this.L2Changed(this, EventArgs.Empty);
			}
		}

		private void Data_QuoteChanged(PRIRONOR.Shared.IMTData dataSource, EventArgs e)
		{
			try
			{
				L1SymbolData = dataSource as PRIRONOR.StoredData.SymbolData;
				PRIRONOR.StoredData.SymbolDataEventArgs args = e as PRIRONOR.StoredData.SymbolDataEventArgs;
				if (args != null && CurrentStreamer != null)
				{
					switch (args.ChangeType)
					{
						case PRIRONOR.StoredData.SymbolDataChangeType.SDCT_QUOTE:
							return;
						case PRIRONOR.StoredData.SymbolDataChangeType.SDCT_BASIC_QUOTE:
							CurrentStreamer.GetFullQuote(this.StreamSubID, (dataSource as PRIRONOR.StoredData.SymbolData).Symbol);
							break;
					}
				}

				OnL1Changed();
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator | MTErrorObj.Actions.ShowToUser, null, null, ex, null);
			}
		}

		private void Data_DepthChanged(IMTData dataSource, EventArgs e)
		{
			L2FullRecord l2Data = dataSource as L2FullRecord;
			// Records for other symbols are dropped. Only the notification that raises the counter
			// from 0 to 1 starts a task; later ones only raise the counter for the running task to
			// see.
			if (l2Data == null || l2Data.Symbol != this.Symbol)
				return;

			if (1 == Interlocked.Increment(ref this.numPendingDataUpdates))
			{
				// LongRunning asks the default scheduler for a dedicated thread, since the loop
				// sleeps between passes and may repeat many times.
				Task.Factory.StartNew(new Action<object>(GetDepthData), l2Data, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions();
			}
		}

		private void GetDepthData(object State)
		{
			L2FullRecord l2Data = State as L2FullRecord;
			if (l2Data == null || l2Data.Symbol != this.Symbol)
			{
				// Resetting to 0 lets the next matching notification start a new task.
				Interlocked.Exchange(ref this.numPendingDataUpdates, 0);
				return;
			}
			do
			{
				// Each pass resets the counter to 1, and the loop's closing decrement decides
				// whether to repeat. For example, if two notifications arrive during a pass, the
				// counter goes from 1 to 3 and the decrement gives 2, so another pass runs. If
				// none arrive during that pass, the decrement gives 0 and the task ends. Every
				// pass rereads the l2Data object the task was started with.
				Interlocked.Exchange(ref this.numPendingDataUpdates, 1);
				//do all data retrieval...
				try
				{
					L2Element[] newBidItems = l2Data.GetBidItems(false, false, false);
					L2Element[] newAskItems = l2Data.GetAskItems(false, false, false);
					if (MTLogging.Level(50)) System.Diagnostics.Trace.WriteLine(string.Format("ARBSITE.GetDepthData: L2 Bids: {0} Asks: {1}", newBidItems.Length, newAskItems.Length));
					L2Element[] newAggBidItems = null, newAggAskItems = null;

					newBidItems = newBidItems.OrderByDescending(L2Item => L2Item.Price).ToArray();
					newAskItems = newAskItems.OrderBy(L2Item => L2Item.Price).ToArray();

					lock (localDataLock)
					{
						this.BidItems = newBidItems;
						this.AskItems = newAskItems;
						AggBidItems = newAggBidItems;
						AggAskItems = newAggAskItems;

						//log
						if (this.BidItems.Length > 0 && this.AskItems.Length > 0)
						{
							if (MTLogging.Level(50)) System.Diagnostics.Trace.WriteLine(string.Format("ARBSITE LEVEL II {0} Symbol={1} BestBid={2}/{3} BestAsk={4}/{5}", this.SiteID, this.Symbol, this.BidItems[0].Price, this.BidItems[0].Size, this.AskItems[0].Price, this.AskItems[0].Size));
						}
					}

					this.OnL2Changed();
					// Limits how often L2Changed fires while notifications keep the loop running.
					// A pass that throws skips this sleep.
					System.Threading.Thread.Sleep(MTSettings.PERFORMANCE_LEVELII_SLEEP / 2);
				}
				catch (System.InvalidOperationException ex)
				{
					MTErrorObj.Actions actions;

					actions = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator;
					// The message box is added only once, while errorShown is false.
					if (!errorShown) { actions |= MTErrorObj.Actions.ShowToUser; errorShown = true; }

					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, actions, string.Format("ARBSITE GetDepthData Task ERROR: {0}", ex.Message), null, ex, "ARBSITE-LEVELII-GETDATA");
				}
				catch (Exception exAll)
				{
					// Both catch branches share errorShown, which is never reset. Only the first
					// failure of either kind is shown to the user; later ones are only logged and
					// indicated.
					MTErrorObj.Actions actions;

					actions = MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowIndicator;
					if (!errorShown) { actions |= MTErrorObj.Actions.ShowToUser; errorShown = true; }

					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, actions, string.Format("ARBSITE GetDepthData Task ERROR: {0}", exAll.Message), null, exAll, "ARBSITE-LEVELII-GETDATA");
				}

			} while (0 < Interlocked.Decrement(ref this.numPendingDataUpdates));
		}

		public bool IsStarted { get; private set; }
		public string SiteID { get; private set; }
		public string Symbol { get; private set; }
		public MTSymbol mtSymbol { get; private set; }


	}

}

/*
 * Connects one alert handler to the event source it watches: per-symbol or all quote changes in
 * SDATA, per-symbol or all news in SNEWS, order fills through MTTradeManager, or a one-shot timer.
 * The base class makes Subscribe and Unsubscribe idempotent under a lock and leaves the actual
 * hooking to DoSubscribe and DoUnsubscribe in each subclass. The quote and news subscribers keep a
 * symbol list that is trimmed, upper-cased and free of duplicates. The portfolio variants rebuild
 * that list from the portfolio on every subscribe, and resubscribe when its items change. The
 * quote subscribers also request L1 streaming for their symbols, so SDATA receives quotes for
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Bridges one alert handler to its data: quote changes in SDATA, news in SNEWS, trade fills
	/// from the trade manager, or a timer. Subscribe hooks the source, Unsubscribe releases it.
	/// </summary>
	public abstract class MTAlertSubscriberBase
	{
		/// <summary>
		/// The handler serves as the timer's state object and supplies the alert ID used in the
		/// streamer request source and in error text.
		/// </summary>
		protected readonly MTAlertHandler Handler;
		/// <summary>
		/// Set only after DoSubscribe returns. If DoSubscribe throws, the flag stays false and a
		/// later Subscribe tries again.
		/// </summary>
		protected bool Subscribed = false;
		/// <summary>
		/// Held around both the flag test and the Do call, so two threads cannot hook the same
		/// source twice or release it twice.
		/// </summary>
		protected readonly object SubLock = new object();

		protected MTAlertSubscriberBase(MTAlertHandler handler)
		{
			Handler = handler;
		}

		/// <summary>
		/// A call made while already subscribed does nothing. This is why Port_ItemsChanged must
		/// call Unsubscribe before Subscribe to force a rebuild.
		/// </summary>
		public void Subscribe()
		{
			lock (SubLock)
			{
				if (Subscribed) return;
				DoSubscribe();
				Subscribed = true;
			}
		}

		/// <summary>
		/// A call made while not subscribed does nothing, so DoUnsubscribe never runs without a
		/// matching DoSubscribe.
		/// </summary>
		public void Unsubscribe()
		{
			lock (SubLock)
			{
				if (!Subscribed) return;
				DoUnsubscribe();
				Subscribed = false;
			}
		}

		protected abstract void DoSubscribe();
		protected abstract void DoUnsubscribe();
	}

	#region Quotes (SDATA)

	/// <summary>
	/// Quote changes of a fixed list of symbols.
	/// </summary>
	public class MTAlertSubscriberMultiQuote : MTAlertSubscriberBase
	{
		/// <summary>
		/// The same delegate goes to both Subscribe and Unsubscribe, so SDATA can match the
		/// registration when removing it.
		/// </summary>
		protected readonly DataChangedHandler Callback;
		protected List<string> SymbolList = new List<string>();

		public MTAlertSubscriberMultiQuote(MTAlertHandler handler, string symbols, DataChangedHandler callback) : base(handler)
		{
			Callback = callback;
			SetSymbols(symbols);
		}

		/// <summary>
		/// Drops blank entries, then trims, upper-cases and removes duplicates. If the parser
		/// yields " ibm" and "IBM", one entry "IBM" remains. A null or blank string gives an empty
		/// list.
		/// </summary>
		protected void SetSymbols(string symbols)
		{
			SymbolList = string.IsNullOrWhiteSpace(symbols) ? new List<string>() : MTUtil.ParseSymbolsToArray(symbols).Where(X => !string.IsNullOrWhiteSpace(X)).Select(X => X.Trim().ToUpperInvariant()).Distinct().ToList();
		}

		// The quote source asked for the symbols (as the quote grids ask theirs), so an alert
		// gets quotes for symbols no window shows.
		protected virtual string StreamerID => MTSettings.LastL1SourceID;
		/// <summary>
		/// Kept together with StreamSubID so DoUnsubscribe releases exactly the subscription this
		/// object opened.
		/// </summary>
		private Streamer.Streamer QuoteStreamer;
		private long StreamSubID = 0;

		/// <summary>
		/// Registers the callback with SDATA for each symbol, then opens one streamer subscription
		/// and sets the whole list on it as L1 symbols. The request is tagged with the alert ID.
		/// </summary>
		protected override void DoSubscribe()
		{
			var sdata = MTSettings.CurrentApp.SDATA;
			foreach (var symbol in SymbolList)
			{
				sdata.Subscribe(symbol, SData.SubscribeType.DataChanged, Callback);
			}
			// With no symbols, no streamer is requested.
			if (SymbolList.Count == 0) return;
			QuoteStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(StreamerID, reqSource: "Alert " + Handler.AlertDef.ID);
			// If no streamer is found, the SDATA registrations stay in place but no stream is
			// requested for the list.
			if (QuoteStreamer == null) return;
			StreamSubID = QuoteStreamer.Subscribe();
			QuoteStreamer.SymbolSetList(SymbolList.Select(X => new MTSymbol(X)), StreamSubID, StreamerSymbolSubType.L1);
		}

		/// <summary>
		/// Removes the SDATA registrations symbol by symbol, releases the stream subscription if
		/// one was opened, and clears both fields so the next DoSubscribe starts over.
		/// </summary>
		protected override void DoUnsubscribe()
		{
			var sdata = MTSettings.CurrentApp.SDATA;
			foreach (var symbol in SymbolList)
			{
				sdata.Unsubscribe(symbol, SData.SubscribeType.DataChanged, Callback);
			}
			QuoteStreamer?.Unsubscribe(StreamSubID);
			QuoteStreamer = null;
			StreamSubID = 0;
		}
	}

	/// <summary>
	/// Passes null to the base so the list starts empty, then adds the one symbol, trimmed and
	/// upper-cased. A blank symbol leaves the list empty, so subscribing registers nothing.
	/// </summary>
	public class MTAlertSubscriberSingleQuote : MTAlertSubscriberMultiQuote
	{
		public MTAlertSubscriberSingleQuote(MTAlertHandler handler, string symbol, DataChangedHandler callback) : base(handler, null, callback)
		{
			if (!string.IsNullOrWhiteSpace(symbol)) SymbolList.Add(symbol.Trim().ToUpperInvariant());
		}
	}

	/// <summary>
	/// Quote changes of the symbols of a portfolio (the alert's symbols hold its PortID). The
	/// list follows the portfolio when its items change.
	/// </summary>
	public class MTAlertSubscriberPortQuote : MTAlertSubscriberMultiQuote
	{
		/// <summary>
		/// Key into MTSettings.Portfolios. It is looked up again on every DoSubscribe, so a
		/// replaced portfolio object is picked up.
		/// </summary>
		private readonly string PortID;
		/// <summary>
		/// The portfolio found by the last DoSubscribe, or null if the key was blank or unknown.
		/// DoUnsubscribe detaches from this same object.
		/// </summary>
		private PortfolioBase Port;

		public MTAlertSubscriberPortQuote(MTAlertHandler handler, string portID, DataChangedHandler callback) : base(handler, null, callback)
		{
			PortID = portID;
		}

		/// <summary>
		/// Uses the portfolio's streamer when the portfolio and its StreamerID are set. Otherwise
		/// it falls back to the last L1 source.
		/// </summary>
		protected override string StreamerID => Port?.StreamerID ?? base.StreamerID;

		/// <summary>
		/// Port and the symbol list must be set before base.DoSubscribe runs, because the base
		/// reads SymbolList and StreamerID. A missing portfolio gives an empty list, so nothing is
		/// subscribed.
		/// </summary>
		protected override void DoSubscribe()
		{
			Port = null;
			if (!string.IsNullOrWhiteSpace(PortID)) MTSettings.Portfolios.TryGetValue(PortID, out Port);
			SetSymbols(Port?.GetSymbolsString(false, false));
			if (Port != null) Port.ItemsChanged += Port_ItemsChanged;
			base.DoSubscribe();
		}

		protected override void DoUnsubscribe()
		{
			// The old symbol list is still in place here, so the base releases the same symbols it
			// subscribed.
			if (Port != null) Port.ItemsChanged -= Port_ItemsChanged;
			base.DoUnsubscribe();
		}

		/// <summary>
		/// Unsubscribe releases the old symbols, then Subscribe reads the portfolio's current
		/// symbols. Each call takes the lock separately, so another thread may act between them.
		/// </summary>
		private void Port_ItemsChanged(object sender, EventArgs e)
		{
			Unsubscribe();
			Subscribe();
		}
	}

	/// <summary>
	/// Every quote change in SDATA.
	/// </summary>
	public class MTAlertSubscriberGlobalQuote : MTAlertSubscriberBase
	{
		private readonly DataChangedHandler Callback;

		public MTAlertSubscriberGlobalQuote(MTAlertHandler handler, DataChangedHandler callback) : base(handler)
		{
			Callback = callback;
		}

		/// <summary>
		/// Hooks the SDATA-wide DataChanged event, so the callback sees changes for every symbol
		/// rather than for a list.
		/// </summary>
		protected override void DoSubscribe()
		{
			MTSettings.CurrentApp.SDATA.DataChanged += Callback;
		}

		protected override void DoUnsubscribe()
		{
			MTSettings.CurrentApp.SDATA.DataChanged -= Callback;
		}
	}

	#endregion

	#region News (SNEWS)

	/// <summary>
	/// News for a list of symbols. The list is normalized the same way as in the quote subscriber
	/// and passed to SNEWS as a whole in one call.
	/// </summary>
	public class MTAlertSubscriberMultiNews : MTAlertSubscriberBase
	{
		protected readonly NewsChangedEventHandler Callback;
		protected List<string> SymbolList = new List<string>();

		public MTAlertSubscriberMultiNews(MTAlertHandler handler, string symbols, NewsChangedEventHandler callback) : base(handler)
		{
			Callback = callback;
			SetSymbols(symbols);
		}

		protected void SetSymbols(string symbols)
		{
			// A null or blank string gives an empty list. Otherwise blank entries are dropped and
			// the rest are trimmed, upper-cased and made distinct.
			SymbolList = string.IsNullOrWhiteSpace(symbols) ? new List<string>() : MTUtil.ParseSymbolsToArray(symbols).Where(X => !string.IsNullOrWhiteSpace(X)).Select(X => X.Trim().ToUpperInvariant()).Distinct().ToList();
		}

		protected override void DoSubscribe()
		{
			// An empty list subscribes nothing. The same list and delegate are used for the
			// matching Unsubscribe.
			if (SymbolList.Count > 0) MTSettings.CurrentApp.SNEWS.Subscribe(SymbolList, Callback);
		}

		protected override void DoUnsubscribe()
		{
			if (SymbolList.Count > 0) MTSettings.CurrentApp.SNEWS.Unsubscribe(SymbolList, Callback);
		}
	}

	/// <summary>
	/// Starts empty through the base, then adds the single normalized symbol. A blank symbol leaves
	/// nothing to subscribe.
	/// </summary>
	public class MTAlertSubscriberSingleNews : MTAlertSubscriberMultiNews
	{
		public MTAlertSubscriberSingleNews(MTAlertHandler handler, string symbol, NewsChangedEventHandler callback) : base(handler, null, callback)
		{
			if (!string.IsNullOrWhiteSpace(symbol)) SymbolList.Add(symbol.Trim().ToUpperInvariant());
		}
	}

	public class MTAlertSubscriberPortNews : MTAlertSubscriberMultiNews
	{
		private readonly string PortID;
		private PortfolioBase Port;

		public MTAlertSubscriberPortNews(MTAlertHandler handler, string portID, NewsChangedEventHandler callback) : base(handler, null, callback)
		{
			PortID = portID;
		}

		/// <summary>
		/// Reloads the portfolio and its symbols before the base subscribes them. If the portfolio
		/// is missing, the list is empty.
		/// </summary>
		protected override void DoSubscribe()
		{
			Port = null;
			if (!string.IsNullOrWhiteSpace(PortID)) MTSettings.Portfolios.TryGetValue(PortID, out Port);
			SetSymbols(Port?.GetSymbolsString(false, false));
			if (Port != null) Port.ItemsChanged += Port_ItemsChanged;
			base.DoSubscribe();
		}

		protected override void DoUnsubscribe()
		{
			if (Port != null) Port.ItemsChanged -= Port_ItemsChanged;
			base.DoUnsubscribe();
		}

		/// <summary>
		/// Releases the old symbol list, then rebuilds it from the portfolio's current items.
		/// </summary>
		private void Port_ItemsChanged(object sender, EventArgs e)
		{
			Unsubscribe();
			Subscribe();
		}
	}

	/// <summary>
	/// All news: SNEWS notifies "*ALL*" with the item's full symbol list.
	/// </summary>
	public class MTAlertSubscriberGlobalNews : MTAlertSubscriberMultiNews
	{
		public MTAlertSubscriberGlobalNews(MTAlertHandler handler, NewsChangedEventHandler callback) : base(handler, null, callback)
		{
			// Added after the base constructor has built an empty list, so this is the only entry.
			SymbolList.Add("*ALL*");
		}
	}

	#endregion

	/// <summary>
	/// A one-shot timer that calls the handler at NextTriggerDate (UTC, synced clock).
	/// </summary>
	public class MTAlertSubscriberReminder : MTAlertSubscriberBase
	{
		/// <summary>
		/// Read at each DoSubscribe, so setting it before a resubscribe moves the timer.
		/// </summary>
		public DateTime NextTriggerDate;
		private readonly TimerCallback Callback;
		private Timer ReminderTimer = null;

		public MTAlertSubscriberReminder(MTAlertHandler handler, DateTime nextTriggerDate, TimerCallback callback) : base(handler)
		{
			NextTriggerDate = nextTriggerDate;
			Callback = callback;
		}

		protected override void DoSubscribe()
		{
			// MinValue and MaxValue mean no time is set. The throw leaves Subscribed false.
			if (NextTriggerDate == DateTime.MinValue || NextTriggerDate == DateTime.MaxValue)
				throw new ApplicationException($"Reminder alert {Handler.AlertDef.ID} has no trigger time");

			// Measured against the synced UTC clock. A time already past gets a delay of 0, so the
			// reminder fires at once.
			double ms = (NextTriggerDate - MTUtil.UtcNowSynced).TotalMilliseconds;
			if (ms < 0) ms = 0;
			// A Threading.Timer holds at most about 49 days; a later reminder wakes up early and
			// the handler re-subscribes for the rest.
			if (ms > int.MaxValue - 1) ms = int.MaxValue - 1;
			// The handler is the timer's state argument. Timeout.Infinite as the period makes the
			// timer fire only once.
			ReminderTimer = new Timer(Callback, Handler, (long)ms, Timeout.Infinite);
		}

		protected override void DoUnsubscribe()
		{
			// Disposing stops a timer that has not fired yet. Clearing the field lets a later
			// DoSubscribe create a new one.
			ReminderTimer?.Dispose();
			ReminderTimer = null;
		}
	}

	/// <summary>
	/// Order fills of one trade account (the alert's symbols hold the account key; blank or
	/// "GLOBAL" means every account).
	/// </summary>
	public class MTAlertSubscriberTradeFills : MTAlertSubscriberBase
	{
		private readonly string AccountKey;
		private readonly MTOrderFillEventHandler Callback;

		public MTAlertSubscriberTradeFills(MTAlertHandler handler, string accountKey, MTOrderFillEventHandler callback) : base(handler)
		{
			// A blank key becomes the literal "GLOBAL" passed to the trade manager.
			AccountKey = string.IsNullOrWhiteSpace(accountKey) ? "GLOBAL" : accountKey;
			Callback = callback;
		}

		protected override void DoSubscribe()
		{
			// Subscribe and unsubscribe use the same key and delegate, so the trade manager can
			// match the removal.
			MTTradeManager.Current.OrderFilledSubscribe(AccountKey, Callback);
		}

		protected override void DoUnsubscribe()
		{
			MTTradeManager.Current.OrderFilledUnsubscribe(AccountKey, Callback);
		}
	}
}

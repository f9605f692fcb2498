/*
 * Keeps a running lowest and highest tick per symbol for one trailing-stop alert and tests each
 * new quote against stops derived from them. QuoteChanged updates both extremes inside the shared
 * session store's write lock, then reports moved stops and fires triggers after releasing it.
 * ClearCache drops a symbol's extremes under the same lock, so its trail restarts. Extremes are
 * compared by HistPrice of the last tick, while the trigger test uses ActionPrice.
 */
using System;
using System.Diagnostics;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Trailing stop: follows each symbol's low (TrailingStopUp) and high (TrailingStopDown) since
	/// the alert was set, kept in the alert's MTAlertSessionTStop, and fires when the price moves
	/// MainValue (points, or percent with MainValuePercent) away from it. Stop moves are reported
	/// through MTAlertManager.AlertStopPriceChanged.
	/// </summary>
	internal class MTAlertHandlerTStop : MTAlertHandler
	{
		private readonly bool UpAlert;
		private readonly bool DownAlert;
		private readonly bool IsPercent;

		public MTAlertHandlerTStop(MTAlertManager newManager, MTAlertBase newAlertDef) : base(newManager, newAlertDef)
		{
			UpAlert = (AlertDef.AlertType & MTAlertType.TrailingStopUp) != 0;
			DownAlert = (AlertDef.AlertType & MTAlertType.TrailingStopDown) != 0;
			IsPercent = (AlertDef.AlertFlags & MTAlertFlags.MainValuePercent) != 0;
		}

		/// <summary>
		/// Returns this alert's entry in the shared session dictionary. A missing entry, or one of
		/// another type, is removed and looked up again through the typed indexer. Both callers
		/// hold the write lock because this can change the dictionary.
		/// </summary>
		private MTAlertSessionTStop GetSession(MTConfigDictionary<string, Config.MTConfigRecBase> sessions)
		{
			var session = sessions[AlertDef.ID] as MTAlertSessionTStop;
			if (session == null)
			{
				sessions.Remove(AlertDef.ID);
				session = sessions[AlertDef.ID, typeof(MTAlertSessionTStop)] as MTAlertSessionTStop;
			}
			return session;
		}

		/// <summary>
		/// Distance from an extreme to its stop: MainPrice as points, or as a percent of refPrice.
		/// For example, 2 percent of a 50.00 low gives 1.00.
		/// </summary>
		private double Delta(double refPrice)
		{
			return IsPercent ? refPrice * AlertDef.MainPrice / 100.0 : AlertDef.MainPrice;
		}

		/// <summary>
		/// A cleared trigger starts the symbol's trail over from the next quote.
		/// </summary>
		public override void ClearCache(string key)
		{
			if (string.IsNullOrWhiteSpace(key)) return;

			var sessions = AlertManager.Sessions;
			sessions.ConfigLock.EnterWriteLock();
			try
			{
				var session = GetSession(sessions);
				session?.LookupLowTick.Remove(key);
				session?.LookupHighTick.Remove(key);
			}
			finally
			{
				sessions.ConfigLock.ExitWriteLock();
			}
		}

		public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
			string symbol = dataSource.Symbol;
			if (!CanTrigger(symbol))
				return AlertUpdateResponse.Handled;

			if (dataSource.NumTicks < 1)
				return AlertUpdateResponse.Handled;

			TickQuote tick = dataSource.GetLastTick();
			double tickPrice = HistPrice(tick);
			double price = ActionPrice(dataSource);
			if (price == 0 || tickPrice == 0)
				return AlertUpdateResponse.Handled;

			TickQuote lowTick = default, highTick = default;
			bool lowChanged = false, highChanged = false;

			var sessions = AlertManager.Sessions;
			sessions.ConfigLock.EnterWriteLock();
			try
			{
				var session = GetSession(sessions);
				if (session == null)
					return AlertUpdateResponse.Handled;

				// A symbol's first quote finds no stored extremes, so it becomes both low and
				// high, and both changed flags are set.
				if (!session.LookupLowTick.TryGetValue(symbol, out lowTick) || tickPrice < HistPrice(lowTick))
				{
					lowTick = tick;
					session.LookupLowTick[symbol] = tick;
					lowChanged = true;
				}
				if (!session.LookupHighTick.TryGetValue(symbol, out highTick) || tickPrice > HistPrice(highTick))
				{
					highTick = tick;
					session.LookupHighTick[symbol] = tick;
					highChanged = true;
				}
			}
			finally
			{
				sessions.ConfigLock.ExitWriteLock();
			}

			double lowPrice = HistPrice(lowTick);
			double highPrice = HistPrice(highTick);
			// Example: a low of 50 and a delta of 1 give an up stop of 51, so a price of 51.20
			// fires TrailingStopUp.
			double upStop = lowPrice + Delta(lowPrice);
			double downStop = highPrice - Delta(highPrice);

			// The up stop trails the low and the down stop the high; a two-way alert reports the
			// stop of the side that moved.
			if (UpAlert && lowChanged) AlertManager.AlertStopPriceChanged(AlertDef.ID, symbol, upStop);
			if (DownAlert && highChanged) AlertManager.AlertStopPriceChanged(AlertDef.ID, symbol, downStop);

			MTAlertType triggered = MTAlertType.None;
			TickQuote refTick = default;
			// The strict test against the extreme stops a zero delta from firing at the extreme
			// itself. When both directions are set, the up side is tested first.
			if (UpAlert && price >= upStop && price > lowPrice)
			{
				triggered = MTAlertType.TrailingStopUp;
				refTick = lowTick;
			}
			else if (DownAlert && price <= downStop && price < highPrice)
			{
				triggered = MTAlertType.TrailingStopDown;
				refTick = highTick;
			}

			if (triggered != MTAlertType.None && IsAlertableSymbol(dataSource) && IsRTH(symbol))
			{
				if (MTLogging.Level(10))
					Debug.WriteLine($"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED {triggered}: Alert={AlertDef.Desc}, Symbol={symbol}, Low={lowPrice}, High={highPrice}, CurrentPrice={price}");

				AlertManager.AlertTrigged(this, new AlertTriggerPayload
				{
					Key = symbol,
					AlertType = triggered,
					Symbol = new MTSymbol(dataSource),
					TriggerValue = price,
					TriggerQuote = tick,
					RefQuote = refTick,
					RefValue = HistPrice(refTick)
				});
			}

			return AlertUpdateResponse.Handled;
		}
	}
}

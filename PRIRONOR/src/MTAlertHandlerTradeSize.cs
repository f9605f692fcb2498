using System;
using System.Diagnostics;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Fires when a trade of at least the alert's size (MainValue) prints: the size of the last
	/// tick of each quote change.
	/// </summary>
	internal class MTAlertHandlerTradeSize : MTAlertHandler
	{
		private readonly double AlertSize = 0;

		/// <summary>Last tick time seen per symbol, so one print is looked at only once.</summary>
		private Threaded.TDictionary<string, long> LastTickTime = new Threaded.TDictionary<string, long>();

		public MTAlertHandlerTradeSize(MTAlertManager newManager, MTAlertBase newAlertDef) : base(newManager, newAlertDef)
		{
			AlertSize = AlertDef.MainValue;
		}

		public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
			if (!CanTrigger(dataSource.Symbol))
				return AlertUpdateResponse.Handled;

			if (dataSource.NumTicks < 1)
				return AlertUpdateResponse.Handled;

			TickQuote tick = dataSource.GetLastTick();
			long last = LastTickTime.GetValueAddIfNotExist(dataSource.Symbol, () => 0);
			if (tick.QuoteTimeTicks == last)
				return AlertUpdateResponse.Handled;
			LastTickTime[dataSource.Symbol] = tick.QuoteTimeTicks;

			if (AlertSize > 0 && tick.Volume >= AlertSize && IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
			{
				if (MTLogging.Level(10))
					Debug.WriteLine($"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED TRADE SIZE: Alert={AlertDef.Desc}, Symbol={dataSource.Symbol}, AlertSize={AlertSize}, TradeSize={tick.Volume}");

				AlertManager.AlertTrigged(this, new AlertTriggerPayload
				{
					Key = dataSource.Symbol,
					AlertType = MTAlertType.TradeSize,
					Symbol = new MTSymbol(dataSource),
					TriggerValue = tick.Volume,
					TriggerQuote = tick
				});
			}

			return AlertUpdateResponse.Handled;
		}
	}
}

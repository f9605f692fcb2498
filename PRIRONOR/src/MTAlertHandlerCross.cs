/*
 * Fires crossing-up or crossing-down alerts when a symbol's price moves across the fixed level
 * taken from MainPrice. It keeps a baseline price for each symbol in PreviousPrice and compares
 * every quote against it. Arming seeds the baseline from the current action price; a zero baseline
 * is filled from the history price of the tick before the newest one. ClearCache drops the
 * baseline when the base class clears a key, so the next arm or quote reseeds it.
 */
using System;
using System.Diagnostics;
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Util;

namespace PRIRONOR
{
	internal class MTAlertHandlerCross : MTAlertHandler
	{
		private readonly double AlertPrice = 0;

		private TDictionary<string, double> PreviousPrice = new TDictionary<string, double>();

		public MTAlertHandlerCross(MTAlertManager newManager, MTAlertBase newAlertDef) : base(newManager, newAlertDef)
		{
			// The level is read once at construction; later changes to MainPrice do not reach this
			// handler.
			AlertPrice = AlertDef.MainPrice;

			// Single-symbol alerts are armed at once under their symbol string as the key, which
			// also seeds the baseline.
			if (newAlertDef.AlertCategory == MTAlertCategory.SingleSymbol)
				ArmAlert(newAlertDef.GetSymbols());
		}

		public override void ClearCache(string key)
		{
			var symbol = key;
			PreviousPrice.Remove(symbol);
		}

		public override void ArmAlert(string key)
		{
			var symbol = key;
			// Base arming runs first, then the baseline is reset to the current price, so a cross
			// is measured from the moment of arming.
			base.ArmAlert(key);
			if (!String.IsNullOrWhiteSpace(symbol))
			{
				SymbolData symData = MTSettings.CurrentApp.SDATA.FindSymbolItem(symbol, true);
				if (symData != null)
					PreviousPrice.AddIfNotExistsElseUpdate(symbol, ActionPrice(symData));
			}
		}

		public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
			// Symbols still triggered, or waiting for a scheduled rearm, are ignored.
			if (!CanTrigger(dataSource.Symbol))
				return AlertUpdateResponse.Handled;

			double previous_price = PreviousPrice.GetValueAddIfNotExist(dataSource.Symbol, () => 0);

			dataSource.SymbolLock.EnterReadLock();
			try
			{
				if (dataSource.NumTicks < 1)
					return AlertUpdateResponse.Handled;

				// A zero baseline with at least two ticks is seeded from the tick before the
				// newest one, under the symbol's read lock.
				if (previous_price == 0 && dataSource.NumTicks > 1)
				{
					var tick = dataSource.GetTick(dataSource.NumTicks - 2, true);
					previous_price = PreviousPrice[dataSource.Symbol] = HistPrice(tick);
				}
			}
			finally
			{
				dataSource.SymbolLock.ExitReadLock();
			}

			var price = ActionPrice(dataSource);

			if (previous_price != 0 && price != 0)
			{

				// Reaching the level counts as a cross only from the far side. With a level of 50,
				// a baseline of 49.90 and a price of 50.00 fire up, while a baseline of 50.10 and
				// a price of 49.95 fire down.
				if (previous_price < AlertPrice && price >= AlertPrice)
				{
					if ((AlertDef.AlertType & MTAlertType.CrossingUp) != 0)
					{
						if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
						{
							if(MTLogging.Level(10))
								Debug.WriteLine($"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED CROSS UP: Alert={AlertDef.Desc}, Source.TYPE={dataSource.GetType()}, Symbol={dataSource.Symbol}, AlertPrice={AlertPrice}, PrevPrice={previous_price}, CurrentPrice={price}");

							AlertManager.AlertTrigged(this, new AlertTriggerPayload
							{
								Key = dataSource.Symbol,
								AlertType = MTAlertType.CrossingUp,
								Symbol = new MTSymbol(dataSource),
								TriggerValue = price,
								TriggerQuote = dataSource.GetLastTick()
							});
						}
					}
					// The baseline moves only on a crossing, when a price is zero, or when it sits
					// exactly on the level. Otherwise, each quote is compared with that stored
					// price, not the prior tick.
					PreviousPrice[dataSource.Symbol] = price;
				}
				else if (previous_price > AlertPrice && price <= AlertPrice)
				{
					if ((AlertDef.AlertType & MTAlertType.CrossingDown) != 0)
					{
						if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
						{
							if (MTLogging.Level(10))
								Debug.WriteLine($"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED CROSS DOWN: Alert={AlertDef.Desc}, Source.TYPE={dataSource.GetType()}, Symbol={dataSource.Symbol}, AlertPrice={AlertPrice}, PrevPrice={previous_price}, CurrentPrice={price}");

							AlertManager.AlertTrigged(this, new AlertTriggerPayload
							{
								Key = dataSource.Symbol,
								AlertType = MTAlertType.CrossingDown,
								Symbol = new MTSymbol(dataSource),
								TriggerValue = price,
								TriggerQuote = dataSource.GetLastTick()
							});
						}
					}
					PreviousPrice[dataSource.Symbol] = price;
				}
				else if (previous_price == AlertPrice)
					PreviousPrice[dataSource.Symbol] = price;
			}
			else
				PreviousPrice[dataSource.Symbol] = price;

			return AlertUpdateResponse.Handled;
		}
	}
}

using System;
using System.Diagnostics;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Fires while the price is at or above (PriceUp) or at or below (PriceDown) the alert's
	/// price. Once fired, a symbol stays triggered until the trigger is cleared.
	/// </summary>
	internal class MTAlertHandlerPrice : MTAlertHandler
	{
		private readonly double AlertPrice = 0;

		public MTAlertHandlerPrice(MTAlertManager newManager, MTAlertBase newAlertDef) : base(newManager, newAlertDef)
		{
			AlertPrice = AlertDef.MainPrice;
		}

		public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
			if (!CanTrigger(dataSource.Symbol))
				return AlertUpdateResponse.Handled;

			if (dataSource.NumTicks < 1)
				return AlertUpdateResponse.Handled;

			var price = ActionPrice(dataSource);
			// A zero price is a missing quote, not a price below the level.
			if (price == 0)
				return AlertUpdateResponse.Handled;

			MTAlertType triggered = MTAlertType.None;
			if (price >= AlertPrice && (AlertDef.AlertType & MTAlertType.PriceUp) != 0)
				triggered = MTAlertType.PriceUp;
			else if (price <= AlertPrice && (AlertDef.AlertType & MTAlertType.PriceDown) != 0)
				triggered = MTAlertType.PriceDown;

			if (triggered != MTAlertType.None && IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
			{
				if (MTLogging.Level(10))
					Debug.WriteLine($"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED {triggered}: Alert={AlertDef.Desc}, Symbol={dataSource.Symbol}, AlertPrice={AlertPrice}, CurrentPrice={price}");

				AlertManager.AlertTrigged(this, new AlertTriggerPayload
				{
					Key = dataSource.Symbol,
					AlertType = triggered,
					Symbol = new MTSymbol(dataSource),
					TriggerValue = price,
					TriggerQuote = dataSource.GetLastTick()
				});
			}

			return AlertUpdateResponse.Handled;
		}
	}
}

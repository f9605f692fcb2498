using System;
using System.Diagnostics;
using PRIRONOR.Trading;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using PRIRONOR.Threaded;

namespace PRIRONOR
{
	/// <summary>
	/// Core Trade Fills alert handler
	/// </summary>
	class MTAlertHandlerTradeFills : MTAlertHandler
	{
		/// <summary>
		/// Keep track of partial fills to "find" the last one
		/// </summary>
		private TDictionary<long, long> PreviousEventID = new TDictionary<long, long>();

		/// <summary>
		/// Constructor for the Alert Handler class.
		/// </summary>
		/// <param name="newManager">The alert manager object that is to use this alert handler.</param>
		/// <param name="newAlertDef">The alert definition for this alert instance.</param>
		public MTAlertHandlerTradeFills(MTAlertManager newManager, MTAlertBase newAlertDef)
			: base(newManager, newAlertDef)
		{
		}

		/// <summary>
		/// Handle any order fill event
		/// </summary>
		/// <param name="sender">Origin of this event call</param>
		/// <param name="e">Order details</param>
		public void OrderFilled(object sender, OrderFilledEventArgs e)
		{
			// The last event ID seen per transaction filters out a repeated delivery of the same
			// fill event; a transaction seen for the first time is stored with 0, so an event ID
			// of 0 on a new transaction is also treated as already handled.
			if (e.EventID == PreviousEventID.GetValueAddIfNotExist(e.Transaction.RecID, () => { return 0; })) return; // Already handled this one
			// Record this event as the latest for the transaction so the next distinct event for
			// it still passes the check above.
			PreviousEventID.AddIfNotExistsElseUpdate(e.Transaction.RecID, e.EventID);

			string key = e.Transaction.RecID.ToString();
			string symbol = e.Transaction.Symbol;
			// Fills outside regular trading hours never raise this alert.
			if (IsRTH(symbol))
			{
				// A partial-only alert ignores full fills and a full-only alert ignores partial
				// fills; a plain TradeFill alert takes both.
				MTAlertType triggerAlertType = MTAlertType.None;
				if (AlertDef.AlertType == MTAlertType.TradeFillPartial && e.Transaction.IsPartialFill)
					triggerAlertType = MTAlertType.TradeFillPartial;
				else if (AlertDef.AlertType == MTAlertType.TradeFillFull && !e.Transaction.IsPartialFill)
					triggerAlertType = MTAlertType.TradeFillFull;
				else if (AlertDef.AlertType == MTAlertType.TradeFill)
					triggerAlertType = MTAlertType.TradeFill;
				else
					return;

				// BasedOnBID limits the alert to buy fills and BasedOnASK to sell fills; any other
				// flag value lets both sides through.
				switch(AlertDef.AlertFlags)
				{
					case MTAlertFlags.BasedOnBID:
						if (!e.Transaction.IsBuy) return;
						break;
					case MTAlertFlags.BasedOnASK:
						if (!e.Transaction.IsSell) return;
						break;
				}

				if (MTLogging.Level(1) && MTSettings.IsDeveloper)
					Debug.WriteLine(string.Format("ALERT HANDLER={0}, ID={1}, TRIGGERED TRADE FILLS: Alert={2}, Key={3} FillQTY={4}, FillPrice={5}, TransDesc={6}", this.GetType(), AlertID, this.AlertDef.Desc, key, e.FilledQTY, e.FilledPrice, e.Transaction.ToString()));

				// The payload carries a copy of the transaction, so later changes to the live
				// order do not alter the payload.
				AlertTriggerPayloadFill payload = new AlertTriggerPayloadFill()
				{
					Key = key,
					AlertType = triggerAlertType,
					IsBuy = e.Transaction.IsBuy,
					TriggerValue = e.FilledPrice,
					TriggerQuote = new TickQuote()
					{
						Price = (float)e.FilledPrice,
						Volume = e.FilledQTY
					},
					Tag = e.Transaction.Copy(true)
				};
				// The symbol is only set when the transaction has one, so a blank symbol leaves
				// payload.Symbol unset.
				if (!string.IsNullOrWhiteSpace(e.Transaction.Symbol))
					payload.Symbol = new MTSymbol(e.Transaction.Symbol);
				AlertManager.AlertTrigged(this, payload);
			}
		}

		/// <summary>
		/// MTAlertHandler.Subscribe used to build a subscriber object and trigger the event-driven operations that will call the trigger
		/// </summary>
		public override void Subscribe()
		{
			// The subscriber calls OrderFilled for fills on the alert definition's symbols.
			AlertSubscriber = new MTAlertSubscriberTradeFills(this, this.AlertDef.GetSymbols(), OrderFilled);
			AlertSubscriber.Subscribe();
		}
	}
}

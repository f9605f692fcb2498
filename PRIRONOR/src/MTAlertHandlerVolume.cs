/*
 * Sums the volume of recent ticks for one symbol on each quote change and fires when the total
 * reaches the alert's volume. The scan walks backward from the newest tick under the symbol's read
 * lock. refTick ends as the oldest undeleted tick inside the window and is reported as the
 * reference quote and price.
 */
using System;
using System.Diagnostics;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Fires when the volume traded in the last MainDuration (a time span in ticks) reaches the
	/// alert's volume (MainValue).
	/// </summary>
	internal class MTAlertHandlerVolume : MTAlertHandler
	{
		private readonly double AlertVolume = 0;
		private readonly long AlertDuration = 0;

		public MTAlertHandlerVolume(MTAlertManager newManager, MTAlertBase newAlertDef) : base(newManager, newAlertDef)
		{
			AlertVolume = AlertDef.MainValue;
			// A negative duration is clamped to zero, which narrows the window to ticks stamped
			// the same as the newest one.
			AlertDuration = Math.Max(0, AlertDef.MainDuration);
		}

		public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
			if (!CanTrigger(dataSource.Symbol))
				return AlertUpdateResponse.Handled;

			if (AlertVolume <= 0)
				return AlertUpdateResponse.Handled;

			double totVol = 0;
			TickQuote newestTick, refTick;
			dataSource.SymbolLock.EnterReadLock();
			try
			{
				int lastIndex = dataSource.NumTicks - 1;
				if (lastIndex < 0)
					return AlertUpdateResponse.Handled;

				newestTick = dataSource.GetTick(lastIndex, true);
				refTick = newestTick;
				long minTime = newestTick.QuoteTimeTicks - AlertDuration;
				for (int i = lastIndex; i >= 0; i--)
				{
					TickQuote tick = dataSource.GetTick(i, true);
					// A tick exactly at minTime still counts: with a 60-second duration and the
					// newest tick at T, a tick at T minus 60 s is summed. The first older tick
					// ends the walk, while deleted ticks are skipped without ending it.
					if (tick.QuoteTimeTicks < minTime) break;
					if (tick.IsDeleted) continue;
					totVol += tick.Volume;
					refTick = tick;
				}
			}
			finally
			{
				dataSource.SymbolLock.ExitReadLock();
			}

			if (totVol >= AlertVolume && IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol))
			{
				if (MTLogging.Level(10))
					Debug.WriteLine($"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED VOLUME: Alert={AlertDef.Desc}, Symbol={dataSource.Symbol}, AlertVolume={AlertVolume}, Volume={totVol}");

				AlertManager.AlertTrigged(this, new AlertTriggerPayload
				{
					Key = dataSource.Symbol,
					AlertType = MTAlertType.Volume,
					Symbol = new MTSymbol(dataSource),
					TriggerValue = totVol,
					TriggerQuote = newestTick,
					RefQuote = refTick,
					RefValue = refTick.Price
				});
			}

			return AlertUpdateResponse.Handled;
		}
	}
}

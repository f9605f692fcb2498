using System;
using System.Diagnostics;
using PRIRONOR.Config;
using PRIRONOR.Threaded;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// This handles returning TRUE and FALSE for Crossing Range cross up and down alerts.
	/// </summary>
	internal class MTAlertHandlerCrossRange: MTAlertHandler
	{
		/// <summary>
		/// The % to calculate distance from min (0%) to max (100%) in the range.
		/// </summary>
		private readonly double DayRangePercent;

		/// <summary>
		/// This is the per-symbol cache.  TKey = Symbol; TValue = previous price
		/// </summary>
		private TDictionary<string, double> PreviousPrice = new TDictionary<string, double>();

        /// <summary>
		/// Initializes the instance of the MTAlertHandlerCrossRange class and sets the required fields.
		/// </summary>
		/// <param name="newManager">The MTAlertManager that owns this handler.</param>
		/// <param name="newAlertDef">The MTAlertBase structure that contains the alert definition.</param>
		public MTAlertHandlerCrossRange(MTAlertManager newManager, MTAlertBase newAlertDef)
			: base(newManager, newAlertDef)
		{
			DayRangePercent = this.AlertDef.MainPrice;

			if (newAlertDef.AlertCategory == MTAlertCategory.SingleSymbol)
				ArmAlert(newAlertDef.GetSymbols());
		}

		public override void ClearCache(string key)
		{
			string sKey = key;
			this.PreviousPrice.Remove(sKey);
		}

		public override void ArmAlert(string key)
		{
			string sKey = key;
			base.ArmAlert(key);

			if (!String.IsNullOrWhiteSpace(sKey))
			{
				SymbolData sData = MTSettings.CurrentApp.SDATA.FindSymbolItem(sKey, true);

				if (sData != null)
					this.PreviousPrice.AddIfNotExistsElseUpdate(sKey, this.ActionPrice(sData));
			}
		}

		/// <summary>
        /// Called when there is a quote revived for the selected symbol.
        /// This is where we evaluate whether to perform the alert.
		/// </summary>
		/// <param name="dataSource">The SymbolData instance for which the update has taken place</param>
		/// <param name="e">The SymbolDataEventArgs instance that has the details about the quote update.</param>
		/// <param name="callType">An enumeration that indiceates whether this is a manual or timer-based update.</param>
		/// <returns></returns>
		public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
            if (!CanTrigger(dataSource.Symbol))
                return AlertUpdateResponse.Handled;

            // Zero marks an unknown previous price; the block below tries to seed it from history.
            double prevHour = PreviousPrice.GetValueAddIfNotExist(dataSource.Symbol, () => 0);

            dataSource.SymbolLock.EnterReadLock();
            try
            {
                if (dataSource.NumTicks < 1)
                    return AlertUpdateResponse.Handled;

                // The seed comes from the second-to-last tick so that a cross on the latest tick
                // is still detectable. It is read under the symbol lock.
                if (prevHour == 0 && dataSource.NumTicks > 1)
                {
                    TickQuote tick = dataSource.GetTick(dataSource.NumTicks - 2);

                    PreviousPrice[dataSource.Symbol] = prevHour = this.HistPrice(tick);
                }
            }
            finally
            {
                dataSource.SymbolLock.ExitReadLock();
            }

            double currentPrice = this.ActionPrice(dataSource);

		    // The target is the percent position within today's low-high range. For example, low
		    // 90, high 110 and 25% give 95. Values outside 0 to 100 put the target outside the
		    // range.
		    double targetPrice = dataSource.Low + (dataSource.High - dataSource.Low) * DayRangePercent / 100.0;

            // When either price is zero, nothing fires and the current price is stored as the new
            // baseline.
            if (prevHour != 0.0 && currentPrice != 0.0)
            {
                if (prevHour < targetPrice && currentPrice >= targetPrice)
                {
                    if ((this.AlertDef.AlertType & MTAlertType.CrossingUpRangePercent) != 0)
                    {
                        if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, default(DateTime)))
                        {
                            if (MTLogging.Level(1) && MTSettings.IsDeveloper)
                                Debug.WriteLine(
                                    $"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED RANGE CROSS UP: Alert={AlertDef.Desc}, Source.TYPE={dataSource.GetType()}, Symbol={dataSource.Symbol}, AlertPrice={DayRangePercent}, PrevPrice={prevHour}, CurrentPrice={currentPrice}");
                            AlertManager.AlertTrigged(this, new AlertTriggerPayload()
                                {
                                    Key = dataSource.Symbol,
                                    AlertType = MTAlertType.CrossingUpRangePercent,
                                    Symbol = new MTSymbol(dataSource),
                                    TriggerValue = currentPrice,
                                    TriggerQuote = dataSource.GetLastTick()
                                });
                        }
                    }

                    // The stored price moves with every quote: the target moves with the day's
                    // range, so an older baseline could sit on the other side of it.
                    PreviousPrice[dataSource.Symbol] = currentPrice;
                }
                else if (prevHour > targetPrice && currentPrice <= targetPrice)
                {
                    if ((this.AlertDef.AlertType & MTAlertType.CrossingDownRangePercent) != 0)
                    {
                        if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, default(DateTime)))
                        {
                            if (MTLogging.Level(1) && MTSettings.IsDeveloper)
                                Debug.WriteLine(
                                    $"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED RANGE CROSS DOWN: Alert={AlertDef.Desc}, Source.TYPE={dataSource.GetType()}, Symbol={dataSource.Symbol}, AlertPrice={DayRangePercent}, PrevPrice={prevHour}, CurrentPrice={currentPrice}");
                            AlertManager.AlertTrigged(this, new AlertTriggerPayload()
                                {
                                    Key = dataSource.Symbol,
                                    AlertType = MTAlertType.CrossingDownRangePercent,
                                    Symbol = new MTSymbol(dataSource),
                                    TriggerValue = currentPrice,
                                    TriggerQuote = dataSource.GetLastTick()
                                });
                        }
                    }

                    PreviousPrice[dataSource.Symbol] = currentPrice;
                }
                else
                    PreviousPrice[dataSource.Symbol] = currentPrice;
            }
            else
                PreviousPrice[dataSource.Symbol] = currentPrice;

			return AlertUpdateResponse.Handled;
		}
	}
}

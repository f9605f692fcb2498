using System;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using Newtonsoft.Json;
using PRIRONOR.Threaded;
using System.Diagnostics;
using PRIRONOR.Charting;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    /// <summary>
    /// Concrete handler for TradeSize.
    /// </summary>
    class MTAlertHandlerTEST : MTAlertHandler
    {
        long MainSize = 0;
        /// <summary>
        /// Per symbol, the index of the last tick already checked; the next check starts one past
        /// it.
        /// </summary>
        private TDictionary<string, int> PrevRecords = null;

        #region Constructor

        public MTAlertHandlerTEST(MTAlertManager newManager, MTAlertBase newAlertDef):base(newManager, newAlertDef)
        {
            // Volume threshold in whole shares taken from MainPrice; Convert.ToInt64 rounds to the
            // nearest integer, with ties to even.
            this.MainSize = Convert.ToInt64(this.AlertDef.MainPrice); //will be 0 of main is price

            PrevRecords = new TDictionary<string, int>();
        }
        #endregion Constructor

        #region Operational
        /// <summary>
        /// Re-arm a new one shot alert from monitoring.
        /// </summary>
        /// <param name="key"></param>
        public override void ArmAlert(string key)
        {
            string mykey = key;
            base.ArmAlert(key); //normal push to authorized list and reset

            if (!AlertDef.IsNotifyImmediateClear && !String.IsNullOrWhiteSpace(mykey))
            {
                SymbolData newSym = MTSettings.CurrentApp.SDATA.FindSymbolItem(mykey, true);
                if (newSym != null)
                {
                    if (PrevRecords.ContainsKey(newSym.Symbol))
                    {
                        // Only symbols already tracked are reset; moving them to the latest tick
                        // keeps older qualifying trades from firing again once rearmed.
                        PrevRecords[newSym.Symbol] = newSym.NumTicks - 1;  //reset already fired symbol so it rearms back to current tick
                    }
                }
            }
        }

        /// <summary>
        /// Monitored symbol(s) has received updates..
        /// MUST OVERRIDE !
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="e">Status, etc</param>
        public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
        {
            try
            {
                if (!CanTrigger(dataSource.Symbol))
                    return AlertUpdateResponse.Handled;
                if (e.ChangeType != SymbolDataChangeType.Quote)
                {
                    if (PrevRecords.ContainsKey(dataSource.Symbol))
                    {
                        // Non-quote updates such as backfill move the mark to the newest tick
                        // without testing it, so loaded history never alerts.
                        PrevRecords[dataSource.Symbol] = dataSource.NumTicks - 1;  //reset for other updates (e.g. backfill)...avoids ding if those ticks meet criteria
                    }
                    return AlertUpdateResponse.Handled;
                }

                //position old ticks to last known
                int preTicks = PrevRecords.GetValueAddIfNotExist(dataSource.Symbol, () => { return dataSource.NumTicks - 1; }); //initial last count or at last time tick was checked          
                int curSeq = preTicks + 1; //re-process last known prevtick plus following
                if (curSeq < dataSource.NumTicks)
                {
                    VirtualTicks ticksIn = new VirtualTicks(dataSource, MTSettings.CurrentApp.SDATA.TicksPerPage, false);
                    for (; curSeq < ticksIn.Count; curSeq++)
                    {
                        TickQuote newTick = ticksIn[curSeq];
                        // The volume test happens before the symbol and regular-hours checks, so a
                        // large trade outside hours still ends a one-shot loop without alerting.
                        if (newTick.Volume >= MainSize)
                        {
                            if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, default(DateTime)))
                            {
                                if (MTLogging.Level(1) && MTSettings.IsDeveloper)
                                    System.Diagnostics.Debug.WriteLine($"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED TRADE SIZE: Alert={AlertDef.Desc}, Source.TYPE={dataSource.GetType()}, Symbol={dataSource.Symbol}, triggerSize={newTick.Volume}, triggerQuote={newTick}");
                                AlertManager.AlertTrigged(this, new AlertTriggerPayload() { Key = dataSource.Symbol, AlertType = MTAlertType.TradeSize, Symbol = new MTSymbol(dataSource), TriggerValue = newTick.Volume, TriggerQuote = newTick }, false, default(DateTime));
                            }

                            if (!AlertDef.IsNotifyImmediateClear) //one-shot alert..avoid spamming...only ding once and disable until rearmed.
                            {
                                // One-shot mode stops at the first qualifying trade, yet the mark
                                // below still moves to the end, skipping the rest of this batch.
                                break;
                            }
                            else //allow more loop thru ticks since multiple valid alerts may be grouped into a single update
                            {
                                if (!CanTrigger(dataSource.Symbol))
                                    break;
                            }
                        }
                    }
                    // Marks the last tick seen, e.g. 120 ticks gives 119, so the next call begins
                    // at 120.
                    curSeq = ticksIn.Count - 1;
                }
                else
                {
                    curSeq = dataSource.NumTicks - 1;
                }
                PrevRecords[dataSource.Symbol] = curSeq; //last tick processed...which will be +1 at start of next for next loop
            }
            catch (Exception ex)
            {
                // Errors are logged and the call still returns Handled, so one bad update does not
                // stop alerting; the mark is not moved then.
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, null, null, ex, $"MTAlertHandlerTradeSize.QuoteChanged for {GetType()}: {dataSource.Symbol}");

            }
            return AlertUpdateResponse.Handled; //done for cleanup after child
        }
        #endregion
    }

}

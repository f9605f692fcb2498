/*
 * Watches a symbol's ticks and raises a new-high or new-low alert when a trade price reaches a
 * trigger level. The trigger level is set at or inside the session high/low, or at or inside the
 * 52-week high/low when the alert type lacks the daily bit. For each symbol a LastPriceRec holds
 * the last scanned tick index, the running high and low, and the last price that fired on each
 * side. This lets each QuoteChanged call scan only ticks added since the previous call. ArmAlert
 * and non-ECN quote changes re-base an existing record on the current high/low and last tick, so
 * older ticks cannot fire.
 */
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using System;
using System.Diagnostics;

namespace PRIRONOR
{
    internal class MTAlertHandlerHiLo : MTAlertHandler
    {
        /// <summary>
        /// Per-symbol scan state. TriggerPriceHigh/TriggerPriceLow hold the last fired price, or a
        /// starting guard one unit inside the high/low, so a side fires again only on a strictly
        /// higher or lower price. Being a struct, a modified copy must be stored back into
        /// PrevHighLowPrice.
        /// </summary>
        private struct LastPriceRec
        {
            public double HighPrice;
            public double LowPrice;
            public float TriggerPriceHigh;
            public float TriggerPriceLow;
            public int TickIndex;
            public VirtualTicks VT;

            /// <summary>
            /// A negative index, such as NumTicks - 2 for a symbol with one tick, is clamped to 0.
            /// </summary>
            public LastPriceRec(double highValue, double lowValue, float triggerValueHigh, float triggerValueLow, int priceIndex, VirtualTicks vt)
            {
                HighPrice = highValue;
                LowPrice = lowValue;
                TriggerPriceHigh = triggerValueHigh;
                TriggerPriceLow = triggerValueLow;
                TickIndex = Math.Max(0, priceIndex);
                VT = vt;
            }
        }

        /// <summary>
        /// Distance of the trigger level from the high/low. Read as a price amount, a percent of
        /// the high or low, or a percent of the high-low range, depending on the two flags below.
        /// </summary>
        readonly double AlertPriceOffset = 0;
        readonly bool IsPercentOffset;
        readonly bool IsPercentRangeOffset;
        /// <summary>
        /// Set only for daily alerts that also carry ReminderDailyAdjust; when set, odd-lot ticks
        /// cannot fire either side.
        /// </summary>
        readonly bool IgnoreOddLots = false;
        private TDictionary<string, LastPriceRec> PrevHighLowPrice = null;
        /// <summary>
        /// True when the alert type has the NewHighLow bit; otherwise High52/Low52 are used
        /// throughout.
        /// </summary>
        private bool IsAlertDaily = true;
        private bool IsAlertLow = false;
        private bool IsAlertHigh = false;

        public MTAlertHandlerHiLo(MTAlertManager newManager, MTAlertBase newAlertDef) : base(newManager, newAlertDef)
        {
            AlertPriceOffset = AlertDef.MainPrice;
            IsPercentOffset = (AlertDef.AlertFlags & MTAlertFlags.MainValuePercent) != 0;
            IsPercentRangeOffset = (AlertDef.AlertFlags & MTAlertFlags.MainValuePercentOfRange) != 0;

            // Initialize the values
            PrevHighLowPrice = new TDictionary<string, LastPriceRec>();

            IsAlertDaily = (AlertDef.AlertType & (MTAlertType.NewHighLow)) != 0;

            if ((AlertDef.AlertType & (MTAlertType.NewHigh | MTAlertType.NewHigh52)) != 0)
            {
                IsAlertHigh = true;
            }
            if ((AlertDef.AlertType & (MTAlertType.NewLow | MTAlertType.NewLow52)) != 0)
            {
                IsAlertLow = true;
            }

            if (IsAlertDaily && (AlertDef.AlertFlags & MTAlertFlags.ReminderDailyAdjust) != 0)
                IgnoreOddLots = true;
        }

        /// <summary>
        /// Re-arming re-bases an already tracked symbol on its current high/low and last tick
        /// index, keeping its fired-price guards and tick cursor, so highs already reached do not
        /// alert again. Skipped for immediate-clear alerts; symbols without a record are left for
        /// QuoteChanged to create.
        /// </summary>
        public override void ArmAlert(string key)
        {
            string theKey = key;
            base.ArmAlert(key);
            
            if (AlertDef.IsNotifyImmediateClear == false && !string.IsNullOrWhiteSpace(theKey))
            {
                SymbolData symbolData = MTSettings.CurrentApp.SDATA.FindSymbolItem(theKey, true);
                if (symbolData != null)
                {
                    double theHigh = IsAlertDaily ? symbolData.High : symbolData.High52;
                    double theLow = IsAlertDaily ? symbolData.Low : symbolData.Low52;

                    // These need to be set to Current so that we don't immediately alert on the existing high/low
                    if (PrevHighLowPrice.ContainsKey(symbolData.Symbol))
                    {
                        LastPriceRec prevRec = PrevHighLowPrice[symbolData.Symbol];
                        PrevHighLowPrice[symbolData.Symbol] = new LastPriceRec(theHigh, theLow, prevRec.TriggerPriceHigh, prevRec.TriggerPriceLow, symbolData.NumTicks - 1, prevRec.VT);
                    }
                }
            }
        }

        /// <summary>
        /// Scans ticks added since the symbol's stored index and fires when a price passes the
        /// trigger level. For daily alerts, high/low-flagged ticks move the running high/low. A
        /// fire ends the scan unless the alert is daily, immediate-clear and can still trigger.
        /// </summary>
        public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
        {
            // Reset all the prices if it was not trigger
            if (!CanTrigger(dataSource.Symbol))
                return AlertUpdateResponse.Handled;

            // ECN changes skip this re-base and scan from the stored index; any other change moves
            // an existing record to the current high/low and the last tick.
            if (e.ChangeType != SymbolDataChangeType.ECN)
            {
                double theHigh = IsAlertDaily ? dataSource.High : dataSource.High52;
                double theLow = IsAlertDaily ? dataSource.Low : dataSource.Low52; 

                // These need to be set to current so that we don't immediately alert on the existing high/low
                if (PrevHighLowPrice.ContainsKey(dataSource.Symbol))
                {
                    LastPriceRec prevRec = PrevHighLowPrice[dataSource.Symbol];
                    PrevHighLowPrice[dataSource.Symbol] = new LastPriceRec(theHigh, theLow, prevRec.TriggerPriceHigh, prevRec.TriggerPriceLow, dataSource.NumTicks - 1, prevRec.VT);
                }
            }

            // Normal Processing
            if (dataSource.Last != 0)
            {
                // No scan happens until the symbol has a last price, nor while a watched side's
                // high or low is still zero.
                bool EmptyDataSource = false;
                
                double highPrice = 0;
                double lowPrice = 0;

                LastPriceRec lp = new LastPriceRec();
                int processTickIndex = 0;
                if (IsAlertHigh)
                {
                    highPrice = IsAlertDaily ? dataSource.High : dataSource.High52;
                    if (highPrice == 0)
                        EmptyDataSource = true;
                }
                if (IsAlertLow)
                {
                    lowPrice = IsAlertDaily ? dataSource.Low : dataSource.Low52;
                    if (lowPrice == 0)
                        EmptyDataSource = true;
                }
                
                if (EmptyDataSource)
                    return AlertUpdateResponse.Handled;

                // First sight of a symbol: guards sit one unit inside the current high/low and the
                // index points two before the end, so only the newest tick is scanned. Example:
                // NumTicks 10 gives TickIndex 8, and the loop reads index 9 only.
                lp = PrevHighLowPrice.GetValueAddIfNotExist(dataSource.Symbol, () => {
                    highPrice = IsAlertDaily ? dataSource.High : dataSource.High52;
                    lowPrice = IsAlertDaily ? dataSource.Low : dataSource.Low52;
                    return new LastPriceRec(highPrice, lowPrice, Convert.ToSingle(highPrice) - 1, Convert.ToSingle(lowPrice) + 1, dataSource.NumTicks - 2,
                        new VirtualTicks(dataSource, MTSettings.CurrentApp.SDATA.TicksPerPage, false));
                });

                processTickIndex = lp.TickIndex + 1;
                // Daily alerts resume from the stored running high/low; 52-week alerts always use
                // the symbol's current High52/Low52.
                highPrice = IsAlertDaily ? lp.HighPrice : dataSource.High52;
                lowPrice = IsAlertDaily ? lp.LowPrice : dataSource.Low52;
                VirtualTicks vt = lp.VT;
                vt.Count = dataSource.NumTicks;

                double triggerHighPrice = Double.MaxValue;
                double triggerLowPrice = 0.0;

                // Recomputes both thresholds from the captured highPrice/lowPrice, so calling it
                // after a high/low tick moves them. Example with high 200, low 100, offset 10:
                // percent gives 180/110, percent of range gives 190/110, plain offset gives
                // 190/110. An offset of 0 puts the threshold exactly on the high/low.
                Action DefTriggerPrices = () =>
                {
                    if (IsPercentOffset)
                    {
                        triggerHighPrice = highPrice - (highPrice * AlertPriceOffset) / 100;
                        triggerLowPrice = lowPrice + (lowPrice * AlertPriceOffset) / 100;
                    }
                    else if (IsPercentRangeOffset)
                    {
                        triggerHighPrice = highPrice - ((highPrice - lowPrice) * AlertPriceOffset) / 100;
                        triggerLowPrice = lowPrice + ((highPrice - lowPrice) * AlertPriceOffset) / 100;
                    }
                    else
                    {
                        triggerHighPrice = highPrice - AlertPriceOffset;
                        triggerLowPrice = lowPrice + AlertPriceOffset;
                    }
                };
                DefTriggerPrices();

                float tickPrice = 0;
                long TickOffset = 0;
                for (; processTickIndex < vt.Count; processTickIndex++)
                {
                    TickQuote q = vt[processTickIndex];

                    // For 52-week alerts this block is skipped, so the thresholds stay fixed for
                    // the whole scan.
                    if (IsAlertDaily && q.IsHighLow)
                    {
                        // In the Case of Forex we want to filter out all bid-priced trades.
                        // There is no way to directly filter on Exchange in live data
                        // but it also makes no sense to figure HL based on Exchange.

                        bool UseTick = true;
                        switch (dataSource.SymbolType)
                        {
                            case Shared.SymbolType.Cash:
                            case Shared.SymbolType.Future:
                                // For cash and future symbols an odd-lot tick is not used to track
                                // the high/low. Other types use every flagged tick here, though
                                // the high branch below still skips odd lots.
                                UseTick = !q.IsOddLot(0d);
                                break;
                        }

                        if (UseTick)
                        {
                            if (q.IsHigh && q.IsOddLot(0d) == false)
                            {
                                // A high-flagged tick below the running high restarts the stored
                                // record from that price. The high guard is set one unit under it
                                // and the index at this tick.
                                if (highPrice.GreaterThan(q.Price))
                                {
                                    lp = PrevHighLowPrice[dataSource.Symbol] = new LastPriceRec(q.Price, lp.LowPrice, q.Price - 1, lp.TriggerPriceLow, processTickIndex, lp.VT);
                                };
                                highPrice = q.Price;
                            }
                            if (q.IsLow)
                            {
                                // Mirror case for the low: a low-flagged tick above the running
                                // low restarts the record, with the low guard one unit above it.
                                if (lowPrice.LessThan(q.Price))
                                {
                                    lp = PrevHighLowPrice[dataSource.Symbol] = new LastPriceRec(lp.HighPrice, q.Price, lp.TriggerPriceHigh, q.Price + 1, processTickIndex, lp.VT);
                                };
                                lowPrice = q.Price;
                            }

                            DefTriggerPrices();
                        }
                    }
                    
                    tickPrice = ActionTickPrice(q);

                    // Fires when the price is strictly above the last fired high and at or above
                    // the threshold. The guard rises to this price even when the symbol is not
                    // alertable or outside regular hours, so such a level is passed over without
                    // an alert.
                    if (IsAlertHigh && tickPrice > lp.TriggerPriceHigh && triggerHighPrice.LessOrEqualTo(tickPrice) && (IgnoreOddLots == false || q.IsOddLot(0d) == false))
                    {
                        lp.TriggerPriceHigh = tickPrice;
                        if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, out DateTime currentTime))
                        {
                            if ((AlertDef.IsNotifyImmediateClear == false && MTLogging.Level(LoggingLevel.Normal)) || MTLogging.Level(LoggingLevel.Info))
                                Trace.WriteLine($"ALERT HANDLER={this.GetType()}, AlertID={AlertDef.ID}, HandlerID={AlertID} TRIGGERED NEW HIGH: Alert={AlertDef.Desc}, Source.TYPE={dataSource.GetType()}, Symbol={dataSource.Symbol}, triggerPrice={tickPrice}, highPrice={highPrice}, lowPrice={lowPrice}");

                            AlertManager.AlertTrigged(this, new AlertTriggerPayload {
                                    Key = dataSource.Symbol,
                                    AlertType = IsAlertDaily ? MTAlertType.NewHigh : MTAlertType.NewHigh52,
                                    Symbol = new MTSymbol(dataSource),
                                    RefValue = highPrice.ToDouble(MidpointRounding.ToEven, 10),
                                    TriggerValue = ((float)tickPrice).ToDouble(),
                                    TriggerQuote = q,
                                },
                                silent: false, triggerDT: Shared.MTUtil.UtcNowSynced.AddTicks(TickOffset));
                            // Each fire in one scan adds 100 ticks (10 microseconds), giving
                            // several alerts from the same call distinct, increasing timestamps.
                            TickOffset += 100;
                        }

                        // Breaking here also skips the low check for this tick. The index below
                        // still moves to the last tick, so later ticks in this batch are not
                        // rescanned.
                        if (AlertDef.IsNotifyImmediateClear == false || IsAlertDaily == false)
                        {
                            break;
                        }
                        else if (CanTrigger(dataSource.Symbol) == false)
                        {
                            break;
                        }
                    }
                    // Mirrors the high side: strictly below the last fired low and at or below the
                    // threshold.
                    if (IsAlertLow && tickPrice < lp.TriggerPriceLow && triggerLowPrice.GreaterOrEqualTo(tickPrice) && (IgnoreOddLots == false || q.IsOddLot(0d) == false))
                    {
                        lp.TriggerPriceLow = tickPrice;

                        if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, out DateTime currentTime))
                        {
                            if ((AlertDef.IsNotifyImmediateClear == false && MTLogging.Level(LoggingLevel.Normal)) || MTLogging.Level(LoggingLevel.Info))
                                Trace.WriteLine($"ALERT HANDLER={this.GetType()}, AlertID={AlertDef.ID}, HandlerID={AlertID} TRIGGERED NEW LOW: Alert={AlertDef.Desc}, Source.TYPE={dataSource.GetType()}, Symbol={dataSource.Symbol}, triggerPrice={tickPrice}, highPrice={highPrice}, lowPrice={lowPrice}");

                            AlertManager.AlertTrigged(this, new AlertTriggerPayload {
                                    Key = dataSource.Symbol,
                                    AlertType = IsAlertDaily ? MTAlertType.NewLow : MTAlertType.NewLow52,
                                    Symbol = new MTSymbol(dataSource),
                                    RefValue = lowPrice.ToDouble(MidpointRounding.ToEven, 10),
                                    TriggerValue = ((float)tickPrice).ToDouble(),
                                    TriggerQuote = q
                                },
                                silent: false, triggerDT: Shared.MTUtil.UtcNowSynced.AddTicks(TickOffset));
                            TickOffset += 100;
                        }

                        if (AlertDef.IsNotifyImmediateClear == false || IsAlertDaily == false)
                        {
                            break;
                        }
                        else if (CanTrigger(dataSource.Symbol) == false)
                        {
                            break;
                        }
                    }
                };

                // When the cursor matches the symbol's last tick, the record takes the symbol's
                // current high/low; otherwise it keeps the running values from the scan.
                lp.TickIndex = vt.Count - 1;
                if(lp.TickIndex == dataSource.NumTicks - 1)
                {
                    lp.HighPrice = IsAlertDaily ? dataSource.High : dataSource.High52;
                    lp.LowPrice = IsAlertDaily ? dataSource.Low : dataSource.Low52;
                }
                else
                {
                    lp.HighPrice = highPrice;
                    lp.LowPrice = lowPrice;
                }
                // lp is a struct copy, so this write-back is what keeps the guards, index and
                // high/low for the next call.
                PrevHighLowPrice[dataSource.Symbol] = lp;
            };

            return AlertUpdateResponse.Handled;
        }
    }
}

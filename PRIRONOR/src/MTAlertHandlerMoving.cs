using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows;

using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;

namespace PRIRONOR
{
    /// <summary>
    /// Triggers an alert when the price moves up or down by a set amount or percentage within a time period
    /// </summary>
    internal class MTAlertHandlerMoving : MTAlertHandler
    {
        private readonly bool IsPercentChange = false;
        private readonly bool UpAlert = false;
        private readonly bool DownAlert = false;
        private readonly double AlertPriceChange = 0;
        private readonly long AlertDuration = 0;

        /// <summary>
        /// Index of the lowest tick in the window for each symbol. Up moves are measured from it,
        /// and it is kept only when UpAlert is set.
        /// </summary>
        private TDictionary<string, int> LookupLowTickIndex = new TDictionary<string, int>();
        /// <summary>
        /// The tick at LookupLowTickIndex, kept so its price and time can be read without indexing
        /// back into the ticks.
        /// </summary>
        private TDictionary<string, StoredData.TickQuote> LookupLowTick = new TDictionary<string, TickQuote>();

        /// <summary>
        /// Index of the highest tick in the window for each symbol. Down moves are measured from
        /// it, and it is kept only when DownAlert is set.
        /// </summary>
        private TDictionary<string, int> LookupHighTickIndex = new TDictionary<string, int>();
        private TDictionary<string, StoredData.TickQuote> LookupHighTick = new TDictionary<string, TickQuote>();

        public MTAlertHandlerMoving(MTAlertManager newManager, MTAlertBase newAlertDef) : base(newManager , newAlertDef)
        {
            DoAsyncUpdates = true;

            AlertPriceChange = AlertDef.MainPrice;
            AlertDuration = AlertDef.MainDuration;
            if (AlertDuration == 0)  //if no Duration was passed, use one day
                AlertDuration = TimeSpan.TicksPerDay;

            // Up and down come from the same flag set and can both be on. Any percent flag makes
            // AlertPriceChange a percentage for both directions.
            UpAlert = (AlertDef.AlertType & (MTAlertType.MovingUp | MTAlertType.MovingUpPT)) != 0;
            DownAlert = ((AlertDef.AlertType & (MTAlertType.MovingDown | MTAlertType.MovingDownPT)) != 0);
            IsPercentChange = (AlertDef.AlertType & MTAlertType.MovingUpDownPT)!=0;
        }

        /// <summary>
        /// Only symbols that are already tracked are touched, and none are added. An index of 0 is
        /// not negative, so QuoteChanged keeps using the stored reference tick rather than asking
        /// for a full recalc.
        /// </summary>
        public override void ClearCache(string key)
        {
            string Key = key;

            LookupLowTickIndex.UpdateValueIfKeyExists(Key, 0);
            LookupHighTickIndex.UpdateValueIfKeyExists(Key, 0);
        }

        /// <summary>
        /// Re-arming moves both references to the last tick, so a new move is measured from now.
        /// Without this the move that just fired would fire again on the next tick.
        /// </summary>
        public override void ArmAlert(string key)
        {
            string Key = key;

            base.ArmAlert(key);

            // A key that has never been calculated is left alone; its first tick in QuoteChanged
            // will ask for a full recalc.
            if (!string.IsNullOrWhiteSpace(Key) &&      //If key is supplied and we already have key we already have symbol for this alert.  We must just be re-arming
                LookupLowTickIndex.ContainsKey(Key))    //Alert was triggered, so we must just re-arm it now
            {
                SymbolData SData = MTSettings.CurrentApp.SDATA.FindSymbolItem(Key, true);
                if (SData!=default)
                {
                    VirtualTicks Ticks = new VirtualTicks(SData, MTSettings.CurrentApp.SDATA.TicksPerPage, false);
                    if (Ticks.Count>0)
                    {
                        int lowTickIndex = Ticks.GetLastTickIndex(Ticks.Count - 1);
                        if (LookupLowTickIndex.UpdateValueIfKeyExists(Key, lowTickIndex))
                            LookupLowTick[Key] = Ticks[lowTickIndex];

                        if (LookupHighTickIndex.UpdateValueIfKeyExists(Key, lowTickIndex))
                            LookupHighTick[Key] = Ticks[lowTickIndex];
                    }
                    else
                    {
                        // With no ticks there is no reference, so the entries are dropped. The
                        // next added tick then finds no key and queues a full recalc.
                        LookupLowTick.Remove(Key);
                        LookupLowTickIndex.Remove(Key);

                        LookupHighTick.Remove(Key);
                        LookupHighTickIndex.Remove(Key);
                    }
                }
            }
        }

        /// <summary>
        /// Any return other than Handled asks the caller to call back with that value as callType.
        /// That is how the full recalcs below get run.
        /// </summary>
        public override AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType)
        {
            if (!CanTrigger(dataSource.Symbol))
                return AlertUpdateResponse.Handled; 

            if (dataSource.NumTicks<1)
                return AlertUpdateResponse.Handled;

            switch (e.ChangeType)
            {
                case SymbolDataChangeType.AddedNewTick:
                    {
                        int LookupLowTickIndex_idx = Int32.MaxValue,    //idx of the old low tick, we should have lookup values.
                            LookupHighTickIndex_idx = Int32.MaxValue;
                        TickQuote lowTick = default,
                            highTick = default;

                        if (UpAlert)    //UpAlerts to hight Ticks
                        {
                            // A symbol with no stored index gets -1. Its reference must come from
                            // FullCalc, because VirtualTicks indexes use a different offset than
                            // SymbolData.
                            LookupLowTickIndex_idx = LookupLowTickIndex.GetValueAddIfNotExist(dataSource.Symbol
                                , new Func<int>(() =>
                                {
                                    return -1;  //return -1 when Alerted found key and had to load it, index is a different offset with VirtualTicks
                                }));

                            if (LookupLowTickIndex_idx < 0)
                            {
                                // QueueFullRecalc is an initial run, and triggers stay off until
                                // the last tick. QueueFullRecalcWAlerts rescans with triggers
                                // allowed.
                                if (callType == AlertUpdateResponse.QueueFullRecalc)
                                {
                                    FullCalc(dataSource, 0, true);
                                    return AlertUpdateResponse.Handled;    //Full Recalc is complete, re-subscribe to all changes
                                }
                                else if (callType == AlertUpdateResponse.QueueFullRecalcWAlerts)
                                {
                                    FullCalc(dataSource);
                                    return AlertUpdateResponse.Handled;    //Full Recalc is complete, re-subscribe to all changes
                                }
                                else
                                    return AlertUpdateResponse.QueueFullRecalcWAlerts;   //Full recalc is needed
                            }

                            lowTick = LookupLowTick[dataSource.Symbol];
                        }

                        if (DownAlert)  //DownAlerts move to low Ticks
                        {
                            LookupHighTickIndex_idx = LookupHighTickIndex.GetValueAddIfNotExist(dataSource.Symbol
                                , new Func<int>(() =>
                                {
                                    return -1;  //return -1 when Alerted found key and had to load it, index is a different offset with VirtualTicks
                                }));

                            if (LookupHighTickIndex_idx < 0)
                            {
                                if (callType == AlertUpdateResponse.QueueFullRecalc)
                                {
                                    FullCalc(dataSource, 0, true);
                                    return AlertUpdateResponse.Handled;    //Full Recalc is complete, re-subscribe to all changes
                                }
                                else if (callType == AlertUpdateResponse.QueueFullRecalcWAlerts)
                                {
                                    FullCalc(dataSource);
                                    return AlertUpdateResponse.Handled;    //Full Recalc is complete, re-subscribe to all changes
                                }
                                else
                                    return AlertUpdateResponse.QueueFullRecalcWAlerts;   //Full recalc is needed
                            }

                            highTick = LookupHighTick[dataSource.Symbol];
                        }

                        bool state = false;
                        // A deleted reference tick means an older tick may now be the low or high,
                        // so the window is rescanned from just after the smaller stored index. An
                        // unused direction keeps Int32.MaxValue, so Math.Min picks the one in use.
                        if (lowTick.IsDeleted||highTick.IsDeleted)  //If a trigger lastTick or currentTick was deleted, we need a Full Recalc, as an older tick will replace what was removed
                        {
                            state = true;                       //Don't need to check if we already have new low tick, just redo both for now
                            FullCalc(dataSource, Math.Min(LookupLowTickIndex_idx, LookupHighTickIndex_idx) + 1);
                        }
                        else
                        {
                            if (!state && UpAlert)    //UpAlerts to hight Ticks
                            {
                                // False means there are no ticks or the reference tick has aged
                                // out of AlertDuration. The window is then rescanned rather than
                                // updated one tick at a time.
                                if (!UpdateCalcUp(dataSource, lowTick))       //if lowTick was deleted, need a recalc
                                {
                                    state = true;                       //Don't need to check if we already have new low tick, just redo both for now
                                    FullCalc(dataSource, Math.Min(LookupLowTickIndex_idx, LookupHighTickIndex_idx));
                                }
                            }

                            if (!state && DownAlert)  //DownAlerts move to low Ticks
                            {
                                if (!UpdateCalcDown(dataSource, highTick))
                                {
                                    state = true;                       //Don't need to check if we already have new low tick, just redo both for now
                                    FullCalc(dataSource, Math.Min(LookupLowTickIndex_idx, LookupHighTickIndex_idx));
                                }
                            }
                        }

                        break;
                    }
                // Page loads and every other change type can shift tick indexes. The first call
                // only queues a quiet recalc, which rebuilds the references without firing on
                // history.
                case SymbolDataChangeType.FinishedPageLoad:
                default:
                    {
                        if (callType == AlertUpdateResponse.QueueFullRecalc)
                        {
                            FullCalc(dataSource, 0, true);
                            return AlertUpdateResponse.Handled;    //Full Recalc is complete, re-subscribe to all changes
                        }
                        else if (callType == AlertUpdateResponse.QueueFullRecalcWAlerts)
                        {
                            FullCalc(dataSource);
                            return AlertUpdateResponse.Handled;    //Full Recalc is complete, re-subscribe to all changes
                        }
                        else
                            return AlertUpdateResponse.QueueFullRecalc;   //Full recalc is needed
                    }
            }

            return AlertUpdateResponse.Handled; 
        }

        /// <summary>
        /// Rebuilds the low and high references over the last AlertDuration and fires on the first
        /// qualifying move. With InitialRun true, triggers stay off until the final tick is
        /// reached.
        /// </summary>
        private void FullCalc(SymbolData dataSource, int startIndex = 0, bool InitialRun = false)
        {
            bool ignoreTrigger = InitialRun;   //Don't trigger on intial startup

            VirtualTicks Ticks = new VirtualTicks(dataSource, MTSettings.CurrentApp.SDATA.TicksPerPage, false);

            //This function doesn't go back to first tick anymore, but goes back ALERTDuration maximum
            var LastQuote = Ticks.GetLastTick(Ticks.Count - 1);
            // Math.Max keeps the start from going below 0 when AlertDuration is longer than the
            // time span of the data. For a 10 minute duration and a last tick at 10:30, the search
            // starts at 10:20.
            var durrStart = Math.Max(0, LastQuote.QuoteTimeTicks - AlertDuration);

            //Search for startindex for the 10min time period
            int FirstIndex = startIndex;
            int numRecords = 0;
            Ticks.BinarySearchTime(durrStart, ref FirstIndex, ref numRecords);
            // The search reports the first index at or after durrStart through numRecords, and the
            // scan starts there.
            startIndex = numRecords;

            //Find first Non-Deleted tick and use that as starting valiue using our index offset (as we may have moved of index 0 due to search)
            for (; startIndex < Ticks.Count; startIndex++)
                if (!Ticks[startIndex].IsDeleted)
                    break;

            TickQuote lowTick = default;
            int lowTickIndex = startIndex;

            TickQuote highTick = default;
            int highTickIndex = startIndex;

            // At least two ticks must remain after the start, because the first one only seeds the
            // references. Otherwise both references are set to the last tick.
            if (startIndex < (Ticks.Count - 1))
            {
                //Wjoever reaches the value passed by price does his thing first is valid!!
                lowTick = highTick = Ticks[lowTickIndex];  //Set our inital value and index's on startIndex, the first tick available after MaxAge

                double currentLowPrice = HistPrice(lowTick);
                double currentHighPrice = currentLowPrice;
                // In percent mode the threshold follows the reference price. For a low of 50 and a
                // 2% setting it is 1.0, so an up alert needs 51 or more.
                double currentAlertChange = (IsPercentChange ? currentLowPrice * AlertPriceChange / 100 : AlertPriceChange);

                double highPrice = 0,
                    highAlertChange = (IsPercentChange ? currentLowPrice * AlertPriceChange / 100 : AlertPriceChange);

                for (int i = startIndex + 1; i < Ticks.Count; i++)
                {
                    TickQuote bt = Ticks[i];
                    if (bt.IsDeleted)
                        continue;

                    if (InitialRun && (i == Ticks.Count - 1))
                        ignoreTrigger = false;  //Finished our run, now we can actualy allow triggers from here on out!

                    highPrice = HistPrice(bt);
                    // Zero prices are skipped, so a bar with no volume never becomes the low.
                    if (highPrice != 0)   //Historical can be 0 for constructed bars with no volume
                    {
                        // The low is moved only for up alerts. A falling tick is still checked
                        // against the high, because that is where a down move fires.
                        if (UpAlert && highPrice <= currentLowPrice)
                        {
                            currentLowPrice = highPrice;
                            currentAlertChange = (IsPercentChange ? currentLowPrice * AlertPriceChange / 100 : AlertPriceChange); // Ensure we have a good tick that can change the currentLow all the time

                            lowTick = bt;     //This is the new LowTick
                            lowTickIndex = i;
                        }

                        // A down move fires when the price has fallen from the running high by at
                        // least highAlertChange.
                        if (!ignoreTrigger && DownAlert && ((currentHighPrice - highAlertChange) >= highPrice)) //don't trigger on initial loading of alert, return everthing on page   For Highs..
                        {
                            //Check for triggering on Down
                            if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, DateTime.MinValue))
                            {
                                if (MTLogging.Level(1) && MTSettings.IsDeveloper)
                                    Debug.WriteLine(String.Format("ALERT HANDLER={0}, ID={1}, TRIGGERED MOVING DOWN: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPriceChange={5}, highTickPrice={6}, CurrentPrice={7}"
                                        , this.GetType(), AlertID, AlertDef.Desc, dataSource.GetType(), dataSource.Symbol, highAlertChange, currentHighPrice, highPrice));

                                var alertData = new AlertTriggerPayload()
                                {
                                    Key = dataSource.Symbol,
                                    AlertType = IsPercentChange ? MTAlertType.MovingDownPT : MTAlertType.MovingDown,
                                    Symbol = new MTSymbol(dataSource),
                                    RefQuote = highTick,
                                    RefValue = currentHighPrice,
                                    TriggerQuote = bt,
                                    TriggerValue = highPrice
                                };

                                AlertManager.AlertTrigged(this, alertData);
                            }
                            // The scan stops at the first trigger. The references saved below are
                            // the ones in place at that point, and later ticks are measured from
                            // them one tick at a time.
                            break;  //Second Alert has already pulled in more data, so we should be at current time!
                        }
                    }
                    if (highPrice != 0)
                    {
                        if (DownAlert && highPrice >= currentHighPrice)
                        {
                            currentHighPrice = highPrice;
                            highAlertChange = (IsPercentChange ? currentHighPrice * AlertPriceChange / 100 : AlertPriceChange); // Ensure we have a good tick that can change the currentHigh all the time

                            highTick = bt;     //This is the new HighTick
                            highTickIndex = i;
                        }

                        // An up move fires when the price has risen from the running low by at
                        // least currentAlertChange. The low is only updated in the block above,
                        // so a new high cannot also move the low.
                        if (!ignoreTrigger && UpAlert && ((currentLowPrice + currentAlertChange) <= highPrice)) //don't trigger on initial loading of alert, return everthing on page     For Lows..
                        {
                            //Check for triggering on Up
                            if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, DateTime.MinValue))    //Checks Lastsymboltick for symbol, so will check for front if alerting vs backtesting, but won't catch replay if in history and cleaning up
                            {
                                if (MTLogging.Level(1) && MTSettings.IsDeveloper)
                                    Debug.WriteLine(String.Format("ALERT HANDLER={0}, ID={1}, TRIGGERED MOVING UP: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPriceChange={5}, lowTickPrice={6}, CurrentPrice={7}"
                                        , this.GetType(), AlertID, AlertDef.Desc, dataSource.GetType(), dataSource.Symbol, currentAlertChange, currentLowPrice, highPrice));

                                var alertData = new AlertTriggerPayload()
                                {
                                    Key = dataSource.Symbol,
                                    AlertType = IsPercentChange ? MTAlertType.MovingUpPT : MTAlertType.MovingUp,
                                    Symbol = new MTSymbol(dataSource),
                                    RefQuote = lowTick,
                                    RefValue = currentLowPrice,
                                    TriggerQuote = bt,
                                    TriggerValue = highPrice
                                };

                                AlertManager.AlertTrigged(this, alertData);
                            }
                            break;  //Second Alert has already pulled in more data, so we should be at current time!
                        }
                    }
                }
            }
            else
            {
                highTickIndex = lowTickIndex = Ticks.Count - 1;  //One tick, so tickIndex is 0?
            }

            if (UpAlert)
            {
                // These entries switch later added ticks to UpdateCalcUp and UpdateCalcDown
                // instead of a rescan.
                LookupLowTickIndex[dataSource.Symbol] = lowTickIndex;
                LookupLowTick.AddIfNotExistsElseUpdate(dataSource.Symbol, Ticks[lowTickIndex]);   //Save symbol for later in lookup table
            }

            if (DownAlert)
            {
                LookupHighTickIndex[dataSource.Symbol] = highTickIndex;
                LookupHighTick.AddIfNotExistsElseUpdate(dataSource.Symbol, Ticks[highTickIndex]);    //Save symbol for later in lookup table
            }

        }

        /// <summary>
        /// Compares only the newest tick with the stored low. The read lock covers just the count
        /// and the tick read, so the price checks and AlertTrigged run outside the lock.
        /// </summary>
        private bool UpdateCalcUp(SymbolData dataSource, TickQuote lowTick)
        {
            SymbolData sData = dataSource; 

            try
            {
                sData.SymbolLock.EnterReadLock();

                int i;
                StoredData.TickQuote currentQuote;

                try
                {
                    if (sData.NumTicks == 0) //we are on frist tick
                        return false;

                    i = sData.NumTicks - 1;
                    currentQuote = sData.GetTick(i, true);
                }
                finally
                {
                    sData.SymbolLock.ExitReadLock();
                }

                // A reference older than AlertDuration before the newest tick cannot stand for the
                // window, so false forces a rescan.
                if (lowTick.QuoteTimeTicks < currentQuote.QuoteTimeTicks - AlertDuration)    //Current Range Bar is beyond our MaxAge, we can't update the call
                    return false;

                double prevPrice = HistPrice(currentQuote);
                double prevPriceUp = HistPrice(lowTick);

                double alertPriceChange = (IsPercentChange ? prevPriceUp * AlertPriceChange / 100 : AlertPriceChange);

                // For an absolute change of 0.5 and a low of 20.00, a tick at 20.50 or above
                // fires.
                if (prevPriceUp + alertPriceChange <= prevPrice)
                {
                    if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, DateTime.MinValue))   //Checks Lastsymboltick for symbol, so will check for front if alerting vs backtesting, but won't catch replay if in history and cleaning up
                    {
                        if (MTLogging.Level(1) && MTSettings.IsDeveloper)
                            Debug.WriteLine(String.Format("ALERT HANDLER={0}, ID={1}, TRIGGERED MOVING UP: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPriceChange={5}, PrevPrice={6}, CurrentPrice={7}"
                                , GetType(), AlertID, AlertDef.Desc, dataSource.GetType(), dataSource.Symbol, alertPriceChange, prevPriceUp, prevPrice));


                        var alertData = new AlertTriggerPayload()
                        {
                            Key = dataSource.Symbol,
                            AlertType = IsPercentChange ? MTAlertType.MovingUpPT : MTAlertType.MovingUp,
                            Symbol = new MTSymbol(dataSource),
                            RefQuote = lowTick,
                            RefValue = prevPriceUp,
                            TriggerQuote = currentQuote,
                            TriggerValue = prevPrice
                        };
                        AlertManager.AlertTrigged(this, alertData);
                    }
                }
                else if (prevPrice <= prevPriceUp)
                {
                    LookupLowTickIndex[dataSource.Symbol] = i;    //Save symbo's tick's index
                    LookupLowTick[dataSource.Symbol] = currentQuote;
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, null, null, ex,
                    String.Format("MTAlertHandlerMoving.DATA_QuoteChanged , numTicks={0}: {1}", dataSource.NumTicks, dataSource.Symbol));
            }

            return true;
        }

        /// <summary>
        /// Mirror of UpdateCalcUp for falls from the stored high. It has no catch, so exceptions
        /// reach the caller.
        /// </summary>
        private bool UpdateCalcDown(SymbolData dataSource, TickQuote highTick)
        {
            SymbolData sData = dataSource;

            int i;
            StoredData.TickQuote currentQuote;

            sData.SymbolLock.EnterReadLock();
            try
            {
                if (sData.NumTicks == 0) //we are on frist tick
                    return false;

                i = sData.NumTicks - 1;
                currentQuote = sData.GetTick(i, true);
            }
            finally
            {
                sData.SymbolLock.ExitReadLock();
            }
            //Timeperiod, so look at WITHIN X TIME PERIOD!    If beyond current tick, recalc from start
            if (highTick.QuoteTimeTicks < currentQuote.QuoteTimeTicks - AlertDuration)    //Current Range Bar is beyond our MaxAge, we can't update the call
                return false;

            double prevPrice = HistPrice(currentQuote);
            double prevPriceDown = HistPrice(highTick);

            double alertPriceChange = (IsPercentChange ? prevPriceDown * AlertPriceChange / 100 : AlertPriceChange);

            // For a high of 100 and a 3% setting the threshold is 3.0, so a tick at 97 or below
            // fires.
            if (prevPriceDown - alertPriceChange >= prevPrice)
            {
                if (IsAlertableSymbol(dataSource) && IsRTH(dataSource.Symbol, DateTime.MinValue))   //Checks Lastsymboltick for symbol, so will check for front if alerting vs backtesting, but won't catch replay if in history and cleaning up
                {
                    if (MTLogging.Level(1) && MTSettings.IsDeveloper)
                        Debug.WriteLine(String.Format("ALERT HANDLER={0}, ID={1}, TRIGGERED MOVING DOWN: Alert={2}, Source.TYPE={3}, Symbol={4}, AlertPriceChange={5}, PrevPrice={6}, CurrentPrice={7}"
                            , GetType(), AlertID, AlertDef.Desc, dataSource.GetType(), dataSource.Symbol, alertPriceChange, prevPriceDown, prevPrice));

                    var alertData = new AlertTriggerPayload()
                    {
                        Key = dataSource.Symbol,
                        AlertType = IsPercentChange ? MTAlertType.MovingDownPT : MTAlertType.MovingDown,
                        Symbol = new MTSymbol(dataSource),
                        RefQuote = highTick,
                        RefValue = prevPriceDown,
                        TriggerQuote = currentQuote,
                        TriggerValue = prevPrice
                    };
                    AlertManager.AlertTrigged(this, alertData);
                }
            }
            else if (prevPrice >= prevPriceDown)
            {
                LookupHighTickIndex[dataSource.Symbol] = i;    //Save symbo's tick's index
                LookupHighTick[dataSource.Symbol] = currentQuote;
            }

            return true;
        }
    }
}

/*
 * Fires time-based reminders, either once at an absolute time or daily at a time of day.
 * NextTriggerDate computes and caches the next due time, and Subscribe hands it to a timer
 * subscriber whose callback is TimerCallback. The callback re-arms if woken early and fires when
 * due. For daily reminders it then clears the cache and re-arms for the next day.
 */
using PRIRONOR.Util;
using System;
using System.Diagnostics;
using System.Threading;
using Shared = PRIRONOR.Shared;

namespace PRIRONOR
{
    internal class MTAlertHandlerReminder : MTAlertHandler
    {
        /// <summary>
        /// DateTime.MinValue means not yet computed.
        /// </summary>
        private DateTime _nextTriggerDate = DateTime.MinValue;

        public MTAlertHandlerReminder(MTAlertManager newManager, MTAlertBase newAlertDef) : base(newManager, newAlertDef)
        {
        }

        public DateTime NextTriggerDate
        {
            get
            {
                if (_nextTriggerDate == DateTime.MinValue)
                {
                    DateTime currentTime  = Shared.MTUtil.UtcNowSynced;

                    // Daily: today's date plus MainDuration ticks as the time of day, with a
                    // negative duration clamped to zero.
                    if ((AlertDef.AlertFlags & MTAlertFlags.ReminderDailyTime) != 0)
                    {
                        DateTime zeroTime = new DateTime(currentTime.Date.Ticks + Math.Max(0, AlertDef.MainDuration));
                            
                        // Without ReminderDailyAdjust, the time shifts one hour when the display
                        // time zone's current DST state differs from the ReminderDailyDST flag.
                        if ((AlertDef.AlertFlags & MTAlertFlags.ReminderDailyAdjust) == 0)
                        {
                            // get the timezone we are using
                            TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(MTSettings.DisplayTimeZoneID);
                            bool realIsDST = tz.IsDaylightSavingTime(DateTime.Now);
                            bool forceIsDST = (AlertDef.AlertFlags & MTAlertFlags.ReminderDailyDST) != 0;
                            if (realIsDST && !forceIsDST)
                                zeroTime = zeroTime.AddHours(-1);
                            if (!realIsDST && forceIsDST)
                                zeroTime = zeroTime.AddHours(1);

                        }

                        // A time already reached rolls to tomorrow; e.g. a 14:30 reminder computed
                        // at 15:00 gives 14:30 the next day.
                        if (zeroTime <= currentTime)
                            zeroTime = zeroTime.AddDays(1);

                        _nextTriggerDate = zeroTime;
                    }
                    else 
                    {
                        // One-shot: MainDuration is an absolute tick count used as the date.
                        _nextTriggerDate = new DateTime(Math.Max(0, AlertDef.MainDuration));
                    }               
                }
                return _nextTriggerDate;
            }
            // The assigned value is ignored; any assignment just clears the cache, so the next
            // read recomputes.
            set
            {
                _nextTriggerDate = DateTime.MinValue;
            }
        }
        public override void TimerCallback(object state)
        {
            try
            {
                DateTime currentTime  = Shared.MTUtil.UtcNowSynced;

                // Woken before the due time: re-arm with the same date and exit.
                if (NextTriggerDate > currentTime)
                {
                    Subscribe();
                    return;
                }

                string key = null;
                // Single-symbol reminders key and report on their symbol; all others share one
                // fixed key.
                if (AlertDef.AlertCategory == MTAlertCategory.SingleSymbol)
                    key = AlertDef.GetSymbols();
                else
                    key = "**NA**";

                if (!CanTrigger(key)) return;

                if (MTLogging.Level(LoggingLevel.Detail) && MTSettings.IsDeveloper)
                    Debug.WriteLine($"ALERT HANDLER={this.GetType()}, ID={AlertID}, TRIGGERED REMINDER: NextTriggerDate={NextTriggerDate}, Alert={AlertDef.Desc}");


                AlertTriggerPayload triggerPayload = new AlertTriggerPayload
                {
                    AlertType = AlertDef.AlertType,
                    Key = key
                };
                if (AlertDef.AlertCategory == MTAlertCategory.SingleSymbol)
                {
                    triggerPayload.Symbol = new MTSymbol(key);
                }
                AlertManager.AlertTrigged(this, triggerPayload);

                // Clearing after the fire makes the recomputed time today's already passed one, so
                // it rolls to the next day. One-shot reminders are not re-armed.
                if ((AlertDef.AlertFlags & MTAlertFlags.ReminderDailyTime) != 0)
                { 
                    NextTriggerDate = DateTime.MinValue;// Force over next day
                    Subscribe();
                }
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
            }
        }
        private void SetNextTriggerDate(DateTime value)
        {
            _nextTriggerDate = value;
        }
        /// <summary>
        /// The first call builds the timer subscriber. Later calls stop it, give it the current
        /// NextTriggerDate and start it again. ApplicationException is logged as a warning, other
        /// exceptions as errors.
        /// </summary>
        public override void Subscribe()
        {
            try
            {
                if (AlertSubscriber == null)
                {
                    AlertSubscriber = new MTAlertSubscriberReminder(this, NextTriggerDate, TimerCallback);
                }
                else
                {
                    AlertSubscriber.Unsubscribe();
                    ((AlertSubscriber as MTAlertSubscriberReminder).NextTriggerDate) = NextTriggerDate; 
                }
                AlertSubscriber.Subscribe();
            }
            catch (ApplicationException ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Warning, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
            }

        }
    }
}

/*
 * Keeps an in-memory journal of trading activity records and tells listeners when it changes. Each
 * MTTradeLogRec gets a RecID from a static counter, and AddItem gives any record without a tick
 * stamp a strictly increasing one from GetLogDateTimeTicks, which GetItems(long) uses to return
 * records added since a given tick. Changes do not raise ItemsChanged on the caller's thread:
 * OnItemsChanged signals an AutoResetEvent, and a background thread started by the constructor
 * waits on it and raises the event. Dispose sets the flag that ends that thread's loop and
 * releases the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Xml.Serialization;
using PRIRONOR.Util;
using PRIRONOR.Threaded;
using PRIRONOR.Shared;
using Newtonsoft.Json;

namespace PRIRONOR.Trading
{  
    /// <summary>
    /// MTTradeLogRec
    /// </summary>
    [Serializable]
    public class MTTradeLogRec
    {
        [XmlIgnore, JsonIgnore]
        private static long nextRecID;
        [XmlIgnore, JsonIgnore]
        public long RecID { get; private set; }
        /// <summary>
        /// RecID itself is excluded from XML and JSON, so this property carries it. On
        /// deserialization its setter replaces the number the constructor drew from the counter.
        /// </summary>
        public long _recIDSAVE 
        { 
            get { return RecID; }
            set { RecID = value; }
        }
        public long LastUpdatedTicks { get; set; }

        public MTTradeLogRec()
        {
            RecID = Interlocked.Increment(ref nextRecID);
        }
        public MTTradeLogRec(String siteID, String accountID)
            : this()
        {
            SiteID = siteID;
            AccountID = accountID;
        }

        public DateTime LogDT { get; set; }
        public String SiteID { get; set; }
        public String AccountID { get; set; }
        public String OrderID { get; set; }
        public String Symbol { get; set; }
        public String Desc { get; set; }
        public bool IsError { get; set; }
        public ActivityType Activity { get; set; }
        public OrderAction Action { get; set; }

        public override string ToString()
        {
            return string.Format("RecID={0}, Activity={1}, Action={2}, LogDT={3}, SiteID={4}, AccountID={5}, OrderID={6}, Symbol={7}, Desc={8}, LastUpdatedTicks={9}",
                RecID, Activity, Action, LogDT, SiteID, AccountID, OrderID, Symbol, Desc, LastUpdatedTicks);
        }
    }

    /// <summary>
    /// MTTradeLog
    /// </summary>
    [Serializable]
    public class MTTradeLog : IDisposable
    {
        private long _lastUpdatedTicks = 0;

        /// <summary>
        /// Each instance starts its own background notification thread here.
        /// </summary>
        public MTTradeLog()
        {
            // When this thread starts the _notifyWaitHandle is used to track
            // if items have changed and notify 
            StartNotificationThread();
        }

        public TList<MTTradeLogRec> Items = new TList<MTTradeLogRec>();

        public List<MTTradeLogRec> GetItems(long olderThenTicks = 0)
        {
            // A value of 0 returns a copy of every record. Any other value returns records whose
            // LastUpdatedTicks is strictly greater, so passing the highest tick already seen
            // yields only newer records.
            if (olderThenTicks == 0)
                return Items.ToList();

            return Items.FindAll(x => x.LastUpdatedTicks > olderThenTicks);
        }

        public List<MTTradeLogRec> GetItems(String siteID)
        {
            return Items.FindAll(X => X.SiteID == siteID);
        }
        public List<MTTradeLogRec> GetItems(String siteID, String accountID)
        {
            return Items.FindAll(X => X.SiteID == siteID && X.AccountID == accountID);
        }
        public List<MTTradeLogRec> GetItems(String siteID, String accountID, String orderID)
        {
            return Items.FindAll(X => X.SiteID == siteID && X.AccountID == accountID && X.OrderID == orderID);
        }

        public int Count
        {
            get
            {
                 return Items.Count;
            }
        }
        public void Clear(IEnumerable<String> accountIDs = null)
        {
            if (Items.Count == 0)
                return;

            // A null list removes everything. Otherwise records with a blank AccountID are removed
            // along with those in the list, so an empty list removes only the blank-account ones.
            // Listeners are signalled whenever the log was non-empty, even if nothing matched.
            if (accountIDs == null)
                Items.Clear();
            else
                Items.RemoveAll(X => string.IsNullOrWhiteSpace(X.AccountID) || accountIDs.Contains(X.AccountID));

            OnItemsChanged();
        }

        public bool OrderExists(String siteID, String accountID, String orderID)
        {
            if (Items.Exists(X => X.SiteID == siteID && X.AccountID == accountID && X.OrderID == orderID))
            {
                return true;
            }

            return false;
        }
        public bool OrderExists(String siteID, String accountID, String orderID, ActivityType actType)
        {
            if (Items.Exists(X => X.SiteID == siteID && X.AccountID == accountID && X.OrderID == orderID && X.Activity == actType))
            {
                return true;
            }

            return false;
        }
        public void AddItems(IEnumerable<MTTradeLogRec> newItems, bool CheckExisting = false, bool CheckExistingLogDT = false, bool DoNotNotify = false)
        {
            if (newItems == null || newItems.Count() == 0)
                return;

            bool wasChanged = false;
            foreach (MTTradeLogRec newItem in newItems)
            {
                // Each item is added with notification suppressed, and one signal is sent at the
                // end if any item was actually added.
                wasChanged |= AddItem(newItem, CheckExisting, CheckExistingLogDT, true);
            }

            if (wasChanged && !DoNotNotify)
                OnItemsChanged();
        }

        public bool AddItem(MTTradeLogRec newItem, bool CheckExisting = false, bool CheckExistingLogDT = false, bool DoNotNotify = false)
        {
            if (newItem == null)
                return false;

            String newDesc = newItem.Desc;

            // A record equal in SiteID, AccountID, OrderID, Activity and Desc, and also in LogDT
            // when CheckExistingLogDT is set, counts as a duplicate and is not added. The false
            // result tells AddItems that nothing changed.
            if (CheckExisting)
            {
                if (Items.Exists(X => X.SiteID == newItem.SiteID && X.AccountID == newItem.AccountID && X.OrderID == newItem.OrderID 
                    && X.Activity == newItem.Activity && (!CheckExistingLogDT || X.LogDT == newItem.LogDT) && X.Desc == newDesc))
                {
                    return false;
                }
            }

            long newTicks = newItem.LastUpdatedTicks;
            // A record that arrives with ticks already set keeps them, and only unset ones get a
            // new stamp.
            if (newTicks == 0)
            {
                newTicks = GetLogDateTimeTicks();
                newItem.LastUpdatedTicks = newTicks;
            }

            // An unset LogDT is built from the stamp's ticks.
            if (newItem.LogDT == DateTime.MinValue)
                newItem.LogDT = new DateTime(newTicks);

            Items.Add(newItem);

            if (MTLogging.Level(10))
                Trace.WriteLine(string.Format("TRADE LOG.AddItem: {0}", newItem.ToString()));

            newItem.Desc = newDesc;

            if (!DoNotNotify)
                OnItemsChanged();

            return true;
        }

        public Int64 GetLogDateTimeTicks()
        {
            // Starts from the synced clock and, under the list's lock, never returns less than the
            // previous result plus one. Example: two calls that both read clock value T return T
            // and then T + 1, leaving _lastUpdatedTicks at T + 2.
            Int64 newTimeTicks = MTUtil.UtcNowSynced.Ticks;

            Items.CallLocked(() =>
            {
                newTimeTicks = Math.Max(newTimeTicks, _lastUpdatedTicks);
                _lastUpdatedTicks = newTimeTicks + 1;
            }, true);

            return newTimeTicks;
        }

        public event EventHandler ItemsChanged;
        /// <summary>
        /// Repeated signals sent before the thread wakes collapse into one event, since an
        /// AutoResetEvent only records that it was set. Handlers run on the notification thread.
        /// </summary>
        protected virtual void OnItemsChanged()
        {
            // Listeners are notified from the notification thread
            _notifyWaitHandle.Set();
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // Stops the notification loop on every call, before the disposedValue check.
            StopNotifications();

            if (!disposedValue)
            {
                if (disposing)
                {
                    ItemsChanged = null; 
                    Items.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

        #region NotificationThread

        private void StartNotificationThread()
        {
            var thread = new System.Threading.Thread(_notifyThreadMain);
            thread.IsBackground = true;
            thread.Start();
        }
        private bool _notifyThreadSTOP = false;
        private AutoResetEvent _notifyWaitHandle = new AutoResetEvent(false);

        public void StopNotifications()
        {
            // The loop checks this flag at least every 100 ms, so the thread ends shortly
            // afterwards; it is not joined.
            _notifyThreadSTOP = true;
        }
        private void _notifyThreadMain(object threadParam)
        {
            try
            {
                // A thread's Name can be assigned only once, so a failure here is ignored.
                if (System.Threading.Thread.CurrentThread.Name == null)
                    System.Threading.Thread.CurrentThread.Name = "TradeLog";
            }
            catch (Exception)
            {
            }

            if (MTLogging.Level(10))
                Trace.WriteLine("TRADELOG THREAD START ThreadName=" + System.Threading.Thread.CurrentThread.Name, "TRADELOG");

            while (!_notifyThreadSTOP)
            {
                // The 100 ms timeout lets the loop recheck the stop flag even when no change is
                // signalled.
                if (!_notifyWaitHandle.WaitOne(100))
                    continue;

                try
                {
                    // Exceptions thrown by handlers are reported through MTError, and the loop
                    // keeps running.
                    ItemsChanged?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical,
                        MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser,
                        null, null,
                        ex, "TradeLog - NOTIFICATION THREAD");
                }
            }
        }

        #endregion
    }
}

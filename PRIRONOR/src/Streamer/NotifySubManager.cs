/*
 * Routes data-change notifications from data sources to subscriber callbacks, keyed by streamer,
 * data type and symbol. Each key has one subscription record that stores two callback lists, one
 * for DataChanged and one for DataChangedSync, plus an optional data source. Callbacks and sources
 * can arrive in either order: callbacks stored before a source registers are attached when it
 * does, and callbacks added later are attached straight to the current source. Every public method
 * works on the shared SubList under _Lock. The static Current points at the most recently
 * constructed instance.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

using PRIRONOR;
using PRIRONOR.Shared;

namespace PRIRONOR.Streamer
{
    // Note: global known routines are all sync routines can can run on each data update (quote, bidask, account position update, etc)
    // Note: When a global data is updated, these callbacks are sync; so the in-callback routines needs to not take "much" time
    public class NotifySubManager
    {
        // There is only one SubscriptionManager which is the singleton Current
        private static NotifySubManager _current;

        /// <summary>
        /// One record per streamer/type/symbol key; it is read and changed only under _Lock, and
        /// lookups return the first matching record in list order.
        /// </summary>
        private List<subscription> SubList = new List<subscription>();

        private object _Lock = new object();

        public NotifySubManager()
        {
            // Each construction replaces Current, so the last instance created becomes the shared
            // one.
            _current = this;
        }

        /// <summary>
        /// Holds the callbacks for one key even while no data source exists, so subscribers can
        /// come before the source and be attached later.
        /// </summary>
        private class subscription
        {
            public Streamer streamer;
            public Type subType;
            public MTSymbol symbol;

            public event DataChangedHandler DataChangedCallback = null;
            public event DataChangedHandler DataChangedSyncCallback = null;

            public IMTData subscribedObject;

            /// <summary>
            /// The old source is detached first, so its events do not keep the callbacks;
            /// registering the same source again detaches and reattaches without doubling handlers.
            /// </summary>
            public void RegisterDataSource(IMTData DataSource)
            {
                UnegisterDataSource();

                subscribedObject = DataSource;

                if (DataChangedCallback != null)
                {
                    // ERROR: If the event is non-null, it MUST be set
                    subscribedObject.DataChanged += DataChangedCallback;
                }

                if (DataChangedSyncCallback != null)
                    subscribedObject.DataChangedSync += DataChangedSyncCallback;
            }

            /// <summary>
            /// Only the source link is cleared; the callback lists stay so they attach to the next
            /// source registered.
            /// </summary>
            public void UnegisterDataSource()
            {
                if (subscribedObject != null)
                {
                    if (DataChangedCallback != null) subscribedObject.DataChanged -= DataChangedCallback;
                    if (DataChangedSyncCallback != null) subscribedObject.DataChangedSync -= DataChangedSyncCallback;
                    subscribedObject = null;
                }
            }

            /// <summary>
            /// A null callback is only traced; removing before adding means repeated calls with the
            /// same delegate leave one entry, so one call per data change.
            /// </summary>
            public void Subscribe(DataChangedHandler Callback)
            {
                if (Callback == null) Trace.WriteLine("L2FULLREC NotifySubManager sub subscribe null");

                // Allow double calls; ignoring double calls causes 2 graph updates per data arrival
                DataChangedCallback -= Callback;
                DataChangedCallback += Callback;
                if (subscribedObject != null)
                {
                    subscribedObject.DataChanged -= Callback;
                    subscribedObject.DataChanged += Callback;
                }
            }

            public void SubscribeSync(DataChangedHandler Callback)
            {
                // Allow double calls; ignoring double calls causes 2 graph updates per data arrival
                DataChangedSyncCallback -= Callback;
                DataChangedSyncCallback += Callback;
                if (subscribedObject != null)
                {
                    subscribedObject.DataChangedSync -= Callback;
                    subscribedObject.DataChangedSync += Callback;
                }
            }

            /// <summary>
            /// Detaches the callbacks but leaves subscribedObject and the lists as they are; the
            /// manager removes the record right after.
            /// </summary>
            public void UnsubscribeStreamer()
            {
                if (subscribedObject != null)
                {
                    if (DataChangedCallback != null) subscribedObject.DataChanged -= DataChangedCallback;
                    if (DataChangedSyncCallback != null) subscribedObject.DataChangedSync -= DataChangedSyncCallback;
                }
            }

            /// <summary>
            /// The caller does not say which list holds the callback, so it is removed from both
            /// the async and the sync list and from the source.
            /// </summary>
            public void Unsubscribe(DataChangedHandler Callback)
            {
                DataChangedCallback -= Callback;
                DataChangedSyncCallback -= Callback;
                if (subscribedObject != null)
                {
                    subscribedObject.DataChanged -= Callback;
                    subscribedObject.DataChangedSync -= Callback;
                }
            }

            /// <summary>
            /// Total handlers in both lists, for example 2 async plus 1 sync gives 3; the manager
            /// uses zero to decide whether a record can be dropped.
            /// </summary>
            public int Count
            {
                get
                {
                    int count = 0;
                    if (DataChangedCallback != null)
                    {
                        var l = DataChangedCallback.GetInvocationList();
                        if (l != null) count += l.Length;
                    }
                    if (DataChangedSyncCallback != null)
                    {
                        var l = DataChangedSyncCallback.GetInvocationList();
                        if (l != null) count += l.Length;
                    }
                    return count;
                }
            }

            public override string ToString()
            {
                return string.Format("Streamer: {0}, Type: {1}, Symbol: {2}, #Handlers: {3}", streamer.StreamerID, subType.Name, symbol.Symbol, this.Count);
            }
        }

        /// <summary>
        /// The caller must hold _Lock, because the returned index is valid only while no other
        /// thread changes SubList. New records are appended, so their index is Count - 1.
        /// </summary>
        private int FindOrAddSubscription(Streamer streamer, Type type, MTSymbol symbol)
        {
            int index = FindSubscription(streamer, type, symbol);

            if (index == -1)
            {
                subscription s = new subscription();
                s.streamer = streamer;
                s.subType = type;
                s.symbol = symbol;

                SubList.Add(s);
                index = SubList.Count - 1;
            }

            return index;
        }

        /// <summary>
        /// A record matches when its stored type equals the requested type or derives from it. A
        /// record of a derived type is found when the base type is requested, but a request for the
        /// derived type does not match a base-type record.
        /// </summary>
        private int FindSubscription(Streamer streamer, Type type, MTSymbol symbol)
        {
            // Find all subs of the actual type and any parent type; at this point all types are visible
            // SUBTLE: If we are a specific copy of the object, we should get that object not a shared (external, places, price, position) one shared by all

            int index = SubList.FindIndex(S => S.streamer == streamer && S.symbol == symbol && (S.subType == type || S.subType.IsSubclassOf(type)));
            return index;
        }

        public void RegisterDataSource(Streamer streamer, MTSymbol symbol, IMTData dataSource, Type dataSourceType = null)
        {
            subscription s;

            lock (_Lock)
            {
                // Without an explicit type, the key uses the source's runtime type.
                int index = FindOrAddSubscription(streamer, dataSourceType ?? dataSource.GetType(), symbol);
                s = SubList[index];
                s.RegisterDataSource(dataSource);
            }
        }

        public void Subscribe(Streamer streamer, string symbol, Type type, DataChangedHandler callback, bool syncOnly = false)
        {
            // A blank symbol is ignored without any error.
            if (String.IsNullOrWhiteSpace(symbol)) return;

            Subscribe(streamer, new MTSymbol(symbol), type, callback, syncOnly);
        }

        public void Subscribe(Streamer streamer, MTSymbol symbol, Type type, DataChangedHandler callback, bool syncOnly = false)
        {
            // Only types checked by Implements against IMTData are accepted, so every record type
            // can be a data source type.
            if (type.Implements(typeof(IMTData)) == false)
            {
                throw new ArgumentException("The TYPE must be based on IMTData", "type");
            }

            IMTData dataSource = null;
            subscription s;

            lock (_Lock)
            {
                int index = FindOrAddSubscription(streamer, type, symbol);
                s = SubList[index];
                if (syncOnly) s.SubscribeSync(callback);
                else s.Subscribe(callback);
                dataSource = s.subscribedObject;
            }

            // Notify is called after the lock is released, so anything it triggers does not run
            // while _Lock is held.
            if (dataSource != null)
            {
                dataSource.Notify();
            }
        }

        public void UnregisterStreamer(Streamer streamer)
        {
            lock (_Lock)
            {
                // Walks backward so RemoveAt does not shift entries that have not been visited
                // yet; every record of the streamer is dropped, even if it still has callbacks.
                for (int i = SubList.Count - 1; i >= 0; i--)
                {
                    subscription s = SubList[i];
                    if (s.streamer == streamer)
                    {
                        s.UnsubscribeStreamer();
                        SubList.RemoveAt(i);
                    }
                }
            }
        }

        public void UnregisterDataSource(Streamer streamer, MTSymbol symbol, Type type)
        {
            lock (_Lock)
            {
                int index = this.FindSubscription(streamer, type, symbol);
                if (index >= 0)
                {
                    subscription s = SubList[index];

                    s.UnegisterDataSource();
                    // The record stays while callbacks remain, so they are attached again when a
                    // new source registers for the same key.
                    if (s.Count == 0)
                    {
                        SubList.RemoveAt(index);
                    }
                }
            }
        }

        public void Unsubscribe(Streamer streamer, string symbol, Type type, DataChangedHandler callback)
        {
            if (String.IsNullOrWhiteSpace(symbol)) return;

            Unsubscribe(streamer, new MTSymbol(symbol), type, callback);
        }

        public void Unsubscribe(Streamer streamer, MTSymbol symbol, Type type, DataChangedHandler Callback)
        {
            lock (_Lock)
            {
                int index = this.FindSubscription(streamer, type, symbol);
                if (index >= 0)
                {
                    subscription s = SubList[index];

                    s.Unsubscribe(Callback);
                    // A record is dropped only when it has no callbacks and no source; one with a
                    // source but no callbacks stays.
                    if (s.Count == 0 && s.subscribedObject == null)
                    {
                        SubList.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Null until the first instance is constructed.
        /// </summary>
        public static NotifySubManager Current { get { return _current; } }
    }
}

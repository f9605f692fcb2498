/*
 * Keeps a shared list of trading commands that have been sent but not yet resolved, so later
 * replies can be matched back to the command and to caller data attached when it was queued. Each
 * Add wraps the command in a private record holding its type, an order id or a list of order ids,
 * the user data and a creation time, then purges records older than CommandTTL. Lookups search by
 * command id, command type, order id, client order id or symbol. UpdateOrderID rewrites ids when a
 * new one is assigned, and MarkPrompted flags a record so order-id lookups can skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PRIRONOR.Threaded;

namespace PRIRONOR.Trading
{
    /// <summary>
    /// Commands queue used track pending trading requests
    /// </summary>
    public class MTTradeCommandList : IDisposable
    {
        /// <summary>
        /// Pending command object
        /// </summary>
        private class MTTradeCommandListRec
        {
            /// <summary>
            /// Outgoing command info
            /// </summary>
            public ITradeCommand Command;
            /// <summary>
            /// User-defined object
            /// </summary>
            public object UserData;
            /// <summary>
            /// OrderID (set after queued)
            /// </summary>
            public String OrderID;
            /// <summary>
            /// OrderIdList (optional set)
            /// </summary>
            public List<string> OrderIDList = null;
            /// <summary>
            /// Command type
            /// </summary>
            public Type CommandType;
            /// <summary>
            /// Time (TTL) of last access
            /// </summary>
            public DateTime LastUsed;
            /// <summary>
            /// Was the related confirmation prompt already processed?
            /// </summary>
            public bool WasPrompted = false;

            /// <summary>
            /// Takes the key from an Order: its OrderID, or ClientOrderID when OrderID is blank.
            /// Any other command type leaves OrderID null, so it cannot be found by order id.
            /// </summary>
            public MTTradeCommandListRec(ITradeCommand command)
            {
                Command = command;

                // With a null command nothing else is set, so LastUsed stays DateTime.MinValue and
                // the next DeleteOld removes the record as expired.
                if (command != null)
                {
                    CommandType = command.GetType();
                    LastUsed = DateTime.UtcNow;

                    if (command is Order)
                    {
                        if (string.IsNullOrWhiteSpace((command as Order).OrderID))
                            OrderID = (command as Order).ClientOrderID;
                        else
                            OrderID = (command as Order).OrderID;
                    }
                }
            }
            /// <summary>
            /// Uses the caller's order id instead of reading it from the command, so it works for
            /// commands that are not Orders.
            /// </summary>
            public MTTradeCommandListRec(ITradeCommand command, string orderID)
            {
                Command = command;

                if (command != null)
                {
                    CommandType = command.GetType();
                    LastUsed = DateTime.UtcNow;

                    OrderID = orderID;
                }
            }
            public MTTradeCommandListRec(ITradeCommand command, List<string> orderIDList)
            {
                Command = command;

                if (command != null)
                {
                    CommandType = command.GetType();
                    LastUsed = DateTime.UtcNow;
                    // Copies the list, so later changes to the caller's list do not change which
                    // ids this record matches; OrderID stays null here.
                    OrderIDList = new List<string>(orderIDList);
                }
            }
        }

        public int Count
        {
            get
            {
                return _pendingCommands.Count;
            }
        }
        /// <summary>
        /// Expiry age in ticks of 100 ns: 1000 * 1000 * 600 = 600,000,000 ticks, and 600,000,000 /
        /// 10,000,000 ticks per second = 60 seconds. A new value takes effect at the next
        /// DeleteOld.
        /// </summary>
        public long CommandTTL = 1000 * 1000 * 600; // 60 seconds

        private TList<MTTradeCommandListRec> _pendingCommands = new TList<MTTradeCommandListRec>();

        public void Add(ITradeCommand newCommand, object userData = null)
        {
            // A CancelOrder is keyed by every id in its CancelOrderIDList, so a reply for any of
            // the cancelled orders finds it. Other commands go through the constructor that
            // derives a single order id.
            if (newCommand is CancelOrder)
                _pendingCommands.Add(new MTTradeCommandListRec(newCommand, (newCommand as CancelOrder).CancelOrderIDList) { UserData = userData });
            else
                _pendingCommands.Add(new MTTradeCommandListRec(newCommand) { UserData = userData });
            // Expiry runs here and in explicit DeleteOld calls. LastUsed is set once at creation,
            // so a record lives CommandTTL from the Add that created it, however often it is read.
            DeleteOld();
        }

        public void Add(ITradeCommand newCommand, string orderID, object userData = null)
        {
            _pendingCommands.Add(new MTTradeCommandListRec(newCommand, orderID) { UserData = userData });
            DeleteOld();
        }

        public void Add(ITradeCommand newCommand, List<string> orderIDList, object userData = null)
        {
            _pendingCommands.Add(new MTTradeCommandListRec(newCommand, orderIDList) { UserData = userData });
            DeleteOld();
        }

        /// <summary>
        /// Delete (Removed) elements
        /// </summary>
        public void DeleteOrderIDs(List<String> orderIDList)
        {
            if (orderIDList == null)
                return;

            // Matches only the single OrderID field. Records keyed by an OrderIDList are not
            // removed here and stay until Delete, Clear or expiry.
            _pendingCommands.RemoveAll(X => orderIDList.Contains(X.OrderID));
        }

        /// <summary>
        /// Dele all elements
        /// </summary>
        public void Clear()
        {
            _pendingCommands.Clear();
        }

        /// <summary>
        /// Delete (Removed) element
        /// </summary>
        public void Delete(String commandID)
        {
            // Removes every record with that command id, not just the first.
            _pendingCommands.RemoveAll(X => X.Command.CommandID == commandID);
        }

        public void DeleteOld()
        {
            // Records created before now minus CommandTTL are expired. With the default TTL, a
            // record added at time T is removed by the first Add or DeleteOld after T + 60 s.
            DateTime upperLimit = DateTime.UtcNow.AddTicks((-1) * CommandTTL);
            _pendingCommands.RemoveAll(X => X.LastUsed < upperLimit);
        }

        public void UpdateOrderID(String oldOrderID, String newOrderID)
        {
            // Blank ids, or a new id equal to the old one, change nothing.
            if (string.IsNullOrWhiteSpace(oldOrderID) || string.IsNullOrWhiteSpace(newOrderID) || oldOrderID == newOrderID)
                return;

            _pendingCommands.CallLocked(() =>
            {
                var list = _pendingCommands.FindAll(X => X.OrderID == oldOrderID);
                if (list != null)
                {
                    foreach (var rec in list)
                    {
                        // Updates the Order itself too, so the command handed back by Get carries
                        // the id the record is now matched by. Records matched only through
                        // OrderIDList are not touched.
                        rec.OrderID = newOrderID;
                        if (rec.Command is Order)
                            (rec.Command as Order).OrderID = newOrderID;
                    }
                }
            }, true);
        }

        public ITradeCommand First()
        {
            var rec = _pendingCommands.First();
            if (rec != null)
                return rec.Command;

            return null;
        }

        public ITradeCommand Last()
        {
            var rec = _pendingCommands.Last();
            if (rec != null)
                return rec.Command;

            return null;
        }

        public ITradeCommand Last(TradeCommandType TradeCommandType)
        {
            // TradeCommandType is tested as bit flags. A record matches when its type shares any
            // bit with the argument, so a mask combining several types returns the last record of
            // any of them.
            var rec = _pendingCommands.LastOrDefault(X => (X.Command.CommandType & TradeCommandType) != 0);
            if (rec != null)
                return rec.Command;

            return null;
        }

        /// <summary>
        /// Find specified object
        /// </summary>
        public ITradeCommand Get(String commandID)
        {
            if (string.IsNullOrWhiteSpace(commandID))
                return null;

            // If several records were added with the same command id, the first one is returned.
            MTTradeCommandListRec rec = _pendingCommands.FirstOrDefault(X => X.Command.CommandID == commandID);
            if (rec != null)
                return rec.Command;

            return null;
        }

        /// <summary>
        /// Find specified object
        /// </summary>
        public object GetUserData(String commandID)
        {
            // Searches the same way as Get, but returns the user data passed to Add instead of the
            // command.
            if (string.IsNullOrWhiteSpace(commandID))
                return null;

            MTTradeCommandListRec rec = _pendingCommands.FirstOrDefault(X => X.Command.CommandID == commandID);
            if (rec != null)
                return rec.UserData;

            return null;
        }

        /// <summary>
        /// Find specified object
        /// </summary>
        public ITradeCommand Get(Type commandType, String commandID)
        {
            if (string.IsNullOrWhiteSpace(commandID))
                return null;

            // Type equality is exact, so a record of a derived command class does not match its
            // base type.
            MTTradeCommandListRec rec = _pendingCommands.FirstOrDefault(X => X.CommandType == commandType && X.Command.CommandID == commandID);
            if (rec != null)
                return rec.Command;

            return null;
        }

        /// <summary>
        /// Find specified object
        /// </summary>
        public ITradeCommand GetByOrderID(String orderID, bool onlyUnprompted = false)
        {
            // Blank ids and the literal "0" are rejected before searching.
            if (string.IsNullOrWhiteSpace(orderID) || orderID == "0")
                return null;

            // A record matches on OrderID or on the Order's ClientOrderID ignoring case, or on
            // exact, case-sensitive membership in OrderIDList. onlyUnprompted skips records passed
            // to MarkPrompted, and when several match, the newest by LastUsed wins.
            var rec = _pendingCommands.Where(X => !(onlyUnprompted && X.WasPrompted)
                && (orderID.Equals(X.OrderID, StringComparison.InvariantCultureIgnoreCase)
                    || orderID.Equals((X.Command as Order)?.ClientOrderID, StringComparison.InvariantCultureIgnoreCase)
                    || X.OrderIDList != null && X.OrderIDList.Contains(orderID)))
                .OrderByDescending(X => X.LastUsed).FirstOrDefault();

            if (rec != null)
                return rec.Command;

            return null;
        }

        /// <summary>
        /// Find specified object
        /// </summary>
        public ITradeCommand GetByOrderID(Type commandType, String orderID)
        {
            if (string.IsNullOrWhiteSpace(orderID) || orderID == "0")
                return null;

            MTTradeCommandListRec rec = null;
            // Unlike the overload above, this ignores WasPrompted, requires the exact command type
            // and returns the first match in list order rather than the newest.
            rec = _pendingCommands.FirstOrDefault(X =>
                X.CommandType == commandType
                && (orderID.Equals(X.OrderID, StringComparison.InvariantCultureIgnoreCase)
                    || orderID.Equals((X.Command as Order)?.ClientOrderID, StringComparison.InvariantCultureIgnoreCase)
                    || X.OrderIDList != null && X.OrderIDList.Contains(orderID)));

            if (rec != null)
                return rec.Command;

            return null;
        }

        public ITradeCommand GetBySymbol(String symbol)
        {
            if (string.IsNullOrWhiteSpace(symbol))
                return null;

            // Only Orders can match, because a non-Order gives a null symbol and symbol is
            // non-blank here. The comparison with the leg returned by GetLeg(-1) is
            // case-sensitive, and the newest match wins.
            var rec = _pendingCommands.Where(X => (X.Command as Order)?.GetLeg(-1)?.Symbol == symbol)
                .OrderByDescending(X => X.LastUsed).FirstOrDefault();

            if (rec != null)
                return rec.Command;

            return null;
        }

        public bool Contains(String commandID)
        {
            if (string.IsNullOrWhiteSpace(commandID))
                return false;

            return _pendingCommands.Exists(X => X.Command.CommandID == commandID);
        }

        public bool ContainsOrderID(String orderID)
        {
            if (string.IsNullOrWhiteSpace(orderID) || orderID == "0")
                return false;

            // Compares case-sensitively and does not look at the Order's ClientOrderID, so it can
            // return false for an id that GetByOrderID would find.
            return _pendingCommands.Exists(X => X.OrderID == orderID || (X.OrderIDList != null) && X.OrderIDList.Contains(orderID));
        }

        public void MarkPrompted(String commandID)
        {
            if (string.IsNullOrWhiteSpace(commandID))
                return;

            // Only the first record with this command id is flagged.
            var rec = _pendingCommands.FirstOrDefault(X => X.Command.CommandID == commandID);
            if (rec != null)
                rec.WasPrompted = true;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls do nothing after the list has been
            // disposed once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _pendingCommands.Dispose();
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}

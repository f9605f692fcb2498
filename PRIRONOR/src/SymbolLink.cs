/*
 * Keeps one SymbolLinkGroup per MTLinkColor and passes symbol changes to the handlers attached to
 * that group's SymbolLinkChanged event. SetGroupSymbol first records each request in a per-color
 * back/forward history. It then stores a clone of the symbol and its quantity in the group under
 * groupLock, and raises the event after leaving that lock. GoBackLinkedSymbolHistory and
 * GoForwardLinkedSymbolHistory move a cursor through the history and replay entries through
 * SetGroupSymbol tagged "HistBack", so a replay does not add new history. A group counts as
 * subscribed only while its event has handlers, and GroupSymbol reads null otherwise. Groups are
 * persisted through _groups and GroupSymbolXML.
 */
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using System.Xml.Serialization;
using System.Linq;
using Newtonsoft.Json;

namespace PRIRONOR
{
    #region SymbolLinkManager
    //============================================================================================
    /// <summary>
    /// SymbolLinkManager manages the set of active SymbolLinkGroups identified by a Group Color and their communication connections.
    /// </summary>
    [Serializable()]
    public class SymbolLinkManager
    {
        /// <summary>
        /// Removing before adding means a handler subscribed twice still gets one call per change.
        /// A color of None makes GetGroup return null, so nothing happens; any other color creates
        /// its group on first use.
        /// </summary>
        public void Subscribe(MTLinkColor groupColor, SymbolLinkChangedEventHandler Handler)
        {
            lock (groupLock)
            {
                SymbolLinkGroup group = GetGroup(groupColor);
                if (group == null)
                    return;
                group.SymbolLinkChanged -= Handler;
                group.SymbolLinkChanged += Handler;
            }
        }

        /// <summary>
        /// Moves a handler from one group to another under a single lock. Either color may be None
        /// and that side is then skipped, so passing None as the new color only detaches the
        /// handler.
        /// </summary>
        public void Subscribe(MTLinkColor oldGroupColor, MTLinkColor newGroupColor, SymbolLinkChangedEventHandler Handler)
        {
            lock (groupLock)
            {
                // Remove from old group.
                SymbolLinkGroup oldGroup = GetGroup(oldGroupColor);
                if (oldGroup != null)
                {
                    oldGroup.SymbolLinkChanged -= Handler;
                }

                // Subscribe to new group.
                SymbolLinkGroup newGroup = GetGroup(newGroupColor);
                if (newGroup != null)
                {
                    newGroup.SymbolLinkChanged -= Handler;
                    newGroup.SymbolLinkChanged += Handler;
                }
            }
        }

        public void Unsubscribe(MTLinkColor groupColor, SymbolLinkChangedEventHandler Handler)
        {
            lock (groupLock)
            {
                SymbolLinkGroup group = GetGroup(groupColor);
                if (group != null)
                {
                    group.SymbolLinkChanged -= Handler;
                }
            }
        }

        /// <summary>
        /// Detaches the handler from every group created so far, whatever its color.
        /// </summary>
        public void Unsubscribe(SymbolLinkChangedEventHandler Handler)
        {
            lock (groupLock)
            {
                foreach (SymbolLinkGroup group in _groups.Values)
                {
                    group.SymbolLinkChanged -= Handler;
                }
            }
        }

        /// <summary>
        /// Returns null for None, for a group with no handlers (the GroupSymbol getter hides the
        /// symbol then), and for placeholder symbols whose text starts with "SymbolLink".
        /// </summary>
        public MTSymbol GetGroupSymbol(MTLinkColor groupColor)
        {
            lock (groupLock)
            {
                SymbolLinkGroup group = GetGroup(groupColor);
                if (group == null)
                    return null;
                MTSymbol sym = group.GroupSymbol;
                if (sym == null || sym.Symbol.StartsWith("SymbolLink"))
                    return null;
                return sym;
            }
        }

        /// <summary>
        /// Unlike GetGroupSymbol, this returns the stored quantity even when the group has no
        /// subscribers; for None it returns 0.
        /// </summary>
        public double GetGroupQTY(MTLinkColor groupColor)
        {
            lock (groupLock)
            {
                SymbolLinkGroup group = GetGroup(groupColor);
                if (group == null)
                    return 0.0f;
                double qty = group.GroupQTY;
                return qty;
            }
        }

        /// <summary>
        /// One history entry, holding the symbol and quantity that were set together.
        /// </summary>
        public struct HistSymbolItem
        {
            public MTSymbol symbol;
            public double QTY;
        }

        /// <summary>
        /// Per-color request list and the cursor index into it. Both are guarded by locking
        /// LinkedSymbolHistory, not groupLock.
        /// </summary>
        Dictionary<MTLinkColor, List<HistSymbolItem>> LinkedSymbolHistory = new Dictionary<MTLinkColor, List<HistSymbolItem>>();
        Dictionary<MTLinkColor, int> LinkedSymbolHistoryPos = new Dictionary<MTLinkColor, int>();

        /// <summary>
        /// Steps the cursor back one entry and re-applies it. For example, history [A,B,C] at pos 2
        /// becomes pos 1 and B is applied; at pos 0 nothing happens. An unseen color gets an empty
        /// list and pos 0 so the position lookup cannot fail.
        /// </summary>
        public void GoBackLinkedSymbolHistory(MTLinkColor groupColor)
        {
            bool goSymbol = false;
            HistSymbolItem pullSymbol = new HistSymbolItem();

            lock (LinkedSymbolHistory)
            {
                {
                    List<HistSymbolItem> symHist = new List<HistSymbolItem>();
                    if (LinkedSymbolHistory.ContainsKey(groupColor))
                        symHist = LinkedSymbolHistory[groupColor];
                    else
                    {
                        LinkedSymbolHistory[groupColor] = symHist;
                        LinkedSymbolHistoryPos[groupColor] = 0;
                    }

                    int pos = LinkedSymbolHistoryPos[groupColor];
                    if (pos > 0)
                    {
                        pos--;
                        LinkedSymbolHistoryPos[groupColor] = pos;

                        pullSymbol = symHist[pos];
                        goSymbol = true;
                    }
                }
            }
            // SetGroupSymbol is called after the history lock is released, so the change event is
            // raised without holding that lock.
            if (goSymbol)
            {
                SetGroupSymbol(groupColor, pullSymbol.symbol, "HistBack", pullSymbol.QTY);
                goSymbol = true;
            }
        }

        /// <summary>
        /// Returns if the color has no history yet. The cursor moves only while it sits before the
        /// last entry: [A,B,C] at pos 1 becomes pos 2 and C is applied. The "HistBack" tag keeps
        /// this replay from rewriting the history.
        /// </summary>
        public void GoForwardLinkedSymbolHistory(MTLinkColor groupColor)
        {
            bool goSymbol = false;
            HistSymbolItem pullSymbol = new HistSymbolItem();

            lock (LinkedSymbolHistory)
            {
                {
                    if (!LinkedSymbolHistory.ContainsKey(groupColor))
                        return;
                    List<HistSymbolItem> symHist = LinkedSymbolHistory[groupColor];
                    int pos = LinkedSymbolHistoryPos[groupColor];
                    if (pos < symHist.Count - 1)
                    {
                        pos++;
                        LinkedSymbolHistoryPos[groupColor] = pos;

                        pullSymbol = symHist[pos];
                        goSymbol = true;
                    }
                }
            }
            if (goSymbol)
            {
                SetGroupSymbol(groupColor, pullSymbol.symbol, "HistBack", pullSymbol.QTY);
            }
        }

        // Sets a new MTSymbol into the symbol link group. A null symbol will clear the link group.
        public void SetGroupSymbol(MTLinkColor groupColor, MTSymbol newSymbol, string reqSource = null, double newQTY = 0.0f)
        {
            if (MTLogging.Level(10)) Trace.WriteLine(String.Format("SymbolLinkManager: SET GROUP SYMBOL ({0}, {1}, Req: {2})",
                groupColor, newSymbol, reqSource));

            // Any request not tagged "HistBack" drops the entries after the cursor, appends the
            // new one and puts the cursor on it. For example, [A,B,C] with the cursor at 0 plus a
            // request for D gives [A,D] with the cursor at 1. This runs before the checks below,
            // so requests with None, null or placeholder symbols are recorded too.
            if (reqSource != "HistBack")
            {
                lock (LinkedSymbolHistory)
                {
                    // Always maintain history (back/forward)
                    List<HistSymbolItem> symHist = new List<HistSymbolItem>();
                    int symPos = 0;
                    if (LinkedSymbolHistory.ContainsKey(groupColor))
                    {
                        symHist = LinkedSymbolHistory[groupColor];
                    }
                    else
                    {
                        LinkedSymbolHistory[groupColor] = symHist;
                        LinkedSymbolHistoryPos[groupColor] = 0;
                    }

                    symPos = LinkedSymbolHistoryPos[groupColor];
                    if (symPos < symHist.Count - 1)
                    {
                        for (int i = symHist.Count - 1; i > symPos; i--)
                            symHist.RemoveAt(i);
                    }

                    symHist.Add(new HistSymbolItem() { symbol = newSymbol, QTY = newQTY });
                    symPos++;
                    LinkedSymbolHistoryPos[groupColor] = symHist.Count - 1;
                }
            }

            // Only a non-None color with a symbol that is not a "SymbolLink" placeholder reaches
            // the group and raises the event.
            if (groupColor != MTLinkColor.None && newSymbol != null && !newSymbol.Symbol.StartsWith("SymbolLink"))
            {
                SymbolLinkGroup group = null;
                MTSymbol oldSymbol = null; 
                // The group stores and announces the clone rather than the caller's instance.
                newSymbol = newSymbol.Clone();
                lock (groupLock)
                {
                    group = GetGroup(groupColor);
                    // Skips the update and the event when both the symbol and the quantity match.
                    // GroupSymbol reads null while the group has no handlers, so oldSymbol is null
                    // in that case.
                    if (group == null || ( group.GroupSymbol == newSymbol && group.GroupQTY == newQTY)) 
                        return;
                    oldSymbol = group.GroupSymbol;
                    group.GroupSymbol = newSymbol;
                    group.GroupQTY = newQTY;
                }
                if (MTLogging.Level(10)) Trace.WriteLine(String.Format("SymbolLinkManager: SET GROUP SYMBOL ({0}, from {1} to {2}, Req: {3})",
                    groupColor, oldSymbol, newSymbol, reqSource));
                // Raised after groupLock is released, so handlers run on this thread without
                // holding the manager's lock.
                group.OnSymbolLinkChanged(oldSymbol, newSymbol);

                // For core developers only, the Active group's symbol is also copied to
                // ScriptPrompt.DEBUG_Symbols.
                if (MTSettings.IsCoreDeveloper && groupColor == MTLinkColor.Active)
                {
                    ScriptPrompt.DEBUG_Symbols = newSymbol.Symbol;
                    if (MTLogging.Level(10)) Trace.WriteLine("SymbolLinkManager: SET DEBUG SYMBOLS to " + newSymbol.Symbol);
                }
            }
        }

        /// <summary>
        /// Creates groups lazily, so any lookup with a non-None color leaves an entry in _groups.
        /// Re-entering groupLock from callers that already hold it is allowed because Monitor locks
        /// are re-entrant.
        /// </summary>
        protected SymbolLinkGroup GetGroup(MTLinkColor groupColor)
        {
            if (groupColor == MTLinkColor.None)
                return null; // Disconnected. 

            lock (groupLock)
            {
                if (!_groups.ContainsKey(groupColor))
                {
                    _groups.Add(groupColor, new SymbolLinkGroup(groupColor));
                }
                return _groups[groupColor];
            }
        }

        public bool IsGroupSubscribed(MTLinkColor groupColor)
        {
            lock (groupLock)
            {
                SymbolLinkGroup group = GetGroup(groupColor);
                if (group == null)
                    return false;
                return group.IsSubscribed;
            }
        }

        /// <summary>
        /// The filter depends on the enum order: only subscribed groups whose numeric color value
        /// is at most Chocolate are returned.
        /// </summary>
        public List<MTLinkColor> GetSubscribedGroups()
        {
            List<MTLinkColor> groups = new List<MTLinkColor>();
            lock (groupLock)
            {
                foreach (var G in _groups.Values)
                {
                    // Only the colour groups (up to Chocolate, before Active) are reported.
                    if (G.IsSubscribed && (int)G.GroupColor <= (int)MTLinkColor.Chocolate)
                        groups.Add(G.GroupColor);
                }
            }
            return groups;
        }

        private object groupLock = new object();


        /// <summary>
        /// Public so that the group map is included when the manager is serialized; it is keyed by
        /// color.
        /// </summary>
        public SerializableDictionary<MTLinkColor, SymbolLinkGroup> _groups = new SerializableDictionary<MTLinkColor, SymbolLinkGroup>();

    }

    #endregion SymbolLinkManager

    #region LinkGroup
    //============================================================================================
    /// <summary>
    /// SymbolLinkGroup defines a set of LinkConnections and their communication channel (GroupSymbol) and color.
    /// </summary>
    [Serializable()]
    public class SymbolLinkGroup
    {
        public SymbolLinkGroup()
        {
        }

        public SymbolLinkGroup(MTLinkColor groupColor)
        {
            GroupColor = groupColor;
        }

        public MTLinkColor GroupColor { get; set; }   // Yellow, Blue, Red.

        /// <summary>
        /// The symbol which is the active group link symbol.
        /// </summary>
        private MTSymbol _groupSymbol = null;

        /// <summary>
        /// Excluded from XML and JSON because the getter hides the symbol when nobody subscribes;
        /// GroupSymbolXML carries the raw value instead.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public MTSymbol GroupSymbol
        {
            get
            {
                return IsSubscribed ? _groupSymbol : null;
            }
            // Null or an identical value is ignored, so this setter never empties the field; only
            // GroupSymbolXML can.
            set
            {
                if (value == null || _groupSymbol == value)
                    return;
                MTSymbol oldSymbol = _groupSymbol;
                _groupSymbol = value;
            }
        }

        /// <summary>
        /// Exposes the raw field with no subscription check, for serialization.
        /// </summary>
        public MTSymbol GroupSymbolXML
        {
            get { return _groupSymbol; }
            set { _groupSymbol = value; }
        }

        public double GroupQTY { get; set; }

        public event SymbolLinkChangedEventHandler SymbolLinkChanged;

        /// <summary>
        /// Raises the event synchronously on the caller's thread, with this group as sender.
        /// </summary>
        public void OnSymbolLinkChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            if (SymbolLinkChanged != null)
                SymbolLinkChanged(this, new SymbolLinkChangedArgs(oldSymbol, newSymbol));
        }

        /// <summary>
        /// True while at least one handler is attached; Subscribe and Unsubscribe change it.
        /// </summary>
        public bool IsSubscribed
        {
            get
            {
                return SymbolLinkChanged != null;
            }
        }
    }
    #endregion LinkGroup

    //============================================================================================

    #region Events
    /// <summary>
    /// SymbolLinkChangedEventArgs provides arguments for the SymbolLink.SymbolLinkChanged events. 
    /// </summary>
    public class SymbolLinkChangedArgs : EventArgs
    {
        /// <summary>
        /// Both symbols are fixed at construction; the old one may be null when the group had no
        /// visible symbol.
        /// </summary>
        public SymbolLinkChangedArgs(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            OldSymbol = oldSymbol;
            NewSymbol = newSymbol;
        }

        public MTSymbol OldSymbol { get; private set; }
        public MTSymbol NewSymbol { get; private set; }
    }
    #endregion Events

    //============================================================================================
}

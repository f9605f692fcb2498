using PRIRONOR.Util;
using System;
using System.Collections.Generic;

namespace PRIRONOR
{
    /// <summary>A window whose crosshair (trace) follows a trace link group.</summary>
    public interface IMTLinkTraceWindow
    {
        MTLinkColor TraceLinkColor { get; set; }
        long TraceValue { get; set; }
        event TraceLinkChangedEventHandler TraceValueChanged;
    }

    /// <summary>A trace position handed to the windows of a trace link group.</summary>
    public class TraceLinkChangedArgs : EventArgs
    {
        public TraceLinkChangedArgs(long newValue, bool forceShowTrace, string symbol = null, double yValue = 0)
        {
            NewValue = newValue;
            ForceShowTrace = forceShowTrace;
            Symbol = symbol;
            YValue = yValue;
        }

        /// <summary>The traced time, in DateTime ticks (0 clears the trace).</summary>
        public long NewValue { get; private set; }
        public bool ForceShowTrace { get; private set; }
        /// <summary>The symbol of the window that set the value, if it gave one.</summary>
        public string Symbol { get; private set; }
        /// <summary>The traced price, if the sender gave one.</summary>
        public double YValue { get; private set; }
    }

    //============================================================================================
    /// <summary>
    /// TraceLinkManager keeps one trace group per link colour: the last traced time with its symbol and
    /// price, and the windows listening. Setting a group's value tells every window subscribed to it.
    /// </summary>
    public class TraceLinkManager
    {
        private class TraceLinkGroup
        {
            public long Value;
            public bool Force;
            public string Symbol;
            public double YValue;
            public event TraceLinkChangedEventHandler TraceLinkChanged;

            public bool HasSubscribers { get { return TraceLinkChanged != null; } }

            public void Notify(object sender)
            {
                TraceLinkChanged?.Invoke(sender, new TraceLinkChangedArgs(Value, Force, Symbol, YValue));
            }
        }

        private readonly object groupLock = new object();
        private readonly Dictionary<MTLinkColor, TraceLinkGroup> _groups = new Dictionary<MTLinkColor, TraceLinkGroup>();

        /// <summary>Null for the None colour: that colour links nothing.</summary>
        private TraceLinkGroup GetGroup(MTLinkColor groupColor)
        {
            if (groupColor == MTLinkColor.None)
                return null;
            TraceLinkGroup group;
            if (!_groups.TryGetValue(groupColor, out group))
            {
                group = new TraceLinkGroup();
                _groups[groupColor] = group;
            }
            return group;
        }

        /// <summary>Moves a handler from one colour's group to another's.</summary>
        public void Subscribe(MTLinkColor oldGroupColor, MTLinkColor newGroupColor, TraceLinkChangedEventHandler Handler)
        {
            lock (groupLock)
            {
                TraceLinkGroup oldGroup = GetGroup(oldGroupColor);
                if (oldGroup != null)
                    oldGroup.TraceLinkChanged -= Handler;

                TraceLinkGroup newGroup = GetGroup(newGroupColor);
                if (newGroup != null)
                {
                    newGroup.TraceLinkChanged -= Handler;
                    newGroup.TraceLinkChanged += Handler;
                }
            }
        }

        /// <summary>Detaches the handler from every group, for a window that is closing.</summary>
        public void Unsubscribe(TraceLinkChangedEventHandler Handler)
        {
            lock (groupLock)
            {
                foreach (TraceLinkGroup group in _groups.Values)
                    group.TraceLinkChanged -= Handler;
            }
        }

        public bool IsGroupSubscribed(MTLinkColor groupColor)
        {
            lock (groupLock)
            {
                TraceLinkGroup group = GetGroup(groupColor);
                return group != null && group.HasSubscribers;
            }
        }

        /// <summary>The group's last traced time in ticks; 0 for None or an unset group.</summary>
        public long GetGroupValue(MTLinkColor groupColor)
        {
            lock (groupLock)
            {
                TraceLinkGroup group = GetGroup(groupColor);
                return group == null ? 0 : group.Value;
            }
        }

        /// <summary>
        /// Sets the group's traced time (and the symbol and price it came from) and tells the group's
        /// windows. An unchanged value is passed on only when NotifyIfSame is set. A group nobody
        /// listens to keeps no value.
        /// </summary>
        public void SetGroupValue(MTLinkColor groupColor, long value, bool force, string symbol = null, double yValue = 0, bool NotifyIfSame = false)
        {
            TraceLinkGroup group;
            lock (groupLock)
            {
                group = GetGroup(groupColor);
                if (group == null || !group.HasSubscribers)
                    return;
                if (group.Value == value && group.Force == force && !NotifyIfSame)
                    return;
                group.Value = value;
                group.Force = force;
                group.Symbol = symbol;
                group.YValue = yValue;
            }
            // Handlers run outside the lock, so a window answering with its own SetGroupValue cannot deadlock.
            group.Notify(this);
        }
    }

    //============================================================================================
    /// <summary>
    /// A window's choice of trace link colour. A choice made by the user (SetValue with Manual) raises
    /// BeforeManualUpdate, ValueChanged and AfterManualUpdate in that order; a choice made by code
    /// raises ValueChanged only.
    /// </summary>
    public class MTLinkTraceObject
    {
        private MTLinkColor _value = MTLinkColor.None;

        public event LinkColorChangedEventHandler ValueChanged;
        public event LinkColorChangedEventHandler BeforeManualUpdate;
        public event LinkColorChangedEventHandler AfterManualUpdate;

        /// <summary>The window scrolls its chart to show a trace set by another window of the group.</summary>
        public bool AutoScroll { get; set; }

        public MTLinkColor Value
        {
            get { return _value; }
            set { SetValue(value, false); }
        }

        public void SetValue(MTLinkColor newValue, bool Manual)
        {
            MTLinkColor oldValue = _value;
            var args = new LinkColorChangedArgs(oldValue, newValue);
            if (Manual) BeforeManualUpdate?.Invoke(this, args);
            _value = newValue;
            if (oldValue != newValue || Manual) ValueChanged?.Invoke(this, args);
            if (Manual) AfterManualUpdate?.Invoke(this, args);
        }
    }
}

/*
 * Holds one account's balance values as named fields and describes how they are laid out for
 * display. MTTradeBalances keeps the fields in a dictionary keyed by field key, locks that
 * dictionary while editing it, and raises ItemsChanged directly after local edits, while
 * NotifyItemsChanged routes the change through MTTradeManager instead. MTTradeBalanceField stores
 * one untyped value and converts it on read, and the numeric accessors all go through a double.
 * MTBalancesDisplayColumn and MTBalancesDisplayGroup carry captions and the keys to show,
 * optionally translating text by the calling class's name, and a group's IsVisible checks its keys
 * against a balances object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using PRIRONOR.Threaded;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    public class MTTradeBalances : ITradeItemsChangedNotifier, IDisposable
    {
        /// <summary>
        /// Shared by all instances. Interlocked.Increment gives each new object a distinct RecID,
        /// the first being 1, even when objects are created on several threads at once.
        /// </summary>
        private static long nextRecID;

        public MTTradeBalances()
        {
            RecID = Interlocked.Increment(ref nextRecID);
        }
        /// <summary>
        /// Chains to the parameterless constructor so the RecID is still assigned.
        /// </summary>
        public MTTradeBalances(string siteID, string accountID)
            : this()
        {
            SiteID = siteID;
            AccountID = accountID;
        }

        public long RecID { get; set; }

        public long LastUpdatedTicks { get; set; }

        public String SiteID { get; set; }

        public String AccountID { get; set; }

        public String AccountKey { get; set; }

        /// <summary>
        /// Keyed by MTTradeBalanceField.Key. The methods below lock on this object while they edit
        /// or scan it.
        /// </summary>
        public TDictionary<String, MTTradeBalanceField> Items = new TDictionary<string, MTTradeBalanceField>();

        /// <summary>
        /// Notify Data Streamer/Provider
        /// </summary>
        public void NotifyItemsChanged()
        {
            // Does not raise ItemsChanged here; subscribers are reached when MTTradeManager calls
            // _onItemsChanged.
            MTTradeManager.Current.NotifyItemsChanged(this);
        }
        /// <summary>
        /// Called from MTTradeManager after NotifyItemsChanged 
        /// </summary>
        public void _onItemsChanged()
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Called from MTTradeManager.NotifyItemsChanged
        /// </summary>
        public void _onItemsChangedDetailed(ItemChangedDetailedArgs args)
        {
        }
        public event EventHandler ItemsChanged;
        protected virtual void OnItemsChanged()
        {
            if (ItemsChanged != null)
                ItemsChanged(this, EventArgs.Empty);
        }

        public void Clear()
        {
            // The event is raised after the lock is released, so handlers run outside it. Clearing
            // an already empty set raises nothing.
            lock (Items)
            {
                if (Items.Count == 0)
                    return;

                Items.Clear();
            }

            OnItemsChanged();
        }

        public void SetItem(MTTradeBalanceField item, bool Notify = true)
        {
            if (item == null)
                return;

            lock (Items)
            {
                // Inserts or replaces by key. Passing Notify as false lets a caller set several
                // fields and raise one event at the end.
                if (!Items.ContainsKey(item.Key))
                    Items.Add(item.Key, item);
                else
                    Items[item.Key] = item;
            }

            if (Notify)
                OnItemsChanged();
        }

        public void SetItems(List<MTTradeBalanceField> itemList)
        {
            if (itemList == null)
                return;

            lock (Items)
            {
                // Replaces the whole contents: keys absent from itemList are dropped, and if
                // itemList repeats a key the last one wins. The event is raised even when nothing
                // differs, and IsChanged can be called first to avoid that.
                Items.Clear();

                foreach (MTTradeBalanceField requestObj in itemList)
                {
                    if (!Items.ContainsKey(requestObj.Key))
                        Items.Add(requestObj.Key, requestObj);
                    else
                        Items[requestObj.Key] = requestObj;
                }
            }

            OnItemsChanged();
        }

        /// <summary>
        /// Returns true on a null list, on any key not yet stored, or when a stored Value's Equals
        /// rejects the new Value. Keys that are stored but absent from itemList are not checked, so
        /// a shorter list can report no change. Equals compares the boxed objects, so a 1.0 stored
        /// as double against a 1 as int counts as changed.
        /// </summary>
        public bool IsChanged(List<MTTradeBalanceField> itemList)
        {
            if (itemList == null)
                return true;

            lock (Items)
            {
                foreach (MTTradeBalanceField requestObj in itemList)
                {
                    if (!Items.ContainsKey(requestObj.Key))
                        return true;
                    if (!Items[requestObj.Key].Value.Equals(requestObj.Value))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Merges rather than replaces, so existing keys not in itemList are kept. An empty list
        /// returns before the event is raised.
        /// </summary>
        public void AddItems(List<MTTradeBalanceField> itemList)
        {
            if (itemList == null || itemList.Count == 0)
                return;

            lock (Items)
            {
                foreach (MTTradeBalanceField requestObj in itemList)
                {
                    if (!Items.ContainsKey(requestObj.Key))
                        Items.Add(requestObj.Key, requestObj);
                    else
                        Items[requestObj.Key] = requestObj;
                }
            }

            OnItemsChanged();
        }

        public List<MTTradeBalanceField> GetItems()
        {
            return Items.ValueList;
        }

        public MTTradeBalanceField GetItem(String id)
        {
            MTTradeBalanceField item = null;
            // Returns null when the key is absent.
            Items.TryGetValue(id, out item);
            return item;
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Items.Dispose();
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

    /// <summary>
    /// One named balance value. Value can hold any object, and the typed properties below convert
    /// it on read and store on write.
    /// </summary>
    public class MTTradeBalanceField 
    {
        public MTTradeBalanceField()
        {
        }
        public MTTradeBalanceField(String key, String desc) 
        {
            Key = key;
            Desc = desc;
        }
        public MTTradeBalanceField(String key, String desc, object value)
            : this(key, desc)
        {
            Value = value;
        }
        public MTTradeBalanceField(String key, String desc, String value)
            : this(key, desc)
        {
            ValueString = value;
        }
        public MTTradeBalanceField(String key, String desc, double value)
            : this(key, desc)
        {
            ValueDouble = value;
        }
        public MTTradeBalanceField(String key, String desc, short value)
            : this(key, desc)
        {
            // Goes through ValueInt, so the short is stored as a double. The int overload below
            // does the same through ValueLong.
            ValueInt = value;
        }
        public MTTradeBalanceField(String key, String desc, int value)
            : this(key, desc)
        {
            ValueLong = value;
        }

        public string Key { get; set; }
        public string Desc { get; set; }
        public object Value { get; set; }
        public string ValueString
        {
            // A null Value reads as an empty string.
            get { return (Value ?? "").ToString(); }
            set { Value = value; }
        }
        public double ValueDouble
        {
            get
            {
                double result = 0;

                // A value that fails the numeric check, or fails conversion, reads as 0 rather
                // than throwing.
                if (Value.IsNumericType())
                {
                    try
                    {
                        result = Convert.ToDouble(Value);
                    }
                    catch
                    {
                    }
                }

                return result;
            }
            set { Value = value; }
        }
        public short ValueInt
        {
            // Truncates toward zero, so a stored 3.9 reads as 3 and -3.9 as -3. Writing goes
            // through ValueDouble, so Value then holds a double, not a short.
            get { return (short)ValueDouble; }
            set { ValueDouble = value; }
        }
        public int ValueLong
        {
            get { return (int)ValueDouble; }
            set { ValueDouble = value; }
        }
        public bool ValueBool
        {
            // Any non-zero number reads as true, and writing stores 1.0 or 0.0.
            get { return ValueDouble != 0; }
            set { ValueDouble = value ? 1 : 0; }
        }

        /// <summary>
        /// Just for debugging 
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}={1}", Key, Value);
        }
    }

    public class MTBalancesDisplayColumn
    {
        /// <summary>
        /// ValueCaption gets one null slot per sub-column for the caller to fill, and DescCaption
        /// stays null.
        /// </summary>
        public MTBalancesDisplayColumn(int numSubColumns = 1)
        {
            NumSubColumns = numSubColumns;
            ValueCaption = new string[numSubColumns];
        }

        public MTBalancesDisplayColumn(String descCaption, String valueCaption1, String valueCaption2, String valueCaption3, int numSubColumns = 1)
        {
            NumSubColumns = numSubColumns;
            ValueCaption = new string[numSubColumns];

            // streamerName is computed only when translation is enabled, and it is read only under
            // the same check below.
            String streamerName = null;
            if (PRIRONOR.Util.MTTranslate.Enabled)
            {
                // Frame 1 is the method that called this constructor, so the text after
                // "Streamer_" in that method's declaring type name selects the translation set.
                // Building a column through a helper method uses the helper's class instead.
                streamerName = new System.Diagnostics.StackTrace(false).GetFrame(1).GetMethod().DeclaringType.ToString();
                descCaption = PRIRONOR.Util.MTTranslate.Main.GetBalanceString(streamerName.SubstringAfter("Streamer_"), descCaption);
            }

            DescCaption = descCaption;
            // Only as many captions as NumSubColumns are stored. With 2 sub-columns valueCaption3
            // is ignored, and with more than 3 the extra slots stay null.
            if (NumSubColumns >= 1)
            {
                if (PRIRONOR.Util.MTTranslate.Enabled)
                    valueCaption1 = PRIRONOR.Util.MTTranslate.Main.GetBalanceString(streamerName.SubstringAfter("Streamer_"), valueCaption1);
                ValueCaption[0] = valueCaption1;
            }
            if (NumSubColumns >= 2)
            {
                if (PRIRONOR.Util.MTTranslate.Enabled)
                    valueCaption2 = PRIRONOR.Util.MTTranslate.Main.GetBalanceString(streamerName.SubstringAfter("Streamer_"), valueCaption2);
                ValueCaption[1] = valueCaption2;
            }
            if (NumSubColumns >= 3)
            {
                if (PRIRONOR.Util.MTTranslate.Enabled)
                    valueCaption3 = PRIRONOR.Util.MTTranslate.Main.GetBalanceString(streamerName.SubstringAfter("Streamer_"), valueCaption3);
                ValueCaption[2] = valueCaption3;
            }
        }

        public int NumSubColumns { get; private set; }
        public List<MTBalancesDisplayGroup> Groups = new List<MTBalancesDisplayGroup>();

        private String _descCaption = null;
        public String DescCaption
        {
            get { return _descCaption; }
            set { _descCaption = value; }
        }

        private String[] _valueCaption = null;
        public String[] ValueCaption
        {
            get { return _valueCaption; }
            private set { _valueCaption = value; }
        }  
    }


    public class MTBalancesDisplayGroup
    {
        public MTBalancesDisplayGroup(String desc, int numKeys = 1)
        {
            if (PRIRONOR.Util.MTTranslate.Enabled)
            {
                // Translates using the calling class's name, in the same way as
                // MTBalancesDisplayColumn.
                String streamerName = new System.Diagnostics.StackTrace(false).GetFrame(1).GetMethod().DeclaringType.ToString();
                desc = PRIRONOR.Util.MTTranslate.Main.GetBalanceString(streamerName.SubstringAfter("Streamer_"), desc);
            }

            Desc = desc;
            NumKeys = numKeys;
            
            // Key and Flags are parallel arrays of length numKeys that the caller fills after
            // construction.
            Key = new string[numKeys];
            Flags = new MTBalancesGroupFlag[numKeys];
        }
        public int NumKeys { get; private set; }

        public String Desc {get;set;} 

        private string[] _key = null;
        public string[] Key
        {
            get { return _key; }
            private set { _key = value; }
        }

        private MTBalancesGroupFlag[] _flags = null;
        public MTBalancesGroupFlag[] Flags
        {
            get { return _flags; }
            private set { _flags = value; }
        }
        public bool IsVisible(MTTradeBalances balances)
        {
            if (balances == null)
                return false;

            // Any key without the NonZero flag makes the group visible at once. Otherwise a key
            // needs a stored field with a non-zero number or, with the String flag, a non-blank
            // string. Example: two NonZero keys holding 0 and 5 pass over i = 0 and return true at
            // i = 1. Missing keys are skipped, and numKeys 0 gives false.
            for (int i=0;i<NumKeys;i++)
            {
                if ((Flags[i] & MTBalancesGroupFlag.NonZero) == 0)
                    return true; // Always Visible

                MTTradeBalanceField bal = null;
                if (balances.Items.TryGetValue(Key[i], out bal))
                {
                    if (bal.ValueDouble != 0)
                        return true;
                    if ((Flags[i] & MTBalancesGroupFlag.String) != 0 && !string.IsNullOrWhiteSpace(bal.ValueString))
                        return true;
                }
            }

            return false;
        }
    }
}

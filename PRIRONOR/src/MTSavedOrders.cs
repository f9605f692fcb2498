/*
 * Keeps named orders in a dictionary. GetOrder and SaveOrder copy through CopyDef, so the
 * instances callers pass in or receive are not the stored ones. ItemsChanged is raised only when
 * the store reports that a save succeeded.
 */
using System;
using System.Collections.Generic;
using PRIRONOR.Config;
using PRIRONOR.Util;
using PRIRONOR.Trading;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    public class MTSavedOrders : MTConfigBase
    {
        public SafeSerializableDictionary<string, Order> _items = new SafeSerializableDictionary<string, Order>();
        public List<String> GetOrderList()
        {
            // Copies the keys while holding the lock on the dictionary, so callers can iterate the
            // snapshot freely.
            lock (_items) return new List<string>(_items.Keys);
        }
        public event EventHandler ItemsChanged;
        private void OnItemsChanged()
        {
            if (ItemsChanged != null)
                ItemsChanged(this, EventArgs.Empty);
        }
        public Order GetOrder(string name)
        {
            Order i = null;
            if (!string.IsNullOrWhiteSpace(name))
                if (_items.TryGetValue(name,out i))
                {
                    // Returns a fresh copy; an unknown or blank name returns null.
                    i = (Order)i.CopyDef(new Order());
                };
            return i;
        }
        public bool SaveOrder(string name, Order value)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;
            // The event fires only when AddIfNotExistsElseUpdate returns true; a blank name
            // returns false without touching the store.
            if (_items.AddIfNotExistsElseUpdate(name,(Order)value.CopyDef(new Order())))
            {
                OnItemsChanged();
                return true;
            }
            return false;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    /// <summary>A key with whether the hotkey prefix key was pressed before it.</summary>
    public struct KeyCombo : IEquatable<KeyCombo>
    {
        public KeyCombo(Keys keyData, bool afterHotkeyKey)
        {
            KeyData = keyData;
            AfterHotkeyKey = afterHotkeyKey;
        }

        public Keys KeyData { get; }
        public bool AfterHotkeyKey { get; }

        public bool Equals(KeyCombo other) => KeyData == other.KeyData && AfterHotkeyKey == other.AfterHotkeyKey;
        public override bool Equals(object obj) => obj is KeyCombo k && Equals(k);
        public override int GetHashCode() => ((int)KeyData * 2) + (AfterHotkeyKey ? 1 : 0);
    }

    /// <summary>The hotkeys a window answers to, by key.</summary>
    public class HotkeysSet : Dictionary<KeyCombo, MTHotkeyRec>
    {
    }

    /// <summary>
    /// The user's hotkeys and saved orders (the _Hotkeys.config file). Items are kept by UniqueID;
    /// ItemsChanged is raised when one is added, replaced or removed, and windows then read their
    /// key table (GetKeysForWindow) again.
    /// </summary>
    public class MTHotkeys : MTConfigBase
    {
        [XmlIgnore, JsonIgnore]
        public readonly object Lock = new object();

        /// <summary>The stored records (the file's content).</summary>
        public List<MTHotkeyRec> Items = new List<MTHotkeyRec>();

        public event EventHandler ItemsChanged;

        public MTHotkeys()
        {
        }

        [XmlIgnore, JsonIgnore]
        public int Count
        {
            get { lock (Lock) return Items.Count; }
        }

        /// <summary>The global variables record, made on first use.</summary>
        [XmlIgnore, JsonIgnore]
        public MTHotkeyRec GlobalVars
        {
            get
            {
                lock (Lock)
                {
                    MTHotkeyRec rec = Items.FirstOrDefault(X => X.UniqueID == MTHotkeyRec.GLOBALVARS_ID);
                    if (rec == null)
                    {
                        rec = new MTHotkeyRec(MTHotkeyRec.GLOBALVARS_ID, "Global Variables", new JObject() { ["Vars"] = new JObject() });
                        rec.ActiveWinType = MTHotkeyWinType.None;
                        Items.Add(rec);
                    }
                    return rec;
                }
            }
        }

        private void OnItemsChanged()
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        public MTHotkeyRec GetItem(string uniqueID)
        {
            if (string.IsNullOrWhiteSpace(uniqueID)) return null;
            lock (Lock) return Items.FirstOrDefault(X => X.UniqueID == uniqueID);
        }

        /// <summary>Stores a copy of the record under its UniqueID; with replace, a stored one of that ID is replaced.</summary>
        public bool AddItem(MTHotkeyRec rec, bool replace)
        {
            if (rec == null) return false;
            lock (Lock)
            {
                string id = rec.UniqueID;   // read, so made, before the copy
                rec = rec.Copy();   // the store keeps its own record: the editor goes on with (and marks) the one it passed
                int idx = Items.FindIndex(X => X.UniqueID == id);
                if (idx >= 0)
                {
                    if (!replace) return false;
                    Items[idx] = rec;
                }
                else Items.Add(rec);
            }
            OnItemsChanged();
            return true;
        }

        public bool Remove(string uniqueID)
        {
            bool removed;
            lock (Lock) removed = Items.RemoveAll(X => X.UniqueID == uniqueID) > 0;
            if (removed) OnItemsChanged();
            return removed;
        }

        /// <summary>The saved orders, by name.</summary>
        public List<MTHotkeyRec> GetSavedOrders()
        {
            lock (Lock) return Items.Where(X => X.IsSavedOrder && X.Enabled).OrderBy(X => X.ShortDesc).ToList();
        }

        /// <summary>Tells the windows to read their key tables again.</summary>
        public void RecalcActiveKeys()
        {
            OnItemsChanged();
        }

        /// <summary>Which of the hotkey window types a window is.</summary>
        public static MTHotkeyWinType GetWinType(Form win)
        {
            switch (win)
            {
                case ChartWindow chart: return chart.Historical ? MTHotkeyWinType.HistChart : MTHotkeyWinType.IntraChart;
                case TradeTicketWindow _: return MTHotkeyWinType.TradeTicket;
                case TradeAccountView _: return MTHotkeyWinType.AccountView;
                case DOMWindow _: return MTHotkeyWinType.DOM;
                case LevelIIWindow _: return MTHotkeyWinType.LII;
                default: return MTHotkeyWinType.None;
            }
        }

        /// <summary>
        /// The key table of a window: every enabled hotkey active in the window's type (or
        /// everywhere) under each key its "Hotkey" commands name. A key works both alone and after
        /// the hotkey prefix key.
        /// </summary>
        public HotkeysSet GetKeysForWindow(Form win)
        {
            HotkeysSet set = new HotkeysSet();
            MTHotkeyWinType winType = GetWinType(win);
            KeysConverter conv = new KeysConverter();
            lock (Lock)
            {
                foreach (MTHotkeyRec rec in Items)
                {
                    if (!rec.Enabled || rec.UniqueID == MTHotkeyRec.GLOBALVARS_ID) continue;
                    bool active = (rec.ActiveWinType & MTHotkeyWinType.Global) != 0 || (winType != MTHotkeyWinType.None && (rec.ActiveWinType & winType) != 0);
                    if (!active) continue;
                    foreach (string keyText in rec.GetKeyTexts())
                    {
                        Keys key;
                        try { key = (Keys)conv.ConvertFromInvariantString(keyText.Replace(" ", "")); }
                        catch (Exception) { continue; }
                        set[new KeyCombo(key, false)] = rec;
                        set[new KeyCombo(key, true)] = rec;
                    }
                }
            }
            return set;
        }

        /// <summary>
        /// Follows the "HotkeyUniqueID" references of the hotkey's commands; returns a message when
        /// a hotkey comes back to one already on the path, else null.
        /// </summary>
        public string CheckForCircularity(List<string> path, string uniqueID)
        {
            if (path == null) path = new List<string>();
            if (path.Contains(uniqueID))
                return "Hotkey \"" + (GetItem(uniqueID)?.ShortDesc ?? uniqueID) + "\" calls itself through " + string.Join(" > ", path.Select(id => GetItem(id)?.ShortDesc ?? id));
            MTHotkeyRec rec = GetItem(uniqueID);
            if (rec?.JSON == null) return null;
            path.Add(uniqueID);
            foreach (JToken t in rec.JSON.SelectTokens("$..HotkeyUniqueID"))
            {
                string next = t.Type == JTokenType.String ? (string)t : null;
                if (string.IsNullOrWhiteSpace(next)) continue;
                string msg = CheckForCircularity(path, next);
                if (msg != null) return msg;
            }
            path.RemoveAt(path.Count - 1);
            return null;
        }

        /// <summary>
        /// A saved order made from a ticket's order: a hotkey whose one command drops the order's
        /// legs into the window (Send false), with their prices as numbers, the form the windows
        /// read an order's legs in.
        /// </summary>
        public MTHotkeyRec MakeHotkeyFromOrder(string uniqueID, string name, Order order, double quoteLast)
        {
            JArray legs = new JArray();
            if (order != null)
            {
                foreach (TradeLeg leg in order.GetLegs())
                {
                    JObject jl = new JObject();
                    jl["Action"] = leg.Action.ToString();
                    jl["OrderType"] = leg.OrderType.ToString();
                    jl["Quantity"] = leg.Quantity.ToString(CultureInfo.InvariantCulture);
                    if (leg.LimitPrice != 0) jl["LimitPrice"] = leg.LimitPrice.ToString(CultureInfo.InvariantCulture);
                    if (leg.StopPrice != 0) jl["StopPrice"] = leg.StopPrice.ToString(CultureInfo.InvariantCulture);
                    jl["TIF"] = leg.TIF.ToString();
                    if (!string.IsNullOrWhiteSpace(leg.Routing)) jl["Routing"] = leg.Routing;
                    jl["SpInstructions"] = leg.SpInstructions.ToString();
                    legs.Add(jl);
                }
            }
            JObject jOrder = new JObject();
            jOrder["Account"] = "Default";
            jOrder["Symbol"] = "Default";
            jOrder["Send"] = "false";
            jOrder["Drop"] = "true";
            if (order != null && order.ConditionalType != OrderConditionalType.None) jOrder["ConditionalType"] = order.ConditionalType.ToString();
            jOrder["Legs"] = legs;
            JObject json = new JObject();
            json["Command"] = new JObject() { ["Order"] = jOrder };

            string desc = name;
            if (string.IsNullOrWhiteSpace(desc) && order != null)
                desc = (order as TradeCommand).GetDescription();
            MTHotkeyRec rec = new MTHotkeyRec(uniqueID, desc, json);
            rec.IsSavedOrder = true;
            rec.ActiveWinType = MTHotkeyWinType.All;
            return rec;
        }

        /// <summary>Records written by older versions: a missing global variables record is made, empty JSON gets a Command list.</summary>
        public void ConvertIncompatibilities()
        {
            lock (Lock)
            {
                foreach (MTHotkeyRec rec in Items)
                {
                    if (rec.JSON == null) rec.JSON = new JObject();
                    if (rec.UniqueID != MTHotkeyRec.GLOBALVARS_ID && rec.JSON["Command"] == null) rec.JSON["Command"] = new JArray();
                }
            }
            var unused = GlobalVars;
        }

        /// <summary>The developer's starting set: a buy and a sell hotkey at the ticket quantity.</summary>
        public void Init()
        {
            AddItem(MakeKey("Buy DefaultQty at Ask", "Ctrl+B", "Buy", "Ask"), true);
            AddItem(MakeKey("Sell DefaultQty at Bid", "Ctrl+S", "Sell", "Bid"), true);
        }

        private static MTHotkeyRec MakeKey(string name, string key, string action, string price)
        {
            JObject json = JSONUtil.JObjectParse("{\"Command\":[{\"Hotkey\":{\"Enabled\":\"true\",\"Hotkey\":\"" + key + "\"}},"
                + "{\"Order\":{\"Account\":\"Default\",\"Symbol\":\"Default\",\"Send\":\"false\",\"Drop\":\"true\",\"Legs\":[{\"Action\":\"" + action
                + "\",\"OrderType\":\"Limit\",\"Quantity\":\"DefaultQty\",\"LimitPrice\":\"" + price + "\",\"TIF\":\"Day\"}]}}]}");
            MTHotkeyRec rec = new MTHotkeyRec(null, name, json);
            rec.ActiveWinType = MTHotkeyWinType.All;
            return rec;
        }
    }
}

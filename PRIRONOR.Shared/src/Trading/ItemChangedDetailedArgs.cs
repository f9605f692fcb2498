/*
 * Event arguments for a change to an account item, keeping one private id that is exposed under
 * two names, PosItemID and OrderID. GetItemChangedID joins type, account key, id and symbol with
 * '|', and GetItemChangedArgs splits such a string back into a new instance. ToString writes the
 * same format, so its output is the form GetItemChangedArgs expects.
 */
using System;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
    //ItemChangedDetailedArgs
    public class ItemChangedDetailedArgs : EventArgs
    {
        private string ItemID = null;

        public ItemChangedDetailedArgs(ItemChangedType _itemType,
                                            string _accountKey, string _itemID, string _symbol)
        {
            this.ItemType = _itemType;
            this.AccountKey = _accountKey;
            this.ItemID = _itemID;
            this.Symbol = _symbol;
        }

        /// <summary>
        /// Builds a new instance on every read, with type None and all strings null.
        /// </summary>
        public static ItemChangedDetailedArgs Empty { get { return new ItemChangedDetailedArgs(ItemChangedType.None, null, null, null); } }

        public ItemChangedType ItemType { get; private set; }
        public string AccountKey { get; private set; }
        public string PosItemID { get { return ItemID; } }
        public string OrderID { get { return ItemID; } }
        public string Symbol { get; private set; }

        public bool IsMultiItem
        {
            get
            {
                // True only for these three exact, case-sensitive id values; any other id,
                // including null, gives false.
                switch (ItemID)
                {
                    case "CLEAR":
                    case "SETITEMS":
                    case "UPDATEITEMS":
                        return true;

                    default:
                        return false;
                }
            }
        }

        internal static string GetItemChangedID(ItemChangedType _itemType, string _accountKey, string _itemID, string _symbol)
        {
            return (string.Format("{0}|{1}|{2}|{3}", new object[] {_itemType, _accountKey, _itemID, _symbol }));
        }
        /// <summary>
        /// Expects at least four '|'-separated fields, so fewer makes s[3] throw, and a field that
        /// itself holds '|' shifts the ones after it. Null fields written by GetItemChangedID come
        /// back as empty strings: "None|A1||X" gives key "A1", id "" and symbol "X", with None
        /// passed as the type's default.
        /// </summary>
        internal static ItemChangedDetailedArgs GetItemChangedArgs(string ItemChangedID)
        {
            string[] s = ItemChangedID.Split(new char[] {'|'});
            var ic = new ItemChangedDetailedArgs(EnumUtil.GetStringEnum<ItemChangedType>(s[0], ItemChangedType.None, true), s[1], s[2], s[3]);
            return ic;
        }

        public override string ToString()
        {
            return GetItemChangedID(this.ItemType, this.AccountKey, this.ItemID, this.Symbol);
        }
    }
}

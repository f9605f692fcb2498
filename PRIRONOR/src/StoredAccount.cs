/*
 * Keeps the account list remembered for one connection, keyed by NodeID. ConnectionID reads and
 * writes NodeID and is left out of XML and JSON.
 */
using PRIRONOR.Config;
using PRIRONOR.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIRONOR
{
    [Serializable]
    public class StoredAccount : MTConfigRecBase
    {
        public StoredAccount() : base()
        {
            UpdateLastUsed();
        }

        public List<KeyVal> Accounts = new List<KeyVal>();

        [XmlIgnore]
        [JsonIgnore]
        public string ConnectionID
        {
            get
            {
                return NodeID;
            }
            set
            {
                NodeID = value;
            }
        }

        /// <summary>
        /// Both overloads clear the list first, and a null input leaves it empty without calling
        /// UpdateLastUsed. Each pair is copied into a new KeyVal.
        /// </summary>
        public void SetAccounts(List<KeyVal> newAccounts)
        {
            Accounts.Clear();
            if (newAccounts == null) return;
            foreach (KeyVal item in newAccounts)
                Accounts.Add(new KeyVal(item.K, item.V));
            UpdateLastUsed();
        }

        /// <summary>
        /// Splits on commas, dropping empty entries, and uses each name as both key and value, so
        /// "A1,,B2" gives two entries.
        /// </summary>
        public void SetAccounts(string newAccounts)
        {
            Accounts.Clear();
            if (newAccounts == null) return;
            string[] accs = newAccounts.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in accs)
                Accounts.Add(new KeyVal(item, item));
            UpdateLastUsed();
        }
    }
}

using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.IO;
using System.Windows.Forms;

namespace PRIRONOR
{
    public class RecentFileItem : PRIRONOR.Config.MTConfigRecBase
    {
        private string _nodeID = null;

        public RecentFileItem() : base()
        {
            // Every new item is stamped as used at construction, including ones created by
            // deserialization through this constructor.
            UpdateLastUsed();
        }

        public RecentFileItem(string filePath) : this()
        {
            FilePath = filePath;
        }

        public override string NodeID
        {
            get {
                // The ID is created on first read when blank or whitespace, so deserialized items
                // without one still get a stable ID. A value set to whitespace is replaced on the
                // next read.
                if (string.IsNullOrWhiteSpace(_nodeID))
                {
                    _nodeID = PRIRONOR.Shared.MTUtil.GenerateShortID().Trim().ToUpperInvariant();
                }
                return _nodeID;
            }
            set { _nodeID = value; }
        }

        public string FilePath { get; set; }

        public bool Pinned { get; set; }


        /// <summary>
        /// Name is derived from FilePath on each read and is not serialized, so it always follows
        /// the current path.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string Name { get {

                if (string.IsNullOrWhiteSpace(FilePath)) return "";
                else return Path.GetFileNameWithoutExtension(FilePath);
            } }

        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool Exists { get {

                // Exists checks the disk on every read and is not stored, so a file deleted after
                // saving shows as missing next time.
                if (string.IsNullOrWhiteSpace(FilePath)) return false;
                else return File.Exists(FilePath);
            } }

    }

    /// <summary>Class to hold data related to processing a quote update</summary>
    public class RowUpdateQueueItem
    {
        /// <summary>Constructor for a new RowUpdateQueueItem</summary>
        /// <param name="itemID">string - the unique ID for this item, so it won't be repeated</param>
        /// <param name="qrm">QuoteRowManager - the QRM that caused us to need an update</param>
        /// <param name="args">SymbolDataEventArgs - The event args from the FQ handshake that resulted in an update</param>
        public RowUpdateQueueItem(string itemID, QuoteRowManager qrm = null, StoredData.SymbolDataEventArgs args = null)
        {
            ItemID = itemID;
            QRM = qrm;
            Args = args;
        }

        /// <summary>The unique ID for the item, only needed if we want to force uniqueness</summary>
        public string ItemID { get; private set; }
        /// <summary>The QRM that caused the update</summary>
        public QuoteRowManager QRM { get; private set; }
        /// <summary>The Event Args from the FQ handshake that resulted in the update</summary>
        public StoredData.SymbolDataEventArgs Args { get; private set; }
    }
}

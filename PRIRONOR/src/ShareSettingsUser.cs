using System.Diagnostics;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR
{
    /// <summary>
    /// This object represents a share
    /// </summary>
    [Serializable]
    [DebuggerDisplay("ColParams: NodeID={NodeID} Name={Name} Flags={Flags}")]
    public class ShareSettingsUser : SiteSettingsUser
    {
        /// <summary>
        /// Local part of the ID only; the site prefix is added on read.
        /// </summary>
        private string _nodeID = null;
        /// <summary>
        /// Gets or sets the unique ID for this object
        /// </summary>
        public override string NodeID
        {
            get
            {
                // Generated lazily on first read so every share gets a stable ID even if none was
                // ever assigned.
                if (_nodeID == null)
                    _nodeID = MTUtil.GenerateShortID();
                // Exposed as "SiteID:localID", so shares from different sites do not collide.
                return String.Format("{0}:{1}", SiteID, _nodeID);
            }
            set
            {
                if (value == null)
                    return;
                // The setter accepts either form and keeps only the part after the first colon,
                // including when the colon leads (empty site). Null is ignored so the existing
                // ID stays.
                int dex = value.IndexOf(':');
                if (dex >= 0)
                    _nodeID = value.Substring(dex + 1);
                else
                    _nodeID = value;
            }
        }
        /// <summary>
        /// Gets or sets the store password flag.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [share password]; otherwise, <c>false</c>.
        /// </value>
        public override bool SavePassword { get { return true; } set { } }
        /// <summary>
        /// Gets or sets the identifier of the site this share comes from
        /// this is so when we supply manual share links from a different device we can log them into signalR,
        /// send a request and keep a copy of the credentials.
        /// </summary>
        /// <value>
        /// The site identifier.
        /// </value>
        public string SiteID { get; set; }

        /// <summary>
        /// Updates the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        public override void Update(SiteSettingsUser source)
        {
            // SiteID is taken only from trade settings and never from itself, before the base copy
            // runs.
            if (source is TradeSettingsUser && source != this)
            {
                SiteID = (source as TradeSettingsUser).SiteID;
            }
            base.Update(source);
        }
    }
}

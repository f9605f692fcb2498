using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PRIRONOR
{
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("ColParams: NodeID={NodeID} Name={Name} Accounts.Count={Accounts.Count} Flags={Flags}")]
	public class TradeSettingsUser : SiteSettingsUser
	{
        internal bool IsTemp = false;

        private string _nodeID = null;
        /// <summary>
        /// Exposed as "SiteID:id"; the setter keeps only the part after the first colon, so a
        /// prefixed or bare id both round-trip. A local id is generated lazily on first read.
        /// </summary>
        public override string NodeID
		{
			get
			{
				if (_nodeID == null)
					_nodeID = MTUtil.GenerateShortID();
				return string.Format("{0}:{1}", SiteID, _nodeID);
			}
			set
			{
				if (value == null)
					return;
				int x = value.IndexOf(':');
				if (x >= 0)
					_nodeID = value.Substring(x+1);
				else
					_nodeID = value;
			}
		}

        public List<TradeAccount> Accounts = new List<TradeAccount>();

        public override bool SavePassword { get { return true; } set { } }
        public string SiteID { get; set; }
        /// <summary>the login and its accounts are left out of the account lists</summary>
        public bool Hide { get; set; }
        public string QuoteSourceID
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_quoteSourceID))
                {
                    var site = MTSettings.CurrentApp.GetSite(SiteID);
                    return site?.QuoteSourceID ?? SiteID;
                }
                return _quoteSourceID;
            }
            // Storing the SiteID itself clears the override, so the getter falls back to the
            // site's quote source, or to SiteID when the site is unknown.
            set
            {
                if (value == SiteID)
                    _quoteSourceID = null;
                else
                    _quoteSourceID = value;
            }
        }
        string _quoteSourceID = null;

		public override void ClearSensitive()
		{
			base.ClearSensitive();
			Accounts = null;
		}

		/// <summary>
		/// Accounts are deep-copied so source and this never share TradeAccount objects; links are
		/// then pointed back at this before the base copy runs.
		/// </summary>
		public override void CopySensitive(SiteSettingsUser source, bool DoNotNotify = false)
		{
			if ((source as TradeSettingsUser)?.Accounts != null)
			{
				Accounts = new List<TradeAccount>();
				foreach (var acct in (source as TradeSettingsUser).Accounts)
				{
					TradeAccount copy = acct.Copy();
					Accounts.Add(copy);
				}
			}
			UpdateAccountLinks();

			base.CopySensitive(source, DoNotNotify);
		}

		public override void Update(SiteSettingsUser source)
		{
			// Existing accounts are updated in place by AccountID, ones missing from source are
			// dropped, and new ones are appended as the source's own objects, which
			// UpdateAccountLinks then reparents to this.
			if (source is TradeSettingsUser && !ReferenceEquals(this, source))
			{
                if (!ReferenceEquals(this, source))
                {
                    SiteID = (source as TradeSettingsUser).SiteID;
                    QuoteSourceID = (source as TradeSettingsUser).QuoteSourceID;
					//copy the accounts
					var accts = (source as TradeSettingsUser).Accounts;
					// A null source list leaves the current accounts untouched rather than
					// clearing them.
					if (accts != null)
					{
						foreach (var acct in accts)
						{
							TradeAccount copy = Accounts.FirstOrDefault(X => X.AccountID == acct.AccountID);
							copy?.Update(acct, false);
						}
						//06-27-19 also remove the ones that don't exist anymore
						Accounts.RemoveAll(X => !(source as TradeSettingsUser).Accounts.Exists(Y => Y.AccountID == X.AccountID));
						//06-27-19 also copy the new ones from source
						Accounts.AddRange((source as TradeSettingsUser).Accounts.FindAll(newAct => !Accounts.Exists(oldAct => oldAct.AccountID == newAct.AccountID)));
                    }

					UpdateAccountLinks();
				}
			}
			base.Update(source);
		}

		public override SiteSettingsUser Copy()
		{
			SiteSettingsUser copy = base.Copy();
			if (copy is TradeSettingsUser)
			{
				(copy as TradeSettingsUser).UpdateAccountLinks();
			}
			return copy;
		}

		public void UpdateAccountLinks()
		{
			//update link, because xml (de)serializer doesn't handle references
			if (Accounts != null)
			{
				foreach (TradeAccount acct in Accounts)
				{
					acct.Parent = this;
				}
			}
		}

        /// <summary>
        /// Matches either NodeID or AccountID, returning the first hit if both kinds collide.
        /// </summary>
        public TradeAccount GetAccount(string nodeID)
        {
            if (Accounts == null)
                return null;
            return Accounts.FirstOrDefault(X => X.NodeID == nodeID || X.AccountID == nodeID);    //because sometimes when we want to use old logic of accountID, there's no NodeID, only the AccountID. It works the same way tho because we wanted nodeID to be unique... but not if an old structure.
        }

		public bool CurrentSiteSupportsNoAccounts
		{
			get
			{
				//HACK: check for MarketData support
				var site = MTSettings.CurrentApp.GetSite(SiteID);
				if (site == null)
					return false;
				return site.Supports(StreamerSymbolSubType.MarketData);
			}
		}

        /// <summary>
        /// Returns true when anything was added, removed or renamed; an empty or null list never
        /// clears accounts.
        /// </summary>
        public bool UpdateAccounts(List<KeyVal> newAccounts, bool DoNotNotify = false)
        {
            if (newAccounts == null || newAccounts.Count == 0)
                return false;

			//HACK: to support sites without accounts (no account based security in the first place)
            if (CurrentSiteSupportsNoAccounts && Accounts.Count > 0)
                return false;

            bool changed = false;

            // The first enabled account is captured before removal so its settings can still seed
            // new accounts if it gets removed.
            var def = Accounts.FirstOrDefault(X => X.Enabled);

            changed |= Accounts.RemoveAll(X => !newAccounts.Exists(Y => Y.K == X.AccountID)) > 0;

            def = Accounts.FirstOrDefault(X => X.Enabled) ?? def;

            foreach (var newRec in newAccounts)
            {
                //force it. must match exactly
                //path is always AccountID
                var rec = Accounts.FirstOrDefault(X => X.AccountID == newRec.K);
                // Only the default name is refreshed, so a name the user set survives.
                if (rec != null)
                {
                    //Do not change user configured name
                    changed |= rec.UpdateDefaultName(newRec.V);
                    continue;
                }

                //nothing found, add rec
                changed = true;
                rec = new TradeAccount(true) { AccountID = newRec.K, Name = newRec.V, Parent = this };
                rec.Init();
                //05-01-21 DO use the defaults! otherwise, we need to update the share of is it taking selected accts - 
                if (def != null)
                    rec.Update(def, true);
                Accounts.Add(rec);
            }

            if (changed && !DoNotNotify)
                OnChanged();

            return changed;
        }
	}
}

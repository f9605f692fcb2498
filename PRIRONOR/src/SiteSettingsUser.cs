using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The user's own settings for one data site (MTSettings.Sites, keyed by NodeID = the site
	/// ID): the login the site's streamer uses (user name, password, extra field, or the OAuth
	/// consumer key/secret and access token/secret), whether the password is kept, and how the
	/// site ranks as a smart source. Kept in the user's config file; the secrets (password, OAuth
	/// secret and tokens) are written encrypted with the account's key (MTConfigRecBase's secure
	/// properties). ShareSettingsUser and TradeSettingsUser build on it.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(TradeSettingsUser))]
	[XmlInclude(typeof(ShareSettingsUser))]
	[DebuggerDisplay("SiteSettingsUser: NodeID={NodeID} Name={Name}")]
	public class SiteSettingsUser : MTConfigRecBase
	{
		public string Name { get; set; }
		/// <summary>keep the password in the settings (otherwise it lives for the session only)</summary>
		public virtual bool SavePassword { get; set; } = true;

		public string Username { get; set; }
		[XmlIgnore, JsonIgnore]
		public string Password { get; set; }
		public string ExtraField { get; set; }
		/// <summary>OAuth consumer key and secret</summary>
		public string CK { get; set; }
		[XmlIgnore, JsonIgnore]
		public string CS { get; set; }
		/// <summary>OAuth access token and secret (or refresh token)</summary>
		[XmlIgnore, JsonIgnore]
		public string AT { get; set; }
		[XmlIgnore, JsonIgnore]
		public string AS { get; set; }

		/// <summary>the secrets as stored: encrypted with the account's key; the password only with SavePassword</summary>
		[XmlElement("Password"), JsonProperty("Password")]
		public string PasswordSecure { get => SavePassword ? securePropertyEncrypt(Password) : null; set => Password = securePropertyDecrypt(value); }
		[XmlElement("CS"), JsonProperty("CS")]
		public string CSSecure { get => securePropertyEncrypt(CS); set => CS = securePropertyDecrypt(value); }
		[XmlElement("AT"), JsonProperty("AT")]
		public string ATSecure { get => securePropertyEncrypt(AT); set => AT = securePropertyDecrypt(value); }
		[XmlElement("AS"), JsonProperty("AS")]
		public string ASSecure { get => securePropertyEncrypt(AS); set => AS = securePropertyDecrypt(value); }

		/// <summary>the site stays in the source lists even when not used lately</summary>
		public bool Pinned { get; set; }
		public SmartSourcePriority SmartPriority { get; set; }
		/// <summary>the site's own extra settings (e.g. CustomIP, CustomPort)</summary>
		public List<KeyVal> SiteParams { get; set; } = new List<KeyVal>();

		/// <summary>raised after the record was changed through Update/CopySensitive/OnChanged</summary>
		[field: NonSerialized]
		public event EventHandler Changed;

		public void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Takes the settings (and the login) of source.
		/// </summary>
		public virtual void Update(SiteSettingsUser source)
		{
			if (source == null || ReferenceEquals(source, this)) return;
			NodeID = source.NodeID;
			Name = source.Name;
			SavePassword = source.SavePassword;
			Pinned = source.Pinned;
			SmartPriority = source.SmartPriority;
			LastUsed = source.LastUsed;
			SiteParams = source.SiteParams == null ? new List<KeyVal>() : source.SiteParams.Select(X => new KeyVal(X.K, X.V)).ToList();
			CopySensitive(source, true);
			OnChanged();
		}

		/// <summary>
		/// Takes only the login of source (user name, password, extra field, OAuth keys and tokens).
		/// </summary>
		public virtual void CopySensitive(SiteSettingsUser source, bool DoNotNotify = false)
		{
			if (source == null || ReferenceEquals(source, this)) return;
			Username = source.Username;
			Password = source.Password;
			ExtraField = source.ExtraField;
			CK = source.CK;
			CS = source.CS;
			AT = source.AT;
			AS = source.AS;
			if (!DoNotNotify) OnChanged();
		}

		/// <summary>Forgets the login.</summary>
		public virtual void ClearSensitive()
		{
			Username = Password = ExtraField = null;
			CK = CS = AT = AS = null;
		}

		/// <summary>a copy of the record (of the same class), login included</summary>
		public virtual SiteSettingsUser Copy()
		{
			SiteSettingsUser copy = (SiteSettingsUser)MemberwiseClone();
			copy.Changed = null;
			copy.SiteParams = SiteParams == null ? new List<KeyVal>() : SiteParams.Select(X => new KeyVal(X.K, X.V)).ToList();
			copy.CopySensitive(this, true);
			return copy;
		}
	}
}

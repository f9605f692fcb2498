using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PRIRONOR.Shared;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// How a site signs its user in; the Streamer picks the login dialog from it.
	/// </summary>
	public enum SiteLoginType
	{
		None = 0,
		/// <summary>user name and password</summary>
		User,
		/// <summary>a code (or user name and code)</summary>
		Code,
		Account,
		UsernamePwd2,
		OAuth,
		OAuth1a,
		OAuth2,
		OAuthRefresh,
		Token,
		TokenHashCheck,
		AT_AND_AS,
		URL_AT_AND_AS,
		PARTNER_ID_DASH_AT_DASH_KEY,
		CLIENTID_AND_SECRET,
		CLIENTID_SECRET_MULTIPOINT,
		Unsupported,
		Unknown,
	}

	/// <summary>
	/// The header of a *.site file (section 0 of the file): what the site is, which data it
	/// serves ("|L1|L2|News|...|") and how it signs in. Section 1 holds the script.
	/// </summary>
	[Serializable]
	public class SiteSettingsGeneric : MTFileInfoHeader
	{
		public SiteLoginType _tradingLoginType = SiteLoginType.None;

		/// <summary>the data the site serves, names of StreamerSymbolSubType between bars: "|L1|L2|News|"</summary>
		public string SupportedSubs { get; set; }
		/// <summary>the kinds of symbol the site serves; Any serves all</summary>
		public SymbolType SupportedSymbolTypes { get; set; } = SymbolType.Any;
		public SiteLoginType LoginType { get; set; } = SiteLoginType.User;
		/// <summary>the login of the trading side; None means the same as LoginType</summary>
		public SiteLoginType TradingLoginType { get => _tradingLoginType == SiteLoginType.None ? LoginType : _tradingLoginType; set => _tradingLoginType = value; }
		/// <summary>the site that serves the quotes of this (trading) site; blank for itself</summary>
		public string QuoteSourceID { get; set; }
		public string RegistrationURL { get; set; }
		/// <summary>the ID as shown to the user</summary>
		public string IDDisplay { get => string.IsNullOrWhiteSpace(_idDisplay) ? ID : _idDisplay; set => _idDisplay = value; }
		private string _idDisplay;

		public SiteLoginType GetLoginType(bool forTrading) => forTrading ? TradingLoginType : LoginType;

		/// <summary>
		/// True when SupportedSubs names the kind under any of its spellings.
		/// </summary>
		public bool Supports(StreamerSymbolSubType sub)
		{
			if (string.IsNullOrWhiteSpace(SupportedSubs)) return false;
			return SubNames(sub).Any(n => SupportedSubs.IndexOf("|" + n + "|", StringComparison.InvariantCultureIgnoreCase) >= 0);
		}

		private static ILookup<StreamerSymbolSubType, string> _subNames;

		/// <summary>every spelling of a kind (the enum's names of that value)</summary>
		private static IEnumerable<string> SubNames(StreamerSymbolSubType sub)
		{
			if (_subNames == null)
				_subNames = Enum.GetNames(typeof(StreamerSymbolSubType)).ToLookup(n => (StreamerSymbolSubType)Enum.Parse(typeof(StreamerSymbolSubType), n));
			return _subNames[sub];
		}

		public bool Supports(SymbolType type)
		{
			return SupportedSymbolTypes == SymbolType.Any || type == SymbolType.Any || (SupportedSymbolTypes & type) != 0;
		}

		/// <summary>
		/// Drops a kind (under all its spellings) from SupportedSubs.
		/// </summary>
		public void RemoveSupportedSubs(StreamerSymbolSubType sub)
		{
			if (string.IsNullOrWhiteSpace(SupportedSubs)) return;
			foreach (string n in SubNames(sub))
			{
				int i;
				while ((i = SupportedSubs.IndexOf("|" + n + "|", StringComparison.InvariantCultureIgnoreCase)) >= 0)
					SupportedSubs = SupportedSubs.Remove(i, n.Length + 1);
			}
		}

		public void RemoveSupportedSymbolTypes(SymbolType type)
		{
			if (SupportedSymbolTypes == SymbolType.Any) SupportedSymbolTypes = SymbolType.ALL_TYPES;
			SupportedSymbolTypes &= ~type;
		}
	}
}

using System;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The Streamer as its script sees it: who it is, where quotes, depth books and option
	/// chains go, its data files, and ScriptNotify for login and connection events.
	/// </summary>
	public interface IStreamer
	{
		string StreamerID { get; }
		long InstanceID { get; }
		bool ForTrading { get; }
		string Username { get; }
		string Password { get; }
		string ExtraField { get; }
		SiteSettingsGeneric SiteConfig { get; }

		/// <summary>tells the Streamer of a login or connection event</summary>
		void ScriptNotify(StreamerNotify eventType);

		SymbolData GetSymbolData(string symbol, bool CreateIfNotFound = true);
		SymbolData GetSymbolDataForL1(string symbol, bool CreateIfNotFound = true, bool IgnoreNotSub = false);
		SymbolData GetSymbolDataForL1Only(string symbol, bool CreateIfNotFound = true);
		L2FullRecord GetL2Record(string systemSymbol, bool SubscribeToNotify = true, bool AddIfNotThere = false);
		bool IsL2Subbed(string systemSymbol);
		bool IsSubscribed(string symbol, StreamerSymbolSubType subType);
		void NotifyL1NoStore(string symbol);
		void AddOptionChain(OptionChain newChain);
		TimeFrame GetTimeframe(string ID);

		object LoadDataFile(string fileCODE, Type dataType);
		void SaveDataFile(string fileCODE, object value);
		/// <summary>the lines of a file of the app data folder; empty when there is none</summary>
		string[] LoadStringFile(string fname);
	}

	/// <summary>
	/// The Streamer's side of a login made in a web page (OAuth): the consumer keys and the
	/// site's own keys.
	/// </summary>
	public interface IWebLoginStreamer
	{
		bool GetOAuthConsmerValues(out string CK, out string CS, string ServerID = null);
		bool GetSiteKeys(out string Key1, out string Key2, string ServerID = null);
		void ClearOAuthConsmerValues();
		string CustomLoginInstructions { get; }
	}
}

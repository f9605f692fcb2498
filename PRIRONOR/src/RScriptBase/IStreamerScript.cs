using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// What every site script is to its Streamer: the login and connection steps the Streamer's
	/// thread drives (StartLogin, SetUpConnection, StreamIn), the subscription changes it hands on
	/// (SymbolsChanged) and the limits and figures it reads. A script class has a parameterless
	/// constructor; the Streamer sets Streamer before the first call.
	/// </summary>
	public interface IStreamerScript
	{
		/// <summary>the Streamer that runs the script</summary>
		IStreamer Streamer { get; set; }

		/// <summary>
		/// Begins the login. The script answers through Streamer.ScriptNotify: LoginOK, or
		/// LoginNeeded (with ErrorMessage set) when the credentials are refused.
		/// </summary>
		void StartLogin(string username, string password, string extraField);
		bool LoggedIn { get; }
		bool Connected { get; }
		/// <summary>opens the data connection; true once it is open</summary>
		bool SetUpConnection();
		/// <summary>reads what the connection has for the subscriptions; called on every pass of the Streamer's loop</summary>
		void StreamIn();
		void SymbolsChanged(List<StreamerSymbol> addList, List<StreamerSymbol> deleteList);

		int NumActiveControlRequests { get; }
		int MaxConcurrentControlRequests { get; }
		int GetMaxConcurrentSymbols(StreamerSymbolSubType subType);
		int GetMaxSymbolsPerRequest(StreamerSymbolSubType subType);
		bool Throttle(StreamerSymbolSubType subType);

		string ErrorMessage { get; }
		bool LoginLockedOut { get; }
		/// <summary>UTC ticks of the last data or request</summary>
		long LastActivityTimeTicks { get; }
		/// <summary>ticks of inactivity after which a new login is needed; 0 for never</summary>
		long InactivityLoginTime { get; }
		TimeFrame StreamerTimeframe { get; }
		int GetBandwidth();
		string GetStreamerStats();
		bool CopyAuth(IStreamerScript targetScript);

		bool DEBUG_InjectStreamRecord(byte[] value);
		void DEBUG_Break();
	}

	/// <summary>a script that serves backfills (intraday, tick and daily history)</summary>
	public interface IBackfillStreamerScript : IStreamerScript
	{
		/// <summary>
		/// Starts the backfill of one symbol from startDate (MinValue = all the site has) and
		/// merges it into the symbol's SymbolData; the task ends when it is merged.
		/// </summary>
		Task DoBackfills(StreamerSymbol symbol, DateTime startDate, CancellationToken cancelToken);
		int NumActiveBackfills { get; }
		int GetMaxConcurrentBackfills();
	}

	/// <summary>a script that streams level I quotes</summary>
	public interface IL1StreamerScript : IStreamerScript
	{
		MTIndexSiteSupportedList IndexSiteSupportedList { get; }
	}

	/// <summary>a script that streams depth books</summary>
	public interface IL2StreamerScript : IStreamerScript
	{
		bool UseSeparateL1SubWithL2 { get; }
		bool AllowDOMCustPriceInc { get; }
	}

	/// <summary>a script that serves news headlines and stories</summary>
	public interface INewsStreamerScript : IStreamerScript
	{
		List<string> GetCustNewsSymbols();
	}

	/// <summary>a script that answers with snapshots instead of a stream</summary>
	public interface ISnapshotStreamerScript : IStreamerScript
	{
		StreamerSymbolSubTypeFlags SupportedSnapTypes { get; }
		void RequestSnapshot(StreamerSymbolSubType subType, List<StreamerSymbol> symbols);
		int GetFixedRefreshInterval(StreamerSymbolSubType subType);
	}

	/// <summary>a script that serves option chains</summary>
	public interface IOptionChainStreamerScript : IStreamerScript
	{
		/// <summary>
		/// Builds the chain of an underlying and hands it to Streamer.AddOptionChain; the
		/// subscribers of "OCHAIN:"+symbol are then notified.
		/// </summary>
		void RequestOptionChain(string symbol);
	}

	/// <summary>a script that signs in with OAuth</summary>
	public interface IOAuthStreamerScript : IStreamerScript
	{
		bool IsOAUTH { get; }
		DevDefined.OAuth.Consumer.OAuthSession OAuthSession { get; }
		void StartLogin(string consumerKey, string consumerSecret, string accessToken, string accessSecret);
		/// <summary>returns a blank string on failure, "FAILEDCONNECT" when the site could not be reached</summary>
		string ExchangeRefreshTokenForAccessToken(DevDefined.OAuth.Consumer.OAuthSession session, string refreshToken);
		void PreOAUTHLoginProcess();
	}

	/// <summary>
	/// A broker script. The Streamer hands it the queued trade commands; the script carries them
	/// out and reports each through MTTradeManager.Current.NotifyCommandCompleted, and keeps the
	/// account's positions, transactions and balances in MTTradeManager's collections.
	/// </summary>
	public interface ITradeStreamerScript : IStreamerScript
	{
		/// <summary>the flags of the script class (its static TradeFlagsREF)</summary>
		TradeScriptFlags TradeFlagsREF { get; }
		/// <summary>the account IDs of the signed-in user</summary>
		List<KeyVal> GetAccounts();
		void TradeAccountStart(string accountID);
		void TradeAccountStop(string accountID);
		void TradeCommand(ITradeCommand command);
		List<MTBalancesDisplayColumn> TradeGetBalanceTemplate(string accountID);
		MTTradeTicketSettings GetTradeTicketSettings(string accountID, SymbolType symbolType);
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.StoredData;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// Values shared between the program and the TORREREN site scripts (the vendor's own data
	/// service): its limits, its file server and access token, and switches set from the command
	/// line. The TORREREN script fills what it knows once it is signed in.
	/// </summary>
	public static class TORREREN_SharedData
	{
		/// <summary>true when the program runs as the vendor's own branded app</summary>
		public static bool IsTorrerenApp { get; set; }
		public static bool IsInitialized { get; private set; }
		public static bool HideQuoteQM { get; set; }
		public static bool FIREHOSE_IMB_UseQuotes { get; set; }
		public static bool LogBackupsAutoUpload { get; set; }
		public static bool DEBUG_GetTradeQualifier { get; set; }
		public static bool AllowConnectionLimitBypass { get; set; }
		public static int? MaxL1Subscriptions { get; set; }
		public static int? MaxL2Subscriptions { get; set; }
		/// <summary>base URL of the file server of the service</summary>
		public static string FILE_Server { get; set; }
		/// <summary>called when a high/low alert of the service triggers</summary>
		public static Action<SymbolData, DateTime, double?, double?> ALERTHILO_Triggered { get; set; }

		private static string _accessToken;
		private static Func<string> _refreshAccessToken;

		/// <summary>
		/// Called by the service's script once signed in: the access token and how to get a new one.
		/// </summary>
		public static void Initialize(string accessToken, Func<string> refreshAccessToken, string fileServer = null)
		{
			_accessToken = accessToken;
			_refreshAccessToken = refreshAccessToken;
			if (fileServer != null) FILE_Server = fileServer;
			IsInitialized = true;
		}

		/// <summary>the access token of the service; with refresh, a new one when it can be had</summary>
		public static string GetAccessToken(bool refresh)
		{
			if (refresh && _refreshAccessToken != null)
			{
				string t = _refreshAccessToken();
				if (!string.IsNullOrWhiteSpace(t)) _accessToken = t;
			}
			return _accessToken;
		}

		/// <summary>every symbol the stored data knows</summary>
		public static List<string> GetAllSymbols()
		{
			return SData.Current?.GetSymbolList(false)?.Select(sd => sd.Symbol).ToList() ?? new List<string>();
		}

		public static void Shutdown()
		{
			_accessToken = null;
			_refreshAccessToken = null;
			IsInitialized = false;
		}
	}
}

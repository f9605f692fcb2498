using System;
using System.ComponentModel;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// The alert, scan and news settings the alert engine, status bar, dashboard, scan list and
	/// news window read.
	/// </summary>
	public static partial class MTSettings
	{
		/// <summary>
		/// Alerts on/off, kept in the user config. Setting it starts or stops the alert manager
		/// and raises AlertsEnabledChanged (the status bar follows it).
		/// </summary>
		public static bool AlertsEnabled
		{
			get { return RUserConfig.AlertsEnabled; }
			set
			{
				if (RUserConfig.AlertsEnabled == value) return;
				RUserConfig.AlertsEnabled = value;
				var alerts = Alerts;
				if (alerts != null) alerts.AlertManager.Enabled = value;
				AlertsEnabledChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(AlertsEnabled)));
			}
		}
		public static event PropertyChangedEventHandler AlertsEnabledChanged;

		/// <summary>
		/// Plan limits on paintbars and scans. No login flag of their own exists: they follow the
		/// indicator restriction of the account, so a restricted plan gets no paintbars and only
		/// the built-in scans.
		/// </summary>
		public static bool AllowPaintbars => AppAccount != null && !ACCOUNT_RestrictIndicators;
		public static bool AllowScans => AppAccount != null && !ACCOUNT_RestrictIndicators;
		public static bool RestrictScansToBuiltIn => AppAccount == null || ACCOUNT_RestrictIndicators;

		/// <summary>
		/// The new high/low scroller window; switched on at start for developers only (App.10).
		/// </summary>
		public static bool ShowHLScrollers { get; set; } = false;

		/// <summary>
		/// "host:port" of the mail server all shared mail is handed to instead of the sending
		/// account's provider (EmailServerSettings); set at start from /SMTPRELAY=host:port.
		/// </summary>
		public static string SMTPRelay { get; set; } = null;

		/// <summary>
		/// Asks each active news source for the news of one symbol; the headlines come back
		/// through the streamer into SNEWS.
		/// </summary>
		public static void RequestSymbolNews(string symbol)
		{
			if (string.IsNullOrWhiteSpace(symbol)) return;

			foreach (var siteID in ActiveNewsSources)
			{
				var streamer = CurrentApp.StreamSys.GetStreamer(siteID, null);
				if (streamer == null) continue;

				streamer.Start();
				streamer.SymbolAdd(new StreamerSymbol(symbol, 1, StreamerSymbolSubType.News, StreamerSymbol.ActionType.Sub));
			}
		}
	}
}

using System;
using PRIRONOR.Config;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Per-alert state kept between sessions (AlertSessionPath/&lt;user&gt;_AlertSessions.xml),
	/// keyed by alert ID (MTAlertManager.GetSessionInfo/SaveSessionInfo).
	/// </summary>
	public class MTAlertSessions : MTConfigBase
	{
		public MTConfigDictionary<string, MTConfigRecBase> Sessions = new MTConfigDictionary<string, MTConfigRecBase>();

		public MTAlertSessions() { }
	}

	/// <summary>
	/// A trailing-stop alert's session: the lowest and highest tick per symbol since the alert was
	/// set, from which the stop price follows (MTAlerts.GetStopPrice).
	/// </summary>
	public class MTAlertSessionTStop : MTConfigRecBase
	{
		public SerializableDictionary<string, TickQuote> LookupLowTick = new SerializableDictionary<string, TickQuote>();
		public SerializableDictionary<string, TickQuote> LookupHighTick = new SerializableDictionary<string, TickQuote>();

		/// <summary>
		/// Starts the session over: the next quote of each symbol becomes its low and high.
		/// </summary>
		public void Init()
		{
			LookupLowTick.Clear();
			LookupHighTick.Clear();
		}
	}
}

using System;

namespace PRIRONOR
{
	/// <summary>
	/// A trailing-stop alert moved its stop price for a symbol (MTAlerts.OnAlertStopChanged).
	/// </summary>
	public class AlertStopChangedEventArgs : EventArgs
	{
		public AlertStopChangedEventArgs(string alertID, string symbol, double stopPrice)
		{
			AlertID = alertID;
			Symbol = symbol;
			StopPrice = stopPrice;
		}

		public string AlertID { get; private set; }
		public string Symbol { get; private set; }
		public double StopPrice { get; private set; }
	}
}

using System;
using System.Diagnostics;
using PRIRONOR.Charting;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Paintbar and scan alerts. Nothing is subscribed: the paintbar calls in through
	/// PaintbarBase.PBAlertTrigger (MTAlertManager.PBAlertTrigger), and the trigger is keyed by
	/// symbol, so a symbol fires once until it is cleared.
	/// </summary>
	internal class MTAlertHandlerPaintbar : MTAlertHandler
	{
		/// <summary>
		/// Hash of the alert XML the handler was built from; a changed definition builds a new
		/// handler.
		/// </summary>
		public int PBDefHash = 0;

		public MTAlertHandlerPaintbar(MTAlertManager newManager, MTAlertBase newAlertDef) : base(newManager, newAlertDef)
		{
		}

		public override void Subscribe()
		{
		}

		public bool AlertTriggered(PaintbarBase paintbar, int alertIndex, string alertMessage)
		{
			if (paintbar == null) return false;

			string symbol = paintbar.Scan?.StrSymbol ?? paintbar.SymbolData?.Symbol;
			string key = string.IsNullOrWhiteSpace(symbol) ? paintbar.PaintbarInstanceID.ToString() : symbol;

			if (!CanTrigger(key)) return false;
			if (!string.IsNullOrWhiteSpace(symbol) && !IsRTH(symbol)) return false;

			string alertName = (alertIndex >= 0 && alertIndex < paintbar.ExposedAlerts.Count) ? paintbar.ExposedAlerts[alertIndex] : (AlertDef as MTAlertPaintbar)?.PBAlertName;

			if (MTLogging.Level(10))
				Debug.WriteLine($"ALERT HANDLER={GetType()}, ID={AlertID}, TRIGGERED PAINTBAR: Alert={AlertDef.Desc}, Paintbar={paintbar.Name}, AlertIndex={alertIndex}, Symbol={symbol}, Message={alertMessage}");

			return AlertManager.AlertTrigged(this, new AlertTriggerPayloadPB
			{
				Key = key,
				AlertType = AlertDef.AlertType,
				Symbol = string.IsNullOrWhiteSpace(symbol) ? null : new MTSymbol(symbol),
				PaintbarInstanceID = paintbar.PaintbarInstanceID,
				PaintbarAlertIndex = alertIndex,
				PaintbarAlertName = alertName,
				PaintbarName = paintbar.Name,
				AlertMessage = alertMessage,
				ChartStoredID = paintbar.ChartStoredID,
				Scan = paintbar.Scan
			});
		}
	}
}

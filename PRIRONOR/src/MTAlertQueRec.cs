/*
 * Groups an alert handler, an update type, symbol data and its event arguments into one record,
 * keyed by the handler's alert ID.
 */
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using System.Media;
using C1.Win.C1List;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using C1.Win.C1Themes;

namespace PRIRONOR
{
    public class MTAlertQueRec
	{
		/// <summary>
		/// AlertHandler must be set before this is read, because the ID is taken from it rather
		/// than stored here.
		/// </summary>
		public long AlertID { get { return AlertHandler.AlertID; } }

		public MTAlertHandler AlertHandler { get; set; }
		public AlertUpdateResponse UpdateType { get; set; }
		public SymbolData SymData { get; set; }
		public SymbolDataEventArgs args { get; set; }
    }
}

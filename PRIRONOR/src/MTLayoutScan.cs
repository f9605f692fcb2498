using System;
using System.ComponentModel;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The scan of a portfolio window as its layout keeps it (MTLayoutPortfolio.ScanInfo): which
	/// scan, how it shows, its chart period and parameters, and whether it was running.
	/// </summary>
	[Serializable]
	public class MTLayoutScan
	{
		public string ScanID;
		public MTScanDisplayType ScanDisplayType;
		[DefaultValue(false)]
		public bool AutoBackfill;
		[DefaultValue(false)]
		public bool AutoRestart;
		[DefaultValue(false)]
		public bool IsHistorical;
		[DefaultValue(false)]
		public bool IsHA;
		public ChartFrequency ScanChartFreq = new ChartFrequency(1);
		public ChartExtendedHoursDisplay ShowExtendedHours;
		[DefaultValue(false)]
		public bool IsStarted;
		public IndParamValueCollection ScanParams;

		/// <summary>
		/// Keeps a copy of the scan's parameters, so later edits in the window do not change the
		/// saved layout.
		/// </summary>
		public void SetScanParams(IndParamValueCollection values)
		{
			ScanParams = values == null ? null : ObjectUtil.DeepClone(values);
		}
	}
}

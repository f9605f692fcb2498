/*
 * Lists the quote values a filter criterion can test, each tied by the System.ComponentModel
 * Description attribute to the text shown for it; only None has an explicit value, so every later
 * member counts up from it.
 */
using System.ComponentModel;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// The quote values a SorterFilter criterion can test. The Description is the name shown for
	/// a criterion (FilterCriterium.DisplayName).
	/// </summary>
	public enum FilterCriteriaType
	{
		[Description("None")] None = 0,
		/// <summary>
		/// Last takes 1 and each following member one more, up to ShortList at 31, so adding or
		/// moving a member in the middle changes the number of every member after it.
		/// </summary>
		[Description("Last")] Last,
		[Description("Day Range")] DayRange,
		[Description("Prev Day Range")] PREVDayRange,
		[Description("Volume")] Volume,
		[Description("Prev Volume")] PREVolume,
		[Description("Avg Volume")] AVGVol,
		[Description("Change Up")] ChangeUp,
		[Description("Change Down")] ChangeDwn,
		[Description("% Change Up")] PctChangeUp,
		[Description("% Change Down")] PctChangeDwn,
		[Description("Spread")] Spread,
		[Description("Gap")] GAP,
		[Description("Volume %")] VolPct,
		[Description("Shares Out")] SharesOut,
		[Description("Change from LULD High")] CHLULDHIGH,
		[Description("Change from LULD Low")] CHLULDLOW,
		[Description("High Count")] HLUpCount,
		[Description("Low Count")] HLDwnCount,
		[Description("Total Buy Imbalance")] TotalBuyImb,
		[Description("Total Sell Imbalance")] TotalSellImb,
		[Description("ARCA Buy Imbalance")] ARCBuyImb,
		[Description("ARCA Sell Imbalance")] ARCSellImb,
		[Description("AMEX Buy Imbalance")] AMXBuyImb,
		[Description("AMEX Sell Imbalance")] AMXSellImb,
		[Description("NASDAQ Buy Imbalance")] NSDBuyImb,
		[Description("NASDAQ Sell Imbalance")] NSDSellImb,
		[Description("NYSE Buy Imbalance")] NYSBuyImb,
		[Description("NYSE Sell Imbalance")] NYSSellImb,
		/// <summary>
		/// The TW pair are members of their own, separate from NYSBuyImb and NYSSellImb, with
		/// values 29 and 30.
		/// </summary>
		[Description("NYSE Buy Imbalance (TW)")] NYSBUYIMBTW,
		[Description("NYSE Sell Imbalance (TW)")] NYSSELLIMBTW,
		[Description("Short List")] ShortList,
	}
}

namespace PRIRONOR
{
	/// <summary>
	/// The colour codes that name a member of the chart colour set (App.GetColorFromCode): 1 to
	/// 13 here, 1000 + n the n-th main chart colour, 2000 + n the n-th separate chart colour.
	/// </summary>
	public enum EChartColorCodes
	{
		Positive = 1,
		Negative = 2,
		VolumeUp = 3,
		VolumeDown = 4,
		Bid = 5,
		Ask = 6,
		Last = 7,
		Text = 8,
		Annotations = 9,
		Back = 10,
		Selected = 11,
		FilledOrderBuy = 12,
		FilledOrderSell = 13
	}
}

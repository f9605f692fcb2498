namespace PRIRONOR.RegWin
{
	/// <summary>
	/// A trade window as the window registry sees it: the account it trades and that account's site.
	/// </summary>
	public interface ITradeWin
	{
		string AccountKey { get; }
		string TradeSiteID { get; }
	}
}

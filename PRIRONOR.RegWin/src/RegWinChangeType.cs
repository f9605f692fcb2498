namespace PRIRONOR.RegWin
{
	/// <summary>What happened to the registered windows, as told by RegWinManager.Changed.</summary>
	public enum RegWinChangeType
	{
		Added,
		Removed,
		Changed
	}
}

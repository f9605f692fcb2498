namespace PRIRONOR.RegWin
{
	/// <summary>
	/// A content window as the window registry sees it (RegWindowRec reads these).
	/// </summary>
	public interface IContentWin
	{
		string LinkedSymbol { get; }
		int InstanceID { get; }
		string StoredID { get; }
	}
}

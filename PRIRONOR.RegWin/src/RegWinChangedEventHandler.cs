/*
 * Defines the handler signature for RegWinManager.Changed, which passes the change type and the
 * affected window record.
 */
namespace PRIRONOR.RegWin
{
	/// <summary>
	/// The record is null when CloseAllWindows reports its batch removal.
	/// </summary>
	public delegate void RegWinChangedEventHandler(object sender, RegWinChangedEventArgs e);
}

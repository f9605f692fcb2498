/*
 * Event handler signature for log rollover notifications, carrying a LogRolloverEventArgs.
 */
namespace PRIRONOR.Util
{
	public delegate void LogRolloverEventHandler(object sender, LogRolloverEventArgs e);
}

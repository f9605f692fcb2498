namespace PRIRONOR.Shared
{
	/// <summary>
	/// The commands of the application's action queue (App.ActionQueueProcess) and window queue
	/// (App.AppWinThreadProcess). The callers name several commands in more than one way; the
	/// other names stand for the command the queues handle.
	/// </summary>
	public enum ActionCommand
	{
		None = 0,
		CommandDelegate,
		CommandDelegatePost,
		OnShutdown,
		OnRestart,
		OnAppLogin,
		CheckTradingStreamers,
		OnShutdownActionQueue,
		Activated,
		Deactivated,
		MinimizeAll,
		RestoreAll,
		ToTopMost,
		ToNormal,

		AppShutdown = OnShutdown,
		Shutdown = OnShutdown,
		ExitApp = OnShutdown,
		RestartApp = OnRestart,
		CheckUpdatesRestart = OnRestart,
		Relogin = OnAppLogin,
		LoginToCloud = OnAppLogin,
		Close = OnShutdownActionQueue,
		CloseActions = OnShutdownActionQueue,
		OnActivated = Activated,
		OnDeactivate = Deactivated,
		OnActivateApp = RestoreAll
	}
}

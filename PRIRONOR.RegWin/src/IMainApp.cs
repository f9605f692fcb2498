namespace PRIRONOR.RegWin
{
	/// <summary>
	/// The application's state as the window registry reads it (App in the main program implements
	/// it and sets RegWinManager.App to itself at startup).
	/// </summary>
	public interface IMainApp
	{
		bool InStartup { get; }
		bool InShutdown { get; }
		bool InLayoutReload { get; }
		bool InMinimizeAll { get; }
		bool IsMinimizedAll { get; }
	}
}

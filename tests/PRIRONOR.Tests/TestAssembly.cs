using Xunit;

// The WinForms tests share Mono's one X11 driver, and the loopback servers of the others want free
// threads: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIRONOR.Tests
{
	/// <summary>
	/// Mono keeps the user's key store of protected data (DPAPI) where the user's application data
	/// was at the process's first use of it, for the rest of the process. A fixture that points the
	/// user's folders at a temp folder it deletes calls Keep first, so that the store stays in the
	/// user's own folder for the whole run, whichever test comes first.
	/// </summary>
	public static class UserKeyStore
	{
		public static void Keep() => typeof(object).Assembly.GetType("Mono.Security.Cryptography.KeyPairPersistence")?.GetProperty("UserPath", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
	}

	/// <summary>
	/// On Mono the program runs all its windows on its one UI thread (App's start calls
	/// UIThreadSyncContext.Share there), and a window it opens in thread is posted to that thread. A
	/// test that opens such windows shares its own thread first (its Pump runs them) and ends that
	/// with its windows, so that no later test posts a window to a thread no one pumps.
	/// </summary>
	public static class SharedUIThread
	{
		public static void Share() => PRIRONOR.Util.UIThreadSyncContext.Share();
		public static void End() => typeof(PRIRONOR.Util.UIThreadSyncContext).GetProperty("Shared").SetValue(null, null);

		/// <summary>
		/// The app's popup notifier (App.NotifyManager) runs on the program's UI thread, started at
		/// its first use. With no thread shared it would start on a UI thread of its own, whose
		/// message loop runs for the rest of the test process beside the tests' own: the fixtures
		/// that stand for the signed-in app put the notifier in place unstarted, and a test of its
		/// popups starts it on its shared thread.
		/// </summary>
		public static void HoldNotifier()
		{
			var field = typeof(PRIRONOR.App).GetField("_notifyManager", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			if (field.GetValue(PRIRONOR.MTSettings.CurrentApp) == null) field.SetValue(PRIRONOR.MTSettings.CurrentApp, new PRIRONOR.TaskbarNotifier.TBNotifyManager());
		}
	}
}

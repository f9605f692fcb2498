/*
 * Serializable record of an update check: files to update, download URLs, an optional executable
 * to restart with parameters, and a shutdown flag. NotifyComplete raises UpdateCompleted to any
 * subscribers.
 */
using System;
using System.Collections.Generic;

namespace PRIRONOR.Util.ServerShared
{
	[Serializable]
	public class CheckUpdatesRec
	{
		public event EventHandler UpdateCompleted;
		private void OnUpdateCompleted(EventArgs e)
		{
			UpdateCompleted?.Invoke(this, e);
		}
		public void NotifyComplete()
		{
			OnUpdateCompleted(EventArgs.Empty);
		}

		public List<FileRec> UpdateList = new List<FileRec>();
		public List<string> DLURLs = new List<string>();

		public string RestartExePath = null;
		public string RestartExeParams = null;

		public bool forShutdown = false;
	}
}

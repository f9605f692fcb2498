/*
 * Setting Params stores the optional update record and starts one CheckUpdates run, whose
 * StatusUpdate events are posted through UIPost to ShowStatus, which sets the status text and
 * refreshes the file list. Apply starts the download, a timer repaints the per-file progress while
 * it runs, and the end of applying offers the restart. Cancel aborts the run, and Dispose stops
 * listening to it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;

namespace PRIRONOR
{
	/// <summary>
	/// The check for updates (hosted in a WinHost by MTSettings.CheckUpdates): asks the update
	/// service what it holds (or shows the update record it was given), lists the files newer
	/// than this version, and OK downloads and applies them (CheckUpdates); then offers the
	/// restart the applied files need.
	/// </summary>
	public class CheckUpdatesWindow : BaseWinEditor
	{
		private readonly Label lblStatus = new Label() { AutoSize = false, Dock = DockStyle.Top, Height = 40 };
		private readonly ListView lvFiles = new ListView() { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };
		/// <summary>
		/// Repaints the file list every 500 ms while downloading; it is started on
		/// DownloadFilesStarted and stopped on DownloadFilesAborted or DownloadFilesFinished.
		/// </summary>
		private readonly Timer ProgressTimer = new Timer() { Interval = 500 };
		/// <summary>
		/// Created once, by StartCheck, and null until Params is set.
		/// </summary>
		private CheckUpdates Updater = null;
		private CheckUpdatesRec UpdateRec = null;

		public CheckUpdatesWindow()
		{
			Initialize();
			lvFiles.Columns.Add("File", 160);
			lvFiles.Columns.Add("Version", 80);
			lvFiles.Columns.Add("Description", 150);
			lvFiles.Columns.Add("Status", 90);
			Controls.Add(lvFiles);
			Controls.Add(lblStatus);
			ProgressTimer.Tick += (s, e) => ShowFiles();
			NeededWidth = 450;
			NeededHeight = 300;
		}

		/// <summary>
		/// [CheckUpdatesRec updateRec(, ...)]: with a record its files are offered at once,
		/// without one the update service is asked.
		/// </summary>
		public override object[] Params
		{
			get { return new object[] { UpdateRec }; }
			set
			{
				base.Params = value;
				// A missing first element, or one that is not a CheckUpdatesRec, gives null, and
				// then the update service is asked.
				UpdateRec = value != null && value.Length > 0 ? value[0] as CheckUpdatesRec : null;
				StartCheck();
			}
		}

		private void StartCheck()
		{
			// A second Params set neither starts another check nor subscribes the handler twice.
			if (Updater != null) return;
			// A record whose list is null or empty is treated like no record at all.
			Updater = UpdateRec?.UpdateList != null && UpdateRec.UpdateList.Count > 0 ? new CheckUpdates(UpdateRec) : new CheckUpdates();
			Updater.StatusUpdate += Updater_StatusUpdate;
			lblStatus.Text = "Checking for updates...";
			Updater.Start();
		}

		private void Updater_StatusUpdate(object sender, CheckUpdates.StatusType type)
		{
			// The handler touches no control itself and only queues ShowStatus through UIPost.
			UIPost((a) => ShowStatus(type), null);
		}

		private void ShowStatus(CheckUpdates.StatusType type)
		{
			// The queued call can run after the window has been disposed, and then it does
			// nothing.
			if (IsDisposed) return;
			switch (type)
			{
				case CheckUpdates.StatusType.GotUpdates:
					// GotUpdates only reports an error, and the file list is first shown on
					// ProcessedUpdates.
					if (!string.IsNullOrWhiteSpace(Updater.ErrorText)) lblStatus.Text = "The update check failed: " + Updater.ErrorText;
					break;
				case CheckUpdates.StatusType.ProcessedUpdates:
					// The count is 0 when either the records or their list is null.
					int count = Updater.UpdateRecords?.UpdateList?.Count ?? 0;
					if (!string.IsNullOrWhiteSpace(Updater.ErrorText)) lblStatus.Text = "The update check failed: " + Updater.ErrorText;
					else if (count == 0) lblStatus.Text = $"{"ChartPattern Trader"} is up to date (version {MTSettings.AppVersion}).";
					else
					{
						lblStatus.Text = $"{count} update(s) available. Press OK to download and apply them.";
						// Marks that there is something for OK to apply; it is cleared again once
						// applying finishes.
						IsDirty = true;
					}
					ShowFiles();
					break;
				case CheckUpdates.StatusType.DownloadFilesStarted:
					lblStatus.Text = "Downloading updates...";
					ProgressTimer.Start();
					break;
				case CheckUpdates.StatusType.DownloadFilesAborted:
					ProgressTimer.Stop();
					lblStatus.Text = "The download was stopped.";
					break;
				case CheckUpdates.StatusType.DownloadFilesFinished:
					ProgressTimer.Stop();
					lblStatus.Text = "Downloaded. Applying updates...";
					ShowFiles();
					break;
				case CheckUpdates.StatusType.ApplyUpdatesAborted:
					lblStatus.Text = "Applying the updates was stopped.";
					break;
				case CheckUpdates.StatusType.ApplyUpdatesFinished:
					ShowFiles();
					lblStatus.Text = Updater.UpdateFailed ? "Some updates could not be applied." : "The updates are applied.";
					IsDirty = false;
					// The restart is offered after every finished apply, even when some updates
					// failed.
					CheckUpdates.PromptRestart(FindForm());
					break;
			}
		}

		private void ShowFiles()
		{
			var list = Updater?.UpdateRecords?.UpdateList;
			lvFiles.BeginUpdate();
			lvFiles.Items.Clear();
			if (list != null)
			{
				foreach (var rec in list)
				{
					// The name falls back from the client file name to the server file name, then
					// to an empty string.
					var item = new ListViewItem(rec.CFileName ?? rec.SFileName ?? "");
					item.SubItems.Add(rec.Ver?.ToString() ?? "");
					item.SubItems.Add(rec.CFileDesc ?? "");
					// A percentage shows only strictly between 0 and 100: 45 shows "45%", while 0
					// or 100 falls back to DownloadStatus, then UpdateCmd, then an empty string.
					item.SubItems.Add(rec.ProgressPercentage > 0 && rec.ProgressPercentage < 100 ? rec.ProgressPercentage + "%" : (rec.DownloadStatus ?? rec.UpdateCmd ?? ""));
					lvFiles.Items.Add(item);
				}
			}
			lvFiles.EndUpdate();
		}

		/// <summary>
		/// OK: downloads the offered files; the download applies them when done.
		/// </summary>
		public override bool Apply()
		{
			// With nothing offered, OK simply returns true.
			if (Updater?.UpdateRecords?.UpdateList == null || Updater.UpdateRecords.UpdateList.Count == 0) return true;
			// Returns without waiting; the download's progress and its end arrive later as status
			// events.
			Updater.DownloadFiles();
			return true;
		}

		public override bool Cancel()
		{
			// Updater is null when no check was ever started.
			Updater?.Abort();
			return base.Cancel();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ProgressTimer.Dispose();
				// Unsubscribing stops later status events from reaching this window.
				if (Updater != null) Updater.StatusUpdate -= Updater_StatusUpdate;
			}
			base.Dispose(disposing);
		}
	}
}

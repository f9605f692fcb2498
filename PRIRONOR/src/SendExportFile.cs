/*
 * Collects a problem description and uploads the log files, the errors and, if the box is ticked,
 * the user's settings to support, with progress shown in the status label. The Send click builds
 * the ExportContent flags and starts MTSendLogFile.SendAsyncHTTP with a new
 * CancellationTokenSource. The task's continuation posts back to the UI thread to re-enable Send
 * and report the outcome. StatusLabelUpdate adapts the window to IStatusUpdate, so the upload's
 * progress calls reach lblStatus through UIPost. Closing the window cancels a running upload
 * through the shared Cancel field.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Send log: the user describes the problem, and the log files (and, if chosen, the
	/// settings) are zipped and uploaded to support (MTSendLogFile.SendAsyncHTTP). Opened with a
	/// KeyVal "ERROR" it is about the errors shown in the status bar.
	/// </summary>
	public class SendExportFile : MTManagedWindow
	{
		private readonly TextBox txtComment = new TextBox() { Multiline = true, ScrollBars = ScrollBars.Vertical };
		private readonly CheckBox cbSettings = new CheckBox() { Text = "Include my settings (helps support reproduce the problem)" };
		private readonly Label lblStatus = new Label() { AutoSize = false };
		private readonly Button btSend = new Button() { Text = "Send" };
		private readonly Button btClose = new Button() { Text = "Close" };
		/// <summary>
		/// Stays null until the first Send click, which is why OnFormClosed uses the
		/// null-conditional call.
		/// </summary>
		private CancellationTokenSource Cancel = null;

		public SendExportFile()
		{
			Text = "Send Log to Support";
			ClientSize = new Size(460, 300);
			StartPosition = FormStartPosition.CenterScreen;
			var lbl = new Label() { Text = "Describe the problem:" };
			lbl.SetBounds(10, 10, 440, 18);
			txtComment.SetBounds(10, 30, 440, 160);
			cbSettings.SetBounds(10, 196, 440, 22);
			lblStatus.SetBounds(10, 222, 440, 36);
			btSend.SetBounds(290, 264, 75, 26);
			btClose.SetBounds(375, 264, 75, 26);
			btSend.Click += BtSend_Click;
			btClose.Click += (s, e) => Close();
			Controls.AddRange(new Control[] { lbl, txtComment, cbSettings, lblStatus, btSend, btClose });
			CancelButton = btClose;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Only the ERROR key pre-fills the description; any other passed object leaves the
			// text box empty.
			if (PassedParamObj is KeyVal kv && kv.K == "ERROR") txtComment.Text = "About the errors shown:\r\n";
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Stops a running upload when the window goes away; the continuation checks IsDisposed
			// before it touches any control.
			Cancel?.Cancel();
			base.OnFormClosed(e);
		}

		private void BtSend_Click(object sender, EventArgs e)
		{
			// Send stays disabled until the continuation re-enables it, so a second click cannot
			// start a parallel upload.
			btSend.Enabled = false;
			lblStatus.Text = "Sending...";
			// A new source is made for each send, and Cancel always refers to the latest upload.
			Cancel = new CancellationTokenSource();
			// Log files and errors are always sent; the ticked box adds four more flags, so one
			// send carries six in all.
			ExportContent content = ExportContent.LogFiles | ExportContent.Errors;
			if (cbSettings.Checked) content |= ExportContent.Settings | ExportContent.Portfolios | ExportContent.LayoutConfig | ExportContent.Alerts;
			var progress = new StatusLabelUpdate(this);
			// The continuation runs off the UI thread, so it marshals through UIPost; a faulted
			// task and a cancelled task both report failure.
			MTSendLogFile.SendAsyncHTTP(this, progress, 0, txtComment.Text, "USER", content, Cancel.Token).ContinueWith(t =>
			{
				UIPost((a) =>
				{
					if (IsDisposed) return;
					btSend.Enabled = true;
					lblStatus.Text = t.IsFaulted || t.IsCanceled ? "Sending failed." : "Sent. Thank you.";
				}, null);
			});
		}

		/// <summary>
		/// Shows the sending's progress in the window's status line.
		/// </summary>
		private class StatusLabelUpdate : IStatusUpdate
		{
			private readonly SendExportFile Win;
			public StatusLabelUpdate(SendExportFile win) { Win = win; }
			public int Progress { get; private set; }
			public string UpdateText { get; private set; }
			public void BeginDisplay() { }
			public void EndDisplay() { }
			public void HideDisplay() { }
			public void ShowDisplay() { }
			public bool UIPost(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None) => Win.UIPost(code, state, errorAction);
			public bool UISend(SendOrPostCallback code, object state = null, MTErrorObj.Actions errorAction = MTErrorObj.Actions.None) => Win.UISend(code, state, errorAction);
			public void Update(string UpdateText = null, int? ProgressPercent = null, bool IsError = false)
			{
				// A null argument keeps the previous value, so a percent-only call still shows the
				// last text.
				if (UpdateText != null) this.UpdateText = UpdateText;
				if (ProgressPercent != null) Progress = ProgressPercent.Value;
				// Each update posts to the UI thread and joins the last known text with the
				// percent; a zero percent shows only the text, e.g. ("Uploading", 40) shows
				// "Uploading 40%".
				Win.UIPost((a) => { if (!Win.IsDisposed) Win.lblStatus.Text = $"{this.UpdateText} {(Progress > 0 ? Progress + "%" : "")}"; }, null);
			}
		}
	}
}

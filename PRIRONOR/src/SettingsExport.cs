/*
 * Lets the user pick which setting groups go into a .CPTExport file, whether the file is tied to
 * their account, and an optional password, then runs MTSettings.Export on a worker thread. Choices
 * maps each list row to an ExportContent flag by position, so the checked row indices OR together
 * into the content mask. While open, the window registers itself as
 * MTSettings.CurrentSettingsExport, and it clears that registration on close. Closing also cancels
 * an export in progress. Zip progress events are posted to the UI thread to drive the progress
 * bar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Export of the user's settings to a .CPTExport file (MTSettings.Export): what to include,
	/// whether the file opens only for this account, an optional password.
	/// </summary>
	public class SettingsExport : MTManagedWindow
	{
		/// <summary>
		/// The order of this array is the order of the list rows, and BtExport_Click indexes it by
		/// row number, so rows and entries must stay in step.
		/// </summary>
		internal static readonly KeyValuePair<string, ExportContent>[] Choices =
		{
			new KeyValuePair<string, ExportContent>("Settings", ExportContent.Settings),
			new KeyValuePair<string, ExportContent>("Portfolios", ExportContent.Portfolios),
			new KeyValuePair<string, ExportContent>("Window layout settings", ExportContent.LayoutConfig),
			new KeyValuePair<string, ExportContent>("Chart colour sets", ExportContent.ChartColorSets),
			new KeyValuePair<string, ExportContent>("Time frames and holidays", ExportContent.Timeframes_Holidays),
			new KeyValuePair<string, ExportContent>("Alerts", ExportContent.Alerts),
			new KeyValuePair<string, ExportContent>("Keyboard shortcuts", ExportContent.Shortcuts),
			new KeyValuePair<string, ExportContent>("Hotkeys and saved orders", ExportContent.Hotkeys),
			new KeyValuePair<string, ExportContent>("Paintbars", ExportContent.Paintbars),
			new KeyValuePair<string, ExportContent>("Layout files", ExportContent.ChartLayouts),
			new KeyValuePair<string, ExportContent>("Chart templates", ExportContent.ChartTemplates),
		};

		private readonly CheckedListBox lstContent = new CheckedListBox() { CheckOnClick = true };
		private readonly CheckBox cbAccount = new CheckBox() { Text = "Only for my account (encrypted with my account)", Checked = true };
		private readonly TextBox txtPassword = new TextBox() { UseSystemPasswordChar = true };
		private readonly TextBox txtFile = new TextBox();
		private readonly Button btBrowse = new Button() { Text = "..." };
		private readonly Button btExport = new Button() { Text = "Export" };
		private readonly Button btClose = new Button() { Text = "Close" };
		private readonly ProgressBar progress = new ProgressBar();
		private readonly Label lblStatus = new Label() { AutoSize = false };
		private CancellationTokenSource Cancel = null;

		public SettingsExport()
		{
			Text = "Export Settings";
			ClientSize = new Size(460, 420);
			StartPosition = FormStartPosition.CenterScreen;
			// Every group starts checked except paintbars, chart layouts and chart templates,
			// which the user has to tick.
			foreach (var c in Choices) lstContent.Items.Add(c.Key, c.Value != ExportContent.Paintbars && c.Value != ExportContent.ChartLayouts && c.Value != ExportContent.ChartTemplates);
			lstContent.SetBounds(10, 10, 440, 200);
			cbAccount.SetBounds(10, 216, 440, 22);
			var lblPw = new Label() { Text = "Password (optional):" }; lblPw.SetBounds(10, 246, 130, 20);
			txtPassword.SetBounds(146, 244, 200, 22);
			var lblFile = new Label() { Text = "File:" }; lblFile.SetBounds(10, 276, 130, 20);
			txtFile.SetBounds(146, 274, 266, 22);
			btBrowse.SetBounds(418, 273, 32, 24);
			// The default file goes in the user save folder and is named with today's date as
			// year, month and day.
			txtFile.Text = Path.Combine(MTSettings.UserSavePath, $"Settings_{DateTime.Now:yyyyMMdd}.CPTExport");
			progress.SetBounds(10, 310, 440, 18);
			lblStatus.SetBounds(10, 334, 440, 40);
			btExport.SetBounds(290, 384, 75, 26);
			btClose.SetBounds(375, 384, 75, 26);
			btBrowse.Click += BtBrowse_Click;
			btExport.Click += BtExport_Click;
			btClose.Click += (s, e) => Close();
			Controls.AddRange(new Control[] { lstContent, cbAccount, lblPw, txtPassword, lblFile, txtFile, btBrowse, progress, lblStatus, btExport, btClose });
			CancelButton = btClose;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			MTSettings.CurrentSettingsExport = this;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Cancel?.Cancel();
			// The registration is cleared only while it still points at this window, so a newer
			// export window is not unregistered.
			if (MTSettings.CurrentSettingsExport == this) MTSettings.CurrentSettingsExport = null;
			base.OnFormClosed(e);
		}

		private void BtBrowse_Click(object sender, EventArgs e)
		{
			// The dialog opens on the folder and file name already in the text box.
			using (var dlg = new SaveFileDialog() { Filter = "Settings export (*.CPTExport)|*.CPTExport", DefaultExt = "CPTExport", FileName = Path.GetFileName(txtFile.Text), InitialDirectory = Path.GetDirectoryName(txtFile.Text) })
			{
				if (dlg.ShowDialog(this) == DialogResult.OK) txtFile.Text = dlg.FileName;
			}
		}

		private async void BtExport_Click(object sender, EventArgs e)
		{
			ExportContent content = ExportContent.None;
			// CheckedIndices are row numbers matched to Choices by position, e.g. rows 0 and 5
			// give Settings | Alerts.
			foreach (int i in lstContent.CheckedIndices) content |= Choices[i].Value;
			string file = txtFile.Text.Trim();
			if (content == ExportContent.None) { lblStatus.Text = "Choose what to export."; return; }
			if (string.IsNullOrWhiteSpace(file)) { lblStatus.Text = "Choose the file to export to."; return; }
			// The extension is appended only when it is missing; the comparison ignores case, so
			// "x.cptexport" is kept as it is.
			if (!file.EndsWith(".CPTExport", StringComparison.InvariantCultureIgnoreCase)) file += ".CPTExport";

			// Control values are read here on the UI thread, before the worker starts, so the
			// Task.Run body touches no controls.
			string password = txtPassword.Text;
			bool account = cbAccount.Checked;
			btExport.Enabled = false;
			lblStatus.Text = "Exporting...";
			Cancel = new CancellationTokenSource();
			var token = Cancel.Token;
			// Progress arrives off the UI thread; a zero file length is skipped, which avoids
			// dividing by zero, and the percent is capped at 100, e.g. 512 of 2048 bytes gives 25.
			C1.C1Zip.ZipProgressEventHandler onProgress = (s, pe) => UIPost((a) =>
			{
				if (!IsDisposed && pe.FileLengthLong > 0) progress.Value = (int)Math.Min(100, pe.PositionLong * 100 / pe.FileLengthLong);
			}, null);

			bool ok = false;
			try
			{
				// An empty password is passed as null, and ACTION_SAVEFIRST is added to the chosen
				// content on every export.
				ok = await Task.Run(() => MTSettings.Export(file, string.IsNullOrEmpty(password) ? null : password, account, content | ExportContent.ACTION_SAVEFIRST, token, onProgress));
			}
			catch (OperationCanceledException) { }
			// The window may have closed during the await, and then its controls are not touched.
			if (IsDisposed) return;
			btExport.Enabled = true;
			progress.Value = ok ? 100 : 0;
			lblStatus.Text = ok ? $"Exported to {file}" : "The export did not finish (see the errors).";
		}
	}
}

/*
 * Reads the entry list of an export file, shows the importable entries as a checked list, and
 * imports the checked ones with MTSettings.Import on a worker thread. ReadEntries runs on Browse,
 * on Read, and on load when MTSettings.ImportInitialFile names a file. An ExportContent passed to
 * the window can narrow the list to paintbar entries. When user settings are among the chosen
 * entries, the import saves first, then stops the app's later saves and offers to close the
 * program. The window is registered as MTSettings.CurrentSettingsImport while it is open.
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
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Import of a .CPTExport file (MTSettings.Import): the file's entries are listed, the
	/// checked ones are imported; imported settings take effect after a restart.
	/// </summary>
	public class SettingsImport : MTManagedWindow
	{
		private readonly TextBox txtFile = new TextBox();
		private readonly Button btBrowse = new Button() { Text = "..." };
		private readonly TextBox txtPassword = new TextBox() { UseSystemPasswordChar = true };
		private readonly Button btRead = new Button() { Text = "Read" };
		private readonly CheckedListBox lstEntries = new CheckedListBox() { CheckOnClick = true };
		private readonly Button btImport = new Button() { Text = "Import" };
		private readonly Button btClose = new Button() { Text = "Close" };
		private readonly Label lblStatus = new Label() { AutoSize = false };
		/// <summary>Only these entries are offered (the paintbars of a paintbar export); None offers all.</summary>
		private ExportContent Only = ExportContent.None;

		public SettingsImport()
		{
			Text = "Import Settings";
			ClientSize = new Size(460, 420);
			StartPosition = FormStartPosition.CenterScreen;
			var lblFile = new Label() { Text = "File:" }; lblFile.SetBounds(10, 12, 70, 20);
			txtFile.SetBounds(86, 10, 326, 22);
			btBrowse.SetBounds(418, 9, 32, 24);
			var lblPw = new Label() { Text = "Password:" }; lblPw.SetBounds(10, 42, 70, 20);
			txtPassword.SetBounds(86, 40, 200, 22);
			btRead.SetBounds(292, 39, 70, 24);
			lstEntries.SetBounds(10, 72, 440, 250);
			lblStatus.SetBounds(10, 328, 440, 48);
			btImport.SetBounds(290, 384, 75, 26);
			btClose.SetBounds(375, 384, 75, 26);
			btBrowse.Click += BtBrowse_Click;
			btRead.Click += (s, e) => ReadEntries();
			btImport.Click += BtImport_Click;
			btClose.Click += (s, e) => Close();
			Controls.AddRange(new Control[] { lblFile, txtFile, btBrowse, lblPw, txtPassword, btRead, lstEntries, lblStatus, btImport, btClose });
			CancelButton = btClose;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			MTSettings.CurrentSettingsImport = this;
			// Only is set before the ReadEntries call below, so an initial file is filtered the
			// same way as a browsed one.
			if (PassedParamObj is ExportContent only) Only = only;
			string file = MTSettings.ImportInitialFile;
			if (!string.IsNullOrWhiteSpace(file))
			{
				txtFile.Text = file;
				ReadEntries();
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (MTSettings.CurrentSettingsImport == this) MTSettings.CurrentSettingsImport = null;
			base.OnFormClosed(e);
		}

		private void BtBrowse_Click(object sender, EventArgs e)
		{
			using (var dlg = new OpenFileDialog() { Filter = "Settings export (*.CPTExport;*.PBExport)|*.CPTExport;*.PBExport|All files (*.*)|*.*", InitialDirectory = MTSettings.UserSavePath })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				txtFile.Text = dlg.FileName;
				ReadEntries();
			}
		}

		private void ReadEntries()
		{
			// The list is cleared first, so a missing or unreadable file leaves it empty and
			// Import then finds nothing checked.
			lstEntries.Items.Clear();
			string file = txtFile.Text.Trim();
			if (!File.Exists(file)) { lblStatus.Text = "The file does not exist."; return; }
			// The password text is passed exactly as typed, even when it is empty; Import, by
			// contrast, gets null for an empty one.
			var entries = MTSettings.ImportFileEntries(file, txtPassword.Text);
			// Null signals failure and is told apart from an empty entry list, which reaches the
			// count message below.
			if (entries == null) { lblStatus.Text = "The file could not be read (wrong password or not an export file)."; return; }
			foreach (var entry in entries)
			{
				// With Only set to Paintbars, every entry outside the Paintbars/ folder is hidden;
				// any other value of Only offers all entries.
				if (Only == ExportContent.Paintbars && !entry.StartsWith("Paintbars/", StringComparison.InvariantCultureIgnoreCase)) continue;
				// Support files (logs, errors) are for support, not for importing.
				if (entry.StartsWith("Support/", StringComparison.InvariantCultureIgnoreCase) || entry.StartsWith("Data/", StringComparison.InvariantCultureIgnoreCase)) continue;
				// Each listed entry starts checked.
				lstEntries.Items.Add(entry, true);
			}
			lblStatus.Text = lstEntries.Items.Count == 0 ? "The file holds nothing to import." : $"{lstEntries.Items.Count} item(s) to import.";
		}

		private async void BtImport_Click(object sender, EventArgs e)
		{
			// The checked names are copied into a list on the UI thread before the worker starts.
			var chosen = lstEntries.CheckedItems.Cast<string>().ToList();
			if (chosen.Count == 0) { lblStatus.Text = "Check what to import."; return; }
			string file = txtFile.Text.Trim();
			string password = txtPassword.Text;
			btImport.Enabled = false;
			lblStatus.Text = "Importing...";
			// Entries under UserSettings/, matched without regard to case, decide whether the
			// save-first step and the save-stopping step run.
			bool ok = false, userSettings = chosen.Any(X => X.StartsWith("UserSettings/", StringComparison.InvariantCultureIgnoreCase));
			try
			{
				ok = await Task.Run(() =>
				{
					// What memory holds (the kept sign-in, the trade and alert logs) is saved first: once the user's settings
					// are imported nothing saves again before the restart, as the timed save, the shutdown's backup and the
					// exit's save would write the open windows over the imported layout.
					if (userSettings) MTSettings.Save(true);
					bool done = MTSettings.Import(file, string.IsNullOrEmpty(password) ? null : password, chosen, null, false, CancellationToken.None);
					// This is how the later saves are held off: the timed action is pushed to the
					// largest possible time, and both end-of-run saves are flagged complete. It
					// runs even when Import returned false.
					if (userSettings) { var app = MTSettings.CurrentApp; app.ActionQueueNextTimedAction = long.MaxValue; app.ExitSaveComplete = app.shutdownBackupComplete = true; }
					return done;
				});
			}
			catch (Exception ex)
			{
				// Any exception from the save or the import is shown to the user, and ok stays
				// false.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, null, null, ex, "Import");
			}
			// The window may have closed during the import, and then its controls are not touched.
			if (IsDisposed) return;
			btImport.Enabled = true;
			lblStatus.Text = ok ? "Imported. Restart the program to use the imported settings." : "Some items were not imported (see the errors).";
			if (ok && userSettings
				&& MessageBox.Show(this, "The imported settings are used after a restart. Close the program now?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// The program shuts down only when the import succeeded, user settings were
				// included and the user answered Yes.
				MTSettings.CurrentApp.AppShutdown("SettingsImport", true, true);
			}
		}
	}
}

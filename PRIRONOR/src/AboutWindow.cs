/*
 * Shows a fixed-size dialog whose read-only text box lists the version, signed-in account, machine
 * ID and runtime, filled in on load. While open, the window registers itself in
 * MTSettings.CurrentAboutWindow. On close it clears that slot only if the slot still holds this
 * window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.RegWin;

namespace PRIRONOR
{
	/// <summary>
	/// About the program: version, the signed-in account, this machine's ID and the runtime.
	/// </summary>
	public class AboutWindow : MTManagedWindow
	{
		private readonly TextBox txtInfo = new TextBox() { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
		private readonly Button btOK = new Button() { Text = "OK", Dock = DockStyle.Bottom };

		public AboutWindow()
		{
			Text = "About " + "ChartPattern Trader";
			ClientSize = new Size(460, 260);
			StartPosition = FormStartPosition.CenterScreen;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			btOK.Click += (s, e) => Close();
			// OK acts as both the Enter and the Esc button, so either key closes the dialog.
			AcceptButton = CancelButton = btOK;
			Controls.Add(txtInfo);
			Controls.Add(btOK);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			MTSettings.CurrentAboutWindow = this;
			string machineID = null;
			// If reading the machine ID throws, the error is swallowed so the dialog still opens,
			// and the Machine ID line shows empty.
			try { machineID = MTSettings.MachineID; } catch (Exception) { }
			txtInfo.Text = string.Join("\r\n", new[]
			{
				"ChartPattern Trader",
				$"Version {MTSettings.AppVersion}",
				"",
				$"Signed in as: {MTSettings.AppAccount?.Username ?? "(not signed in)"}",
				$"Machine ID: {machineID}",
				$"Runtime: {Environment.Version} ({(IntPtr.Size == 8 ? "64" : "32")} bit), {Environment.OSVersion}",
			});
			txtInfo.SelectionStart = 0;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (MTSettings.CurrentAboutWindow == this) MTSettings.CurrentAboutWindow = null;
			base.OnFormClosed(e);
		}
	}
}

/*
 * Builds a fixed-size modal sign-in dialog whose text boxes and check box back the IAppLogin
 * properties. A caller can prefill the username, password, remember flag and error text, show the
 * dialog, then read the entries back once it closes. Sign In closes it with OK only when both
 * fields are filled, and Cancel closes it with Cancel. On load it releases the window start lock
 * its thread holds. On show it focuses the username box when that is empty, otherwise the password
 * box. AppStartupLogin reuses the same layout with startup wording and stays on top.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.RegWin;

namespace PRIRONOR
{
	/// <summary>
	/// The sign-in dialog as AppAccountSettingsClass.Prompt drives it.
	/// </summary>
	public interface IAppLogin : IDisposable
	{
		string Username { get; set; }
		string Password { get; set; }
		bool RememberPassword { get; set; }
		string Error { get; set; }
		DialogResult ShowDialog();
	}

	/// <summary>
	/// The sign-in dialog shown when the account has to sign in again while the program runs.
	/// </summary>
	public class AppLogin : Form, IAppLogin
	{
		/// <summary>
		/// Protected so AppStartupLogin can change the title and Cancel button texts.
		/// </summary>
		protected readonly TextBox txtUsername = new TextBox();
		protected readonly TextBox txtPassword = new TextBox();
		protected readonly CheckBox chkRemember = new CheckBox();
		protected readonly Label lblError = new Label();
		protected readonly Label lblTitle = new Label();
		protected readonly Button btnOK = new Button();
		protected readonly Button btnCancel = new Button();

		public AppLogin()
		{
			Text = "Sign In - ChartPattern Trader";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(360, 230);
			ShowInTaskbar = true;

			lblTitle.SetBounds(16, 12, 328, 22);
			lblTitle.Text = "Sign in to your ChartPattern Trader account";

			var lblUser = new Label() { Text = "Username (e-mail):", AutoSize = false };
			lblUser.SetBounds(16, 44, 120, 20);
			txtUsername.Name = "txtUsername";
			txtUsername.SetBounds(140, 42, 204, 22);

			var lblPass = new Label() { Text = "Password:", AutoSize = false };
			lblPass.SetBounds(16, 76, 120, 20);
			txtPassword.Name = "txtPassword";
			txtPassword.UseSystemPasswordChar = true;
			txtPassword.SetBounds(140, 74, 204, 22);

			chkRemember.Name = "chkRemember";
			chkRemember.Text = "Remember my password";
			chkRemember.SetBounds(140, 104, 204, 22);

			lblError.Name = "lblError";
			lblError.ForeColor = Color.Firebrick;
			lblError.SetBounds(16, 132, 328, 48);

			btnOK.Name = "btnOK";
			btnOK.Text = "Sign In";
			btnOK.SetBounds(168, 190, 84, 28);
			btnOK.Click += (s, e) =>
			{
				// A username of only spaces is rejected, but any non-empty password passes, even
				// one of spaces; on failure the dialog stays open showing the message.
				if (string.IsNullOrWhiteSpace(txtUsername.Text) || string.IsNullOrEmpty(txtPassword.Text))
				{
					lblError.Text = "Please enter your username and password.";
					return;
				}
				// Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
				DialogResult = DialogResult.OK;
			};
			btnCancel.Name = "btnCancel";
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(260, 190, 84, 28);

			// Enter runs btnOK's Click handler, so the empty-field check applies to it too; Esc
			// closes with Cancel through btnCancel's DialogResult.
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			Controls.AddRange(new Control[] { lblTitle, lblUser, txtUsername, lblPass, txtPassword, chkRemember, lblError, btnOK, btnCancel });
		}

		/// <summary>
		/// Username is trimmed when read, while Password comes back exactly as typed; a null passed
		/// to any setter stores an empty string.
		/// </summary>
		public string Username { get => txtUsername.Text.Trim(); set => txtUsername.Text = value ?? ""; }
		public string Password { get => txtPassword.Text; set => txtPassword.Text = value ?? ""; }
		public bool RememberPassword { get => chkRemember.Checked; set => chkRemember.Checked = value; }
		public string Error { get => lblError.Text; set => lblError.Text = value ?? ""; }

		/// <summary>
		/// Monitor.IsEntered only reports holds by the current thread, so the loop releases every
		/// nested entry this UI thread made, letting a waiting thread take the lock while the
		/// dialog is open.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Prompt takes the window start lock before it shows this dialog; the dialog is up now.
			while (Monitor.IsEntered(MTManagedWindow.WinStartupLock)) Monitor.Exit(MTManagedWindow.WinStartupLock);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			Activate();
			if (string.IsNullOrEmpty(txtUsername.Text)) txtUsername.Focus();
			else txtPassword.Focus();
		}
	}

	/// <summary>
	/// The sign-in dialog of the start (the splash is hidden while it shows); Cancel ends the
	/// start.
	/// </summary>
	public class AppStartupLogin : AppLogin
	{
		public AppStartupLogin()
		{
			Text = "ChartPattern Trader";
			TopMost = true;
			btnCancel.Text = "Exit";
			lblTitle.Text = "Sign in (signing in accepts the licence agreement)";
		}
	}
}

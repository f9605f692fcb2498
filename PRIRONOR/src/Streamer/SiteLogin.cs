using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// The login dialog of a data or broker site, shown when the site's script asks for a login
	/// (the first time, or after the site refused the last one; Error then says why). OK writes
	/// the user name, password and extra field (and whether to keep the password) into the
	/// user's settings of the site.
	/// </summary>
	public class SiteLogin : Form
	{
		private readonly SiteSettingsUser _userSiteInfo;
		private readonly TextBox txtUser = new TextBox();
		private readonly TextBox txtPassword = new TextBox() { UseSystemPasswordChar = true };
		private readonly TextBox txtExtra = new TextBox();
		private readonly CheckBox chkSave = new CheckBox() { Text = "Save password", AutoSize = true };
		private readonly Label labError = new Label() { ForeColor = Color.Firebrick, AutoSize = false };
		private readonly Button btOK = new Button() { Text = "Login" };
		private readonly Button btCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };

		public SiteLogin(Streamer.Streamer streamer, SiteSettingsUser userSiteInfo)
		{
			_userSiteInfo = userSiteInfo ?? throw new ArgumentNullException(nameof(userSiteInfo));
			SiteSettingsGeneric site = streamer?.SiteConfig;
			bool codeLogin = site?.GetLoginType(streamer.ForTrading) == SiteLoginType.Code;

			Name = "SiteLogin";
			Text = $"Login - {site?.Name ?? streamer?.StreamerID}";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = true;
			TopMost = true;
			ClientSize = new Size(340, 230);
			AcceptButton = btOK;
			CancelButton = btCancel;

			int y = 12;
			AddRow("User name", txtUser, ref y);
			AddRow(codeLogin ? "Code" : "Password", txtPassword, ref y);
			string extraName = streamer?.GetScriptProperty("ExtraFieldName") as string;
			if (!string.IsNullOrWhiteSpace(extraName)) AddRow(extraName, txtExtra, ref y);
			chkSave.Location = new Point(110, y);
			Controls.Add(chkSave);
			y += 26;
			string instructions = streamer?.CustomLoginInstructions;
			labError.Location = new Point(12, y);
			labError.Size = new Size(316, 44);
			Controls.Add(labError);
			if (!string.IsNullOrWhiteSpace(instructions))
				Controls.Add(new Label() { Text = instructions, Location = new Point(12, y + 44), Size = new Size(316, 30) });
			if (!string.IsNullOrWhiteSpace(site?.RegistrationURL))
			{
				LinkLabel reg = new LinkLabel() { Text = "Register", AutoSize = true, Location = new Point(12, ClientSize.Height - 30) };
				reg.LinkClicked += (s, e) => { try { Process.Start(site.RegistrationURL); } catch (Exception) { } };
				Controls.Add(reg);
			}
			btOK.Location = new Point(ClientSize.Width - 170, ClientSize.Height - 34);
			btCancel.Location = new Point(ClientSize.Width - 86, ClientSize.Height - 34);
			Controls.Add(btOK);
			Controls.Add(btCancel);

			txtUser.Text = _userSiteInfo.Username ?? "";
			txtPassword.Text = _userSiteInfo.Password ?? "";
			txtExtra.Text = _userSiteInfo.ExtraField ?? "";
			chkSave.Checked = _userSiteInfo.SavePassword;
			chkSave.Enabled = !(_userSiteInfo is TradeSettingsUser || _userSiteInfo is ShareSettingsUser) && !(streamer?.AlwaysSavePassword ?? false);
			btOK.Click += BtOK_Click;
		}

		/// <summary>
		/// The streamer took the window startup lock before showing the dialog (as a window's
		/// creator does); once the dialog is up, the next window may start.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			while (Monitor.IsEntered(MTManagedWindow.WinStartupLock)) Monitor.Exit(MTManagedWindow.WinStartupLock);
		}

		private void AddRow(string label, TextBox box, ref int y)
		{
			Controls.Add(new Label() { Text = label, Location = new Point(12, y + 3), AutoSize = true });
			box.Location = new Point(110, y);
			box.Width = 218;
			Controls.Add(box);
			y += 30;
		}

		/// <summary>why the last login failed (shown in red)</summary>
		public string Error
		{
			get => labError.Text;
			set => labError.Text = value ?? "";
		}

		/// <summary>the user name as entered</summary>
		public string Username => txtUser.Text.Trim();

		private void BtOK_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrWhiteSpace(txtUser.Text))
			{
				Error = "Please enter a user name.";
				DialogResult = DialogResult.None;
				return;
			}
			_userSiteInfo.Username = txtUser.Text.Trim();
			_userSiteInfo.Password = txtPassword.Text;
			_userSiteInfo.ExtraField = txtExtra.Text;
			if (chkSave.Enabled) _userSiteInfo.SavePassword = chkSave.Checked;
			DialogResult = DialogResult.OK;
		}
	}

	/// <summary>
	/// The login of an OAuth site: the consumer key and secret of the app and the access token
	/// and secret (or refresh token) the user got from the site's authorization page. OK writes
	/// them into the user's settings of the site.
	/// </summary>
	public class SiteOathLogin : Form
	{
		/// <summary>log the pages of the login browser (developers)</summary>
		public static bool LogBrowserPages { get; set; }

		private readonly SiteSettingsUser _userSiteInfo;
		private readonly TextBox txtCK = new TextBox();
		private readonly TextBox txtCS = new TextBox() { UseSystemPasswordChar = true };
		private readonly TextBox txtAT = new TextBox();
		private readonly TextBox txtAS = new TextBox() { UseSystemPasswordChar = true };
		private readonly Button btOK = new Button() { Text = "Login", DialogResult = DialogResult.OK };
		private readonly Button btCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };

		public SiteOathLogin(SiteSettingsGeneric site, bool forTrading, SiteSettingsUser userSiteInfo, IOAuthStreamerScript script)
		{
			_userSiteInfo = userSiteInfo ?? throw new ArgumentNullException(nameof(userSiteInfo));
			Name = "SiteOathLogin";
			Text = $"{(forTrading ? "Trading " : "")}Login - {site?.Name}";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			TopMost = true;
			ClientSize = new Size(380, 230);
			AcceptButton = btOK;
			CancelButton = btCancel;

			int y = 12;
			string instructions = (script?.Streamer as IWebLoginStreamer)?.CustomLoginInstructions ?? site?.RegistrationURL;
			if (!string.IsNullOrWhiteSpace(instructions))
			{
				Controls.Add(new Label() { Text = instructions, Location = new Point(12, y), Size = new Size(356, 30) });
				y += 34;
			}
			AddRow("Consumer key", txtCK, ref y);
			AddRow("Consumer secret", txtCS, ref y);
			AddRow("Access token", txtAT, ref y);
			AddRow("Token secret", txtAS, ref y);
			btOK.Location = new Point(ClientSize.Width - 170, ClientSize.Height - 34);
			btCancel.Location = new Point(ClientSize.Width - 86, ClientSize.Height - 34);
			Controls.Add(btOK);
			Controls.Add(btCancel);

			txtCK.Text = _userSiteInfo.CK ?? "";
			txtCS.Text = _userSiteInfo.CS ?? "";
			txtAT.Text = _userSiteInfo.AT ?? "";
			txtAS.Text = _userSiteInfo.AS ?? "";
			btOK.Click += BtOK_Click;
			if (LogBrowserPages) Trace.WriteLine($"SiteOathLogin: login of {site?.ID} for {(forTrading ? "trading" : "quotes")}", "~INF~");
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			while (Monitor.IsEntered(MTManagedWindow.WinStartupLock)) Monitor.Exit(MTManagedWindow.WinStartupLock);
		}

		private void AddRow(string label, TextBox box, ref int y)
		{
			Controls.Add(new Label() { Text = label, Location = new Point(12, y + 3), AutoSize = true });
			box.Location = new Point(130, y);
			box.Width = 238;
			Controls.Add(box);
			y += 30;
		}

		private void BtOK_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrWhiteSpace(txtAT.Text))
			{
				DialogResult = DialogResult.None;
				txtAT.Focus();
				return;
			}
			_userSiteInfo.CK = txtCK.Text.Trim();
			_userSiteInfo.CS = txtCS.Text.Trim();
			_userSiteInfo.AT = txtAT.Text.Trim();
			_userSiteInfo.AS = txtAS.Text.Trim();
		}
	}
}

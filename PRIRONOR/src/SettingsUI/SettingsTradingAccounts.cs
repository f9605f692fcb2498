/*
 * Keeps working copies of the non-temporary MTSettings.TradeSites logins in Logins and edits only
 * those. The list box, site combo and text boxes show the selected login, and the accounts list
 * view shows that login's accounts with their names and enabled flags. Add Login creates a login
 * for the chosen site. Get Accounts signs the login in through its trading streamer and merges the
 * broker's accounts, while checking or renaming an account writes into the copy. Apply validates
 * the names and the number of enabled accounts, replaces the stored logins with new copies, saves,
 * and reloads the page from the result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// The broker logins and their trade accounts (MTSettings.TradeSites): add a login for a
	/// trading site, read its accounts from the broker, name and switch on the accounts. Apply
	/// checks the names (none blank, none twice) and the plan's limit on active accounts, then
	/// stores the logins.
	/// </summary>
	public class SettingsTradingAccounts : SettingsPageBase
	{
		private readonly ListBox lstLogins = new ListBox() { IntegralHeight = false };
		private readonly ComboBox cmbSite = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly TextBox txtUser = new TextBox();
		private readonly TextBox txtPassword = new TextBox() { UseSystemPasswordChar = true };
		private readonly Button btAddLogin = new Button() { Text = "Add Login" };
		private readonly Button btRemoveLogin = new Button() { Text = "Remove" };
		private readonly Button btGetAccounts = new Button() { Text = "Get Accounts" };
		private readonly ListView lvAccounts = new ListView() { View = View.Details, FullRowSelect = true, CheckBoxes = true, HideSelection = false, LabelEdit = true };
		private readonly Label lblInfo = new Label() { AutoSize = false };

		/// <summary>Working copies of the logins, with copies of their accounts.</summary>
		private List<TradeSettingsUser> Logins = new List<TradeSettingsUser>();
		/// <summary>
		/// True while code changes the list box, boxes or account rows, so the handlers do not take
		/// those changes as user edits.
		/// </summary>
		private bool Loading = false;

		public SettingsTradingAccounts()
		{
			Text = "Trading - Accounts";
			var lbl = new Label() { Text = "Broker logins:" };
			lbl.SetBounds(10, 8, 200, 18);
			lstLogins.SetBounds(10, 28, 240, 200);
			lstLogins.SelectedIndexChanged += (s, e) => ShowLogin();

			// The login fields sit right of the list box, starting level with it; the button row
			// follows the Password row.
			int y = 28;
			AddRow("Site:", cmbSite, ref y);
			AddRow("Username:", txtUser, ref y);
			AddRow("Password:", txtPassword, ref y);
			btAddLogin.SetBounds(340, y, 90, 25);
			btRemoveLogin.SetBounds(436, y, 80, 25);
			btGetAccounts.SetBounds(522, y, 100, 25);
			btAddLogin.Click += BtAddLogin_Click;
			btRemoveLogin.Click += BtRemoveLogin_Click;
			btGetAccounts.Click += BtGetAccounts_Click;
			txtUser.TextChanged += Login_Changed;
			txtPassword.TextChanged += Login_Changed;

			var lbl2 = new Label() { Text = "Accounts of the login (check to use; click a name to rename it):" };
			lbl2.SetBounds(10, 236, 500, 18);
			lvAccounts.Columns.Add("Account", 160);
			lvAccounts.Columns.Add("Name", 220);
			lvAccounts.SetBounds(10, 256, 612, 190);
			lvAccounts.ItemChecked += LvAccounts_ItemChecked;
			lvAccounts.AfterLabelEdit += LvAccounts_AfterLabelEdit;
			// The first column is the name the user edits; the account ID stays beside it.
			lvAccounts.Columns[0].Text = "Name";
			lvAccounts.Columns[1].Text = "Account";
			lblInfo.SetBounds(10, 452, 612, 36);

			Controls.AddRange(new Control[] { lbl, lstLogins, btAddLogin, btRemoveLogin, btGetAccounts, lbl2, lvAccounts, lblInfo });

			// Only sites listed for Trading can be chosen; a null list leaves the combo empty.
			var sites = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.Trading) ?? new List<SiteSettingsGeneric>();
			foreach (var s in sites.OrderBy(X => X.ShortName)) cmbSite.Items.Add(new SiteChoice(s));

			LoadLogins();
		}

		/// <summary>
		/// Wraps a site so the combo shows its ShortName (or its ID when that is null) while
		/// keeping the site itself for Add Login and ShowLogin.
		/// </summary>
		private class SiteChoice
		{
			public readonly SiteSettingsGeneric Site;
			public SiteChoice(SiteSettingsGeneric site) { Site = site; }
			public override string ToString() => Site.ShortName ?? Site.ID;
		}

		/// <summary>
		/// Puts the label at x 256 and the control at x 340 on row y, then moves y down 28.
		/// </summary>
		private void AddRow(string label, Control ctl, ref int y)
		{
			var lbl = new Label() { Text = label, TextAlign = ContentAlignment.MiddleRight };
			lbl.SetBounds(256, y, 80, 22);
			ctl.SetBounds(340, y, 282, 22);
			Controls.Add(lbl); Controls.Add(ctl);
			y += 28;
		}

		/// <summary>
		/// Copies the login and each of its accounts into a new Accounts list, then calls
		/// UpdateAccountLinks on the copy. It is used both when loading from TradeSites and when
		/// storing into it, so the page and the stored login never share one Accounts list.
		/// </summary>
		private static TradeSettingsUser WorkingCopy(TradeSettingsUser source)
		{
			var copy = (TradeSettingsUser)source.Copy();
			copy.Accounts = source.Accounts.Select(X => X.Copy()).ToList();
			copy.UpdateAccountLinks();
			return copy;
		}

		private void LoadLogins()
		{
			var sites = MTSettings.TradeSites;
			// Temporary logins are left off the page; Apply keeps them in TradeSites.
			Logins = sites == null ? new List<TradeSettingsUser>() : sites.Values.Where(X => !X.IsTemp).Select(WorkingCopy).ToList();
			FillLogins(null);
			SetDirty(false);
		}

		private static string LoginText(TradeSettingsUser login) => $"{login.SiteID}: {login.Username}";

		/// <summary>
		/// Rebuilds the list box under Loading, then selects select, or the first login when select
		/// is null (three logins and null give index 0). The index is set after Loading is cleared
		/// so that SelectedIndexChanged shows the login. At -1 (no logins, or select not in Logins)
		/// ShowLogin is called directly.
		/// </summary>
		private void FillLogins(TradeSettingsUser select)
		{
			Loading = true;
			try
			{
				lstLogins.Items.Clear();
				foreach (var l in Logins) lstLogins.Items.Add(LoginText(l));
			}
			finally { Loading = false; }
			int i = select == null ? (Logins.Count > 0 ? 0 : -1) : Logins.IndexOf(select);
			lstLogins.SelectedIndex = i;
			if (i < 0) ShowLogin();
		}

		/// <summary>
		/// List box indexes match Logins because FillLogins adds one line per login, in order.
		/// </summary>
		private TradeSettingsUser SelectedLogin => lstLogins.SelectedIndex >= 0 && lstLogins.SelectedIndex < Logins.Count ? Logins[lstLogins.SelectedIndex] : null;

		private void ShowLogin()
		{
			if (Loading) return;
			var login = SelectedLogin;
			Loading = true;
			try
			{
				// The combo is cleared, then set to the entry whose site ID equals the login's
				// SiteID. It is enabled only when no login is selected, so the site of an existing
				// login cannot change.
				cmbSite.SelectedIndex = -1;
				txtUser.Text = login?.Username ?? "";
				txtPassword.Text = login?.Password ?? "";
				if (login != null)
				{
					for (int i = 0; i < cmbSite.Items.Count; i++)
						if (((SiteChoice)cmbSite.Items[i]).Site.ID == login.SiteID) cmbSite.SelectedIndex = i;
				}
				cmbSite.Enabled = login == null;
				lvAccounts.Items.Clear();
				if (login != null)
				{
					foreach (var a in login.Accounts)
					{
						// Each row keeps its TradeAccount in Tag, shows the name as editable text
						// and takes Checked from Enabled; Loading keeps LvAccounts_ItemChecked
						// from treating this as a user change.
						var item = new ListViewItem(a.Name ?? "") { Tag = a, Checked = a.Enabled };
						item.SubItems.Add(a.AccountID ?? "");
						lvAccounts.Items.Add(item);
					}
				}
				btRemoveLogin.Enabled = btGetAccounts.Enabled = login != null;
			}
			finally { Loading = false; }
		}

		private void Login_Changed(object sender, EventArgs e)
		{
			if (Loading) return;
			var login = SelectedLogin;
			if (login == null) return;
			// Writes into the selected working copy; its list box line is then rewritten under
			// Loading so that ShowLogin cannot refill the boxes being typed into.
			login.Username = txtUser.Text.Trim();
			login.Password = txtPassword.Text;
			Loading = true;
			try { lstLogins.Items[lstLogins.SelectedIndex] = LoginText(login); }
			finally { Loading = false; }
			SetDirty(true);
		}

		private void BtAddLogin_Click(object sender, EventArgs e)
		{
			// Works in two presses. With a login selected or no site chosen, the press clears the
			// selection and the form. With a site chosen and a username typed, it adds a new
			// TradeSettingsUser and selects it.
			var choice = cmbSite.SelectedItem as SiteChoice;
			if (SelectedLogin != null || choice == null)
			{
				// A new login starts from an empty form: pick the site, then press Add again.
				Loading = true;
				try { lstLogins.SelectedIndex = -1; }
				finally { Loading = false; }
				ShowLogin();
				lblInfo.Text = "Choose the trading site, enter the login and press Add Login.";
				return;
			}
			if (string.IsNullOrWhiteSpace(txtUser.Text))
			{
				lblInfo.Text = "Enter the username of the login.";
				return;
			}
			// The name comes from the site's ShortName; the username is trimmed and the password
			// kept as typed.
			var login = new TradeSettingsUser() { SiteID = choice.Site.ID, Name = choice.Site.ShortName, Username = txtUser.Text.Trim(), Password = txtPassword.Text };
			Logins.Add(login);
			FillLogins(login);
			lblInfo.Text = "Press Get Accounts to read the accounts of the login from the broker.";
			SetDirty(true);
		}

		private void BtRemoveLogin_Click(object sender, EventArgs e)
		{
			var login = SelectedLogin;
			if (login == null) return;
			if (MessageBox.Show(this, $"Remove the login {LoginText(login)} and its accounts?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
			// Only the working list changes; the stored login is removed when Apply runs.
			Logins.Remove(login);
			FillLogins(null);
			SetDirty(true);
		}

		/// <summary>
		/// Signs the login in at the broker (its trading streamer) and lists its accounts.
		/// </summary>
		private void BtGetAccounts_Click(object sender, EventArgs e)
		{
			var login = SelectedLogin;
			if (login == null) return;
			lblInfo.Text = "Reading accounts...";
			try
			{
				// The streamer is looked up by site ID together with the working copy of the
				// login.
				var streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(login.SiteID, login);
				if (streamer == null) { lblInfo.Text = $"The site {login.SiteID} is not available."; return; }
				// a login edited since its streamer was made signs in again with what is typed now
				if (streamer.Username != login.Username || streamer.Password != login.Password) streamer.ForceRelogin(login);
				// a streamer just started signs in on its own thread: the broker knows the accounts once it is in
				for (int i = 0; i < 150 && streamer.State < StreamerStates.ConnectReady && !streamer.LoginAborted; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(100); }
				// The wait before this line lasts at most 150 × 100 ms = 15 s and pumps messages
				// so the window keeps responding. It ends early once the streamer reaches
				// ConnectReady or aborts its login, and an aborted login shows the streamer's
				// error.
				if (streamer.LoginAborted) { lblInfo.Text = streamer.ErrorMsg; return; }
				var accounts = streamer.GetAccounts(true);
				if (accounts == null || accounts.Count == 0) { lblInfo.Text = "The broker returned no accounts (check the login)."; return; }
				// UpdateAccounts merges the broker's list into the working copy. The page is
				// marked dirty only when it reports a change, while ShowLogin redraws the accounts
				// either way.
				if (login.UpdateAccounts(accounts, true)) SetDirty(true);
				ShowLogin();
				lblInfo.Text = $"{accounts.Count} account(s) found.";
			}
			catch (Exception ex)
			{
				// Any exception from the streamer ends up in the info label instead of leaving the
				// handler.
				lblInfo.Text = "Reading the accounts failed: " + ex.Message;
			}
		}

		private void LvAccounts_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			// Checking writes Enabled into the working account; rows that ShowLogin fills are
			// ignored through Loading.
			if (Loading || !(e.Item.Tag is TradeAccount a)) return;
			a.Enabled = e.Item.Checked;
			SetDirty(true);
		}

		private void LvAccounts_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// A cancelled edit gives a null Label and keeps the old name. A new name is stored
			// untrimmed, and Apply checks it.
			if (e.Label == null || !(lvAccounts.Items[e.Item].Tag is TradeAccount a)) return;
			a.Name = e.Label;
			SetDirty(true);
		}

		/// <summary>
		/// Selects the account (by its NodeID, key or ID) or login it was opened with.
		/// </summary>
		public override void SelectValue(object value)
		{
			// Searches the logins in order for an account whose NodeID, AccountKey or AccountID
			// equals the key, or for a login whose NodeID does. The first hit selects that login,
			// which refills the accounts, and then selects the matching row, or no row when only
			// the login matched.
			string key = value as string;
			if (string.IsNullOrWhiteSpace(key)) return;
			for (int i = 0; i < Logins.Count; i++)
			{
				var acct = Logins[i].Accounts.FirstOrDefault(X => X.NodeID == key || X.AccountKey == key || X.AccountID == key);
				if (acct != null || Logins[i].NodeID == key)
				{
					lstLogins.SelectedIndex = i;
					foreach (ListViewItem item in lvAccounts.Items) item.Selected = item.Tag == acct;
					return;
				}
			}
		}

		public override bool Apply()
		{
			var sites = MTSettings.TradeSites;
			if (sites == null) { LastError = "Trading accounts are available once you are signed in."; return false; }

			var all = Logins.SelectMany(X => X.Accounts).ToList();
			var blank = all.FirstOrDefault(X => string.IsNullOrWhiteSpace(X.Name));
			if (blank != null) { LastError = $"The account {blank.AccountID} needs a name."; return false; }
			// Names are compared trimmed and ignoring case, so "Main" and " main " count as one
			// name and stop Apply.
			var dup = all.GroupBy(X => X.Name.Trim(), StringComparer.InvariantCultureIgnoreCase).FirstOrDefault(X => X.Count() > 1);
			if (dup != null) { LastError = $"Two accounts are named \"{dup.Key}\"; give each account its own name."; return false; }

			// The plan check runs only when more accounts are enabled than in the stored logins (3
			// stored and 4 now asks; equal or fewer never does).
			int active = all.Count(X => X.Enabled);
			int activeBefore = sites.Values.SelectMany(X => X.Accounts).Count(X => X.Enabled);
			if (active > activeBefore && !MTSettings.ACCOUNT_AccessPrompt(FindForm(), LoginFlags.AccessTradingAccounts, active, null, IsManual: true))
			{
				LastError = "Your plan does not allow this many active trading accounts.";
				return false;
			}

			// Stored logins missing from the page are removed, except temporary ones, which the
			// page never showed; ToList lets the loop remove keys while it runs.
			foreach (var key in sites.Keys.ToList())
				if (!Logins.Any(X => X.NodeID == key) && !sites[key].IsTemp) sites.Remove(key);
			// Each working login is stored as a new copy with its own Accounts list, replacing the
			// entry with the same NodeID.
			foreach (var login in Logins)
			{
				var stored = WorkingCopy(login);
				sites[stored.NodeID] = stored;
			}
			MTSettings.SaveAsync();
			// Reloading rebuilds the working copies from what was stored and clears the dirty flag
			// before base.Apply runs.
			LoadLogins();
			return base.Apply();
		}
	}
}

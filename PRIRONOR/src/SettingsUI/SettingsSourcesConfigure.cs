/*
 * Shows every site from the app's site list in a list view, puts the selected site's login into
 * the text boxes and its news flag into the check box, and keeps all edits in the page's own
 * Logins map and NewsSources set until Apply. LoadSites fills those working collections and the
 * two backfill combo boxes. ShowSite refreshes the editors on each selection change, with Loading
 * set so that the change handlers it sets off do not mark the page dirty. Apply writes the changed
 * logins into MTSettings.Sites, sets the two default backfill IDs and the news source list, starts
 * the news sources and saves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// The data sources: the login of each data site (MTSettings.Sites), which sites deliver
	/// news (MTSettings.ActiveNewsSources) and which sites backfill charts by default. Apply
	/// stores them and starts the news sources.
	/// </summary>
	public class SettingsSourcesConfigure : SettingsPageBase
	{
		private readonly ListView lvSites = new ListView() { View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
		private readonly TextBox txtUser = new TextBox();
		private readonly TextBox txtPassword = new TextBox() { UseSystemPasswordChar = true };
		private readonly TextBox txtExtra = new TextBox();
		private readonly CheckBox cbNews = new CheckBox() { Text = "Use for news" };
		private readonly ComboBox cmbBackfill = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly ComboBox cmbHistBackfill = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };

		/// <summary>
		/// Sites sorted by ShortName; Apply takes the order of the news source list from this list.
		/// </summary>
		private List<SiteSettingsGeneric> SiteList = new List<SiteSettingsGeneric>();
		/// <summary>
		/// Working logins by site ID, filled from the Copy() results of the MTSettings.Sites
		/// entries. Login_Changed adds an entry on the first edit of a site that has none, and
		/// Apply compares each entry with the stored one.
		/// </summary>
		private readonly Dictionary<string, SiteSettingsUser> Logins = new Dictionary<string, SiteSettingsUser>();
		/// <summary>
		/// Site IDs checked for news; they reach MTSettings.ActiveNewsSources only through Apply.
		/// </summary>
		private readonly HashSet<string> NewsSources = new HashSet<string>();
		/// <summary>
		/// True while code fills the controls, so the TextChanged, CheckedChanged and
		/// SelectedIndexChanged handlers ignore the events that filling raises.
		/// </summary>
		private bool Loading = false;

		public SettingsSourcesConfigure()
		{
			Text = "Data Sources";
			lvSites.Columns.Add("Site", 180);
			lvSites.Columns.Add("ID", 100);
			lvSites.Columns.Add("Data", 260);
			lvSites.Columns.Add("News", 50);
			lvSites.SetBounds(10, 10, 612, 230);
			lvSites.SelectedIndexChanged += (s, e) => ShowSite();
			Controls.Add(lvSites);

			// Rows start below the list view (10 + 230 = 240, plus a gap); each AddRow moves y
			// down 28, and the check box row takes 34.
			int y = 250;
			AddRow("Username:", txtUser, ref y);
			AddRow("Password:", txtPassword, ref y);
			AddRow("Extra:", txtExtra, ref y);
			cbNews.SetBounds(120, y, 200, 22); Controls.Add(cbNews); y += 34;
			AddRow("Intraday backfill:", cmbBackfill, ref y);
			AddRow("Daily backfill:", cmbHistBackfill, ref y);

			foreach (var tb in new[] { txtUser, txtPassword, txtExtra }) tb.TextChanged += Login_Changed;
			cbNews.CheckedChanged += CbNews_CheckedChanged;
			cmbBackfill.SelectedIndexChanged += (s, e) => { if (!Loading) SetDirty(true); };
			cmbHistBackfill.SelectedIndexChanged += (s, e) => { if (!Loading) SetDirty(true); };

			// Runs after every handler is attached; LoadSites ends with SetDirty(false), so a
			// freshly built page starts clean.
			LoadSites();
		}

		/// <summary>
		/// Puts a right-aligned label at x 10 and the control at x 120 on row y, then moves y to
		/// the next row.
		/// </summary>
		private void AddRow(string label, Control ctl, ref int y)
		{
			var lbl = new Label() { Text = label, TextAlign = ContentAlignment.MiddleRight };
			lbl.SetBounds(10, y, 105, 22);
			ctl.SetBounds(120, y, 260, 22);
			Controls.Add(lbl); Controls.Add(ctl);
			y += 28;
		}

		private void LoadSites()
		{
			Loading = true;
			try
			{
				// A null site list becomes an empty one.
				SiteList = (MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.None) ?? new List<SiteSettingsGeneric>()).OrderBy(X => X.ShortName).ToList();
				Logins.Clear();
				NewsSources.Clear();
				// With no MTSettings.Sites, Logins stays empty; Apply refuses in that case.
				if (MTSettings.Sites != null)
					foreach (var kv in MTSettings.Sites) Logins[kv.Key] = kv.Value.Copy();
				foreach (var id in MTSettings.ActiveNewsSources) NewsSources.Add(id);

				lvSites.Items.Clear();
				cmbBackfill.Items.Clear();
				cmbHistBackfill.Items.Clear();
				foreach (var site in SiteList)
				{
					var item = new ListViewItem(site.ShortName ?? site.ID) { Tag = site };
					item.SubItems.Add(site.IDDisplay);
					// SupportedSubs is pipe-separated: "|A|B|" trims to "A|B" and shows as "A, B";
					// a null value shows as empty.
					item.SubItems.Add((site.SupportedSubs ?? "").Trim('|').Replace("|", ", "));
					item.SubItems.Add(NewsSources.Contains(site.ID) ? "yes" : "");
					lvSites.Items.Add(item);
					// Each combo lists only the sites that support its backfill type.
					if (site.Supports(StreamerSymbolSubType.Backfill)) cmbBackfill.Items.Add(site.ID);
					if (site.Supports(StreamerSymbolSubType.BackfillHIST)) cmbHistBackfill.Items.Add(site.ID);
				}
				// A stored default that is not among the items leaves the combo without a
				// selection, and Apply then keeps the stored default.
				cmbBackfill.SelectedItem = MTSettings.DefaultBackfillSourceID;
				cmbHistBackfill.SelectedItem = MTSettings.DefaultHistBackfillSourceID;
			}
			finally { Loading = false; }
			// The row is selected after Loading is cleared, so SelectedIndexChanged runs ShowSite.
			// With no rows, ShowSite is called directly to empty and disable the editors.
			if (lvSites.Items.Count > 0) lvSites.Items[0].Selected = true;
			else ShowSite();
			SetDirty(false);
		}

		private SiteSettingsGeneric SelectedSite => lvSites.SelectedItems.Count > 0 ? lvSites.SelectedItems[0].Tag as SiteSettingsGeneric : null;

		private void ShowSite()
		{
			var site = SelectedSite;
			Loading = true;
			try
			{
				// A site with no stored login, or no selected site, gets empty boxes.
				Logins.TryGetValue(site?.ID ?? "", out SiteSettingsUser login);
				txtUser.Text = login?.Username ?? "";
				txtPassword.Text = login?.Password ?? "";
				txtExtra.Text = login?.ExtraField ?? "";
				cbNews.Checked = site != null && NewsSources.Contains(site.ID);
				// The news box is enabled only for sites that support News, yet it still shows a
				// flag that was stored earlier.
				cbNews.Enabled = site != null && site.Supports(StreamerSymbolSubType.News);
				foreach (var tb in new[] { txtUser, txtPassword, txtExtra }) tb.Enabled = site != null;
			}
			finally { Loading = false; }
		}

		private void Login_Changed(object sender, EventArgs e)
		{
			// Any of the three boxes rewrites the whole login of the selected site. The username
			// is trimmed; the password and the extra field are kept as typed.
			var site = SelectedSite;
			if (Loading || site == null) return;
			if (!Logins.TryGetValue(site.ID, out SiteSettingsUser login))
			{
				login = new SiteSettingsUser() { NodeID = site.ID, Name = site.ShortName };
				Logins[site.ID] = login;
			}
			login.Username = txtUser.Text.Trim();
			login.Password = txtPassword.Text;
			login.ExtraField = txtExtra.Text;
			SetDirty(true);
		}

		private void CbNews_CheckedChanged(object sender, EventArgs e)
		{
			var site = SelectedSite;
			if (Loading || site == null) return;
			if (cbNews.Checked) NewsSources.Add(site.ID); else NewsSources.Remove(site.ID);
			// The News column of the selected row is updated so the list matches the set; a row
			// exists here because site is not null.
			lvSites.SelectedItems[0].SubItems[3].Text = cbNews.Checked ? "yes" : "";
			SetDirty(true);
		}

		/// <summary>
		/// Selects the site (streamer ID) the page was opened for.
		/// </summary>
		public override void SelectValue(object value)
		{
			// Each row whose site ID equals the value is selected and scrolled into view, and
			// every other row is deselected; the selection change then shows that site.
			foreach (ListViewItem item in lvSites.Items)
			{
				bool match = (item.Tag as SiteSettingsGeneric)?.ID == value as string;
				item.Selected = match;
				if (match) item.EnsureVisible();
			}
		}

		public override bool Apply()
		{
			var sites = MTSettings.Sites;
			// With no MTSettings.Sites nothing is stored, and the reason goes out through
			// LastError.
			if (sites == null) { LastError = "Data sources are available once you are signed in."; return false; }

			foreach (var kv in Logins)
			{
				// A login equal to the stored one in all three fields is skipped, so that source's
				// stored login stays untouched.
				if (sites.TryGetValue(kv.Key, out SiteSettingsUser current) && current.Username == kv.Value.Username && current.Password == kv.Value.Password && current.ExtraField == kv.Value.ExtraField) continue;
				// the running source keeps the stored login object: change it in place
				if (current != null) current.CopySensitive(kv.Value);
				else sites[kv.Key] = kv.Value.Copy();
			}
			// A combo without a selection leaves the stored default as it is.
			if (cmbBackfill.SelectedItem is string bf) MTSettings.DefaultBackfillSourceID = bf;
			if (cmbHistBackfill.SelectedItem is string hbf) MTSettings.DefaultHistBackfillSourceID = hbf;
			// Filtering SiteList keeps the news IDs in ShortName order and drops the IDs of sites
			// no longer listed.
			var news = SiteList.Where(X => NewsSources.Contains(X.ID)).Select(X => X.ID).ToList();
			MTSettings.ActiveNewsSources = news;
			// The same list that was stored is handed to ProcessNewsSources, and the settings are
			// saved before base.Apply runs.
			MTSettings.ProcessNewsSources(news);
			MTSettings.SaveAsync();
			return base.Apply();
		}
	}
}

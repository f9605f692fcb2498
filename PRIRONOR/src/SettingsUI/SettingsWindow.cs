using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.Util;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// The settings window: the list of settings pages on the left (splitPanelMenu), the chosen
	/// page on the right, OK / Apply / Cancel below. Pages are opened by type
	/// (MTSettings.ShowSettingsWindow(typeof(page), value)); with ShowOnlyThePanel set before it
	/// opens, the window shows the one page without the list.
	/// </summary>
	public class SettingsWindow : MTManagedWindow
	{
		/// <summary>
		/// The pages of the list, in order, with their titles.
		/// </summary>
		private static readonly KeyValuePair<string, Type>[] Pages =
		{
			new KeyValuePair<string, Type>("General", typeof(SettingsAppGeneral)),
			new KeyValuePair<string, Type>("Appearance", typeof(SettingsAppAppearance)),
			new KeyValuePair<string, Type>("Backup", typeof(SettingsAppBackup)),
			new KeyValuePair<string, Type>("API", typeof(SettingsAppAPI)),
			new KeyValuePair<string, Type>("Charts - General", typeof(SettingsChartsGeneral)),
			new KeyValuePair<string, Type>("Charts - Display", typeof(SettingsChartsDisplay)),
			new KeyValuePair<string, Type>("Charts - Colors", typeof(SettingsChartsColors)),
			new KeyValuePair<string, Type>("Charts - Timeframes", typeof(SettingsChartsTimeframes)),
			new KeyValuePair<string, Type>("Data Sources", typeof(SettingsSourcesConfigure)),
			new KeyValuePair<string, Type>("Option Chains", typeof(SettingsSourcesOptionChains)),
			new KeyValuePair<string, Type>("Trading - Accounts", typeof(SettingsTradingAccounts)),
			new KeyValuePair<string, Type>("Trading - General", typeof(SettingsTradingGeneral)),
			new KeyValuePair<string, Type>("Trading - Hotkeys", typeof(SettingsTradingHotkeys)),
		};

		/// <summary>
		/// Set before the window opens: show only the page, without the list of pages.
		/// </summary>
		public static bool ShowOnlyThePanel = false;

		internal readonly Panel splitPanelMenu = new Panel() { Dock = DockStyle.Left, Width = 170 };
		private readonly ListBox lstPages = new ListBox() { Dock = DockStyle.Fill, IntegralHeight = false };
		private readonly Panel panPage = new Panel() { Dock = DockStyle.Fill };
		private readonly Panel panButtons = new Panel() { Dock = DockStyle.Bottom, Height = 40 };
		private readonly Button btOK = new Button() { Text = "OK" };
		private readonly Button btApply = new Button() { Text = "Apply" };
		private readonly Button btCancel = new Button() { Text = "Cancel" };
		private readonly Label lblStatus = new Label() { AutoSize = false, ForeColor = Color.DarkRed };
		private readonly Dictionary<Type, Form> OpenPages = new Dictionary<Type, Form>();
		private Form CurrentPage = null;
		private bool Loading = false;

		public SettingsWindow()
		{
			Text = "Settings";
			Name = "SettingsWindow";
			ClientSize = new Size(860, 600);
			StartPosition = FormStartPosition.CenterScreen;

			foreach (var p in Pages) lstPages.Items.Add(p.Key);
			lstPages.SelectedIndexChanged += LstPages_SelectedIndexChanged;
			splitPanelMenu.Controls.Add(lstPages);

			// The bar is laid out at the window's width, so that the anchors keep the buttons and
			// the status text where they are placed when the bar is docked.
			panButtons.Width = ClientSize.Width;
			lblStatus.SetBounds(8, 10, 500, 22);
			btOK.SetBounds(ClientSize.Width - 250, 8, 75, 25);
			btApply.SetBounds(ClientSize.Width - 168, 8, 75, 25);
			btCancel.SetBounds(ClientSize.Width - 86, 8, 75, 25);
			btOK.Anchor = btApply.Anchor = btCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			lblStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			btOK.Click += (s, e) => { if (ApplyAll()) Close(); };
			btApply.Click += (s, e) => ApplyAll();
			btCancel.Click += (s, e) => Close();
			panButtons.Controls.AddRange(new Control[] { lblStatus, btOK, btApply, btCancel });

			Controls.Add(panPage);
			Controls.Add(splitPanelMenu);
			Controls.Add(panButtons);
			CancelButton = btCancel;
		}

		/// <summary>
		/// Opens the window on its own thread showing the page named by linkClass (a page type's
		/// full or short name; none shows the first page), handed initialValue.
		/// </summary>
		public static bool CreateInThread(string linkClass, object initialValue)
		{
			bool started = CreateInThread(typeof(SettingsWindow), null, false, true, new KeyValuePair<string, object>(linkClass, initialValue));
			if (!started) Interlocked.Exchange(ref MTSettings.CurrentSettingsWindowStarting, 0);
			return started;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			MTSettings.CurrentSettingsWindow = this;
			Interlocked.Exchange(ref MTSettings.CurrentSettingsWindowStarting, 0);

			splitPanelMenu.Visible = !ShowOnlyThePanel;
			ShowOnlyThePanel = false;
			UpdateTopmost();

			var start = PassedParamObj is KeyValuePair<string, object> kv ? kv : default;
			LoadPage(start.Key, start.Value);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (MTSettings.CurrentSettingsWindow == this) MTSettings.CurrentSettingsWindow = null;
			foreach (var page in OpenPages.Values) page.Dispose();
			OpenPages.Clear();
			base.OnFormClosed(e);
		}

		/// <summary>
		/// Shows the page named by linkClass (full or short type name); a page that takes a
		/// value (an account, a source) selects it.
		/// </summary>
		public void LoadPage(string linkClass, object initialValue = null)
		{
			int index = 0;
			if (!string.IsNullOrWhiteSpace(linkClass))
			{
				index = Array.FindIndex(Pages, X => X.Value.FullName == linkClass || X.Value.Name == linkClass || linkClass.EndsWith("." + X.Value.Name));
				if (index < 0) index = 0;
			}
			Loading = true;
			try { lstPages.SelectedIndex = index; }
			finally { Loading = false; }
			ShowPage(Pages[index].Value);
			if (initialValue != null && CurrentPage is SettingsPageBase sp) sp.SelectValue(initialValue);
		}

		private void LstPages_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (Loading || lstPages.SelectedIndex < 0) return;
			ShowPage(Pages[lstPages.SelectedIndex].Value);
		}

		private void ShowPage(Type pageType)
		{
			if (!OpenPages.TryGetValue(pageType, out Form page) || page.IsDisposed)
			{
				page = (Form)Activator.CreateInstance(pageType);
				page.TopLevel = false;
				page.FormBorderStyle = FormBorderStyle.None;
				page.Dock = DockStyle.Fill;
				// Sized to its place before it is shown: under Mono a page first scrolled to its
				// focused control waits for an expose event that never comes.
				page.Bounds = panPage.ClientRectangle;
				if (page is ISettingsPage sp) sp.StatusChange += Page_StatusChange;
				OpenPages[pageType] = page;
			}
			if (CurrentPage == page) return;
			CurrentPage?.Hide();
			panPage.Controls.Clear();
			panPage.Controls.Add(page);
			page.Show();
			CurrentPage = page;
			Text = "Settings - " + ((page as ISettingsPage)?.Name ?? page.Text);
			Page_StatusChange(page, EventArgs.Empty);
		}

		private void Page_StatusChange(object sender, EventArgs e)
		{
			btApply.Enabled = OpenPages.Values.OfType<ISettingsPage>().Any(X => X.IsDirty);
		}

		/// <summary>
		/// Applies every page with changes; stops at the first page that refuses (it shows why)
		/// and brings it up.
		/// </summary>
		private bool ApplyAll()
		{
			lblStatus.Text = "";
			foreach (var kv in OpenPages.ToList())
			{
				if (!(kv.Value is ISettingsPage page) || !page.IsDirty) continue;
				if (!page.Apply())
				{
					ShowPage(kv.Key);
					int i = Array.FindIndex(Pages, X => X.Value == kv.Key);
					Loading = true;
					try { if (i >= 0) lstPages.SelectedIndex = i; }
					finally { Loading = false; }
					lblStatus.Text = (kv.Value as SettingsPageBase)?.LastError ?? "This page's settings could not be applied.";
					return false;
				}
			}
			MTSettings.SaveAsync();
			Page_StatusChange(this, EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// Keeps the window above the others, except while a hotkey editor it opened is up (that
		/// one must be on top); closingEditor is an editor already on its way out.
		/// </summary>
		public void UpdateTopmost(Form closingEditor = null)
		{
			bool editorOpen = Application.OpenForms.OfType<HotkeyEditor>().Any(X => X != closingEditor && !X.IsDisposed && X.Visible);
			TopMost = !editorOpen;
		}
	}
}

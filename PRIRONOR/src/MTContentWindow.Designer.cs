using System;
using System.Windows.Forms;
using C1.Win.C1Ribbon;

namespace PRIRONOR
{
	public partial class MTContentWindow
	{
		/// <summary>
		/// The parts every content window has: the ribbon with its application menu and quick
		/// access tool bar, and on the ribbon's tool bar the symbol link choice, the backfill
		/// notice, minimize all, show dashboard, show/hide ribbon, tabs and help.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			Ribbon = new MTRibbon();
			Ribbon.Name = "Ribbon";
			Ribbon.Dock = DockStyle.Top;
			ribAppMenu = Ribbon.ApplicationMenu;
			ribQat = Ribbon.Qat;
			ribConfigToolBar = Ribbon.ConfigToolBar;

			ribSymbolLink = new RibbonSplitButton() { Name = "ribSymbolLink", ToolTip = "Symbol Link" };
			// the chart windows' trace (crosshair) link choice; shown by the windows that have a chart
			ribTraceLink = new RibbonSplitButton() { Name = "ribTraceLink", ToolTip = "Trace Link", Visible = false };
			ribNotifyBackfill = new RibbonButton() { Name = "ribNotifyBackfill", OwnerDraw = true };
			ribNotifyBackfill.DrawItem += ribNotifyBackfill_DrawItem;
			ribNotifyBackfill.MeasureItem += ribNotifyBackfill_MeasureItem;
			ribBtMinAll = new RibbonButton() { Name = "ribBtMinAll", Text = "Minimize All", ToolTip = "Minimize All Windows" };
			ribBtMinAll.Click += (s, e) => MTSettings.CurrentApp.MinimizeAllWindows();
			ribBtShowDashboard = new RibbonButton() { Name = "ribBtShowDashboard", ToolTip = "Show Dashboard" };
			ribBtShowDashboard.Click += ribBtShowDashboard_Click;
			ribShowRibbon = new RibbonToggleButton() { Name = "ribShowRibbon", ToolTip = "Show/Hide Ribbon" };
			ribShowRibbon.Click += ribShowRibbon_Click;
			ribBtShowTabs = new RibbonButton() { Name = "ribBtShowTabs", ToolTip = "Show Tabs" };
			ribBtShowTabs.Click += ribBtShowTabs_Click;
			ribBtHelp = new RibbonButton() { Name = "ribBtHelp", ToolTip = "Help" };
			ribBtHelp.Click += ribBtHelp_Click;
			ribConfigToolBar.Items.AddRange(new RibbonItem[] { ribSymbolLink, ribTraceLink, ribNotifyBackfill, ribBtMinAll, ribBtShowDashboard, ribShowRibbon, ribBtShowTabs, ribBtHelp });
			LockTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
			LockTip.LinkClicked += LockLabel_LinkClicked;

			Controls.Add(Ribbon);
			ResumeLayout(false);
		}
	}
}

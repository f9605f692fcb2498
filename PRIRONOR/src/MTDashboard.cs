using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// The tabs of the dashboard window.
	/// </summary>
	public enum DashboardTab
	{
		None,
		Dashboard,
		Sources,
		Windows
	}

	/// <summary>
	/// The dashboard window the floating logo opens: the tiles that open the program's windows
	/// (DashboardUC), the data sources (StreamerListGrid) and the open windows (WindowListGrid),
	/// one tab each. Its layout (MTLayoutLogo) is the first entry of a saved layout.
	/// </summary>
	public class MTDashboard : MTContentWindow
	{
		public DashboardUC dashboardUC;
		private readonly FloatingLogo logo;
		private readonly TabControl tabs = new TabControl();
		private readonly TabPage tabDashboard = new TabPage("Dashboard") { Name = "ribDASH" };
		private readonly TabPage tabSources = new TabPage("Sources") { Name = "ribSOURCES" };
		private readonly TabPage tabWindows = new TabPage("Windows") { Name = "ribWINDOWS" };

		public static new bool AllowMultipleInstancesSTRINGREF => false;

		public MTDashboard(FloatingLogo logo, MTLayoutLogo layout)
		{
			this.logo = logo;
			Text = "ChartPattern Trader - Dashboard";
			SaveSettings = false;

			dashboardUC = new DashboardUC() { Dock = DockStyle.Fill, ParentLogo = logo };
			tabDashboard.Controls.Add(dashboardUC);
			tabSources.Controls.Add(new StreamerListGrid() { Dock = DockStyle.Fill });
			WindowListGrid windowList = new WindowListGrid() { Dock = DockStyle.Fill };
			tabWindows.Controls.Add(windowList);
			windowList.Start(RegWinManager);
			FormClosed += (s, e) => windowList.CloseCleanup();
			tabs.TabPages.AddRange(new TabPage[] { tabDashboard, tabSources, tabWindows });
			tabs.Dock = DockStyle.Fill;
			Controls.Add(tabs);
			tabs.BringToFront();

			if (layout != null)
			{
				_layoutParams = SetParams(layout, true);
				InitSetParamsDone = true;
			}
		}

		/// <summary>
		/// A dashboard opened from a layout entry belongs to the running floating logo.
		/// </summary>
		public MTDashboard(MTLayoutBase layout) : this(MTSettings.CurrentApp.Logo, layout as MTLayoutLogo ?? new MTLayoutLogo(layout))
		{
		}

		public FloatingLogo Logo => logo;

		public override int DisplayGroup => DisplayGroups.App;

		protected override MTLayoutBase GetNewParamsObj()
		{
			return new MTLayoutLogo();
		}

		protected override MTLayoutBase GetParams()
		{
			MTLayoutLogo p = base.GetParams() as MTLayoutLogo;
			if (p == null) return null;
			p.CurrentTab = tabs.SelectedTab?.Name;
			logo?.SaveLogoParams(p);
			return dashboardUC.GetParams(p);
		}

		protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
		{
			MTLayoutLogo p = base.SetParams(value is MTLayoutLogo ? value : new MTLayoutLogo(value), InUIThread) as MTLayoutLogo;
			if (p == null) return null;
			dashboardUC.SetParams(p, InUIThread);
			if (!string.IsNullOrWhiteSpace(p.CurrentTab) && tabs.TabPages.ContainsKey(p.CurrentTab))
				tabs.SelectedTab = tabs.TabPages[p.CurrentTab];
			return p;
		}

		/// <summary>
		/// Brings a tab forward (None leaves the tab as it is).
		/// </summary>
		public void ShowTab(DashboardTab tab)
		{
			switch (tab)
			{
				case DashboardTab.Dashboard:
					tabs.SelectedTab = tabDashboard;
					break;
				case DashboardTab.Sources:
					tabs.SelectedTab = tabSources;
					break;
				case DashboardTab.Windows:
					tabs.SelectedTab = tabWindows;
					break;
			}
		}

		public bool MainAction(MTShortcuts.Action action, MTSymbol symbol)
		{
			return MainAction(action, symbol == null ? new List<MTSymbol>() : new List<MTSymbol>() { symbol });
		}
	}
}

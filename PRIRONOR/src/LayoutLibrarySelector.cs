/*
 * Lists the layout files in the app data folder and the recent layout files that still exist, lets
 * the user pick a screen, and loads the chosen layout. Show opens the window without blocking, on
 * the parent's UI thread. LoadSelected stores the screen choice, closes the window and schedules
 * the load, which adds the file to the recent list only if LoadLayout reports success.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The layout library: the layouts shipped with the program (AppDataPath) and the user's
	/// recent layouts; the chosen one is loaded (the screen chosen for it is remembered).
	/// </summary>
	public class LayoutLibrarySelector : Form
	{
		private readonly ListBox lstLayouts = new ListBox() { IntegralHeight = false, Dock = DockStyle.Fill };
		private readonly ComboBox cmbScreen = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Bottom };
		private readonly Button btLoad = new Button() { Text = "Load Layout", Dock = DockStyle.Bottom };

		/// <summary>
		/// Holds the file path for loading; ToString gives the ListBox its display text.
		/// </summary>
		private class LayoutChoice
		{
			public string File, Name;
			public override string ToString() => Name;
		}

		public LayoutLibrarySelector()
		{
			Text = "Layout Library";
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			ClientSize = new Size(320, 360);
			Controls.Add(lstLayouts);
			Controls.Add(cmbScreen);
			Controls.Add(btLoad);
			lstLayouts.DoubleClick += (s, e) => LoadSelected();
			btLoad.Click += (s, e) => LoadSelected();

			// Shipped layouts are sorted by full path; a missing folder simply lists none.
			if (Directory.Exists(MTSettings.AppDataPath))
				foreach (var f in Directory.GetFiles(MTSettings.AppDataPath, "*.layout").OrderBy(X => X))
					lstLayouts.Items.Add(new LayoutChoice() { File = f, Name = Path.GetFileNameWithoutExtension(f) });
			// A recent file that is also in the app data folder is listed twice, the second time
			// with the "Recent: " prefix.
			foreach (var r in MTSettings.GetRecentFiles(MTSettings.RecentFileType.Layout))
				if (File.Exists(r.FilePath)) lstLayouts.Items.Add(new LayoutChoice() { File = r.FilePath, Name = "Recent: " + Path.GetFileNameWithoutExtension(r.FilePath) });

			foreach (var screen in Screen.AllScreens) cmbScreen.Items.Add(screen.DeviceName);
			// A remembered device name that matches no current screen selects nothing, so the
			// first screen is taken instead.
			cmbScreen.SelectedItem = MTSettings.LayoutLibraryLastUsedScreenDeviceName;
			if (cmbScreen.SelectedIndex < 0 && cmbScreen.Items.Count > 0) cmbScreen.SelectedIndex = 0;
		}

		/// <summary>
		/// Opens the library at the point (screen coordinates) over the parent.
		/// </summary>
		public static void Show(Form parent, Point location)
		{
			Action open = () =>
			{
				var win = new LayoutLibrarySelector() { Location = location };
				win.Show(parent);
			};
			// The form is created on the parent's thread when called from another thread.
			if (parent != null && parent.InvokeRequired) parent.BeginInvoke(open);
			else open();
		}

		private void LoadSelected()
		{
			// Without a selected layout, neither the screen choice nor the load happens.
			if (!(lstLayouts.SelectedItem is LayoutChoice choice)) return;
			if (cmbScreen.SelectedItem is string screen) MTSettings.LayoutLibraryLastUsedScreenDeviceName = screen;
			string file = choice.File;
			Close();
			// The load runs 20 after the window has closed, using the path copied before Close.
			MTDelayedAction.DelayedAction(20, () =>
			{
				if (MTSettings.CurrentApp.LoadLayout(file)) MTSettings.RecentFileAdd(MTSettings.RecentFileType.Layout, file);
			}, "LayoutLibrarySelector.Load(" + file + ")");
		}
	}
}

/*
 * Shows the alert log in a list view, newest first, narrowed by a text filter on symbol or
 * description. On load it subscribes to the log's ItemsChanged, and closing the window
 * unsubscribes. Each change goes through a 200 ms delayed action that posts RefreshLog to the
 * window's thread. RefreshLog clears and rebuilds every row, tagging each row with its record.
 * Double click then uses that record to open a news story, the news window or an intraday chart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The log of triggered alerts (MTSettings.Alerts.AlertLog), newest first, with a text filter.
	/// A double click opens the alert's news story or the symbol's chart.
	/// </summary>
	public class AlertLogWindow : MTContentWindow
	{
		private readonly ListView lvLog = new ListView() { View = View.Details, FullRowSelect = true, HideSelection = false, Dock = DockStyle.Fill };
		// A panel, not a ToolStrip: Mono sizes a ToolStripTextBox to a pixel, and scrolling it while
		// its handle is made waits on the display, which other windows' threads hold.
		private readonly Panel toolStrip = new Panel() { Dock = DockStyle.Top, Height = 28 };
		private readonly TextBox txtFilter = new TextBox() { Bounds = new Rectangle(45, 3, 150, 21) };
		private readonly Button btClear = new Button() { Text = "Clear log", Bounds = new Rectangle(205, 2, 80, 24) };
		private MTAlertLog Log = null;
		/// <summary>
		/// Log_ItemsChanged hands each refresh to this delayed action rather than running
		/// RefreshLog directly.
		/// </summary>
		private readonly MTDelayedAction DelayedRefresh = new MTDelayedAction(200, "AlertLogWindow.Refresh");

		public AlertLogWindow() : this((MTLayoutBase)null) { }

		public AlertLogWindow(MTLayoutBase _layout) : base(_layout)
		{
			Text = "Alert Log";
			lvLog.Columns.Add("Time", 130);
			lvLog.Columns.Add("Symbol", 80);
			lvLog.Columns.Add("Alert", 130);
			lvLog.Columns.Add("Value", 80, HorizontalAlignment.Right);
			lvLog.Columns.Add("Description", 420);
			lvLog.DoubleClick += LvLog_DoubleClick;

			toolStrip.Controls.Add(new Label() { Text = "Filter:", AutoSize = true, Location = new Point(4, 6) });
			toolStrip.Controls.Add(txtFilter);
			toolStrip.Controls.Add(btClear);
			txtFilter.TextChanged += (s, e) => RefreshLog();
			btClear.Click += BtClear_Click;

			Controls.Add(lvLog);
			Controls.Add(toolStrip);
			// Docked controls lay out in reverse z-order, so bringing the list to front lets it
			// fill only the space below the top-docked panel.
			lvLog.BringToFront();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Log stays null without alert settings, and then RefreshLog and Clear do nothing.
			Log = MTSettings.Alerts?.AlertLog;
			if (Log != null) Log.ItemsChanged += Log_ItemsChanged;
			RefreshLog();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (Log != null) Log.ItemsChanged -= Log_ItemsChanged;
			base.OnFormClosed(e);
		}

		private void Log_ItemsChanged(object sender, EventArgs e)
		{
			// The refresh is posted through UIPost so the list is touched on the window's thread,
			// whatever thread raised the event.
			DelayedRefresh.ActionDelayedRestart(() => UIPost((a) => RefreshLog(), null));
		}

		private void RefreshLog()
		{
			// A delayed refresh can still arrive after the window is disposed.
			if (IsDisposed || Log == null) return;

			string filter = txtFilter.Text.Trim();
			var items = Log.GetItems().OrderByDescending(X => X.LogDT).ToList();
			// Matching is case-insensitive and anywhere in the text, so "aap" matches "AAPL"; an
			// empty or blank filter shows every record.
			if (filter.Length > 0)
				items = items.FindAll(X => (X.SymbolStr ?? "").IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0 || (X.Desc ?? "").IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) >= 0);

			var tc = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
			lvLog.BeginUpdate();
			lvLog.Items.Clear();
			foreach (var rec in items)
			{
				// The offset is reset for each row before being passed by ref to the converter.
				int? minutesOffset = null;
				var item = new ListViewItem(tc.UTCToLocal(rec.LogDT, ref minutesOffset).ToString(MTSettings.DateTimeFormat)) { Tag = rec };
				item.SubItems.Add(rec.Symbol?.DisplaySymbol ?? "");
				item.SubItems.Add(rec.AlertType.GetEnumString());
				item.SubItems.Add(rec.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
				item.SubItems.Add(rec.DescOneLine);
				// An empty highlight keeps the list's default text colour.
				if (!rec.HighlightColor.IsEmpty) item.ForeColor = rec.HighlightColor;
				lvLog.Items.Add(item);
			}
			lvLog.EndUpdate();
		}

		private void BtClear_Click(object sender, EventArgs e)
		{
			// Nothing is asked when there is nothing to clear.
			if (Log == null || Log.Count == 0) return;
			if (MessageBox.Show(this, "Clear the alert log?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
			Log.Clear();
		}

		private void LvLog_DoubleClick(object sender, EventArgs e)
		{
			// The Tag holds the record set in RefreshLog.
			if (lvLog.SelectedItems.Count == 0 || !(lvLog.SelectedItems[0].Tag is MTAlertLogRec rec)) return;

			if (rec.NewsItemID != 0)
			{
				var item = MTSettings.CurrentApp.SNEWS.GetNewsItem(rec.NewsItemID, false);
				if (item != null && !string.IsNullOrWhiteSpace(item.URL))
				{
					// URLs containing "::" go to OpenNewsCust and others to the external opener;
					// only a successful open marks the story read and stops here.
					if (item.URL.Contains("::") ? MTAlertManager.OpenNewsCust(item) : MTAlertManager.OpenExternalURL(item.URL))
					{
						item.IsRead = true;
						return;
					}
				}
				// If no story could be opened, the symbol's news window is shown instead.
				if (rec.Symbol != null) { MTSettings.ShowNewsWindow(rec.Symbol); return; }
			}
			// This line opens a chart only for a record with no news ID, because a record with a
			// news ID and a symbol has already returned.
			if (rec.Symbol != null) CreateInThread(typeof(ChartWindowIntraday), rec.Symbol);
		}
	}
}

/*
 * Shows a window listing new-high and new-low alert records from the shared alert log, newest
 * first, with highs in green and lows in red. The list is filtered by symbol text, high/low toggle
 * buttons, description and portfolio, and all of these are kept in the layout object LayoutHL. The
 * toolbar controls write into LayoutHL and rebuild the list. SetParams swaps in a new layout and
 * pushes its values into the controls, while GetParams copies them back out. Once the window
 * loads, changes to the log pass through a 250 ms delayed action and are posted to the UI thread
 * before the list is rebuilt.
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
	/// New highs and lows as they come in (MTSettings.Alerts.HLAlertLog, filled by
	/// MTAlertManager.AlertTriggedHighLow), newest first: highs in green, lows in red, filtered by
	/// symbol, description, portfolio and side as its layout (MTLayoutHiLoScroller) keeps them.
	/// </summary>
	public class HiLoScroller : MTContentWindow
	{
		private readonly ListView lvLog = new ListView() { View = View.Details, FullRowSelect = true, HideSelection = false, Dock = DockStyle.Fill };
		// A panel, not a ToolStrip: Mono sizes a ToolStripTextBox to a pixel, and scrolling it while
		// its handle is made waits on the display, which other windows' threads hold.
		private readonly Panel toolStrip = new Panel() { Dock = DockStyle.Top, Height = 28 };
		private readonly TextBox txtSymbol = new TextBox() { Bounds = new Rectangle(64, 3, 150, 21) };
		private readonly CheckBox btHigh = new CheckBox() { Text = "Highs", Appearance = Appearance.Button, Checked = true, Bounds = new Rectangle(222, 2, 60, 24) };
		private readonly CheckBox btLow = new CheckBox() { Text = "Lows", Appearance = Appearance.Button, Checked = true, Bounds = new Rectangle(286, 2, 60, 24) };
		/// <summary>
		/// Stays null until OnLoad, and RefreshLog does nothing while it is null, so the list is
		/// empty when there is no alert log.
		/// </summary>
		private HLAlertLog Log = null;
		/// <summary>
		/// Holds the live filter state. SetParams replaces this instance, so the toolbar handlers
		/// always write into the layout applied last.
		/// </summary>
		private MTLayoutHiLoScroller LayoutHL = new MTLayoutHiLoScroller();
		private readonly MTDelayedAction DelayedRefresh = new MTDelayedAction(250, "HiLoScroller.Refresh");

		public HiLoScroller() : this((MTLayoutBase)null) { }

		public HiLoScroller(MTLayoutBase _layout) : base(_layout)
		{
			Text = "New Highs / Lows";
			lvLog.Columns.Add("Time", 80);
			lvLog.Columns.Add("Symbol", 80);
			lvLog.Columns.Add("Price", 80, HorizontalAlignment.Right);
			lvLog.Columns.Add("", 60);
			lvLog.Columns.Add("Counts", 260);
			lvLog.DoubleClick += LvLog_DoubleClick;

			toolStrip.Controls.Add(new Label() { Text = "Symbols:", AutoSize = true, Location = new Point(4, 6) });
			toolStrip.Controls.Add(txtSymbol);
			toolStrip.Controls.Add(btHigh);
			toolStrip.Controls.Add(btLow);
			// Blank text clears the symbol filter by setting it to null; other text is trimmed and
			// upper-cased. Each edit refreshes at once rather than through DelayedRefresh.
			txtSymbol.TextChanged += (s, e) => { LayoutHL.FilterSymbol = string.IsNullOrWhiteSpace(txtSymbol.Text) ? null : txtSymbol.Text.Trim().ToUpperInvariant(); RefreshLog(); };
			btHigh.CheckedChanged += (s, e) => { LayoutHL.FilterShowHigh = btHigh.Checked; RefreshLog(); };
			btLow.CheckedChanged += (s, e) => { LayoutHL.FilterShowLow = btLow.Checked; RefreshLog(); };

			Controls.Add(lvLog);
			Controls.Add(toolStrip);
			// WinForms docks controls in reverse z-order, so bringing the fill-docked list to the
			// front makes it take only the space left below the top panel.
			lvLog.BringToFront();

			// Runs after the handlers are attached, so setting the controls writes the same values
			// back into the new layout. The refreshes this triggers return early because Log is
			// still null.
			if (_layout is MTLayoutHiLoScroller hl) SetParams(hl);
		}

		protected override MTLayoutBase GetNewParamsObj()
		{
			return new MTLayoutHiLoScroller() { AppVersion = MTSettings.AppVersion };
		}

		protected override MTLayoutBase GetParams()
		{
			var p = base.GetParams() as MTLayoutHiLoScroller;
			if (p != null)
			{
				p.FilterSymbol = LayoutHL.FilterSymbol;
				p.FilterDesc = LayoutHL.FilterDesc;
				p.FilterShowHigh = LayoutHL.FilterShowHigh;
				p.FilterShowLow = LayoutHL.FilterShowLow;
				p.FilterPortID = LayoutHL.FilterPortID;
				p.FontSizeIncrease = LayoutHL.FontSizeIncrease;
				p.ColorFullRow = LayoutHL.ColorFullRow;
				p.ColorSchemeID = LayoutHL.ColorSchemeID;
			}
			// When the base result is not this layout type, the base is asked again and its result
			// is returned without the filter fields.
			return p ?? base.GetParams();
		}

		protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
		{
			var p = base.SetParams(value, InUIThread);
			if (p is MTLayoutHiLoScroller hl)
			{
				LayoutHL = hl;
				txtSymbol.Text = hl.FilterSymbol ?? "";
				btHigh.Checked = hl.FilterShowHigh;
				btLow.Checked = hl.FilterShowLow;
				// Only a non-zero increase changes the font, with a floor of 6 points; for
				// example, 8.25 with an increase of -4 gives 4.25, which becomes 6.
				if (hl.FontSizeIncrease != 0) lvLog.Font = new Font(lvLog.Font.FontFamily, Math.Max(6f, lvLog.Font.Size + hl.FontSizeIncrease));
			}
			return p;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Log = MTSettings.Alerts?.HLAlertLog;
			if (Log != null) Log.ItemsChanged += Log_ItemsChanged;
			RefreshLog();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Detaches from the log so that later log changes no longer reach the closed window.
			if (Log != null) Log.ItemsChanged -= Log_ItemsChanged;
			base.OnFormClosed(e);
		}

		private void Log_ItemsChanged(object sender, EventArgs e)
		{
			// Each change goes through the delayed action, and the rebuild is then posted to the
			// UI thread, because the list view must be touched there.
			DelayedRefresh.ActionDelayedRestart(() => UIPost((a) => RefreshLog(), null));
		}

		private bool Passes(HLAlertLogRec rec, HashSet<string> symbols, HashSet<string> portSymbols)
		{
			// A record counts as a high if either high flag is set; every other alert type is
			// treated as a low.
			bool high = (rec.AlertType & (MTAlertType.NewHigh | MTAlertType.NewHigh52)) != 0;
			if (high && !LayoutHL.FilterShowHigh) return false;
			if (!high && !LayoutHL.FilterShowLow) return false;
			// A null set means that filter is off; when both sets are given, the symbol must be in
			// both.
			if (symbols != null && !symbols.Contains(rec.Symbol)) return false;
			if (portSymbols != null && !portSymbols.Contains(rec.Symbol)) return false;
			// The description filter is a case-insensitive substring match.
			if (!string.IsNullOrWhiteSpace(LayoutHL.FilterDesc) && rec.Desc.IndexOf(LayoutHL.FilterDesc, StringComparison.InvariantCultureIgnoreCase) < 0) return false;
			return true;
		}

		private void RefreshLog()
		{
			if (IsDisposed || Log == null) return;

			HashSet<string> symbols = string.IsNullOrWhiteSpace(LayoutHL.FilterSymbol) ? null : new HashSet<string>(MTUtil.ParseSymbolsToArray(LayoutHL.FilterSymbol));
			HashSet<string> portSymbols = null;
			// An unknown portfolio ID leaves the portfolio filter off instead of hiding every row.
			if (!string.IsNullOrWhiteSpace(LayoutHL.FilterPortID) && MTSettings.Portfolios != null && MTSettings.Portfolios.TryGetValue(LayoutHL.FilterPortID, out var port))
				portSymbols = new HashSet<string>(MTUtil.ParseSymbolsToArray(port.GetSymbolsString(false, false)));

			var tc = TimeConverterFactory.GetTimeConverter(MTSettings.DisplayTimeZoneID);
			// Filters first, then sorts newest first and keeps at most 1000 rows, so older matches
			// are dropped.
			var items = Log.GetItems().Where(X => Passes(X, symbols, portSymbols)).OrderByDescending(X => X.LogDT).Take(1000).ToList();
			// Suppresses redrawing while the whole list is cleared and refilled.
			lvLog.BeginUpdate();
			lvLog.Items.Clear();
			foreach (var rec in items)
			{
				bool high = (rec.AlertType & (MTAlertType.NewHigh | MTAlertType.NewHigh52)) != 0;
				int? minutesOffset = null;
				// The record is kept in Tag so that the double-click handler can find its symbol.
				var item = new ListViewItem(tc.UTCToLocal(rec.LogDT, ref minutesOffset).ToString(MTSettings.ShortTimeFormat)) { Tag = rec };
				item.SubItems.Add(rec.Symbol ?? "");
				item.SubItems.Add(rec.TriggerValue.ToString(MTSettings.PriceFormat, MiscUtil.AppCulture));
				item.SubItems.Add(high ? "HIGH" : "LOW");
				item.SubItems.Add(rec.DescOneLine);
				item.ForeColor = high ? Color.Green : Color.Red;
				lvLog.Items.Add(item);
			}
			lvLog.EndUpdate();
		}

		private void LvLog_DoubleClick(object sender, EventArgs e)
		{
			// Does nothing unless the first selected row carries a record with a non-blank symbol.
			if (lvLog.SelectedItems.Count == 0 || !(lvLog.SelectedItems[0].Tag is HLAlertLogRec rec) || string.IsNullOrWhiteSpace(rec.Symbol)) return;
			CreateInThread(typeof(ChartWindowIntraday), new MTSymbol(rec.Symbol));
		}
	}
}

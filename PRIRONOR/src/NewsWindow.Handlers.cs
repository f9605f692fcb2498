using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The news window's ribbon and filter-box handlers its designer wires, and its layout.
	/// </summary>
	public partial class NewsWindow
	{
		/// <summary>
		/// Stories asked for to open outside ("siteID::key" URL, news item ID) until they arrive.
		/// </summary>
		public static List<KeyVal> PendingCustNewsStories = new List<KeyVal>();

		static Cursor[] pinCursor = null;
		static object CursorLock = new object();
		Image _filterFadedImage = null;

		#region Layout
		protected override MTLayoutBase GetNewParamsObj()
		{
			return new MTLayoutNews() { AppVersion = MTSettings.AppVersion };
		}

		protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
		{
			MTLayoutBase p = base.SetParams(value, InUIThread);
			if (p is MTLayoutNews layout)
			{
				InLayoutLoad = true;
				try
				{
					if (layout.CurrentView != null) CurrentView = layout.CurrentView;
					ReadingPaneOn = layout.ReadingPaneOn;
					DoubleClickToViewHeadline = layout.DoubleClickToViewHeadline;
					WinSplitPercent = layout.WinSplitPercent;
					FontSizeIncrease = layout.FontSizeIncrease;
					string schemeID = layout.ColorSchemeID;
					if (!string.IsNullOrWhiteSpace(schemeID))
					{
						SymbolGrid.SetColorScheme(schemeID);
						HeadlineGrid.SetColorScheme(schemeID);
					}

					lock (CurrentFilterLock) CurrentFilter = layout.CurrentFilter;
					ribCheckSymbols.Checked = layout.CurrentFilter.Filter_SymbolOn;
					ribCheckHeadline.Checked = layout.CurrentFilter.Filter_HeadlineOn;
					ribCheckSource.Checked = layout.CurrentFilter.Filter_SourceOn;
					ribTextSymbols.Text = layout.CurrentFilter.Filter_SymbolText ?? "";
					ribTextHeadline.Text = layout.CurrentFilter.Filter_HeadlineText ?? "";
					ribTextSource.Text = layout.CurrentFilter.Filter_SourceText ?? "";

					c1SplitterBrowser.Visible = ReadingPaneOn;
					// A reused window is handed the symbol to show.
					if (IsLoaded && PerSymbolView && !string.IsNullOrWhiteSpace(layout.PassedSymbol))
						SelectSymbol(layout.PassedSymbol);
				}
				finally
				{
					InLayoutLoad = false;
				}
			}
			return p;
		}
		#endregion

		#region Ribbon: main tab
		private void ribBrowserShow_Click(object sender, EventArgs e)
		{
			ReadingPaneOn = sender == ribBrowserOn;
			ribBrowserOn.Pressed = ReadingPaneOn;
			ribBrowserOff.Pressed = !ReadingPaneOn;
			ribBTDoubleClickToOpen.Visible = ReadingPaneOn;
			c1SplitterBrowser.Visible = ReadingPaneOn;
			if (!ReadingPaneOn) SetURLAsync("about:blank");
			ResizeHeadlineGrid();
		}

		private void ribBTDoubleClickToOpen_Click(object sender, EventArgs e)
		{
			DoubleClickToViewHeadline = ribBTDoubleClickToOpen.Checked;
		}

		/// <summary>
		/// Every symbol's news counts as seen: the bulbs go out.
		/// </summary>
		private void ribClearAllBulbs_Click(object sender, EventArgs e)
		{
			MTSettings.CurrentApp.SNEWS.SetAllSymbolsRead();
			if (PerSymbolView)
			{
				for (int i = SymbolGrid.Rows.Fixed; i < SymbolGrid.Rows.Count; i++)
					UpdateRowImage(SymbolGrid.Rows[i]);
			}
		}

		/// <summary>
		/// Marks the shown news read: the current symbol's in the per-symbol view, all news
		/// otherwise.
		/// </summary>
		private void ribMarkAllRead_Click(object sender, EventArgs e)
		{
			string symbol = PerSymbolView ? CurrentSymbol?.Symbol : null;
			if (PerSymbolView && string.IsNullOrWhiteSpace(symbol)) return;

			MTSettings.CurrentApp.SNEWS.MarkAllAsRead(symbol);
			// MarkAllAsRead leaves the item cache as it was, so the items are read again.
			MTSettings.CurrentApp.SNEWS.ClearCache();
			if (symbol != null) MTSettings.CurrentApp.SNEWS.SetSymbolAsRead(symbol);
			HeadlineGrid.Invalidate();
		}

		/// <summary>
		/// Logs the active news sources in again.
		/// </summary>
		private void ribRestart_Click(object sender, EventArgs e)
		{
			foreach (string id in MTSettings.ActiveNewsSources.ToList())
			{
				var streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(id, null);
				streamer?.ForceRelogin();
			}
		}

		private void ribSettings_Click(object sender, EventArgs e)
		{
			MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsSourcesConfigure));
		}

		/// <summary>
		/// Keeps the filter edit box under the ribbon when the ribbon changes size.
		/// </summary>
		private void Ribbon_Resize(object sender, EventArgs e)
		{
			if (txtFilter.Visible) PlaceFilterBox();
		}
		#endregion

		#region Ribbon: filter tab
		private void ribCheckSymbols_CheckedChanged(object sender, EventArgs e)
		{
			if (InLayoutLoad) return;
			PopulateHeadlines(true);
		}

		/// <summary>
		/// A changed expression filters at once in the per-symbol view; the all-news view waits
		/// for the Filter button, since filtering all news takes a while.
		/// </summary>
		private void ribTextSymbols_TextChanged(object sender, EventArgs e)
		{
			if (InLayoutLoad) return;
			var box = sender as C1.Win.C1Ribbon.RibbonTextBox;
			if (box == ribTextSymbols && !ribCheckSymbols.Checked && box.Text.Length > 0) ribCheckSymbols.Checked = true;
			else if (box == ribTextHeadline && !ribCheckHeadline.Checked && box.Text.Length > 0) ribCheckHeadline.Checked = true;
			else if (box == ribTextSource && !ribCheckSource.Checked && box.Text.Length > 0) ribCheckSource.Checked = true;

			if (PerSymbolView) DelayedActionFilter.ActionDelayedRestart(() => PopulateHeadlines(true));
			else SetFilterButton(true, 0);
		}

		private void ribButFilter_Click(object sender, EventArgs e)
		{
			TextFilterClose(true);
			PopulateHeadlines(true);
		}

		/// <summary>
		/// Opens the multi-line box to edit the expression of the filter beside the button.
		/// </summary>
		private void ribEditSymbols_Click(object sender, EventArgs e)
		{
			var button = sender as C1.Win.C1Ribbon.RibbonButton;
			bool reopen = !(txtFilter.Visible && EditingButton == button);
			TextFilterClose(true);
			if (!reopen || button == null) return;

			EditingButton = button;
			EditingBox = button == ribEditHeadline ? ribTextHeadline : button == ribEditSource ? ribTextSource : ribTextSymbols;
			if (Ribbon.Minimized)
			{
				Ribbon.Minimized = false;
				txtFilter_RibbonWasMinimized = true;
			}
			txtFilter.Text = EditingBox.Text;
			PlaceFilterBox();
			txtFilter.Visible = true;
			txtFilter.BringToFront();
			txtFilter.Focus();
		}

		private void PlaceFilterBox()
		{
			txtFilter.Location = new Point(Math.Max(0, Ribbon.Left + 60), Ribbon.Bottom);
			txtFilter.Size = new Size(Math.Max(164, Math.Min(400, ClientSize.Width - txtFilter.Left - 10)), 80);
		}

		/// <summary>
		/// Enter takes the text (Shift+Enter starts a new line), Escape drops it.
		/// </summary>
		private void txtFilter_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				TextFilterClose(false);
				e.Handled = e.SuppressKeyPress = true;
			}
			else if (e.KeyCode == Keys.Enter && !e.Shift)
			{
				TextFilterClose(true);
				if (!PerSymbolView) PopulateHeadlines(true);
				e.Handled = e.SuppressKeyPress = true;
			}
		}

		private void txtFilter_Leave(object sender, EventArgs e)
		{
			TextFilterClose(true);
		}

		/// <summary>
		/// Hides the filter edit box; with apply its text goes to the ribbon box it edits.
		/// </summary>
		private void TextFilterClose(bool apply)
		{
			if (txtFilter == null || !txtFilter.Visible) return;

			var box = EditingBox;
			txtFilter.Visible = false;
			EditingBox = null;
			EditingButton = null;
			if (apply && box != null) box.Text = Regex.Replace(txtFilter.Text ?? "", @"\s*\r?\n\s*", " ").Trim();
			if (txtFilter_RibbonWasMinimized)
			{
				txtFilter_RibbonWasMinimized = false;
				Ribbon.Minimized = true;
			}
		}

		/// <summary>
		/// The Filter button: blue while an edited filter waits to be applied, the run's
		/// progress while filtering, faded once applied.
		/// </summary>
		private void SetFilterButton(bool pending, int percent)
		{
			if (_filterFadedImage == null) _filterFadedImage = new Bitmap(Properties.Resources.filter32x32fade);
			ribButFilter.Text = !pending && percent > 0 && percent < 100 ? $"{percent}%" : "Filter";
			ribButFilter.LargeImage = pending ? Properties.Resources.filter32x32blue : _filterFadedImage;
		}

		/// <summary>
		/// A filter run finished and its result is shown.
		/// </summary>
		private void FilterChanged()
		{
			SetFilterButton(false, 100);
			SetCaption();
		}
		#endregion

		/// <summary>
		/// The headline chosen for sharing, and its story for sites whose stories are fetched by
		/// key ("siteID::key").
		/// </summary>
		public class NewsItemShare
		{
			public string Headline;
			public string Source;
			public string Symbols;
			public string URL;
			public string Desc;
			public string TimestampStr;
			private string Story = null;

			/// <summary>
			/// Asks the news site for the story, for GetStory.
			/// </summary>
			public void RequestStory()
			{
				if (string.IsNullOrWhiteSpace(URL) || !URL.Contains("::")) return;
				if (URL.Contains("SELF::"))
				{
					Story = Desc;
					return;
				}
				var parts = URL.Split(new[] { "::" }, StringSplitOptions.None);
				if (parts.Length != 2) return;
				var streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(parts[0], null);
				if (streamer == null) return;
				streamer.Start();
				streamer.GetNewsStory(parts[1], OnGotStory);
			}

			private void OnGotStory(string sender, SubNotifyEventArgs e)
			{
				SubAndNotify.Current.Unsubscribe(sender, e.Key, OnGotStory);
				if (e.Data is string doc) Story = doc;
			}

			/// <summary>
			/// The story as plain text (empty until it has arrived).
			/// </summary>
			public string GetStory(ShareTypes shareType)
			{
				if (string.IsNullOrWhiteSpace(Story)) return "";
				string text = Regex.Replace(Story, @"<(br|p|/p|div|/div)[^>]*>", "\r\n", RegexOptions.IgnoreCase);
				text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", ""));
				return text.Trim();
			}
		}
	}

	/// <summary>
	/// Orders headline rows by the text or number in one column.
	/// </summary>
	public class CustNewsSorter : System.Collections.IComparer
	{
		private readonly C1.Win.C1FlexGrid.C1FlexGrid Grid;
		private readonly int Col;
		private readonly bool Descending;

		public CustNewsSorter(C1.Win.C1FlexGrid.C1FlexGrid grid, int col, C1.Win.C1FlexGrid.SortFlags order)
		{
			Grid = grid;
			Col = col;
			Descending = (order & C1.Win.C1FlexGrid.SortFlags.Descending) != 0;
		}

		public int Compare(object x, object y)
		{
			var a = (x as C1.Win.C1FlexGrid.Row)?[Col];
			var b = (y as C1.Win.C1FlexGrid.Row)?[Col];
			int r;
			if (a is IComparable ca && b != null && a.GetType() == b.GetType()) r = ca.CompareTo(b);
			else r = string.Compare(a?.ToString(), b?.ToString(), StringComparison.CurrentCultureIgnoreCase);
			return Descending ? -r : r;
		}
	}
}

/*
 * Reads result pages from the web address typed on each search tab. It lists the headline links
 * that hold the search text and pass the minimum date, plus the symbols those links name, filtered
 * by the tab's max price. SearchTab packs the controls of one tab, with index 0, 1 and 2 for the
 * controls suffixed 1, 2 and 4. btRun_Click fetches the pages and ParsePage pulls rows from them.
 * LastSymbols keeps each tab's symbols so ShowResults can filter them again when the max price
 * changes. The Symbol DL tab (controls suffixed 3) adds symbols from the lookup list to a
 * portfolio. GetParams and SetParams keep all tabs in the layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// Headline search: reads the result pages of a screener or news site (the URL of each tab,
	/// page after page up to Max), shows the headlines found and the symbols they name (those
	/// under the max price), and the Symbol DL tab fills a portfolio with the symbols of the
	/// chosen exchanges from the symbol lookup list.
	/// </summary>
	public partial class HeadlineSearch : MTContentWindow
	{
		#region Controls (HeadlineSearch.Designer.cs)
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Panel panel1;
		private PRIRONOR.RegWin.MTThemedComboBox cmbPriceUnder;
		private PRIRONOR.Trading.MTNumericEdit numMaxPrice1;
		private C1.Win.C1Input.C1Label labelMaxPrice1;
		private PRIRONOR.RegWin.MTThemedComboBox cmbURL1;
		private C1.Win.Calendar.C1DateEdit dateMinDate1;
		private PRIRONOR.Trading.MTNumericEdit numMaxPages1;
		private System.Windows.Forms.TextBox txtSearch1;
		private System.Windows.Forms.Button btRun1;
		private C1.Win.C1Input.C1Label labelScanner1URL1;
		private C1.Win.C1Input.C1Label labelMaxSymbols1;
		private C1.Win.C1Input.C1Label labelMinDate1;
		private C1.Win.C1Input.C1Label labelSearch1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private C1.Win.C1Command.C1DockingTab Tabs;
		private C1.Win.C1Command.C1DockingTabPage tabPageFinViz;
		private C1.Win.C1Command.C1DockingTabPage tabPageDocohNEWS;
		private System.Windows.Forms.Panel panel2;
		private C1.Win.C1Input.C1TextBox txtLoginPassword2;
		private C1.Win.C1Input.C1TextBox txtLoginID2;
		private C1.Win.C1Input.C1Label labelPassword2;
		private C1.Win.C1Input.C1Label labelUsername2;
		private PRIRONOR.Trading.MTNumericEdit numMaxPrice2;
		private C1.Win.C1Input.C1Label labelMaxPrice2;
		private System.Windows.Forms.TextBox txtSearch2;
		private C1.Win.C1Input.C1Label labelSearch2;
		private PRIRONOR.RegWin.MTThemedComboBox cmbURL2;
		private C1.Win.Calendar.C1DateEdit dateMinDate2;
		private PRIRONOR.Trading.MTNumericEdit numMaxPages2;
		private System.Windows.Forms.Button btRun2;
		private C1.Win.C1Input.C1Label labelScanner1URL2;
		private C1.Win.C1Input.C1Label labelMaxPages2;
		private C1.Win.C1Input.C1Label labMinDate2;
		private C1.Win.C1Command.C1DockingTabPage tabPageDocohFILINGS;
		private C1.Win.C1SplitContainer.C1SplitterPanel splitResultsRaw;
		private System.Windows.Forms.TextBox txtResults;
		private C1.Win.C1SplitContainer.C1SplitterPanel splitResultsSymbols;
		private BaseGrid GridSymbols;
		private C1.Win.C1SplitContainer.C1SplitterPanel splitResultsBrowser;
		private System.Windows.Forms.Panel panel4;
		private PRIRONOR.Trading.MTNumericEdit numScrollUnits;
		private C1.Win.C1Input.C1TextBox txtLoginPassword4;
		private C1.Win.C1Input.C1TextBox txtLoginID4;
		private C1.Win.C1Input.C1Label labelPassword4;
		private C1.Win.C1Input.C1Label labelUsername4;
		private PRIRONOR.Trading.MTNumericEdit numMaxPrice4;
		private C1.Win.C1Input.C1Label labelMaxPrice4;
		private System.Windows.Forms.TextBox txtSearch4;
		private C1.Win.C1Input.C1Label labelSearch4;
		private PRIRONOR.RegWin.MTThemedComboBox cmbURL4;
		private C1.Win.Calendar.C1DateEdit dateMinDate4;
		private PRIRONOR.Trading.MTNumericEdit numMaxPages4;
		private System.Windows.Forms.Button btRun4;
		private C1.Win.C1Input.C1Label labelScannerURL4;
		private C1.Win.C1Input.C1Label labelMaxPages4;
		private C1.Win.C1Input.C1Label labelMinDate4;
		private PRIRONOR.RegWin.C1VisualCheckBox btBrowserResultsOnRight;
		private C1.Win.C1Command.C1DockingTabPage tabPageSymbolDL;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.Panel panel3;
		private PRIRONOR.Trading.MTNumericEdit numMinPrice3;
		private PRIRONOR.RegWin.MTThemedComboBox cmbTargetPort;
		private C1.Win.C1Input.C1TextBox txtLoginPassword3;
		private C1.Win.C1Input.C1TextBox txtLoginID3;
		private PRIRONOR.Trading.MTNumericEdit numMaxPrice3;
		private C1.Win.C1Input.C1CheckBox cbAMEX3;
		private C1.Win.C1Input.C1CheckBox cbNYSE3;
		private C1.Win.C1Input.C1CheckBox cbNASDAQ3;
		private C1.Win.C1Input.C1Label labelMaxSymbols3;
		private PRIRONOR.Trading.MTNumericEdit numMaxSymbols3;
		private System.Windows.Forms.Button btRun3;
		private C1.Win.C1Input.C1Label labelPrice3;
		private C1.Win.C1Input.C1Label labelSendToPort3;
		private C1.Win.C1Input.C1Label labelPassword3;
		private C1.Win.C1Input.C1Label labelUsername3;
		private C1.Win.C1SplitContainer.C1SplitContainer splitResults;
		/// <summary>
		/// Created here rather than by the designer; the constructor places it on the news tab
		/// page, and it is the results box of tab 1.
		/// </summary>
		private TextBox txtResults2 = new TextBox() { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
		/// <summary>
		/// Created in the constructor and docked into the browser split panel; only tab 2's run
		/// loads a page into it.
		/// </summary>
		private PRIRONOR.Browser.MTWebBrowser Browser;
		#endregion

		/// <summary>The symbols each search tab found last (tab index), for refiltering on a new max price.</summary>
		private readonly Dictionary<int, List<string>> LastSymbols = new Dictionary<int, List<string>>();
		/// <summary>
		/// The last layout applied. It also holds values with no control of their own, such as the
		/// font change and the saved target portfolio.
		/// </summary>
		private MTLayoutHeadlineSearch HSLayout = new MTLayoutHeadlineSearch();
		/// <summary>
		/// Only one run is active: each RUN cancels the one before it, and a cancelled run drops
		/// its results.
		/// </summary>
		private CancellationTokenSource RunCancel = null;

		public HeadlineSearch() : this((MTLayoutBase)null) { }

		public HeadlineSearch(MTLayoutBase _layout) : base(_layout)
		{
			bool useLockObj = MTManagedWindow.UseC1Lock;
			// When the shared lock is in use, control creation is held under it.
			if (useLockObj) Monitor.Enter(MTManagedWindow.C1Lock);
			try
			{
				InitializeComponent();
				tabPageDocohNEWS.Controls.Add(txtResults2);
				txtResults2.BringToFront();
				Browser = new PRIRONOR.Browser.MTWebBrowser() { Dock = DockStyle.Fill, Name = "Browser" };
				splitResultsBrowser.Controls.Add(Browser);
			}
			finally
			{
				if (useLockObj) Monitor.Exit(MTManagedWindow.C1Lock);
			}

			// Design mode stops before the grid setup and layout loading.
			if (DesignTimeHelper.IsInDesignMode) return;

			GridSymbols.Cols.Count = 1;
			GridSymbols.Cols[0].Name = "SYMBOL";
			// Row 0 is the header; symbols start at row 1.
			GridSymbols[0, 0] = "Symbol";
			GridSymbols.DoubleClick += GridSymbols_DoubleClick;
			// Editable combos, so a new address can be typed besides the history entries.
			foreach (var cmb in new[] { cmbURL1, cmbURL2, cmbURL4 }) cmb.DropDownStyle = ComboBoxStyle.DropDown;

			if (_layout is MTLayoutHeadlineSearch hs) SetParams(hs);
		}

		#region Layout
		protected override MTLayoutBase GetNewParamsObj()
		{
			return new MTLayoutHeadlineSearch() { AppVersion = MTSettings.AppVersion };
		}

		protected override MTLayoutBase GetParams()
		{
			var p = base.GetParams() as MTLayoutHeadlineSearch;
			// A layout of another type comes back from a new base call without the search
			// settings.
			if (p == null) return base.GetParams();
			p.SelectedTab = Tabs.SelectedIndex;
			p.SearchURL1 = cmbURL1.Text; p.SearchText1 = txtSearch1.Text; p.SearchURLHistory1 = History(cmbURL1);
			p.SearchURL2 = cmbURL2.Text; p.SearchURLHistory2 = History(cmbURL2);
			p.SearchURL4 = cmbURL4.Text; p.SearchURLHistory4 = History(cmbURL4);
			// A value that does not convert keeps what the layout held; see ToInt.
			p.SearchMaxPages1 = ToInt(numMaxPages1.Value, p.SearchMaxPages1);
			p.SearchMaxPages2 = ToInt(numMaxPages2.Value, p.SearchMaxPages2);
			p.SearchMaxPages4 = ToInt(numMaxPages4.Value, p.SearchMaxPages4);
			p.LoginID2 = txtLoginID2.Text; p.LoginPassword2 = txtLoginPassword2.Text;
			p.LoginID3 = txtLoginID3.Text; p.LoginPassword3 = txtLoginPassword3.Text;
			p.LoginID4 = txtLoginID4.Text; p.LoginPassword4 = txtLoginPassword4.Text;
			p.ParamNASDAQ = cbNASDAQ3.Checked; p.ParamNYSE = cbNYSE3.Checked; p.ParamAMEX = cbAMEX3.Checked;
			p.ParamMaxSymbols = ToInt(numMaxSymbols3.Value, p.ParamMaxSymbols);
			p.ParamMinPrice = ToDec(numMinPrice3.Value, p.ParamMinPrice);
			p.ParamMaxPrice = ToDec(numMaxPrice3.Value, p.ParamMaxPrice);
			// With no portfolio chosen, the last saved target is kept.
			p.ParamTargetPortID = (cmbTargetPort.SelectedItem as PortChoice)?.PortID ?? HSLayout.ParamTargetPortID;
			p.filingsSplitResultsOnRight = btBrowserResultsOnRight.Checked;
			p.filingsSplitRatio1 = splitResultsRaw.SizeRatio; p.filingsSplitRatio2 = splitResultsSymbols.SizeRatio; p.filingsSplitRatio3 = splitResultsBrowser.SizeRatio;
			p.BrowserAutoScrollUnits = ToInt(numScrollUnits.Value, p.BrowserAutoScrollUnits);
			// No control holds this, so it comes from HSLayout.
			p.FontSizeIncrease = HSLayout.FontSizeIncrease;
			return p;
		}

		protected override MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
		{
			var p = base.SetParams(value, InUIThread);
			if (p is MTLayoutHeadlineSearch hs)
			{
				HSLayout = hs;
				SetHistory(cmbURL1, hs.SearchURLHistory1, hs.SearchURL1);
				SetHistory(cmbURL2, hs.SearchURLHistory2, hs.SearchURL2);
				SetHistory(cmbURL4, hs.SearchURLHistory4, hs.SearchURL4);
				txtSearch1.Text = hs.SearchText1 ?? "";
				numMaxPages1.Value = (decimal)hs.SearchMaxPages1;
				numMaxPages2.Value = (decimal)hs.SearchMaxPages2;
				numMaxPages4.Value = (decimal)hs.SearchMaxPages4;
				txtLoginID2.Text = hs.LoginID2 ?? ""; txtLoginPassword2.Text = hs.LoginPassword2 ?? "";
				txtLoginID3.Text = hs.LoginID3 ?? ""; txtLoginPassword3.Text = hs.LoginPassword3 ?? "";
				txtLoginID4.Text = hs.LoginID4 ?? ""; txtLoginPassword4.Text = hs.LoginPassword4 ?? "";
				cbNASDAQ3.Checked = hs.ParamNASDAQ; cbNYSE3.Checked = hs.ParamNYSE; cbAMEX3.Checked = hs.ParamAMEX;
				numMaxSymbols3.Value = (decimal)hs.ParamMaxSymbols;
				numMinPrice3.Value = hs.ParamMinPrice;
				numMaxPrice3.Value = hs.ParamMaxPrice;
				// One saved date fills all three min-date boxes; DateTime.MinValue means no date
				// was saved.
				if (hs.ParamDate > DateTime.MinValue) { dateMinDate1.Value = hs.ParamDate; dateMinDate2.Value = hs.ParamDate; dateMinDate4.Value = hs.ParamDate; }
				btBrowserResultsOnRight.Checked = hs.filingsSplitResultsOnRight;
				// Setting Checked in code does not apply the docking, so the click handler is
				// called directly.
				btBrowserResultsOnRight_Click(btBrowserResultsOnRight, EventArgs.Empty);
				if (hs.filingsSplitRatio1 > 0) splitResultsRaw.SizeRatio = hs.filingsSplitRatio1;
				if (hs.filingsSplitRatio2 > 0) splitResultsSymbols.SizeRatio = hs.filingsSplitRatio2;
				numScrollUnits.Value = (decimal)hs.BrowserAutoScrollUnits;
				// A saved index outside the current tab count is ignored.
				if (hs.SelectedTab >= 0 && hs.SelectedTab < Tabs.TabPages.Count) Tabs.SelectedIndex = hs.SelectedTab;
				// Filled after HSLayout is set, so the saved target portfolio is selected.
				FillPortfolios();
			}
			return p;
		}

		private static string History(ComboBox cmb)
		{
			// Joins the typed text, if new, before the history entries, keeping at most 20. With
			// items a and b and text c the result is "c\na\nb".
			var items = cmb.Items.Cast<object>().Select(X => X.ToString()).ToList();
			if (!string.IsNullOrWhiteSpace(cmb.Text) && !items.Contains(cmb.Text)) items.Insert(0, cmb.Text);
			return string.Join("\n", items.Take(20));
		}

		private static void SetHistory(ComboBox cmb, string history, string current)
		{
			// Blank history lines are skipped, and the text is set last, so it need not be in the
			// list.
			cmb.Items.Clear();
			if (!string.IsNullOrWhiteSpace(history))
				foreach (var h in history.Split('\n').Where(X => !string.IsNullOrWhiteSpace(X))) cmb.Items.Add(h);
			cmb.Text = current ?? "";
		}

		/// <summary>
		/// Null, or a value Convert cannot handle, gives the default instead of throwing.
		/// </summary>
		private static int ToInt(object v, int def) { try { return v == null ? def : Convert.ToInt32(v); } catch (Exception) { return def; } }
		private static decimal ToDec(object v, decimal def) { try { return v == null ? def : Convert.ToDecimal(v); } catch (Exception) { return def; } }
		#endregion

		#region Search tabs
		private class SearchTab
		{
			public int Index;
			public ComboBox URL;
			public TextBox Search;
			public PRIRONOR.Trading.MTNumericEdit MaxPages;
			public PRIRONOR.Trading.MTNumericEdit MaxPrice;
			public C1.Win.Calendar.C1DateEdit MinDate;
			public C1.Win.C1Input.C1TextBox LoginID;
			public C1.Win.C1Input.C1TextBox Password;
			public TextBox Results;
			public Button Run;
		}

		private SearchTab GetTab(object sender)
		{
			// A new SearchTab is built on each call. Tab 0 has no login fields, so LoginID stays
			// null there. A sender outside these controls gives null.
			if (sender == btRun1 || sender == numMaxPrice1) return new SearchTab { Index = 0, URL = cmbURL1, Search = txtSearch1, MaxPages = numMaxPages1, MaxPrice = numMaxPrice1, MinDate = dateMinDate1, Results = textBox1, Run = btRun1 };
			if (sender == btRun2 || sender == numMaxPrice2) return new SearchTab { Index = 1, URL = cmbURL2, Search = txtSearch2, MaxPages = numMaxPages2, MaxPrice = numMaxPrice2, MinDate = dateMinDate2, LoginID = txtLoginID2, Password = txtLoginPassword2, Results = txtResults2, Run = btRun2 };
			// The filings tab page maps to tab 2 as well, but btRun_Click does not run for it.
			if (sender == btRun4 || sender == numMaxPrice4 || sender == tabPageDocohFILINGS) return new SearchTab { Index = 2, URL = cmbURL4, Search = txtSearch4, MaxPages = numMaxPages4, MaxPrice = numMaxPrice4, MinDate = dateMinDate4, LoginID = txtLoginID4, Password = txtLoginPassword4, Results = txtResults, Run = btRun4 };
			return null;
		}

		/// <summary>
		/// RUN: reads the tab's URL page by page (page 2 on: the "r" offset of 20-row pages, or
		/// "page=N") and lists the headlines that hold the search text and are not older than the
		/// min date, and the symbols named.
		/// </summary>
		private async void btRun_Click(object sender, EventArgs e)
		{
			var tab = GetTab(sender);
			if (tab == null) return;
			// The filings tab page runs only from its own button.
			if (sender == tabPageDocohFILINGS) return;

			string url = tab.URL.Text.Trim();
			// Only absolute http or https addresses are fetched.
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				tab.Results.Text = "Enter the http(s) address of the search page.";
				return;
			}
			// A new address goes to the front of the history.
			if (!tab.URL.Items.Contains(url)) tab.URL.Items.Insert(0, url);

			RunCancel?.Cancel();
			RunCancel = new CancellationTokenSource();
			var token = RunCancel.Token;

			// At least one page is read, even when the box is empty or zero.
			int maxPages = Math.Max(1, ToInt(tab.MaxPages.Value, 1));
			string search = tab.Search.Text.Trim();
			// A box without a date gives DateTime.MinValue, which turns date filtering off in
			// ParsePage.
			DateTime minDate = tab.MinDate.Value is DateTime d ? d.Date : DateTime.MinValue;
			// Credentials are sent only on tabs with login fields and a non-blank ID.
			var credentials = (tab.LoginID != null && !string.IsNullOrWhiteSpace(tab.LoginID.Text)) ? new NetworkCredential(tab.LoginID.Text, tab.Password.Text) : null;

			tab.Run.Enabled = false;
			tab.Results.Text = $"Reading {url} ...";
			var headlines = new List<string>();
			var symbols = new List<string>();
			try
			{
				// The client and handler are disposed after the last page.
				using (var handler = new HttpClientHandler() { Credentials = credentials })
				using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) })
				{
					client.DefaultRequestHeaders.UserAgent.ParseAdd(MTSettings.AppUserAgent);
					for (int page = 1; page <= maxPages && !token.IsCancellationRequested; page++)
					{
						// ConfigureAwait(true) resumes on the UI thread, so the controls may be
						// touched after each await.
						var response = await client.GetAsync(PageURL(url, page), token).ConfigureAwait(true);
						// A page past the last one ends the results; a failing first page is an error.
						if (!response.IsSuccessStatusCode)
						{
							if (page == 1) headlines.Add($"ERROR: {(int)response.StatusCode} {response.ReasonPhrase}");
							break;
						}
						string html = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
						// Page growth is measured over headlines and symbols together.
						int before = headlines.Count + symbols.Count;
						ParsePage(html, search, minDate, headlines, symbols);
						// Only the first page of tab 2 goes into the browser.
						if (page == 1 && tab.Index == 2 && Browser.IsInitialized) Browser.SetDocumentText(html);
						// A page that adds nothing new is the end of the results.
						if (headlines.Count + symbols.Count == before) break;
					}
				}
			}
			catch (Exception ex)
			{
				// A failed run keeps any headlines already found and adds the error text as a
				// line.
				headlines.Add("ERROR: " + ex.Message);
			}
			finally
			{
				if (!IsDisposed) tab.Run.Enabled = true;
			}
			// A cancelled run was replaced or the window closed, so its results are not shown.
			if (IsDisposed || token.IsCancellationRequested) return;

			// Pages may repeat symbols; only distinct ones are kept.
			LastSymbols[tab.Index] = symbols.Distinct().ToList();
			ShowResults(tab, headlines);
		}

		private static string PageURL(string url, int page)
		{
			if (page <= 1) return url;
			// With an "r" parameter, page N asks for row (N-1)*20+1: for page 3, "r=1" becomes
			// "r=41".
			if (Regex.IsMatch(url, @"[?&]r=\d+")) return Regex.Replace(url, @"([?&]r=)\d+", m => m.Groups[1].Value + ((page - 1) * 20 + 1));
			// With a page parameter, its value is replaced, so page 3 gives "page=3".
			if (Regex.IsMatch(url, @"[?&]page=\d+")) return Regex.Replace(url, @"([?&]page=)\d+", m => m.Groups[1].Value + page);
			// Otherwise a page parameter is appended: "x?a=1" at page 2 becomes "x?a=1&page=2".
			return url + (url.Contains("?") ? "&" : "?") + "page=" + page;
		}

		/// <summary>
		/// Group 1 is the link target and group 2 the inner HTML; Singleline lets a link span
		/// lines.
		/// </summary>
		private static readonly Regex RxAnchor = new Regex(@"<a\b[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		/// <summary>
		/// Takes the symbol from a t, s, symbol or ticker query value, or from the segment after a
		/// quote, symbol, ticker or stock(s) path. It matches a letter followed by up to nine
		/// letters, digits, dots or dashes.
		/// </summary>
		private static readonly Regex RxSymbolHref = new Regex(@"(?:[?&](?:t|s|symbol|ticker)=|/(?:quote|symbol|ticker|stocks?)/)([A-Za-z][A-Za-z0-9.\-]{0,9})\b", RegexOptions.IgnoreCase);
		/// <summary>
		/// Matches a four-digit-year date with dashes, or a three-letter capitalised word followed
		/// by two dash-separated two-digit groups.
		/// </summary>
		private static readonly Regex RxDate = new Regex(@"\b(\d{4}-\d{2}-\d{2}|[A-Z][a-z]{2}-\d{2}-\d{2})\b");

		/// <summary>
		/// Headlines are the texts of links that point at no symbol; symbols come from links to a
		/// quote/symbol page. A headline is kept when it holds the search text and no date before
		/// the min date stands in its row.
		/// </summary>
		private static void ParsePage(string html, string search, DateTime minDate, List<string> headlines, List<string> symbols)
		{
			// The page is cut at each opening tr, li or article tag; each piece runs from one tag
			// to the next, and the first piece is whatever comes before any.
			foreach (var row in Regex.Split(html, @"<tr\b|<li\b|<article\b", RegexOptions.IgnoreCase))
			{
				DateTime rowDate = DateTime.MinValue;
				var dm = RxDate.Match(row);
				// Only the first date in the row counts; if it does not parse, the row is treated
				// as undated.
				if (dm.Success) DateTime.TryParse(dm.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out rowDate);
				// Undated rows are always kept.
				if (minDate > DateTime.MinValue && rowDate > DateTime.MinValue && rowDate < minDate) continue;

				var rowSymbols = new List<string>();
				var rowHeadlines = new List<string>();
				foreach (Match a in RxAnchor.Matches(row))
				{
					var sm = RxSymbolHref.Match(a.Groups[1].Value);
					// Tags inside the link are removed and entities decoded before the length
					// check.
					string text = WebUtility.HtmlDecode(Regex.Replace(a.Groups[2].Value, "<[^>]+>", "")).Trim();
					// A link to a symbol is never a headline, whatever its text; headlines need
					// more than 20 characters.
					if (sm.Success) rowSymbols.Add(sm.Groups[1].Value.ToUpperInvariant());
					else if (text.Length > 20) rowHeadlines.Add(text);
				}
				foreach (var h in rowHeadlines)
				{
					if (search.Length > 0 && h.IndexOf(search, StringComparison.InvariantCultureIgnoreCase) < 0) continue;
					// Built as: the date (when known) and two spaces, then the headline, then the
					// row's distinct symbols in brackets.
					string line = (rowDate > DateTime.MinValue ? rowDate.ToString("yyyy-MM-dd") + "  " : "") + h + (rowSymbols.Count > 0 ? "  [" + string.Join(",", rowSymbols.Distinct()) + "]" : "");
					// Repeats across rows and pages are dropped, which lets a repeated page count
					// as adding nothing.
					if (!headlines.Contains(line)) headlines.Add(line);
				}
				// The row's symbols count when there is no search text, when one of its headlines
				// matched, or when the row has no headlines.
				if (search.Length == 0 || rowHeadlines.Any(h => h.IndexOf(search, StringComparison.InvariantCultureIgnoreCase) >= 0) || rowHeadlines.Count == 0)
					symbols.AddRange(rowSymbols);
			}
		}

		/// <summary>
		/// Symbols over the tab's max price (where a price is known) are left out.
		/// </summary>
		private List<string> FilterByPrice(IEnumerable<string> symbols, PRIRONOR.Trading.MTNumericEdit maxPrice)
		{
			decimal max = ToDec(maxPrice.Value, 0m);
			// Zero or empty means no price limit.
			if (max <= 0) return symbols.ToList();
			return symbols.Where(s =>
			{
				var sd = MTSettings.CurrentApp.SDATA.FindSymbolItem(s, true);
				// Symbols with no data, or a last price of 0, are kept.
				return sd == null || sd.Last == 0 || (decimal)sd.Last <= max;
			}).ToList();
		}

		private void ShowResults(SearchTab tab, List<string> headlines)
		{
			// Filters the tab's stored symbols, not the headline brackets.
			var symbols = FilterByPrice(LastSymbols.TryGetValue(tab.Index, out var l) ? l : new List<string>(), tab.MaxPrice);
			var sb = new StringBuilder();
			// Layout: a counts line, the symbols line when any, a blank line, then one headline
			// per line. numMaxPrice_TextChanged relies on the blank line.
			sb.AppendLine($"{headlines.Count} headline(s), {symbols.Count} symbol(s)");
			if (symbols.Count > 0) sb.AppendLine(string.Join(", ", symbols));
			sb.AppendLine();
			foreach (var h in headlines) sb.AppendLine(h);
			tab.Results.Text = sb.ToString();

			if (tab.Index == 2)
			{
				// Only tab 2 fills the grid, one symbol per row after the header.
				GridSymbols.Rows.Count = 1 + symbols.Count;
				for (int i = 0; i < symbols.Count; i++) GridSymbols[i + 1, 0] = symbols[i];
			}
		}

		private void numMaxPrice_TextChanged(object sender, EventArgs e)
		{
			var tab = GetTab(sender);
			// Nothing is redone before the tab has run once.
			if (tab == null || !LastSymbols.ContainsKey(tab.Index)) return;
			// The headlines stay; only the symbol list follows the new max price.
			var lines = tab.Results.Lines.SkipWhile(X => !string.IsNullOrEmpty(X)).Skip(1).ToList();
			ShowResults(tab, lines);
		}

		private void numMinPrice_TextChanged(object sender, EventArgs e)
		{
			// Kept in HSLayout as soon as it changes.
			HSLayout.ParamMinPrice = ToDec(numMinPrice3.Value, HSLayout.ParamMinPrice);
		}

		private void cmbURL2_TextChanged(object sender, EventArgs e)
		{
			// Only the URL's form is checked here; btRun_Click also checks the scheme.
			btRun2.Enabled = Uri.IsWellFormedUriString(cmbURL2.Text.Trim(), UriKind.Absolute);
		}

		private void cmbURL4_TextChanged(object sender, EventArgs e)
		{
			btRun4.Enabled = Uri.IsWellFormedUriString(cmbURL4.Text.Trim(), UriKind.Absolute);
		}

		/// <summary>
		/// Results beside the browser instead of above it.
		/// </summary>
		private void btBrowserResultsOnRight_Click(object sender, EventArgs e)
		{
			HSLayout.filingsSplitResultsOnRight = btBrowserResultsOnRight.Checked;
			// Checked docks the results panels on the left, otherwise on top.
			var dock = btBrowserResultsOnRight.Checked ? C1.Win.C1SplitContainer.PanelDockStyle.Left : C1.Win.C1SplitContainer.PanelDockStyle.Top;
			splitResultsRaw.Dock = dock;
			splitResultsSymbols.Dock = dock;
		}

		/// <summary>
		/// How far the browser scrolls per step (pixels).
		/// </summary>
		private void numScrollUnits_ValueChanged(object sender, EventArgs e)
		{
			HSLayout.BrowserAutoScrollUnits = ToInt(numScrollUnits.Value, HSLayout.BrowserAutoScrollUnits);
			// Scrolls once by the new amount, and only once the browser is ready; the script task
			// is not awaited.
			if (Browser.IsInitialized) _ = Browser.ExecuteScriptAsync($"window.scrollBy(0,{HSLayout.BrowserAutoScrollUnits});");
		}

		private void GridSymbols_DoubleClick(object sender, EventArgs e)
		{
			// A double click on the header row does nothing.
			if (GridSymbols.Row < GridSymbols.Rows.Fixed) return;
			string sym = GridSymbols[GridSymbols.Row, 0] as string;
			// Opens an intraday chart window for the symbol.
			if (!string.IsNullOrWhiteSpace(sym)) CreateInThread(typeof(ChartWindowIntraday), new MTSymbol(sym));
		}
		#endregion

		#region Symbol DL
		private class PortChoice
		{
			public string PortID, Name;
			/// <summary>
			/// The combo shows the name.
			/// </summary>
			public override string ToString() => Name;
		}

		private void FillPortfolios()
		{
			cmbTargetPort.Items.Clear();
			if (MTSettings.Portfolios == null) return;
			// Sorted by name; the entry matching the saved target is selected.
			foreach (var p in MTSettings.Portfolios.Values.OrderBy(X => X.Name))
			{
				var choice = new PortChoice { PortID = p.PortID, Name = p.Name };
				cmbTargetPort.Items.Add(choice);
				if (p.PortID == HSLayout.ParamTargetPortID) cmbTargetPort.SelectedItem = choice;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Fills the list if SetParams did not, which is the case when no layout was given.
			if (cmbTargetPort.Items.Count == 0) FillPortfolios();
		}

		/// <summary>
		/// Puts the symbols of the checked exchanges (symbol lookup list) whose price is within
		/// the range into the chosen portfolio, up to the max count.
		/// </summary>
		private void btRun3_Click(object sender, EventArgs e)
		{
			var choice = cmbTargetPort.SelectedItem as PortChoice;
			// Stops when no portfolio is chosen or its ID is no longer among the portfolios.
			if (choice == null || MTSettings.Portfolios == null || !MTSettings.Portfolios.TryGetValue(choice.PortID, out PortfolioBase port))
			{
				textBox3.Text = "Select the portfolio to send the symbols to.";
				return;
			}
			var exchanges = new List<string>();
			if (cbNASDAQ3.Checked) exchanges.Add("NASDAQ");
			if (cbNYSE3.Checked) exchanges.Add("NYSE");
			if (cbAMEX3.Checked) exchanges.Add("AMEX");
			if (exchanges.Count == 0)
			{
				textBox3.Text = "Check at least one exchange.";
				return;
			}

			// Zero means no limit; for the max price that holds only when it is 0 or less, as
			// checked below.
			decimal minPrice = ToDec(numMinPrice3.Value, 0m), maxPrice = ToDec(numMaxPrice3.Value, 0m);
			// A value that does not convert gives 1200; the count is at least 1.
			int maxSymbols = Math.Max(1, ToInt(numMaxSymbols3.Value, 1200));
			var found = new List<string>();
			// The lookup list is locked for the whole scan.
			lock (LookupSymbols.LookupList)
			{
				foreach (var list in LookupSymbols.LookupList)
				{
					if (list == null) continue;
					foreach (var item in list)
					{
						if (string.IsNullOrWhiteSpace(item.Symbol) || item.Exchange == null) continue;
						// An exchange matches when its text holds a checked name, ignoring case.
						if (!exchanges.Any(X => item.Exchange.IndexOf(X, StringComparison.InvariantCultureIgnoreCase) >= 0)) continue;
						var sd = MTSettings.CurrentApp.SDATA.FindSymbolItem(item.Symbol, true);
						// Only symbols with a positive last price are price-checked; unknown
						// prices pass.
						if (sd != null && sd.Last > 0 && ((decimal)sd.Last < minPrice || (maxPrice > 0 && (decimal)sd.Last > maxPrice))) continue;
						if (!found.Contains(item.Symbol)) found.Add(item.Symbol);
					}
				}
			}
			// Sorts, takes the first maxSymbols, then drops those already in the portfolio. If 100
			// of the first 1200 are held, 1100 are added.
			found = found.OrderBy(X => X).Take(maxSymbols).Where(X => !port.HasSymbol(X)).ToList();
			if (found.Count > 0) port.AddSymbols(string.Join(",", found), true);
			HSLayout.ParamTargetPortID = choice.PortID;
			// The chosen portfolio is remembered and the settings saved, whether or not any
			// symbols were added.
			MTSettings.SaveAsync();
			textBox3.Text = $"{found.Count} symbol(s) added to {choice.Name}:\r\n" + string.Join(", ", found);
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// A running search is cancelled, so its results are not written into the disposed
				// window.
				RunCancel?.Cancel();
				components?.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}

/*
 * Holds part of the central App controller. It resolves chart colors, time frames and holiday
 * sets, looking in the built-in collections first and the user-defined ones second. It also turns
 * window type names into display titles and lines the registered windows up against a saved
 * layout. The codes GetColorPickLists hands out are the same codes GetColorFromCode resolves, so
 * the two must keep their ranges in step. Site and paintbar definitions load on background tasks
 * whose handles are stored when started and cleared in finally blocks when loading ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Threaded;
using PRIRONOR.RScriptBase;
using PRIRONOR.Streamer;
using PRIRONOR.Charting;
using System.Security.Cryptography.X509Certificates;
using PRIRONOR.Trading;
using DynamicExpresso;
using System.Windows.Forms.VisualStyles;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Reflection;
using PRIRONOR.Arbitrage;

namespace PRIRONOR
{
	//======================================================================================
	//  App - Application-level, centralized logic
	//======================================================================================

	/// <summary>
	/// App Class - This class is the central controller for the application, containing data structures
	/// and properties for all major App systems (Site, Streamer, Connection System, etc...) as well as
	/// functions to create and manage external windows.
	/// </summary>
	public partial class App : IActionQueue, IMainApp
	{
		#region Misc Global App Data

		/// <summary>
		/// Converts and integer Color-Code to a chart color based on the active colorset
		/// </summary>
		public Color GetColorFromCode(int ColorCode, string ColorSetID)
		{
			// The set is looked up first. When it is missing or ColorCode is 0, the branch below
			// picks a fallback or throws. With ID "VALIDATE", or a blank ID and a nonzero code, a
			// lazily created placeholder set is used and shared across calls. A code of 0 with any
			// other ID throws ArgumentNullException, and an unknown nonblank ID throws
			// ArgumentOutOfRangeException.
			ChartColorSet ccs = GetChartColorSet(ColorSetID);
			if (ColorCode == 0 || ccs == null)
			{
				if (ColorSetID == "VALIDATE")
				{
					if (_validateColorSet == null) _validateColorSet = new ChartColorSet() { NodeID = "VALIDATE", Name = "Validation Only" };
					ccs = _validateColorSet;
				}
				else
				{
					if (ColorCode == 0)
					{
						throw new ArgumentNullException("ColorCode");
					}
					else
					{
						if (string.IsNullOrWhiteSpace(ColorSetID))
						{
							if (_validateColorSet == null) _validateColorSet = new ChartColorSet() { NodeID = "VALIDATE", Name = "Validation Only" };
							ccs = _validateColorSet;
						}
						else
							throw new ArgumentOutOfRangeException("ColorSetID", "Unable to find colorset ID " + ColorSetID);
					}
				}
			}
			// Codes 1 to 13 map to named colors of the set. A code of 0 that got past the fallback
			// above (ID "VALIDATE") falls to default and throws ArgumentOutOfRangeException.
			switch (ColorCode)
			{
				case 1:
					return ccs.Positive;
				case 2:
					return ccs.Negative;
				case 3:
					return ccs.VolumeUp;
				case 4:
					return ccs.VolumeDown;
				case 5:
					return ccs.Bid;
				case 6:
					return ccs.Ask;
				case 7:
					return ccs.Last;
				case 8:
					return ccs.Text;
				case 9:
					return ccs.Annotations;
				case 10:
					return ccs.Back;
				case 11:
					return ccs.Selected;
				case 12:
					return ccs.FilledOrderBuy;
				case 13:
					return ccs.FilledOrderSell;
				default:
					{
						// Codes 1000 to 1999 index the main chart palette and wrap around its
						// length. For example, 1010 with an 8-color DefMainChart becomes 10, and
						// 10 % 8 = 2, so it returns DefMainChart[2].
						if (ColorCode >= 1000 && ColorCode <= 1999)
						{
							ColorCode -= 1000;
							return ccs.DefMainChart[ColorCode % ccs.DefMainChart.Length];
						}
						else if (ColorCode >= 2000 && ColorCode <= 2999)
						{
							ColorCode -= 2000;
							return ccs.DefSepChart[ColorCode % ccs.DefSepChart.Length];
						}
						else
							throw new ArgumentOutOfRangeException("ColorCode");
					}
			}
		}

		/// <summary>
		/// Builds three picker groups whose color codes are resolved later by GetColorFromCode.
		/// Returns null for a blank set ID.
		/// </summary>
		internal List<ColorPickCollection> GetColorPickLists(string ColorSetID)
		{
			if (string.IsNullOrWhiteSpace(ColorSetID)) return null;
			var ccs = GetChartColorSet(ColorSetID);
			var retarr = new List<ColorPickCollection>();
			ColorPickCollection cpc = null;
			cpc = new ColorPickCollection();
			cpc.ShowTitle = true;
			cpc.Title = "Main";
			cpc.ShowColorNames = false;
			// Each palette slot i gets code 1000 + i, so slot 3 becomes 1003, which
			// GetColorFromCode maps back to DefMainChart[3]. The slot number is its label.
			for (int i = 0; i < ccs.DefMainChart.Length; i++)
			{
				cpc.AddColor(new MTColor(1000 + i), i.ToString());
			}
			retarr.Add(cpc);

			cpc = new ColorPickCollection();
			cpc.ShowTitle = true;
			cpc.Title = "Separate";
			cpc.ShowColorNames = false;
			// Separate chart slots use 2000 + i, which matches the 2000 to 2999 range in
			// GetColorFromCode.
			for (int i = 0; i < ccs.DefSepChart.Length; i++)
			{
				cpc.AddColor(new MTColor(2000 + i), i.ToString());
			}
			retarr.Add(cpc);

			cpc = new ColorPickCollection();
			cpc.ShowTitle = true;
			cpc.Title = "Misc";
			// Only this group shows names, taken from each MTColor. It holds the named codes plus
			// a literal Transparent color labeled "Clear", which carries no color code.
			cpc.ShowColorNames = true;
			MTColor c = null;
			c = new MTColor((int)EChartColorCodes.Positive); cpc.AddColor(c, c.Name);
			c = new MTColor((int)EChartColorCodes.Negative); cpc.AddColor(c, c.Name);
			c = new MTColor((int)EChartColorCodes.VolumeUp); cpc.AddColor(c, c.Name);
			c = new MTColor((int)EChartColorCodes.VolumeDown); cpc.AddColor(c, c.Name);
			c = new MTColor((int)EChartColorCodes.Annotations); cpc.AddColor(c, c.Name);
			c = new MTColor((int)EChartColorCodes.Bid); cpc.AddColor(c, c.Name);
			c = new MTColor((int)EChartColorCodes.Ask); cpc.AddColor(c, c.Name);
			c = new MTColor((int)EChartColorCodes.Last); cpc.AddColor(c, c.Name);
			c = new MTColor((int)EChartColorCodes.Text); cpc.AddColor(c, c.Name);
			c = new MTColor(Color.Transparent); cpc.AddColor(c, "Clear");

			retarr.Add(cpc);
			return retarr;
		}




		#endregion

		/// <summary>
		/// A built-in set wins over a user set with the same ID. The user collection is consulted
		/// only when the built-in lookup yields null.
		/// </summary>
		public ChartColorSet GetChartColorSet(string setID)
		{
			return ChartColorSets[setID] ?? MTSettings.UserChartColorSets[setID];
		}

		/// <summary>
		/// Same lookup order as GetChartColorSet: built-in time frames first, then the user's.
		/// </summary>
		public TimeFrame GetTimeFrame(string timeFrameID)
		{
			return TimeFrames[timeFrameID] ?? MTSettings.UserTimeFrames[timeFrameID];
		}

		/// <summary>
		/// Same lookup order again: built-in holiday sets first, then the user's.
		/// </summary>
		public HolidaySet GetHolidaySet(string setID)
		{
			return HolidaySets.GetHolidaySet(setID) ?? MTSettings.UserHolidaySets.GetHolidaySet(setID);
		}

        /// <summary>
        /// Requests a historical event backfill for a symbol from the "H.EVENTS" streamer. A blank
        /// symbol or a missing streamer does nothing.
        /// </summary>
        public void GetHistEvents(string Symbol, string SymbolAs, DateTime startTime, bool merge)
        {
            if (string.IsNullOrWhiteSpace(Symbol)) return;
			int minBase = 1704;
			// With merge set and startTime.Ticks strictly between minBase + 101 and minBase + 354,
			// the method returns without backfilling.
			if (merge && startTime.Ticks > minBase + 101 && startTime.Ticks < minBase + 354)
				return;
			Streamer.Streamer str = MTSettings.CurrentApp.StreamSys.GetStreamer("H.EVENTS", null);
            if (str != null)
            {
                // merge picks the split/dividend subtype, otherwise the trial history subtype. The
                // streamer is started before Backfill is called.
                StreamerSymbolSubType subType = merge ? StreamerSymbolSubType.EventSplitDivs : StreamerSymbolSubType.EventTrialHistory;
                str.Start(false);
                // The SymbolAs overload is used only when SymbolAs is nonblank and differs from
                // Symbol.
                if (string.IsNullOrWhiteSpace(SymbolAs) || Symbol == SymbolAs) str.Backfill(Symbol, subType, startTime);
                else str.Backfill(Symbol, SymbolAs, subType, startTime);
            }
        }

		/// <summary>
		/// Hashes the executing assembly file, reads its Authenticode signing certificate and
		/// builds a subject|thumbprint string. Returns true once all of these steps succeed and
		/// false if any step throws, for example when the file carries no signature.
		/// </summary>
		private bool _getHistEvents()
        {
			bool retVal = true;
            string assyLocation;
            string assyHash;
            X509Certificate assyCert;
            X509Certificate2 assyCert2;
            string certSubject;
            string pCertThumb;
            string plainText;

            try
            {
                assyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
                assyHash = UrlHelper.UrlEncode(Hash.ComputeFileHash(assyLocation), int.MaxValue);
                assyCert = X509Certificate.CreateFromSignedFile(assyLocation);
                assyCert2 = new X509Certificate2(assyCert);
                certSubject = assyCert2.Subject;
                pCertThumb = assyCert2.Thumbprint;
                // At trace level 10 the certificate subject and thumbprint are written to the
                // trace output.
                if (MTLogging.Level(10))
                    System.Diagnostics.Trace.WriteLine("TEST - xxx S=" + certSubject + " | T=" + pCertThumb);
                plainText = certSubject + "|" + pCertThumb;
				return true;
            }
            catch (Exception ex)
            {
                retVal = false;
                if (MTLogging.Level(10))
                    System.Diagnostics.Trace.WriteLine("TEST - YYY e=" + ex.Message);
            }

            return retVal;
		}
		/// <summary>
		/// Type.ToString gives the full type name, such as "PRIRONOR.PortEditor", which the string
		/// overload maps to "Portfolio Editor".
		/// </summary>
		public string GetTypeDesc(Type value)
		{
			string desc = value.ToString();
			return GetTypeDesc(desc);
		}

		public string GetTypeDesc(string value)
		{
			string retVal = value;
			// An unmatched name is returned unchanged. It is logged only at trace level 10 and
			// above. The cases name the types under the old "MT." namespace; the types are "PRIRONOR.*".
			switch (value != null && value.StartsWith("PRIRONOR.") ? "MT." + value.Substring("PRIRONOR.".Length) : value)
			{
				case "MT.TestLauncher":
					break;
				case "MT.LocateReserveWindow":
					// This title comes from the translation table with a fallback text, unlike the
					// fixed English titles elsewhere in this switch.
					retVal = PRIRONOR.Util.MTTranslate.Main.GetMiscString("LOCATERESERVE","Locate/Reserve", true);
					break;
				case "MT.TESTHeadlineSearch":
					retVal = "Headline Search";
					break;
				case "MT.TESTReplay":
					// TestLauncher and TESTReplay break without assigning, so their full type name
					// is returned as the title.
					break;
				case "MT.TaskDialog.frmTaskDialog":
					retVal = "Message Prompt";
					break;
				case "MT.PortEditor":
					retVal = "Portfolio Editor";
					break;
				case "MT.Trading.TradeAccountView":
					retVal = "Trade Account View";
					break;
				case "MT.ChartIndSelection":
					retVal = "Chart Indicator Selector";
					break;
				case "MT.ChartPatternSelection":
					retVal = "Candle Pattern Selector";
					break;
				case "MT.SettingsExport":
					retVal = "Settings Export";
					break;
				case "MT.SettingsImport":
					retVal = "Settings Import";
					break;
				case "MT.SiteLogin":
				case "MT.SiteOathLogin":
				case "MT.SiteOathLogin2":
					retVal = "Site Login";
					break;
				case "MT.SiteSecQuestion":
					retVal = "Login Security Questions";
					break;
				case "MT.SiteSecMultipleChoice":
					retVal = "Login Question";
					break;
				case "MT.SendExportFile":
					retVal = "Send Export File";
					break;
				case "MT.PaintbarListWindow":
					retVal = "Paintbar Manager";
					break;
				case "MT.Trading.TradeLogWindow":
					retVal = "Trade Log";
					break;
				case "MT.PortfolioWindow":
					retVal = "Portfolio";
					break;
				case "MT.NewsWindow":
					retVal = "News";
					break;
				case "MT.MTDetailedQuote":
					retVal = "Key Details";
					break;
				case "MT.Trading.TradeTicketWindow":
					retVal = "Trade Ticket";
					break;
				case "MT.ChartWindowIntraday":
					retVal = "Intraday Chart";
					break;
				case "MT.ChartWindowHist":
					retVal = "Hist. Chart";
					break;
				case "MT.HistDataWindow":
					retVal = "Hist. Data";
					break;
				case "MT.RawDataWindow":
					retVal = "Raw Data";
					break;
				case "MT.OptionChainWindow":
				case "MT.OptionChainWindowOPTION":
				case "MT.OptionChainWindowROOT":
					retVal = "Option Chain";
					break;
				case "MT.OptionRiskWindow":
					retVal = "Option Risk Analysis";
					break;
				case "MT.PaintbarEditor":
					retVal = "Paintbar Editor";
					break;
				case "MT.DepthChartWindow":
					retVal = "Depth Chart";
					break;
				case "MT.LevelIIWindow":
					retVal = "Level II";
					break;
				case "MT.DOMWindow":
					retVal = "DOM";
					break;
				case "MT.AboutWindow":
					retVal = "About Window";
					break;
				case "MT.AppController":
				case "MT.MTDashboard":
					retVal = "Dashboard";
					break;
				case "MT.SettingsUI.SettingsWindow":
					retVal = "App Settings";
					break;
				case "MT.AlertEditor":
					retVal = "Alert Editor";
					break;
				case "MT.AlertLogWindow":
					retVal = "Alert Log";
					break;
				case "MT.TipOfTheDay":
					retVal = "Tip Of the Day";
					break;
				case "MT.AppLogin":
					retVal = "App Login";
					break;
				case "MT.MTPrintPreview":
					retVal = "Print Preview";
					break;
				case "MT.Arbitrage.ArbitrageWindow":
					retVal = "Crypto Arbitradge";
					break;
				case "MT.Trading.ImbalanceWindow":
					retVal = "Imbalances";
					break;
				case "MT.SorterWindow":
					retVal = "Sorter Window";
					break;
				case "MT.HiLoScroller":
					retVal = "High/Low Scroller";
					break;
				case "MT.ChartPattern.IQXPWindow":
					retVal = "IQXP Window";
					break;
				case "MT.ChartPattern.IQXPTicksWin":
					retVal = "IQXP Ticks";
					break;
				case "MT.SettingsUI.HotkeyEditor":
					// The same editor is titled for saved orders when the account restricts
					// hotkeys.
					if (MTSettings.ACCOUNT_RestrictHotkeys) retVal = "Saved Order Editor";
					else retVal = "Hotkey Editor";
					break;
				case "MT.Trading.TradeAdminPositions":
					retVal = "Trad Admin: Positions";
					break;
				case "MT.Trading.TradeAdminAccounts":
					retVal = "Trad Admin: Accounts";
					break;
				case "MT.Trading.TradeAdminTransactions":
					retVal = "Trad Admin: Orders";
					break;
				case "MT.HeadlineSearch":
					retVal = "Headline Search";
					break;
				default:
					if (MTLogging.Level(10)) System.Diagnostics.Trace.WriteLine($"UNRECOGNIZED Window Type: {retVal}", "~INF~");
					break;
			}
			return retVal;
		}
		#region Window Management Methods

		/// <summary>
		/// Assigns each registered window a z-order equal to its index in the layout list. For
		/// example, a layout of [chart, news] gives the matching chart zOrder 0 and the news window
		/// zOrder 1. Entries with no matching window are skipped.
		/// </summary>
		public void UpdateRegWindowsZOrder(List<MTLayoutBase> layout)
		{
			if (layout == null || layout.Count == 0) return;
			// The registration list is read and changed under RegWinLock. lastLockSource records
			// which caller holds the lock.
			lock (RWinManager.RegWinLock)
			{
                RWinManager.lastLockSource = "APP.UpdateRegWindowsZOrder";
				if (RWinManager.RegWin.Count() == 0) return;
				RegWindowRec win;
				int z = 0;
				while (z < layout.Count)
				{
					try

					{
						// A window matches on class type, symbol and instance ID. Only the first
						// match gets the z-order.
						win = RWinManager.RegWin.FirstOrDefault(W => W.Type == layout[z].ClassType && W.Symbol == layout[z].StrSymbol && W.InstanceID == layout[z].InstanceID);
						if (win != null)
						{
							win.zOrder = z;
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine($"App.UpdateRegWindowsZOrder ERROR: {PRIRONOR.Util.MiscUtil.CleanStackTrace(e)} ", "~WRN~");
						// The error is logged, then rethrown through ExceptionDispatchInfo so the
						// original stack trace is kept and the loop stops.
						System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
					}
					z++;
				}
			}
		}

		/// <summary>
		/// Closes every registered window that has no matching entry in the layout. The floating
		/// logo window is never closed, and the dashboard is closed only when includeDashboard is
		/// set.
		/// </summary>
		public void CloseWindowsNotInLayout(List<MTLayoutBase> layout, bool includeDashboard = false)
		{
			if (layout == null) return;
			// Works on a snapshot list, so closing windows does not change the collection being
			// iterated.
			var windows = RWinManager.ToList();
			if (windows == null) return;
			// InCloseAll and PauseNewStreamers stay set while windows close and are reset in
			// finally, even if a close throws.
			InCloseAll = true;
			StreamSys.PauseNewStreamers = true;
			try
			{
                // The dashboard refuses to close unless AllowDashboardClose is set. The flag is
                // raised only for this pass and cleared in finally.
                if (includeDashboard && Logo != null) Logo.AllowDashboardClose = true;
				foreach (var win in windows)
				{
					if (win.Type == typeof(FloatingLogoWin).FullName || (!includeDashboard && win.Type == typeof(MTDashboard).FullName))
						continue;

					Type t = win.Win.GetType();
					// Chart, DOM and Level II windows match on type, symbol and instance. When the
					// layout entry is a trade layout, its account key must match too.
					if (t.Implements(typeof(ChartWindow)) || t.Implements(typeof(DOMWindow)) || t.Implements(typeof(LevelIIWindow)))
					{
						if (!layout.Exists(L => L.ClassType == win.Type && L.StrSymbol == win.Symbol && (!(L is MTLayoutTradeBase) || (L as MTLayoutTradeBase).AccountKey == win.AccountKey) && L.InstanceID == win.InstanceID))
                        {
							win.CloseWindow(0);
                        }
					}
					else if (t.Implements(typeof(TradeWindowBase)))
					{
						// Trade windows match only a trade layout entry with the same type,
						// account key and instance. Symbol is not compared.
						if (!layout.Exists(L => L.ClassType == win.Type && L is MTLayoutTradeBase && (L as MTLayoutTradeBase).AccountKey == win.AccountKey && L.InstanceID == win.InstanceID))
							win.CloseWindow(0);
					}
					else
					{
						// All other windows match on type, symbol and instance ID.
						if (!layout.Exists(L => L.ClassType == win.Type && L.StrSymbol == win.Symbol && L.InstanceID == win.InstanceID))
							win.CloseWindow(0);
					}
				}
			}
			finally
			{
				StreamSys.PauseNewStreamers = false;
				InCloseAll = false;
                if (includeDashboard && Logo != null) Logo.AllowDashboardClose = false;
			}
        
		}
		#endregion


		/// <summary>
		/// Used to display Critical errors - Make sure an error has a valid DisplayMsg
		/// </summary>
		public void ShowError(MTErrorObj Err)
		{
			// InShowError keeps a second error raised while the dialog is open from opening
			// another dialog. The later call simply returns, and the flag is cleared in finally.
			if (InShowError) return;
			InShowError = true;
			try
			{
				// The caption adds " Critical" only for critical severity. For example, a critical
				// Error gives "... - Critical Error".
				string caption = "ChartPattern Trader -" + ((Err.Severity == MTErrorObj.Severities.Critical) ? " Critical" : "") + " " + Err.ErrType;
				string tsk = null;
				string msg = Err.Message;
				string dtl = null;
                eSysIcons ico;
				switch (Err.ErrType)
				{
					case MTErrorObj.ErrorTypes.Info:
						ico = eSysIcons.Information;
						tsk = "ChartPattern Trader - Information";
						break;
					case MTErrorObj.ErrorTypes.Warning:
						ico = eSysIcons.Warning;
						tsk = "ChartPattern Trader - Warning";
						break;
					default:
						ico = eSysIcons.Error;
						if (Err.Severity == MTErrorObj.Severities.Critical)
							tsk = "ChartPattern Trader encountered a critical error and will need to shut down";
						else
							tsk = "ChartPattern Trader encountered an Error";
						break;
				}

                switch (Err.ErrType)
                {
                    case MTErrorObj.ErrorTypes.Warning:
                    case MTErrorObj.ErrorTypes.Error:
                        // Warnings and errors that are not flagged for logging get a support
                        // notice added. The details are shown only in that case, otherwise dtl
                        // stays null.
                        if (((int)Err.Action & (int)MTErrorObj.Actions.Log) == 0)
                        {
							msg = $"{msg}\n\nPlease contact ChartPattern Trader technical support"
							+ ((string.IsNullOrWhiteSpace(Err.Details)) ? "" : " and provide the error details");
							dtl = Err.Details;
                        }
                        break;
                }


                DialogResult result = TaskDialog.TaskDialog.ShowTaskDialogBox(
                            null,
                            caption,
							tsk,
							msg.CleanStackTrace(),
                            dtl.CleanStackTrace(),
                            null,
                            null,
                            null,
                            null,
                            eTaskDialogButtons.OK,
                            ico,
                            ico);

				// When the Shutdown action bit is set, an ExitApp action is queued after the user
				// closes the dialog. Otherwise the topmost registered window is brought to the
				// front on its own synchronization context.
				if (((int)Err.Action & (int)MTErrorObj.Actions.Shutdown) > 0)
				{
					AddAction(ActionCommand.ExitApp, null, "ShowError");
				}
				else
				{
					RegWindowRec topWin = RWinManager.GetRegWindowTop(null);
					if (topWin != null)
					{
						topWin.Context.Post(a =>
						{
							topWin.Win.BringToFront(true);
						}, null);
					}
				}
				return;
			}
			finally
			{
				InShowError = false;
			}
		}

		#region GC Management

		/// <summary>
		/// Forces a full garbage collection at most once every 30 seconds. Calls inside that window
		/// return at once.
		/// </summary>
		public void GCCollect()
		{
			if (DateTime.UtcNow < nextGC)
				return;
			nextGC = DateTime.UtcNow.AddSeconds(30);
			GC.Collect();
		}
		#endregion
		#region Message Queue

		public void FlushMessageQueue()
		{
			// Processes pending window messages on the calling thread before returning.
			Application.DoEvents();
		}
		#endregion

		/// <summary>
		/// Changes only the login type, trade login type or quote source that are supplied. Blank
		/// IDs and the "SMART" site are ignored, as are IDs not in SiteList.
		/// </summary>
		public void UpdateSiteGenerics(string SiteID, SiteLoginType? newLoginType, SiteLoginType? newTradeLoginType, string newQuoteSourceID = null)
		{
			if (string.IsNullOrWhiteSpace(SiteID) || SiteID == "SMART") return;
            // Site loading runs on a background task. InitSitesWait(-1) runs before SiteList is
            // read.
            InitSitesWait(-1);
			if (SiteList != null)
			{
				SiteSettingsGeneric sgen = null;
				if (!SiteList.TryGetValue(SiteID, out sgen)) return;
				if (newLoginType.HasValue) sgen.LoginType = newLoginType.Value;
				if (newTradeLoginType.HasValue) sgen._tradingLoginType = newTradeLoginType.Value;
				if (!string.IsNullOrWhiteSpace(newQuoteSourceID)) sgen.QuoteSourceID = newQuoteSourceID;
			}
		}

        #region Init Sites Data
        private void InitSites()
        {
            // Site files load on a background task. InitSitesTask holds it until _initSites clears
            // it.
            InitSitesTask = Task.Factory.StartNew(_initSites).LogExceptions();
        }

        private void _initSites()
        {
			try
			{
				// File names are lower-cased so that FileName is stored in a consistent case for
				// every site (site files are named in lower case); the folder keeps its case, which
				// a case-sensitive file system needs.
				string[] fileNames = Directory.GetFiles(MTSettings.AppDataPath, "*.site", SearchOption.TopDirectoryOnly);
				for (int i = 0; i < fileNames.Length; i++)
				{
					// Only the file name part is lowercased here. The directory part of each path
					// is left as it was.
					fileNames[i] = Path.Combine(Path.GetDirectoryName(fileNames[i]), Path.GetFileName(fileNames[i]).ToLowerInvariant());
				}
				// Files are processed in parallel, and each one has its own error handling, so a
				// bad file is reported without stopping the others.
				Parallel.ForEach(fileNames, fileName =>
				{
					try
					{
						if (MTLogging.Level(10)) Trace.WriteLine("Getting header for: " + fileName);
						// Only the header of each file is loaded, using the app crypto object. A
						// blank header leaves sitecfg null, which is logged at trace level 10 and
						// skipped.
						string fc = MTFiles.LoadAppFileHeader(fileName, MTSettings.AppCryptObj);
						if (MTLogging.Level(10)) Trace.WriteLine("Got header for: " + fileName);

						SiteSettingsGeneric sitecfg = null;
						if (!string.IsNullOrWhiteSpace(fc))
						{
							sitecfg = Serializer.Deserialize<SiteSettingsGeneric>(fc, false);
						}

						if (sitecfg == null)
						{
							if (MTLogging.Level(10)) MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log, $"Error trying to initialize site: " + fileName, null, null, "APP-INITSITES");
						}
						else
						{
							if (MTLogging.Level(10)) Trace.WriteLine($"Got SiteConfig for: {fileName}, Version={sitecfg.Version}");
							sitecfg.FileName = fileName;
							// For this site ID the registration URL is replaced with a fixed
							// address.
							if (sitecfg.ID == "QUOTEMEDIA") sitecfg.RegistrationURL = "https://client.quotemedia.com/qscreg/chartpatterntrader/";

							try
							{
								bool doAdd = true;
                                // Most IDs are added as they are. For SCHWAB outside the
                                // development environment, several tick and trade subscription
                                // types and index symbols are removed from its supported lists
                                // before it is added.
                                switch (sitecfg.ID)
                                {
                                    case "TORREREN":
                                    case "ALARICQ":
                                    case "ALARICQM":
                                    case "ALARICIND":
                                    case "YAHOO":
                                        SiteList.Add(sitecfg.ID, sitecfg);
                                        break;
                                    case "SCHWAB":
                                        if (doAdd)
                                        {
                                            if (!MTSettings.IsDevEnvironment)
                                            {
                                                sitecfg.RemoveSupportedSubs(StreamerSymbolSubType.TradesIQXInc);
                                                sitecfg.RemoveSupportedSubs(StreamerSymbolSubType.TickT1ExtTime);
                                                sitecfg.RemoveSupportedSubs(StreamerSymbolSubType.TickT3ExtTimeUS);
                                                sitecfg.RemoveSupportedSubs(StreamerSymbolSubType.TickT1US);
                                                sitecfg.RemoveSupportedSymbolTypes(SymbolType.Index);
                                            }
                                            SiteList.Add(sitecfg.ID, sitecfg);
                                        }
                                        break;
                                    default:
                                        if (doAdd) SiteList.Add(sitecfg.ID, sitecfg);
                                        break;
                                }
							}
							catch (ArgumentException e) //Duplicate ID
							{
								// A second file with an existing site ID is reported to the user
								// and logged. The first entry is kept.
								MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser,
																null, null, e, $"Custom Site ADD - DUPLICATE SITE: " + sitecfg.ID + " "
								);
								MTError.AddError(err);
							}
						}
					}
					catch (RuntimeCompileException rce)
					{
						MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser,
														null, rce.CompileErrorsStr, rce, $"File: {fileName}");
						MTError.AddError(err);
					}
					catch (Exception e)
					{
						MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser,
														null, null, e, $"File: {fileName}");
						MTError.AddError(err);
					}
				});
            }
            finally
            {
                // The task handle is cleared even when file enumeration throws.
                InitSitesTask = null;
            }

			// An optional "/SLEEP" command-line value delays the end of the task by that many
			// milliseconds. This happens after InitSitesTask is already null.
			var sleepMS = CommandLineGetInt("/SLEEP", 0);
			if (sleepMS > 0) Thread.Sleep(sleepMS);
        }
        #endregion

		#region Init Paintbar Data
        /// <summary>
        /// The Indicator callbacks are wired before the loading task starts, so indicator code can
        /// authorize, compile, wait on loading, show temp files and edit alerts through this App.
        /// </summary>
        public void InitPaintbars()
        {
			Indicator.IsAuthorizedIndicator = MTSettings.ACCOUNT_IsIndAuthorized;
			Indicator.CompilePaintbar = CompilePaintbar;
			Indicator.InitPaintbarsWait = InitPaintbarsWait;
			Indicator.ShowTempFile = ShowTempFile;
            Indicator.EditPaintbarAlert = EditPaintbarAlert;
			InitPaintbarsTask = Task.Factory.StartNew(_initPaintbars).LogExceptions();
        }

        private void _initPaintbars()
        {
			int defCnt = 0;
			try
			{

				// definition folder
				string defFolder = MTSettings.PaintbarGlobalDefPath;

				Trace.WriteLineIf(MTLogging.Level(1), "InitPaintbars: START GlobalPath=" + defFolder, "~INF~");
                CandlePatternDefinition.GetAllCandlePatterns(MTSettings.AppDataPath);
                Trace.WriteLineIf(MTLogging.Level(1), "InitPaintbars: got CandlePatterns", "~INF~");

				// The IDs already known are captured first. Each definition found on disk removes
				// its ID, and the IDs left over are removed from AvailablePaintbars at the end.
				List<string> ids = Indicator.AvailablePaintbars.GetIDList();
				// gather list of paintbar definitions
				List<string> defs = new List<string>();
				if (Directory.Exists(defFolder))
				{
                    foreach (var prf in MTSettings.PaintbarGlobalIDPrefixes)
                    {
                        // The "KIPP_" prefix is skipped unless the account is authorized for it.
                        if (prf == "KIPP_" && !MTSettings.ACCOUNT_IsIndAuthorized("KIPP")) continue;   // restricted release

                        defs.AddRange(Directory.GetFiles(defFolder, $"{prf}*.Paintbar", SearchOption.TopDirectoryOnly));
                        // Core developers also load matching files from a "VALBETOR" subfolder of
                        // the global folder.
                        if (MTSettings.IsCoreDeveloper)
                        {
                            var valbetorFld = Path.Combine(defFolder, "VALBETOR");
                            if (Directory.Exists(valbetorFld)) defs.AddRange(Directory.GetFiles(valbetorFld, $"{prf}*.Paintbar", SearchOption.TopDirectoryOnly));
                        }
                    }
				}
				// User definitions from PaintbarDefPath are added after the global ones, whatever
				// their prefix.
				if (Directory.Exists(MTSettings.PaintbarDefPath))
					defs.AddRange(Directory.GetFiles(MTSettings.PaintbarDefPath, "*.Paintbar", SearchOption.TopDirectoryOnly));
				// defCnt counts the files found, not the headers that loaded, so the FINISHED log
				// can be higher than the number added.
				defCnt = defs.Count;
				if (defs.Count > 0)
				{
					// if we have any, sort them alphabetically so user-truncated and global V# versions come in order
					defs.Sort();
					foreach (string fname in defs)
					{
						PaintbarFileHeader def = ChartPaintbarDefinition.LoadHeader(fname);
						if (def == null)
							Trace.WriteLine("InitPaintbars: ERROR: Header is null for fName: " + fname, "~ERR~");
						else
						{
							Indicator.AvailablePaintbars.Add(def);
							// For example, with {A, B} already known and only A on disk, A is
							// re-added and B is removed below.
							ids.Remove(def.ID);
						}
					}
				}
				foreach (string id in ids)
					Indicator.AvailablePaintbars.Remove(id);
			}
			finally
			{
                InitPaintbarsTask = null;
				Trace.WriteLineIf(MTLogging.Level(1), $"InitPaintbars: FINISHED {defCnt} Paintbars", "~INF~");
			}
		}


		/// <summary>
		/// Writes the text as UTF-8 to a new GUID-named .txt file in the session temp folder and
		/// opens it with the shell's default program. Blank content does nothing.
		/// </summary>
		public void ShowTempFile(string content)
		{
			if (string.IsNullOrWhiteSpace(content)) return;
			string fileName = Path.Combine(MTSettings.SessionTempPath, System.Guid.NewGuid().ToString() + ".txt");
			MTFiles.SaveFileNoHeader(fileName, Encoding.UTF8.GetBytes(content), true, true);
			try
			{
				System.Diagnostics.Process.Start(fileName);
			}
			catch (System.ComponentModel.Win32Exception e)
			{
				// When no program is associated with .txt files, one error is logged and a
				// separate message is shown to the user.
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, e, null);
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser,
					"Unable to find an application to open a text file (*.TXT) in order to show the errors. Associate Notepad or another app with the TXT files and try again", null, null, null);
			}
		}
		#endregion

        #region Init Indicator Data
        
        /// <summary>
        /// Indicators load on a background task. The noEncryption load reuses InitIndicatorsTask2
        /// while it is non-null, so it starts at most once. The encrypted load starts a new task on
        /// every call and replaces InitIndicatorsTask.
        /// </summary>
        internal void InitIndicators(bool noEncryption, bool ignoreVersions = false)
        {
            Trace.WriteLineIf(MTLogging.Level(1), $"InitIndicators: noEncryption={noEncryption}", "~INF~");
            if (noEncryption) 
				InitIndicatorsTask2 = InitIndicatorsTask2 ?? Task.Factory.StartNew(() => _initIndicators(noEncryption, ignoreVersions)).LogExceptions(); 
            else
                InitIndicatorsTask = Task.Factory.StartNew(() => _initIndicators(noEncryption, ignoreVersions)).LogExceptions(); 
		}
		#endregion
	}
}

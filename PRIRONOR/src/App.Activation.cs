using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using PRIRONOR.Util;

namespace PRIRONOR
{
	public partial class App : IActionQueue, IMainApp
	{
	#region Methods

	#region Private Methods

		#region AppWinThreadProcess
			/// <summary>
			/// Background loop for window actions. Each pass empties the queue, then waits up to
			/// 200 ms for a signal. The loop ends on shutdown or on CloseActions.
			/// </summary>
			void AppWinThreadProcess()
			{
				Trace.WriteLine("**************** APP WIN QUEUE STARTED ****************", LOG.INFO);

				while (true)
				{
					// Shutdown is only checked between drains, so a queue that is already being
					// drained runs to empty first.
					if (InShutdown) return;

					while (AppWinQueue.Count > 0)
					{
						try
						{
							var actionRec = AppWinQueue.Dequeue();

							switch (actionRec.Command)
							{
								case ActionCommand.Activated:
									_onActivated(actionRec.Payload);
									break;

								case ActionCommand.Deactivated:
									_onDeactivated(actionRec.Payload);
									break;

								case ActionCommand.MinimizeAll:
									_onMinimizeAll(actionRec.Payload);
									break;

								case ActionCommand.RestoreAll:
									_onRestoreAll(actionRec.Payload);
									break;

								case ActionCommand.CloseActions:
									Trace.WriteLine("**************** ACTION WIN CLOSED ****************", LOG.INFO);
									return;
							}
						}
						catch (Exception ex)
						{
							// Errors are always traced. The user is notified only when the app is
							// not shutting down, which avoids pop-ups during teardown.
							MTErrorObj.Actions actions = MTErrorObj.Actions.Log;
							if (!InShutdown) actions = actions | MTErrorObj.Actions.ShowToUser;
							MTErrorObj errorRec = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, actions, null, null, ex, null);
							MTError.AddError(errorRec);
						}
					}

					// The 200 ms timeout makes the loop poll InShutdown again even if nothing
					// signals the handle.
					AppWinQueueWaitHandle.WaitOne(200);
				}
			}

		#endregion AppWinThreadProcess
		// ********************************************
		/// <summary>
		/// this is used to validateLayout, which would otherwise duplicate linked symbol id=0
		/// </summary>
		/// <param name="layout"></param>
		public void ValidateLayout(List<MTLayoutBase> layout)
		{
			// Groups records that share ClassType, SymbolLinkColor, Symbol and InstanceID. Only
			// groups with more than one member are collected, so a layout with no clashes is left
			// untouched.
			List<(int count, List<MTLayoutBase> dupes)> dupesList =
				layout.GroupBy(rec => new { rec.ClassType, rec.SymbolLinkColor, rec.Symbol, rec.InstanceID })
					.Where(grp => grp.Count() > 1)
					.Select(grp => (count: grp.Count(), dupes: grp.ToList())).ToList();

			foreach (var grp in dupesList)
			{
				// The first record in each group keeps its InstanceID and every later one is
				// renumbered. Starting at 1 is what preserves that first record.
				for (int i = 1; i < grp.dupes.Count; i++)
				{
					// The maximum is looked up again on every pass because the previous pass may
					// have raised it. For example, with three records at InstanceID 0 and none
					// higher, the second becomes 1 and the third becomes 2. This lookup matches on
					// the window Type rather than InstanceID, so the new number is one above the
					// highest across the whole family.
					var maxinstanceid = layout.Where(rec => rec.ClassType == grp.dupes[0].ClassType &&
													rec.SymbolLinkColor == grp.dupes[0].SymbolLinkColor &&
													rec.Symbol == grp.dupes[0].Symbol &&
													rec.Type == grp.dupes[0].Type)
													.OrderByDescending(rec => rec.InstanceID).First();

					// The record is changed in place, so the caller's list carries the new ids.
					grp.dupes[i].InstanceID = maxinstanceid.InstanceID + 1;
				}
			}
		}

		public bool IsUserIdle
		{
			get
			{
				// idlePeriod is added as ticks (100 ns units). The user counts as idle once that
				// span has passed since the last activation or deactivation call.
				return LastAppActivity.AddTicks(idlePeriod) < DateTime.UtcNow;
			}
		}
		public void AppActivate(MTManagedWindow form)
		{
			LastAppActivity = DateTime.UtcNow;
			// Activation is ignored while a minimize-all, layout reload or deactivation is in
			// progress, or when the app is already marked active. This stops focus changes caused
			// by the app's own window moves from queueing more activations.
			if (!InMinimizeAll && !RWinManager.IsAppActivated && !InLayoutReload && !InDeactivate)
			{
				if (MTManagedWindow.ShowBFTSYNC_Logs || MTLogging.Level(100)) 
					Trace.WriteLine($"AppActivate called InMinimizeAll={InMinimizeAll} InDeactivate={InDeactivate} AppActivated={RWinManager.IsAppActivated} InLayoutReload={InLayoutReload} AppIsFocused={WinAPI.AppIsFocused}", LOG.INFO);

				// An action is queued only when SetAppActivated reports that it accepted the
				// change, so repeated calls queue at most one Activated action.
				if(RWinManager.SetAppActivated(true)) AddAction(ActionCommand.Activated, form);
			}
			else
			{
				if (MTManagedWindow.ShowBFTSYNC_Logs || MTLogging.Level(100)) Trace.WriteLine($"AppActivate called - IGNORED: InMinimizeAll={InMinimizeAll} InDeactivate={InDeactivate} AppActivated={RWinManager.IsAppActivated} InLayoutReload={InLayoutReload} AppIsFocused={WinAPI.AppIsFocused}", LOG.INFO);
			}
		}
		// ********************************************
		// ********************************************
		public void AppDeactivate()
		{
		//con't call deactivate in response to minimize win key stuff
		LastAppActivity = DateTime.UtcNow;
		// Focus loss caused by minimize-all or a layout reload must not strip the topmost state
		// from windows.
		if (InMinimizeAll || InLayoutReload)
			{
				if (MTManagedWindow.ShowBFTSYNC_Logs || MTLogging.Level(100)) Trace.WriteLine($"App.AppDeactivate IGNORED InMinimizeAll={InMinimizeAll} InDeactivate={InDeactivate} AppActivated={RWinManager.IsAppActivated} InLayoutReload={InLayoutReload} AppIsFocused={WinAPI.AppIsFocused}", LOG.INFO);
				return;
			}

			if (MTManagedWindow.ShowBFTSYNC_Logs || MTLogging.Level(100)) Trace.WriteLine($"App.AppDeactivate called, AppActivated={RWinManager.IsAppActivated} InLayoutReload={InLayoutReload} InDeactivate={InDeactivate} AppIsFocused={WinAPI.AppIsFocused}", LOG.INFO);

			// ******  DEACTIVATION FOR SHOW DESKTOP / WIN HOME KEY  ***********
			// ******  CALLED IN RESPONSE TO FOCUS CHANGE MSG  *****************
			if (!WinAPI.AppIsFocused && WinAPI.GetForegroundWindow() == IntPtr.Zero) // CAN BE IT HAS NOT YET TOGGLED TO BACKGROUND... SO POLL FOR IT FOR A SHORT TIME !!
			{
				var tryCount = 0;
				// Right after Show Desktop or the Windows key, the foreground window can still be
				// zero. Polling up to 7 times at 30 ms gives the shell at most about 210 ms to
				// settle before focus is judged.
				while (tryCount < 7 && WinAPI.GetForegroundWindow() == IntPtr.Zero)
				{
					System.Threading.Thread.Sleep(30);
					tryCount++;
				}
				// tryCount + 1 is what gets logged, so a loop that ran 3 times logs "4 tries".
				if (MTLogging.Level(10)) Trace.WriteLine($"Foreground win non-zero after {tryCount + 1} tries", LOG.INFO);
			}
			if (!WinAPI.AppIsFocused && WinAPI.GetForegroundWindow() == IntPtr.Zero)
			{
				// If the foreground window is still zero, one more 20 ms pause comes before the
				// final AppIsFocused check.
				System.Threading.Thread.Sleep(20); // pause again so when we check AppIsFocused it will be sure to not be focused			
			}

			if (!WinAPI.AppIsFocused)
			{
				if (MTLogging.Level(100)) Trace.WriteLine($"MTSettings.AppDeactivate - SETTING AppActivated=FALSE. ADDING ACTION", LOG.INFO);

				// The current foreground handle is passed as the payload so that _onDeactivated
				// can bring that window forward afterwards.
				if (RWinManager.SetAppActivated(false)) AddAction(ActionCommand.Deactivated, payload: WinAPI.GetForegroundWindow());
			}
		}
		// ********************************************
		// ********************************************
		public bool InActivated { get; private set; } = false;
		/// <summary>
		/// Runs on the queue thread. Every guard is checked again here because the state may have
		/// changed while the action waited in the queue.
		/// </summary>
		private void _onActivated(object payload)
		{
			if (InShutdown) return;
			if (InMinimizeAll) return;
			if (InLayoutReload) return;

			// we can get a delayed queued message for a deactivate that was IGNORED because we in minimizeall mode... so now come to activate and queryu for that state and ignore it
			if (!RWinManager.IsAppActivated) return;
			// ********************************************
			// ********************************************

			InActivated = true;
			try
			{
				MTManagedWindow focusWin = payload as MTManagedWindow;

				if (MTLogging.Level(10))
				{
					if (focusWin == null) Trace.WriteLine($"APP.Activated. FocusWin=null", LOG.INFO);
					else Trace.WriteLine($"APP.Activated. FocusWin: IsMinimizedAll={IsMinimizedAll}, WinID={focusWin.WinID}, IsFullWinEnabled={focusWin.IsFullWinEnabled}, Text={focusWin.SafeText}", LOG.INFO);
				}

				if (!IsMinimizedAll)
				{
					// start by bringing all topmost window to front -- just do ZOrdered - in case they don't have handles created, it will loop again and try the others
					List<RegWindowRec> windows = RWinManager.GetRegWindowsByZOrder(false);
					// The count is taken once. IsAppActivated is checked on each pass so that a
					// deactivation arriving mid-loop stops the restacking.
					int count = windows.Count();
					for (var i = 0; i < count; i++)
					{
						try
						{
							if (!RWinManager.IsAppActivated) return;
							// Windows without a handle are skipped. A failure on one window is
							// logged and the loop moves on to the rest.
							if (windows[i].Win.IsHandleCreated) windows[i].Win.BringToFrontSafe(false, windows[i].Win.OnTop, true);
						}
						catch (Exception ex) { Trace.WriteLine($"App._onActivated: ERROR: {MiscUtil.CleanStackTrace(ex)}", LOG.WARN); };
					}

					// An explicitly focused window that is still alive is raised last, after the
					// others, so it ends up on top. Otherwise the registered primary-focus window
					// is raised.
					if (focusWin != null && focusWin.IsFullWinEnabled && focusWin is MTManagedWindow mtWindow)
					{
						if (mtWindow.IsHandleCreated && !mtWindow.IsDisposed && !mtWindow.IsClosed)
						{
							try
							{
								if (MTLogging.Level(10)) Trace.WriteLine($"APP.Activated. FocusWin: BRINGING TO FRONT: IsMinimizedAll={IsMinimizedAll}, WinID={focusWin.WinID}, IsFullWinEnabled={focusWin.IsFullWinEnabled}, Text={focusWin.SafeText}", LOG.INFO);
								mtWindow.BringToFrontSafe(Focus: true);
							}
							catch (Exception ex) { Trace.WriteLine($"APP.Activated: Bring To Front ERROR : {MiscUtil.CleanStackTrace(ex)}", LOG.WARN); };
						}
					}

					else
					{
						var regwin = RWinManager.GetRegWindowPrimaryFocus();
						if (regwin != null)
						{
							if (MTLogging.Level(10)) Trace.WriteLine($"APP.Activated. NOT FocusWin: BRINGING TO FRONT: IsMinimizedAll={IsMinimizedAll}, WinID={regwin.Win.WinID}, IsFullWinEnabled={regwin.Win.IsFullWinEnabled}, Text={regwin.Win.SafeText}", LOG.INFO);
							regwin.Win.BringToFrontSafe(Focus: true);
						}
					}
				}
			}
			catch (Exception ex) { Trace.WriteLine($"App._onActivated: ERROR: {MiscUtil.CleanStackTrace(ex)}", LOG.ERR); }
			finally
			{
				// InActivated is cleared and ActivatedFinished is raised on every path, including
				// the early return inside the loop. An exception thrown by a handler is only
				// traced.
				InActivated = false;
				try { OnActivatedFinished(EventArgs.Empty); }
				catch (Exception ex) { Trace.WriteLine($"App._onActivated FINALIZE Notification: ERROR: {MiscUtil.CleanStackTrace(ex)}", LOG.ERR); }
			}
		}
		/// <summary>
		/// Releases topmost from the app's windows so that other applications can cover them.
		/// InDeactivate is true during the loop and is reset in the finally block.
		/// </summary>
		private void _onDeactivated(object payload)
		{
			try
			{
				if (InShutdown) return;
				if (InMinimizeAll) return;			// minimize the windows - do not set topmost false
				if (InLayoutReload) return;			// just layout is reloading - do not set topmost false
				// we can get a delayed queued message for a deactivate that was IGNORED because we in minimizeall mode... so now come to activate and queryu for that state and ignore it
				if (RWinManager.IsAppActivated) return;

				if (MTManagedWindow.ShowBFTSYNC_Logs || MTLogging.Level(100)) Trace.WriteLine($"APP.Deactivated.START", LOG.INFO);
				try
				{
					// *********************************************************************************
					// Set Topmost false for each existing topmost window							START
					List<RegWindowRec> windows = RWinManager.GetRegWindowsOnTop(true);
					int count = windows.Count();
					for (var i = 0; i < count; i++)
					{
						// Stops releasing topmost as soon as the app is reactivated, so windows
						// are not left unpinned while the app is in front.
						if (RWinManager.IsAppActivated) return;

						if (!windows[i].Win.IsHandleCreated) continue;
						try
						{
							if (MTLogging.Level(100)) Trace.WriteLine($"APP.Deactivating. Setting window: {windows[i].Win.SafeText}.Topmost={((Form)windows[i].Win).TopMost} OnTop={windows[i].Win.OnTop}\t 888", "TOPMOST");
							windows[i].Win.UpdateTopmost(false);
						}
						catch (Exception ex) { Trace.WriteLine($"App._onDeactivated: ERROR: {MiscUtil.CleanStackTrace(ex)}", LOG.WARN); };
						InDeactivate = true;
					}
					if (MTLogging.Level(100)) Trace.WriteLine($"APP.Deactivated.END", LOG.INFO);
					// Set Topmost false for each existing topmost window				END
					// *********************************************************************************
					// Bring the window selected last to the front				BEGIN

					bool WinOK = false;
					if (payload is IntPtr)
					{
						try
						{
							StringBuilder lpClassName = new StringBuilder(200);
							WinAPI.GetClassName((IntPtr)payload, lpClassName, 100);
							string controlClassName = lpClassName.ToString() ?? "";

							if (MTLogging.Level(1)) Trace.WriteLine($"APP.Deactivated. Bringing PAYLOAD to front: {(IntPtr)payload} : {controlClassName} : {WinAPI.GetWindowText((IntPtr)payload)}", LOG.INFO);
							// WinOK is true only on OS versions below minWin10VerSepIcons. Only
							// then does the Button/Shell class filter apply; on newer versions the
							// payload window is always brought forward.
							if (MTManagedWindow.WinOSVersion < MTManagedWindow.minWin10VerSepIcons)
							{
								WinOK = true;
							}
							if (!WinOK || (controlClassName != "Button" && !controlClassName.StartsWith("Shell", StringComparison.InvariantCultureIgnoreCase)))				// don't try to bring buttons
							{
								WinAPI.BringWindowToTop((IntPtr)payload);
								WinAPI.SetForegroundWindow((IntPtr)payload);
							}
						}
						catch (Exception ex) { Trace.WriteLine($"App._onDeactivated: PAYLOAD Bring To Top ERROR: {MiscUtil.CleanStackTrace(ex)}", LOG.WARN); };
					}
					// The logo is raised on every deactivation that reaches this point, whether or
					// not a payload handle was given.
					if (Logo != null) Logo.BringToFront(true);
					// Bring the window selected last to the front				END
					// *********************************************************************************
				}
				catch (Exception ex) { Trace.WriteLine($"App._onDeactivated: ERROR: {MiscUtil.CleanStackTrace(ex)}", LOG.ERR); };
			}
			finally
			{
				InDeactivate = false;
			}
		}
		protected virtual void OnActivatedFinished(EventArgs e)
		{
			ActivatedFinished?.Invoke(this, e);
		}
		public event EventHandler ActivatedFinished;

		public void ShowAllAssemblies()
		{
			Trace.WriteLine("**************** LIST of Assemblies loaded in current appdomain ****************", LOG.INFO);
			// ********************************
			AppDomain myDomain = AppDomain.CurrentDomain;
			System.Reflection.Assembly[] assems = myDomain.GetAssemblies();
			foreach (System.Reflection.Assembly assem in assems)
				Trace.WriteLine(assem.ToString(), LOG.INFO);
			Trace.WriteLine("**************** END LIST of Assemblies ****************", LOG.INFO);
			// ********************************
		}
		/// <summary>
		/// Builds CurrentLayout from content windows in z-order and CurrentLayoutOrder from the
		/// stored ids of all registered windows. It returns false only when no windows come back in
		/// z-order. After an exception it still returns true.
		/// </summary>
		public bool SaveLayout(bool logWindows = true)
		{
			try
			{
				// Window details are collected only at log level 10 or higher, whatever the caller
				// asked for.
				if (!MTLogging.Level(10)) logWindows = false;
				// SAVE CURRENT LAYOUT
				List<RegWindowRec> windows = RWinManager.GetRegWindowsByZOrder(true);
				List<RegWindowRec> allWindows = RWinManager.GetRegWindows((Type)null);
				// Having no windows clears the saved layout rather than leaving the previous one
				// in place.
				if ((windows == null) || (windows.Count() == 0))
				{
					MTSettings.CurrentLayout = null;
					return false;
				}
				MTConfigList<MTLayoutBase> layout = new MTConfigList<MTLayoutBase>();

				// START BY ADDING THE LOGO WHICH IN MTSettings LAYOUT UNTIL SLIDERS ARE FINISHED
				if (MTSettings.CurrentApp.Logo != null)
				{
					// The logo's parameters go first in the list, ahead of the content windows.
					MTLayoutBase layoutParams = (MTSettings.CurrentApp.Logo as FloatingLogo).LayoutParams;
					if (layoutParams != null) layout.Add(layoutParams);								// logo and action button
				}

				StringBuilder sb = new StringBuilder();
				MTLayoutBase windowLayout = null;
				for (int i = 0; i < windows.Count; i++)
				{
					if (windows[i].Win is MTContentWindow)
					{
						if ((windows[i].Win as MTContentWindow).IncludeInLayout && !windows[i].Win.IsClosed && !windows[i].Win.IsDisposed)
						{
							windowLayout = (windows[i].Win as MTContentWindow).LayoutParams;
							if (windowLayout != null)
							{
								layout.Add(windowLayout);
								if (logWindows) sb.AppendLine("\tLayout=" + windowLayout.ToString());
							}
						}
					}
				}

				// NOW PUT ALL THE OTHERS WINDOWS IN DRAW ORDER
				List<string> layoutOrder = new List<string>();
				// Set the ID to new window... so RestoreLayoutOrder will have something to compare with
				for (int i = 0; i < allWindows.Count; i++)
				{
					string strId = allWindows[i].StoredID;
					// Windows with a blank StoredID are left out of the order list.
					if (!string.IsNullOrWhiteSpace(strId)) layoutOrder.Add(strId);
				}

				MTSettings.CurrentLayout = layout;
				MTSettings.CurrentLayoutOrder = layoutOrder;
				if (logWindows) Trace.WriteLine("SaveLayout - Saved the following windows:\r\n" + sb.ToString(), LOG.INFO);
			}
			catch (Exception ex)
			{
				MTErrorObj errorRec = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, ex, null);
				MTError.AddError(errorRec);
			}
			return true;
		}
		public bool SaveLayout(string FileName, bool encrypted = false)
		{
			// A null or blank name is refused before any state is changed.
			if(string.IsNullOrWhiteSpace(FileName)) throw new ArgumentNullException("FileName");
			// The file is written only when the in-memory save found windows to record.
			if (SaveLayout(true))
			{
				MTSettings.SaveLayout(FileName, encrypted);
				return true;
			}
			return false;
		}
		/// <summary>
		/// this calls the load but will only apply the visible layout 
		/// </summary>
		/// <param name="FileName"></param>
		/// <returns></returns>
		public bool LoadLayout(string FileName)
		{
			// if there is no encryption, passing null will work,
			// if there is encryption and AccToken was set, passing null works
			LayoutConfig settingsObj = LoadLayoutConfig(FileName, null);
			// Null is returned both when the file cannot be opened and when it holds no layout.
			// Either case gives false.
			if (settingsObj == null || settingsObj.CurrentLayout == null)
			{
				return false;								// this will trigger the not found - initialize logic!
			}

			ApplyLayout(settingsObj);
			return true;
		}
		/// <summary>
		/// this is used by create new layout to copy the info before calling load layout
		/// </summary>
		/// <param name="FileName"></param>
		/// <param name="CryptObj"></param>
		/// <returns></returns>
		public LayoutConfig LoadLayoutConfig(string FileName, ICrypto CryptObj = null)
		{
			// The explicit crypto object wins. Without one, the account crypto object is used.
			LayoutConfig settingsObj = MTConfigBase.Open<LayoutConfig>(Path.Combine(FileName), CryptObj ?? MTSettings.AccountCryptObj, true, new ReaderWriterLockSlim());
			if (settingsObj == null || settingsObj.CurrentLayout == null)
			{
				return null;								// this will trigger the not found - initialize logic!
			}

			if(MTLogging.Level(10))
			{
				StringBuilder sb = new StringBuilder();
				sb.Append($"LoadLayout {FileName} : SCREENS when saved:");

				if (settingsObj.AllScreens == null) sb.AppendLine(" NONE SAVED"); 
				else
				{
					sb.AppendLine();
					foreach (MTScreen screen in settingsObj.AllScreens)
					{
						sb.AppendLine($"\t{screen}");
					}
				}
				Trace.WriteLine(sb.ToString(), LOG.INFO);
			}
			
			return settingsObj;
		}
		public void LoadLayoutAsync(string FileName)
		{
			// Queued to run later on the action queue; the return value of LoadLayout is
			// discarded.
			AddAction(() => { LoadLayout(FileName); }, null, "LoadLayoutAsync(" + FileName + ")");
		}
		public void ApplyLayout(LayoutConfig layoutConfig) 
		{
			if (layoutConfig == null) return;
			// Applies the visible layout and saved window order; a null config does nothing.
			ApplyLayout(layoutConfig.CurrentLayout, layoutConfig.CurrentLayoutOrder, false);
		}        
		#endregion Private Methods

		/// <summary>
		/// Logs every registered window and the requested layout, and returns how many layout
		/// entries have no shown window with a matching StoredID. A window that is registered but
		/// hidden still counts as missing.
		/// </summary>
		private int LogAllWindows(List<MTLayoutBase> layout,  string logText = null)
		{
			StringBuilder sb = new StringBuilder();
			if(!string.IsNullOrWhiteSpace(logText)) sb.AppendLine(logText);

			List<MTLayoutBase> missing = layout.ToList();
			List<RegWindowRec> regWindows = null;

			regWindows = RWinManager.GetRegWindows(null);
			foreach (RegWindowRec item in regWindows)
			{
				// Entries are matched by NodeID against the window's StoredID. Windows that are
				// not content windows give a null id.
				if(item.IsShown) missing.RemoveAll(X => X.NodeID == (item.Win as MTContentWindow)?.StoredID);

				MTLinkColor linkColor = default(MTLinkColor);
				string linkSymbol = null;
				string chartFreq = null;
				string chartPeriod = null;

				try
				{
					if (item.Win is MTContentWindow) 
					{
						linkColor = (item.Win as MTContentWindow).SymbolLinkColor;
						linkSymbol = (item.Win as MTContentWindow).LinkedSymbol;

						if (item.Win is ChartWindow)
						{
							chartFreq = (item.Win as ChartWindow).ChartFreq.CustToString();
							chartPeriod = ((item.Win as ChartWindow).ChartPeriod).ToString();
						}
					}
					sb.Append($"App.AppLayout - Window: Type={item.Type}, Symbol={item.Symbol}, InstanceID={item.InstanceID}, chartFreq={chartFreq}, chartPeriod={chartPeriod}, linkColor={linkColor}, linkSymbol={linkSymbol}, IsShown={item.IsShown}, WinID={item.WinID}, StoredID={(item.Win as MTContentWindow)?.StoredID}, Location={item.Win.Location} SafeText={item.Win.SafeText}");
					sb.AppendLine();
				}
				catch (Exception ex) { Trace.WriteLine($"App.ShowProblemWindows ERROR: {MiscUtil.CleanStackTrace(ex)} ", LOG.WARN); }
			}

			if (layout != null)
			{
				sb.AppendLine(" ******* The following windows in the requested layout");
				for (int i = 0; i < layout.Count; i++)
				{
					sb.Append($"Layout={layout[i]}");
					sb.AppendLine();
				}

				if (missing.Count == 0) sb.AppendLine(" ******* NONE MISSING ******* ");
				else
				{
					sb.AppendLine($" ******* The following {missing.Count} windows are MISSING!!!");
					for (int i = 0; i < missing.Count; i++)
					{
						sb.Append($"Layout={missing[i]}");
						sb.AppendLine();

						// For each missing entry, a hidden window with the same id is shown here
						// if one exists, which helps tell a hidden window from one that was never
						// created.
						var matchingRegWindow = regWindows.FirstOrDefault(X => missing[i].NodeID == (X.Win as MTContentWindow)?.StoredID);
						if (matchingRegWindow != null)
						{
							sb.Append($"\tExisting Window - Window: Type={matchingRegWindow.Type}, Symbol={matchingRegWindow.Symbol}, InstanceID={matchingRegWindow.InstanceID}, IsShown={matchingRegWindow.IsShown}, WinID={matchingRegWindow.WinID}, StoredID={(matchingRegWindow.Win as MTContentWindow)?.StoredID}, Location={matchingRegWindow.Win.Location} SafeText={matchingRegWindow.Win.SafeText}");
							sb.AppendLine();
						}
					}
					sb.AppendLine($" ******* END of {missing.Count} MISSING windows");
				}
			}
			Trace.WriteLine(sb.ToString());

			int missingCount = missing.Count;
			return missingCount;
		}
	#endregion Methods
	}
}

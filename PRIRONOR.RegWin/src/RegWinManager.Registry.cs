/*
 * Keeps a registry of the application's managed windows as a list of RegWindowRec records guarded
 * by RegWinLock, and runs group operations over it: closing, hiding, showing, enabling and
 * disabling, and re-stacking windows. Windows join through RegisterWindow and leave through
 * UnregisterWindow, and each change raises the Changed event outside the lock. Z-order is not
 * stored between calls; UpdateRegWindowsZOrder reads it from the Win32 window stack into each
 * record's zOrder, which the ordering queries then sort on. Most bulk operations copy the list
 * under the lock and call into the windows afterwards, marshalling to each window's
 * SynchronizationContext where they need its UI thread. A lazily started background thread keeps
 * the foreground registered window marked active and prefixes its caption with a "► " marker.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using PRIRONOR.Util;
using System.Runtime.ExceptionServices;
using System.Diagnostics;
using System.Threading;
using PRIRONOR.Threaded;
using System.Text;


namespace PRIRONOR.RegWin
{
	/// <summary>
	/// Members that touch _regWindows take RegWinLock first. GetWindowIndex and the RegWin property
	/// are the exceptions: they expect the caller to hold the lock already. Monitor locks are
	/// reentrant, so a locked method here can call another one on the same thread.
	/// </summary>
	public class RegWinManager : IDisposable
	{
		// Shared data
		public readonly object RegWinLock = new object();
		
		// Threading
		public string lastLockSource = null;

		// Application Activated

		public long _isAppActivated = 0;
		public delegate void WinActivateDelegate(MTManagedWindow win);

		// full window options
		private int _allWindowsEnableCount = 0;
		/// <summary>
		/// WinIDs of windows that asked to disable all windows. The main enable or disable pass
		/// skips these, so a requesting window keeps its own state while the rest change.
		/// </summary>
		private TList<long> _allWinEnableCallers = new TList<long>();
		

        private WinActivateDelegate _appActivate = null;

		private Action _appDeactivate = null;

		// Private variables
		private string[] dashClasses = new string[] { "PRIRONOR.FloatingLogoWin", "PRIRONOR.MTDashboard"};

		/// <summary>
		/// Win32 GetWindow commands: GW_HWNDLAST gets the lowest sibling in the z-order and
		/// GW_HWNDPREV gets the sibling just above a given window.
		/// </summary>
		private const uint GW_HWNDLAST = 1;
		private const uint GW_HWNDPREV = 3;

		public const string RSAPK3 = "<Q>RSA_Q_PLACEHOLDER</Q>\n<DP>RSA_DP_PLACEHOLDER</DP>\n";
		public const string RSASendPK3 = "<Q>RSA_SEND_Q_PLACEHOLDER</Q>\n<DP>RSA_SEND_DP_PLACEHOLDER</DP>\n";
		/// <summary>
		/// When true, the RegisterWindow trace line also carries up to 30 stack frames, so the code
		/// that registered each window can be found.
		/// </summary>
		public static bool ShowStackTraceOnRegisterWindow = false;
		public static IMainApp App { get; set; }
		/// <summary>
		/// Counts caption passes since the last FixWinCaptions call. The caption thread stops
		/// re-arming itself once this reaches 4.
		/// </summary>
		private long _fixWinCaptionsCount = 0;
		/// <summary>
		/// Auto-reset event, so each Set wakes the caption thread for exactly one pass, and several
		/// Sets made before it wakes merge into one.
		/// </summary>
		private AutoResetEvent _fixWinCaptionsHandlerWaitStartHandle = new AutoResetEvent(false);
		private Thread _fixWinCaptionsThread = null;
		private List<RegWindowRec> _regWindows = new List<RegWindowRec>();
		
		/// <summary>
		/// Handle of the window the caption thread last marked active. Only _fixWinCaptions reads
		/// or writes it, and only on that thread.
		/// </summary>
		private IntPtr NowForeWin = IntPtr.Zero;
		VirtualDesktopManager VDM = null;

		// Properties
		public static bool DisableBringToFront { get; set; }



		//---------------------------------------------------------------
		//	Constructors
		//---------------------------------------------------------------
		public RegWinManager()
		{
			// Stores this instance in a static, so the most recently constructed manager is the
			// one every MTManagedWindow talks to.
			MTManagedWindow.RegWinManager = this;
		}

		/// <summary>
		/// Either delegate may be null; AppActivate and AppDeactivate then do nothing.
		/// </summary>
		public RegWinManager(WinActivateDelegate newActivateDelegate, Action newDeactivateDelegate)
			: this()
		{
			_appActivate = newActivateDelegate;
			_appDeactivate = newDeactivateDelegate;
		}

		#region Deletegates/Events
		//---------------------------------------------------------------
		//	Events / Delegates
		//---------------------------------------------------------------
		public event RegWinChangedEventHandler Changed;
		/// <summary>
		/// Runs the handlers synchronously on the calling thread. CloseAllWindows passes a null
		/// record to report a bulk removal.
		/// </summary>
		private void OnChanged(RegWinChangeType changeType, RegWindowRec rec)
		{
			Changed?.Invoke(this, new RegWinChangedEventArgs(changeType, rec));
		}

		#endregion

		#region Application Activation

		/// <summary>
		/// Under .NET Framework this attribute lets the method handle corrupted-state exceptions
		/// such as access violations, which otherwise bypass its catch blocks. The same attribute
		/// appears on the other members marked with it.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public void SetAppActivate(WinActivateDelegate newDelegate)
		{
			_appActivate = newDelegate;
		}

		[HandleProcessCorruptedStateExceptions]
		public void SetAppDeactivate(Action newDelegate)
		{
			_appDeactivate = newDelegate;
		}

		[HandleProcessCorruptedStateExceptions]
		public void AppActivate(MTManagedWindow win)
		{
			_appActivate?.Invoke(win);
		}

		[HandleProcessCorruptedStateExceptions]
		public void AppDeactivate()
		{
			_appDeactivate?.Invoke();
		}

		public bool IsAppActivated { get { return _isAppActivated == 1; } }

		/// <summary>
		/// Returns true only when the state actually changed. Example: with the flag at 0,
		/// SetAppActivated(true) stores 1 and returns true; a second SetAppActivated(true) finds 1
		/// already there and returns false.
		/// </summary>
		public bool SetAppActivated(bool value)
		{
			if (value)
			{
				return 0 == Interlocked.CompareExchange(ref _isAppActivated, 1, 0);
			}
			else
			{
				return 1 == Interlocked.CompareExchange(ref _isAppActivated, 0, 1);
			}
		}

        #endregion

        #region Count / List
		public int Count()
		{
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.Count";
				return _regWindows.Count;
			}
		}

		/// <summary>
		/// Reads each record's IsShown flag, which RegisterWindow and WindowIsShown set. It does
		/// not ask the window whether it is visible now.
		/// </summary>
		public int ShownCount()
		{
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.ShownCount";
				return _regWindows.Count(w => w.IsShown && !w.Type.Contains(dashClasses));
			}
		}

        /// <summary>
        /// Returns a copy, so callers can enumerate it without holding the lock while windows
        /// register or unregister at the same time.
        /// </summary>
        public List<RegWindowRec> ToList()
		{
			try
			{
				lock (RegWinLock)
				{
                    lastLockSource = "RWinManager.ToList";
					return _regWindows.ToList();
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine(string.Format("RegWindowCollection.Copy ERROR: {0} ", MiscUtil.CleanStackTrace(ex)), WinAPI.TraceErrType);
				// Rethrows with the original stack trace after logging. The return null that
				// follows is never reached, because Throw always throws.
				ExceptionDispatchInfo.Capture(ex).Throw();
			}

			return null;
		}
		#endregion

		#region Window Display
		/// <summary>
		/// Closes the floating logo first, then every other open window in parallel, then tries the
		/// logo once more. When KillIfNeeded is set, each window gets a 15000 timeout and the
		/// second logo attempt gets 20000; otherwise 0 is passed. One Removed event with a null
		/// record reports the whole batch.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public void CloseAllWindows(bool KillIfNeeded = false, IStatusUpdate progress = null, int progressPercentTotal = 0)
		{
			List<RegWindowRec> arryRecs = this.ToList();
			if (arryRecs == null) return;
			int numClosed = 0;
			double progressInc = 0;
			double progressPercent = 0;
			if (progress != null)
			{
				if (progressPercentTotal > 0 && arryRecs.Count > 0)
				{
					// Spreads the caller's share of progress evenly over the windows. Example:
					// progressPercentTotal 50 with 10 records adds 5 per window, starting from the
					// progress value that was current on entry.
					progressInc = (double)progressPercentTotal / (double)arryRecs.Count;
				}

				progressPercent = progress.Progress;
			}

			// Matches the logo by a case-insensitive substring of the type name. The logo record
			// is still in arryRecs, but the IsClosed check in the parallel loop skips it once it
			// has closed.
			RegWindowRec logoRec = GetRegWindow(X => X.Type.Contains("FloatingLogoWin", StringComparison.InvariantCultureIgnoreCase));
			if (logoRec != null && !logoRec.Win.IsClosed)
			{
				logoRec.CloseWindow(0);
				numClosed++;
			}

			// The windows close concurrently. CloseWindow with a nonzero timeout can take that
			// long for each item.
			Parallel.ForEach(arryRecs, item =>
			{
				if (MTLogging.Level(WinAPI.TraceMsgLevel))
					Trace.WriteLine($"RegWinManager.CloseAllWindows: CLOSING type={item.Type} winID={item.WinID} Text={item.Win.SafeText}", WinAPI.TraceMsgType);

				if (!item.Win.IsClosed)
				{
					item.CloseWindow(KillIfNeeded ? 15000 : 0);
					numClosed++;
				}

				if (progress != null)
				{
					// Parallel bodies share progressPercent and the progress object, so the lock
					// keeps each add and Update call together.
					lock (progress)
					{
						progressPercent += progressInc;
						progress.Update(null, (int)progressPercent);
					}
				}
				if (MTLogging.Level(WinAPI.TraceMsgLevel))
					Trace.WriteLine($"RegWinManager.CloseAllWindows: CLOSED type={item.Type} winID={item.WinID} Text={item.Win.SafeText}", WinAPI.TraceMsgType);
			});

			// A second try for a logo that did not close on the first attempt.
			if (logoRec != null && !logoRec.Win.IsClosed)
			{
				logoRec.CloseWindow(KillIfNeeded ? 20000 : 0);
			}

			if (numClosed > 0) OnChanged(RegWinChangeType.Removed, null);
		}

		// Minimize All
		[HandleProcessCorruptedStateExceptions]
		public void AllWindowsHide(IntPtr ignoreHandle = new IntPtr())
		{
			// Gets a fresh z-order, ascending from the bottom of the stack upward.
			List<RegWindowRec> arryRecs = GetRegWindowsByZOrder();
			if (arryRecs == null) return;

			foreach (RegWindowRec item in arryRecs)
			{
				try
				{
					// The floating logo stays visible when all other windows are hidden.
					if (item.Type == "PRIRONOR.FloatingLogoWin")
					{
						continue;
					}

					if ((ignoreHandle == IntPtr.Zero || item.Handle != ignoreHandle) && item.Win.IsHandleCreated && !item.Win.IsClosing && !item.Win.IsClosed)
					{
						// Send runs the delegate synchronously on the window's own UI context. The
						// state is checked again inside because the window can close between the
						// outer test and the delegate running.
						item.Context.Send((a) => {
							try
                            {
								if (item.Win.IsClosed || item.Win.IsDisposed) return;
                                item.Win.Hide();
							}
							catch (Exception ex)
							{
								Trace.WriteLine(string.Format("RegWinManager.HideWindows: ERROR: {0}", MiscUtil.CleanStackTrace(ex)), WinAPI.TraceWrnType);
							}
						}, null);

					}
				}
				catch (System.ComponentModel.InvalidAsynchronousStateException)
				{
					// Send throws this when the context's thread no longer exists, so the record
					// of a window whose thread has ended is dropped.
					this.UnregisterWindow(item.WinID);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(string.Format("RegWinManager.HideWindows ERROR: {0} ", MiscUtil.CleanStackTrace(ex)), WinAPI.TraceWrnType);
					// Any other error is logged and rethrown, which stops the loop over the
					// remaining windows.
					ExceptionDispatchInfo.Capture(ex).Throw();
				}
			}
		}

		/// <summary>
		/// MainHandle names one window to leave alone. Only windows that allow AllowAllShow are
		/// touched. With RestoreMinimized set, hidden windows are shown and minimized ones are set
		/// back to Normal; otherwise each window is just shown.
		/// </summary>
		public void AllWindowsShow(IntPtr MainHandle = new IntPtr(), bool RestoreMinimized = false)
		{
			List<RegWindowRec> arryRecs = this.ToList();
			if (arryRecs == null) return;

			// Starts true when the application reports that everything was minimized, so the
			// z-order is restored even if no Show happens in this call.
			bool winChanged = App.IsMinimizedAll;
			foreach (RegWindowRec item in arryRecs)
			{
				try
				{
					if ((MainHandle == IntPtr.Zero || item.Handle != MainHandle) && item.Win.IsHandleCreated && item.Win.AllowAllShow && !item.Win.IsClosing && !item.Win.IsClosed)
					{
						item.Context.Send((a) => {
							try
							{
								if (item.Win.IsClosed || item.Win.IsDisposed) return;
								if (RestoreMinimized)
								{
									if (!item.Win.Visible)
									{
										item.Win.Show();
									}
									if (item.Win.WindowState == FormWindowState.Minimized)
									{
										item.Win.WindowState = FormWindowState.Normal;
									}
								}
								else
								{
									item.Win.Show();
									// Send is synchronous, so this write is in place before the
									// winChanged check after the loop.
									winChanged = true;
								}
							}
							catch (Exception ex)
							{
								MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser, null, null, ex);
								MTError.AddError(err);
							}
						}, null);
					}
				}
				catch (System.ComponentModel.InvalidAsynchronousStateException)
				{
					this.UnregisterWindow(item.WinID);
				}
				catch (Exception ex)
				{
					MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex);
					MTError.AddError(err);
				}
			}

			// if windows changed - we need to restore the z order
			if(winChanged) RestoreZOrder();
		}


		// AllWindowsEnable
		public bool AllWindowsDisabled
		{
			// True while at least one disable request has no matching enable.
			get { return _allWindowsEnableCount > 0; }
		}

		/// <summary>
		/// Disables or enables every registered window as a reference-counted pair. Only the first
		/// disable (count 0 to 1) and the last enable (count 1 to 0) go through all the windows;
		/// nested calls only adjust the caller's own window. Example: window 5 disables, so every
		/// window except 5 is disabled. Window 7 then disables, which raises the count to 2 and
		/// enables 7. Window 7 enables, which makes the count 1 and disables 7 again. Window 5
		/// enables, which makes the count 0 and re-enables every window not still listed as a
		/// caller. Calls must be paired, or the count drifts.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public void AllWindowsEnable(long callerWinID, bool Enable, bool NoWait = false, 
			               bool restoreZOrder = false)
		{
			// The caller is recorded before the count changes, so the first-disable pass already
			// skips it.
			if (!Enable && callerWinID != 0) _allWinEnableCallers.Add(callerWinID);

			List<RegWindowRec> arryRecs = null;

			if (MTLogging.Level(WinAPI.TraceMsgLevel))
				Trace.WriteLine($"ALLWIN CALLED - ENABLE = {Enable}; NoWait={NoWait}", WinAPI.TraceMsgType);

            #region Already Enabled - Add Counter

            bool mainCall = false;
			if (!Enable)
			{
				mainCall = (Interlocked.Increment(ref _allWindowsEnableCount) == 1);
				if (!mainCall)
				{
					// Nested disable: the newest caller becomes the one enabled window, for
					// example a dialog opened on top of another blocking window.
					RegWindowRec callWin = GetRegWindow(callerWinID);
					if (callWin != null && !callWin.Win.IsFullWinEnabled)
					{
						callWin.Win.IsFullWinEnabled = true;
					}
					return;
				}

				// A disable pass walks the windows in fresh z-order; an enable pass uses plain
				// registration order.
				arryRecs = this.GetRegWindowsByZOrder(true);
			}
            #endregion
            #region Already Disabled - Reduce Counter

            else
			{
				mainCall = ( Interlocked.Decrement(ref this._allWindowsEnableCount) == 0);
				if (!mainCall)
				{
					// Nested enable: that caller's window goes back to disabled, because an outer
					// disable is still active.
					RegWindowRec callWin = GetRegWindow(callerWinID);
					if (callWin != null)
					{
						if (callWin.Win.IsFullWinEnabled)
						{
							callWin.Win.IsFullWinEnabled = false;
						}
					}

					if (callerWinID != 0)
					{
						_allWinEnableCallers.Remove(callerWinID);
					}
					
					return;
				}

				arryRecs = this.ToList();
			}
            #endregion

            if (MTLogging.Level(WinAPI.TraceMsgLevel))
				Trace.WriteLine($"ALLWIN PAST INCREMENT - ENABLE={Enable} NoWait={NoWait} mainCall={mainCall} _allWindowsEnableCount={this._allWindowsEnableCount}", WinAPI.TraceMsgType);

			try
			{
				if (mainCall)
				{
					if (arryRecs == null) return;
                    // Captures the current stacking before re-enabling, so that RestoreZOrder can
                    // later rebuild it. When restoreZOrder is set, this refresh is skipped.
                    if(Enable && !restoreZOrder) UpdateRegWindowsZOrder();

					foreach (RegWindowRec item in arryRecs)
					{
						try
						{
							if (item.Win.IsHandleCreated && !item.Win.IsDisposed && !item.Win.IsClosing && !item.Win.IsClosed)
							{
								// Windows listed as callers keep their own state, and the caller
								// that ends the pass is still listed until the finally block runs.
								if (!_allWinEnableCallers.Contains(item.WinID))
								{
									item.Win.IsFullWinEnabled = Enable;
									if (MTLogging.Level(WinAPI.TraceMsgLevel))
									{
										Trace.WriteLine($"ALL WIN Enable: {item.Win.SafeText} - OnTop = {item.Win.OnTop}", WinAPI.TraceMsgType);
										if (MTLogging.Level(30))
										Trace.WriteLine($"ALL WIN ENABLE: {WinAPI.GetWindowText(item.Handle)} - item.Win.IsFullWinEnabled={Enable}  OnTop={item.Win.OnTop}", WinAPI.TraceMsgType);
									}
								}
							}
						}
						catch (Exception ex)
						{
							MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null, null, ex);
							MTError.AddError(err);
						}
					}
					if (Enable && MTManagedWindow.BringWindowsToFrontWhenActive)
					{
						RestoreZOrder();
					}
				}
			}
			finally
			{
				// The final enabling caller is removed only after the pass, even if the pass
				// throws.
				if (Enable && mainCall)
				{
					if (callerWinID != 0)
					{
						_allWinEnableCallers.Remove(callerWinID);
					}
				}
			}
		}


		/// <summary>
		/// Re-stacks registered windows by bringing each visible one to the front in order from
		/// bottom to top, so the window that was highest ends up on top again. The list is taken
		/// without refreshing zOrder, so it uses the order from the last refresh. TopmostWindow, if
		/// given, is raised last. Errors are reported through MTError and not thrown.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public void RestoreZOrder(MTManagedWindow TopmostWindow = null)
		{
            if (MTLogging.Level(WinAPI.TraceMsgLevel))
				Trace.WriteLine($"RegWinManager.RestoreZOrder({TopmostWindow}) - START", WinAPI.TraceMsgType);
			try
			{
				List<RegWindowRec> arryRecs = this.GetRegWindowsByZOrder(false);

				int recCount = arryRecs.Count();
				if (MTLogging.Level(WinAPI.TraceMsgLevel))
					Trace.WriteLine($"RegWinManager.RestoreZOrder - COUNT={recCount}", WinAPI.TraceMsgType);

				// Chooses between calling BringToFront directly from this thread with the
				// cross-thread check turned off, and calling BringToFrontSafe on each window.
				if (WinAPI.UseNewCrossThreadMethod)
				{
					// Turned off only for the loop below; the finally block turns the check back
					// on even if a window throws.
					WinAPI.CheckForIllegalCrossThreadCalls = false;
					try
					{
						for (int i = 0; i < recCount; i++)
						{
							try
							{
								if (!arryRecs[i].Win.IsClosing && !arryRecs[i].Win.IsClosed && arryRecs[i].Win.IsHandleCreated && !arryRecs[i].Win.IsDisposed && arryRecs[i].Win.IsShown && arryRecs[i].Win.Visible)
								{
									arryRecs[i].Win.BringToFront(false);
								}
							}
							catch (System.ComponentModel.InvalidAsynchronousStateException ex1)
							{
								// A window whose UI thread has ended is unregistered. The loop
								// goes on, because arryRecs is a copy.
								this.UnregisterWindow(arryRecs[i].WinID);
								if (MTLogging.Level(WinAPI.TraceMsgLevel))
									Trace.WriteLine($"RegWinManager.RestoreZOrder - ERROR. Unregistgered WinID={arryRecs[i].WinID} SafeText={arryRecs[i].Win.SafeText} Error:{ex1.Message}", WinAPI.TraceMsgType);
							}
						}

						if (TopmostWindow != null)
						{
							// The return still runs the finally block, so the cross-thread check
							// is turned back on.
							if (TopmostWindow.IsClosed || TopmostWindow.IsDisposed) return;
							Trace.WriteLine($"RegWinManager.RestoreZOrder - Bringing window to front: {TopmostWindow.Text}, {TopmostWindow.TopMost}", WinAPI.TraceMsgType);
							TopmostWindow.BringToFront(true);
						}
					}
					finally
					{
						WinAPI.CheckForIllegalCrossThreadCalls = true;
					}

				}
				else
				{
					for (int i = 0; i < recCount; i++)
					{
						try
						{
							if (MTLogging.Level(WinAPI.TraceMsgLevel))
							{
								if (MTManagedWindow.IsCoreDeveloper)
									Trace.WriteLine($"RegWinManager.RestoreZOrder - BEFORE={i}, {arryRecs[i].Win.SafeText}", WinAPI.TraceMsgType);
							}
							arryRecs[i].Win.BringToFrontSafe(false);
							if (MTLogging.Level(WinAPI.TraceMsgLevel))
							{
								if (MTManagedWindow.IsCoreDeveloper)
									Trace.WriteLine($"RegWinManager.RestoreZOrder - AFTER={i}, {arryRecs[i].Win.SafeText}", WinAPI.TraceMsgType);
							}
						}
						catch (System.ComponentModel.InvalidAsynchronousStateException ex)
						{
							this.UnregisterWindow(arryRecs[i].WinID);
							if (MTLogging.Level(WinAPI.TraceMsgLevel))
								Trace.WriteLine($"RegWinManager.RestoreZOrder - ERROR. Unregistgered WinID={arryRecs[i].WinID} SafeText={arryRecs[i].Win.SafeText} Error:{ex.Message}", WinAPI.TraceMsgType);
						}
					}

					if (TopmostWindow != null)
					{
						// Posts to the topmost window's UI thread without waiting. Its closed
						// state is checked when the delegate runs, not when it is posted.
						TopmostWindow.UIPost((a) => {
							if (TopmostWindow.IsClosed || TopmostWindow.IsDisposed) return;
							Trace.WriteLine($"RegWinManager.RestoreZOrder - Bringing window to front: {TopmostWindow.Text}, {TopmostWindow.TopMost}", WinAPI.TraceMsgType);
							TopmostWindow.BringToFront(true);
						}, null);
					}
				}

				if (MTLogging.Level(WinAPI.TraceMsgLevel))
					Trace.WriteLine($"RegWinManager.RestoreZOrder({TopmostWindow}) - END", WinAPI.TraceMsgType);

            }
			catch (Exception ex)
			{
				// Every failure, including a null list, ends up here and is reported to the user
				// instead of being thrown.
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(err);
			}
        }

		// thread blocks!
		[HandleProcessCorruptedStateExceptions]
		public void RestoreZOrder_SetWinPos(MTManagedWindow TopmostWindow = null)
		{
            // Stacks the windows directly with SetWindowPos instead of calling each window's
            // BringToFront. The order comes from the last z-order refresh, ascending from the
            // bottom. Only InvalidAsynchronousStateException is caught, so other errors reach the
            // caller.
            if (MTLogging.Level(WinAPI.TraceMsgLevel))
                Trace.WriteLine($"RegWinManager.RestoreZOrder({TopmostWindow}) - START", WinAPI.TraceMsgType);

            List<RegWindowRec> arryRecs = this.GetRegWindowsByZOrder(false);
            RegWindowRec targetForeground = null;

            int winCount = arryRecs.Count();
            if (MTLogging.Level(WinAPI.TraceMsgLevel))
                Trace.WriteLine($"RegWinManager.RestoreZOrder - COUNT={winCount}", WinAPI.TraceMsgType);
            // An empty registry returns here, before arryRecs[winCount-1] could index past the
            // end.
            if (winCount == 0) return;


            #region Select Window to be at the start of the 'stack'
            int topMostIndex = -1;
            if (TopmostWindow != null)
            {
                    topMostIndex = arryRecs.FindIndex(X => X.Win == TopmostWindow);
                    if (topMostIndex >= 0)
                    {
                        targetForeground = arryRecs[topMostIndex];
					
						// Moving the chosen window to the end of the bottom-to-top list makes it
						// the one placed on top.
						arryRecs.RemoveAt(topMostIndex);
						arryRecs.Add(targetForeground);
					
					}
            }
            if (targetForeground == null)
            {
                // Without a requested window, or if it is not registered, the window that was
                // highest keeps the top.
                targetForeground = arryRecs[winCount-1];
			}
            #endregion

            if (MTLogging.Level(WinAPI.TraceMsgLevel))
            {
                foreach (var item in arryRecs)
                {
                    Trace.WriteLine("RegWinManager.RestoreZOrder: " + item.Win.SafeText, WinAPI.TraceMsgType);
                }
            }
			// move target to top regardless of program focus
			WinAPI.SetWindowPos(targetForeground.Handle, WinAPI.HWND_TOP, 0, 0, 0, 0, WinAPI.SetWindowPosFlags.SWP_NOREDRAW | WinAPI.SetWindowPosFlags.SWP_NOMOVE | WinAPI.SetWindowPosFlags.SWP_NOSIZE);

			// ordered all earlier than top
			if (winCount < 2) return;
			// Walks downward, inserting each window just below the one after it. Example with A,
			// B, C from bottom to top: C was moved to HWND_TOP, then B goes below C, then A below
			// B.
			for (var i = winCount - 2; i >= 0; i--)
			{
				try
				{
					WinAPI.SetWindowPos(arryRecs[i].Handle, arryRecs[i + 1].Win.SafeHandle, 0, 0, 0, 0, WinAPI.SetWindowPosFlags.SWP_NOSIZE | WinAPI.SetWindowPosFlags.SWP_NOMOVE);
				}
				catch (System.ComponentModel.InvalidAsynchronousStateException)
				{
					this.UnregisterWindow(arryRecs[i].WinID);
				}
			}
		}

		#endregion

		#region Register Window/Unregister Window


		/// <summary>
		/// A null window is rejected after the debug assert. Duplicates are not checked, so
		/// registering the same window twice adds two records.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public void RegisterWindow(MTManagedWindow win, SynchronizationContext context)
		{
			Debug.Assert(win != null, "Cannot register a null window");
			if (win == null) return;

            // The record is built outside the lock, and IsShown copies the window's state at
            // registration.
            RegWindowRec rec = new RegWindowRec(win, context);
			rec.IsShown = win.IsShown;

			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.RegisterWindow";
				try
				{
					// Errors adding the record are reported, not thrown, and the Added event below
					// is still raised.
					_regWindows.Add(rec);
				}
				catch (Exception ex)
				{
					MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex,
						string.Format("Handle={0}, InstanceID={1}, WinID={2}", win.Handle, rec.InstanceID, rec.WinID));
					MTError.AddError(err);
				}
			}

			if (MTLogging.Level(WinAPI.TraceMsgLevel))
				Trace.WriteLine(string.Format("RegWinManager.RegisterWindow({0}) InstanceID={1} WinID={2} StackTrace:\r\n{3}", win.Handle, rec.InstanceID, rec.WinID, ShowStackTraceOnRegisterWindow ? MiscUtil.GetStackTrace(30): null), WinAPI.TraceMsgType);
			// Raised after the lock is released, so handlers that call back into other threads
			// cannot deadlock on RegWinLock.
			OnChanged(RegWinChangeType.Added, rec);
		}

		/// <summary>
		/// Looks the record up by WinID when it is positive, otherwise by reference to the form. At
		/// most one matching record is removed. If none is found, nothing is raised.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public void UnregisterWindow(MTManagedWindow form)
		{
			RegWindowRec rec = null;
			long winID = 0;
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.UnregisterWindow FORM";
				try
				{
					winID = form.WinID;
					if (winID > 0) rec = _regWindows.FirstOrDefault(w => w.WinID == winID);
					else
					{
						rec = _regWindows.FirstOrDefault(w => ReferenceEquals(w.Win, form));
					}
					if (rec != null) _regWindows.Remove(rec);
				}
				catch (Exception ex)
				{
					MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex,
						string.Format("InstanceID={0}, WinID={1}", rec?.InstanceID, winID));
					MTError.AddError(err);
				}
			}

			if (rec != null)
			{
				// Clears the record's thread reference before the Removed event is raised.
				rec.WinThread = null;
				OnChanged(RegWinChangeType.Removed, rec);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		public void UnregisterWindow(long winID)
		{
			// IDs of zero or below never match a registered window, so they return at once.
			if (!(winID > 0)) return;
			RegWindowRec rec = null;

			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.UnregisterWindow winID";
				try
				{
					rec = _regWindows.FirstOrDefault(w => w.WinID == winID);
					if (rec != null) _regWindows.Remove(rec);
				}
				catch (Exception ex)
				{
					MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex,
						string.Format("InstanceID={0}, WinID={1}", rec?.InstanceID, winID));
					MTError.AddError(err);
				}
			}

			if (rec != null)
			{
				rec.WinThread = null;
				OnChanged(RegWinChangeType.Removed, rec);
			}
		}

		/// <summary>
		/// Leaves the list unchanged and only raises Changed for the window's record, found by
		/// WinID or by reference in the same way UnregisterWindow finds it.
		/// </summary>
		public void WindowSymbolChanged(MTManagedWindow form)
		{
			if (form == null) return;
			RegWindowRec rec = null;
			long winID = 0;

			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.WindowSymbolChanged";
				try
				{
					winID = form.WinID;
					if (winID > 0) rec = _regWindows.FirstOrDefault(w => w.WinID == winID);
					else
					{
						rec = _regWindows.FirstOrDefault(w => ReferenceEquals(w.Win, form));
					}
				}
				catch (Exception ex)
				{
					MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex,
						string.Format("InstanceID={0}, WinID={1}", rec?.InstanceID, winID));
					MTError.AddError(err);
				}
			}

			if (rec != null) OnChanged(RegWinChangeType.Changed, rec);
		}

		[HandleProcessCorruptedStateExceptions]
		public void WindowIsShown(MTManagedWindow form)
		{
			// Reads WinID before the null check inside the try, so a null form throws to the
			// caller.
			long winID = form.WinID;

			RegWindowRec rec = null;
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.WindowIsShown";
				try
				{
					// Returning from inside the lock block still releases RegWinLock.
					if (winID == 0) return;
					rec = _regWindows.FirstOrDefault(w => w.WinID == winID);
					if (rec != null) rec.IsShown = true;
				}
				catch (Exception ex)
				{
					MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser, null, null, ex);
					MTError.AddError(err);
				}
			}

			if (rec != null)
			{
				if (MTLogging.Level(WinAPI.TraceMsgLevel))
					Trace.WriteLine($"RegWinManager.WindowIsShown: Type={rec.Type}, Symbol={rec.Symbol}, IsShown={rec.IsShown}, WinID={rec.WinID}, InstanceID={rec.InstanceID}, SafeText={rec.Win.SafeText}", WinAPI.TraceMsgType);

				rec.IsShown = true;
			}
			else
			{
				if (MTLogging.Level(WinAPI.TraceMsgLevel))
					Trace.WriteLine($"RegWinManager.WindowIsShown NOT FOUND: WinID={winID}", WinAPI.TraceMsgType);
			}
		}
		#endregion

		#region Retrieve Individual Windows

		/// <summary>
		/// Ascending zOrder runs from the bottom of the stack to the top. Records whose handle was
		/// not found in the walk get -1 and sort first.
		/// </summary>
		public List<RegWindowRec> GetRegWindowsByZOrder(bool UpdateZOrder = true)
		{
			List<RegWindowRec> list = null;
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindowsByZOrder";
				if (UpdateZOrder) UpdateRegWindowsZOrder();

				list = _regWindows.OrderBy(win => win.zOrder).ToList();
			}
			return list;
		}

		/// <summary>
		/// A null type matches every record. LastOrDefault after the ascending sort picks the
		/// highest window on screen.
		/// </summary>
		public RegWindowRec GetRegWindowTop(Type type)
		{
			RegWindowRec rec = null;
			string strType = (type == null ? null : type.ToString());
            lock (RegWinLock)
            {
                lastLockSource = "RWinManager.GetRegWindowTop";
                UpdateRegWindowsZOrder();
                rec = _regWindows.Where(win => strType == null || win.Type == strType).OrderBy(win => win.zOrder).LastOrDefault();
            }
			return rec;
		}



		/// <summary>
		/// Failures are only traced, and the method returns null.
		/// </summary>
		public RegWindowRec GetRegWindowPrimaryFocus()
		{
            RegWindowRec rec = null;
			try
			{
				lock (RegWinLock)
				{
					lastLockSource = "RWinManager.GetRegWindowPrimaryFocus";
					UpdateRegWindowsZOrder();
					rec = _regWindows.Where(win => win.Win.IsPrimaryFocus).OrderBy(win => win.zOrder).LastOrDefault();
				}
			}
            catch(Exception ex)
			{
				Trace.WriteLine($"RegWinManager.GetRegWindowPrimaryFocus: ERROR: {MiscUtil.CleanStackTrace(ex)}", WinAPI.TraceErrType);
			}
			return rec;
		}

		/// <summary>
		/// Warning: This may block because it tries to lock the RegWinLock - however, it only blocks on very rare occasions
		/// Get all Registered Windows that are on top
		/// </summary>
		/// <returns></returns>
		public  List<RegWindowRec> GetRegWindowsOnTop(bool UpdateZOrder)
		{
			// Returns windows whose TopMost flag is set, ordered from bottom to top; without
			// UpdateZOrder it uses the last stored zOrder values.
			List<RegWindowRec> list = null;
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindowsOnTop";
				if (UpdateZOrder) UpdateRegWindowsZOrder();
				
				list = _regWindows.Where(win => win.Win.TopMost).OrderBy(win => win.zOrder).ToList();
			}
			return list;
		}


		/// <summary>
		/// Walks the real window stack from the bottom sibling upward and stores each registered
		/// handle's position. Example: if the stack from the bottom is X, H1, Y, H2, then H1 gets
		/// 1, H2 gets 3, and a registered handle missing from the walk gets -1.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public  void UpdateRegWindowsZOrder()
		{
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.UpdateRegWindowsZOrder";
				if (_regWindows.Count() == 0) return;

				// The walk starts from the first record's handle, so it only sees windows that are
				// siblings of that handle, such as other top-level windows.
				IntPtr firstWin = WinAPI.GetWindow(_regWindows[0].Handle, GW_HWNDLAST);
				if (firstWin == IntPtr.Zero) return;

				List<IntPtr> winOrder = new List<IntPtr>();
				do
				{
					winOrder.Add(firstWin);
					firstWin = WinAPI.GetWindow(firstWin, GW_HWNDPREV);
				}
				while (firstWin != IntPtr.Zero);

				foreach (RegWindowRec win in _regWindows)
				{
					// IndexOf is linear, so a full refresh costs about records times stack depth.
					int idx = winOrder.IndexOf(win.Handle);

					win.zOrder = idx;
				}
			}
		}


		/// <summary>
		/// Returns the 'first' window of a certain type that was opened
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		[HandleProcessCorruptedStateExceptions]
		public RegWindowRec FirstOrDefault(Type type)
		{
			// Type matching compares Type.ToString() with the stored type string exactly, so
			// derived types do not match. Among open windows, the one with the lowest InstanceID
			// wins.
			if (type == null) return null;
			RegWindowRec rec = null;
			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.FirstOrDefault";
				rec = _regWindows.Where(win => (strType == win.Type) && !win.Win.IsClosed && !win.Win.IsDisposed).OrderBy(win => win.InstanceID).FirstOrDefault();
			}
			return rec;
		}

		/// <summary>
		/// A null symbol matches only records whose Symbol is null. With instanceID given, at most
		/// the one matching instance is returned.
		/// </summary>
		public RegWindowRec GetRegWindowExisting(Type type, string symbol, int? instanceID = null)
		{
			if (type == null) return null;
			RegWindowRec rec = null;
			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindowExisting";
				if (instanceID == null)
				{
					rec = _regWindows.Where(win => (strType == win.Type) && symbol == win.Symbol
							&& !win.Win.IsClosed && !win.Win.IsDisposed)
							.OrderBy(win => win.InstanceID)
							.FirstOrDefault();
				}
				else
				{
					rec = _regWindows.Where(win => (strType == win.Type) && symbol == win.Symbol
							&& instanceID == win.InstanceID && !win.Win.IsClosed && !win.Win.IsDisposed)
							.OrderBy(win => win.InstanceID)
							.FirstOrDefault();
				}
			}
			return rec;
		}

		public RegWindowRec GetTradeWindowExistingBySiteID(Type type, string siteID, int? instanceID = null)
		{
			// Returns null for types that do not implement ITradeWin, so none of the lookups run
			// for those types.
			if (type == null || !type.Implements(typeof(ITradeWin))) return null;
			RegWindowRec rec = null;
			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetTradeWindowExistingBySiteID";
				if (instanceID == null)
				{
					// The window is cast to ITradeWin to read TradeSiteID; if the cast fails, the
					// comparison is against null.
					rec = _regWindows.Where(win => (strType == win.Type) && siteID == (win.Win as ITradeWin)?.TradeSiteID && !win.Win.IsClosed && !win.Win.IsDisposed)
							.OrderBy(win => win.InstanceID)
							.FirstOrDefault();
				}
				else
				{
					rec = _regWindows.Where(win => (strType == win.Type) && siteID == win.AccountKey
							&& instanceID == win.InstanceID && !win.Win.IsClosed && !win.Win.IsDisposed)
							.OrderBy(win => win.InstanceID)
							.FirstOrDefault();
				}
			}
			return rec;
		}

		public List<RegWindowRec> GetTradeWindowsAllExistingBySiteID(Type type, string siteID)
        {
			// Returns every open ITradeWin window of the type with that site ID, lowest InstanceID
			// first; a list that is not ITradeWin returns null instead of an empty list.
			if (type == null || !type.Implements(typeof(ITradeWin))) return null;
			List<RegWindowRec> lst = null;
			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetTradeWindowExistingBySiteID";
				lst = _regWindows.Where(win => (strType == win.Type) && siteID == (win.Win as ITradeWin)?.TradeSiteID && !win.Win.IsClosed && !win.Win.IsDisposed)
						.OrderBy(win => win.InstanceID)
						.ToList();
			}
			return lst;
		}

		public RegWindowRec GetRegWindowExistingByAccountKey(Type type, string accountKey, int? instanceID = null)
		{
			if (type == null) return null;
			RegWindowRec rec = null;
			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindowExistingByAccountKey";
				if (instanceID == null)
				{
					// Same selection as GetRegWindowExisting, but it compares AccountKey instead
					// of Symbol.
					rec = _regWindows.Where(win => (strType == win.Type) && accountKey == win.AccountKey
							&& !win.Win.IsClosed && !win.Win.IsDisposed)
							.OrderBy(win => win.InstanceID)
							.FirstOrDefault();
				}
				else
				{
					rec = _regWindows.Where(win => (strType == win.Type) && accountKey == win.AccountKey
							&& instanceID == win.InstanceID && !win.Win.IsClosed && !win.Win.IsDisposed)
							.OrderBy(win => win.InstanceID)
							.FirstOrDefault();
				}
			}
			return rec;
		}

		[HandleProcessCorruptedStateExceptions]
		public RegWindowRec GetRegWindowExistingExcluding(Type type, string excludeSymbol)
		{
			if (type == null) return null;
			RegWindowRec rec = null;
			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindowExistingExcluding";
				// A blank excludeSymbol turns the exclusion off, so the first open window of the
				// type is returned.
				rec = _regWindows.Where(win => strType == win.Type && (string.IsNullOrWhiteSpace(excludeSymbol) || excludeSymbol != win.Symbol)
					&& !win.Win.IsClosed && !win.Win.IsDisposed)
						.OrderBy(win => win.InstanceID)
						.FirstOrDefault();
			}
			return rec;
		}

		[HandleProcessCorruptedStateExceptions]
		public List<RegWindowRec> GetRegWindowsAllExisting(Type type)
		{
			// The result is ordered by InstanceID, and it is empty when nothing matches; only a
			// null type gives null.
			if (type == null) return null;
			List<RegWindowRec> win = null;
			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindowExistingExcluding";
				win = _regWindows.Where(win2 => strType == win2.Type && !win2.Win.IsClosed && !win2.Win.IsDisposed)
					.OrderBy(win2 => win2.InstanceID)
					.ToList();
			}
			return win;
		}

		/// <summary>
		/// This returns 'exact' window or null
		/// </summary>
		/// <param name="winID"></param>
		/// <returns></returns>
		public RegWindowRec GetRegWindow(long winID)
		{
			// Zero returns null. Unlike the handle overload, this one returns closed or disposed
			// windows too.
			if (winID == 0) return null;
			RegWindowRec win;
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindow winID";
                win = _regWindows.Find(W => W.WinID == winID);
			}
			return win;
		}

		public RegWindowRec GetRegWindow(IntPtr handle)
		{
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindow handle";
                // Closed or disposed windows are skipped, so a handle reused after a close does
                // not match the old record.
                return _regWindows.Find(W => W.Handle == handle && !W.Win.IsClosed && !W.Win.IsDisposed);
			}
		}

		public RegWindowRec GetRegWindow(Predicate<RegWindowRec> match)
		{
			// The caller's predicate runs while RegWinLock is held.
			if (match == null) return null;
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindow match";
				return _regWindows.Find(match);
			}
		}
		public List<RegWindowRec> GetRegWindows(MTLinkColor linkColor)
		{
			// Linked windows are found by a Symbol of the form "SymbolLink:" followed by the
			// enum's text.
			string linkMatch = $"SymbolLink:{linkColor}";

			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindows_LinkColor";
				var lst = _regWindows.Where(win => !win.Win.IsClosed && !win.Win.IsDisposed &&
							(win.Symbol == linkMatch));
				return lst.ToList();
			}
		}

		/// <summary>
		/// This takes a window type and returns all windows of that type
		/// </summary>
		/// <param name="type">Window type class '.ToString()' </param>
		/// <returns></returns>
		public List<RegWindowRec> GetRegWindows(Type type)
		{
			// A null type returns every record, closed ones included, and does not set
			// lastLockSource.
			if (type == null)
			{
				lock (RegWinLock) return _regWindows.ToList();
			}
			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindows";
				var lst = _regWindows.Where(win => strType == win.Type && !win.Win.IsClosed && !win.Win.IsDisposed);
				return lst.ToList();
			}
		}

		public List<RegWindowRec> GetRegWindowsBasedOn(Type type)
		{
			if (type == null) return null;
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindowsBasedOn";
				// Uses the runtime type of each window, so unlike the exact string match elsewhere
				// this also finds subclasses and implementers.
				var lst = _regWindows.Where(win => win.Win.GetType().Implements(type) && !win.Win.IsClosed && !win.Win.IsDisposed);
				return lst.ToList();
			}
		}

		public bool IsWindowOfType(IntPtr handle, Type requiredType)
		{
			// Goes through GetRegWindow(handle), so closed windows report false.
			if (requiredType == null) return false;
			RegWindowRec win = GetRegWindow(handle);
			if (win == null) return false;
			return win.Win.GetType().Implements(requiredType);
		}

		public bool IsRegWindow(IntPtr handle)
		{
			RegWindowRec win = GetRegWindow(handle);
			return win != null;
		}

		/// <summary>
		/// This takes a type and a symbol and returns all windows of that type that use the symbol
		/// </summary>
		/// <param name="type"></param>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public List<RegWindowRec> GetRegWindowAll(Type type, string symbol)
		{
			// A blank symbol returns null, not an empty list.
			if (type == null || string.IsNullOrWhiteSpace(symbol)) return null;
			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindowAll";
				var lst = _regWindows.Where(win => strType == win.Type && symbol == win.Symbol && !win.Win.IsClosed && !win.Win.IsDisposed).ToList();
				return lst;
			}
		}

		public List<RegWindowRec> GetRegWindowAllByAccountKey(Type type, string AccountKey)
		{
			// A blank account key returns null, not an empty list.
			if (type == null || string.IsNullOrWhiteSpace(AccountKey)) return null;
			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetRegWindowAllByAccountKey";
				var lst = _regWindows.Where(win => strType == win.Type && AccountKey == win.AccountKey && !win.Win.IsClosed && !win.Win.IsDisposed).ToList();
				return lst;
			}
		}

		/// <summary>
		/// This returns the next window of a given type in list order.  If the WinID passed in is 0 the search starts at the first window; if it is not found null is returned
		/// </summary>
		/// <param name="type">Window type</param>
		/// <param name="WinID">Arg is required only if you want the window associated with this WinID to be excluded from the return value</param>
		/// <param name="accountKey">If set, then only return windows that match this accountKey</param>
		/// <returns></returns>
		[HandleProcessCorruptedStateExceptions]
		public RegWindowRec GetNextRegWindow(Type type, long WinID = 0, string accountKey = null, MTLinkColor linkColor = 0)
		{
			// Searches forward in registration order from the given window and wraps around to the
			// start. The given window itself is never returned.
			if (type == null) return null;

			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetNextRegWindow";
				int winIdx = -1;
				// With WinID 0, the search starts as if the window at index 0 were the current
				// one.
				if (WinID == 0 && _regWindows.Count>0) winIdx = 0;
				else
				{
					for (int i = 0; i < _regWindows.Count; i++)
					{
						if (_regWindows[i].WinID == WinID)
						{
							winIdx = i;
							break;
						}
					}
					// A WinID that is not registered gives null, not the first window.
					if (winIdx < 0) return null;
				}
				RegWindowRec nextWin = null;
				bool hasLink = linkColor != 0;
				string linkMatch = hasLink ? $"SymbolLink:{linkColor}" : null;

				// A link color narrows the search. The first window of the right type and account
				// without the link is kept as a fallback. Example: if the next windows of the type
				// are B (unlinked) and D (linked), D is returned; if none is linked, B is
				// returned.
				for (int i = winIdx+1; i < _regWindows.Count; i++)
				{
					if (_regWindows[i].Type == strType && (accountKey == null || accountKey == _regWindows[i].AccountKey))
					{
						if (!hasLink || linkMatch == _regWindows[i].Symbol)
							return _regWindows[i];
						if (nextWin == null)
							nextWin = _regWindows[i];
					}
				}
				// The wrap-around part of the scan covers the windows before the starting index.
				for (int i = 0; i < winIdx; i++)
				{
					if (_regWindows[i].Type == strType && (accountKey == null || accountKey == _regWindows[i].AccountKey))
					{
						if (!hasLink || linkMatch == _regWindows[i].Symbol)
							return _regWindows[i];
						if (nextWin == null)
							nextWin = _regWindows[i];
					}
				}
				return nextWin;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		public RegWindowRec GetPrevRegWindow(Type type, long WinID = 0, string accountKey = null, MTLinkColor linkColor = 0)
		{
			// The mirror of GetNextRegWindow: it searches backward from the given window and wraps
			// to the end, with the same link fallback.
			if (type == null) return null;

			string strType = type.ToString();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.GetPrevRegWindow";
				int winIdx = -1;
				if (WinID == 0 && _regWindows.Count > 0) winIdx = 0;
				else
				{
					for (int i = 0; i < _regWindows.Count; i++)
					{
						if (_regWindows[i].WinID == WinID)
						{
							winIdx = i;
							break;
						}
					}
					if (winIdx < 0) return null;
				}
				RegWindowRec nextWin = null;
				bool hasLink = linkColor != 0;
				string linkMatch = hasLink ? $"SymbolLink:{linkColor}" : null;

				for (int i = (winIdx - 1); i >= 0; i--)
				{
					if (_regWindows[i].Type == strType && (accountKey == null || accountKey == _regWindows[i].AccountKey))
					{
						if (!hasLink || linkMatch == _regWindows[i].Symbol)
							return _regWindows[i];
						if (nextWin == null)
							nextWin = _regWindows[i];
					}
				}
				// The wrap-around part scans from the end of the list down to just past the
				// starting index.
				for (int i = (_regWindows.Count - 1); i > winIdx; i--)
				{
					if (_regWindows[i].Type == strType && (accountKey == null || accountKey == _regWindows[i].AccountKey))
					{
						if (!hasLink || linkMatch == _regWindows[i].Symbol)
							return _regWindows[i];
						if (nextWin == null)
							nextWin = _regWindows[i];
					}
				}
				return nextWin;
			}
		}

		/// <summary>
		/// This is an unlocked call to support the calls that keep tabs on the position of windows
		/// </summary>
		/// <param name="match"></param>
		/// <returns></returns>
		private int GetWindowIndex(Predicate<RegWindowRec> match)
		{
			// Takes no lock; the caller must hold RegWinLock and pass a non-null predicate.
			for (int i = 0; i < _regWindows.Count; i++)
			{
				if (match.Invoke(_regWindows[i])) return i;
			}
			return -1;
		}

		/// <summary>
		/// This will try to order the internal window list based on the order that was saved to local storage for this primary account
		/// This will reduce the amount of legwork required by Windows or executeworkspacefile to restore previous order
		/// </summary>
		/// <param name="NativeWinOrder"></param>
		/// <returns></returns>
		[HandleProcessCorruptedStateExceptions]
		public bool SetNativeOrder(List<string> NativeWinOrder)
		{
			// A null or empty order needs no work and gives true. After a reorder, the method
			// returns false.
			if (NativeWinOrder == null || (NativeWinOrder.Count == 0)) return true;
			try
			{
				lock (RegWinLock)
				{
					// lastIdx is the next slot to fill. Each stored ID found at or after it is
					// moved there. Example: list C, A, B with order A, B, C: A moves to slot 0
					// giving A, C, B; B moves to slot 1 giving A, B, C; C is already at slot 2.
					int lastIdx = 0;
					for (int i = 0; i < NativeWinOrder.Count; i++)
					{
						{
							int idx = GetWindowIndex(X => X.StoredID == NativeWinOrder[i]);
							// An index below lastIdx means the ID is missing (-1) or already
							// placed by an earlier entry, so it is skipped and lastIdx stays the
							// same.
							if (idx < lastIdx)
							{
								continue;
							}
							else
							{
								if (idx == lastIdx)
								{
									lastIdx++;
									continue;
								}
							}
							// otherwise move so that local storage match
							RegWindowRec rec = _regWindows[idx];
							_regWindows.RemoveAt(idx);
							_regWindows.Insert(lastIdx++, rec);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.ShowToUser, null, null, ex);
				MTError.AddError(err);
			}

			return false;
		}

		/// <summary>
		/// This tests whether any registered window belongs to the given thread
		/// </summary>
		/// <param name="threadID"></param>
		/// <returns></returns>
		public bool WinExistsByThreadID(int threadID)
		{
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.WinExistsByThreadID";
				// Compares each record's ThreadID with the given value.
				return _regWindows.Exists(X => X.ThreadID == threadID);
			}
		}

		/// <summary>
		/// This returns a value using the type.ToString()
		/// </summary>
		/// <param name="type"></param>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public int GetRegWindowsNextInstance(Type type, string symbol)
		{
			// A null type gives 0, the same value as a free first instance.
			if (type == null) return 0;
			return GetRegWindowsNextInstance(type.ToString(), symbol);
		}

		/// <summary>
		/// This returns the first ascending instance number that is not used by an existing window with a particular type and symbol
		/// </summary>
		/// <param name="type"></param>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public int GetRegWindowsNextInstance(string type, string symbol)
		{
			// Returns the lowest InstanceID not used by a window with this type and symbol;
			// negative IDs are ignored. Example: IDs 0, 1, 3 give 2; IDs 0, 1, 2 give 3; no
			// windows, or IDs 1, 2, give 0. A blank type or symbol returns 0.
			if (string.IsNullOrWhiteSpace(type) || string.IsNullOrWhiteSpace(symbol)) return 0;
			int x = 0;
			List<RegWindowRec> lst = null;
			{
				lock (RegWinLock)
				{
					lastLockSource = "RWinManager.GetRegWindowsNextInstance";
					lst = _regWindows.Where(win => type == win.Type && symbol == win.Symbol && win.InstanceID >= 0).OrderBy(win => win.InstanceID).ToList();
					if (lst != null)
					{
						x = 0;
						for (; x < lst.Count(); x++)
						{
							if (lst[x].InstanceID != x) break;
						}
					}
				}
			}
			return x;
		}

		public int GetRegWindowsNextInstanceByAccountKey(Type passedType, string accountKey)
		{
			if (passedType == null || string.IsNullOrWhiteSpace(accountKey)) return 0;
			string type = passedType.ToString();
			if (string.IsNullOrWhiteSpace(type)) return 0;
			int x = 0;
			List<RegWindowRec> lst = null;
			{
				lock (RegWinLock)
				{
					lastLockSource = "RWinManager.GetRegWindowsNextInstanceByAccountKey";
					// Same gap search as GetRegWindowsNextInstance, keyed on AccountKey instead of
					// Symbol.
					lst = _regWindows.Where(win => type == win.Type && accountKey == win.AccountKey && win.InstanceID >= 0).OrderBy(win => win.InstanceID).ToList();
					if (lst != null)
					{
						x = 0;
						for (; x < lst.Count(); x++)
						{
							if (lst[x].InstanceID != x) break;
						}
					}
				}
			}
			return x;
		}

        #endregion

		#region Debugging
		[HandleProcessCorruptedStateExceptions]
		public string LogRegWindows()
		{
			Trace.WriteLine("REGISTERED WINDOW LIST", WinAPI.TraceMsgType);
			StringBuilder sb = new StringBuilder();
			// Refreshes zOrder before taking the lock itself; UpdateRegWindowsZOrder takes the
			// lock on its own.
			UpdateRegWindowsZOrder();
			lock (RegWinLock)
			{
				lastLockSource = "RWinManager.LogRegWindows";
				// Errors are swallowed, so the text returned covers only the windows listed before
				// the failure.
				try
				{
					foreach (RegWindowRec r in _regWindows)
					{
						sb.AppendLine(string.Format("Window Handle= {0}\t zOrder={1} \t Window: Type={2}, Symbol={3}, InstanceID={4}, Height={5}, Title={6}",
							r.Handle, r.zOrder, r.Type, r.Symbol, r.InstanceID, r.Win.Height, WinAPI.GetWindowText(r.Handle)));
					}
				}
				catch (Exception)
				{
				}
			}

			return sb.ToString();
		}
		#endregion

		#region Caption Highlights

		/// <summary>
		/// Asks the caption thread to make four passes. The thread is started on first use, but
		/// only if windows exist.
		/// </summary>
		public void FixWinCaptions()
		{
			// Resetting the count means each request gets a full set of passes, even if a previous
			// set is still running.
			Interlocked.Exchange(ref _fixWinCaptionsCount, 0);

			if (_fixWinCaptionsThread == null)
			{
				if (Count() == 0) return;

				lock (RegWinLock)
				{

					// Checked again under the lock, so two racing callers cannot start two
					// threads.
					if (_fixWinCaptionsThread == null)
					{
						_fixWinCaptionsThread = new Thread(_fixWinCaptionsMainThread);
						_fixWinCaptionsThread.Name = "RegWinManager.FixWinCaptions";
						_fixWinCaptionsThread.Start();
					}
				}
			}

			_fixWinCaptionsHandlerWaitStartHandle.Set();
		}

		private void _fixWinCaptionsMainThread()
		{
			// The thread runs until shutdown. The 200 ms wait timeout lets it notice shutdown even
			// when it is never signalled.
			while (!App.InShutdown)
			{
				if (!_fixWinCaptionsHandlerWaitStartHandle.WaitOne(200)) continue;

				if (MTLogging.Level(100) && MTManagedWindow.IsDevEnvironment)
					Trace.WriteLine($"DEBUG: REGWIN THREAD count: {_fixWinCaptionsCount}");

				// While the application is busy, the thread polls every 100 ms by signalling
				// itself. These waits do not add to the pass count.
				if (App.InStartup || App.InLayoutReload || App.InMinimizeAll || App.IsMinimizedAll)
                {
					Thread.Sleep(100);
					_fixWinCaptionsHandlerWaitStartHandle.Set();
					continue;
                }

				_fixWinCaptions();

				// After passes 1, 2 and 3 the thread re-arms itself 100 ms later. Pass 4 does not
				// re-arm, so the thread goes back to waiting for the next FixWinCaptions call.
				int count = Convert.ToInt32(Interlocked.Increment(ref _fixWinCaptionsCount));
				if (count < 4)
				{
					Thread.Sleep(100);
					_fixWinCaptionsHandlerWaitStartHandle.Set();
					continue;
				}
			}
		}

		/// <summary>
		/// Moves the active state and the "► " caption marker to the current foreground window when
		/// it is a registered one. If the foreground window is not registered, nothing changes and
		/// NowForeWin keeps the last registered window.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void _fixWinCaptions()
		{
			try
			{
				IntPtr foreHandle = WinAPI.GetForegroundWindow();
				RegWindowRec rec = GetRegWindow(foreHandle);
					
				if(foreHandle != IntPtr.Zero && rec != null)
				{
					if (foreHandle != NowForeWin)
					{
						// Marks the previously active window inactive before the new one is marked
						// active.
						RegWindowRec recOld = GetRegWindow(NowForeWin);
						if (recOld?.Win != null) recOld.Win.IsActive = false;

						// Stripping the old window's caption depends on the new window being
						// themed, not on the old one.
						if (rec.Win.IsThemed)
						{
							StringBuilder windowText = new StringBuilder(1000);
							if (WinAPI.GetWindowText(NowForeWin, windowText, 1000) > 0)
							{
								string caption = windowText.ToString();
								if(caption.StartsWith("► "))
								{
									if (recOld?.Win?.SafeText != null)
									{
										// The old window's SafeText is preferred, with any markers
										// removed, over trimming the caption that was read.
										caption = recOld.Win.SafeText.ReplaceAll("► ", "");
									}
									WinAPI.SetWindowText(NowForeWin, caption);
									if (MTLogging.Level(0) && MTManagedWindow.IsDevEnvironment)
										Trace.WriteLine("DEBUG: REGWIN NEW Caption 1 FOR " + (recOld == null ? "-" : recOld.Symbol) + " : " + caption);
								}
							}
						}

						NowForeWin = foreHandle;
						rec.Win.IsActive = true;

						if (rec.Win.IsThemed)
						{
							// Strips the markers before adding one, so repeated passes never stack
							// two markers.
							string newCaption = rec.Win.SafeText.ReplaceAll("► ", "");
							newCaption = "► " + newCaption;
							WinAPI.SetWindowText(NowForeWin, newCaption);
							if (MTLogging.Level(0) && MTManagedWindow.IsDevEnvironment)
								Trace.WriteLine("DEBUG: REGWIN NEW Caption 2 FOR " + rec.Symbol + " : " + newCaption);
						}
					}
					else
					{
						rec.Win.IsActive = true;

						// When the foreground window has not changed, the marker is added back
						// only if something removed it.
						if (rec.Win.IsThemed)
						{
							StringBuilder windowText = new StringBuilder(1000);
							if (WinAPI.GetWindowText(foreHandle, windowText, 1000) > 0)
							{
								string caption = windowText.ToString();
								if (MTLogging.Level(0) && MTManagedWindow.IsDevEnvironment)
									Trace.WriteLine("DEBUG: REGWIN CURRENT Caption FOR " + rec.Symbol + " : " + caption);

								if(!caption.StartsWith("► "))
								{
									caption = "► " + rec.Win.SafeText.ReplaceAll("► ", "");
									WinAPI.SetWindowText(NowForeWin, caption);
									if (MTLogging.Level(0) && MTManagedWindow.IsDevEnvironment)
										Trace.WriteLine("DEBUG: REGWIN NEW Caption 3 FOR " + rec.Symbol + " TO: " + caption);
								}
							}
						}

					}
				}
			}
			catch (Exception ex)
			{
				// Errors are reported and the thread carries on, so one failed pass does not end
				// the caption loop.
				MTErrorObj.Actions actions = MTErrorObj.Actions.ShowToUser;
				if (!App.InShutdown) actions |= MTErrorObj.Actions.ShowToUser;
				MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, actions, null, null, ex);
				MTError.AddError(err);
			}
		}
		#endregion

		#region Debugging
		/// <summary>
		/// Returns the live list, not a copy. Callers must hold RegWinLock while using it.
		/// </summary>
		public List<RegWindowRec> RegWin
        {
            get { return _regWindows; }
        }
        #endregion

        #region IDisposable Support
		private bool disposedValue = false;

		/// <summary>
		/// Only the callers list is released. disposedValue makes repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					if(_allWinEnableCallers != null)
					{
						_allWinEnableCallers.Dispose();
						_allWinEnableCallers = null;
					}
				}

				disposedValue = true;
			}
		}
		#endregion

		/// <summary>
		/// Does not call GC.SuppressFinalize; the class declares no finalizer.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

    }
}

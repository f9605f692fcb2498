/*
 * The content window's message procedure intercepts a handful of Win32 messages before the base
 * procedure sees them. It handles the mouse back and forward buttons, JSON text sent by other
 * processes through WM_COPYDATA, moves blocked while the window is locked on screen, and the
 * custom system-menu commands. The custom commands are acted on only after base.WndProc has
 * processed the message. Helpers lock or unlock every registered window, refresh the ribbon's
 * backfill notice, and broadcast the active symbol to the yellow link group. MTHaltButton shows a
 * halt or SSRI picture and hint for its symbol and redraws when the static Halts.Changed event
 * reports that symbol.
 */
namespace PRIRONOR
{
    using System;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using System.Collections.Generic;
    using PRIRONOR.Util;
    using PRIRONOR.Config;
    using PRIRONOR.RegWin;
    using C1.Win.C1Ribbon;
    using PRIRONOR.Shared;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Collections;
    using PRIRONOR.Trading;
    using C1.Win.C1SuperTooltip;
    using System.Drawing;
    using System.ComponentModel;
    using System.Diagnostics;
    using Util;
	using System.Runtime.InteropServices;
    using System.Threading;
	using PRIRONOR.Threaded;
	using Newtonsoft.Json.Linq;

    public partial class MTContentWindow : MTManagedWindow, PRIRONOR.Config.IContentWin, PRIRONOR.RegWin.IContentWin 
    {
		/// <summary>
		/// Cases that return skip base.WndProc and the system-command handling after the switch;
		/// cases that break fall through to both.
		/// </summary>
		protected override void WndProc(ref Message m) {
			string capture;
			switch(m.Msg) {
				case 0x0116:				// WM_INITMENU
					SetSystemMenu();
					break;
				case 0x0125:				// WM_UNINITMENUPOPUP
					// WParam here is the handle of the closing popup, so only closing the
					// closed-windows history submenu records a UTC time in
					// lastSysHistWindowsPopupClose.
					if(m.WParam == SysHistWinMenu) lastSysHistWindowsPopupClose = DateTime.UtcNow;
					break;
				case 0x210:					// WM_PARENTNOTIFY
					// The low word of WParam names the child event. Only an extra-button press in
					// a child window is handled; the high word then tells which button was
					// pressed.
					if((m.WParam.ToInt32() & 0xffff) == (int)WinAPI.Msg.WM_XBUTTONDOWN) {
						string button = null;
						switch(WinAPI.HIWORD(m.WParam)) {
							case 0x0001:		// mouse back button
								button = "XBUTTON1";
								break;
							case 0x0002:		// mouse forward button
								button = "XBUTTON2";
								break;
						}
						if(MTLogging.Level(10)) Trace.WriteLine(String.Format("MOUSEBUTTONS: WM_PARENTNOTIFY  with WM_XBUTTONDOWN received from {0}, wParam={1}, lParam={2}, button={3} SafeText: {4}", 
																		m.HWnd, m.WParam, m.LParam, button, SafeText));
						// High word 1 steps back and 2 steps forward in the symbol history; any
						// other value does nothing.
						switch(WinAPI.HIWORD(m.WParam)) {
							case 0x0001:		// mouse back button
								GoBackSymbolHistory();
								break;
							case 0x0002:		// mouse forward button
								GoForwardSymbolHistory();
								break;
						} 
					}
					break;
				case 0x020B:				// WM_XBUTTONDOWN
					// The low word holds the key-state flags, which are turned into MK_Keys names
					// for the trace only.
					string virtKey = ((WinAPI.MK_Keys)(m.WParam.ToInt32() & 0xffff)).ToString();
					string button2 = null;
					switch(WinAPI.HIWORD(m.WParam)) {
						case 0x0001:		// mouse back button
							button2 = "XBUTTON1";
							break;
						case 0x0002:		// mouse forward button
							button2 = "XBUTTON2";
							break;
					}
					if(MTLogging.Level(10)) Trace.WriteLine(String.Format("MOUSEBUTTONS: WM_XBUTTONDOWN received from {0}, wParam={1}, lParam={2}, virtKey={3} button={4} SafeText: {5}",
																   m.HWnd, m.WParam, m.LParam, virtKey, button2, SafeText));
					// Same mapping as the child-notify case: button 1 goes back and button 2 goes
					// forward.
					switch(WinAPI.HIWORD(m.WParam)) {
						case 0x0001:		// mouse back button
							GoBackSymbolHistory();
							break;
						case 0x0002:		// mouse forward button
							GoForwardSymbolHistory();
							break;
					}

					break;
				case WinAPI.WM_COPYDATA:
					if(MTLogging.Level(10)) Trace.WriteLine(String.Format("WM_COPYDATA received from {0}", m.HWnd));
					try {
						// The same LParam is read as a wide, then an ANSI, then an auto-charset
						// structure. Each later read happens only while the text so far is shorter
						// than 10 characters or does not start with '{' or '['.
						COPYDATASTRUCT_LPWStr lpw = (COPYDATASTRUCT_LPWStr)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT_LPWStr));
						capture = lpw.lpData;
						if(MTLogging.Level(10)) Trace.WriteLine("WM_COPYDATA LPW string: " + capture);
						if(!(capture.Length >= 10 && (capture.StartsWith("{") || capture.StartsWith("[")))) {
							COPYDATASTRUCT_LPStr lpd = (COPYDATASTRUCT_LPStr)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT_LPStr));
							capture = lpd.lpData;
							if(MTLogging.Level(10)) Trace.WriteLine("WM_COPYDATA LP string: " + capture);
							if(!(capture.Length >= 10 && (capture.StartsWith("{") || capture.StartsWith("[")))) {
								COPYDATASTRUCT_LPTStr lpt = (COPYDATASTRUCT_LPTStr)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT_LPTStr));
								capture = lpt.lpData;
								if(MTLogging.Level(10)) Trace.WriteLine("WM_COPYDATA LPT string: " + capture);
							}
						}
						// Only text that starts like JSON is handled; anything else falls through
						// with a result of 0.
						if(capture.StartsWith("{") || capture.StartsWith("[")) {  // process Echo
							// JSON is pasted only into trade windows, and only when both API paste
							// settings allow it; otherwise the result is 0.
							if(this is TradeWindowBase && MTSettings.APIPASTEEnabled && MTSettings.APIPermittedPASTE) {
								try {
									if(capture.StartsWith("[")) {  // expect JSON array
										JArray a = JArray.Parse(capture);
										// Loop over top-level items
										foreach(JObject response in a) {
											if(response.ContainsKey("EchoTo")) {   // process the response
												RecordEchoParams(response);
											}
										}
										// The parsed JSON is serialized back into capture, so
										// JSONPaste receives reformatted text rather than the raw
										// bytes that were sent.
										capture = a.ToString();
									} else if(capture.StartsWith("{")) {  // expect JSON object
										JObject echoObj = JSONUtil.JObjectParse(capture);
										if(echoObj.ContainsKey("EchoTo")) {
											RecordEchoParams(echoObj);
										}
										capture = echoObj.ToString();
									}
									// The paste is posted rather than run inline, so the sender
									// gets its reply of 1 before the paste runs. The message then
									// returns without reaching base.WndProc.
									UIPost(new SendOrPostCallback(a => ((this as TradeWindowBase)).JSONPaste(capture, true, false, null)), null);
									m.Result = (IntPtr)1;
									Trace.WriteLine(@"WM_COPYDATA is returning 1");
									return;
								} catch(Exception ex) {
									Trace.WriteLine("WM_COPYDATA str error: " + ex.Message);
								}
								m.Result = (IntPtr)0;
							}
							m.Result = (IntPtr)0;
						}
					} catch(Exception ex) {
						Trace.WriteLine("WM_COPYDATA error: " + ex.Message);
					}
					m.Result = (IntPtr)0;
					break;
				case WinAPI.WM_WINDOWPOSCHANGING:                         // lock out changing the window position
					// The lock applies only to a normal-state, loaded window outside a layout
					// reload, with no suspension or bypass in effect.
					if(IsLocked && !IsLockSuspended && IsLoaded && !MTSettings.CurrentApp.InLayoutReload && !bypassScreenLock && WindowState == FormWindowState.Normal) {
						WinAPI.WINDOWPOS pos = (WinAPI.WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(WinAPI.WINDOWPOS));
						// A request that leaves position and size unchanged, such as a z-order
						// change, is passed on untouched.
						if(pos.Left == Left && pos.Width == Width && pos.Height == Height && pos.Top == Top) {
							// true for HWND_TOPMOST or HWND_NOTOPMOST
							break;
						}
						// Zero width and height are treated as a hide request and passed on.
						if(pos.Width == 0 && pos.Height == 0) {
							// HIDE request
							// was getting these in the pipeline with position in WINDOWPOS property
							break;
						}
						// When the 0x8000 flag bit is clear, the requested rectangle is
						// overwritten in place with the current bounds so the window stays put,
						// and the lock indicator flashes.
						if((pos.Flags & 0x8000) == 0)  {
							// not a SetWindowsPosition call
							pos.Width = Width;
							pos.Height = Height;
							pos.Top = Top;
							pos.Left = Left;
							Marshal.StructureToPtr(pos, m.LParam, false);
							FlashLock();
						}
						// Every locked request that gets this far is recorded in lastpos and
						// withheld from base.WndProc, whether or not it was rewritten.
						lastpos = pos;
						return;						// swallow it for all undocumented Flags
					}
					break;
				// No special handling; the message goes to the base procedure unchanged.
				case 0x24:						// WM_GETMINMAXINFO
					break;
				case 0x18:						// WM_SHOWWINDOW
					// The base call gets its own handler that always shows the error to the user.
					// The case then returns so the base procedure does not run a second time.
					try {
						base.WndProc(ref m);
					} catch(Exception ex1) {
						MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.Log, null,null, ex1);
						Trace.WriteLine(String.Format("MTContentWindow.WndProc ERROR WinID={0} m.Msg={1}, m.WParam={2}, m.LParam={3}, SafeText={4} | Stack Trace:\r\n {5}  ", 
														WinID, m.Msg, m.WParam, m.LParam, SafeText, MiscUtil.StackTrace), "~ERR~");
					}
					return;
				case 0x0112:				// WM_SYSCOMMAND
					// The low four bits of a system command are masked off. 0xF000 is SC_SIZE, so
					// a locked window refuses a resize from the system menu and flashes its lock.
					if(IsLoaded && !MTSettings.CurrentApp.InLayoutReload && (m.WParam.ToInt32() & 0xfff0) == 0xF000) {
						if(IsLocked) {
							FlashLock();
							return;
						} 
					}
					break;
			}
			try {
				base.WndProc(ref m);
            } catch (Exception ex) {
                MTErrorObj.Actions act = MTErrorObj.Actions.Log;
                // Errors are always logged. They are shown to the user only for an open window and
                // for messages other than move, size, sizing and non-client paint.
                if (!IsClosed && m.Msg != (int)WinAPI.Msg.WM_MOVE && m.Msg != (int)WinAPI.Msg.WM_SIZE && m.Msg != (int)WinAPI.Msg.WM_NCPAINT && m.Msg != (int)WinAPI.Msg.WM_SIZING)
                    act |= MTErrorObj.Actions.ShowToUser;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, act, null, null, ex, String.Format("MTContentWindow.MSG.PUMP: IsClosed={0} IsDisposed={1} winType={2}, m.Msg={3}, m.LParam={4}, m.WParam={5}", IsClosed, IsDisposed, GetType(), m.Msg, m.LParam, m.WParam));
            }
            // Custom system-menu ids are acted on after the base procedure has run.
            if (m.Msg == (int)WinAPI.Msg.WM_SYSCOMMAND)
            {
                switch ((int)m.WParam)
                {
                    case WinAPI.ID_MENU_DASHBOARD:
                        MTSettings.CurrentApp.ShowDashboard(DashboardTab.Dashboard);
                        break;
                    case WinAPI.ID_MENU_WINDOW:
                        // When all windows are minimized, every window is restored; otherwise only
                        // this one is activated.
                        if (MTSettings.CurrentApp.IsMinimizedAll)
                            MTSettings.CurrentApp.RestoreAllWindows();
                        else
                            MTSettings.CurrentApp.AppActivate(this);
                        break;
                    case WinAPI.ID_MENU_RESET:
                        SetDefault();
                        break;
                    case WinAPI.ID_MENU_RESETALL:
                        SetDefaultResetAll();
                        break;
                    case WinAPI.ID_MENU_TRANSLUCENCY:
                        UIPost(new SendOrPostCallback(delegate(object unused) {
                            TranslucencyTracker.Purpose = PRIRONOR.Translucency.ForValue.Translucency;
                            TranslucencyTracker.ForWindow = this;
                            TranslucencyTracker.Show();
                        }), null, MTErrorObj.Actions.Log);
                        break;
                    case WinAPI.ID_MENU_ON_SCREEN_LOCK:
                        SetLockedOnScreen(!IsLocked);
                        break;
                    case WinAPI.ID_MENU_LOCKALL:
                    case WinAPI.ID_MENU_UNLOCALL:
                        // The menu id itself is passed on as the action, so LockWindows can tell
                        // locking from unlocking.
                        LockWindows((int)m.WParam);
                        break;
                    default:
                        // Any other command id becomes an offset into the closed-window history;
                        // for example, SYSMENU_HISTCLOSED + 2 restores entry 2.
                        int index = (int)m.WParam - SYSMENU_HISTCLOSED;
                        RestoreClosedWindow(index);
                        break;
                }
            }
		}
		/// <summary>
		/// Sets the on-screen lock on every registered content window that is still open. action
		/// must be ID_MENU_LOCKALL or ID_MENU_UNLOCALL; any other value changes nothing.
		/// </summary>
		private void LockWindows(int action)
		{
			List<RegWindowRec> wins = MTSettings.CurrentApp.RWinManager.GetRegWindows(null);
			if (wins == null)
				return;
			foreach (RegWindowRec rec in wins)
			{
				try
				{
					MTContentWindow child = rec.Win as MTContentWindow;
					// Entries that are not content windows, or that are closed or disposed, are
					// skipped.
					if (child == null || child.IsClosed || child.IsDisposed)
					{
						continue;
					}
					switch (action)
					{
						case WinAPI.ID_MENU_LOCKALL:
							// UISend runs the change on the child's own UI context.
							child.UISend(
								new SendOrPostCallback(delegate(object unused)
							{
								child.SetLockedOnScreen(true);
							}), null);
							break;
						case WinAPI.ID_MENU_UNLOCALL:
							child.UISend(
								new SendOrPostCallback(delegate(object unused)
							{
								child.SetLockedOnScreen(false);
							}), null);
							break;
					}
				}
				catch (Exception)
				{ }
			}
		}

        public static Dictionary<string, MTContentWindow> HotkeyReferrer = new Dictionary<string, MTContentWindow>();
		public static int RefCnt = 0;
        #region SYS Menu Items

        /// <summary>
        /// These collections are static, so the closed-window history is shared by all content
        /// windows.
        /// </summary>
        internal static List<MTLayoutBase> WindowsCloseHistory = new List<MTLayoutBase>();
        private static TDictionary<string,MTLayoutBase> WindowsCloseHistoryDict = new TDictionary<string,MTLayoutBase>();

		/// <summary>
		/// a lightweight way to allocate memory to a structure type and returns the pointer
		/// </summary>
		/// <typeparam name="T">structure type</typeparam>
		/// <param name="param">instance of the structure type</param>
		/// <returns>IntPtr pointer to allocated structure data</returns>
		internal static IntPtr PrepareMessage<T>(T param)
		{
			// The block is sized from the structure and filled with a copy of it. The caller owns
			// the memory and must release it with UnprepareMessage.
			IntPtr mem = Marshal.AllocHGlobal(Marshal.SizeOf(param));
			Marshal.StructureToPtr(param, mem, false);
			return mem;
		}

		/// <summary>
		/// just frees memory allocated by PrepareMessage
		/// </summary>
		internal static void UnprepareMessage(IntPtr preAllocated)
		{
			// A zero pointer throws instead of being freed, so passing a pointer that was never
			// allocated fails loudly.
			if (IntPtr.Zero == preAllocated)
				throw new Exception("Go Home");
				
			Marshal.FreeHGlobal(preAllocated);
			preAllocated = IntPtr.Zero;
		}

        /// <summary>
        /// Updates the ribbon's backfill notice from the stored notifyBackfillVisible,
        /// notifyBackfillText and notifyBackfillTooltip values. Nothing happens for a closed window
        /// or one with no handle yet.
        /// </summary>
        internal void UpdateNotifyBackfill()
        {
            if (IsClosed || !IsHandleCreated)
                return;
            if (ribNotifyBackfill.Enabled)
            {
                if (RibbonShown)
                {
                    // A minimized ribbon with its selected tab dropped open is not updated
                    // directly.
                    if (Ribbon.Minimized && (Ribbon.SelectedTab?.Selected ?? false))
                    {
                        // If the notice is to be hidden, the check is retried on the UI thread
                        // after 500 ms, and keeps retrying until the dropped-open tab closes.
                        if (!notifyBackfillVisible)
                            MTDelayedAction.DelayedAction(500,
                                                           new Action(
													() => UIPost(
														new SendOrPostCallback(delegate(object unused)
													{
														UpdateNotifyBackfill();
													}), null)),
                                                          "Close Notify Backfill");
                    }
                    else
                    {
                        // Only here are the stored visibility, text and tooltip copied to the
                        // ribbon item.
                        ribNotifyBackfill.Visible = notifyBackfillVisible;
                        ribNotifyBackfill.Text = notifyBackfillText;
                        ribNotifyBackfill.ToolTip = notifyBackfillTooltip;
                    }
                }
                else if (ribNotifyBackfill.Visible)
                    ribNotifyBackfill.Visible = false;
            }
            else
                ribNotifyBackfill.Visible = false;
        }
        /// <summary>
        /// Runs when the flashing work finishes and queues the backfill refresh through UIPost, so
        /// it does not run inline in the caller.
        /// </summary>
        void flashes_AfterWork()
        {
            UIPost(new SendOrPostCallback(delegate(object unused)
                                            {
                                                UpdateNotifyBackfill();
                                            }), null);
        }

        #endregion

        #region Mouse handling
        private void LockLabel_LinkClicked(object sender, C1SuperLabelLinkClickedEventArgs e)
        {
            // Clearing the flashes and hiding the tip before opening help stops the lock prompt
            // from persisting behind the help page.
            flashes.Clear();
            LockTip.Hide();

			// Opens the help topic for the system menu, where the lock commands are found.
			PRIRONOR.HelpProvider.HelpSystem.Current.ProcessRequestClient(this, "System_Menu");
        }
        private void MTContentWindow_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the window clears the pending hotkey state.
            if (HotkeyWasPressed)
            {
                HotkeyWasPressed = false;
            }
        }
        #endregion

        public override bool IsActive
        {
            get { return base.IsActive; }
            set
            {
                // Only a change from inactive to active on a loaded window publishes the symbol.
                // The publish happens synchronously, before the base setter records the change.
                if (value && !IsActive)
                {
                    if (IsLoaded)
                    {
                       if(MTLogging.Level(10) && this is TradeAccountView)
                           Trace.WriteLine(
                              String.Format("TradeAccountView.IsActive Setting ActiveWindowSymbol={0}  SymbolLinkColor={1}",ActiveWindowSymbolStr,
                                                                                                                           SymbolLinkColor), "*** DEBUG **");
                            MTSettings.SymbolLinkMgr.SetGroupSymbol(MTLinkColor.Yellow, ActiveWindowSymbol, GetType().FullName + ".IsActive");
                    }
                }
                base.IsActive = value;
            }
        }

        public string ActiveWindowSymbolStr
        {
            // Returns null when no symbol is set.
            get { return ActiveWindowSymbol?.Symbol; }
        }

        public virtual MTSymbol ActiveWindowSymbol
        {
            get
            {
                return _activeSymbol;
            }
            set
            {
                // Setting the same reference again is ignored, so nothing is broadcast twice.
                if (_activeSymbol == value)
                    return;

                if (value != null)
                {
                    switch (value.Symbol)
                    {
                        // Placeholder symbols, and any starting with "SymbolLink", are rejected
                        // and the previous symbol stays. For example, setting "*ALL*" returns
                        // early and changes nothing.
                        case "**NA**":
                        case "*ALL*":
                        case "**NA-PERSYMBOLNEWS**":
                            return;
                        default:
                            if (value.Symbol.StartsWith("SymbolLink"))
                                return;
                            break;
                    }
                }
                _activeSymbol = value;

                // Null is stored but never broadcast; a real symbol is broadcast only while the
                // window is active and loaded.
                if (IsActive && IsLoaded && _activeSymbol != null)
                {
                    if(MTLogging.Level(10) && this is TradeAccountView)
                        Trace.WriteLine(
                           String.Format("TradeAccountView.ActiveWindowSymbol BROADCASTING ActiveWindowSymbol={0}  SymbolLinkColor={1}",_activeSymbol,
                                                                                                                        SymbolLinkColor), "*** DEBUG **");
                        // The broadcast runs on a thread-pool task and errors are only logged. The
                        // lambda reads ActiveWindowSymbol when the task runs, so a newer value set
                        // meanwhile is what gets sent.
                        Task.Factory.StartNew(() => MTSettings.SymbolLinkMgr.SetGroupSymbol(MTLinkColor.Yellow, ActiveWindowSymbol, GetType().FullName+".ActiveWindowSymbol"), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).LogExceptions();
                }
            }
        }
    }

#region REGION MTHaltButton
    /// <summary>
    /// A picture box that shows a stop image for a flagged halt, or an SSRI image, for its symbol,
    /// with a delayed tooltip hint. It must be created on the UI thread, because its UI posts go to
    /// the context captured at construction.
    /// </summary>
    internal class MTHaltButton : PictureBox
    {
        C1SuperTooltip tip;
        string hint;
        public Bitmap pic;
        SynchronizationContext syncContext;
        public event EventHandler Changed;

        string _symbol;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Symbol
        {
            get { return _symbol; }
            set 
            {
                // Assigning the same symbol again does not trigger a new halt lookup.
                if (_symbol != value)
                {
                    _symbol = value;
                    UpdatePic();
                }
            }
        }

        public void UpdatePic()
        {
            // With no halt record, both picture and hint are cleared. A nonzero Flag beats SSRI,
            // and a record with neither flag set shows no image but still gets a hint.
            Halts.HaltedInfo halt = Halts.GetHalt(Symbol);
            if (halt == null)
            {
                pic = null;
                this.hint = null;
            }
            else
            {
                // Resource images are cloned because Dispose disposes pic, which must not destroy
                // the shared resource bitmap.
                if (halt.Flag != 0)
                    pic = (Bitmap)PRIRONOR.Properties.Resources.redstop.Clone();
                else if (halt.SSRI)
                    pic = (Bitmap)PRIRONOR.Properties.Resources.SSRI.Clone();
                else
                    pic = null;
                this.hint = Halts.GetHint(Symbol);
            }
            this.Image = pic;
        }

        void Notify()
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler; exceptions from subscribers are logged rather than
            // rethrown.
            EventHandler handler = Changed;  // thread safety taken from http://msdn.microsoft.com/en-us/library/ms228385.aspx
            try
            {
                if (handler != null)
					handler(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Log, "uncaught exception in MTHaltButton.notify: " + ex.Message, null, ex, "MTHaltButton");
            }
        }

        public MTHaltButton()
        {
            // The context captured here is where UIPost sends all later updates, including those
            // raised by Halts.Changed on other threads.
            syncContext = SynchronizationContext.Current;
            pic = null;
            tip = new C1SuperTooltip();
            this.MouseEnter += new EventHandler(MTHaltButton_MouseEnter);
            this.MouseLeave += new EventHandler(MTHaltButton_MouseLeave);
            // The static event keeps this button reachable until Dispose removes the handler.
            PRIRONOR.Shared.Halts.Changed += new PRIRONOR.Shared.Halts.HaltChangedEventHandler(Halts_Changed);
        }

        void Halts_Changed(object sender, PRIRONOR.Shared.Halts.HaltChangedEventArgs e)
        {
            // Changes for other symbols are ignored; matching ones are redrawn on the captured UI
            // context.
            if (e.Symbol != Symbol)
                return;

            UIPost(new SendOrPostCallback(delegate(object unused)
            {
                UpdatePic();
            }), null);
        }

        private void MTHaltButton_MouseLeave(object sender, EventArgs e)
        {
            tip.Hide();
        }

        bool GotParent = false;
        MTManagedWindow _parentWindow;
        /// <summary>
        /// Walks up the Parent chain to the nearest MTManagedWindow and caches it. If none is found
        /// the result stays null and the walk repeats on the next read.
        /// </summary>
        MTManagedWindow ParentWindow
        {
            get
            {
                if (_parentWindow == null)
                {
                    Control p = this.Parent;
                    while (p != null && !(p is MTManagedWindow))
                        p = p.Parent;
                    _parentWindow = (MTManagedWindow)p;
                }
                return _parentWindow;
            }
        }
        private void MTHaltButton_MouseEnter(object sender, EventArgs e)
        {
            if (ParentWindow == null)
                return;

            // Removing the handler before adding it keeps only one Deactivate subscription, even
            // if this block runs again.
            if (!GotParent)
            {
                ParentWindow.Deactivate -= new EventHandler(ParentWindow_Deactivate);
                ParentWindow.Deactivate += new EventHandler(ParentWindow_Deactivate);
            }
            GotParent = true;
            MTRibbonForm.ColorToolTip(tip, MTRibbonForm.AppVisualStyle);
            // After 600 ms on the parent's context, the hint is shown at the button's top-right
            // corner, but only if the cursor is still over the button.
            MTDelayedAction.DelayedAction(600, new Action(()=>
            {
                Point p = this.PointToClient(Cursor.Position);
                if (this.ClientRectangle.Contains(p))
                    tip.Show(hint, this, new Point(this.Width, 0));
            }
            ), "MTHaltButton ShowToolTip", ParentWindow.GetSyncContext());
        }
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
        }

        void ParentWindow_Deactivate(object sender, EventArgs e)
        {
            tip.Hide();
        }

        protected override void Dispose(bool disposing)
        {
            // The static Halts.Changed subscription is removed first so no further redraws are
            // queued for a disposed control.
            PRIRONOR.Shared.Halts.Changed -= new PRIRONOR.Shared.Halts.HaltChangedEventHandler(Halts_Changed);
            if (pic != null)
                pic.Dispose();
            pic = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Posts code to the context captured at construction and returns at once; calls made after
        /// disposal are dropped.
        /// </summary>
        public void UIPost(SendOrPostCallback code, object state = null)
        {
            if (IsDisposed)
                return;

            try
            {
                syncContext.Post(code, state);
            }
            catch (InvalidAsynchronousStateException ex)
            {
                // A context that can no longer accept work is reported at low severity to the log
                // and the user instead of throwing.
                MTErrorObj errObj = new MTErrorObj(MTErrorObj.ErrorTypes.Error,
                                                            MTErrorObj.Severities.Low,
                                                            MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser,
                                                            null,
                                                            MiscUtil.StackTrace, ex,
                                                            code.ToString());
                MTError.AddError(errObj);

            }
        }

    }
#endregion
}

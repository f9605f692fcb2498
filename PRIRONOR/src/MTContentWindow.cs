/*
 * Hosts the base content window, with its ribbon, popup menu, error tooltip, hotkey notifications
 * and outbound data messages. Hotkey requests are tracked in the shared static HotkeyReferrer
 * dictionary, and every access is guarded by locking that dictionary. When a result arrives,
 * GotHotkeyNotify drops the request and routes its text to ErrorTooltipShow. ErrorTooltipShow
 * builds, merges and places the lazily created ErrorToolTip. Window state can be sent out as JSON
 * to the API server or as a WM_COPYDATA string to another window handle.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using PRIRONOR.RegWin;
using PRIRONOR.Charting;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using PRIRONOR.APIServer;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.TaskbarNotifier;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static PRIRONOR.Util.WinAPI;
using Font = System.Drawing.Font;
using System.Text.RegularExpressions;
using static PRIRONOR.MTShortcuts;
using System.Drawing.Imaging;
using static PRIRONOR.Util.MTErrorObj;
using static PRIRONOR.Util.MiscUtil;

namespace PRIRONOR
{
	public partial class MTContentWindow : MTManagedWindow, PRIRONOR.Config.IContentWin, PRIRONOR.RegWin.IContentWin
	{
		/// <summary>
		/// Replaced on every ErrorTooltipShow call after the previous source is cancelled, so only
		/// the most recently scheduled delayed show can still run.
		/// </summary>
		protected CancellationTokenSource ErrorToolipCancelSource = new CancellationTokenSource();
		protected C1SuperTooltip _errorToolTip;
		private bool _mainPopupMenuPreload;
		private RibbonBottomToolBar ribbonBottomToolBar1;
		private RibbonTopToolBar ribbonTopToolBar1;
		private RibbonButton ribBtMinAll;
		private C1SuperTooltip LockTip;
		private IContainer components;

		/// <summary>
		/// Plain-text form of the current message, without markup; the "copy" tooltip link puts it
		/// on the clipboard.
		/// </summary>
		protected string ErrorToolTipText { get; set; } = "";
		/// <summary>
		/// Mask combining every shift-related key value, so one bitwise test covers any of them.
		/// </summary>
		protected const Keys ShiftKeys = Keys.Shift | Keys.ShiftKey | Keys.LShiftKey | Keys.RShiftKey;
		/// <summary>
		/// Markup actually handed to the tooltip; it can hold several messages joined by
		/// &lt;BR&gt;.
		/// </summary>
		protected string ErrorToolTipTextShown = "";
		bool ErrorToolTipIsRedShown = false;
		/// <summary>
		/// Deadline for appending new messages to the shown ones. While nothing is shown it sits a
		/// day ahead, but merging also needs non-empty text, so the first message always replaces.
		/// </summary>
		protected DateTime DontCombineErrorToolTips = MTUtil.UtcNowSynced.AddDays(1);
		protected bool ErrorToolTipRed = false;

		/// <summary>
		/// Time of the last real Show call; the default value lets the first show pass the
		/// one-second gap check.
		/// </summary>
		internal DateTime ToolTipShownDT = default;

		public PRIRONOR.Shared.LookupSymbols.Source LookupSource = PRIRONOR.Shared.LookupSymbols.Source.Unknown;
		private MTThemedContextMenu _mainPopupMenu = null;
		private Form _foundForm = null;

		private MTDelayedAction _delayedActionNotifyBackfill;

		public static int EchoTo_HWND;
		public static string EchoTo_Where;
		public static string EchoTo_Change;
		public static JObject EchoTo_ClientMsg;

		/// <summary>
		/// Returns null for a null or empty ID, or for an ID that is not registered.
		/// </summary>
		public static MTContentWindow GetHotkeyReferrer(string sReqID)
		{
			if (string.IsNullOrEmpty(sReqID)) return null;

			lock (HotkeyReferrer)
				if (HotkeyReferrer.TryGetValue(sReqID, out MTContentWindow HK)) return HK;

			return null;
		}

		/// <summary>
		/// A non-empty key takes precedence, and the window argument is then ignored. If both
		/// arguments are empty, nothing is removed.
		/// </summary>
		public static void RemoveHotkeyReferrers(string Which, MTContentWindow WhichWin)
		{
			try
			{
				lock (HotkeyReferrer)
				{
					if (!string.IsNullOrEmpty(Which))
					{
						if (HotkeyReferrer.ContainsKey(Which)) HotkeyReferrer.Remove(Which);
						return;
					}

					if (WhichWin != null)
					{
						// Loops over a copy so entries can be removed from the live dictionary
						// during the loop; this removes every key that maps to the given window.
						var HR2 = new Dictionary<string, MTContentWindow>(HotkeyReferrer);
						foreach (var i in HR2) if (i.Value == WhichWin) HotkeyReferrer.Remove(i.Key);
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are reported to the user rather than only logged.
				MTErrorObj newError = new MTErrorObj(ErrorTypes.Error, Severities.High, Actions.ShowToUser, null, null, ex, null);
				MTError.AddError(newError);
			}

		}

		/// <summary>
		/// Called when a hotkey request finishes. sError follows ErrorTooltipShow's convention:
		/// text without a leading "!" is shown red. OK and duration are not used here.
		/// </summary>
		public void GotHotkeyNotify(string sReqID, string sError, bool OK, int duration)
		{
			// Removed here under the same lock that the other HotkeyReferrer methods take.
			lock (HotkeyReferrer)
				HotkeyReferrer.Remove(sReqID);
			// Delay 0 means ErrorTooltipShow shows immediately when it runs on the UI thread. The
			// duration argument is overridden anyway for red messages.
			UIPost(
				(_) => { ErrorTooltipShow(sError, 0, MTSettings.TRADE_ErrorTooltipDuration * 1000); }
				);
		}

		/// <summary>
		/// Created on first access. If setup throws, the error is logged and whatever has been
		/// assigned so far is returned, which may be a partly configured tooltip.
		/// </summary>
		public C1SuperTooltip ErrorToolTip
		{
			get
			{
				if (_errorToolTip == null)
				{
					try
					{
						_errorToolTip = new C1SuperTooltip();
						_errorToolTip.InitialDelay = 0;
						_errorToolTip.ReshowDelay = 700;
						_errorToolTip.UseFading = false;
						_errorToolTip.AutomaticDelay = 0;
						_errorToolTip.AutoPopDelay = 50;
						_errorToolTip.HitTestVisible = true;
						_errorToolTip.IsBalloon = false;
						_errorToolTip.RoundedCorners = true;
						_errorToolTip.UseFading = false;
						_errorToolTip.MaximumWidth = 500;
						// These image keys are referenced by name in the markup that
						// ErrorTooltipShow builds.
						_errorToolTip.Images.Add("whiteX", Properties.Resources.whitecirclex);
						_errorToolTip.Images.Add("blackX", Properties.Resources.blackcirclex);
						_errorToolTip.Images.Add("copySmall", Properties.Resources.CopySmall);
						_errorToolTip.LinkClicked += _errorToolTip_LinkClicked;

						MTRibbonForm.ThemeTheControl(this, _errorToolTip);
					}
					catch (Exception ex)
					{
						MTErrorObj newError = new MTErrorObj(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex, null);
						MTError.AddError(newError);
					}
				}
				return _errorToolTip;
			}
		}

		/// <summary>
		/// Handles the "exit" and "copy" hrefs embedded by ErrorTooltipShow, then activates this
		/// window for any link.
		/// </summary>
		private void _errorToolTip_LinkClicked(object sender, C1SuperLabelLinkClickedEventArgs e)
		{
			try
			{
				if (e.HRef == "exit") ErrorTooltipHide();
				if (e.HRef == "copy") Clipboard.SetText(ErrorToolTipText);
				Activate();
			}
			catch (Exception ex)
			{
				MTError.AddError(ErrorTypes.Error, Severities.High, Actions.Log, null, null, ex, null);
			}
		}
		/// <summary>
		/// Does nothing when the tooltip was never created, so calling it does not create one.
		/// Otherwise it clears both text buffers and the red flag, so the next message starts
		/// fresh.
		/// </summary>
		protected void ErrorTooltipHide()
		{
			if (_errorToolTip != null)
			{
				ErrorToolTip.Hide();
				ErrorToolTipText = "";
				ErrorToolTipTextShown = "";
				DontCombineErrorToolTips = MTUtil.UtcNowSynced.AddDays(1);
				ErrorToolTipRed = false;
			}
		}

		/// <summary>
		/// A leading "!" marks a normal message: the "!" is stripped and the caller's duration is
		/// kept. Any other text is red and uses the configured duration in seconds times 1000.
		/// Example: setting 8 gives 8000 ms.
		/// </summary>
		protected void ErrorTooltipShow(string value, int delay = 200, int duration = 3000, bool IsBalloon = false, Point? passedLocation = null)
		{
			if (value == null) return;
			// Every line-break form becomes <BR>, because the tooltip text is markup.
			value = value.ReplaceAll("\r\n", "<BR>").ReplaceAll("\r", "<BR>").ReplaceAll("\n", "<BR>");
			if (string.IsNullOrEmpty(value)) return;

			if (!value.StartsWith("!"))
			{
				duration = MTSettings.TRADE_ErrorTooltipDuration * 1000;
				ErrorToolTipRed = true;
			}
			else
			{
				ErrorToolTipRed = false;
				value = value.Remove(0, 1);
			}

			if (MTLogging.Level(10))
			{
				Trace.WriteLine($"Content ERRORTOOLTIP: red={ErrorToolTipRed} : {value}\r\nSTACKTRACE:\r\n" + MiscUtil.GetStackTrace(10));
			}

			// Start Making the position
			int lines = value.Count("<BR>") + 1;
			// Measured before the markup wrapper is added; the line count and height are used to
			// lift the tooltip above a passed location.
			SizeF size = value.Measure(ErrorToolTip.Font);
			string S = value;
			// Only long-lived tooltips get copy and close links. Example: duration 8000 gets the
			// table wrapper, while 3000 shows the bare text.
			if (duration > 5000)
			{
				S = "<table border=0><tr><td>{0}</td><td width=6></td><td width=20>{1}</td><td width=6> </td><td width=20>{2}</td></tr></table>";
				S = string.Format(S, value, "<a href=\"copy\"><img src=\"copySmall\"></a>", "<a href=\"exit\"><img src=\"whiteX\"></a>");
				if (MTRibbonForm.IsATheme) S = S.Replace("whiteX", "blackX");
			}

			// Appends only when something is already shown, it has the same red/normal colour, and
			// the merge window is still open. Otherwise the new text replaces the old.
			if (!string.IsNullOrEmpty(ErrorToolTipTextShown) && ErrorToolTipIsRedShown == ErrorToolTipRed && MTUtil.UtcNowSynced < DontCombineErrorToolTips)
			{
				ErrorToolTipTextShown += "<BR>" + S;
				ErrorToolTipIsRedShown = ErrorToolTipRed;
			}
			else
			{
				ErrorToolTipTextShown = S;
				ErrorToolTipIsRedShown = ErrorToolTipRed;
			}

			if (!string.IsNullOrEmpty(ErrorToolTipText) && MTUtil.UtcNowSynced < DontCombineErrorToolTips) ErrorToolTipText += "\r\n" + value;
			else ErrorToolTipText = value;

			// Example: duration 8000 lets further messages merge for min(8000, 3000) = 3000 ms.
			DontCombineErrorToolTips = MTUtil.UtcNowSynced.AddMilliseconds(Math.Min(duration, 3000));   //Dont let the tt grow for more than three seconds

			// Cancels any show still waiting in MTDelayedAction before scheduling this one.
			ErrorToolipCancelSource.Cancel();
			ErrorToolipCancelSource = new CancellationTokenSource();

			ErrorToolTip.IsBalloon = IsBalloon;
			ErrorToolTip.MaximumWidth = Width - 20;

			Point location = new Point();

			// A positive delay or a call from a non-UI thread goes through MTDelayedAction on the
			// window's sync context with the cancel token. Otherwise it shows inline.
			if (delay > 0 || InvokeRequired)
				MTDelayedAction.DelayedAction(delay, () =>
				{
					ErrorToolTip.BackColor = ErrorToolTipRed ? MTThemes.GetColor(Theme_Color.TooltipRed) : MTThemes.GetColor(Theme_Color.TooltipBright);
					ErrorToolTip.ForeColor = ErrorToolTip.BackColor.GetContrastColor();
					ErrorToolTip.BackgroundGradient = BackgroundGradient.None;

					if (passedLocation == null)
					{
						int width = Convert.ToInt32(Math.Min(S.Measure(ErrorToolTip.Font).Width, Width - 20));
						// Centred horizontally near the top. Example: Width 600 and text width 200
						// gives x = 200, y = 7.
						location = new Point((Width - width) / 2, 7);
					}
					else
					{
						location = passedLocation.Value;
						if (!IsBalloon)
							location.Y -= (lines * Convert.ToInt32(size.Height));
						location.Y -= 5;
					}
					// Seems TR uses a timer to hide thetooltip and sometimes it stays shown for more than a
					// few seconds even thou its hidden in ths code, so we are deleting it and remakeing it if needed
					if (DateTime.Now.Ticks - ToolTipShownDT.Ticks > TimeSpan.TicksPerSecond)
					{
						ErrorToolTip.Show(ErrorToolTipTextShown, this, location, duration);
						ToolTipShownDT = DateTime.Now;
					}
					ErrorToolTip.UseFading = false;
				}, "ChartWindow.code - ErrorTooltipShow", null, GetSyncContext, ErrorToolipCancelSource.Token);
			else
			{
				{
					// Here red messages bypass the one-second gap and are always shown.
					if (ErrorToolTipRed || DateTime.Now.Ticks - ToolTipShownDT.Ticks > TimeSpan.TicksPerSecond)
					{
						ErrorToolTip.BackColor = ErrorToolTipRed ? MTThemes.GetColor(Theme_Color.TooltipRed) : MTThemes.GetColor(Theme_Color.TooltipBright);
						ErrorToolTip.ForeColor = ErrorToolTip.BackColor.GetContrastColor();
						ErrorToolTip.BackgroundGradient = BackgroundGradient.None;

						// strip all <...> from S
						string measureme = Regex.Replace(S, "<.*?>", string.Empty);

						if (passedLocation == null)
						{
							int width = Convert.ToInt32(Math.Min(measureme.Measure(ErrorToolTip.Font).Width, Width - 20));
							location = new Point((Width - width) / 2, 7);
						}
						else
						{
							location = passedLocation.Value;
							if (!IsBalloon) location.Y -= lines * Convert.ToInt32(size.Height);
							location.Y -= 5;
						}
						ErrorToolTip.Show(ErrorToolTipTextShown, this, location, duration);
						ToolTipShownDT = DateTime.Now;
					}
					ErrorToolTip.UseFading = false;
				}
			}
		}

		/// <summary>
		/// Result looks like {"window":..., "symbol":..., "data":...}. Symbol and data are added
		/// only when a symbol is set, and data only when FindSymbolItem finds a record.
		/// </summary>
		public virtual JObject MakeAPIJSON()
		{
			JObject jWin = new JObject();

			string windowType = GetType().Name;
			while (windowType.Contains(".")) windowType = windowType.SubstringAfter(".");      // For those inline custom graph windows 
			jWin["window"] = windowType;

			if (Symbol != null && Symbol.Symbol != null)
			{
				jWin["symbol"] = Symbol.Symbol;

				SymbolData Data = MTSettings.CurrentApp.SDATA.FindSymbolItem(Symbol.Symbol, true);
				if (Data != null)
				{
					jWin["data"] = Data.GetJSON();
				}
			}

			return jWin;
		}

		/// <summary>
		/// Does nothing when no API server is running; clientmsg is nested under "clientMsg".
		/// </summary>
		public virtual void SendInfoToAPI(JObject clientmsg = null)
		{
			JObject jWin = MakeAPIJSON();

			if (clientmsg != null) jWin["clientMsg"] = clientmsg;

			if (APIServer.APIServer.CurrentServer != null) APIServer.APIServer.CurrentServer.SendInfoToAPI(jWin, null, null);
		}

		/// <summary>
		/// Sends Send synchronously as a WM_COPYDATA string with dwData 1. The reply value is not
		/// used.
		/// </summary>
		public virtual void SendInfoToHWND(string Send, int HWND)
		{
			COPYDATASTRUCT_LPWStr cds;
			cds.dwData = (IntPtr)1;
			// Counts two bytes per UTF-16 character plus one. Example: "ABC" gives 7.
			cds.cbData = Send.Length * 2 + 1;
			cds.lpData = Send;

			// The struct is marshalled into unmanaged memory and freed only after SendMessage
			// returns, because SendMessage blocks until the receiver has handled the message.
			IntPtr ds_struct = StructToPtr(cds);

			// if you are just sending a message to yourself
			// (i.e. the HWND that send is passed in is the HWND
			// of the currently running app  DONT USE SendMessageW 
			// because that function will STALL UNTIL YOU COMPLETE
			// THIS FUNCTION.  Which you can't.)
			// Instead you can   Process.GetCurrentProcess().MainWindowHandle;
			// or in some other case PostMessageW( which should 
			// not normally duplicate data, as the ds_struct memory
			// can be freed right afterwards.   But according to 
			// msdn documentation for this message,
			// the memory for ds_struct can be freed the second this method returns
			// so just use SendMessageW()

			Trace.WriteLine($"Sending WM_COPYDATA to {HWND}");
			IntPtr response = SendMessage((IntPtr)HWND, WM_COPYDATA, UIntPtr.Zero, ds_struct);

			FreeStructPtr(ds_struct);
		}

		public virtual bool AllowPrint { get; } = false;
		public virtual string PrintPreviewType { get; } = "MISC";

		private HotkeysSet _hotkeys = null;
		private bool _hotkeyWasPressed = false;
		private Cursor WasCursor = null;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Section[] ShortcutSections { get; protected set; } = new[] { Section.DOM };

		private string notifyBackfillText = null;
		private string notifyBackfillTooltip = null;
		private bool notifyBackfillVisible = false;
		public List<string> BackfillingSymbols = new List<string>();

		private MTThemedContextMenu _notifyBackfillMenu = null;
		/// <summary>
		/// UseC1Lock, outside design mode, serialises construction on C1Lock; the finally block
		/// releases it even if initialisation throws.
		/// </summary>
		public MTContentWindow()
			: base(MTSettings.AppCultureName, true)
		{
			IsJustMTManagedWindow = false;
			AllowAllShow = true;

			bool both = UseC1Lock && !DesignTimeHelper.IsInDesignMode;
			if (both) Monitor.Enter(C1Lock);
			try
			{
				InitializeComponent();

				if (!DesignTimeHelper.IsInDesignMode)
				{
					// Ribbon setup, hidden buttons and the hotkey subscription run only at
					// runtime. The layout and shortcut subscriptions below run in the designer
					// too.
					_updateShortcuts();
					Ribbon.HideAppMenuWithTHR = true;
					Ribbon.Minimized = true;

					// Tooltip is a type of C1SuperTooltip
					Ribbon.ToolTipSettings.AutomaticDelay = 500;
					Ribbon.ToolTipSettings.AutoPopDelay = 2000;
					Ribbon.ToolTipSettings.ReshowDelay = 500;

					ribNotifyBackfill.Visible = false;
					ribBtMinAll.Visible = false;
					MTSettings.Hotkeys.ItemsChanged += Current_KeysChanged;
				}

				MTSettings.CurrentApp.LayoutLoadCompleted += App_LayoutLoadCompleted;
				MTSettings.KeyboardShortcutsChanged += MTSettings_KeyboardShortcutsChanged;
			}
			finally
			{
				if (both) Monitor.Exit(C1Lock);
			}
		}

		/// <summary>
		/// Copies the current dashboard and ribbon-toggle key bindings onto their ribbon buttons.
		/// With no key bound (Keys.None), the tooltip leaves out the parenthesised key text.
		/// </summary>
		private void _updateShortcuts()
		{
			try
			{
				MTShortcuts hotkeys = MTSettings.KeyboardShortcuts;
				Keys hk = hotkeys.GetActionKey(MTShortcuts.Action.Global_DashboardMenu);
				string hks = MTShortcuts.GetKeyDisplay(hk, false);
				ribBtShowDashboard.ShortcutKeyDisplayString = hks;
				ribBtShowDashboard.ShortcutKeys = hk;
				if (hk != Keys.None) ribBtShowDashboard.ToolTip = $"Show Dashboard ({hks})";
				else ribBtShowDashboard.ToolTip = "Show Dashboard";

				hk = hotkeys.GetActionKey(MTShortcuts.Action.Global_ShowHideRibbon);
				hks = MTShortcuts.GetKeyDisplay(hk, false);
				ribShowRibbon.ShortcutKeyDisplayString = hks;
				ribShowRibbon.ShortcutKeys = hk;
				if (hk != Keys.None) ribShowRibbon.ToolTip = $"Show/Hide Ribbon ({hks})";
				else ribShowRibbon.ToolTip = "Show/Hide Ribbon";
			}
			catch (Exception ex)
			{
				MTError.AddError(ErrorTypes.Error, Severities.High, Actions.ShowToUser, null, null, ex, null);
				if (MTLogging.Level(10)) Trace.WriteLine("MTContentWindow._updateShortcuts ERROR: StackTrace:\r\n" + GetStackTrace(10), "~INF~");
			}
		}

		/// <summary>
		/// Drops the cached hotkey set after the hotkey list changes.
		/// </summary>
		private void Current_KeysChanged(object sender, EventArgs e)
		{
			_hotkeys = null;
		}

		protected internal MTRibbon Ribbon;
		public MTContentWindow(MTLayoutBase _layout)
			: this()
		{
		}

		/// <summary>
		/// Uses the same rule as ErrorTooltipShow: non-null text without a leading "!" counts as an
		/// error. Null returns false.
		/// </summary>
		protected bool IsToastNoteError(string value)
		{
			if (value != null && !value.StartsWith("!")) return true;
			return false;
		}

		/// <summary>
		/// Prefixes the content with the hotkey description and the symbol when they are known. It
		/// then shows the content as a red notification, or updates an existing one with the same
		/// payload key, so repeats do not stack.
		/// </summary>
		protected void ShowToastNote(string sHotkeyID, string sSym, string sContent)
		{
			if (string.IsNullOrWhiteSpace(sContent)) return;

			if (sContent.StartsWith("!")) sContent = sContent.Remove(0, 1);

			TBNotifyEventGeneral Event;
			TBNotifyEventBase EventDup;
			if (!string.IsNullOrEmpty(sHotkeyID) || !string.IsNullOrEmpty(sSym))
			{
				string Prepend = "";

				if (!string.IsNullOrEmpty(sHotkeyID))
				{
					MTHotkeyRec rec = MTSettings.Hotkeys.GetItem(sHotkeyID);
					if (rec != null)
					{
						Prepend += $"Hotkey: \"{rec.ShortDesc}\"\r\n";
					}
				}

				if (!string.IsNullOrEmpty(sSym))
				{
					Prepend += $"Symbol: {sSym}\r\n";
				}

				sContent = Prepend + "\r\n" + sContent;
			}

			// The key is built after the prefix is added. Example: sSym "ABC" and content
			// "!Filled" give content "Symbol: ABC\r\n\r\nFilled" and key "ERR:ABC:" followed by
			// that content.
			string errorKey = "ERR:" + sSym + ":" + sContent;
			Event = new TBNotifyEventGeneral() { NotifyTitle = "Hotkey Notification", NotifyContent = sContent, DelayStaying = 8000, DelayHiding = 600, RedNotify = true, Payload = errorKey };

			EventDup = MTSettings.CurrentApp.NotifyManager.FindEvent(X => X.Payload != null && X.Payload.Equals(errorKey));
			if (EventDup == null) MTSettings.CurrentApp.NotifyManager.AddEvent(Event);
			else MTSettings.CurrentApp.NotifyManager.UpdateEvent(EventDup, Event);

		}

		/// <summary>
		/// The event can come from any thread, so the ribbon and menu updates are posted to the UI.
		/// </summary>
		private void MTSettings_KeyboardShortcutsChanged(object sender, PropertyChangedEventArgs e)
		{
			UIPost(
				(_) =>
				{
					_updateShortcuts();
					SetMenuActionToolTips();
				}
				);
		}

		#region Menu and Popup Menu handling

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool MainPopupMenuPreload
		{
			get
			{
				return _mainPopupMenuPreload;
			}
			// Setting true fills the menu immediately. The Opening handler then consumes the flag
			// instead of rebuilding, so the preloaded items are used once.
			set
			{
				_mainPopupMenuPreload = value;
				if (value)
				{
					MainPopupMenu.Items.Clear();
					PopulateMainPopupMenu(MainPopupMenu, MainActionSymbols, MainPopupMenuExcludeItems);
				}
			}
		}

		public virtual MTThemedContextMenu MainPopupMenu
		{
			get
			{ // strips are created when they are first needed
				if (_mainPopupMenu == null)
				{
					_mainPopupMenu = new MTThemedContextMenu();
					_mainPopupMenu.Opening += (object sender, CancelEventArgs e) =>
					{
						if (MainPopupMenuPreload)
						{
							// Resetting the flag to false does not rebuild, so this opening shows
							// the preloaded items. Later openings rebuild.
							MainPopupMenuPreload = false;
						}
						else
						{
							MainPopupMenu.Items.Clear();
							PopulateMainPopupMenu(MainPopupMenu, MainActionSymbols, MainPopupMenuExcludeItems);
						}
					};

					// Fake application menu always shown, avoids screen flickering when window is loaded
					_mainPopupMenu.Items.Add(new ToolStripMenuItem());
				}

				// SkinIt is applied on every access, not only at creation.
				return _mainPopupMenu.SkinIt();
			}
		}

		private MTShortcuts.Action _defaultMenuAction = MTShortcuts.Action.None;

		public bool EditingTextSoNoNewSymbol = false;

		#endregion

		#region Ribbon-Related Control/Method Declarations
		protected RibbonApplicationMenu ribAppMenu;
		private RibbonButton ribBtHelp;
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected RibbonButton ribBtShowTabs;
		protected RibbonConfigToolBar ribConfigToolBar;
		protected RibbonQat ribQat;
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected RibbonToggleButton ribShowRibbon;
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected RibbonSplitButton ribSymbolLink;
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected RibbonSplitButton ribTraceLink;
		/// <summary>the trace link button's place on the quick access tool bar, -1 when it is not there</summary>
		protected int traceLinkIndex => ribQat?.HotItemLinks.IndexOf(ribTraceLink) ?? -1;
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RibbonButton ribNotifyBackfill;
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public RibbonButton ribBtShowDashboard;

		private bool? _ribResizeFormWhenChanged = null;
		protected int _lastRibbonHeight = 0;
		private int _suspendRibFormResizing = 0;

		#endregion

		#region Property Declarations

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool SaveSettings { get; set; } = true;

		#endregion

		#region Field Declarations

		protected MTLayoutBase _layoutParams = null;

		private bool _ribbonShown = true;
		private bool _ribbonMinimized = true;
		private bool _ribbonAppMenuShown = false;

		private bool? _showResetToDefaultMenu = null;
		private bool? _showTranslucency = null;
		private bool? _canBeLocked = null;

		/// <summary>
		/// SymbolsInThisWindowPos is a position in this list.
		/// </summary>
		List<MTSymbol> SymbolsInThisWindow = new List<MTSymbol>();
		int SymbolsInThisWindowPos = 0;
		protected bool _allowSetSymbolLinkUpdate = true;
		#endregion

		#region Common Methods shared with Derived Classes
		private bool _includeInLayout = true;

		#region Graph Refresh Scheduling

		private long _lockSuspended = 0;

		#endregion
		#endregion

		#region Screen Locking
		// private variables
		WINDOWPLACEMENT LockedBounds;
		private bool _IsLocked = false;

		protected bool bypassScreenLock { get; private set; } = false;

		private int _currentIconHash = 0;
		private Icon _currentIconLocked = null;

		PictureBox LockPic = null;
		#endregion

		Translucency _translucencyform;

		int _targetHeight;

		bool LayoutLoadedCalled = false;

		object symChangeLock = new object();
		SymbolLinkChangedArgs _pendingSymChanged = null;

		TimedQueue flashes = new TimedQueue(10);
		DateTime LastFlash = default;

		long qatPauseCount = 0;

		int lastHeight = 0;

		DateTime lastSysHistWindowsPopupClose = DateTime.MinValue;
		IntPtr _sysHistWinMenu = IntPtr.Zero;

		int HistMenuItems = 0;
		List<Bitmap> SubmenuBitmaps = new List<Bitmap>();
		int ExtraSysItemsAdded = 0;

		IntPtr ClosedWindowsHistoryMenu = IntPtr.Zero;

		private OpenWinCheck _winCheck;

		protected MTLinkSymbolObject SymbolLinkObject = null;
		private MTLinkColor _symbolLinkColor;

		#region Graph Bitmaps and Related Methods

		Brush bfButtonBGBrush = null;
		Pen bfButtonPen = null;

		#endregion
		
		MTSymbol _activeSymbol = null;
		#region Code for Draw Mode Mouse Movements


		/// <summary>
		/// Example: arguments "a", "b", "c" give "a/b/c"; the short form gives "a/b".
		/// </summary>
		const string _storedIDLongFormat = "{0}/{1}/{2}";
		const string _storedIDShortFormat = "{0}/{1}";

		#endregion

		/// <summary>
		/// Custom system-menu command IDs. Each of the values below, 0x10001 to 0x1000B, is
		/// distinct so menu commands can be told apart.
		/// </summary>
		const int SYSMENU_DASHBOARD_ID = 0x10001;
		const int SYSMENU_SETDEFAULT_ID = 0x10002;
		const int SYSMENU_RESETALL_ID = 0x10003;
		const int SYSMENU_TRANSLUCENCY_ID = 0x10004;
		const int SYSMENU_BRINGTOFRONT_ID = 0x10005;
		const int SYSMENU_LOCKWINDOW_ID = 0x10006;
		const int SYSMENU_LOCKWINDOWSUBMENU_ID = 0x10007;
		const int SYSMENU_LOCKALLWINDOWS_ID = 0x10008;
		const int SYSMENU_UNLOCKALLWINDOWS_ID = 0x10009;
		const int SYSMENU_HISTORY = 0x1000A;
		const int SYSMENU_HISTCLOSED = 0x1000B;

		WinAPI.WINDOWPOS lastpos;

		#region History Menu
		private int _instanceID = 0;

		private int _translucency;
		#endregion

		private MTSymbol _symbol;
	}
}

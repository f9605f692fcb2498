/*
 * Manages a content window's ribbon and quick-access toolbar, its lifecycle events, its extra
 * system-menu items, and a history of closed window layouts shared by all windows. On load and
 * show, the window sets up symbol linking, applies the stored ribbon state and QAT items, and
 * adjusts its height to the saved placement, posting OnLayoutLoaded to the UI queue. On closing,
 * the saved layout is deep-cloned and pushed to the front of the static close history; that list
 * and its descriptor dictionary are guarded by locking the list. SetSystemMenu appends menu items
 * and counts them in ExtraSysItemsAdded so the next call can strip them from the end first, and
 * ResetHistMenu builds the closed-window submenu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR;
using PRIRONOR.Config;
using PRIRONOR.HelpProvider;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json.Linq;

namespace PRIRONOR
{
	public partial class MTContentWindow : MTManagedWindow, PRIRONOR.Config.IContentWin, PRIRONOR.RegWin.IContentWin
	{
		#region Ribbons and SystemMenu
		/// <summary>
		/// Applies the stored QAT position and item list to the ribbon while holding
		/// Ribbon.PaintLock. The inLoadQATSettings flag blocks re-entrant calls and is cleared in
		/// finally, so an exception cannot leave it set. With OnlyIfLoaded true, nothing happens
		/// until the window is loaded and no layout load is pending.
		/// </summary>
		public virtual void LoadQATSettings(bool OnlyIfLoaded = false)
		{
			if (inLoadQATSettings) return;

			if (OnlyIfLoaded && (!this.IsLoaded || IsLayoutLoadPending)) return;
			inLoadQATSettings = true;

			// Settings are looked up by the concrete type's full name, so all windows of one class
			// read the same QAT entry.
			string ctrlName = this.GetType().FullName;

			try
			{
				lock (Ribbon.PaintLock)
				{
					bool qatBelow = MTSettings.GetQATBelowRibbon(ctrlName);
					ribQat.BelowRibbon = qatBelow;

					string newQatSettings = GetQATSettings();
					// "NONE" means an explicitly empty toolbar, while null or empty leaves the
					// current items as they are.
					if (newQatSettings == "NONE")
					{
						Ribbon.QatItemNames = "";
					}
					else if (!string.IsNullOrEmpty(newQatSettings))
					{
						if (MTLogging.Level(10)) Trace.WriteLine(string.Format("MTContentWindow.LoadQATSettings: Text={0}\r\n \t\t old={1}\r\n \t\t new={2}", SafeText, Ribbon.QatItemNames, newQatSettings), "~INF~");
						// Assigns only on a change, so an unchanged item list does not reset the
						// ribbon's QAT.
						if (Ribbon.QatItemNames != newQatSettings)
							Ribbon.QatItemNames = newQatSettings;
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("MTContentWindowLoadQATSettings({0}) EXCEPTION: {1} at Trace: \r\n{2}", OnlyIfLoaded, ex.Message, MiscUtil.StackTrace), "~INF~");
				// Failures are recorded at low severity and not rethrown, so a bad QAT entry
				// cannot stop window setup.
				MTErrorObj.Actions ac = MTErrorObj.Actions.Log;
				if (!IsDisposed && !IsClosed && !(ex is ObjectDisposedException))
					ac |= MTErrorObj.Actions.Log;
				MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, ac, null, null, ex);
				MTError.AddError(er);
			}
			finally
			{
				inLoadQATSettings = false;
			}
		}

		/// <summary>
		/// Copies the stored _ribbonShown and _ribbonMinimized values into the ribbon properties
		/// and the show-ribbon toggle, then reloads the QAT. Hidden windows are skipped. Form
		/// resizing is suspended across these changes, and the resume call sits in finally so
		/// suspend and resume stay paired even when a step throws.
		/// </summary>
		protected void updateRibbonSettings()
		{
			if (!Visible) return;

			SuspendRibFormResizing();
			try
			{
				RibbonShown = this._ribbonShown;
				RibbonMinimized = this._ribbonMinimized;

				ribShowRibbon.Pressed = this._ribbonShown;

				// load customized qat for our window
				LoadQATSettings();
			}
			catch (Exception ex)
			{
				MTErrorObj.Actions ac = MTErrorObj.Actions.Log;
				if (!IsClosed && !IsDisposed && !MTSettings.CurrentApp.InShutdown)
					ac |= MTErrorObj.Actions.Log;
				MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, ac, null, null, ex);
				MTError.AddError(er);
			}
			finally
			{
				ResumeRibFormResizing();
			}
		}
		#endregion

		/// <summary>
		/// Creates the layout object stamped with the running app version; it is virtual so a
		/// subclass can return its own layout type.
		/// </summary>
		protected virtual MTLayoutBase GetNewParamsObj()
		{
			MTLayoutBase result = new MTLayoutBase();
			result.AppVersion = MTSettings.AppVersion;
			return result;
		}

		/// <summary>
		/// Read only through reflection by GetAllowMultipleInstances. A subclass opts in by
		/// declaring its own public static property with this exact name.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static bool AllowMultipleInstancesSTRINGREF
		{
			get { return false; }
		}

		public static bool GetAllowMultipleInstances(Type type)
		{
			// FlattenHierarchy lets a subclass without its own declaration find this base
			// property, which yields false.
			PropertyInfo property = type.GetProperty("AllowMultipleInstancesSTRINGREF", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
			if (property != null)
			{
				return (bool)property.GetValue(type, null);
			}
			else return false;
		}

		/// <summary>
		/// A window counts as on-top only when the base rule allows it and the global
		/// ChildWindowsOnTop setting is on.
		/// </summary>
		protected override bool GetOnTop()
		{
			return base.GetOnTop() && MTSettings.ChildWindowsOnTop;
		}

		public override void UpdateTopmost(Nullable<bool> passedValue = null)
		{
			if (DesignTimeHelper.IsInDesignMode)
			{
				return;
			}
			// With the global setting off, false is forced whatever the caller passed; otherwise
			// the caller's value, including null, goes to the base.
			if (!MTSettings.ChildWindowsOnTop)
				passedValue = false;
			base.UpdateTopmost(passedValue);
		}

		/// <summary>
		/// When the handle is recreated, the window gets a fresh system menu, so the count of items
		/// added against the old handle is reset before the lock state is applied again.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			if (IsLoaded)
			{
				ExtraSysItemsAdded = 0;
				SetLockedOnScreen(IsLocked);
			}
		}

		/// <summary>
		/// Creates SymbolLinkObject once, so its three event handlers are attached only once.
		/// Linking is off for the listed window types and follows PerSymbolView for the news
		/// window. It is on for every other type, including any subclass whose full name is not
		/// listed.
		/// </summary>
		protected virtual void InitSymbolLinking(bool includeOptionChoices = false, bool linkOptionSymbol = false)
		{
			if (this.SymbolLinkObject != null) return;
			bool enabled = true;

			switch (this.GetType().FullName)
			{
				case "PRIRONOR.PortfolioWindow":
				case "PRIRONOR.AlertLogWindow":
				case "PRIRONOR.Trading.TradeLogWindow":
				case "PRIRONOR.Trading.ImbalanceWindow":
				case "PRIRONOR.Trading.TradeAdminAccounts":
				case "PRIRONOR.Trading.TradeAdminPositions":
				case "PRIRONOR.Trading.TradeAdminTransactions":
				case "PRIRONOR.SorderWindow":
					enabled = false;
					break;

				case "PRIRONOR.NewsWindow":
					enabled = (((NewsWindow)this).PerSymbolView);
					break;

				case "PRIRONOR.Trading.TradeAccountView":
					enabled = true;
					break;
			}

			SymbolLinkObject = new MTLinkSymbolObject(ribSymbolLink, enabled, includeOptionChoices, linkOptionSymbol);
			SymbolLinkObject.ValueChanged += new LinkColorChangedEventHandler(SymbolLinkObject_ValueChanged);
			SymbolLinkObject.BeforeManualUpdate += new LinkColorChangedEventHandler(SymbolLinkObject_BeforeManualUpdate);
			SymbolLinkObject.AfterManualUpdate += new LinkColorChangedEventHandler(SymbolLinkObject_AfterManualUpdate);
		}

		/// <summary>
		/// In design mode only the base runs. Otherwise the startup event is signalled before
		/// base.OnLoad, to release a thread waiting on synchronous startup.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			if (DesignTimeHelper.IsInDesignMode)
			{
				base.OnLoad(e);
				return;
			}

			if (_syncStartup)
			{
				_startupEvent.Set();
			}

			base.OnLoad(e);

			try
			{
				InitSymbolLinking();

				// Ribbon settings are applied here only when parameters were already set, the
				// window is not yet loaded, and no layout reload is running; the ribbon height is
				// recorded for later comparison.
				if (InitSetParamsDone && !IsLoaded && !MTSettings.CurrentApp.InLayoutReload)
				{
					updateRibbonSettings();
					if (Ribbon != null) _lastRibbonHeight = Ribbon.Height;
				}

				UpdateVisualStyle();

				// This subscription is removed in OnFormClosed.
				MTSettings.VisualStyleChanged += MTSettings_VisualStyleChanged;
				UpdateLocationFromLayout();
			}
			catch (Exception ex)
			{
				// Errors here are only traced, so a window with broken settings still opens.
				Trace.WriteLine(String.Format("MTContentWindow ({0}, {1}) OnLoad - error loading form settings: {2}", this.GetType(), Symbol, ex), "~ERR~");
			}
		}

		protected override void OnShown(EventArgs e)
		{
			if (DesignTimeHelper.IsInDesignMode)
			{
				base.OnShown(e);
				return;
			}

			if (MTLogging.Level(10)) Trace.WriteLine(String.Format("MTContent.OnShown HIT WinID={0} ({1}, {2:X}) ", WinID, this.GetType(), this.Handle), "~INF~");
			try
			{
				// On OS versions below minWin10VerSepIcons, the location from the layout is
				// applied again after showing.
				if (WinOSVersion < minWin10VerSepIcons)
					UpdateLocationFromLayout();

				// Example: a saved normal height of 600 against a current height of 560 gives
				// hDiff 40, and Height becomes 600. A zero saved height skips the change. When the
				// window is not in the Normal state, the saved height goes into targetHeight so
				// OnSizeChanged can apply it on restore.
				if (_layoutParams != null)
				{
					var hDiff = _layoutParams.WinPlacementRaw.normalPosition.Height - this.Height;

					if (WindowState != FormWindowState.Normal)
					{
						targetHeight = _layoutParams.WinPlacementRaw.normalPosition.Height;
					}

					if (_layoutParams.WinPlacementRaw.normalPosition.Height > 0 && hDiff != 0)
					{
						Height += hDiff;
					}
				}
			}
			finally
			{
				// base.OnShown runs in finally, so the Shown event is still raised when the height
				// adjustment throws.
				base.OnShown(e);
			}

			// call LoadLayout code
			if (IsLayoutLoadPending)
			{
				IsLayoutLoadPending = false;
				if (!LayoutLoadedCalled)
				{
					UIPost((object a) =>
					{
						if (IsClosed || IsDisposed) return;
						OnLayoutLoaded();
					});
				}
			}
		}

		protected override void OnLoadCompleted(EventArgs e)
		{
			base.OnLoadCompleted(e);

			// When the translation builder is enabled, the window's strings are gathered and saved
			// before the window is translated.
			if (MTTranslate.Enabled)
			{
				if (MTTranslate.BuilderEnabled)
				{
					MTTranslateGather.MainGather.ProcessContainer(this);
					MTSettings.Translate.Save(true);
				}
				MTTranslate.Main.TranslateContainer(this);
			}

			// Assigning the property to itself re-runs its setter, so the stored translucency is
			// applied now that loading is complete.
			Translucency = Translucency;

			UIPost((a) =>
			{
				try
				{
					if (IsClosed || IsDisposed)
						return;

					// Covers windows not opened through a layout load: OnLayoutLoaded runs only
					// when InitSetParamsDone is false, no layout reload is running, and it has not
					// been called yet.
					if (!MTSettings.CurrentApp.InLayoutReload && !LayoutLoadedCalled && !InitSetParamsDone)
					{
						OnLayoutLoaded();
					}
				}
				catch (Exception e1)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, null, null, e1);
				}
			});
		}

		#region Close History
		/// <summary>
		/// Replaces the shared history with the given list and rebuilds the descriptor dictionary,
		/// both under the list's lock. A null list leaves the history untouched. If two entries
		/// share a descriptor, both stay in the list and the dictionary keeps the later one.
		/// </summary>
		internal static void LoadWindowsCloseHistory(List<MTLayoutBase> values)
		{
			if (values==null)
				return;
			lock (WindowsCloseHistory)
			{
				WindowsCloseHistory.Clear();
				WindowsCloseHistoryDict.Clear();
				WindowsCloseHistory.AddRange(values);
				foreach (var WinLayout in WindowsCloseHistory)
				{
					WindowsCloseHistoryDict.AddIfNotExistsElseUpdate(WinLayout.HistoryDescriptor(), WinLayout);
				}
			}
		}

		/// <summary>
		/// pos indexes the history, where 0 is the most recently closed window; an out-of-range pos
		/// does nothing. The entry is removed while the lock is held, and the window is created
		/// after the lock is released, so window creation runs without holding it.
		/// </summary>
		void RestoreClosedWindow(int pos = 0)
		{
			try
			{
				MTLayoutBase Layout = null;
				lock (WindowsCloseHistory)
				{
					if (pos>=0 && pos < WindowsCloseHistory.Count)
					{
						Layout = WindowsCloseHistory[pos];
						WindowsCloseHistory.RemoveAt(pos);
						WindowsCloseHistoryDict.Remove(Layout.HistoryDescriptor(false));
					}
				}

				if (Layout != null)
					Layout.CreateInstance();
			}
			catch (Exception e1)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.ShowToUser, null, null, e1);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			try
			{
				RemoveHotkeyReferrers(null, this);
				var now = DateTime.UtcNow;

				// The closed-window submenu is destroyed first. A close that arrives within 100 ms
				// after lastSysHistWindowsPopupClose is cancelled.
				if (SysHistWinMenu != IntPtr.Zero)
				{
					WinAPI.DestroyMenu(SysHistWinMenu);
					SysHistWinMenu = IntPtr.Zero;

					if (lastSysHistWindowsPopupClose > now.AddMilliseconds(-100))
					{
						e.Cancel = true;
						return;
					}
				}

				// A locked window refuses to close and flashes instead, unless
				// IgnoreLockedOnScreen is set.
				if (IsLocked && !IgnoreLockedOnScreen)
				{
					e.Cancel = true;
					FlashLock();
					return;
				}

				base.OnFormClosing(e);

				if (DesignTimeHelper.IsInDesignMode)
				{
					return;
				}

				if (!e.Cancel)
				{
					try
					{
						if (DisplayGroup == DisplayGroups.SymLinked)
						{
							MTSettings.SymbolLinkMgr.Unsubscribe(SymbolLinkMgr_SymbolChanged);
						}

						if (SaveSettings)
						{
							// The layout enters the close history only outside shutdown and layout
							// reload, so those mass closes do not fill the history.
							var Layout = MTSettings.SaveFormSettings(this);
							if (!MTSettings.CurrentApp.InShutdown && !MTSettings.CurrentApp.InLayoutReload)
							{
								if (DoClosedWindowsStuff)
								{
									if (Layout!=null)
									{
										// The history keeps a deep clone with a fresh last-used
										// stamp, so it does not share the saved layout object.
										Layout = Layout.DeepClone<MTLayoutBase>();
										Layout.UpdateLastUsed();

										string key = Layout.HistoryDescriptor();

										lock (WindowsCloseHistory)
										{
											//first check if it already exists and removed it from history first -- to replace it! This we want to keep up to date at all times
											MTLayoutBase oldLayout;
											// Any entry with the same descriptor is removed before
											// the new one goes to the front, so each descriptor
											// appears once with the newest first.
											if (WindowsCloseHistoryDict.TryGetValue(key, out oldLayout))
												WindowsCloseHistory.Remove(oldLayout);
											WindowsCloseHistoryDict.AddIfNotExistsElseUpdate(key, Layout);
											WindowsCloseHistory.Insert(0, Layout);
										}
									}
								}
							}
						}
					}
					catch (ArgumentNullException)
					{
						//eat these.. sometimes user closes window with pending network stuff and we don't know the required instance?
					}
					catch (Exception ex)
					{
						MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log | MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex);
						MTError.AddError(er);
					}
				}
			}
			catch (Exception ex)
			{
				MTErrorObj er = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log, null, null, ex);
				MTError.AddError(er);
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Detaches from the static settings and app events so the closed form gets no more
			// callbacks, and frees the GDI bitmaps of the history submenu.
			MTSettings.VisualStyleChanged -= MTSettings_VisualStyleChanged;
			MTSettings.KeyboardShortcutsChanged -= MTSettings_KeyboardShortcutsChanged;
			MTSettings.CurrentApp.LayoutLoadCompleted -= App_LayoutLoadCompleted;
			ReleaseSubmenuHbitmaps();

			// With the translation builder enabled, the gathered strings are saved once more on
			// close.
			if (MTTranslate.Enabled)
			{
				if (MTTranslate.BuilderEnabled)
				{
					MTSettings.Translate.Save(true);
				}
			}

			base.OnFormClosed(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			try
			{
				if (IsClosed || IsDisposed)
					return;

				// targetHeight is copied and zeroed before posting, so it is used only once. The
				// posted call sets the height after the restore completes and skips it if the
				// window has been maximized again.
				if (targetHeight != 0 && IsRestoring)
				{
					{
						var ltargetHeight = targetHeight;
						targetHeight = 0;
						UIPost((a) =>
						{
							if (IsDisposed || IsClosed)
								return;
							if (WindowState == FormWindowState.Maximized)
								return;

							this.Height = ltargetHeight;
						}, null, MTErrorObj.Actions.Log);
					}
				}

				// On minimize, the caption is refreshed. On maximize or restore, TopMost is set
				// from OnTop and set again if the first assignment did not hold.
				if (IsMinimizing)
				{
					SetCaption();
				}
				else if (IsMaximizing || IsRestoring)
				{
					TopMost = OnTop;

					if (TopMost != OnTop)
					{
						if (ShowBFTSYNC_Logs && MTLogging.Level(10))
						{
							Trace.WriteLine(string.Format("{0} WINDOW CORRECTING TopMost:: SafeText={1}, TopMost={2}, OnTop={3}({4}), FEnabled={5}", IsMaximizing ? "MAXIMIZING" : "RESTORING", SafeText, TopMost, OnTop, _onTop, IsFullWinEnabled), "TOPMOST");
						}

						TopMost = OnTop; // force it!

					}

					if (ShowBFTSYNC_Logs && MTLogging.Level(10))
					{
						Trace.WriteLine(string.Format("{0} WINDOW:: SafeText={1}, TopMost={2}, OnTop={3}({4}), FEnabled={5}", IsMaximizing ? "MAXIMIZING" : "RESTORING", SafeText, TopMost, OnTop, _onTop, IsFullWinEnabled), "TOPMOST");
					}
				}
			}
			catch (InvalidOperationException ioe)
			{
				FormWindowState? currentState = null;
				if (!InvokeRequired)
					currentState = WindowState;

				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log | (!IsDisposed && !IsClosed ? MTErrorObj.Actions.Log : MTErrorObj.Actions.None), null, null, ioe, string.Format("IsDisposed={0} IsDisposed={1} InvokeRequired={2}, CurrentState={3}, _lastWindowState={4}, SafeText={5}",
					IsDisposed, IsClosed, InvokeRequired, currentState, LastWindowState, SafeText));
			}
			catch (Exception e1)
			{
				FormWindowState? currentState = null;
				if (!InvokeRequired)
					currentState = WindowState;

				MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, MTErrorObj.Actions.Log | (!IsDisposed && !IsClosed ? MTErrorObj.Actions.Log : MTErrorObj.Actions.None), null, null, e1,
					string.Format("IsDisposed={0} IsDisposed={1} InvokeRequired={2}, CurrentState={3}, _lastWindowState={4}, SafeText={5}", IsDisposed, IsClosed, InvokeRequired, currentState, LastWindowState, SafeText));
				// Other exceptions are logged, then rethrown with their original stack trace while
				// the window is still open.
				if (!IsDisposed && !IsClosed)
				{
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e1).Throw();
				}
			}
			finally
			{
				base.OnSizeChanged(e);
			}
		}
		#endregion

		#region System Menu
		/// <summary>
		/// Holds the GDI HBITMAP handles created by Bitmap.GetHbitmap for history menu items; each
		/// one must be freed with DeleteObject.
		/// </summary>
		private readonly List<IntPtr> SubmenuHbitmaps = new List<IntPtr>();

		/// <summary>
		/// Frees every handle and empties the list, so a second call does nothing.
		/// </summary>
		private void ReleaseSubmenuHbitmaps()
		{
			foreach (IntPtr h in SubmenuHbitmaps)
				WinAPI.DeleteObject(h);
			SubmenuHbitmaps.Clear();
		}

		/// <summary>
		/// Handle of the closed-window popup submenu, or IntPtr.Zero when none exists.
		/// </summary>
		public IntPtr SysHistWinMenu
		{
			get { return _sysHistWinMenu; }
			set
			{
				if (MTSettings.IsCoreDeveloper) System.Diagnostics.Trace.WriteLine(String.Format("MTContentWindow SysHostWindowSET for {0}: oldValue={1}, newValue={2}", Name, _sysHistWinMenu, value));
				_sysHistWinMenu = value;
			}
		}

		/// <summary>
		/// With parent IntPtr.Zero, the old submenu is destroyed and a new popup menu is created;
		/// otherwise the given menu is filled. The previous Bitmaps and HBITMAP handles are
		/// released first, then up to 45 history entries are added. Item IDs are SYSMENU_HISTCLOSED
		/// + i, so subtracting SYSMENU_HISTCLOSED from an ID gives the history index.
		/// </summary>
		private IntPtr ResetHistMenu(IntPtr parent)
		{
			const uint MIIM_STATE = 0x0001;
			const uint MIIM_ID = 0x0002;
			const uint MIIM_STRING = 0x0040;
			const uint MIIM_BITMAP = 0x0080;
			const uint MIIM_FTYPE = 0x0100;
			const uint MFT_STRING = 0x0000;
			const uint MFS_ENABLED = 0x0000;

			if (parent == IntPtr.Zero && SysHistWinMenu != IntPtr.Zero)
			{
				WinAPI.DestroyMenu(SysHistWinMenu);
				SysHistWinMenu = IntPtr.Zero;
			}

			for (int i = SubmenuBitmaps.Count - 1; i >= 0; i--)
			{
				var bmp = SubmenuBitmaps[i];
				SubmenuBitmaps[i] = null;
				bmp.Dispose();
			}
			SubmenuBitmaps.Clear();
			ReleaseSubmenuHbitmaps();

			if (parent == IntPtr.Zero)
				parent = WinAPI.CreatePopupMenu();
			lock (WindowsCloseHistory)
			{
				int limit = Math.Min(WindowsCloseHistory.Count, 45);
				for (int i = 0; i < limit; ++i)
				{
					// Entries without a link colour become plain text items. Linked entries are
					// inserted by position with a MENUITEMINFO that carries the link-colour
					// bitmap. The Bitmap and its handle are kept in the lists until the next reset
					// or the form closes.
					if (WindowsCloseHistory[i].SymbolLinkColor == MTLinkColor.None)
						WinAPI.AppendMenu(parent, 0, SYSMENU_HISTCLOSED + i, WindowsCloseHistory[i].HistoryDescriptor(false));
					else
					{
						Bitmap newBmp = new Bitmap(MTLinkSymbolObject.GetLinkImageStatic(WindowsCloseHistory[i].SymbolLinkColor, false));
						SubmenuBitmaps.Add(newBmp);

						IntPtr bmapHandle = newBmp.GetHbitmap();
						SubmenuHbitmaps.Add(bmapHandle);

						string title = WindowsCloseHistory[i].HistoryDescriptor(false);
						WinAPI.MENUITEMINFO info = new WinAPI.MENUITEMINFO {
							cbSize = (uint)Marshal.SizeOf(typeof(WinAPI.MENUITEMINFO)),
							fMask = MIIM_FTYPE | MIIM_STATE | MIIM_BITMAP | MIIM_STRING | MIIM_ID,
							fType = MFT_STRING,
							fState = MFS_ENABLED,
							wID = (uint)(SYSMENU_HISTCLOSED + i),
							hbmpItem = bmapHandle,
							hbmpChecked = bmapHandle,
							hbmpUnchecked = bmapHandle,
							dwTypeData = title,
							dwItemData = IntPtr.Zero,
							hSubMenu = IntPtr.Zero,
							cch = (uint)title.Length
						};

						WinAPI.InsertMenuItem(parent, (uint)i, true, ref info);
					}
				}
				// HistMenuItems takes the full history count, which can exceed the 45 items added
				// to the menu.
				HistMenuItems = WindowsCloseHistory.Count;
				if (MTSettings.IsCoreDeveloper) System.Diagnostics.Trace.WriteLine(String.Format("Added {0} to the hist submenu!", WindowsCloseHistory.Count));
			}
			return parent;
		}

		private bool DoClosedWindowsStuff
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Rebuilds this window's additions to its system menu. Items from the previous call are
		/// deleted from the end by count; for example, 7 default items plus 3 added ones give
		/// n_items 10, and positions 9, 8 and 7 are deleted. Every append increments
		/// ExtraSysItemsAdded, and that count must match the number of items appended, or the next
		/// call deletes the wrong items.
		/// </summary>
		private void SetSystemMenu()
		{
			const int MF_STRING = 0x0000;
			const int MF_POPUP = 0x0010;
			const int MF_BYPOSITION = 0x0400;
			const int MF_SEPARATOR = 0x0800;

			IntPtr windowMenu = WinAPI.GetSystemMenu(this.Handle, false);

			// The menu items are always added at the end, 
			int n_items = WinAPI.GetMenuItemCount(windowMenu);

			while (ExtraSysItemsAdded > 0)  // update from testing the bad way. if we add other items to sysmenu, do it right https://msdn.microsoft.com/en-us/library/windows/desktop/ms647988(v=vs.85).aspx
			{
				WinAPI.DeleteMenu(windowMenu, n_items - 1, MF_BYPOSITION);
				n_items--;
				ExtraSysItemsAdded--;
			}

			WinAPI.AppendMenu(windowMenu, MF_SEPARATOR, 0, string.Empty);
			ExtraSysItemsAdded++;

			WinAPI.AppendMenu(windowMenu, MF_STRING, SYSMENU_BRINGTOFRONT_ID, string.Format("Bring {0} to &Front …", "ChartPattern Trader"));
			ExtraSysItemsAdded++;

			// The dashboard gets only the closed-window submenu. Other windows get the
			// bring-to-front item, the dashboard shortcut, and the optional default, translucency,
			// history and lock items.
			if (!(this is MTDashboard))
			{
				Keys dashKey = MTSettings.KeyboardShortcuts.GetActionKey(MTShortcuts.Action.Global_OpenDashboard);
				string dashKeyString;
				MTShortcuts.TryGetShortcutDisplayString(dashKey, out dashKeyString);

				// The tab in the menu text makes Windows right-align the shortcut text in the
				// menu.
				WinAPI.AppendMenu(windowMenu, MF_STRING, SYSMENU_DASHBOARD_ID, string.Format("Show {0} &Dashboard …\t{1}", "ChartPattern Trader", dashKeyString));
				ExtraSysItemsAdded++;

				if (ShowResetToDefaultMenu)
				{
					WinAPI.AppendMenu(windowMenu, MF_STRING, SYSMENU_SETDEFAULT_ID, "Set as Default");
					ExtraSysItemsAdded++;
					WinAPI.AppendMenu(windowMenu, MF_STRING, SYSMENU_RESETALL_ID, "Set as Default for All");
					ExtraSysItemsAdded++;
				}

				if (ShowTranslucency)
				{
					WinAPI.AppendMenu(windowMenu, MF_SEPARATOR, 0, string.Empty);
					ExtraSysItemsAdded++;
					WinAPI.AppendMenu(windowMenu, MF_STRING, SYSMENU_TRANSLUCENCY_ID, "Translucency");
					ExtraSysItemsAdded++;
				}

				if (DoClosedWindowsStuff && WindowsCloseHistory.Count > 0)
				{
					WinAPI.AppendMenu(windowMenu, MF_SEPARATOR, 0, string.Empty);
					ExtraSysItemsAdded++;

					SysHistWinMenu = ResetHistMenu(IntPtr.Zero);

					// Leaks! -> When you create a pop-up window by specifying the handle of a menu in the CreateWindow or CreateWindowEx function, the system does not destroy the menu when the pop-up window is destroyed.
					WinAPI.AppendMenu(windowMenu, MF_POPUP, (int)SysHistWinMenu, "Restore Closed Window");
					ClosedWindowsHistoryMenu = SysHistWinMenu;
					ExtraSysItemsAdded++;
				}

				if (CanBeLocked)
				{
					WinAPI.AppendMenu(windowMenu, MF_SEPARATOR, 0, string.Empty);
					ExtraSysItemsAdded++;

					if (IsLocked)
						WinAPI.AppendMenu(windowMenu, MF_STRING, SYSMENU_LOCKWINDOW_ID, "Unlock Window");
					else
						WinAPI.AppendMenu(windowMenu, MF_STRING, SYSMENU_LOCKWINDOW_ID, "Lock Window");
					ExtraSysItemsAdded++;

					WinAPI.AppendMenu(windowMenu, MF_STRING, SYSMENU_LOCKALLWINDOWS_ID, "Lock All Visible Windows");
					ExtraSysItemsAdded++;
					WinAPI.AppendMenu(windowMenu, MF_STRING, SYSMENU_UNLOCKALLWINDOWS_ID, "Unlock All Visible Windows");
					ExtraSysItemsAdded++;
				}
			}
			else //ALWAYS SHOW IT 'cause Dasboard has an absolute focus on recent closed windows history
			{
				if (DoClosedWindowsStuff && WindowsCloseHistory.Count > 0)
				{
					WinAPI.AppendMenu(windowMenu, MF_SEPARATOR, 0, string.Empty);
					ExtraSysItemsAdded++;

					SysHistWinMenu = ResetHistMenu(IntPtr.Zero);

					// Leaks! -> When you create a pop-up window by specifying the handle of a menu in the CreateWindow or CreateWindowEx function, the system does not destroy the menu when the pop-up window is destroyed.
					WinAPI.AppendMenu(windowMenu, MF_POPUP, (int)SysHistWinMenu, "Restore Closed Window");
					ExtraSysItemsAdded++;
				}
			}
		}
		#endregion

        #region Echo
		/// <summary>
		/// Reads the echo target, change list, window handle and client message from the JSON.
		/// Missing keys give "" and 0, and EchoTo_ClientMsg is null when the value is absent or not
		/// an object.
		/// </summary>
		public void RecordEchoParams(JObject JSON)
		{
			EchoTo_Where = JSON.GetJPropertyString("EchoTo", "");
			EchoTo_Change = JSON.GetJPropertyString("Change", "");
			EchoTo_HWND = JSON.GetJPropertyInt("hwnd", 0);

			// Wrapping in commas, removing spaces and lowercasing lets membership be tested by
			// searching for ",name,"; for example, "Symbol, Color" becomes ",symbol,color,".
			EchoTo_Change = ("," + EchoTo_Change + ",").ReplaceAll(" ", "");
			EchoTo_Change = EchoTo_Change.ToLower();
			EchoTo_ClientMsg = JSON["EchoClientMsg"] as JObject;
		}
        #endregion
	}
}

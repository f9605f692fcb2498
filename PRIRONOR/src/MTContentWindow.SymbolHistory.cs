/*
 * Manages a content window's current symbol, its back/forward symbol history, and the window state
 * tied to them: layout parameters, ribbon visibility, translucency, on-screen locking, caption and
 * paste. SetSymbol is the central path: it records history, asks OnSymbolChangedPreview for
 * approval, re-keys InstanceID, stores the symbol, pushes it to the link group when linked, and
 * then refreshes the caption and the registry. History navigation, ChangeSymbol and Paste all feed
 * SetSymbol, or SetOrder on trade tickets. StoredID, built from type, symbol or link name, and
 * InstanceID, keys saved settings and defaults. Layout resets clone a template and apply it on the
 * UI thread through LayoutParams.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using C1.Win.C1SuperTooltip;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.TaskDialog;
using PRIRONOR.Util;
using PRIRONOR.Trading;
using Newtonsoft.Json.Linq;

namespace PRIRONOR
{
    public partial class MTContentWindow : MTManagedWindow, PRIRONOR.Config.IContentWin, PRIRONOR.RegWin.IContentWin
    {
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MTLayoutBase LayoutParams
        {
            get => GetParams();
            set
            {
                // SetParams decides what is actually stored; the rest of the setter only
                // repositions a window that is already loaded.
                _layoutParams = SetParams(value);

                // Both branches post to the UI thread. A normal set also raises OnLayoutLoaded,
                // while a set during a global layout reload only moves the window.
                if (IsLoaded)
                    if (!MTSettings.CurrentApp.InLayoutReload)
                        UIPost(a =>
                        {
                            // The post runs later, so the window may have closed in the meantime;
                            // touching it then would act on a disposed form.
                            if (IsClosed || IsDisposed) return;
                            UpdateLocationFromLayout();
                            // Re-checked inside the post because a layout reload may have started
                            // between the set and this callback running.
                            if (!MTSettings.CurrentApp.InLayoutReload)
                                OnLayoutLoaded();
                        });
                    else  // InLayoutReload
                        UIPost(a =>
                        {
                            UpdateLocationFromLayout();
                        });
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool CustomSymbol => false;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual MTSymbol Symbol
        {
            get => _symbol;
            // Assignment goes through SetSymbol with UpdateLink true, so it records history and
            // notifies the link group.
            set => SetSymbol(value);
        }

        #region Symbol History

        /// <summary>
        /// Steps one entry back. A linked window delegates to the link manager, so the whole colour
        /// group moves together. An unlinked window walks its own SymbolsInThisWindow list, and at
        /// position 0 nothing happens.
        /// </summary>
        public void GoBackSymbolHistory()
        {
            if (SymbolLinkColor != MTLinkColor.None)
                MTSettings.SymbolLinkMgr.GoBackLinkedSymbolHistory(SymbolLinkColor);
            else
            {
                var oldList = SymbolsInThisWindow;
                if (SymbolsInThisWindowPos > 0)
                {
                    // Example: list [A,B,C] at position 2 shows B and leaves the position at 1.
                    var newSymbol = oldList[SymbolsInThisWindowPos - 1];
                    // A trade ticket whose symbol differs gets a fresh single-leg order for the
                    // history symbol instead of a plain symbol change.
                    if (this is TradeTicketWindow && (this as TradeTicketWindow).StrSymbol != newSymbol.Symbol)
                    {
                        var order      = new Order();
                        var leg        = order.AddLeg();
                        leg.Symbol          = newSymbol.Symbol;

                        var tradeNavigation = OrderUpdateType.TradeHistoryNavigation;
                        (this as TradeTicketWindow).SetOrder(order, tradeNavigation);
                    }
                    else
                        SetSymbol(newSymbol, false);

                    SymbolsInThisWindowPos--;

                }
            }
        }

        /// <summary>
        /// Mirror of GoBackSymbolHistory. It moves one entry forward and does nothing when the
        /// position is already the last index.
        /// </summary>
        public void GoForwardSymbolHistory()
        {
            if (SymbolLinkColor != MTLinkColor.None)
                MTSettings.SymbolLinkMgr.GoForwardLinkedSymbolHistory(SymbolLinkColor);
            else
            {
                var oldList = SymbolsInThisWindow;
                if (SymbolsInThisWindowPos < oldList.Count - 1)
                {
                    var newSymbol = oldList[SymbolsInThisWindowPos + 1];
                    if (this is TradeTicketWindow && (this as TradeTicketWindow).StrSymbol != newSymbol.Symbol)
                    {
                        var order      = new Order();
                        var leg        = order.AddLeg();
                        leg.Symbol     = newSymbol.Symbol;

                        var tradeNavigation = OrderUpdateType.TradeHistoryNavigation;
                        (this as TradeTicketWindow).SetOrder(order, tradeNavigation);
                    }
                    else
                        SetSymbol(newSymbol, false);

                    SymbolsInThisWindowPos++;
                }
            }
        }

        /// <summary>
        /// Appends a symbol and makes it the current position. Any forward entries past the current
        /// position are discarded first, except for "SymbolLink" placeholders, which are appended
        /// without truncating.
        /// </summary>
        public void UpdateSymbolHistory(MTSymbol value)
        {
            // Example: [A,B,C] at position 1, adding D removes C and gives [A,B,D] at position 2.
            if (!value.Symbol.StartsWith("SymbolLink"))
            {
                // Remove any previous records from this point forward
                if (SymbolsInThisWindowPos < SymbolsInThisWindow.Count - 1)
                    for (var i = SymbolsInThisWindow.Count - 1; i > SymbolsInThisWindowPos; i--)
                        SymbolsInThisWindow.RemoveAt(i);
            }

            SymbolsInThisWindow.Add(value);
            SymbolsInThisWindowPos = SymbolsInThisWindow.Count - 1;
        }
        #endregion

        /// <summary>
        /// Returns false without changes for a null value, a value equal to the current symbol, or
        /// during shutdown. Otherwise OnSymbolChangedPreview can veto the change; false is returned
        /// then too.
        /// </summary>
        public virtual bool SetSymbol(MTSymbol value, bool UpdateLink = true)
        {
            if (value == null) 
                return false;
            if (value.Equals(_symbol))
                return false;
            if (MTSettings.CurrentApp.InShutdown)
                return false;
            var oldSymbol = _symbol;

            if (MTLogging.Level(10)) Trace.WriteLine($"MTContentWindow.SetSymbol {GetType()} From {oldSymbol} to {value} UpdateLink={UpdateLink}");

            // History is written before the preview runs, so the entry is kept even when the
            // preview declines the change.
            if (UpdateLink) UpdateSymbolHistory(value);

            if (OnSymbolChangedPreview(oldSymbol, value))
            {
                if (IsLoaded)
                {
                    // Saves the outgoing symbol's settings before InstanceID and _symbol change,
                    // so they are stored under the old StoredID.
                    if (SaveSettings && _symbol != value)
                    {
                        MTSettings.SaveFormSettings(this);
                    }
                    // Only unlinked windows get a new InstanceID. It is the next free instance for
                    // this type and the new symbol, which keeps StoredID unique per symbol.
                    if (SymbolLinkColor == MTLinkColor.None)
                    {
                        var prevInstanceID = InstanceID;
                        _instanceID = -1;

                        //beware: this modifies InstanceID
                        InstanceID = RegWinManager.GetRegWindowsNextInstance(GetType(), value.Symbol);
                        if (this is ChartWindow && MTLogging.Level(10) && MTSettings.IsDeveloper) { var chartWindow = this as ChartWindow; Trace.WriteLine($"ChartWindow.SetSymbol - CHANGE INSTANCEID Symbol: {chartWindow.Symbol}, Initial InstanceID={prevInstanceID}, NEW InstanceID={chartWindow.InstanceID}, chartFreq={(chartWindow.ChartFreq == null ? "NULL" : chartWindow.ChartFreq.CustToString())}, chartPeriod={chartWindow.ChartPeriod}, value(PARAM)={value}, UpdateLink(PARAM)={UpdateLink}, WinID={WinID}, Window Text: {SafeText}"); }
                    }
                }
                // Assigned only after the settings save and the InstanceID update, since both read
                // the old key.
                _symbol = value;
                ActiveWindowSymbol = value;

                // Broadcasting to the colour group needs a linked window in the colour display
                // group with link updates allowed. UpdateLink false, as used by history navigation
                // and link-driven sets, avoids re-broadcasting.
                if (UpdateLink && SymbolLinkColor != MTLinkColor.None && DisplayGroup == toolBarDisplayGroup.Color && _allowSetSymbolLinkUpdate)
                {
                    if (IsLoaded)
                        MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, value, $"{GetType().FullName}.SetSymbol");
                    else
                    {
                        if (MTLogging.Level(10)) Trace.WriteLine($"MTContentWindow.SetSymbol - SKIP SymbolLinkMgr.SetGroupSymbol - NOT Loaded yet");
                    }
                }

                // Subclass hook, caption and registry notification all run after _symbol holds the
                // new value.
                OnSymbolChanged(oldSymbol, value);
                SetCaptionAsync();

                RegWinManager.WindowSymbolChanged(this);


                // Trade windows with both echo targets set report the symbol change to them.
                if (this is TradeWindowBase)
                    if (!string.IsNullOrEmpty(EchoTo_Change) && !string.IsNullOrEmpty(EchoTo_Where))
                        ((TradeWindowBase)this).DoEchoOrWindowChange("symbol", EchoTo_Where, EchoTo_ClientMsg, EchoTo_HWND);

                return true;
            }
            else
                return false;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string StrSymbol => Symbol == null ? null : Symbol.Symbol;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int InstanceID
        {
            get => _instanceID;
            set => _instanceID = value;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string StoredID
        {
            get
            {
                if (SymbolLinkColor == MTLinkColor.None
                    || DisplayGroup != toolBarDisplayGroup.Color)
                {
                    var str = GenerateStoredID(GetType(), Symbol, InstanceID);
                    return str;
                }

                var s = GenerateStoredID(GetType(), LinkedSymbol, InstanceID);
                return s;
            }
        }


        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string LinkedSymbol =>
            SymbolLinkColor != MTLinkColor.None
            && DisplayGroup == toolBarDisplayGroup.Color
                ? $"{"SymbolLink"}:{SymbolLinkColor}"
                : StrSymbol;

        #region IContentWin interface
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool SnapWindowsEnabled
        {
            // Always follows the global setting; assignments are ignored.
            get => MTSettings.SnapWindowsEnabled;
            set { }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool RibbonShown
        {
            get => _ribbonShown;
            // Hiding the ribbon also hides the tab header row and forces it minimized. Showing it
            // restores the stored minimized state.
            set
            {
                _ribbonShown = value;
                // Resizing and ribbon layout are suspended together, and the finally block
                // re-enables both even if a ribbon call throws.
                SuspendRibFormResizing();
                Ribbon.BeginUpdate();
                try
                {
                    Ribbon.HideTabHeaderRow = !_ribbonShown;
                    // Self-assignment re-runs the RibbonMinimized setter, which touches the ribbon
                    // only when RibbonShown is true, as it now is.
                    if (value) RibbonMinimized = RibbonMinimized;
                    else Ribbon.Minimized = true;
                }
                finally
                {
                    Ribbon.EndUpdate();
                    ResumeRibFormResizing();
                }
                UpdateFormSize();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool RibbonMinimized
        {
            get => _ribbonMinimized;
            // The requested state is always stored but only applied while the ribbon is shown, so
            // a hidden ribbon stays minimized.
            set
            {
                _ribbonMinimized = value;
                if (RibbonShown) Ribbon.Minimized = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected virtual bool RibbonAppMenuShown
        {
            get => _ribbonAppMenuShown;
            set
            {
                _ribbonAppMenuShown = value;
                // The application menu is visible only when both it and the ribbon are shown.
                ribAppMenu.Visible = _ribbonAppMenuShown && RibbonShown;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowResetToDefaultMenu { get => _showResetToDefaultMenu ?? (DisplayGroup == toolBarDisplayGroup.Color); set => _showResetToDefaultMenu = value;}

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowTranslucency { get => _showTranslucency ?? false; set => _showTranslucency = value;}

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CanBeLocked { get => _canBeLocked ?? false; set => _canBeLocked = value;}

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IncludeInLayout { get => _includeInLayout;
            protected set => _includeInLayout = value; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int Translucency
        {
            get => _translucency;
            set
            {
                try
                {
                    _translucency = Math.Max(10, Math.Min(255, value));
                    if (!IsLoaded || !ShowTranslucency) return;

                    if (_translucency == 255)
                        WinAPI.SetWindowLong(Handle, WinAPI.GWL_EXSTYLE, WinAPI.GetWindowLong(Handle, WinAPI.GWL_EXSTYLE) & ~WinAPI.WS_EX_LAYERED);
                    else
                        WinAPI.SetWindowLong(Handle, WinAPI.GWL_EXSTYLE, WinAPI.GetWindowLong(Handle, WinAPI.GWL_EXSTYLE) | WinAPI.WS_EX_LAYERED);

                    WinAPI.SetLayeredWindowAttributes(Handle, 0x00000000, (byte)_translucency, WinAPI.LWA_ALPHA);
                }
                catch (Exception)
                {
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsLocked
        {
            get => _IsLocked && CanBeLocked;
            set
            {
                if (!CanBeLocked) _IsLocked = false;
                else
                {
                    _IsLocked = value;

                    // Applies the border style on the UI thread. Locked themed windows get a fixed
                    // dialog border, and everything else becomes sizable.
                    Action code = () =>
                    {
                        if (MTRibbonForm.IsATheme)
                        {
                            if (_IsLocked)
                            {
                                if (this.FormBorderStyle != FormBorderStyle.FixedDialog)
                                    this.FormBorderStyle = FormBorderStyle.FixedDialog;
                            }
                            else if (this.FormBorderStyle != FormBorderStyle.Sizable)
                                this.FormBorderStyle = FormBorderStyle.Sizable;
                        }
                        else
                            this.FormBorderStyle = FormBorderStyle.Sizable;
                        // Self-assignment re-applies the layered translucency after the border
                        // change.
                        Translucency = Translucency;
                    };
                    try
                    {
                        if (InvokeRequired) UIPost(a => code(), null, MTErrorObj.Actions.Log);
                        else code();
                    }
                    catch (Exception e)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
                    }
                }
            }

        }
        /// <summary>
        /// Nesting counter. Each true call must be matched by a false call, or IsLockSuspended
        /// stays true.
        /// </summary>
        protected void SuspendLock(bool value)
        {
            if (value) Interlocked.Increment(ref _lockSuspended);
            else Interlocked.Decrement(ref _lockSuspended);

        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsLockSuspended { get => Interlocked.Read(ref _lockSuspended) > 0; }

        /// <summary>
        /// LockedBounds is captured from the current placement only when the lock actually took
        /// effect, which requires CanBeLocked.
        /// </summary>
        public void SetLockedOnScreen(bool value)
        {
            IsLocked = value;
            UpdateIcon();

            if (IsLocked)
            {
                LockedBounds = WinAPI.GetPlacement(Handle);
            }
        }

        /// <summary>
        /// Caches the lock-overlaid icon per base icon and rebuilds it only when the icon's hash
        /// changes. If overlaying fails, the plain icon is cached so the failure is not retried
        /// until the icon changes.
        /// </summary>
        public override void UpdateIconAction()
        {
            if (CurrentIcon == null ) return;
            int CurrentIconHash = CurrentIcon.GetHashCode();
            if (CurrentIconHash != _currentIconHash) _currentIconLocked = null;
            _currentIconHash = CurrentIconHash;
            if (IsLocked)
            {
                if (_currentIconLocked == null)
                {
                    try { _currentIconLocked = MTUtil.IconAddLock(CurrentIcon); }
                    catch (Exception e)
                    {
                        _currentIconLocked = CurrentIcon;
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
                    }
                }
                Icon = _currentIconLocked;
            }
            else
                Icon = CurrentIcon;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private static bool IgnoreLockedOnScreen => MTSettings.CurrentApp.InLayoutReload || MTSettings.CurrentApp.InShutdown || MTSettings.CurrentApp.InStartup || MTSettings.CurrentApp.InCloseAll;

        #region FlashLock

        /// <summary>
        /// Flashes a locked icon indicating that it is locked
        /// </summary>
        public void FlashLock()
        {
            try
            {
                // Calls within one second of the previous one only push the timestamp forward, so
                // repeated clicks keep being suppressed until a second of quiet.
                if (DateTime.Now.Ticks - LastFlash.Ticks < TimeSpan.TicksPerSecond)
                {
                    LastFlash = DateTime.Now;
                    return;
                }
                LastFlash = DateTime.Now;
                LockTip.Hide();
                // Each counted call adds an entry, including on unlocked windows. Two or more
                // entries switch to the longer display with the tooltip.
                flashes.Add(0);
                if (!IsLocked) return;

                if (LockPic == null)
                {
                    LockPic = new PictureBox
                              {
                                  BackColor = Color.Transparent,
                                  Image     = Properties.Resources.biglock,
                                  Width     = Properties.Resources.biglock.Width,
                                  Height    = Properties.Resources.biglock.Height
                              };
                    // The picture's region is built from fully opaque pixels only, so transparent
                    // areas do not cover the window beneath.
                    System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
                    Bitmap img = new Bitmap(LockPic.Image);
                    for (var i = 0; i < LockPic.Width; i++)
                        for (var j = 0; j < LockPic.Height; j++)
                            if (img.GetPixel(i, j).A == 255) path.AddRectangle(new Rectangle(i, j, 1, 1));
                    LockPic.Region = new Region(path);
                    this.Controls.Add(LockPic);
                    LockPic.BringToFront();
                }
                 
                // Runs after 10 ms and sleeps for the display time inside the delayed action. All
                // control access is posted back to the UI thread.
                MTDelayedAction.DelayedAction(10, () =>
                {
                    var closeDelay = 1000;
                    if (flashes.Count >= 2)
                    {
                        closeDelay = 3000;
                        UIPost(a =>
                        {
                            LockPic.Left    = (Width - LockPic.Width) / 2;
                            // Raised to leave room for the tooltip below. Example: height 400 and
                            // picture height 64 give a top of 136, versus 168 in the plain case.
                            LockPic.Top     = (Height - LockPic.Height * 2) / 2;
                            LockPic.BringToFront();
                            LockPic.Visible = true;

                            string LockText = "This window is currently locked, and cannot be closed, resized or moved.<br>\r\n<br>\r\nTo unlock, use the window's system menu.<br>\r\n<br>\r\nSee the <A HREF=\"help\">help for locked windows</A>.<br>\r\n";
                            
                            SizeF Size      = LockText.Measure(LockTip.Font);
                            LockTip.Show(LockText, this, new Point((Width - Convert.ToInt32(Size.Width)) / 2, Height / 2), closeDelay);
                        });
                    }
                    else
                        UIPost(a =>
                        {
                            LockPic.Left    = (Width - LockPic.Width) / 2;
                            LockPic.Top     = (Height - LockPic.Height) / 2;
                            LockPic.BringToFront();
                            LockPic.Visible = true;
                        });

                    // Keeps the picture up for 1 s, or 3 s once the tooltip is shown, before
                    // hiding it.
                    Thread.Sleep(closeDelay);
                    UIPost(a => { LockPic.Visible = false; }, null, MTErrorObj.Actions.Log);
                }, "Flash Lock");
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
            }

        }
        #endregion

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Translucency TranslucencyTracker => _translucencyform ?? (_translucencyform = new Translucency());

        /// <summary>
        /// Pretty version of the VALBETOR->Control title bar, with the StoredID plus the symbol
        /// </summary>
        public void SetCaption()
        {
            try
            {
                // Errors from either step, such as a null Symbol in _setCaption, are logged rather
                // than thrown.
                _setCaption();
                AddCaptionPrefix();
            }
            catch (Exception e)
            {
                var err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High,
                    MTErrorObj.Actions.Log | MTErrorObj.Actions.Log, null, null, e);
                MTError.AddError(err);
            }
        }

        public virtual void _setCaption()
        {
            Text = $@"{StoredID} : Symbol: {Symbol.DisplaySymbol}";
        }

        public virtual void SetCaptionAsync()
        {
            // Posted so it can be called from any thread, including from within SetSymbol.
            UIPost(a => SetCaption());
        }

        /// <summary>
        /// Empty input returns false, and the current symbol returns true without refreshing the
        /// caption, since both exit before the try.
        /// </summary>
        public bool ChangeSymbol(string newSymbol)
        {
            if (string.IsNullOrWhiteSpace(newSymbol)) return false;

            if (StrSymbol == newSymbol) return true;

            try
            {
                var symbol = new MTSymbol(newSymbol.Trim());
                var type   = GetType();
                var allow  = GetAllowMultipleInstances(type);
                // Types allowing several instances simply switch symbol. The result reports
                // whether Symbol now holds the new instance.
                if (allow)
                {
                    Symbol = symbol;
                    var stat = Symbol == symbol;
                    return stat;
                }

                // Single-instance types never duplicate a symbol. An existing window for it is
                // restored and brought forward on its own thread, and false is returned with this
                // window unchanged.
                var existingWin = RegWinManager.GetRegWindowExisting(type, newSymbol);
                if (existingWin != null)
                {
                    existingWin.Context.Post(a =>
                    {
                        if (existingWin.Win.IsMinimized)
                            existingWin.Win.WindowState = FormWindowState.Normal;
                        existingWin.Win.BringToFront(true);
                    }, null);
                    return false;
                }
                // Reset so SetSymbol starts the new symbol from instance 0.
                InstanceID = 0;
                Symbol = symbol;
                {
                    var stat = Symbol == symbol;
                    return stat;
                }
            }
            finally
            {
                // The caption is refreshed on every path that reaches the try, including the early
                // false return.
                SetCaptionAsync();
            }
        }

        #endregion

        /// <summary>
        /// Create a unique Key (StoreID) in the Stored Settings Dictionary
        /// </summary>
        public static string GenerateStoredID(Type type, string Symbol, int InstanceID)
        {
            // The long key adds InstanceID; the MTSymbol overloads pass a null symbol string when
            // the symbol is null.
            return string.Format(_storedIDLongFormat, type, Symbol, InstanceID);
        }
        /// <summary>
        /// Create a unique Key (StoreID) in the Stored Settings Dictionary
        /// </summary>
        public static string GenerateStoredID(Type type, MTSymbol Symbol, int InstanceID)
        {
            return string.Format(_storedIDLongFormat, type, Symbol?.Symbol, InstanceID);
        }

        /// <summary>
        /// Create a unique Key (StoreID) in the Stored Settings Dictionary
        /// </summary>
        public static string GenerateStoredID(Type type, string Symbol)
        {
            return string.Format(_storedIDShortFormat, type, Symbol);
        }
        /// <summary>
        /// Create a unique Key (StoreID) in the Stored Settings Dictionary
        /// </summary>
        public static string GenerateStoredID(Type type, MTSymbol Symbol)
        {
            return string.Format(_storedIDShortFormat, type, Symbol?.Symbol);
        }
        /// <summary>
        /// Create a unique Key (StoreID) in the Stored Settings Dictionary
        /// </summary>
        public static string GenerateDefaultStoredID(Type type)
        {
            // The per-type default key uses a fixed "~DEFAULT~" marker in the symbol slot;
            // ResetLayoutToDefault reads it back.
            return string.Format(_storedIDShortFormat, type, "~DEFAULT~");
        }

        /// <summary>
        /// Copies the current setting of the window to the default for its type
        /// </summary>
        public virtual bool SetDefault()
        {
            return MTSettings.SaveFormDefault(this);
        }

        /// <summary>
        /// Confirms with the user, then Copies the current setting of the window to the default for its type 
        /// and resets all existing windows of its type to match that default
        /// </summary>
        public virtual bool SetDefaultResetAll()
        {
            // Only Yes continues. The default is saved first, and a failure there stops before any
            // window or stored setting is touched.
            var dialResult = DialogResult.Yes;

            string warning = $"Are you sure you reset ALL {DisplayType} windows (including saved settings on closed windows)" +
                             " to the settings of this one?  This action is not reversible";


            dialResult = TaskDialog.TaskDialog.ShowTaskDialogBox(null
                , $"Reset All {DisplayType} Windows", warning, null, null, null, null, null, null, eTaskDialogButtons.YesNo, eSysIcons.Warning, eSysIcons.Warning);

            if (dialResult != DialogResult.Yes)
                return false;

            if (!SetDefault()) return false;
            ResetOpenToDefault();

            // Saved settings of closed windows of this type are cleared last, so they fall back to
            // the new default.
            MTSettings.ClearFormSettings(GetType());

            return true;

        }
        public void ResetOpenToDefault()
        {
            // A null registry result means no open windows of this type.
            var regwindows      = MTSettings.CurrentApp.RWinManager.GetRegWindows(GetType());
            if (regwindows == null)
                return;

            // Every other window gets a copy of this window's layout with unique data stripped;
            // this window and non-content windows are skipped.
            var newTemplate     = LayoutParams.DeepClone();
            newTemplate.StripUniqueData();
            newTemplate.UpdateLastUsed();
            foreach (var win in regwindows)
            {
                try
                {
                    var window = win.Win as MTContentWindow;
                    if (win.WinID == WinID || window == null)
                    {
                        continue;
                    }
                    window.ResetLayoutToDefault(newTemplate);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Without a template, the stored per-type default is used. That lookup needs the default
        /// key to exist in StoredWindows.
        /// </summary>
        public virtual void ResetLayoutToDefault(MTLayoutBase passedTemplate = null)
        {
            MTLayoutBase newTemplate = null;
            if (passedTemplate == null)
                newTemplate = MTSettings.StoredWindows[GenerateDefaultStoredID(GetType())].DeepClone();
            else
                newTemplate = passedTemplate.DeepClone();
            newTemplate.StripUniqueData();
            var param= LayoutParams;
            // The template's placement is merged into this window's current placement, so the
            // window keeps its own position.
            param.UpdateWinSize(newTemplate.WinPlacement);
            newTemplate.WinPlacement = param.WinPlacement;
            newTemplate.UpdateLastUsed();
            // Applied on the UI thread through the LayoutParams setter, which also triggers its
            // relocation and OnLayoutLoaded handling.
            UIPost(a =>
            {
                try
                {
                    LayoutParams = newTemplate;
                }
                catch (Exception e)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, e);
                }

            });
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string DisplayType
        {
            get
            {
                // The name is cut before its first "Window". Example: "ChartWindow" gives "Chart",
                // while a name starting with "Window" (index 0) is kept whole.
                var tname = GetType().Name;
                var idx   = tname.IndexOf("Window");
                if (idx > 0)
                {
                    tname = tname.Substring(0, idx);
                }

                return tname;
            }
        }

        /// <summary>
        /// Update the window with a new security or data from the clipboard
        /// </summary>
        public virtual bool Paste()
        {
            // Returns false only when a subclass handles paste itself. Every other path, including
            // an empty clipboard, returns true.
            if (UseLocalPaste()) return false;

            var data = Clipboard.GetDataObject();

            if (data == null) return true;

            // The clipboard object is wrapped in drag arguments and read through them.
            DragEventArgs drgevent = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);

            try
            {
                string symbol = null;

                // determine if there is internal OMS data
                if (symbol == null && data.GetDataPresent("PRIRONOR.MTSymbols"))
                {
                    // The internal symbol list takes precedence; only its first symbol is used.
                    var symbols = (List<MTSymbol>)drgevent.Data.GetData("PRIRONOR.MTSymbols");
                    if (symbols != null && symbols.Count > 0) symbol = symbols[0].Symbol;
                }

                // if none then look for outside data
                if (symbol == null && data.GetDataPresent(DataFormats.Text))
                {

                    var txt = ((string)drgevent.Data.GetData(DataFormats.Text)).Trim(new char[] { ' ', '\t', '\r', '\n' });
                    // Text starting with a brace or bracket is treated as a JSON ticket and never
                    // as a symbol, even when the window ignores it.
                    if (txt.StartsWith("{") || txt.StartsWith("["))
                    {
                        // JSON tickets are only pasted into trade windows when API paste is enabled and permitted
                        if (this is TradeWindowBase && MTSettings.APIPASTEEnabled && MTSettings.APIPermittedPASTE) ((TradeWindowBase)this).JSONPaste(txt);
                        return true;
                    }

                    // Text is uppercased before parsing, and only the first parsed symbol is
                    // converted and used.
                    var symbols = MTUtil.ParseSymbolsToArray(txt.ToUpperInvariant()).ToList();

                    if (symbols != null && symbols.Count > 0)
                        symbol = MTUtil.ConvertExternalSymbol(symbols[0]);
                }

                if (!string.IsNullOrWhiteSpace(symbol))
                {
                    // Trade tickets receive a single-leg order for the symbol rather than a plain
                    // symbol change. Other windows go through ChangeSymbol and its single-instance
                    // rules.
                    if (this is TradeTicketWindow)
                    {
                        var order = new Order();
                        var leg = order.AddLeg();
                        leg.Symbol = symbol;

                        var tradeNavigation = OrderUpdateType.TradeHistoryNavigation;
                        (this as TradeTicketWindow).SetOrder(order, tradeNavigation, true);
                    }
                    else 
                    {
                        if (this is ChartPattern.IQXPWindow)
                        {
                            // symbols from the clipboard are not pasted here; this window takes its symbols from its wizard
                        }
                        else
                        {
                            ChangeSymbol(symbol);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged, and Paste still returns true.
                var action = MTErrorObj.Actions.Log;
                if (!IsClosed && !IsDisposed) action |= MTErrorObj.Actions.Log | MTErrorObj.Actions.Log;
                MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, action, null, null, e);
            }

            return true;
        }

        /// <summary>
        /// Determines until a window uses a local paste for a symbol-query change
        /// </summary>
        public virtual bool UseLocalPaste()
        {
            // Base windows use the shared paste logic; returning true makes Paste step aside for
            // the subclass.
            return false;

        }
    }
}

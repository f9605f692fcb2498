/*
 * Handles a content window's backfill requests, symbol-link groups, layout-load completion,
 * visual-style changes, quick access toolbar (QAT) persistence and layout parameters. Backfill
 * picks a data source through GetBFSource, which may open a selector whose callback calls Backfill
 * again, and then sends the streamer requests on a background task. Link-color and linked-symbol
 * changes arrive on other threads and are posted to the UI thread with UIPost; only the newest
 * pending symbol change is kept, guarded by symChangeLock. App_LayoutLoadCompleted holds the app's
 * LayoutLoadCompletedCounter up until its UI work ends, and GetParams and SetParams turn window
 * state into and out of an MTLayoutBase record.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Config;
using PRIRONOR.RegWin;

using C1.Win.C1Ribbon;
using DrawItemEventArgs = C1.Win.C1Ribbon.DrawItemEventArgs;
using MeasureItemEventArgs = C1.Win.C1Ribbon.MeasureItemEventArgs;
using PRIRONOR.Streamer;
using System.Threading.Tasks;
using System.Diagnostics;
using PRIRONOR.StoredData;
using System.ComponentModel;
using PRIRONOR.Threaded;
using System.Threading;
using Microsoft.Web.WebView2.WinForms;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
using Microsoft.Web.WebView2.Core;
using System.Runtime.InteropServices;


namespace PRIRONOR
{
    /// <summary>
    /// A MTRibbonForm that often is registered with the RegWin RegWinManager.
    /// </summary>
    public partial class MTContentWindow : MTManagedWindow, PRIRONOR.Config.IContentWin, PRIRONOR.RegWin.IContentWin
    {
        /// <summary>
        /// Lazily created. If two threads race, CompareExchange stores only the first OpenWinCheck,
        /// and both callers return that stored instance.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public OpenWinCheck WinCheck
        {
            get
            {
                if (_winCheck == null)
                {
                    System.Threading.Interlocked.CompareExchange<OpenWinCheck>(ref _winCheck, new OpenWinCheck(this), null);
                }
                return _winCheck;
            }
        }
        #region Backfill


        /// <summary>
        /// Returns SourceID unchanged when that site exists; otherwise returns whatever
        /// FindStreamer finds for the symbol and subtype, which may be null or blank. When nothing
        /// is found and prompting is allowed, a selector is shown, but its choice reaches Backfill
        /// only through the callback and never through this return value.
        /// </summary>
        protected virtual string GetBFSource(string SourceID, StreamerSymbolSubType type = StreamerSymbolSubType.HistoricalOpenMin, string Symbol = null,
            string currentStreamerID = null, bool promptIfNotFound = true)
        {
            if (MTSettings.CurrentApp.SiteExists(SourceID))
                return SourceID;

            // The lookup symbol comes from the Symbol argument, or else from a ChartWindow's own
            // symbol; other windows search with null.
            MTSymbol sgSymb = null;
            if (!string.IsNullOrWhiteSpace(Symbol))
                sgSymb = new MTSymbol(Symbol);
            else if (this is ChartWindow)
                sgSymb = this.Symbol?.Clone();

            SourceID = MTSettings.CurrentApp.FindStreamer(sgSymb, type, currentStreamerID, false, false);
            // ShowingSelector stops a second selector from opening while one is already up.
            if (promptIfNotFound && string.IsNullOrWhiteSpace(SourceID) && !BFSourceSelector.ShowingSelector)
            {
                Cursor = new Cursor(Cursor.Current.Handle);

                Action<string, bool, bool> actBF = new Action<string, bool, bool>((source, tick, Hist) =>
                {
                    if (!MTSettings.CurrentApp.SiteExists(source))
                        return;
                    // The Hist flag decides which default setting takes the chosen source.
                    if (Hist)
                        MTSettings.DefaultHistBackfillSourceID = source;
                    else
                        MTSettings.DefaultBackfillSourceID = source;

                    // Calls Backfill again with the chosen source. That source exists, so
                    // GetBFSource returns it at its first check. A null Symbol here makes a
                    // ChartWindow fall back to its own symbol.
                    Backfill(source, type, Symbol);
                });

                // The selector opens up and to the left of the cursor, for example cursor
                // (400,300) gives (350,200).
                Point pnt = Cursor.Position;
                pnt.X -= 50;
                pnt.Y -= 100;

                // The last argument is true only for the HistoricalDemandBar subtype.
                BFSourceSelector.GetBFSource(this, null, pnt, false, actBF, type == StreamerSymbolSubType.HistoricalDemandBar);
            }
            return SourceID;
        }

        /// <summary>
        /// Nothing happens during shutdown, for placeholder symbols, or for portfolio, cash and
        /// separator items. Manual requests (IsAuto false) clear the symbol's stored backfill date
        /// markers before the streamer is called on a pool task.
        /// </summary>
        public virtual void Backfill(string SourceID, StreamerSymbolSubType type = StreamerSymbolSubType.HistoricalOpenMin, string Symbol = null,
            string SymbolAs = null, bool IsAuto = false)
        {
            if (MTSettings.CurrentApp.InShutdown)
                return;

            // Stays true only when the caller named a symbol. The indicator symbols of a chart are
            // backfilled only when the chart's own symbol was used.
            bool passedSymbol = true;
            if (string.IsNullOrWhiteSpace(Symbol))
            {
                // Without a symbol only a ChartWindow can go on, using its own StrSymbol.
                if (!(this is ChartWindow))
                    return;
                Symbol = StrSymbol;
                passedSymbol = false;
            }

            // These placeholder symbols are never backfilled.
            switch (Symbol)
            {
                case "**NA**":
                case "~DEFAULT~":
                    return;
            }

            // IsAuto turns off the selector prompt. Only a null source ends the request here.
            if ((SourceID = GetBFSource(SourceID, type, Symbol, promptIfNotFound: !IsAuto)) == null)
                return;

            SymbolData dflSymb = null;
            if (!string.IsNullOrWhiteSpace(Symbol))
            {
                // FindSymbolItem may return null, in which case the type checks and date resets
                // are skipped.
                dflSymb = MTSettings.CurrentApp.SDATA.FindSymbolItem(Symbol);
                if (dflSymb != (MTSymbol)null)
                {
                    if ((dflSymb.IsPortfolio || dflSymb.IsCash || dflSymb.IsSeparator))
                        return;

                    // Minute and open-bar subtypes clear the first and last backfill dates.
                    // HistoricalDemandBar clears its own history marker, and any other subtype
                    // leaves the dates as they are.
                    if (!IsAuto && dflSymb != (MTSymbol)null)
                    {
                        switch (type)
                        {
                            case StreamerSymbolSubType.HistoricalOpenMin:
                            case StreamerSymbolSubType.HistoricalOpenBar:
                            case StreamerSymbolSubType.HistoricalDemandMin:
                                {
                                    dflSymb.LastBackfillDataDate = DateTime.MinValue;
                                    dflSymb.FirstBackfillDataDate = DateTime.MinValue;
                                }
                                break;

                            case StreamerSymbolSubType.HistoricalDemandBar:
                                {
                                    dflSymb.LastHistBackfillDataDate = 0;
                                }
                                break;
                        }
                    }
                }
            }

            // The streamer work runs off the calling thread. LogExceptions handles faults, so the
            // caller never sees them.
            Task.Factory.StartNew(new Action(() =>
            {
                // Logged only at logging level 10.
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("{0} Request for Symbol={1}  SymbolAs={2} Source={3} IsAuto={4} by {5}:{6}", type, Symbol, SymbolAs, SourceID, IsAuto, GetType().Name, SafeText), "~INF~");

                PRIRONOR.Streamer.Streamer myStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(SourceID, null, null, false, "MTContentWindow.Backfill task", false);
                if (myStreamer != null)
                {
                    // The streamer is started before any Backfill call is sent to it.
                    myStreamer.Start(false);

                    // The overload with SymbolAs is used only when SymbolAs is given.
                    if (string.IsNullOrWhiteSpace(SymbolAs))
                        myStreamer.Backfill(Symbol, type);
                    else
                        myStreamer.Backfill(Symbol, SymbolAs, type);

                    // For a chart that used its own symbol, each non-blank indicator symbol gets
                    // the same source and subtype.
                    if (!passedSymbol && this is ChartWindow)
                    {
                        List<string> indSyms = ((ChartWindow)this).GetChartIndSymbols();
                        foreach (string sym in indSyms)
                        {
                            if (MTLogging.Level(10))
                                Trace.WriteLine(string.Format("SECONDARY {0} Request for Symbol={1}  SymbolAs={2} Source={3} IsAuto={4} by {5}:{6}", type, sym, sym, SourceID, IsAuto, GetType().Name, SafeText), "~INF~");
                            if (!string.IsNullOrWhiteSpace(sym))
                                myStreamer.Backfill(sym, type);
                        }
                    }
                }
            })).LogExceptions();
        }

        #endregion

        #region Set Symbol Subs

        /// <summary>
        /// Returns true when there are no subscribers. Otherwise all handlers share one args
        /// object, and a Cancel still set after the last handler vetoes the change.
        /// </summary>
        protected virtual bool OnSymbolChangedPreview(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            if (SymbolChangedPreview == null)
                return true;

            var dSymbol = new SymbolChangedArgs(oldSymbol, newSymbol);
            SymbolChangedPreview(this, dSymbol);
            return !dSymbol.Cancel;
        }

        /// <summary>
        /// Raised after the change. It uses the same args type as the preview but has nothing to
        /// cancel.
        /// </summary>
        protected virtual void OnSymbolChanged(MTSymbol oldSymbol, MTSymbol newSymbol)
        {
            if (SymbolChanged != null)
            {
                SymbolChangedArgs dSymbol = new SymbolChangedArgs(oldSymbol, newSymbol);
                SymbolChanged(this, dSymbol);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public event SymbolChangedPreviewHandler SymbolChangedPreview;

        /// <summary>
        /// Declared with the preview handler type, and raised by OnSymbolChanged.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public event SymbolChangedPreviewHandler SymbolChanged;

        #endregion

        #region Layout Loading 

        /// <summary>
        /// Raises the app's LayoutLoadCompletedCounter for windows other than dashboards and lowers
        /// it in the finally block of whichever path runs the work. With the posted path, the count
        /// stays raised until the posted action runs. If UIPost fails, the same work runs
        /// synchronously through Invoke.
        /// </summary>
        private void App_LayoutLoadCompleted(object sender, EventArgs e)
        {
            App s = sender as App;

            if (MTSettings.IsDevEnvironment && MTLogging.Level(10))
                Trace.WriteLine($"MTContentWindow.App_LayoutLoadCompleted START for {GetType()}, WinID={base.WinID}, Symbol={Symbol}, Text={base.SafeText}");

            if (!(this is MTDashboard))
                Interlocked.Increment(ref s.LayoutLoadCompletedCounter);

            // UIPost returns false when it could not post. The block after it then runs the
            // fallback.
            if (!UIPost(a =>
            {
                try
                {
                    try
                    {
                        if (IsClosed || IsDisposed)
                            return;

                        // If the window has not loaded yet, the pending flag is set in place of
                        // calling OnLayoutLoaded. QAT change handlers ignore changes while that
                        // flag is set.
                        if (IsLoaded)
                            OnLayoutLoaded();
                        else
                            IsLayoutLoadPending = true;
                    }
                    catch(Exception ex)
                    {
                        // Errors are logged and shown to the user at low severity.
                        MTErrorObj.Actions flags = MTErrorObj.Actions.None | MTErrorObj.Actions.Log;
                        flags |= MTErrorObj.Actions.ShowToUser;
                        MTErrorObj.ErrorTypes errType = MTErrorObj.ErrorTypes.Error;
                        MTErrorObj.Severities severity = MTErrorObj.Severities.Low;

                        MTErrorObj err = new MTErrorObj(errType, severity, flags, null, MiscUtil.StackTrace, ex, $"Type={GetType()}, SafeText={SafeText}");
                        MTError.AddError(err);
                    }
                }
                finally
                {
                    // This runs even after the early return for a closed window, so the counter is
                    // still lowered.
                    if (!(this is MTDashboard))
                    {
                        Interlocked.Decrement(ref s.LayoutLoadCompletedCounter);
                    }

                    if (MTSettings.IsDevEnvironment && MTLogging.Level(10))
                        Trace.WriteLine($"MTContentWindow.App_LayoutLoadCompleted END 1 for {GetType()}, WinID={base.WinID}, Symbol={Symbol}, Text={base.SafeText}");
                }
            }, errorAction: MTErrorObj.Actions.Log))
            {
                try
                {
                    // The early return inside try still reaches the finally block, which keeps the
                    // counter balanced.
                    if (IsClosed || IsDisposed)
                        return;

                    Invoke(new Action(() => 
                    {
                        // Checked again inside Invoke, because the window may close between the
                        // check above and the marshalled call.
                        if (IsClosed || IsDisposed)
                            return;

                        if (IsLoaded)
                            OnLayoutLoaded();
                        else
                            IsLayoutLoadPending = true;
                    }));
                }
                catch (Exception ex)
                {
                    MTErrorObj.Actions flags = MTErrorObj.Actions.None | MTErrorObj.Actions.Log;
                    flags |= MTErrorObj.Actions.ShowToUser;
                    MTErrorObj.ErrorTypes errType = MTErrorObj.ErrorTypes.Error;
                    MTErrorObj.Severities severity = MTErrorObj.Severities.Low;

                    MTErrorObj err = new MTErrorObj(errType, severity, flags, null, MiscUtil.StackTrace, ex, $"Type={GetType()}, SafeText={SafeText}");
                    MTError.AddError(err);
                }
                finally
                {
                    if (!(this is MTDashboard))
                        Interlocked.Decrement(ref s.LayoutLoadCompletedCounter);

                    if (MTSettings.IsDevEnvironment && MTLogging.Level(10))
                        Trace.WriteLine($"MTContentWindow.App_LayoutLoadCompleted END 2 for {GetType()}, WinID={base.WinID}, Symbol={Symbol}, Text={base.SafeText}");
                }
            }
        }

        /// <summary>
        /// Set by App_LayoutLoadCompleted when the layout finishes before the window has loaded.
        /// While it is true, QAT change handlers neither save nor spread settings.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsLayoutLoadPending { get; private set; }

        /// <summary>
        /// Applies the locked state, ribbon settings and symbol linking, pushes SymbolLinkColor
        /// into SymbolLinkObject, raises LayoutLoaded, and records the ribbon height. Any failure
        /// is logged rather than thrown.
        /// </summary>
        protected virtual void OnLayoutLoaded()
        {
            try
            {
                LayoutLoadedCalled = true;
                SetLockedOnScreen(IsLocked);

                // Skipped only for a window whose parameters were already set but which has not
                // loaded. LayoutLoaded below uses the same condition.
                if (!InitSetParamsDone || IsLoaded)
                    updateRibbonSettings();

                InitSymbolLinking();
                if (MTLogging.Level(10))
                    Trace.WriteLine($"MTContentWindow.OnLayoutLoaded({GetType()}, {Text}): Symbol={StrSymbol}, SET SYMBOL LINK COLOR from: {SymbolLinkObject.Value}, to:{SymbolLinkColor})");
                // A link object still at None gets an extra SetValue with the other flag pair
                // before the usual call.
                if (SymbolLinkObject.Value == MTLinkColor.None)
                    SymbolLinkObject.SetValue(SymbolLinkColor, false, true);
                SymbolLinkObject.SetValue(SymbolLinkColor, true, false);

                // During startup SymbolLinkObject_ValueChanged normally returns early. ForceNotify
                // true pushes the color through, so the group subscription and symbol sync still
                // happen.
                if (SymbolLinkColor != MTLinkColor.None && MTSettings.CurrentApp.InStartup)
                {
                    SymbolLinkObject_ValueChanged(this, new LinkColorChangedArgs(SymbolLinkColor, SymbolLinkColor), true);
                }

                if (!InitSetParamsDone || IsLoaded)
                    LayoutLoaded?.Invoke(this, EventArgs.Empty);

                if (Ribbon != null)
                    _lastRibbonHeight = Ribbon.Height;

                SetMenuActionToolTips();
            }
            catch (Exception ex)
            {
                MTErrorObj.Actions flags = MTErrorObj.Actions.None | MTErrorObj.Actions.Log;
                // During shutdown, or for a closed window, the error is only logged.
                if (!(this.IsClosed || MTSettings.CurrentApp.InShutdown))
                    flags |= MTErrorObj.Actions.ShowToUser | MTErrorObj.Actions.ShowToUser;

                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, flags, null, null, ex, null);
                MTError.AddError(err);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public event EventHandler LayoutLoaded;
        #endregion

        #region Styles Loading

        public virtual void SetMenuActionToolTips() { }


        /// <summary>
        /// Marks the app as inside a visual style change. The mark is cleared in the posted work's
        /// finally block, or at once when posting fails, so it is not left set.
        /// </summary>
        private void MTSettings_VisualStyleChanged(object sender, PropertyChangedEventArgs e)
        {
            MTSettings.SetInVisualStyleChanged(true, "MTContentWindow: " + GetType().FullName + " : " + SafeText);
            if (!UIPost(a =>
            {
                try
                {
                    // QAT updates are paused while restyling, so toolbar changes caused by the
                    // restyle are not saved or copied to other windows.
                    PauseQATUpdates(true);
                    UpdateVisualStyle();
                    PauseQATUpdates(false);
                }
                finally { MTSettings.SetInVisualStyleChanged(false, "MTContentWindow: " + GetType().FullName + " : " + SafeText); }
            }, errorAction: MTErrorObj.Actions.Log))
                MTSettings.SetInVisualStyleChanged(false, "MTContentWindow: " + GetType().FullName + " : " + SafeText);
        }

        /// <summary>
        /// Applies the app-wide style. Overrides can extend this.
        /// </summary>
        public virtual void UpdateVisualStyle()
        {
            VisualStyleOrTheme = MTRibbonForm.AppVisualStyle;
        }

        private void ribBtHelp_Click(object sender, EventArgs e)
        {
            this.OnHelpRequested(new HelpEventArgs(new Point(0, 0)));
        }

        private void ribBtShowTabs_Click(object sender, EventArgs e)
        {
            RibbonMinimized = !RibbonMinimized;
        }

        private void ribBtShowDashboard_Click(object sender, EventArgs e)
        {
            MTSettings.CurrentApp.ShowDashboardDropdown(this);
        }

        private void ribShowRibbon_Click(object sender, EventArgs e)
        {
            // The dashboard's ribbon cannot be shown or hidden here.
            if (this is MTDashboard)
                return;

            RibbonShown = !RibbonShown;
        }

        private void MinimizeAll_Click(object sender, EventArgs e)
        {
            MTSettings.CurrentApp.MinimizeAllWindows();
        }


        /// <summary>
        /// A plain backing field: setting it neither subscribes nor notifies. Joining a group
        /// happens in SymbolLinkObject_ValueChangedPost.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MTLinkColor SymbolLinkColor
        {
            get { return _symbolLinkColor; }
            set { _symbolLinkColor = value; }
        }

        #endregion

        #region Ribbon 

        /// <summary>
        /// Width is 2 + icon width + rounded text width + 2. For example, a 16 px icon and 40.3 px
        /// of text give 2 + 16 + 40 + 2 = 60.
        /// </summary>
        private void ribNotifyBackfill_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            RibbonButton Button = e.Item as RibbonButton;
            if (Button == null) return;

            e.ItemWidth = 2 + Properties.Resources.BackfillSmall.Width + (int)(Button.Text.Measure(Ribbon.Font).Width + 0.5) + 2;
        }

        private void ribNotifyBackfill_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                RibbonButton Button = e.Item as RibbonButton;
                if (Button == null) return;

                // The brush and pen are made once and kept in fields for later paints.
                if (bfButtonBGBrush == null)
                {
                    bfButtonBGBrush = Paintbox.Brush(Color.FromArgb(252, 228, 136));
                    bfButtonPen = Paintbox.Pen(Color.FromArgb(237, 199, 80));
                }

                string Text = Button.Text;

                Rectangle rect = e.Bounds;
                var pts = rect.GetRoundedCornersPolygon(2);
                e.Graphics.FillPolygon(bfButtonBGBrush, pts);
                e.Graphics.DrawPolygon(bfButtonPen, pts);
                // Shrinking by 1 px on each side gives the inner white outline inside the colored
                // border.
                rect.Inflate(-1, -1);
                pts = rect.GetRoundedCornersPolygon(2);
                e.Graphics.DrawPolygon(Pens.White, pts);

                rect.Location = e.Bounds.Location;
                rect.X += 2;
                rect.Size = Properties.Resources.BackfillSmall.Size;
                rect.Y += 1;
                // The icon is centered vertically when it is shorter than the item. For example,
                // height 22 and a 16 px icon give Y = top + 1 + 3 = top + 4.
                if (rect.Height < e.Bounds.Height)
                    rect.Y = rect.Y + (e.Bounds.Height - rect.Height) / 2;

                e.Graphics.DrawImage(Properties.Resources.BackfillSmall, rect);

                SizeF sizef = Text.Measure(Ribbon.Font);
                // Text starts just right of the icon and is centered on the item's height.
                e.Graphics.DrawString(Text, Ribbon.Font, Brushes.Black, rect.X + rect.Width, e.Bounds.Top + 1 + (e.Bounds.Height - sizef.Height) / 2f);
            }
            catch (Exception ex)
            {
                // Paint errors are only logged, never shown.
                MTErrorObj.Actions flags = MTErrorObj.Actions.Log;
                MTErrorObj err = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Low, flags, null, null, ex, null);
                MTError.AddError(err);

            }
        }



        #endregion

        #region SymbolLinkColor

        /// <summary>
        /// Forwards with ForceNotify false, so changes during startup or shutdown are ignored.
        /// </summary>
        protected void SymbolLinkObject_ValueChanged(object sender, LinkColorChangedArgs e)
        {
            SymbolLinkObject_ValueChanged(sender, e, false);
        }

        protected virtual void SymbolLinkObject_ValueChanged(object sender, LinkColorChangedArgs e, bool ForceNotify)
        {
            if (MTLogging.Level(10))
                Trace.WriteLine($"MTContentWindow.SymbolLinkObject_ValueChanged({e.OldValue}, {e.NewValue}), InStartup={MTSettings.CurrentApp.InStartup}, New Group Symbol={MTSettings.SymbolLinkMgr.GetGroupSymbol(e.NewValue)}");

            // Only a forced call goes on during startup or shutdown.
            if (!ForceNotify && (MTSettings.CurrentApp.InStartup || MTSettings.CurrentApp.InShutdown))
                return;

            // The values are copied before posting, so the posted work uses the colors from this
            // event.
            MTLinkColor oldValue = e.OldValue;
            MTLinkColor newValue = e.NewValue;
            UIPost(a =>
            {
                SymbolLinkObject_ValueChangedPost(oldValue, newValue);
            }, errorAction: MTErrorObj.Actions.None);
        }

        /// <summary>
        /// Settings are saved before SymbolLinkColor changes, only when a symbol-linked window
        /// leaves None. Next the window subscribes to the new group: an empty group takes this
        /// window's symbol, otherwise the window adopts the group's symbol. A "**NA**" symbol on
        /// either side ends the method before the caption refresh and the annotation resave.
        /// </summary>
        protected virtual void SymbolLinkObject_ValueChangedPost(MTLinkColor oldValue, MTLinkColor newValue)
        {
            try
            {
                if (SaveSettings && oldValue == MTLinkColor.None && DisplayGroup == DisplayGroups.SymLinked)
                {
                    MTSettings.SaveFormSettings(this);
                }

                SymbolLinkColor = newValue;
                if (DisplayGroup == DisplayGroups.SymLinked)
                {
                    MTSettings.SymbolLinkMgr.Subscribe(oldValue, newValue, SymbolLinkMgr_SymbolChanged);
                    MTSymbol groupSymbol = MTSettings.SymbolLinkMgr.GetGroupSymbol(SymbolLinkColor);
                    if (groupSymbol == (MTSymbol)null)
                    {
                        if (StrSymbol == "**NA**")
                            return;

                        MTSettings.SymbolLinkMgr.SetGroupSymbol(SymbolLinkColor, Symbol, $"{GetType().FullName}.SymbolLinkObject_ValueChangedPost");
                        ActiveWindowSymbol = Symbol;
                    }
                    else
                    {
                        if (groupSymbol.Symbol == "**NA**")
                            return;
                        Symbol = groupSymbol;
                    }

                    // A real color change gets a new instance number for the type and linked
                    // symbol. _instanceID is set to -1 first, before the InstanceID setter runs.
                    if (oldValue != newValue)
                    {
                        int dID = InstanceID;
                        _instanceID = -1;
                        InstanceID = RegWinManager.GetRegWindowsNextInstance(GetType(), LinkedSymbol);    // This sets the target instanceID during the layout loading process.  If we later change the symbol link it will also change.
                        if (this is ChartWindow && MTLogging.Level(10) && MTSettings.IsDeveloper)
                        {
                            ChartWindow cWin = this as ChartWindow;
                            Trace.WriteLine($"ChartWindow.SymbolLinkObject_ValueChangedPost - CHANGE INSTANCEID Symbol: {cWin.Symbol}, Initial InstanceID={dID}, NEW InstanceID={cWin.InstanceID}, chartFreq={(cWin.ChartFreq == null ? "NULL" : cWin.ChartFreq.CustToString())}, chartPeriod={cWin.ChartPeriod}, OldLinkColor={oldValue}, NewLinkColor={newValue}, WinID={base.WinID}, Window Text: {SafeText}");
                        }
                    }
                    SetCaption();
                }
                if (this is ChartWindow)
                {
                    ((ChartWindow)this).ResaveAnnotations();
                }
            }
            catch (Exception ex)
            {
                MTErrorObj objError = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.Medium, MTErrorObj.Actions.Log | MTErrorObj.Actions.ShowToUser, null, null, ex, null);
                MTError.AddError(objError);
            }
        }

        /// <summary>
        /// Only the newest change is kept. Changes to A, B and C before any posted callback runs
        /// leave C pending, so the first callback applies C and the later ones find null and do
        /// nothing.
        /// </summary>
        protected virtual void SymbolLinkMgr_SymbolChanged(object sender, SymbolLinkChangedArgs e)
        {
            lock (symChangeLock)
            {
                if (_pendingSymChanged != null && MTLogging.Level(10))
                {
                    Trace.WriteLine($"MTContentWindow.SymbolLinkMgr_SymbolChanged SKIPPING: change from {_pendingSymChanged.OldSymbol} to {_pendingSymChanged.NewSymbol}", "SymbolLinkManager");
                }
                _pendingSymChanged = e;
            }

            SendOrPostCallback postCall = (arg) =>
            {
                SymbolLinkChangedArgs dArgs = null;

                lock (symChangeLock)
                {
                    dArgs = _pendingSymChanged;
                    _pendingSymChanged = null;
                }

                if (dArgs != null)
                    SetSymbol(dArgs.NewSymbol);
            };

            // If posting fails, the same callback is retried once through MTDelayedAction with a
            // delay of 50.
            if (!UIPost(postCall, errorAction: MTErrorObj.Actions.Log)) MTDelayedAction.DelayedAction(50, () => postCall(null), $"SymbolLinkMgr_SymbolChanged RETRY");
        }

        /// <summary>
        /// When a symbol-linked window picks a color whose group has no subscribers, the group is
        /// seeded with this window's symbol before the window joins.
        /// </summary>
        protected virtual void SymbolLinkObject_BeforeManualUpdate(object sender, LinkColorChangedArgs e)
        {
            if (e.NewValue != MTLinkColor.None && DisplayGroup == DisplayGroups.SymLinked && 
                !MTSettings.SymbolLinkMgr.IsGroupSubscribed(e.NewValue))
            {
                MTSettings.SymbolLinkMgr.SetGroupSymbol(e.NewValue, Symbol, $"{GetType().FullName}.SymbolLinkObject_BeforeManualUpdate");
                ActiveWindowSymbol = Symbol;
            }
        }

        protected virtual void SymbolLinkObject_AfterManualUpdate(object sender, LinkColorChangedArgs e)
        {
        }
        #endregion

        #region QAT Settings

        /// <summary>
        /// A counter rather than a flag, so pauses can nest. Each true call must be matched by a
        /// false call; updates stay paused while the count is above zero.
        /// </summary>
        public void PauseQATUpdates(bool value)
        {
            if (value)
            {
                Interlocked.Increment(ref qatPauseCount);
            }
            else
            {
                Interlocked.Decrement(ref qatPauseCount);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsQATUpdatePaused { get { return qatPauseCount > 0; } }

        void QAT_ItemsChanged(object sender, QatItemsChangedEventArgs e)
        {
            // Changes are ignored while paused, while loading QAT settings, before the window
            // loads, while a layout load is pending, or after close. Otherwise the save and the
            // spread to other windows are posted.
            if (IsQATUpdatePaused || inLoadQATSettings || !IsLoaded || IsLayoutLoadPending || IsClosed) return;
            UIPost(a =>
            {
                if (IsClosed || IsDisposed) 
                    return;

                SaveQATSettings();
                UpdateOthersQATSettings();
            }, errorAction: MTErrorObj.Actions.None);
        }

        /// <summary>
        /// Unlike item changes, this runs synchronously and does not check the pause counter.
        /// </summary>
        void QAT_PositionChanged(object sender, EventArgs e)
        {
            if (inLoadQATSettings || !IsLoaded || IsLayoutLoadPending || IsClosed) 
                return;

                SaveQATSettings();
                UpdateOthersQATSettings();
        }

        /// <summary>
        /// Settings are stored by type name, so every other registered window of exactly this type
        /// reloads them on its own UI thread. The current window is skipped.
        /// </summary>
        private void UpdateOthersQATSettings()
        {
            List<RegWindowRec> regList = RegWinManager.GetRegWindows(GetType());
            if (regList == null)
                return;

            foreach (RegWindowRec rr in regList)
            {
                if (rr.Win is MTContentWindow win && win != this)
                    win.UISend(a =>
                    {
                        ((MTContentWindow)rr.Win).LoadQATSettings(true);
                    }, errorAction: MTErrorObj.Actions.None);

            }
        }
        #endregion

        #region Parms/Settings Handling
        /// <summary>
        /// Fills and returns the same cached _layoutParams object on each call, overwriting the
        /// previous values.
        /// </summary>
        protected virtual MTLayoutBase GetParams()
        {
            if (_layoutParams == null)
                _layoutParams = GetNewParamsObj();
            _layoutParams.NodeID = StoredID;
            _layoutParams.Type = GetType();
            _layoutParams.DisplayGroup = DisplayGroup;
            _layoutParams.Symbol = Symbol;
            _layoutParams.InstanceID = InstanceID;

            _layoutParams.WinPlacementRaw = WinAPI.GetPlacement(SafeHandle);
            // For a normally shown window, the screen name is recorded. If the stored normal size
            // differs from the actual size by more than 10 px, the normal rectangle is rebuilt
            // from the current bounds.
            if (_layoutParams.WinPlacementRaw.showCmd == WinAPI.SW_SHOWNORMAL)      // Use most current Left, Top, Width, Height
            {
                Screen myScreen = Screen.FromHandle(SafeHandle);
                _layoutParams.ScreenDeviceName = myScreen?.DeviceName;

                if (Math.Abs(_layoutParams.WinPlacementRaw.normalPosition.Width - this.Width) > 10 || Math.Abs(_layoutParams.WinPlacementRaw.normalPosition.Height - this.Height) > 10)
                {
                    WINDOWPLACEMENT winPlacementRaw = _layoutParams.WinPlacementRaw;
                    if (myScreen != null)
                    {
                        // The normal position is in workspace coordinates, so it is shifted by the
                        // work area's offset. For example, a 40 px top taskbar and Top = 140 give
                        // 100.
                        int shiftX = myScreen.WorkingArea.X - myScreen.Bounds.X;
                        int shiftY = myScreen.WorkingArea.Y - myScreen.Bounds.Y;
                        winPlacementRaw.normalPosition = new RECT(this.Left - shiftX, this.Top - shiftY, this.Right - shiftX, this.Bottom - shiftY);
                    }

                    _layoutParams.WinPlacementRaw = winPlacementRaw;
                }
            }

            // A nonzero targetHeight replaces the stored height.
            if (targetHeight != 0)
            {
                WINDOWPLACEMENT winPlacementRaw = _layoutParams.WinPlacementRaw;
                winPlacementRaw.normalPosition.Height = targetHeight;
                _layoutParams.WinPlacementRaw = winPlacementRaw;
            }

            _layoutParams.RibbonMinimized = RibbonMinimized;
            _layoutParams.RibbonShown = RibbonShown;
            _layoutParams.SymbolLinkColor = SymbolLinkColor;
            _layoutParams.Translucency = Translucency;
            _layoutParams.IsLocked = IsLocked;

            return _layoutParams;
        }

        /// <summary>
        /// Works on the object returned by DeepClone. The record is first removed from the window
        /// close history, then restored into this window. The symbol and instance change only
        /// before the window has loaded, while the link color, ribbon state, translucency and lock
        /// are always applied.
        /// </summary>
        protected virtual MTLayoutBase SetParams(MTLayoutBase value, bool InUIThread = false)
        {
            MTLayoutBase newParams = value.DeepClone();
            // A record made without its kind (the stored windows' default for a type) takes the
            // window's own kind, which GetParams reads back.
            if (newParams.GetType() == typeof(MTLayoutBase)) { MTLayoutBase own = GetNewParamsObj(); newParams.CopyTo(own); newParams = own; }

            // The matching entry is removed from both the dictionary and the list under the list's
            // lock, so the two stay in step.
            var id = newParams.HistoryDescriptor();
            lock (WindowsCloseHistory)
            {
                var f = WindowsCloseHistoryDict.GetValueAndRemove(id);
                if (f != null)
                {
                    WindowsCloseHistory.Remove(f);
                }
            }


            if (newParams != null)
            {
                // Outside the App group, a real symbol (not a "SymbolLink" placeholder) drops the
                // link color.
                if (DisplayGroup != DisplayGroups.App && newParams.Symbol != (MTSymbol)null && !(newParams.Symbol.Symbol.StartsWith("SymbolLink", StringComparison.InvariantCultureIgnoreCase)))
                {
                    newParams.SymbolLinkColor = MTLinkColor.None;
                }

                if (!IsLoaded)
                {
                    // When an unloaded window's existing symbol or instance is about to be
                    // replaced, its current settings are saved first.
                    if (SaveSettings && _symbol != (MTSymbol)null && (!_symbol.Equals((MTSymbol)newParams.Symbol) || InstanceID != newParams.InstanceID))
                    {
                        MTSettings.SaveFormSettings(this);
                    }

                    Symbol = newParams.Symbol;
                    InstanceID = newParams.InstanceID;
                }
                SymbolLinkColor = newParams.SymbolLinkColor;
                // A symbol-linked window that is not using a custom symbol keeps its color only
                // when its symbol is a "SymbolLink" placeholder.
                if (!CustomSymbol && newParams.SymbolLinkColor != MTLinkColor.None && DisplayGroup == DisplayGroups.SymLinked)
                {
                    if (!newParams.StrSymbol.StartsWith("SymbolLink", StringComparison.InvariantCultureIgnoreCase))
                        SymbolLinkColor = MTLinkColor.None;
                }
                // The backing fields are set directly, so the ribbon property setters are not run.
                _ribbonShown = newParams.RibbonShown;
                _ribbonMinimized = newParams.RibbonMinimized;
                Translucency = newParams.Translucency;
                IsLocked = newParams.IsLocked;
            }
            return newParams;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InitSetParamsDone { get; protected set; }


        /// <summary>
        /// Stored by type name. An empty item list is saved as "NONE", so an empty toolbar is still
        /// written as a non-empty value.
        /// </summary>
        protected virtual void SaveQATSettings()
        {
            string TypeName = GetType().FullName;
            MTSettings.SetQATBelowRibbon(TypeName, ribQat.BelowRibbon);
            string vs = Ribbon.QatItemNames;
            if (string.IsNullOrEmpty(vs))
                vs = "NONE";
            MTSettings.SetQATItems(TypeName, vs);
        }

        /// <summary>
        /// QAT change handlers ignore changes while this is true.
        /// </summary>
        protected bool inLoadQATSettings { get; private set; }

        #endregion

        /// <summary>
        /// Returns the stored string as it is, which may be "NONE".
        /// </summary>
        public string GetQATSettings()
        {
            string TypeName = GetType().FullName;
            string vs = MTSettings.GetQATItems(TypeName);
            return vs;
        }
    }
}

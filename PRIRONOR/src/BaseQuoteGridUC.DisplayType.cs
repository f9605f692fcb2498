#region Using directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;

using C1.Win.C1FlexGrid;
using C1.Win.C1Tile;
using Util = PRIRONOR.Util;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using System.Security;
using PRIRONOR.Config;
using C1.Win.C1SuperTooltip;
using System.Threading;
using C1.Win.Calendar;
using PRIRONOR.Charting;
using PRIRONOR.Charting;
using Microsoft.Win32;

using System.Diagnostics.Contracts;
using System.Runtime.Versioning;



using Process = System.Diagnostics.Process;
using Point = System.Drawing.Point;
using PRIRONOR.Streamer;
using PRIRONOR.Threaded;
using System.Collections.Concurrent;
using PRIRONOR.RegWin;
using C1.Win.C1Input;
using static PRIRONOR.Util.MTError;
#if NetFramework
using C1.Win.C1Tile;
#endif
using MTTileControl = PRIRONOR.RegWin.MTTileControl;
using System.Diagnostics.CodeAnalysis;
using System.IO;

#endregion

namespace PRIRONOR
{
#pragma warning disable CS0618 // Type or member is obsolete
    public partial class BaseQuoteGridUC : MTUserControlBase, IQRMHost, Util.IUIThreading
    {
        #region CellToolTip

        private C1.Win.C1SuperTooltip.C1SuperTooltip CellToolTip
        {
            get
            {
                if (_cellToolTip is null)
                {
                    try
                    {
                        _cellToolTip = new();
                        _cellToolTip.AutomaticDelay = 4000;
                        _cellToolTip.AutoPopDelay = 6000;
                        _cellToolTip.InitialDelay = 400;
                        _cellToolTip.ReshowDelay = 400;
                        _cellToolTip.IsBalloon = false;
                        _cellToolTip.UseFading = true;
                        MTRibbonForm.ThemeTheControl(this, _cellToolTip);
                    }
                    catch (Exception ex)
                    {
                        var cErr = new MTErrorObj(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
                        Util.MTError.AddError(cErr);
                    }
                }

                return _cellToolTip;
            }
        }

        private void Grid_MouseEnterCell(object sender, C1.Win.C1FlexGrid.RowColEventArgs e)
        {
            CellCursor = null;
        }

        private void Grid_MouseLeaveCell(object sender, C1.Win.C1FlexGrid.RowColEventArgs e)
        {
            if (CellCursor is not null)
            {
                AdvancedCursor = CellCursor;
                CellCursor = null;
            }
            CellToolTipHide();
        }

        #endregion

        #region custom inline period

        protected void ShowCustInlinePeriod()
        {
            const string Header = "Inline Chart Custom Period";

            if (MTParent is not null)
            {
                MTParent.FormWaitCursor = true;
            }

            try
            {
                if (custPeriodHost is not null)
                {
                    custPeriodHost.Focus();
                    return;
                }

                WinHost.DialogButtons userDialogButtons = WinHost.DialogButtons.Default;
                userDialogButtons = WinHost.DialogButtons.OK | WinHost.DialogButtons.Cancel;

                Point popUpPoint = Cursor.Position;

                long period = InlineChartPeriod;
                if (!InlineChartHist)
                {
                    period /= 600000000;
                }

                custPeriodHost = WinHost.OpenDropDown(this, popUpPoint, ToolStripDropDownDirection.BelowRight, typeof(ChartPeriodInlineCustSelector), [InlineChartHist, period], Header, buttons: userDialogButtons);

                custPeriodHost.ResultOnClose = DialogResult.OK;
                custPeriodHost.ParameterChanged += custPeriodHost_ParameterChanged;
                custPeriodHost.FormClosed += custPeriodHost_FormClosed;
            }
            catch (Exception ex)
            {
                Util.MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.ShowToUser, null, null, ex);
            }
            finally
            {
                if (MTParent is not null)
                {
                    MTParent.FormWaitCursor = false;
                }
            }
        }

        private void custPeriodHost_ParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            if(sender is not WinHost cHost)
            {
                return;
            }

            object[] parameters = cHost.Params;

            if (string.IsNullOrWhiteSpace(e.PropertyName))
            {
                if (MTLogging.Level(10))
                {
                    Trace.WriteLine(string.Format(@"PARAMETER CHANGED: NULL PARAM ID "), "~INF~");
                }
            }
            else
            {
                if (MTLogging.Level(10))
                {
                    Trace.WriteLine(string.Format(@"PARAMETER CHANGED: Name=""{0}""", e.PropertyName), "~INF~");
                }

                custInlineHist = ((ChartPeriodInlineCustSelector)custPeriodHost.Editor).IsHist;
                custInlinePeriod = ((ChartPeriodInlineCustSelector)custPeriodHost.Editor).ChartPeriod;

                if (!custInlineHist)
                {
                    custInlinePeriod *= 600000000;
                }
            }
        }

        private void custPeriodHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (custPeriodHost is null)
            {
                return;
            }

            if (MTLogging.Level(10))
            {
                Trace.WriteLine(string.Format(@"Chart Cust Period - Closed with {0}", custPeriodHost.DialogResult), "~INF~");
            }

            if (custPeriodHost.DialogResult == DialogResult.OK)
            {
                custInlineHist = ((ChartPeriodInlineCustSelector)custPeriodHost.Editor).IsHist;
                custInlinePeriod = ((ChartPeriodInlineCustSelector)custPeriodHost.Editor).ChartPeriod;
                if (!custInlineHist)
                {
                    custInlinePeriod *= 600000000;
                }

                if (!((custInlinePeriod == 0 || (InlineChartHist == custInlineHist)) && (InlineChartPeriod == custInlinePeriod)))
                {
                    SetInlineChartPeriod(custInlineHist, custInlinePeriod);
                    UpdateChartPeriodDisplay(custInlineHist, custInlinePeriod);
                }
            }

            custPeriodHost.Dispose();
            custPeriodHost = null;
        }

        protected virtual void UpdateChartPeriodDisplay(bool IsHist, long value)
        {

        }
#endregion

        #region Visual Setup
       
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsLoaded { get; private set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MTContentWindow MTParent
        {
            get
            {
                return _parent;
            }
            set
            {
                if (_parent is null && !(value is null))
                {
                    _parent = value;
                    defaultCursor = _parent.Cursor;
                    defaultCursor.Tag = "DEFAULT";
                    _parent.CursorChanged += Parent_CursorChanged;
                    _parent.LoadCompleted += Parent_LoadCompleted;
                    _parent.LayoutLoaded += Parent_LayoutLoaded;
                    _parent.Load += Parent_Load;
                    _parent.FormClosed += Parent_FormClosed;
                    isPortfolioWindow = MTParent is PortfolioWindow;
                    isImbalanceWindow = MTParent is PRIRONOR.Trading.ImbalanceWindow;
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UseGroups { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowTotalRow { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UseTotalCals
        {
            get
            {
                return TotalTimer != null;
            }
            set
            {
                if (value)
                {
                    if (TotalTimer is null)
                        TotalTimer = new(TotalTimerCallback);
                }
                else
                {
                    if (TotalTimer != null)
                    {
                        TotalTimer.Dispose();
                        TotalTimer = null;
                    }
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]

        // If true, Table in main (option) window displays the symbol link context menu on any symbol column, not just the underlying.
        public bool SymbolLinkOnAnyColumn { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool GroupSorting { get; set; }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool NodeSorting { get; set; }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int NodeSortingLevel { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int FirstNonfixedColumn
        {
            get
            {
                if (_firstNonfixedColumn < 0)
                {
                    for (int c = Grid.Cols.Fixed;  c < Grid.Cols.Count;  ++c)
                    {
                        if (Grid.Cols[c].Visible)
                        {
                            _firstNonfixedColumn = c;
                            break;
                        }
                    }
                }

                return _firstNonfixedColumn;
            }
            set
            {
                if (value <= 0)
                    _firstNonfixedColumn = -1;
            }
        }

        #endregion

        #region Quote Refreshing and Controls/Visual Setup

        public void SetQuotesActive(bool value, bool ForceReconnect = false)
        {
            if (ForceReconnect && value)
            {
                if (_quotesActive == value)
                {
                    return;
                }

                _quotesActive = true;
                StreamSubscribe(true);
                OnQuotesActiveChanged(EventArgs.Empty);
            }
            else
            {
                QuotesActive = value;
            }
        }

        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool QuotesActive
        {
            get
            {
                return _quotesActive;
            }
            set
            {
                if (_quotesActive == value)
                {
                    return;
                }

                _quotesActive = value;
                if (MTParent?.IsLoaded == true && 
                    !MTSettings.CurrentApp.InLayoutReload)
                {
                    if (value)
                        StreamSubscribe();
                    else
                    {
                        StreamUnsubscribe();
                        if (CurrentStreamer is not null)
                        {
                            OnSubChanged(new(CurrentStreamer.StreamerID, false));
                        }                            
                    }
                }

                OnQuotesActiveChanged(EventArgs.Empty);
            }
        }

        [Browsable(false)]
        [Localizable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string StreamerID
        {
            get
            {
                return _streamerID;
            }
            set
            {
                string OldStreamerID = _streamerID;
                if (_streamerID != value)
                {
                    StreamUnsubscribe();
                    CurrentStreamer = null;
                    StreamSubID = 0;
                    _streamerID = value;

                    if (this is not MTIndexPanelUC)
                    {
                        if (MTParent is not null)
                        {
                            MTParent.LookupSource = LookupSymbols.LookupSourceFromStreamerID(_streamerID);
                        }
                    }

                    if (string.IsNullOrWhiteSpace(_streamerID))
                    {
                        return;
                    }

                    if (Program.CurrentApp.SiteExists(_streamerID))
                    {
                        CurrentStreamer = Program.CurrentApp.StreamSys.GetStreamer(_streamerID, null, null, false, "BaseQuoteGridUC.StreamerID");
                    }

                    if (CurrentStreamer is null)
                    {
                        return;
                    }

                    int streamInterval = CurrentStreamer.GetFixedRefreshInterval(StreamerSymbolSubType.Quote);
                    if (streamInterval == 0)
                    {
                        streamInterval = StreamRefreshInterval;
                    }

                    StreamSubID = CurrentStreamer.Subscribe(streamInterval, AutoRefreshTimeFrameID);

                    if (QuotesActive)
                    {
                        StreamSubscribe();
                    }

                    OnStreamerIDChanged(EventArgs.Empty);

                    if (L1SubType == StreamerSymbolSubType.Watchlist && OldStreamerID != value)
                    {
                        PopulateRowsAsync();
                    }                        
                }
            }
        }
        #endregion

        #region Colors

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool LASTColoringByRange
        {
            get
            {
                return _lastColoringByRange;
            }
            set
            {
                _lastColoringByRange = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool NoSignOnColoredCells
        {
            get
            {
                return _noSignOnColoredCells;
            }
            set
            {
                _noSignOnColoredCells = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowPercentSign { get; set; }


        #endregion

        #region Column View/Sort

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]

        public ColumnView CurrentView
        {
            get
            {
                if (_currentView is null)
                {
                    _currentView = new();
                    SetDefaultView(_currentView);
                }
                return _currentView;
            }
            set
            {
                if (value != null)
                {
                    _currentView = value;
                    initialSortSet = false;
                    if (MTLogging.Level(10))
                    {
                        Trace.WriteLine($"BaseQuoteGridUC.CurrentView SET. New Sort column is {_currentView?.SortColumn} for {MTParent?.GetType()?.FullName} : {MTParent?.SafeText}", "~INF~");
                    }
                }
            }
        }

        public event EventHandler CurrentViewChanged;

        protected virtual void OnCurrentViewChanged()
        {
            Trace.WriteLine(string.Format(@"GRID.CurrentViewChanged for {0}:", Name));
            CurrentViewChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #region Option Greek Calculations

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HasOptionGreeks { get; private set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool CalcOptionGreeks
        {
            get
            {
                return _calcOptionGreeks;
            }
            set
            {
                _calcOptionGreeks = value;
            }
        }
        #endregion

        #region Display Type

        public virtual void SetDisplayType(BaseQuoteGridDisplayType value, bool UserAction = false)
        {
            if (DisplayType == value && !UserAction)
                return;

            SaveView();

            bool typeChanged = (value == BaseQuoteGridDisplayType.Grid) != (DisplayType == BaseQuoteGridDisplayType.Grid);

            DisplayType = value;

            if (typeChanged)
                ResetCellImages();

            if (UserAction)
            {
                if (Portfolio is not null)
                    Portfolio.DisplayType = DisplayType;

                ScanManagerRestartNeeded = true;

                if (DisplayType == BaseQuoteGridDisplayType.Grid)
                {
                    HideTiles();
                    RepopulateEverything();
                }
                else
                {
                    ShowTiles();
                    PopulateRowsAsync();
                }

                OnDisplayTypeChanged();
            }
        }

        public event EventHandler DisplayTypeChanged;

        protected virtual void OnDisplayTypeChanged()
        {
            DisplayTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void HideTiles()
        {
            if (_tileControl is null)
                return;

            TileControl.Visible = false;
        }

        private void ShowTiles()
        {
            MTTileControl tileControl = TileControl;
            tileControl.Dock = DockStyle.Fill;
            tileControl.Visible = true;
        }
        #endregion
        #region Inline chart

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long InlineChartPeriod
        {
            get
            {
                return _inlineChartPeriod;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool InlineChartHist
        {
            get
            {
                return _inlineChartHist;
            }
        }

        public void SetInlineChartPeriod(bool IsHist, long period)
        {
            if (_inlineChartHist == IsHist && _inlineChartPeriod == period)
                return;

            string strHeaderFromTo = string.Format(@"FROM: (Period={0}, Hist={1}) TO:  (Period={2}, Hist={3})", _inlineChartPeriod, _inlineChartHist, period, IsHist);

            try
            {
                long oldPeriod = _inlineChartPeriod;
                bool oldHist = _inlineChartHist;

                if (MTLogging.Level(10))
                    Trace.WriteLine(@"BaseQuoteGrid.SetInlineChartPeriod STARTING: " + strHeaderFromTo, "~INF~");

                _inlineChartPeriod = period;
                _inlineChartHist = IsHist;

                if (MTParent is null || !MTParent.IsLoaded)
                    return;

                bool NeededReset = false;

                lock (Grid.CellUpdateLock)
                {
                    List<QuoteRowManager> rowList = default;
                    try
                    {
                        rowList = GetChartQRMs();
                        if (rowList is null)
                            return;

                        ChartInlineChart.UpdateType updateType = ChartInlineChart.UpdateType.Update;
                        if (IsHist || ((oldPeriod == -2 || oldPeriod > 300) != (_inlineChartPeriod == -2 || _inlineChartPeriod > 300)))
                        {
                            updateType = ChartInlineChart.UpdateType.Full;
                        }

                        foreach (QuoteRowManager qrm in rowList)
                        {
                            if (qrm.Chart is null)
                                continue;

                            lock (qrm.Chart.ChartRecalcLock)    // not while the chart manager updates it
                            {
                                // the period's candle size depends on whether the chart is historical: that is set first
                                qrm.Chart.Historical = IsHist;
                                qrm.Chart.Period = _inlineChartPeriod;

                                qrm.Chart.NeededUpdate = updateType;
                            }
                            NeededReset = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex, "InlineChartPeriod.SET");
                    }
                }

                if (NeededReset && IsChartColVisible())
                {
                    if (DisplayType == BaseQuoteGridDisplayType.Grid)
                        Grid.Cols["CHART"].Invalidate();
                    else
                        TileControl.InvalidateTiles();
                }
            }
            finally
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine(@"BaseQuoteGrid.SetInlineChartPeriod FINISHED: " + strHeaderFromTo, "~INF~");
                OnInlineChartPeriodChanged();
            }
        }
        #endregion
        #region Pressure

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool TrendShowUnchanged { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Pressure_UseOriginal => !MTSettings.PRESSURE_ShowNetImbalance_REF;
        #endregion

        #region auto refresh


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int StreamRefreshInterval
        {
            get
            {
                return _streamRefreshInterval;
            }
            set
            {
                _streamRefreshInterval = Math.Max(1, value);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string AutoRefreshTimeFrameID
        {
            get
            {
                return _autoRefreshTimeFrameID;
            }
            set
            {
                try
                {
                    _autoRefreshTimeFrameID = value;

                    if (CurrentStreamer is null)
                    {
                        return;
                    }

                    int streamInterval = CurrentStreamer.GetFixedRefreshInterval(StreamerSymbolSubType.Quote);
                    if (streamInterval == 0)
                    {
                        streamInterval = StreamRefreshInterval;
                    }

                    CurrentStreamer.ChangeRefresh(StreamSubID, streamInterval, value);
                }
                finally
                {
                    OnAutoRefreshTimeFrameIDChanged();
                }
            }
        }

        public event EventHandler AutoRefreshTimeFrameIDChanged;

        protected virtual void OnAutoRefreshTimeFrameIDChanged()
        {
            AutoRefreshTimeFrameIDChanged?.Invoke(this, EventArgs.Empty);
        }

        public void UpdateStreamRefreshPeriod(int value, bool forceIfUnchanged = false)
        {
            if (StreamRefreshInterval == value && !forceIfUnchanged)
                return;

            if (CurrentStreamer is not null)
            {

                int streamInterval = CurrentStreamer.GetFixedRefreshInterval(StreamerSymbolSubType.Quote);
                if (streamInterval > 0)
                {
                    value = streamInterval; //make taking controll of the eventual *optimizer* easier if we just ignore what they want in this situation.
                }

                StreamRefreshInterval = value;
                CurrentStreamer.ChangeRefresh(StreamSubID, value, AutoRefreshTimeFrameID);
            }            
            else
            {
                StreamRefreshInterval = value;
            }
        }

        public bool IsSnapshotStreamer
        {
            get
            {
                var cStreamer = CurrentStreamer;
                return cStreamer != null && (cStreamer.SupportedSnapTypes & StreamSnapTypes.Intraday_Price) > 0;
            }
        }

        public void ForceRefresh()
        {
            if (MTLogging.Level(10))
            {
                string caption = MTParent?.SafeText;
                Trace.WriteLine(string.Format(@"BaseQuoteGrid.ForceRefresh - FORCE REFRESH CLICKED on {0}.  QuotesActive={1}, PassiveRefreshInterval={2}, AutoRefreshTimeFrameID={3}", caption, QuotesActive, PassiveRefreshInterval, AutoRefreshTimeFrameID));
            }

            if (!IsSnapshotStreamer || CurrentStreamer is null)
            {
                return;
            }

            if (!QuotesActive)
            {
                StreamRefreshInterval = PassiveRefreshInterval;
                CurrentStreamer.ChangeRefresh(StreamSubID, StreamRefreshInterval, AutoRefreshTimeFrameID);
                SetQuotesActive(true, true);
            }

            CurrentStreamer?.ForceRefresh(StreamSubID);
        }

        public DateTime LastUpdated
        {
            get
            {
                return new(_lastUpdated);
            }
            private set
            {
                _lastUpdated = value.Ticks;
                if (TimeSpan.TicksPerSecond / 2 + _lastUpdatedCaption < _lastUpdated)
                {
                    _lastUpdatedCaption = _lastUpdated;
                    MTParent?.SetCaption();
                }
            }
        }
        #endregion

        #region Portfolio


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PortfolioBase Portfolio
        {
            get
            {
                if (_portfolio is null)
                {
                    _portfolio = new PortfolioSimple();
                }
                return _portfolio;
            }
        }

        #endregion



        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]

        public SubtotalPositionEnum SubtotalPosition
        {
            get { return _subtotalPosition; }
            set
            {
                _subtotalPosition = value;
                if (value == Grid.SubtotalPosition)
                    return;

                PopulateRowsAsync(CurrentSymbolList, false);
            }
        }

        #region News

        private ImageList NewsBulbs
        {
            get
            {

                if (_newsBulbs is null && Grid.CurrentColorScheme is not null)
                {
                    _newsBulbs = MTUtil.GetLightBulbs(Grid.CurrentColorScheme.NewsBulbOutline);
                }

                return _newsBulbs;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float FontSizeIncrease { get; set; }

        public float CurrentFontSize
        {
            get
            {
                if (Grid is null)
                    return 0;
                else
                    return Grid.CurrentFontSize;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowTradeDoubleClickBIDASK
        {
            get
            {
                return _allowTradeDoubleClickBIDASK && MTSettings.TRADE_DoubleClickBidAskToTrade;
            }
            set
            {
                _allowTradeDoubleClickBIDASK = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowTradeSingleClickBIDASK
        {
            get
            {
                return _allowTradeSingleClickBIDASK && MTSettings.TRADE_SingleClickBidAskToTrade;
            }
            set
            {
                _allowTradeSingleClickBIDASK = value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowTradeClickLAST
        {
            get
            {
                return _allowTradeDoubleClickLAST && MTSettings.TRADE_DoubleClickLastToTrade;
            }
            set
            {
                _allowTradeDoubleClickLAST = value;
            }
        }
        #endregion

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IgnoreNonDraggableRows { get; set; }

        #region TileControl

        public MTTileControl TileControl
        {
            get
            {
                if (_tileControl is null)
                {
                    if (Interlocked.CompareExchange(ref _tileControl, new MTTileControl(), null) is null)
                    {
                        _tileControl.CustProcessCmdKey = CustProcessCmdKey;

                        InitTileControl(null);
                    }
                }

                return _tileControl;
            }
        }
        private void InitTileControl(string template)
        {
            if (!string.IsNullOrWhiteSpace(template))
            {
                string newTemplate = template;

                newTemplate = MTUtil.ChangeTileFont(template, Grid.FontSizeOffset, out ChartWidth, out ChartHeight);
                tileHandler.ChartSize = new Size(ChartWidth, ChartHeight);

                var orientation = _tileControl.Orientation;
                var scrollbars = _tileControl.ScrollBarStyle;
                try
                {
                    using (Stream s = newTemplate.ToSteam())
                    {
                        _tileControl.LoadXml(s);
                    }
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Error, MTErrorObj.Severities.High, MTErrorObj.Actions.Log, null, null, ex);
                    using Stream s = template.ToSteam();
                    _tileControl.LoadXml(s);
                }
                finally
                {
                    _tileControl.Orientation = orientation;
                    _tileControl.ScrollBarStyle = scrollbars;
                }
            }

            _tileControl.AllowChecking = true;
            _tileControl.AllowRearranging = true;
            _tileControl.TabIndex = 1;
            _tileControl.SurfacePadding = new Padding(1, 1, 1, 1);

            if (!Controls.Contains(_tileControl))
            {
                _tileControl.Dock = DockStyle.Fill;
                _tileControl.Location = new Point(0, 0);
                _tileControl.Name = "tileControl";
                _tileControl.Padding = new(0, 0, 0, 0);
                _tileControl.Size = new(402, 398);

                _tileControl.Orientation = LayoutOrientation.Vertical;

                _tileControl.TileClicked += TileControl_TileClicked;
                _tileControl.TileChecked += TileControl_TileChecked;

                _tileControl.MouseMove += TileControl_MouseMove;
                _tileControl.MouseLeave += TileControl_MouseLeave;

                _tileControl.TileMoved += _tileControl_TileMoved;

                Controls.Add(_tileControl);
                _tileControl.BringToFront();

                _tileLookup = new();
            }
        }

        private void tileShowGroups(bool value)
        {
            MTTileControl tileControl = TileControl;

            if (value)
            {
                tileControl.GroupPadding = new(0, 20, 0, 0);
                tileControl.GroupSpacing = 1;
                tileControl.GroupTextSize = 10f;
                tileControl.GroupTextY = 0;
                _tileControl.GroupTextBold = C1.Win.C1Tile.ThreeStateBoolean.True;
            }
            else
            {
                tileControl.GroupPadding = new(1, 1, 1, 1);
                tileControl.GroupSpacing = 0;
            }
        }


        #endregion

        public bool UsePortfolios { get; set; }
    }
#pragma warning restore CS0618 // Type or member is obsolete
}
